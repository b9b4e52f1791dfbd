/*
 * Plays a one-time scripted sequence when an object tagged Player enters this trigger. After a
 * one-second pause it plays each voice clip in order with a one-second gap after each, then starts
 * the elevator sound and waits 1.75 seconds. It then slides the elevator in world space to
 * targetPosition over moveDuration seconds and stops the sound.
 */
using System.Collections;
using UnityEngine;

public class AutoDoorCinematic : MonoBehaviour
{
    [Header("Voice Clips")]
    public AudioClip[] voiceClips;

    [Header("Elevator Settings")]
    public GameObject elevator;
    public Vector3 targetPosition;
    public float moveDuration = 3f;

    [Header("Audio Sources")]
    public AudioSource voiceSource;
    public AudioSource elevatorSource;

    private bool hasPlayed;

    private void OnTriggerEnter(Collider other)
    {
        // hasPlayed is set on the coroutine's first step, before its first yield, so later entries
        // see it and the sequence runs only once.
        if (other.CompareTag("Player") && !hasPlayed)
        {
            StartCoroutine(PlaySequence());
        }
    }

    private IEnumerator PlaySequence()
    {
        hasPlayed = true;

        yield return new WaitForSeconds(1f);

        foreach (AudioClip clip in voiceClips)
        {
            voiceSource.clip = clip;
            voiceSource.Play();
            yield return new WaitForSeconds(clip.length);
            yield return new WaitForSeconds(1f);
        }

        elevatorSource.Play();

        yield return new WaitForSeconds(1.75f);

        Vector3 startPos = elevator.transform.position;
        float elapsed = 0f;

        while (elapsed < moveDuration)
        {
            elevator.transform.position = Vector3.Lerp(startPos, targetPosition, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        elevator.transform.position = targetPosition;
        elevatorSource.Stop();
    }
}
