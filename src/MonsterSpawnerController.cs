/*
 * Keeps at most one monster alive, bringing it in through a spawn point's audio sequence after a
 * random delay and removing it once it wanders near a spawn point. While a monster exists, Update
 * checks the despawn rule. While none exists, Update waits for the despawn time plus the delay,
 * optionally scaled by threat, then picks a weighted point and calls SuperSpawnMonster. That
 * sequence later calls SpawnMonster. isSpawning blocks repeated starts meanwhile and is cleared
 * when the monster spawns or no point is found.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterSpawnerController : MonoBehaviour
{
    [Header("Monster Settings")]
    public GameObject monsterPrefab;
    public float minSpawnDelay = 20f;
    public float maxSpawnDelay = 60f;

    [Header("Wander Timer Despawn")]
    public float minWanderTime = 25f;
    public float despawnCheckRadius = 3f;
    public bool autoRespawn = true;

    [Header("Spawn Points")]
    public List<MonsterSpawnPoint> spawnPoints = new List<MonsterSpawnPoint>();
    [Header("Manager Settings")]
    public bool useThreatLevel = false;

    private GameObject currentMonster;
    private BreadMonsterAI monsterAI;
    private Transform player;

    private float nextSpawnTime;
    private float despawnedTime;
    private bool isSpawning = false;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player")?.transform;

        if (player == null)
        {
            Debug.LogWarning("MonsterSpawnerController: No Player with tag 'Player' found in scene!");
        }

        despawnedTime = Time.time;
        ScheduleNextSpawn();
    }

    void Update()
    {
        float threat;
        if (NoiseManager.Singleton && useThreatLevel)
        {
            // The factor falls from 1 at zero threat to 0 at maximum threat, shortening the wait.
            // At half the maximum a 40 second delay becomes 20 seconds.
            threat = Mathf.Lerp(1f, 0f, NoiseManager.Singleton.currentThreatLevel / NoiseManager.Singleton.maxThreatLevel);
        }
        else
        {
            threat = 1.0f;
        }
        float adjustedTime = nextSpawnTime * threat;
        // Handle automatic despawn while active
        if (currentMonster)
        {
            // Despawning needs both enough time since the player was last detected and the monster
            // being within despawnCheckRadius of a point.
            if (monsterAI.timeSincePlayerDetected >= minWanderTime && IsNearAnySpawnPoint(currentMonster.transform.position))
            {
                DespawnMonster();
            }
        }
        // Handle automatic respawn while inactive
        else
        {
            if (!isSpawning && autoRespawn && Time.time >= despawnedTime + adjustedTime)
            {
                isSpawning = true;
                StartSpawnSequence();
            }
        }
    }

    void ScheduleNextSpawn()
    {
        nextSpawnTime = Random.Range(minSpawnDelay, maxSpawnDelay);
    }

    void StartSpawnSequence()
    {
        MonsterSpawnPoint spawnPoint = GetRandomSpawnPoint();
        if (spawnPoint != null)
            spawnPoint.SuperSpawnMonster();
        else
            isSpawning = false;
    }
    public void SpawnMonster(MonsterSpawnPoint forcedPoint = null, bool aggressive = false)
    {
        if (currentMonster)
            return; // only one monster

        MonsterSpawnPoint spawnPoint = forcedPoint != null ? forcedPoint : GetRandomSpawnPoint();

        if (spawnPoint == null)
        {
            Debug.LogWarning("MonsterSpawnerController: No spawn points assigned!");
            return;
        }

        // The monster is parented to this controller.
        currentMonster = Instantiate(monsterPrefab, spawnPoint.transform.position, spawnPoint.transform.rotation, transform);

        monsterAI = currentMonster.GetComponent<BreadMonsterAI>();

        isSpawning = false;
    }

    public void DespawnMonster()
    {
        if (currentMonster)
        {
            Destroy(currentMonster);
            currentMonster = null;
            monsterAI = null;
        }

        // The timer restarts even when no monster existed, and a fresh delay is rolled.
        despawnedTime = Time.time;
        ScheduleNextSpawn();
    }

    MonsterSpawnPoint GetPurelyRandomSpawnPoint()
    {
        if (spawnPoints.Count == 0)
            return null;

        // Picks uniformly, ignoring distance and noise.
        return spawnPoints[Random.Range(0, spawnPoints.Count)];
    }
    MonsterSpawnPoint GetRandomSpawnPoint()
    {
        if (spawnPoints.Count == 0)
            return null;

        List<float> scores = new List<float>();
        float totalWeight = 0f;

        foreach (var point in spawnPoints)
        {
            if (point == null)
            {
                // A zero score keeps scores aligned by index with spawnPoints for the roulette
                // loop below.
                scores.Add(0f);
                continue;
            }

            // 1. ROOM WEIGHT (0.0 to 1.0) - Closer rooms = higher base weight
            // Without a player every point gets the same room weight.
            float distToPlayer = player ? Vector3.Distance(player.position, point.transform.position) : 0f;
            // A point 8 units away gets 1/3, and a point at the player's position gets 1.
            float roomWeight = 1f / Mathf.Sqrt(distToPlayer + 1f);

            // 2. NOISE WEIGHT - Calculate noise at this specific spawn point
            float localNoiseBonus = 0f;
            if (NoiseManager.Singleton)
            {
                foreach (var n in NoiseManager.Singleton.noiseEvents)
                {
                    float distToNoise = Vector3.Distance(point.transform.position, n.location);
                    float falloff = 1f / Mathf.Sqrt(distToNoise + 1f); // Noise falloff math
                    // Noise of intensity 2 at distance 3 adds 2 × 0.5 = 1, which becomes 5 after
                    // the factor below.
                    localNoiseBonus += n.intensity * falloff;
                }
            }

            // 3. FUSE THEM: Add noise to the room weight. 
            // We multiply noise by a factor of 5 to make noise more impactful than room distance
            float finalWeight = roomWeight + (localNoiseBonus * 5f);
            scores.Add(finalWeight);
            totalWeight += finalWeight;
        }

        // This is reached when every entry is null.
        if (totalWeight == 0f) return null;

        // Roulette wheel selection
        float roll = Random.Range(0f, totalWeight);
        float currentSum = 0f;
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            if (spawnPoints[i] == null) continue;
            currentSum += scores[i];
            // Null entries are skipped, and their zero scores leave the running sum unchanged.
            if (roll <= currentSum) return spawnPoints[i];
        }

        return null;
    }


    bool IsNearAnySpawnPoint(Vector3 position)
    {
        foreach (MonsterSpawnPoint point in spawnPoints)
        {
            if (point == null) continue;

            if (Vector3.Distance(position, point.transform.position) <= despawnCheckRadius)
            {
                return true;
            }
        }

        return false;
    }
}
