/*
 * Plays pooled 3D drip sounds where this object's particles land. Collision events play the floor
 * clip at each contact point, and trigger-enter events play the water clip at each entering
 * particle's position. Start sets the particle system's simulation space and builds a fixed set of
 * child AudioSources. Both event handlers go through PlayPooledSound, which takes a source from
 * that round-robin pool, moves it to the drop and plays the clip at a random pitch. When every
 * source is busy, the next slot in the rotation is cut off and reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptimizedDripAudio : MonoBehaviour {
    [Header("Floor Drips (Solid Ground)")]
    public AudioClip floorDripClip;
    [Range(0f, 1f)]
    public float floorVolume = 0.4f;

    [Header("Water Drips (Pool Surface)")]
    public AudioClip waterDripClip;
    [Range(0f, 1f)]
    public float waterVolume = 0.5f;

    [Header("Audio Polish")]
    public float pitchRange = 0.15f;

    [Header("Optimization Settings")]
    [Tooltip("The maximum number of drip sounds that can play simultaneously.")]
    public int poolSize = 10;

    private ParticleSystem dripSystem;
    private AudioSource[] audioPool;
    private int poolIndex = 0;

    // Pre-allocate lists so they don't generate garbage memory every time they run
    private List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    private List<ParticleSystem.Particle> triggerParticles = new List<ParticleSystem.Particle>();

    private void Start() {
        dripSystem = GetComponent<ParticleSystem>();
        var main = dripSystem.main;
        // World simulation space keeps emitted drops at their world positions instead of moving
        // with this object, so the reported hit positions match where they fall.
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        InitializeAudioPool();
    }

    private void InitializeAudioPool() {
        // poolSize is read only here, so changing it later does not resize the pool.
        audioPool = new AudioSource[poolSize];
        GameObject poolContainer = new GameObject("DripAudioPool");
        poolContainer.transform.SetParent(transform);

        for (int i = 0; i < poolSize; i++) {
            GameObject go = new GameObject("PooledDripSource_" + i);
            go.transform.SetParent(poolContainer.transform);

            AudioSource source = go.AddComponent<AudioSource>();
            source.spatialize = true;
            source.spatialBlend = 1.0f;
            source.minDistance = 1f;
            source.maxDistance = 15f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.playOnAwake = false;

            audioPool[i] = source;
        }
    }

    private void OnParticleCollision(GameObject other) {
        // The shared list is refilled by this call, and only its first numEvents entries belong to
        // this collision.
        int numEvents = dripSystem.GetCollisionEvents(other, collisionEvents);

        for (int i = 0; i < numEvents; i++) {
            PlayPooledSound(floorDripClip, collisionEvents[i].intersection, floorVolume);
        }
    }

    private void OnParticleTrigger() {
        int numTriggers = dripSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, triggerParticles);

        for (int i = 0; i < numTriggers; i++) {
            PlayPooledSound(waterDripClip, triggerParticles[i].position, waterVolume);
        }
    }

    private void PlayPooledSound(AudioClip clip, Vector3 position, float volume) {
        if (clip == null) return;

        AudioSource source = GetAvailableSource();

        if (source != null) {
            source.transform.position = position;
            source.clip = clip;
            source.volume = volume;
            // With pitchRange 0.15 the pitch is drawn between 0.85 and 1.15.
            source.pitch = Random.Range(1f - pitchRange, 1f + pitchRange);
            source.Play();
        }
    }

    private AudioSource GetAvailableSource() {
        // First, look for an open source starting from our current index
        for (int i = 0; i < poolSize; i++) {
            // With poolSize 10 and poolIndex 7, the search visits 7, 8, 9, 0 … 6 and returns the
            // first idle source. poolIndex stays on that slot, so the next search starts there and
            // moves past it once it is playing.
            int index = (poolIndex + i) % poolSize;
            if (!audioPool[index].isPlaying) {
                poolIndex = index; // Lock onto the found available slot
                return audioPool[index];
            }
        }

        // No sources are free, so the next one in the rotation is reused
        poolIndex = (poolIndex + 1) % poolSize;
        return audioPool[poolIndex];
    }
}
