using UnityEngine;

/// <summary>
/// Turns the player's exhaustion into breath noises the monsters can hear; exhaustion recovers
/// toward zero over time.
/// </summary>
public class HumanNoiseManager : MonoBehaviour
{
    [Header("Exhaustion")]
    public float currentExhaustion = 0f;
    [Tooltip("Exhaustion recovered per second.")]
    public float recoveryRate = 3f;
    [Tooltip("Seconds between breath noises while exhausted.")]
    public float breathInterval = 1f;

    private float breathTimer = 0f;

    void Update()
    {
        if (currentExhaustion <= 0f) return;

        breathTimer += Time.deltaTime;
        if (breathTimer >= breathInterval)
        {
            breathTimer = 0f;

            if (NoiseManager.Singleton != null)
            {
                NoiseManager.Singleton.RegisterNoise(transform.position, currentExhaustion);
            }
        }

        currentExhaustion = Mathf.MoveTowards(currentExhaustion, 0f, recoveryRate * Time.deltaTime);
    }
}
