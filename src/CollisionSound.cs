using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CollisionSound : MonoBehaviour
{
    public AudioClip[] collisionSounds; // Add 3-4 collision sounds here
    public float minVelocity = 0.5f;    // Ignores tiny taps
    public float volume = 1.0f;    
    
    private AudioSource audioSource;
    
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    
    void OnCollisionEnter(Collision collision)
    {
        // Only play if it hits harder than our minimum
        if (collision.relativeVelocity.magnitude > minVelocity && collisionSounds.Length > 0)
        {
            // Pick a random sound from the array
            AudioClip randomSound = collisionSounds[Random.Range(0, collisionSounds.Length)];
            audioSource.PlayOneShot(randomSound, volume);

            // --- NOISE BUBBLE TRIGGER ---
            if (NoiseManager.Singleton != null)
            {
                // By passing this object's transform.position, all cables and boxes 
                // independently register a noise bubble at their exact locations!
                NoiseManager.Singleton.RegisterNoise(transform.position, collision.relativeVelocity.magnitude);
            }
        }
    }
}
