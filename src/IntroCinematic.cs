/*
 * Runs an opening sequence automatically from Start. After five seconds it turns on the light with
 * its sound, then waits three seconds and plays each voice clip in order with a one-second gap.
 * Next it starts the elevator sound if one is assigned and plays the good-luck line. Finally it
 * starts camera shake and motion blur one second before sliding the elevator to targetPosition
 * over moveDuration seconds.
 */
using System.Collections;
using UnityEngine;

public class IntroCinematic : MonoBehaviour
{
    public GameObject lightSource;
    public AudioSource lightAudioSource;
    public ScreenEffectSource cameraShakeSource;
    public ScreenEffectSource motionBlurSource;

    [Header("Voice Clips")]
    public AudioClip[] voiceClips;

    [Header("Elevator Settings")]
    public GameObject elevator;
    public Vector3 targetPosition;
    public float moveDuration = 3f;

    [Header("Audio Sources")]
    public AudioSource voiceSource;
    public AudioSource goodLuckSource;
    public AudioSource elevatorSource;

    void Start()
    {
        StartCoroutine(PlaySequence());
    }

    IEnumerator PlaySequence()
    {
        yield return new WaitForSeconds(5f);

        // Play Light Turning on
        lightAudioSource.Play();
        lightSource.SetActive(true);

        yield return new WaitForSeconds(3f);

        foreach (AudioClip clip in voiceClips)
        {
            voiceSource.clip = clip;
            voiceSource.Play();
            yield return new WaitForSeconds(clip.length);
            yield return new WaitForSeconds(1f);
        }

        if (elevatorSource != null)
            elevatorSource.Play();

        yield return new WaitForSeconds(1.75f);

        goodLuckSource.Play();

        yield return new WaitForSeconds(2f);

        // Activate camerashake, then wait a second
        cameraShakeSource.Play();
        motionBlurSource.Play();
        yield return new WaitForSeconds(1f);

        Vector3 startPos = elevator.transform.position;
        float elapsed = 0f;

        while (elapsed < moveDuration)
        {
            // The fraction runs from 0 toward 1, so 1.5 of 3 seconds puts the elevator halfway;
            // the loop can end just short of 1, so the position is snapped to the target
            // afterward.
            elevator.transform.position = Vector3.Lerp(startPos, targetPosition, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        elevator.transform.position = targetPosition;
    }
}
