/*
 * Moves a gravity-free monster through a five-state machine. Each frame Update raises or lowers a
 * 0 to 100 detection level from sight and hearing, uses it to pick the state and a target point,
 * and plays sounds. Each physics step FixedUpdate turns the state and target into a steering
 * direction, adds a push that holds the body between a minimum and maximum distance from the
 * nearest surface, and sets the Rigidbody velocity from the result. NoiseManager events can switch
 * it to Search between frames. When it loses sight while chasing, it follows the
 * MonsterBreadcrumbs trail and drops to Search when no scent target comes back. Start must run
 * first, since the other methods use the references and probe directions it sets.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(MonsterBreadcrumbs))]
public class BreadMonsterAI : MonoBehaviour
{
    /// <summary>
    /// Detected never lasts past the Update that reads it: it resolves at once to Chase or Flee,
    /// while Flee and Search end back in Wander.
    /// </summary>
    public enum State { Wander, Detected, Chase, Flee, Search }
    public State currentState = State.Wander;

    [Header("General Movement")]
    [Range(0f, 1f)] public float chaseChance = 0.8f;
    /// <summary>
    /// Speeds set the length of the target velocity in FixedUpdate. velocitySmooth and turnSpeed
    /// are multiplied by the fixed time step, so 6 at a 0.02 s step moves the velocity 12% of the
    /// way to its target each step.
    /// </summary>
    public float wanderSpeed = 3f, chaseSpeed = 6f, fleeSpeed = 8f, searchSpeed = 5f, turnSpeed = 7f, velocitySmooth = 6f;

    [Header("Boid Wander Settings")]
    public float wanderCircleDistance = 2f, wanderCircleRadius = 0.75f, wanderJitter = 5f;

    // Reference components
    private Transform player, playerCam;
    private NewPlayerMovement playerMovement;
    private Rigidbody playerRb, rb;
    private MonsterBreadcrumbs breadcrumbs;

    [Header("Audio")]
    public AudioSource sfxSource, footstepsSource;
    public AudioClip DetectedClip;
    public AudioClip[] chaseGrowls, footstepClips;
    /// <summary>
    /// Seconds until the next chase growl; a value at or below zero makes HandleChaseGrowls draw a
    /// new delay without growling.
    /// </summary>
    private float chaseGrowlTimer = 0f;
    public float footstepVolumeWander = 0.6f, footstepVolumeChase = 0.75f;
    public float minChaseGrowlDelay = 15f, maxChaseGrowlDelay = 35f, stepDistance = 1.25f;

    [Header("Detection")]
    public float detectRange = 20f, fieldOfView = 110f;
    public LayerMask visionMask;
    [Tooltip("detection units gained per second when seen.")]
    public float detectionBuildRate = 50f;
    [Tooltip("detection units lost per second when hidden.")]
    public float detectionDecayRate = 25f;

    [Header("Detection Multipliers")]
    [Tooltip("Multiplier applied to the detection build rate if the player is crouched.")]
    public float crouchMult = 0.5f;
    [Tooltip("How much player movements boosts detection build.")]
    public float velocityWeight = 0.15f;
    [Tooltip("How much player camera movements boosts detection build.")]
    public float cameraWeight = 0.02f;
    /// <summary>
    /// Kept between 0 and 100. From Wander, 50 starts a Search and 100 leads to Detected, and from
    /// Search 100 leads to Chase.
    /// </summary>
    [HideInInspector] public float detectionLevel = 0f;
    /// <summary>
    /// Camera rotation from the last frame, compared against the current one to measure how far the
    /// player turned.
    /// </summary>
    private Quaternion lastPlayerCameraRotation;

    [Header("Hearing")]
    public float hearVelocity = 4f, hearRange = 15f;

    [Header("Surface Control")]
    public LayerMask surfaceMask;
    public float minSurfaceDist = 1f, maxSurfaceDist = 3f, surfaceProbeRange = 10f;
    public int surfaceProbeSamples = 18;
    /// <summary>
    /// The correction is damped by correctionDamping each step and then scaled by
    /// surfaceCorrectionWeight before it is added to the state's steering vector.
    /// </summary>
    public float surfaceCorrectionWeight = 6f, correctionDamping = 0.75f;

    [Header("Steering Weights")]
    public float chaseWeight = 3f, fleeWeight = 2f, wanderWeight = 1f, searchWeight = 1f;

    [Header("Search Settings")]
    public float searchDuration = 4f, searchStopDistance = 1f;

    [Header("Flee Settings")]
    public float fleeDuration = 3f;

    /// <summary>
    /// Reset to zero in Detected and on every Chase frame with sight, and grows by the frame time
    /// otherwise.
    /// </summary>
    [HideInInspector] public float timeSincePlayerDetected = 0f;
    /// <summary>
    /// currentVelocity is the smoothed velocity written to the Rigidbody, targetPos the point that
    /// Chase and Search steer to, wanderTarget the offset on the wander sphere, and
    /// smoothedCorrection the damped surface push.
    /// </summary>
    private Vector3 currentVelocity, targetPos, wanderTarget, smoothedCorrection = Vector3.zero;
    private float searchTimer, fleeTimer, calmDownTimer;
    private Vector3 lastStepPos;
    /// <summary>
    /// Built once in Start from surfaceProbeSamples, so later changes to that count have no effect.
    /// The directions are in world space and do not turn with the body.
    /// </summary>
    private Vector3[] probeDirections;

    void Start()
    {
        // Initialize all references and variables
        breadcrumbs = GetComponent<MonsterBreadcrumbs>();
        rb = GetComponent<Rigidbody>();
        // With gravity off and rotation frozen, only FixedUpdate's velocity change and
        // MoveRotation move and turn the body.
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        // Start needs an object tagged Player that has a NewPlayerMovement, a Rigidbody and a
        // child Camera; the camera's transform is where sight and hearing are measured to.
        player = GameObject.FindGameObjectWithTag("Player").transform;
        playerMovement = player.GetComponent<NewPlayerMovement>();
        playerRb = player.GetComponent<Rigidbody>();
        playerCam = player.GetComponentInChildren<Camera>().transform;

        // Seeding the last rotation keeps the first frame in view from counting a turn measured
        // from an unset rotation.
        lastPlayerCameraRotation = playerCam.rotation;
        // The first ComputeWanderDir call renormalizes this point onto the sphere surface.
        wanderTarget = Random.insideUnitSphere * wanderCircleRadius;
        GenerateProbeDirections();
    }
    // Handles noise events
    void OnEnable() => NoiseManager.OnNoiseRegistered += HearNoise;
    void OnDisable() => NoiseManager.OnNoiseRegistered -= HearNoise;

    // Handle state machine
    void Update()
    {
        // Footsteps run in every state, driven only by movement.
        HandleFootsteps();
        timeSincePlayerDetected += Time.deltaTime;

        // Detection is updated before the switch so that each state's thresholds see this frame's
        // level.
        bool hasLOS = CanSeePlayer();
        HandleDetectionLevel(hasLOS);

        switch (currentState)
        {
            case State.Wander:
                // Hearing lifts the level to at least 50, which is enough on its own to start a
                // Search this frame, but it never pushes the level higher.
                if (CanHearPlayer()) detectionLevel = Mathf.Max(detectionLevel, 50f);

                if (detectionLevel >= 100f)
                {
                    sfxSource.PlayOneShot(DetectedClip);
                    currentState = State.Detected;
                }
                else if (detectionLevel >= 50f)
                {
                    sfxSource.PlayOneShot(DetectedClip);
                    // The search heads for where the player stood at this moment and does not
                    // follow the player afterwards.
                    targetPos = player.position;
                    currentState = State.Search;
                    searchTimer = searchDuration;
                }
                break;

            case State.Detected:
                timeSincePlayerDetected = 0f;
                targetPos = player.position;

                if (Random.value < chaseChance)
                {
                    currentState = State.Chase;
                    // The first growl plays at once, and the timer schedules the next one 15 to 35
                    // s later with the default delays.
                    chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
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
                if (hasLOS)
                {
                    timeSincePlayerDetected = 0f;
                    targetPos = player.position;
                    // While the player is in view the trail is emptied, so the trail only holds
                    // positions from after sight was lost.
                    breadcrumbs.ClearTrail();
                }
                else
                {
                    // Out of sight, the player's position and speed are fed to the trail every
                    // frame and the monster steers to whatever scent point comes back. Without one
                    // it searches at the last targetPos.
                    breadcrumbs.UpdateTrail(player.position, playerRb.linearVelocity.magnitude);
                    if (breadcrumbs.TryGetScentTarget(transform.position, out Vector3 freshTarget))
                    {
                        targetPos = freshTarget;
                    }
                    else
                    {
                        searchTimer = searchDuration;
                        currentState = State.Search;
                    }
                }
                break;

            case State.Flee:
                fleeTimer -= Time.deltaTime;
                if (fleeTimer <= 0) currentState = State.Wander;
                break;

            case State.Search:
                // Full detection here skips Detected and its flee roll and goes straight to Chase.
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
                    float searchDist = Vector3.Distance(transform.position, targetPos);

                    if (searchTimer <= 0 || searchDist < searchStopDistance)
                    {
                        // Capping the level at 25 means the next Wander must build another 25
                        // units before it can start a new Search at 50; at 50 per second in plain
                        // view that takes half a second.
                        detectionLevel = Mathf.Min(detectionLevel, 25f);
                        currentState = State.Wander;
                    }
                }
                break;
        }
    }

    // Handle physics movement
    void FixedUpdate()
    {
        Vector3 desired = Vector3.zero;
        float speed = 0f;

        switch (currentState)
        {
            case State.Wander:
                desired += ComputeWanderDir() * wanderWeight;
                speed = wanderSpeed;
                if (footstepsSource) footstepsSource.volume = footstepVolumeWander;
                break;
            case State.Chase:
                desired += (targetPos - transform.position).normalized * chaseWeight;
                speed = chaseSpeed;
                if (footstepsSource) footstepsSource.volume = footstepVolumeChase;
                break;
            case State.Flee:
                // Flee steers straight away from the player's current position and ignores
                // targetPos.
                desired += (transform.position - player.position).normalized * fleeWeight;
                speed = fleeSpeed;
                break;
            case State.Search:
                desired += (targetPos - transform.position).normalized * searchWeight;
                speed = searchSpeed;
                break;
            case State.Detected:
                // Detected adds no steering, but the surface correction below is still added.
                // Speed 0 makes the target velocity zero, so the body slows toward a stop.
                desired = Vector3.zero;
                speed = 0f;
                break;
        }

        Vector3 rawCorrection = ComputeSurfaceCorrection();
        // A damping of 0.75 moves the smoothed push three quarters of the way to the new
        // correction each step.
        smoothedCorrection = Vector3.Lerp(smoothedCorrection, rawCorrection, correctionDamping);
        desired += smoothedCorrection * surfaceCorrectionWeight;

        // When the summed vector is nearly zero, no force or turn is applied that step.
        if (desired.sqrMagnitude > 0.001f)
        {
            // Normalizing means the weights only choose the direction, and the state's speed alone
            // sets how fast.
            Vector3 targetVel = desired.normalized * speed;
            currentVelocity = Vector3.Lerp(currentVelocity, targetVel, velocitySmooth * Time.fixedDeltaTime);
            // Adding the difference as a VelocityChange sets the Rigidbody velocity to
            // currentVelocity regardless of mass.
            rb.AddForce(currentVelocity - rb.linearVelocity, ForceMode.VelocityChange);

            // Facing the direction of travel matters because transform.forward is used for the
            // field of view and for the wander sphere.
            Quaternion targetRot = Quaternion.LookRotation(currentVelocity.normalized, Vector3.up);
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetRot, turnSpeed * Time.fixedDeltaTime));
        }
    }

    // Calculates how fast the monster should be noticing the player.
    void HandleDetectionLevel(bool hasLOS)
    {
        if (hasLOS)
        {
            // Example: a crouched player moving at 4 units/s without turning gives 0.5 × (1 + 4 ×
            // 0.15) = 0.8, so the level rises 40 units/s and fills in 2.5 s.
            float stealthFactor = playerMovement.crouching ? crouchMult : 1f;
            float velocityFactor = 1f + playerRb.linearVelocity.magnitude * velocityWeight;
            float angle = Quaternion.Angle(playerCam.rotation, lastPlayerCameraRotation);
            lastPlayerCameraRotation = playerCam.rotation;
            // The angle is divided by deltaTime to get degrees per second. Turning at 90 degrees/s
            // with a weight of 0.02 gives a factor of 2.8. A paused frame (deltaTime 0) counts no
            // turn.
            float turnFactor = 1f + (Time.deltaTime > 0f ? angle / Time.deltaTime : 0f) * cameraWeight;

            detectionLevel += detectionBuildRate * stealthFactor * velocityFactor * turnFactor * Time.deltaTime;
        }
        else
        {
            detectionLevel -= detectionDecayRate * Time.deltaTime;
            // Keeping the rotation current while hidden stops a turn made out of sight from
            // counting once the player is seen again.
            lastPlayerCameraRotation = playerCam.rotation;
        }
        detectionLevel = Mathf.Clamp(detectionLevel, 0, 100f);
    }

    // BreadMonster can detect player if in range, has LOS, and the player is in their FOV
    bool CanSeePlayer()
    {
        // Distance and angle are checked before the physics cast. The angle is a full 3D angle, so
        // with the default 110 the camera must lie within 55 degrees of forward in any direction,
        // up and down included.
        Vector3 diff = playerCam.position - transform.position;
        if (diff.magnitude > detectRange) return false;
        if (Vector3.Angle(transform.forward, diff) > fieldOfView * 0.5f) return false;
        // Any collider in visionMask on the segment blocks sight.
        if (Physics.Linecast(transform.position, playerCam.position, visionMask)) return false;
        return true;
    }

    // BreadMonster can see a target if it is in range, in their FOV, and the vision ray hits the target first
    bool CanSeeTarget(Transform target, float heightOffset = 0f)
    {
        if (target == null) return false;
        // This test passes only when the ray's first hit is the target or one of its children, so
        // a ray that hits nothing returns false.
        Vector3 toTarget = target.position + Vector3.up * heightOffset - transform.position;
        float distance = toTarget.magnitude;
        if (distance > detectRange) return false;
        if (Vector3.Angle(transform.forward, toTarget) > fieldOfView * 0.5f) return false;
        if (Physics.Raycast(transform.position, toTarget.normalized, out RaycastHit hit, distance, visionMask))
        {
            if (hit.transform == target || hit.transform.IsChildOf(target)) return true;
        }
        return false;
    }

    // BreadMonster can hear the player if they are within range, are not behind a wall, and are not too slow
    bool CanHearPlayer()
    {
        if (Vector3.Distance(transform.position, playerCam.position) > hearRange) return false;
        // Hearing uses the same wall test as sight but no field of view, and only horizontal speed
        // counts, so falling or jumping alone is not heard.
        if (Physics.Linecast(transform.position, playerCam.position, visionMask)) return false;
        Vector3 hSpeed = new Vector3(playerRb.linearVelocity.x, 0, playerRb.linearVelocity.z);
        return hSpeed.magnitude > hearVelocity;
    }

    // Determines how the BreadMonster should respond to external noise
    public void HearNoise(NoiseManager.NoiseEvent noise)
    {
        // Noise is ignored while chasing or fleeing. Otherwise a noise within hearRange plays
        // DetectedClip and starts a new Search at the noise, even when a search is already
        // running.
        if (currentState == State.Chase || currentState == State.Flee) return;
        if (Vector3.Distance(transform.position, noise.location) <= hearRange)
        {
            sfxSource.PlayOneShot(DetectedClip);
            targetPos = noise.location;
            currentState = State.Search;
            searchTimer = searchDuration;
        }
    }

    // Plays a random "growl" sound during chase state
    void HandleChaseGrowls()
    {
        // This branch only draws a new delay, without a growl, when the countdown arrives already
        // at zero or below.
        if (chaseGrowlTimer <= 0f)
        {
            chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
            return;
        }

        chaseGrowlTimer -= Time.deltaTime;
        if (chaseGrowlTimer <= 0f)
        {
            if (chaseGrowls != null && chaseGrowls.Length > 0 && sfxSource != null) sfxSource.PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            chaseGrowlTimer = Random.Range(minChaseGrowlDelay, maxChaseGrowlDelay);
        }
    }

    // Plays a random footstep sound every time the BreadMonster moves a certain distance
    void HandleFootsteps()
    {
        if (footstepClips == null || footstepClips.Length == 0 || footstepsSource == null) return;

        // When the body is nearly still, lastStepPos follows it, so the first step after moving
        // again needs a full stepDistance. At chaseSpeed 6 and stepDistance 1.25 that is about 4.8
        // steps per second.
        if (rb.linearVelocity.magnitude > 0.05f)
        {
            if (Vector3.Distance(transform.position, lastStepPos) >= stepDistance)
            {
                footstepsSource.PlayOneShot(footstepClips[Random.Range(0, footstepClips.Length)]);
                lastStepPos = transform.position;
            }
        }
        else lastStepPos = transform.position;
    }

    // Determines where the BreadMonster should wander based on the target vector (which he is always moving towards), circle position vector (set distance in front illustrating where he wants to walk), 
    // and wander target vector (smooths out altitude changes relative to the circle vector).
    Vector3 ComputeWanderDir()
    {
        // At a 0.02 s step the default jitter is at most 0.1 per axis before the point is pulled
        // back to radius 0.75, so the heading drifts slowly. The offset can bend the heading at
        // most about 20.6 degrees, from atan(0.75 / 2), off forward per step.
        float jitter = wanderJitter * Time.fixedDeltaTime;
        wanderTarget += new Vector3(
            Random.Range(-1f, 1f) * jitter,
            Random.Range(-1f, 1f) * jitter,
            Random.Range(-1f, 1f) * jitter
        );
        wanderTarget = wanderTarget.normalized * wanderCircleRadius;
        return (transform.forward * wanderCircleDistance + wanderTarget).normalized;
    }

    // Generates probe vectors for the surface correction algorithm.
    void GenerateProbeDirections()
    {
        probeDirections = new Vector3[surfaceProbeSamples];
        for (int i = 0; i < surfaceProbeSamples; i++)
        {
            // This spreads points over the sphere on a golden-angle spiral. i = 0 points straight
            // up, and cos(phi) falls toward -1 without reaching it, so with 18 samples the lowest
            // probe has a y of about -0.89.
            float phi = Mathf.Acos(1f - 2f * i / surfaceProbeSamples);
            float theta = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
            probeDirections[i] = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
        }
    }

    // Sends out many probe raycasts around the BreadMonster to detect walls/surfaces nearby. It then creates a correction vector that tells the Monster to move to
    // a place that is a set distance from the closest surface.
    Vector3 ComputeSurfaceCorrection()
    {
        Vector3 bestCorr = Vector3.zero;
        float bestHit = float.MaxValue;
        RaycastHit bestInfo = new RaycastHit();

        // Only the nearest hit within surfaceProbeRange is kept. When nothing is hit the
        // correction is zero.
        for (int i = 0; i < probeDirections.Length; i++)
        {
            if (Physics.Raycast(transform.position, probeDirections[i], out var info, surfaceProbeRange, surfaceMask))
            {
                if (info.distance < bestHit)
                {
                    bestHit = info.distance;
                    bestInfo = info;
                }
            }
        }

        if (bestHit < float.MaxValue)
        {
            Vector3 away = transform.position - bestInfo.point;
            float dist = away.magnitude;
            // The push uses the line from the hit point to the body, and falls back to the surface
            // normal when the body sits on the point.
            Vector3 normalAway = dist > 0.001f ? away / dist : bestInfo.normal;
            float clampedDist = Mathf.Clamp(dist, minSurfaceDist, maxSurfaceDist);
            // Inside the min to max band the correction is zero. Example: 0.4 from a wall with min
            // 1 gives a push of 0.6 away, which becomes 3.6 after the weight of 6 and outweighs
            // chaseWeight 3; at 5 with max 3 it pulls 2 toward the wall.
            bestCorr = bestInfo.point + normalAway * clampedDist - transform.position;
        }
        return bestCorr;
    }

    void OnDrawGizmosSelected()
    {
        // Probe directions exist only after Start, so nothing is drawn outside play mode.
        if (!Application.isPlaying || probeDirections == null) return;

        Gizmos.color = Color.cyan;
        float half = fieldOfView / 2f;
        // The field-of-view lines rotate only about world up, so they show the horizontal edges of
        // the cone.
        Quaternion rotL = Quaternion.AngleAxis(-half, Vector3.up);
        Quaternion rotR = Quaternion.AngleAxis(half, Vector3.up);
        Vector3 leftDir = rotL * transform.forward;
        Vector3 rightDir = rotR * transform.forward;

        Gizmos.DrawRay(transform.position, transform.forward * detectRange);
        Gizmos.DrawRay(transform.position, leftDir * detectRange);
        Gizmos.DrawRay(transform.position, rightDir * detectRange);

        Gizmos.color = Color.yellow;
        for (int i = 0; i < probeDirections.Length; i++) Gizmos.DrawRay(transform.position, probeDirections[i] * surfaceProbeRange);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, minSurfaceDist);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, maxSurfaceDist);
    }
}
