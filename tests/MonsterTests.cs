/*
 * Builds small scenes around the bread monster, the newer monster and the spawner, runs them
 * forward, and checks the states each monster passes through, the clips it plays and when spawn
 * points rattle, crawl, emerge or despawn. Level places a floor, the player and the noise manager,
 * then adds whatever each test needs, so every scene here has a player to detect. Monster and
 * MonsterAt fill the serialized audio and masks by reflection. Spawner has to run before Point,
 * because Point appends to the list on the spawner field. A test that needs a second scene calls
 * Begin first to start from an empty engine.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class MonsterTests : SceneTest
{
    /// <summary>
    /// Set by Level so tests can teleport the player; after Begin it still points at the old
    /// scene's player until Level runs again.
    /// </summary>
    NewPlayerMovement player;

    /// <summary>The player at the origin on a floor, with a NoiseManager, then whatever the test adds.</summary>
    void Level(System.Action more)
    {
        // Everything is built inside the load callback, so more runs after the player and noise
        // manager exist. The 500 m floor keeps monsters and players that are moved tens of metres
        // over solid ground.
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(500f, 1f, 500f));
            player = Player(new Vector3(0f, 1.1f, 0f));
            // Created with the default start delay of zero, so noises registered right after
            // loading are counted.
            Noise();
            more();
        });
    }

    /// <summary>Audio and masks as the inspector sets them on either monster; it sees and steers by layer 0.</summary>
    static T Monster<T>(GameObject go) where T : MonoBehaviour
    {
        go.AddComponent<SphereCollider>();
        var m = go.AddComponent<T>();
        // Set looks the field up by name, so a renamed field makes GetField return null and this
        // line throws instead of silently leaving the audio empty.
        Set(m, "sfxSource", go.AddComponent<AudioSource>());
        Set(m, "DetectedClip", Clip("detected"));
        // With a single growl clip, any chase growl is named growl, which the chase test expects
        // straight after detected.
        Set(m, "chaseGrowls", new[] { Clip("growl") });
        // (LayerMask)1 has only bit 0 set, layer 0, which is where Box puts floors and walls
        // unless it is given another layer.
        Set(m, "visionMask", (LayerMask)1);
        Set(m, "surfaceMask", (LayerMask)1);
        // Quick enough to notice the player before wandering turns it away.
        Set(m, "detectionBuildRate", 150f);
        return m;
    }

    /// <summary>
    /// Yaw turns the monster about the vertical axis. At 180 it faces -z, toward the player at the
    /// origin from z 18 or z 10. At 0 it faces +z, away from the player.
    /// </summary>
    static T MonsterAt<T>(Vector3 position, float yaw) where T : MonoBehaviour
    {
        GameObject go = Obj("Monster", position);
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        return Monster<T>(go);
    }

    /// <summary>
    /// Assigned by Spawner. Point adds every new point to its spawnPoints list, so Point throws if
    /// no spawner was made first.
    /// </summary>
    MonsterSpawnerController spawner;

    MonsterSpawnPoint Point(Vector3 position)
    {
        GameObject go = Obj("SpawnPoint", position);
        var point = go.AddComponent<MonsterSpawnPoint>();
        // No SphereCollider is added here, so this line relies on MonsterSpawnPoint bringing one.
        // As a trigger, it lets the player stand inside the point, which the impactful spawn test
        // does.
        go.GetComponent<SphereCollider>().isTrigger = true;
        // A 1 s crawl. In the first test the rattle starts at 2 s, no monster exists at 2.1 s, and
        // one exists by 3.1 s.
        point.crawlDuration = 1f;
        // The 0.2 s crawl clip is shorter than the crawl, so at least one crawl step can play
        // before the emerge cue.
        point.footstepClips = new[] { Clip("crawl", 0.2f) };
        point.emergeCue = Clip("emerge");
        // The crawl sources sit on a child object, which lets the first test check through
        // activeSelf that it is switched on during the crawl.
        point.audioSourceContainer = Obj("CrawlAudio", position, go.transform);
        point.audioSourceSFX = point.audioSourceContainer.AddComponent<AudioSource>();
        point.audioSourceRattle = point.audioSourceContainer.AddComponent<AudioSource>();
        point.audioSourceRattle.clip = Clip("rattle");
        spawner.spawnPoints.Add(point);
        return point;
    }

    void Spawner(float delay)
    {
        // The prefab gets the same audio and masks as the monsters placed directly, so spawned
        // monsters are set up like the rest.
        GameObject prefab = Host.CreatePrefab("BreadMonster");
        Monster<BreadMonsterAI>(prefab);
        spawner = Obj("Spawner", Vector3.zero).AddComponent<MonsterSpawnerController>();
        spawner.monsterPrefab = prefab;
        // Equal min and max delays fix the spawn time. For example, Spawner(2f) starts the crawl 2
        // s after loading.
        spawner.minSpawnDelay = spawner.maxSpawnDelay = delay;
        // Half a second of wandering must pass before a monster near a point may despawn. The
        // despawn test waits a full second or more.
        spawner.minWanderTime = 0.5f;
    }

    /// <summary>
    /// Searches the scene on every read. Once a despawn has destroyed the monster, this reads as
    /// null.
    /// </summary>
    static BreadMonsterAI Spawned => Object.FindFirstObjectByType<BreadMonsterAI>();

    [Fact]
    public void AfterTheDelayTheNoisiestPointCrawlsOutThenSpawns()
    {
        MonsterSpawnPoint quiet = null, loud = null;
        Level(() =>
        {
            Spawner(2f);
            quiet = Point(new Vector3(60f, 1.7f, 0f));
            loud = Point(new Vector3(-60f, 1.7f, 0f));
        });
        // Only the point at -60 gets a noise, so the spawner should choose loud over quiet.
        NoiseManager.Singleton.RegisterNoise(loud.transform.position, 1000f);
        // At 1.9 s the 2 s delay has not run out, so nothing has rattled. The next 0.2 s crosses
        // it.
        Host.Run(1.9f);
        Assert.Empty(loud.audioSourceRattle.played);
        Host.Run(0.2f);
        Assert.True(loud.audioSourceRattle.isPlaying);
        Assert.True(loud.audioSourceContainer.activeSelf);
        // The rattle is playing but the 1 s crawl is unfinished, so no monster exists yet.
        Assert.Null(Spawned);
        // By 3.1 s the crawl is over. The monster stands within 1 m of the point, under the
        // spawner. Emerge is the last SFX clip, after at least one crawl step, and the rattle has
        // stopped.
        Host.Run(1f);
        BreadMonsterAI monster = Spawned;
        Assert.True(Vector3.Distance(monster.transform.position, loud.transform.position) < 1f);
        Assert.Same(spawner.transform, monster.transform.parent);
        Assert.Equal("emerge", loud.audioSourceSFX.played.Last().name);
        Assert.Contains(loud.audioSourceSFX.played, c => c.name == "crawl");
        Assert.Empty(quiet.audioSourceRattle.played);
        Assert.False(loud.audioSourceRattle.isPlaying);
    }

    [Fact]
    public void ImpactfulPointSpawnsOnceOnPlayerContact()
    {
        MonsterSpawnPoint point = null;
        Level(() =>
        {
            // A 100 s delay keeps timed spawns out of these few seconds, so any spawn must come
            // from the player touching the point.
            Spawner(100f);
            spawner.autoRespawn = false;
            point = Point(new Vector3(30f, 1f, 0f));
            point.isImpactfulSpawn = true;
        });
        Host.Run(0.5f);
        Assert.Empty(point.audioSourceRattle.played);
        // Teleporting the player into the trigger starts the crawl, and 1.5 s covers the 1 s
        // crawl.
        player.transform.position = point.transform.position;
        Host.Run(1.5f);
        Assert.NotNull(Spawned);
        spawner.DespawnMonster();
        // The player leaves and returns so the second touch is a new contact. A single rattle in
        // total and no new monster show that the point fires only once.
        player.transform.position = Vector3.up;
        Host.Run(0.5f);
        player.transform.position = point.transform.position;
        Host.Run(1.5f);
        Assert.Single(point.audioSourceRattle.played);
        Assert.Null(Spawned);
    }

    [Fact]
    public void FullThreatCutsTheDelayWhenAsked()
    {
        // The same scene is built twice, with threat off and then on. With a 10 s delay, only the
        // threat setting can start a spawn within 1 s.
        foreach (bool useThreat in new[] { false, true })
        {
            Begin();
            MonsterSpawnPoint point = null;
            Level(() =>
            {
                Spawner(10f);
                spawner.useThreatLevel = useThreat;
                point = Point(new Vector3(30f, 1.7f, 0f));
            });
            // A 1000-intensity noise pushes the threat up, and a zero decay rate keeps it from
            // falling during the second that follows.
            NoiseManager.Singleton.RegisterNoise(Vector3.zero, 1000f);
            NoiseManager.Singleton.decayRate = 0f;
            Host.Run(1f);
            // A rattle is expected exactly when useThreatLevel is set.
            Assert.Equal(useThreat, point.audioSourceRattle.played.Any());
        }
    }

    [Fact]
    public void DespawnsAfterWanderingOnlyNearASpawnPoint()
    {
        MonsterSpawnPoint point = null;
        Level(() =>
        {
            Spawner(1f);
            point = Point(new Vector3(40f, 1.7f, 0f));
        });
        // The 1 s delay plus the 1 s crawl put the monster out by 2.5 s.
        Host.Run(2.5f);
        BreadMonsterAI monster = Spawned;
        // Moved 40 m past the point, it still exists 1 s later, after minWanderTime, because no
        // spawn point is near.
        monster.transform.position = new Vector3(80f, 1.7f, 0f);
        Host.Run(1f);
        Assert.True(monster != null);
        monster.transform.position = point.transform.position;
        Host.Frame(1f / 60f);
        // Back on the point, one frame removes it. Unity's == treats a destroyed object as null,
        // which is why the test compares with == here.
        Assert.True(monster == null);
        // Another 2.5 s covers a fresh delay and crawl, and a new monster is expected.
        Host.Run(2.5f);
        Assert.NotNull(Spawned);
    }

    /// <summary>
    /// Reads the private targetPos, the point the monster is heading for.
    /// </summary>
    static Vector3 Target(Object monster) => Get<Vector3>(monster, "targetPos");

    /// <summary>
    /// Steps at 60 fps for up to 300 frames (5 s), stopping once Chase is reached. It records a
    /// state only when it differs from the previous one, so the list holds the sequence of distinct
    /// states.
    /// </summary>
    static List<BreadMonsterAI.State> RunUntilChase(BreadMonsterAI monster)
    {
        var states = new List<BreadMonsterAI.State>();
        for (int i = 0; i < 300 && monster.currentState != BreadMonsterAI.State.Chase; i++)
        {
            Host.Frame(1f / 60f);
            // LastOrDefault on an empty list returns the enum's default. Without the Count check,
            // a first state equal to that default would never be recorded.
            if (states.LastOrDefault() != monster.currentState || states.Count == 0) states.Add(monster.currentState);
        }
        return states;
    }

    [Fact]
    public void BreadMonsterSearchesThenChasesAndFollowsTheTrailOutOfSight()
    {
        BreadMonsterAI monster = null;
        Level(() => monster = MonsterAt<BreadMonsterAI>(new Vector3(0f, 1.7f, 18f), 180f));
        // With chaseChance at 1, full detection leads to Chase. The flee test sets it to 0 and
        // gets Flee.
        monster.chaseChance = 1f;
        // A paused frame (time scale zero) while seen must not stop detection building afterwards.
        Host.Frame(0f);
        // Wander, then Search while detection builds, then Chase. Detected plays on noticing the
        // player, and exactly one growl follows.
        Assert.Equal(new[] { BreadMonsterAI.State.Wander, BreadMonsterAI.State.Search, BreadMonsterAI.State.Chase }, RunUntilChase(monster));
        Assert.Equal(new[] { "detected", "growl" }, monster.sfxSource.played.Select(c => c.name));

        // Hidden while standing still leaves no trail: it searches.
        BoxCollider wall = Box("Wall", new Vector3(0f, 1.5f, 9f), new Vector3(40f, 6f, 0.5f));
        // A wall dropped between them while the player stands still switches the monster to Search
        // within one frame.
        Host.Frame(1f / 60f);
        Assert.Equal(BreadMonsterAI.State.Search, monster.currentState);
        Object.Destroy(wall.gameObject);
        RunUntilChase(monster);

        // Hidden while walking away leaves a trail to follow.
        Action("Move").SetValue(new Vector2(1f, 0f));
        Host.Run(0.3f);
        Box("Wall", new Vector3(0f, 1.5f, 2f), new Vector3(40f, 6f, 0.5f));
        Host.Run(0.2f);
        Assert.Equal(BreadMonsterAI.State.Chase, monster.currentState);
        // The target stays on the trail. Its height near 1.6 matches the player's 1.1 plus the 0.5
        // that the breadcrumb test shows crumbs add, and x > 0 lies along the walk.
        Assert.InRange(Target(monster).y, 1.55f, 1.65f);
        Assert.True(Target(monster).x > 0f);
    }

    [Fact]
    public void BreadMonsterHearsNoisesInRangeExceptWhileChasing()
    {
        BreadMonsterAI monster = null;
        Level(() => monster = MonsterAt<BreadMonsterAI>(new Vector3(0f, 1.7f, 18f), 0f));
        Host.Run(0.2f);
        // At intensity 5, a noise 16 m away is not heard. One 10 m away is heard, and it changes
        // the state before any frame runs.
        NoiseManager.Singleton.RegisterNoise(monster.transform.position + new Vector3(16f, 0f, 0f), 5f);
        Host.Frame(1f / 60f);
        Assert.Equal(BreadMonsterAI.State.Wander, monster.currentState);
        Vector3 noise = monster.transform.position + new Vector3(10f, 0f, 0f);
        NoiseManager.Singleton.RegisterNoise(noise, 5f);
        Assert.Equal(BreadMonsterAI.State.Search, monster.currentState);
        // The search target is exactly the noise position.
        Assert.True(Target(monster) == noise);

        Begin();
        // In a second scene the monster faces the player and reaches Chase. A noise right at it
        // then leaves it chasing.
        Level(() => monster = MonsterAt<BreadMonsterAI>(new Vector3(0f, 1.7f, 18f), 180f));
        RunUntilChase(monster);
        NoiseManager.Singleton.RegisterNoise(monster.transform.position, 5f);
        Assert.Equal(BreadMonsterAI.State.Chase, monster.currentState);
    }

    [Fact]
    public void BreadMonsterHearsFastStepsButNotThroughAWallAndMayFlee()
    {
        BreadMonsterAI monster = null;
        BoxCollider wall = null;
        Level(() =>
        {
            monster = MonsterAt<BreadMonsterAI>(new Vector3(0f, 1.7f, 10f), 0f);
            // The wall at z 5 stands between the monster at z 10 and the player at the origin.
            wall = Box("Wall", new Vector3(0f, 1.5f, 5f), new Vector3(40f, 6f, 0.5f));
        });
        monster.chaseChance = 0f;
        // With the wall up, a full second of walking goes unheard and the monster keeps wandering.
        // After the wall is destroyed, 0.1 s of steps is enough to start a search.
        Action("Move").SetValue(new Vector2(1f, 0f));
        Host.Run(1f);
        Assert.Equal(BreadMonsterAI.State.Wander, monster.currentState);
        Object.Destroy(wall.gameObject);
        Host.Run(0.1f);
        Assert.Equal(BreadMonsterAI.State.Search, monster.currentState);

        Begin();
        Level(() => monster = MonsterAt<BreadMonsterAI>(new Vector3(0f, 1.7f, 10f), 180f));
        monster.chaseChance = 0f;
        monster.fleeDuration = 1f;
        // A huge build rate fills detection within two frames. With chaseChance at 0, the monster
        // flees instead of chasing.
        monster.detectionBuildRate = 10000f;
        Host.Frame(1f / 60f);
        Host.Frame(1f / 60f);
        Assert.Equal(BreadMonsterAI.State.Flee, monster.currentState);
        Host.Run(0.5f);
        // Fleeing takes it past its starting z of 10, away from the player.
        Assert.True(monster.transform.position.z > 11f);
        bool wandered = false;
        // 40 more frames bring the total to about 1.17 s, past the 1 s flee, so it is expected to
        // wander again.
        for (int i = 0; i < 40; i++)
        {
            Host.Frame(1f / 60f);
            wandered |= monster.currentState == BreadMonsterAI.State.Wander;
        }
        Assert.True(wandered);
    }

    [Fact]
    public void BreadcrumbsDropBySpeedAndDistanceAndExpireTogether()
    {
        MonsterBreadcrumbs crumbs = null;
        Host.Load(() => crumbs = Obj("Trail", Vector3.zero).AddComponent<MonsterBreadcrumbs>());
        // At speed 2 no crumb drops, so there is no scent to follow.
        crumbs.UpdateTrail(Vector3.zero, 2f);
        crumbs.UpdateTrail(Vector3.forward, 2f);
        Assert.False(crumbs.TryGetScentTarget(Vector3.zero, out _));

        // At speed 4 a crumb drops at z 2. z 2.2 is too close to drop another, and z 3 drops the
        // second. The test relies on this spacing.
        crumbs.UpdateTrail(new Vector3(0f, 0f, 2f), 4f);
        crumbs.UpdateTrail(new Vector3(0f, 0f, 2.2f), 4f);
        crumbs.UpdateTrail(new Vector3(0f, 0f, 3f), 4f);
        // Crumbs come back 0.5 above where they were laid. Asking from the first crumb returns it
        // once more, and the next ask moves on to the one at z 3.
        Assert.True(crumbs.TryGetScentTarget(Vector3.zero, out Vector3 first));
        Assert.True(first == new Vector3(0f, 0.5f, 2f));
        Assert.True(crumbs.TryGetScentTarget(first, out Vector3 reached));
        Assert.True(reached == first);
        Assert.True(crumbs.TryGetScentTarget(first, out Vector3 second));
        Assert.True(second == new Vector3(0f, 0.5f, 3f));

        // After 2.1 s both crumbs have expired. An update at speed 0 drops none, so nothing is
        // left to follow.
        Host.Run(2.1f);
        crumbs.UpdateTrail(new Vector3(0f, 0f, 3.1f), 0f);
        Assert.False(crumbs.TryGetScentTarget(Vector3.zero, out _));
    }

    [Fact]
    public void NewMonsterHearsStepsAtHalfRangeAndMufflesBehindAWall()
    {
        NewMonsterAI monster = null;
        var mixer = new AudioMixer();
        // 22000 is the unmuffled value the test expects to return to once the wall is gone.
        mixer.SetFloat("MonsterLowPass", 22000f);
        Level(() =>
        {
            monster = MonsterAt<NewMonsterAI>(new Vector3(0f, 1.7f, 10f), 0f);
            monster.monsterMixer = mixer;
        });
        // Walking 10 m from the monster is not heard. After a second of standing still, the player
        // is placed 6 m from it, and the same walk starts a search.
        Action("Move").SetValue(new Vector2(1f, 0f));
        Host.Run(0.5f);
        Assert.Equal(NewMonsterAI.State.Wander, monster.currentState);
        Action("Move").SetValue(Vector2.zero);
        Host.Run(1f);
        player.transform.position = new Vector3(0f, 1.1f, monster.transform.position.z - 6f);
        Action("Move").SetValue(new Vector2(1f, 0f));
        Host.Run(0.5f);
        Assert.Equal(NewMonsterAI.State.Search, monster.currentState);

        // A wall halfway between them pulls the low pass down to 700–1000 within 1 s. Once the
        // wall is destroyed, 1 s brings it back to 20000–22000.
        BoxCollider wall = Box("Wall", (player.transform.position + monster.transform.position) * 0.5f, new Vector3(40f, 6f, 0.5f));
        Host.Run(1f);
        mixer.GetFloat("MonsterLowPass", out float occluded);
        Assert.InRange(occluded, 700f, 1000f);
        Object.Destroy(wall.gameObject);
        Host.Run(1f);
        mixer.GetFloat("MonsterLowPass", out float clear);
        Assert.InRange(clear, 20000f, 22000f);
    }

    [Fact]
    public void NewMonsterChasesWhenSeenAndSearchesTheMomentSightIsLost()
    {
        NewMonsterAI monster = null;
        var mixer = new AudioMixer();
        Level(() =>
        {
            monster = MonsterAt<NewMonsterAI>(new Vector3(0f, 1.7f, 18f), 180f);
            monster.monsterMixer = mixer;
        });
        // A zero-length frame first, as with the bread monster, and then distinct states are
        // recorded for up to 300 frames.
        Host.Frame(0f);
        var states = new List<NewMonsterAI.State>();
        for (int i = 0; i < 300 && monster.currentState != NewMonsterAI.State.Chase; i++)
        {
            Host.Frame(1f / 60f);
            if (states.Count == 0 || states.Last() != monster.currentState) states.Add(monster.currentState);
        }
        Assert.Equal(new[] { NewMonsterAI.State.Wander, NewMonsterAI.State.Search, NewMonsterAI.State.Chase }, states);
        // The wall at z 4 hides the player, who is now walking. One frame later the monster is
        // already searching.
        Box("Wall", new Vector3(0f, 1.5f, 4f), new Vector3(40f, 6f, 0.5f));
        Action("Move").SetValue(new Vector2(1f, 0f));
        Host.Frame(1f / 60f);
        Assert.Equal(NewMonsterAI.State.Search, monster.currentState);
    }
}
