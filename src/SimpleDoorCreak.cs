/*
 * Drives a looping door creak from the Rigidbody's angular speed. Awake starts the loop, and each
 * frame Update maps the speed to a target pitch on the AudioSource and a target level on the
 * SteamAudioSource's direct mix, then eases both toward those targets. Loudness rises from
 * minSpeed to peakFrictionSpeed and then falls toward a fraction of maxVolume at maxSpeed. Pitch
 * rises across the whole span from minSpeed to maxSpeed.
 */
using SteamAudio;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SimpleDoorCreak: MonoBehaviour {
    [Header("Speed Thresholds")]
    [Tooltip("Minimum rotational speed needed to start creaking.")]
    [SerializeField]
    private float minSpeed = 0.05f;

    [Tooltip("Speed where hinge binding friction and groan volume peak.")]
    [SerializeField]
    private float peakFrictionSpeed = 0.8f;

    [Tooltip("Speed where door glides fast and creak fades out.")]
    [SerializeField]
    private float maxSpeed = 3.5f;

    [Header("Volume Tuning")]
    [Range(0f, 1f)]
    [SerializeField]
    private float maxVolume = 0.85f;

    [Tooltip("Volume multiplier when moving fast (0.25 = 25% of max volume).")]
    [Range(0f, 1f)]
    [SerializeField]
    private float fastSpeedVolumeRatio = 0.2f;

    [Header("Pitch Tuning")]
    [Tooltip("Pitch at lowest speed (deep, slow groan).")]
    [SerializeField]
    private float minPitch = 0.85f;

    [Tooltip("Pitch at highest speed (high, fast squeak).")]
    [SerializeField]
    private float maxPitch = 1.0f;

    [Header("Audio Components")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private SteamAudioSource creakSteamAudioSource;

    private Rigidbody rb;


    private void Awake() {
        rb = GetComponent<Rigidbody>();

        if (audioSource == null) {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource != null && audioSource.clip != null) {
            if (!audioSource.isPlaying) {
                audioSource.loop = true;
                audioSource.Play();
            }
        }
    }

    private void Update() {
        float currentRotationSpeed = rb.angularVelocity.magnitude;
        float targetVolume = 0f;
        // At or below minSpeed the targets stay at silence and minPitch, so the creak fades out.
        float targetPitch = minPitch;

        if (currentRotationSpeed > minSpeed) {
            // InverseLerp clamps to the range 0 to 1, so speeds above maxSpeed hold maxPitch.
            float totalNormalized = Mathf.InverseLerp(minSpeed, maxSpeed, currentRotationSpeed);
            targetPitch = Mathf.Lerp(minPitch, maxPitch, totalNormalized);

            if (currentRotationSpeed <= peakFrictionSpeed) {
                // With the defaults, a speed of 0.425 gives a ramp of 0.5 and a target volume of
                // 0.425.
                float ramp = Mathf.InverseLerp(minSpeed, peakFrictionSpeed, currentRotationSpeed);
                targetVolume = Mathf.Lerp(0f, maxVolume, ramp);
            } else {
                float fallOff = Mathf.InverseLerp(peakFrictionSpeed, maxSpeed, currentRotationSpeed);
                // At maxSpeed or faster, the target is maxVolume × fastSpeedVolumeRatio, which is
                // 0.85 × 0.2 = 0.17 with the defaults.
                targetVolume = Mathf.Lerp(maxVolume, maxVolume * fastSpeedVolumeRatio, fallOff);
            }
        }

        if (audioSource != null) {
            // Lerp by deltaTime × 10 closes about a sixth of the remaining gap per frame at 60
            // fps, which smooths out jumps in angular velocity.
            audioSource.pitch = Mathf.Lerp(audioSource.pitch, targetPitch, Time.deltaTime * 10f);
        }

        if (creakSteamAudioSource != null) {
            creakSteamAudioSource.directMixLevel = Mathf.Lerp(
                creakSteamAudioSource.directMixLevel,
                targetVolume,
                Time.deltaTime * 12f
            );
        }
    }
}
