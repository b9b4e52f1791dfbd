/*
 * Reacts to the camera going below the water of the zone reported through UpdateWaterStatus. It
 * plays submerge and emerge one-shots, fades in an ambient loop, lowers a low-pass cutoff and
 * drains oxygen. HandleOxygen drives the drowning sound, exhaustion and death at zero, and passes
 * the oxygen fraction to UpdateVisuals. Start must run first, because it caches the profile
 * defaults that the visuals blend back to. Reset restores the living state.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(AudioLowPassFilter))]
public class UnderwaterController: MonoBehaviour {
    [Header("Ambient Loop")]
    [Tooltip("Assign an AudioSource here playing a looping underwater ambiance clip.")]
    public AudioSource underwaterLoopSource;
    public float fadeSpeed = 4f;

    [Header("One-Shot Effects")]
    [Tooltip("AudioSource used to play the splash and submerge/emerge transitions.")]
    public AudioSource sfxSource;
    public AudioClip cameraSubmergeClip;
    public AudioClip cameraEmergeClip;

    [Header("Low Pass Filter Settings")]
    public float muffledCutoff = 350f;
    public float normalCutoff = 22000f;
    private float targetCutoff = 22000f;

    [Header("Drowning Settings")]
    [Tooltip("How many seconds of oxygen the player has.")]
    public float maxOxygen = 10f;
    [Tooltip("How fast oxygen recovers when the camera is out of the water.")]
    public float oxygenRecoverySpeed = 3f;
    [Tooltip("How fast oxygen depletes when underwater.")]
    public float oxygenDepletionSpeed = 1f;

    [Header("Drowning Visuals (URP Volume)")]
    [Tooltip("The URP Volume containing Vignette and Color Adjustments.")]
    public Volume postProcessVolume;
    [Range(0f, 1f)]
    public float drowningVignette = 0.75f;
    public float drowningVignetteSmoothness = 0.85f;
    public float drowningSaturation = -100f;
    public AudioSource drowningSource;
    public HumanNoiseManager humanNoiseManager;

    private AudioLowPassFilter lowPassFilter;
    private float targetVolume;
    private bool isCameraUnderwater;
    private bool wasCameraUnderwater;
    private bool inWaterZone;
    private Collider activeWaterCollider;
    private bool isDead;
    private float currentOxygen;

    private Vignette vignette;
    private ColorAdjustments colorAdjustments;
    private float defaultVignette;
    private float defaultVignetteSmoothness;
    private float defaultSaturation;


    private void Start() {
        currentOxygen = maxOxygen;

        // vignette and colorAdjustments are taken from the profile here, and every UpdateVisuals
        // call uses them.
        postProcessVolume.profile.TryGet(out vignette);
        postProcessVolume.profile.TryGet(out colorAdjustments);

        defaultVignette = vignette.intensity.value;
        defaultVignetteSmoothness = vignette.smoothness.value;
        defaultSaturation = colorAdjustments.saturation.value;

        lowPassFilter = GetComponent<AudioLowPassFilter>();
        lowPassFilter.cutoffFrequency = normalCutoff;

        if (underwaterLoopSource != null) {
            underwaterLoopSource.loop = true;
            // The loop starts silent and keeps playing, and Update fades it in underwater.
            underwaterLoopSource.volume = 0f;
            underwaterLoopSource.Play();
        }
    }

    /// <summary>
    /// Called by WaterZone on enter and exit; leaving clears both flags so no emerge sound plays on
    /// exit, and stops the drowning sound.
    /// </summary>
    public void UpdateWaterStatus(bool insideZone, Collider waterCollider) {
        inWaterZone = insideZone;
        activeWaterCollider = waterCollider;

        if (!insideZone) {
            isCameraUnderwater = false;
            wasCameraUnderwater = false;
            drowningSource.Stop();
        }
    }

    private void Update() {
        // Once dead, nothing below runs until Reset, so Death is called once per death.
        if (isDead == true) return;

        if (inWaterZone) {
            // The camera counts as underwater when its position is below the top of the water
            // collider's bounding box.
            isCameraUnderwater = transform.position.y < activeWaterCollider.bounds.max.y;

            // Comparing with last frame's flag makes each one-shot play only in the frame of
            // crossing.
            if (isCameraUnderwater && !wasCameraUnderwater) {
                if (sfxSource != null && cameraSubmergeClip != null) {
                    sfxSource.PlayOneShot(cameraSubmergeClip);
                }
            } else if (!isCameraUnderwater && wasCameraUnderwater) {
                if (sfxSource != null && cameraEmergeClip != null) {
                    sfxSource.PlayOneShot(cameraEmergeClip);
                }

                drowningSource.Stop();
            }

            wasCameraUnderwater = isCameraUnderwater;
        }

        HandleOxygen();

        // Outside a water zone isCameraUnderwater stays false, so the loop fades out and oxygen
        // refills.
        targetVolume = isCameraUnderwater ? 1f : 0f;
        targetCutoff = isCameraUnderwater ? muffledCutoff : normalCutoff;

        if (underwaterLoopSource != null) {
            underwaterLoopSource.volume = Mathf.MoveTowards(
                underwaterLoopSource.volume,
                targetVolume,
                fadeSpeed * Time.deltaTime
            );
        }

        // The step is scaled by the full cutoff span, so with the defaults a complete sweep takes
        // 1 / fadeSpeed = 0.25 s. That matches the loop volume's fade from 0 to 1.
        lowPassFilter.cutoffFrequency = Mathf.MoveTowards(
            lowPassFilter.cutoffFrequency,
            targetCutoff,
            (normalCutoff - muffledCutoff) * fadeSpeed * Time.deltaTime
        );
    }

    private void HandleOxygen() {
        if (isCameraUnderwater) {
            currentOxygen -= oxygenDepletionSpeed * Time.deltaTime;
            currentOxygen = Mathf.Max(currentOxygen, 0f);

            // With the defaults (10 s of oxygen, depleting 1 per second), the drowning sound
            // starts after 4 s underwater and death comes after 10 s.
            if (currentOxygen <= 6f && !drowningSource.isPlaying) {
                drowningSource.Play();
            }

            if (currentOxygen <= 0f) {
                isDead = true;

                GameController.Singleton.Death();
            }

            // The exhaustion target rises from 0 at full oxygen to 24 at none, so it is 12 at
            // half. Max never lowers a higher value set elsewhere.
            humanNoiseManager.currentExhaustion = Mathf.Max(
                humanNoiseManager.currentExhaustion,
                Mathf.Lerp(24f, 0f, currentOxygen / maxOxygen)
            );
        } else {
            currentOxygen += oxygenRecoverySpeed * Time.deltaTime;
            // At a recovery rate of 3 per second, empty oxygen refills in about 3.3 s.
            currentOxygen = Mathf.Min(currentOxygen, maxOxygen);
        }

        UpdateVisuals(currentOxygen / maxOxygen);
    }


    private void UpdateVisuals(float oxygenPercent) {
        // A fraction of 1 gives the profile defaults and 0 gives the drowning values; at 0.5 the
        // vignette intensity sits midway between them.
        vignette.intensity.Override(Mathf.Lerp(drowningVignette, defaultVignette, oxygenPercent));
        vignette.smoothness.Override(Mathf.Lerp(drowningVignetteSmoothness, defaultVignetteSmoothness, oxygenPercent));
        colorAdjustments.saturation.Override(Mathf.Lerp(drowningSaturation, defaultSaturation, oxygenPercent));
    }

    /// <summary>
    /// Public and named Reset, so Unity also calls it when the component is added or reset in the
    /// editor, before Start has read the profile; there it leaves the sound and visuals alone.
    /// </summary>
    public void Reset() {
        isDead = false;
        inWaterZone = false;

        isCameraUnderwater = false;
        wasCameraUnderwater = false;

        currentOxygen = maxOxygen;

        if (vignette == null) return;

        drowningSource.Stop();
        vignette.intensity.Override(defaultVignette);
        vignette.smoothness.Override(defaultVignetteSmoothness);
        colorAdjustments.saturation.Override(defaultSaturation);
    }
}
