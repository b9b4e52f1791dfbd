using UnityEngine;

public class BreakableProp : MonoBehaviour
{
    [Header("Prop Settings")]
    public GameObject brokenVersion;
    public float requiredImpactForce = 3f;
    public float noiseLevel = 10f;

    void OnCollisionEnter(Collision collision)
    {
        int layer = collision.gameObject.layer;

        // Only objects on layers 10 or 11 can break this prop; other collisions are ignored
        // however hard they are.
        if (layer == 10 || layer == 11)
        {
            // Relative speed, not a true force, is compared, so requiredImpactForce is in metres
            // per second.
            if (collision.relativeVelocity.magnitude >= requiredImpactForce) Break();
        }
    }

    void Break()
    {
        if (brokenVersion != null)
        {
            // 1. Instantiate at the exact position and rotation of the object being destroyed
            Instantiate(brokenVersion, transform.position, transform.rotation);
        }

        // 2. Register the loud noise
        if (NoiseManager.Singleton != null)
        {
            NoiseManager.Singleton.RegisterNoise(transform.position, noiseLevel);
        }

        // 3. Destroy the current object
        Destroy(gameObject);
    }
}
