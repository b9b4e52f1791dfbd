using UnityEngine;

public class FootstepSoundPlayer : MonoBehaviour
{
    public AudioClip[] footstepSounds; // Assign 4-6 footstep clips
    public AudioSource audioSource;
    public NewPlayerMovement playerMovement;

    [Header("Step Settings")]
    public float minDistancePerStep = 0.5f; // Minimum distance before playing sound (when walking slowly)
    public float maxDistancePerStep = 2f;   // Maximum distance before playing sound (when running fast)
    public float minStepSpeed = 1f;         // Speed at which the min distance is used
    public float maxStepSpeed = 5f;         // Speed at which the max distance is used
    public float playerFullSpeed = 11f;     // Speed at which the player needs to move to get a 100% footstep volume

    [Header("Pitch Settings")]
    public float minPitch = 0.8f;           // Minimum random pitch
    public float maxPitch = 0.9f;           // Maximum random pitch
    
    [Header("Randomness")]
    public float volumeVariance = 0.01f;    // Subtle volume variation to make steps feel randomized
    
    private Rigidbody rb;

    private Vector3 lastStepPosition; // Stores the position where the last footstep sound  was played
    
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }
    
    /// <summary>
    /// Plays a step each time the distance travelled since the last step passes a threshold that
    /// grows with speed.
    /// </summary>
    void Update()
    {
        float currentSpeed = rb.linearVelocity.magnitude;
        
        // Only play footsteps if we are grounded and actually moving (SIMPLE CHECK)
        if (playerMovement.grounded && currentSpeed > 0.1f)
        {
            // Calculate dynamic distance threshold: interpolate between min and max based on speed
            float distanceThreshold = Mathf.Lerp(minDistancePerStep, maxDistancePerStep,
                                                 Mathf.InverseLerp(minStepSpeed, maxStepSpeed, currentSpeed));

            // Step if the player has moved a significant distance since the last footstep
            if (Vector3.Distance(transform.position, lastStepPosition) > distanceThreshold)
            {
                PlayRandomFootstep(currentSpeed);
                // The step position is updated only when a step plays, so standing still or going
                // airborne keeps the distance that has built up.
                lastStepPosition = transform.position; // Update last step position to current position
            }
        }
    }
    
    void PlayRandomFootstep(float speed)
    {
        // Calculate speed factor (0 = min, 1 = max)
        float speedFactor = Mathf.Clamp01(speed / playerFullSpeed);
        
        // Set a random pitch
        audioSource.pitch = Random.Range(minPitch, maxPitch);
        
        // Set volume based on speed with subtle randomness
        audioSource.volume = Mathf.Clamp01(Mathf.Lerp(0.3f, 1f, speedFactor) + Random.Range(-volumeVariance, volumeVariance));

        // Pick a random footstep sound
        audioSource.clip = footstepSounds[Random.Range(0, footstepSounds.Length)];
        audioSource.PlayOneShot(audioSource.clip);
    }
}
