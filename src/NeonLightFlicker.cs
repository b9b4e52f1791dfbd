/*
 * Flickers a light and plays its hum only while the player is inside the light's trigger sphere.
 * Entering starts the audio and a coroutine that waits a random time, then dims the light, hides
 * the renderer and plays a flicker clip for a short random time before restoring them. Leaving, or
 * disabling the component, stops the coroutine and the audio and restores the light and model.
 * isAudioActive and the stored coroutine keep a repeated enter from starting a second loop.
 */
using System.Collections;
using UnityEngine;

// Include these components on a light source to apply unreal flicker effect to it.
// - UnityEngine.Light
// - UnityEngine.SphereCollider (Set as Trigger)
[RequireComponent(typeof(Light))]
[RequireComponent(typeof(SphereCollider))]
public class NeonLightFlicker : MonoBehaviour
{
    /// <summary>
    /// Hidden during each dip, so the lit model disappears along with the light.
    /// </summary>
    public Renderer model;

    [Header("Audio")]
    public AudioSource audioSource;
    public SteamAudio.SteamAudioSource steamAudioSource;
    public AudioClip[] flickerClips;

    [Header("Flicker Settings")]
    [Range(0f, 1f)] public float minIntensityPercent = 0.1f;
    public float minFlickerDuration = 0.05f;
    public float maxFlickerDuration = 0.3f;
    public float minFlickerInterval = 1f;
    /// <summary>
    /// Each gap before a flicker is drawn between these bounds, 1 to 30 s by default.
    /// </summary>
    public float maxFlickerInterval = 30f;

    private Light neonLight;
    private float normalIntensity;
    private float normalVolume;
    private Coroutine flickerCoroutine;
    private bool isAudioActive = false;

    void Awake()
    {
        neonLight = GetComponent<Light>();
        // Capture the designer-set intensity and volume before DisableAudio runs. Every flicker
        // and OnDisable restore the intensity, and EnableAudio the volume.
        normalIntensity = neonLight.intensity;
        normalVolume = audioSource.volume;

        // The light starts silent and steady until the player enters.
        DisableAudio();
    }

    private void OnDisable()
    {
        DisableAudio();
    }

    void OnTriggerEnter(Collider other)
    {
        if (IsPlayer(other))
        {
            EnableAudio();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (IsPlayer(other))
        {
            DisableAudio();
        }
    }

    bool IsPlayer(Collider other)
    {
        // Matching by the player's transform is tried first, and the Player tag is used only when
        // GameController or its player is unavailable.
        if (GameController.Singleton != null && GameController.Singleton.playerMovement != null) return other.transform == GameController.Singleton.playerMovement.transform;
        return other.CompareTag("Player");
    }
    void EnableAudio()
    {
        // A second enter while active does nothing, which leaves the running loop alone.
        if (isAudioActive) return;
        isAudioActive = true;

        audioSource.enabled = true;
        audioSource.volume = normalVolume;
        if (!audioSource.isPlaying) audioSource.Play();

        if (steamAudioSource != null) steamAudioSource.enabled = true;
        if (flickerCoroutine == null) flickerCoroutine = StartCoroutine(FlickerRoutine());
    }

    void DisableAudio()
    {
        // Stopping the coroutine mid-dip skips its restore lines, which is why intensity and model
        // are reset here.
        isAudioActive = false;
        if (flickerCoroutine != null)
        {
            StopCoroutine(flickerCoroutine);
            flickerCoroutine = null;
        }

        neonLight.intensity = normalIntensity;
        model.enabled = true;

        if (steamAudioSource != null) steamAudioSource.enabled = false;
        audioSource.Stop();
        audioSource.enabled = false;
    }
    IEnumerator FlickerRoutine()
    {
        while (isAudioActive)
        {
            // The wait comes before each flicker, so entering never flickers at once.
            yield return new WaitForSeconds(UnityEngine.Random.Range(minFlickerInterval, maxFlickerInterval));

            // Checked again because the light may have been switched off or the player may have
            // left during the wait.
            if (neonLight.enabled && isAudioActive)
            {
                // The hum stops for the dip; a zero volume would also mute the flicker clip played
                // on the same source.
                audioSource.Stop();
                audioSource.PlayOneShot(flickerClips[UnityEngine.Random.Range(0, flickerClips.Length)]);
                neonLight.intensity = normalIntensity * minIntensityPercent;
                model.enabled = false;

                yield return new WaitForSeconds(UnityEngine.Random.Range(minFlickerDuration, maxFlickerDuration));
                
                neonLight.intensity = normalIntensity;
                // Play restarts the hum from the beginning of its clip.
                audioSource.Play();
                model.enabled = true;
            }
        }
    }
}
