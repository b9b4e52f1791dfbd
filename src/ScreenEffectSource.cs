using UnityEngine;

/// <summary>
/// Works out one intensity each frame from distance, magnitude and optional ramps, and passes it to
/// the subclass through ApplyEffect.
/// </summary>
public abstract class ScreenEffectSource : MonoBehaviour
{
    [Header("Effect Parameters")] 
    public bool useDistance = true;
    public float minDistance = 1.0f;
    public float maxDistance = 10.0f;
    public float magnitude = 1.0f;
    
    [Header("Ramp Up")]
    public bool rampUp = false;
    public float rampUpTime = 1.0f;
    public AnimationCurve rampUpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    [Header("Ramp Down")]
    public bool rampDown = false;
    public float rampDownTime = 1.0f;
    public AnimationCurve rampDownCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    [Header("Start")]
    public bool playOnAwake = false;

    private float currentIntensity = 0.0f;
    private float targetIntensity = 0.0f;
    private bool isActive = false;
    private float rampTimer = 0.0f;
    private float rampDownStartIntensity = 0.0f;

    protected abstract void ApplyEffect(float currentIntensity);

    void OnDrawGizmosSelected()
    {
        // Draw the outer edge of the falloff (where intensity reaches 0)
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f); // Half-transparent red
        Gizmos.DrawWireSphere(transform.position, maxDistance);

        // Draw the inner edge of the falloff (where intensity reaches 100% / magnitude)
        Gizmos.color = new Color(0f, 1f, 0f, 0.5f); // Half-transparent green
        Gizmos.DrawWireSphere(transform.position, minDistance);
    }

    protected virtual void Start()
    {
        if (playOnAwake) Play();
    }

    protected virtual void Update()
    {
        // Reporting zero every frame while idle keeps the manager from holding a stale value.
        if (!isActive && !rampDown)
        {
            currentIntensity = 0f;
            ApplyEffect(currentIntensity);
            return;
        }

        // 1. Calculate Target Intensity
        if (useDistance)
        {
            float distance = Vector3.Distance(transform.position, ScreenEffectManager.Singleton.playerCam.transform.position);
            // Arguments are reversed so nearer is stronger: with min 1 and max 10, a distance of
            // 5.5 gives 0.5, and 10 or more gives 0.
            float distanceIntensity = Mathf.InverseLerp(maxDistance, minDistance, distance);
            targetIntensity = magnitude * Mathf.Clamp01(distanceIntensity);
        }
        else
        {
            targetIntensity = magnitude;
        }

        // 2. State Machine
        if (isActive)
        {
            if (rampUp)
            {
                // Prevent division by zero
                rampTimer += Time.deltaTime;
                // With ramp-up, t goes from 0 to 1 over rampUpTime and stays there; rampUpTime is
                // treated as at least 0.01 s.
                float t = Mathf.Clamp01(rampTimer / Mathf.Max(rampUpTime, 0.01f));
                currentIntensity = rampUpCurve.Evaluate(t) * targetIntensity;
            }
            else
            {
                currentIntensity = targetIntensity;
            }
        }
        else if (rampDown)
        {
            // Treat ramp timer as an elapsed time counting upwards from 0 to rampDownTime
            rampTimer += Time.deltaTime;
            float t = Mathf.Clamp01(rampTimer / Mathf.Max(rampDownTime, 0.01f));
            // The curve scales the intensity the source had when it was stopped, so the decay
            // follows the curve's shape over rampDownTime.
            currentIntensity = rampDownCurve.Evaluate(t) * rampDownStartIntensity;
        }
        else
        {
            currentIntensity = 0f;
        }

        ApplyEffect(currentIntensity);
    }

    /// <summary>
    /// Restarts the ramp timer, so calling Play again while running replays the ramp-up.
    /// </summary>
    public void Play()
    {
        isActive = true;
        rampTimer = 0f;
    }

    public void Stop()
    {
        isActive = false;
        
        // Set a uniform rampTimer of 0
        rampTimer = 0f;
        rampDownStartIntensity = currentIntensity;
    }
}
