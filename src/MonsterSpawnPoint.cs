/*
 * Plays a rising audio build-up of a monster crawling toward this point, then asks the scene's
 * MonsterSpawnerController to spawn the monster here. The sequence starts either when the player
 * enters the trigger, only while isImpactfulSpawn is set, or when SuperSpawnMonster is called.
 * crawlRoutine blocks overlapping runs and is reset only when the sequence finishes.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class MonsterSpawnPoint : MonoBehaviour
{
    [Header("Spawn Settings")]
    public bool isImpactfulSpawn = false;

    [Header("Audio Crawl Settings")]
    public AudioClip[] footstepClips;
    public AudioClip emergeCue;
    public float crawlDuration = 4.0f;
    public float stepIntervalMin = 0.25f;
    public float stepIntervalMax = 0.35f;
    public float baseVolume;
    public float maxVolume = 1f;

    [Header("Audio Sources")]
    public GameObject audioSourceContainer;
    public AudioSource audioSourceSFX;
    public AudioSource audioSourceRattle;
    private AudioLowPassFilter lowpassSFX;
    private AudioLowPassFilter lowpassRattle;
    private MonsterSpawnerController controller;
    private Coroutine crawlRoutine;
    private AudioReverbFilter reverb;

    private void Awake()
    {
        // Both sources must be assigned before Awake runs. Their filters start at 150 Hz, a heavy
        // muffle that the sequence gradually opens up.
        lowpassSFX = audioSourceSFX.gameObject.AddComponent<AudioLowPassFilter>();
        lowpassSFX.cutoffFrequency = 150f;
        lowpassRattle = audioSourceRattle.gameObject.AddComponent<AudioLowPassFilter>();
        lowpassRattle.cutoffFrequency = 150f;
    }

    private void Start()
    {
        controller = Object.FindFirstObjectByType<MonsterSpawnerController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isImpactfulSpawn) return;

        // controller is looked up in Start, so a trigger that fires before then is ignored.
        if (other.CompareTag("Player") && controller && crawlRoutine == null)
        {
            crawlRoutine = StartCoroutine(PlayCrawlOutSequence());
            // Clearing the flag lets the trigger start the sequence only once, whereas
            // SuperSpawnMonster ignores the flag.
            isImpactfulSpawn = false;
        }
    }
    public void SuperSpawnMonster()
    {
        if (crawlRoutine == null)
        {
            crawlRoutine = StartCoroutine(PlayCrawlOutSequence());
        }
    }
    private IEnumerator PlayCrawlOutSequence()
    {

        float elapsed = 0f;
        float currentVol = baseVolume;
        audioSourceContainer.SetActive(true);
        audioSourceSFX.volume = baseVolume;
        audioSourceRattle.volume = baseVolume;
        audioSourceRattle.Play();

        float footstepTimer = 0f;
        while (elapsed < crawlDuration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsed / crawlDuration);
            // Squaring progress gives an ease-in curve. Halfway through a 4 second crawl progress
            // is 0.25, so volume has covered only a quarter of the way from baseVolume to
            // maxVolume.
            progress *= progress;
            // Interpolate smoothly from base volume to max volume

            currentVol = Mathf.Lerp(baseVolume, maxVolume, progress);
            audioSourceSFX.volume = currentVol;
            audioSourceSFX.pitch = Mathf.Lerp(0.5f, 1.0f, progress);
            audioSourceRattle.volume = currentVol;
            audioSourceRattle.pitch = Mathf.Lerp(0.2f, 0.6f, progress);

            // The cutoff sweeps from 150 Hz to 15000 Hz on the same eased progress, so the sound
            // becomes clearer as it gets louder.
            lowpassSFX.cutoffFrequency = Mathf.Min(Mathf.Lerp(150f, 15000f, progress), 22000);
            lowpassRattle.cutoffFrequency = Mathf.Min(Mathf.Lerp(150f, 15000f, progress), 22000);
            // --- Footstep Clicks Handler ---
            footstepTimer += Time.deltaTime;
            // A new random threshold is drawn every frame, so a step fires on the first frame the
            // timer exceeds a fresh value between min and max.
            if (footstepTimer >= Random.Range(stepIntervalMin, stepIntervalMax))
            {
                footstepTimer = 0f;

                if (footstepClips.Length > 0)
                {
                    AudioClip stepClip = footstepClips[Random.Range(0, footstepClips.Length)];
                    // Footsteps share the SFX source, so each step cuts off the previous one.
                    audioSourceSFX.clip = stepClip;
                    audioSourceSFX.Play();
                }
            }

            yield return null;
        }

        // --- Finish Sequence ---
        // Play the final emerge/attack cue
        if (emergeCue)
        {
            audioSourceSFX.clip = emergeCue;
            audioSourceSFX.Play();
        }
        audioSourceRattle.Stop();

        // NOW physically spawn and enable the monster
        controller.SpawnMonster(this, true);
        float emergeLength = emergeCue ? emergeCue.length : 0f;
        // elapsed continues from the end of the crawl, so the sequence waits 1.5 times the cue's
        // length. A 4 second crawl and a 2 second cue end at 7 seconds.
        while (elapsed < crawlDuration + (emergeLength * 1.5f))
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
        audioSourceContainer.SetActive(false);
        // Resetting crawlRoutine lets this point run the sequence again.
        crawlRoutine = null;
    }

}
