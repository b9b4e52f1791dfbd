/*
 * Drives a flying, gravity-free monster that hunts the object tagged "Player". Update handles
 * perception each frame: it muffles the monster's mixer when walls block the player, plays
 * footsteps, fills a 0–100 detection meter from sight and hearing, and moves the state machine
 * from Wander through Search and a one-frame Detected decision into Chase or Flee. FixedUpdate
 * turns the current state and targetPos into a steering direction, adds a correction that keeps
 * the body between minSurfaceDist and maxSurfaceDist from the nearest surface, and imposes a
 * smoothed velocity and facing on the Rigidbody. Noise events from NoiseManager can also send it
 * to Search. Start must run first, because it finds the player and builds the probe directions.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NewMonsterAI : MonoBehaviour
{
    public enum State { Wander, Detected, Chase, Flee, Search, AggressiveWander }
    public State currentState = State.Wander;

    private Transform player;
    private NewPlayerMovement playerMovement;
    private Transform playerCam;
    private Rigidbody playerRb;

    private Rigidbody rb;
    private Vector3 wanderTarget;

    [Header("Audio")]
    public UnityEngine.Audio.AudioMixer monsterMixer;
    public AudioSource sfxSource;
    public AudioSource footstepsSource;
    public AudioClip DetectedClip;
    public AudioClip fleeClip;
    public AudioClip[] chaseGrowls;
    public AudioClip[] footstepClips;
    [Header("General Movement")]
    [Range(0f, 1f)] public float chaseChance = 0.8f;
    public float wanderSpeed = 3f;
    public float aggressiveWanderSpeed = 3.5f;
    public float chaseSpeed = 6f;
    public float fleeSpeed = 8f;
    public float searchSpeed = 5f;
    public float turnSpeed = 7f;
    public float velocitySmooth = 6f;

    [Header("Boid Wander Settings")]
    public float wanderCircleDistance = 2f;
    public float wanderCircleRadius = 0.75f;
    public float wanderJitter = 5f;

    public string lowPassParam = "MonsterLowPass";
    public float footstepVolumeWander = 0.6f;
    public float footstepVolumeAggressive = 0.65f;
    public float footstepVolumeChase = 0.75f;

    public float minChaseGrowlDelay = 15f;
    public float maxChaseGrowlDelay = 35f;
    /// <summary>
    /// Seconds left until the next chase growl; rerolled between minChaseGrowlDelay and
    /// maxChaseGrowlDelay.
    /// </summary>
    private float chaseGrowlTimer;

    public float stepDistance = 1.25f;
    private float targetCutoff;

    [Header("Audio Occlusion")]
    public float clearCutoff = 22000f;
    public float occludedCutoff = 700f;
    public float transitionSpeed = 5f;

    [Header("Detection")]
    public float detectRange = 20f;
    public float fieldOfView = 110f;
    public LayerMask visionMask;
    [Tooltip("detection units gained per second when seen.")] public float detectionBuildRate = 50f;
    [Tooltip("detection units lost per second when hidden.")] public float detectionDecayRate = 25f;
    /// <summary>
    /// Kept within 0–100 by HandleDetectionLevel; at 50 or more a wandering monster searches, and
    /// at 100 it reaches Detected or escalates Search to Chase.
    /// </summary>
    public float detectionLevel = 0f;
    /// <summary>
    /// Player camera rotation from the previous frame, so the turn factor measures only this
    /// frame's camera movement.
    /// </summary>
    private Quaternion lastPlayerCameraRotation;
    [Header("Detection Multipliers")]
    [Tooltip("Multiplier applied to the detection build rate if the player is crouched.")] public float crouchMult = 0.5f;
    [Tooltip("How much player movements boosts detection build.")] public float velocityWeight = 0.15f;
    [Tooltip("How much player camera movements boosts detection build.")] public float cameraWeight = 0.02f;

    [Header("Hearing")]
    public float hearVelocity = 4f;
    public float hearRange = 15f;

    [Header("Surface Control")]
    public LayerMask surfaceMask;
    public float minSurfaceDist = 1f;
    public float maxSurfaceDist = 3f;
    public float surfaceProbeRange = 10f;
    public int surfaceProbeSamples = 18;
    public float surfaceCorrectionWeight = 6f;
    public float correctionDamping = 0.75f;

    [Header("Steering Weights")]
    public float chaseWeight = 3f;
    public float fleeWeight = 2f;
    public float wanderWeight = 1f;
    public float searchWeight = 1f;

    [Header("Search Settings")]
    public float searchDuration = 4f;
    public float searchStopDistance = 1f;

    [Header("Flee Settings")]
    public float fleeDuration = 3f;
    [HideInInspector] public float timeSincePlayerDetected = 0f;

    [Header("Aggressive Wander Settings")]
    public float calmDownTime = 6f;

    /// <summary>
    /// Velocity the body is steered toward; it eases toward the desired velocity and is written
    /// straight onto the Rigidbody.
    /// </summary>
    private Vector3 currentVelocity;
    private Vector3 targetPos;
    private float searchTimer;
    private float fleeTimer;
    private float calmDownTimer;
    private Vector3 lastStepPos;
    /// <summary>
    /// Unit vectors built once in Start, so changing surfaceProbeSamples later has no effect.
    /// </summary>
    private Vector3[] probeDirections;
    private Vector3 smoothedCorrection = Vector3.zero;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Gravity is off so the monster can hold any height, and physics rotation is frozen
        // because facing is set only through MoveRotation in FixedUpdate.
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        // Needs an object tagged "Player" that has a NewPlayerMovement, a Rigidbody and a child
        // Camera; the later lookups and CanSeePlayer rely on each of them.
        player = GameObject.FindGameObjectWithTag("Player").transform;
        playerMovement = player.GetComponent<NewPlayerMovement>();
        playerRb = player.GetComponent<Rigidbody>();
        playerCam = player.GetComponentInChildren<Camera>().transform;
        lastPlayerCameraRotation = playerCam.rotation;

        // Seeds the wander point; ComputeWanderDir normalizes it onto the sphere of radius
        // wanderCircleRadius.
        wanderTarget = Random.insideUnitSphere * wanderCircleRadius;
        GenerateProbeDirections();
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled monster hears no
        // noises.
        NoiseManager.OnNoiseRegistered += HearNoise;
    }

    void OnDisable()
    {
        NoiseManager.OnNoiseRegistered -= HearNoise;
    }

    void Update()
    {
        UpdateSoundOcclusion();
        HandleFootsteps();
        timeSincePlayerDetected += Time.deltaTime;

        // Line of sight is checked once per frame and shared by the detection meter and the Chase
        // case.
        bool hasLOS = CanSeePlayer();
        HandleDetectionLevel(hasLOS);

        switch (currentState)
        {
            case State.Wander:
                if (CanHearPlayer())
                {
                    // Hearing the player lifts the meter to at least 50, so the Search branch
                    // below fires in the same frame.
                    detectionLevel = Mathf.Max(detectionLevel, 50f);
                }
                // A meter of 100 leads to Detected, and 50–99 starts a search at the player's
                // current position.
                if (detectionLevel >= 100f)
                {
                    sfxSource.PlayOneShot(DetectedClip);
                    currentState = State.Detected;
                }
                else if (detectionLevel >= 50f)
                {
                    sfxSource.PlayOneShot(DetectedClip);
                    targetPos = player.position;
                    currentState = State.Search;
                    searchTimer = searchDuration;
                }
                break;
            case State.Detected:
                // Detected lasts one frame. With chaseChance 0.8, Random.value is below it 80% of
                // the time, which leads to Chase; otherwise it is Flee.
                timeSincePlayerDetected = 0f;
                targetPos = player.position;

                if (Random.value < chaseChance)
                {
                    currentState = State.Chase;
                    chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
                    // Needs at least one clip in chaseGrowls, because this index is not guarded.
                    sfxSource.PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
                }
                else
                {
                    fleeTimer = fleeDuration;
                    currentState = State.Flee;
                }
                break;

            case State.Chase:
                HandleChaseGrowls();
                // Losing sight for a single frame drops the monster into Search, aimed at the last
                // position where the player was seen.
                if (hasLOS)
                {
                    timeSincePlayerDetected = 0f;
                    targetPos = player.position;
                }
                else
                {
                    searchTimer = searchDuration;
                    currentState = State.Search;
                }
                break;

            case State.Flee:
                fleeTimer -= Time.deltaTime;
                // Flee ends after fleeDuration seconds, and the monster returns to Wander.
                if (fleeTimer <= 0f) currentState = State.Wander;
                break;

            case State.Search:
                // Full detection during a search escalates straight to Chase. Otherwise the search
                // ends on timeout or within searchStopDistance of targetPos.
                if (detectionLevel >= 100f)
                {
                    targetPos = player.position;
                    currentState = State.Chase;
                    chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
                    sfxSource.PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
                }
                else
                {
                    searchTimer -= Time.deltaTime;
                    float dist = Vector3.Distance(transform.position, targetPos);
                    if (searchTimer <= 0f || dist < searchStopDistance)
                    {
                        // Capping the meter at 25 keeps Wander from re-entering Search next frame
                        // unless sight or hearing raises it again.
                        detectionLevel = Mathf.Min(detectionLevel, 25f);
                        currentState = State.Wander;
                    }
                }
                break;
        }
    }

    void FixedUpdate()
    {
        // Flee and Search leave footstepsSource.volume at whatever the last Wander or Chase step
        // set.
        Vector3 desiredDir = Vector3.zero;
        float targetSpeed = 0f;

        switch (currentState)
        {
            case State.Wander:
                desiredDir += ComputeWanderDir() * wanderWeight;
                targetSpeed = wanderSpeed;
                if (footstepsSource) footstepsSource.volume = footstepVolumeWander;
                break;

            case State.Chase:
                desiredDir += (targetPos - transform.position).normalized * chaseWeight;
                targetSpeed = chaseSpeed;
                if (footstepsSource) footstepsSource.volume = footstepVolumeChase;
                break;

            case State.Flee:
                // Flee steers directly away from the player's live position, not from targetPos.
                desiredDir += (transform.position - player.position).normalized * fleeWeight;
                targetSpeed = fleeSpeed;
                break;

            case State.Search:
                desiredDir += (targetPos - transform.position).normalized * searchWeight;
                targetSpeed = searchSpeed;
                break;
            case State.Detected:
                // With no desired direction and zero speed, any surface correction still yields a
                // zero target velocity, so the monster eases to a stop.
                desiredDir = Vector3.zero;
                targetSpeed = 0;
                break;
        }

        Vector3 currentCorrection = ComputeSurfaceCorrection();
        // A correctionDamping of 0.75 moves three quarters of the way to the new correction each
        // physics step.
        smoothedCorrection = Vector3.Lerp(smoothedCorrection, currentCorrection, correctionDamping);
        // At weight 6, a correction of length 1 outweighs the chase weight of 3, so keeping
        // surface distance wins over pursuit.
        desiredDir += smoothedCorrection * surfaceCorrectionWeight;

        // Skips near-zero directions, which cannot be normalized or used for LookRotation.
        if (desiredDir.sqrMagnitude > 0.001f)
        {
            Vector3 targetVelocity = desiredDir.normalized * targetSpeed;
            // At the default velocitySmooth of 6 and a 0.02 s step, the Lerp factor is 0.12 per
            // step.
            currentVelocity = Vector3.Lerp(currentVelocity, targetVelocity, velocitySmooth * Time.fixedDeltaTime);
            // VelocityChange by the difference sets the Rigidbody's velocity exactly to
            // currentVelocity, whatever the mass.
            rb.AddForce(currentVelocity - rb.linearVelocity, ForceMode.VelocityChange);

            // Faces the travel direction, including its vertical part, while keeping world up as
            // the roll reference.
            Quaternion lookRot = Quaternion.LookRotation(currentVelocity.normalized, Vector3.up);
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, lookRot, turnSpeed * Time.fixedDeltaTime));
        }
    }

    private void HandleDetectionLevel(bool hasLOS)
    {
        if (hasLOS)
        {
            // Example: a crouched, motionless player whose camera does not turn fills the meter at
            // 50 × 0.5 = 25 units per second, so from 0 it takes 4 s. A standing player moving at
            // 5 m/s gives a speed factor of 1.75 and fills it at 87.5 per second.
            float crouchFactor = playerMovement.crouching ? crouchMult : 1f;
            float speedFactor = 1f + playerRb.linearVelocity.magnitude * velocityWeight;
            float angle = Quaternion.Angle(playerCam.rotation, lastPlayerCameraRotation);
            lastPlayerCameraRotation = playerCam.rotation;
            // Dividing by deltaTime turns the per-frame angle into degrees per second, so at
            // cameraWeight 0.02 a 90 deg/s turn gives a factor of 2.8 at any frame rate. A paused
            // frame (deltaTime 0) counts no turn.
            float turnFactor = 1f + (Time.deltaTime > 0f ? angle / Time.deltaTime : 0f) * cameraWeight;

            detectionLevel += detectionBuildRate * crouchFactor * speedFactor * turnFactor * Time.deltaTime;
        }
        else
        {
            detectionLevel -= detectionDecayRate * Time.deltaTime;
            // Refreshing the baseline while hidden stops camera turns made out of sight from
            // counting on the first visible frame.
            lastPlayerCameraRotation = playerCam.rotation;
        }

        detectionLevel = Mathf.Clamp(detectionLevel, 0f, 100f);
    }

    private bool CanSeePlayer()
    {
        // Measures to the player's camera, the eye point. With fieldOfView 110, the target must
        // lie within 55° of forward.
        Vector3 dir = playerCam.position - transform.position;
        if (dir.magnitude > detectRange) return false;
        if (Vector3.Angle(transform.forward, dir) > fieldOfView * 0.5f) return false;
        // Any collider on visionMask between the monster and the camera blocks sight.
        if (Physics.Linecast(transform.position, playerCam.position, visionMask)) return false;
        return true;
    }

    private bool CanSeeTarget(Transform target, float heightOffset = 0f)
    {
        if (target == null) return false;
        Vector3 dir = (target.position + Vector3.up * heightOffset) - transform.position;
        float distance = dir.magnitude;

        if (distance > detectRange) return false;
        if (Vector3.Angle(transform.forward, dir) > fieldOfView * 0.5f) return false;

        // Sight counts only if the first hit on visionMask is the target or one of its children;
        // hitting nothing returns false.
        if (Physics.Raycast(transform.position, dir.normalized, out RaycastHit hit, distance, visionMask))
            return (hit.transform == target || hit.transform.IsChildOf(target));

        return false;
    }

    private bool CanHearPlayer()
    {
        // Passive hearing reaches only half of hearRange, 7.5 m at the default, and is blocked by
        // the same vision mask.
        if (Vector3.Distance(transform.position, playerCam.position) > hearRange / 2)
            return false;
        else if (Physics.Linecast(transform.position, playerCam.position, visionMask))
            return false;
        else
        {
            // Only horizontal speed counts, so falling or jumping straight up makes no noise. The
            // player must move faster than hearVelocity, 4 m/s by default.
            Vector3 flatVelocity = new Vector3(playerRb.linearVelocity.x, 0f, playerRb.linearVelocity.z);
            return flatVelocity.magnitude > hearVelocity;
        }
    }

    public void HearNoise(NoiseManager.NoiseEvent noise)
    {
        // Chase and Flee ignore noises. Any other state, including an active search, is redirected
        // to the newest noise within the full hearRange, and its timer restarts.
        if (currentState == State.Chase || currentState == State.Flee) return;
        if (Vector3.Distance(transform.position, noise.location) <= hearRange)
        {
            sfxSource.PlayOneShot(DetectedClip);
            targetPos = noise.location;
            currentState = State.Search;
            searchTimer = searchDuration;
        }
    }

    public void UpdateSoundOcclusion()
    {
        Vector3 monsterPos = transform.position;
        Vector3 toPlayer = player.position - monsterPos;
        float dist = toPlayer.magnitude;
        bool isOccluded = true;

        // This ray uses the default layer mask. The path counts as clear if the first hit is the
        // player, one of its children, or nothing at all.
        if (Physics.Raycast(monsterPos, toPlayer.normalized, out RaycastHit hit, dist))
        {
            if (hit.transform == player || hit.transform.IsChildOf(player))
            {
                isOccluded = false;
            }
        }
        else
        {
            isOccluded = false;
        }

        targetCutoff = isOccluded ? occludedCutoff : clearCutoff;

        monsterMixer.GetFloat(lowPassParam, out float currentCutoff);
        // At transitionSpeed 5 and 60 fps, each frame closes about 8% of the gap to the target
        // cutoff.
        float newCutoff = Mathf.Lerp(currentCutoff, targetCutoff, Time.deltaTime * transitionSpeed);
        monsterMixer.SetFloat(lowPassParam, newCutoff);
    }

    private void HandleChaseGrowls()
    {
        // A timer that is already spent is rerolled without playing a growl, so entering Chase
        // never triggers an immediate double growl from here.
        if (chaseGrowlTimer <= 0f)
        {
            chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
            return;
        }

        chaseGrowlTimer -= Time.deltaTime;

        if (chaseGrowlTimer <= 0f)
        {
            if (chaseGrowls != null && chaseGrowls.Length > 0 && sfxSource != null)
            {
                sfxSource.PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            }

            chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
        }
    }
    private void HandleFootsteps()
    {
        if (footstepClips == null || footstepClips.Length == 0 || footstepsSource == null)
            return;

        // Below 0.05 m/s the monster counts as still, and the step anchor follows it. After
        // stopping, the first step sounds only after a full stepDistance of travel.
        bool isMoving = rb.linearVelocity.magnitude > 0.05f;

        if (isMoving)
        {
            // Check if we should play a step
            float distanceFromLastStep = Vector3.Distance(transform.position, lastStepPos);
            // One step per stepDistance travelled; at a chase speed of 6 m/s and a 1.25 m step,
            // that is about 4.8 steps per second.
            if (distanceFromLastStep >= stepDistance)
            {
                footstepsSource.PlayOneShot(footstepClips[Random.Range(0, footstepClips.Length)]);
                lastStepPos = transform.position;
            }
        }
        else
        {
            lastStepPos = transform.position;
        }
    }

    private Vector3 ComputeWanderDir()
    {
        // Scaled by the physics step, so at wanderJitter 5 and 0.02 s each axis moves by at most
        // 0.1 per step.
        float jitter = wanderJitter * Time.fixedDeltaTime;
        wanderTarget += new Vector3(Random.Range(-1f, 1f) * jitter,
                                    Random.Range(-1f, 1f) * jitter,
                                    Random.Range(-1f, 1f) * jitter);
        wanderTarget = wanderTarget.normalized * wanderCircleRadius;
        // The jittered point sits on a sphere wanderCircleDistance ahead. It includes a vertical
        // part, so wandering drifts in 3D.
        return (transform.forward * wanderCircleDistance + wanderTarget).normalized;
    }

    private void GenerateProbeDirections()
    {
        probeDirections = new Vector3[surfaceProbeSamples];

        for (int i = 0; i < surfaceProbeSamples; i++)
        {
            // Fibonacci sphere: phi spreads cos(phi) evenly from 1 down, and i = 0 points straight
            // up. Because i stops at n − 1, the last sample (−0.89 for n = 18) never points
            // straight down.
            float phi = Mathf.Acos(1f - 2f * i / surfaceProbeSamples);
            // Steps theta by π(1+√5) radians per sample. Modulo 2π, that is a golden-angle step of
            // about 2.4 rad in the reverse direction.
            float theta = Mathf.PI * (1 + Mathf.Sqrt(5)) * i;

            probeDirections[i] = new Vector3(
                Mathf.Sin(phi) * Mathf.Cos(theta),
                Mathf.Cos(phi),
                Mathf.Sin(phi) * Mathf.Sin(theta)
            );
        }
    }

    private Vector3 ComputeSurfaceCorrection()
    {
        Vector3 surfaceVector = Vector3.zero;
        float shortest = float.MaxValue;
        RaycastHit nearestHit = default;

        for (int i = 0; i < probeDirections.Length; i++)
        {
            if (Physics.Raycast(transform.position, probeDirections[i],
                               out RaycastHit hit, surfaceProbeRange, surfaceMask))
            {
                if (hit.distance < shortest)
                {
                    shortest = hit.distance;
                    nearestHit = hit;
                }
            }
        }

        // Uses only the nearest hit across all probes; with no hit within surfaceProbeRange, the
        // correction is zero.
        if (shortest < float.MaxValue)
        {
            Vector3 awayFromSurface = transform.position - nearestHit.point;
            float currentDist = awayFromSurface.magnitude;
            // Falls back to the surface normal when the monster sits on the hit point, where the
            // away vector cannot be normalized.
            Vector3 normal = currentDist > 0.001f ? awayFromSurface / currentDist : nearestHit.normal;

            // Inside the [min, max] band the target is the current position, so the correction is
            // zero. Example: with the nearest hit 5 m away and a max of 3, the result points 2 m
            // toward the surface.
            float targetDist = Mathf.Clamp(currentDist, minSurfaceDist, maxSurfaceDist);
            Vector3 targetPoint = nearestHit.point + normal * targetDist;
            surfaceVector = (targetPoint - transform.position);
        }

        return surfaceVector;
    }

    void OnDrawGizmosSelected()
    {
        // Probe directions exist only after Start, so nothing is drawn outside play mode.
        if (!Application.isPlaying || probeDirections == null) return;

        Gizmos.color = Color.cyan;
        float halfFov = fieldOfView / 2f;
        // The view cone is drawn only as a horizontal fan around world up.
        Quaternion leftRayRotation = Quaternion.AngleAxis(-halfFov, Vector3.up);
        Quaternion rightRayRotation = Quaternion.AngleAxis(halfFov, Vector3.up);
        Vector3 leftRayDirection = leftRayRotation * transform.forward;
        Vector3 rightRayDirection = rightRayRotation * transform.forward;

        Gizmos.DrawRay(transform.position, transform.forward * detectRange);
        Gizmos.DrawRay(transform.position, leftRayDirection * detectRange);
        Gizmos.DrawRay(transform.position, rightRayDirection * detectRange);

        Gizmos.color = Color.yellow;
        for (int i = 0; i < probeDirections.Length; i++)
        {
            Gizmos.DrawRay(transform.position, probeDirections[i] * surfaceProbeRange);
        }

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, minSurfaceDist);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, maxSurfaceDist);
    }

}
