using System.Collections;
using UnityEngine;

public class FallingPropJumpscare : MonoBehaviour
{
    public Rigidbody propRB;

    [Header("CameraFX Sources")]
    public ScreenEffectSource impactShakeSource;
    public ScreenEffectSource loopShakeSource;
    public ScreenEffectSource loopBlurSource;
    
    [Header("Audio Sources")]
    public AudioSource objectAudioSource;
    public AudioSource scareAudioSource;

    private bool hasPlayed;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasPlayed)
        {
            StartCoroutine(PlaySequence());
        }
    }

    private IEnumerator PlaySequence()
    {
        hasPlayed = true;
        // The short delay lets the player move fully in before the prop is released.
        yield return new WaitForSeconds(0.1f);

        if (scareAudioSource) scareAudioSource.Play();
        if (objectAudioSource) objectAudioSource.Play();
        if (propRB) propRB.isKinematic = false;

        // Triggers the burst effects and persistent loops
        if (impactShakeSource != null) impactShakeSource.Play();
        if (loopShakeSource != null) loopShakeSource.Play();
        if (loopBlurSource != null) loopBlurSource.Play();

        // One frame is enough for Update to report the impact shake at its current intensity
        // before it is stopped.
        yield return null; // Wait one frame for the burst logic to execute

        // Instantly kill the burst source directly using ScreenEffectSource named methods
        if (impactShakeSource != null) impactShakeSource.Stop();

        // Note: Leaving loopShakeSource and loopBlurSource running indefinitely
    }
}
