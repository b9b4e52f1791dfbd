/*
 * On the first Player-tagged entry, plays the scream and, 0.1 seconds later, the object sound. It
 * then shows the mimic model and slides movingGO from its current position to targetPosition over
 * moveDuration seconds, hiding the model again once it arrives.
 */
using System.Collections;
using UnityEngine;

public class MimicJumpscare : MonoBehaviour
{
    [Header("Mimic Settings")]
    public GameObject movingGO;
    public GameObject mimicModel;

    public GameObject targetPosition;

    [Header("Audio Sources")]
    public AudioSource objectAudioSource;
    public AudioSource screamAudioSource;

    public float moveDuration = 3f;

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

        screamAudioSource.Play();
        yield return new WaitForSeconds(0.1f);

        objectAudioSource.Play();

        Vector3 startPos = movingGO.transform.position;

        mimicModel.SetActive(true);

        float elapsed = 0f;

        while (elapsed < moveDuration)
        {
            // The target is read every frame, so a moving targetPosition object is followed; the
            // fraction can stop short of 1, hence the snap after the loop.
            movingGO.transform.position = Vector3.Lerp(startPos, targetPosition.transform.position, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        movingGO.transform.position = targetPosition.transform.position;

        mimicModel.SetActive(false);
    }
}
