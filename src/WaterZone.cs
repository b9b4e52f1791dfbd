/*
 * Makes this trigger behave as water. Non-kinematic bodies that enter are tracked and splash on
 * first contact. Each physics step they get buoyancy and extra damping scaled by their depth below
 * the collider's top, and their original damping is restored on exit. Colliders tagged Player skip
 * that path: they toggle climbing on NewPlayerMovement and report entry and exit to the player's
 * UnderwaterController. Splashes use a fixed pool of child objects, each with an AudioSource and
 * optional small and big particle instances, handed out round-robin and built in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class WaterZone: MonoBehaviour {
    [Header("Buoyancy Settings")]
    public float buoyancyFactor = 1.4f;
    public float maxBuoyancyDepth = 1.5f;

    [Header("Water Resistance")]
    public float waterLinearDamping = 5f;
    public float waterAngularDamping = 2f;

    [Header("Audio")]
    public AudioClip smallSplashClip;
    public AudioClip bigSplashClip;

    [Range(0f, 1f)]
    public float maxSplashVolume = 0.8f;
    public AudioMixerGroup sfxMixerGroup;
    public float minSplashVelocity = 0.75f;
    public float bigSplashThreshold = 5f;
    [Range(0.1f, 0.5f)]
    public float pitchRandomization = 0.15f;

    [Header("Particle Splash Prefabs")]
    public ParticleSystem smallSplashPrefab;
    public ParticleSystem bigSplashPrefab;

    [Header("Unified Pool Optimization")]
    [Tooltip("How many combined audio/particle FX objects to bake into the scene upfront.")]
    public int poolSize = 10;

    /// <summary>
    /// Keyed by body rather than by collider, so a body with several colliders is tracked once.
    /// </summary>
    private readonly Dictionary<Rigidbody, WaterData> trackedProps = new Dictionary<Rigidbody, WaterData>();
    /// <summary>
    /// Reused each step to collect destroyed bodies, because the dictionary cannot be changed while
    /// it is being enumerated.
    /// </summary>
    private readonly List<Rigidbody> removalList = new List<Rigidbody>();

    private PooledSplashFx[] fxPool;
    private int poolIndex = 0;

    private Collider waterCollider;

    private NewPlayerMovement cachedPlayer;

    private UnderwaterController underwaterController;

    private struct PooledSplashFx {
        public Transform transform;
        public AudioSource audioSource;
        public ParticleSystem smallSplash;
        public ParticleSystem bigSplash;
    }

    private struct WaterData {
        public float oldLinearDamping;
        public float oldAngularDamping;
        /// <summary>
        /// Counts how many of this body's colliders are inside; damping is restored only when the
        /// count reaches zero.
        /// </summary>
        public int colliderCount;
    }

    private void Awake() {
        waterCollider = GetComponent<Collider>();
        SetupUnifiedPool();
    }

    private void SetupUnifiedPool() {
        fxPool = new PooledSplashFx[poolSize];

        for (int i = 0; i < poolSize; i++) {
            GameObject container = new GameObject("UnifiedSplashFX_" + i);
            container.transform.SetParent(transform);

            AudioSource src = container.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.spatialize = true;
            src.spatialBlend = 1.0f;
            src.rolloffMode = AudioRolloffMode.Logarithmic;
            src.minDistance = 1f;
            src.maxDistance = 25f;

            if (sfxMixerGroup != null) {
                src.outputAudioMixerGroup = sfxMixerGroup;
            }

            ParticleSystem small = null;
            if (smallSplashPrefab != null) {
                small = Instantiate(smallSplashPrefab, container.transform);
                // Stopped and cleared at once, so a prefab that plays on awake shows nothing until
                // a splash uses it.
                small.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            ParticleSystem big = null;
            if (bigSplashPrefab != null) {
                big = Instantiate(bigSplashPrefab, container.transform);
                big.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            fxPool[i] = new PooledSplashFx {
                transform = container.transform,
                audioSource = src,
                smallSplash = small,
                bigSplash = big
            };
        }
    }

    private PooledSplashFx GetAvailableFx() {
        // Pure rotation with no busy check: with 10 slots, the eleventh splash restarts slot 0
        // even if it is still playing. Copying the struct is fine, since its members refer to the
        // pooled objects themselves.
        PooledSplashFx fx = fxPool[poolIndex];
        poolIndex = (poolIndex + 1) % poolSize;
        return fx;
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            // Lookups run only while no player component is cached, so a failed lookup is retried
            // on the next entry.
            if (cachedPlayer == null) {
                cachedPlayer = other.GetComponent<NewPlayerMovement>();
                underwaterController = other.GetComponentInChildren<UnderwaterController>();
            }

            if (cachedPlayer != null) {
                cachedPlayer.ToggleClimbing(true);
            }

            if (underwaterController != null) {
                underwaterController.UpdateWaterStatus(true, waterCollider);
            }

            // Returning here keeps the player out of trackedProps, so it gets no buoyancy or
            // damping from this zone.
            return;
        }

        Rigidbody rb = other.attachedRigidbody;
        if (rb != null && !rb.isKinematic) {
            if (trackedProps.TryGetValue(rb, out WaterData data)) {
                // WaterData is a struct, so the changed copy must be written back into the
                // dictionary.
                data.colliderCount++;
                trackedProps[rb] = data;
            } else {
                // The damping captured here is what FixedUpdate blends from and what exit
                // restores.
                trackedProps.Add(
                    rb, new WaterData {
                        oldLinearDamping = rb.linearDamping,
                        oldAngularDamping = rb.angularDamping,
                        colliderCount = 1
                    }
                );

                // Only the body's first collider to enter makes a splash, so its other colliders
                // don't repeat it.
                TriggerSurfaceSplash(other);
            }
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            if (cachedPlayer != null) {
                cachedPlayer.ToggleClimbing(false);
            }

            if (underwaterController != null) {
                underwaterController.UpdateWaterStatus(false, null);
            }

            return;
        }

        Rigidbody rb = other.attachedRigidbody;
        if (rb != null && trackedProps.TryGetValue(rb, out WaterData data)) {
            data.colliderCount--;
            if (data.colliderCount <= 0) {
                rb.linearDamping = data.oldLinearDamping;
                rb.angularDamping = data.oldAngularDamping;
                trackedProps.Remove(rb);
            } else {
                trackedProps[rb] = data;
            }
        }
    }

    private void FixedUpdate() {
        float waterSurfaceY = waterCollider.bounds.max.y;
        removalList.Clear();

        foreach (KeyValuePair<Rigidbody, WaterData> kvp in trackedProps) {
            Rigidbody rb = kvp.Key;
            WaterData data = kvp.Value;

            // Unity's overloaded null check is true for destroyed bodies, which are removed after
            // the loop.
            if (rb == null) {
                removalList.Add(kvp.Key);
                continue;
            }

            float bottomY = rb.worldCenterOfMass.y;
            if (bottomY < waterSurfaceY) {
                // Depth is measured at the centre of mass. Example: with the surface at 2, the
                // centre at 1.25 and maxBuoyancyDepth 1.5, the ratio is 0.5. A 1 kg body then gets
                // 1 × 9.81 × 1.4 × 0.5 ≈ 6.9 N upward, and damping halfway between its own and the
                // water values.
                float depthRatio = Mathf.Clamp01((waterSurfaceY - bottomY) / maxBuoyancyDepth);
                float gravityMag = Mathf.Abs(Physics.gravity.y);
                // At full depth the push is buoyancyFactor times the body's weight, so 1.4 leaves
                // a net upward 0.4 g before damping.
                float upwardForceMag = rb.mass * (gravityMag * buoyancyFactor) * depthRatio;

                rb.AddForce(Vector3.up * upwardForceMag, ForceMode.Force);
                rb.linearDamping = Mathf.Lerp(data.oldLinearDamping, waterLinearDamping, depthRatio);
                rb.angularDamping = Mathf.Lerp(data.oldAngularDamping, waterAngularDamping, depthRatio);
            } else {
                rb.linearDamping = data.oldLinearDamping;
                rb.angularDamping = data.oldAngularDamping;
            }
        }

        for (int i = 0; i < removalList.Count; i++) {
            trackedProps.Remove(removalList[i]);
        }
    }

    private void TriggerSurfaceSplash(Collider movingCollider) {
        // Downward speed is positive here, so rising bodies never splash.
        float speedTowardsSurface = -movingCollider.attachedRigidbody.linearVelocity.y;
        
        if (speedTowardsSurface > minSplashVelocity) {
            Vector3 splashPos = new Vector3(
                movingCollider.transform.position.x, waterCollider.bounds.max.y, movingCollider.transform.position.z
            );

            // Example: a vertical velocity of -6 gives a speed of 6, a big splash, a volume of 0.6
            // × 0.8 = 0.48 and a particle simulation speed of 1.2.
            bool isBigSplash = speedTowardsSurface >= bigSplashThreshold;

            PooledSplashFx fx = GetAvailableFx();

            fx.transform.position = splashPos;

            AudioClip selectedClip = isBigSplash ? bigSplashClip : smallSplashClip;
            float calculatedVolume = Mathf.Clamp01(speedTowardsSurface / 10f) * maxSplashVolume;

            fx.audioSource.clip = selectedClip;
            fx.audioSource.volume = calculatedVolume;
            fx.audioSource.pitch = Random.Range(1f - pitchRandomization, 1f + pitchRandomization);
            fx.audioSource.Play();

            ParticleSystem activeParticles = isBigSplash ? fx.bigSplash : fx.smallSplash;
            ParticleSystem inactiveParticles = isBigSplash ? fx.smallSplash : fx.bigSplash;

            // Clearing the other size keeps a reused slot from still showing a splash of the other
            // kind.
            if (inactiveParticles != null) {
                inactiveParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (activeParticles != null) {
                var mainModule = activeParticles.main;
                mainModule.simulationSpeed = Mathf.Clamp(speedTowardsSurface / 5f, 0.75f, 1.75f);
                // Stopping and clearing before Play restarts the effect from its beginning.
                activeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                activeParticles.Play(true);
            }
        }
    }
}
