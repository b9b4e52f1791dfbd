/*
 * Moves a door panel between two local positions and keeps its blocking collider in step. OpenDoor
 * disables the collider and eases the panel open with a sine curve, while CloseDoor enables the
 * collider at once and drops the panel with an accelerating quadratic curve. Both share one
 * coroutine slot, so a new request stops whichever movement is running and restarts from the
 * panel's current position. Open sounds play when opening starts, and slam sounds play only once
 * the panel reaches its closed position.
 */
using System.Collections;
using UnityEngine;

public class BlastDoor : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] Transform doorPanel;
    [SerializeField] Collider doorCollider;

    [Header("Positions (Local Space)")]
    [SerializeField] Vector3 openLocalPos;
    [SerializeField] Vector3 closedLocalPos;

    [Header("Timing Settings")]
    [SerializeField] float dropDuration = 0.1f;
    [SerializeField] float openDuration = 0.4f;
    
    [Header("Audio Sources (Front & Back Frame)")]
    [SerializeField] AudioSource[] openAudioSources;
    [SerializeField] AudioSource[] slamAudioSources;

    private Coroutine doorCoroutine;
    private bool isOpen = false;

    public void OpenDoor()
    {
        // Repeated calls in the same state return early, so a door that is already open does not
        // restart its motion or sound.
        if (isOpen) return;
        isOpen = true;

        if (doorCollider != null) doorCollider.enabled = false;

        if (doorCoroutine != null) StopCoroutine(doorCoroutine);
        doorCoroutine = StartCoroutine(Co_OpenDoor());
    }

    public void CloseDoor()
    {
        if (!isOpen) return;
        isOpen = false;

        // Activate collider early so it blocks the player while the door drops
        if (doorCollider != null) doorCollider.enabled = true;

        if (doorCoroutine != null) StopCoroutine(doorCoroutine);
        doorCoroutine = StartCoroutine(Co_SlamClosed());
    }

    private IEnumerator Co_OpenDoor()
    {
        Vector3 startPos = doorPanel.localPosition;
        float elapsed = 0f;

        // Play audio when the open process begins
        PlayAudioSources(openAudioSources);

        while (elapsed < openDuration)
        {
            elapsed += Time.deltaTime;
            // Sine easing creates a smooth acceleration and deceleration
            float t = Mathf.Sin((elapsed / openDuration) * Mathf.PI * 0.5f);
            
            doorPanel.localPosition = Vector3.Lerp(startPos, openLocalPos, t);
            yield return null;
        }

        doorPanel.localPosition = openLocalPos;
    }

    private IEnumerator Co_SlamClosed()
    {
        Vector3 startPos = doorPanel.localPosition;
        float elapsed = 0f;

        while (elapsed < dropDuration)
        {
            elapsed += Time.deltaTime;
            
            // Quadratic easing (t^2) mimics Unity's "Ease In" to simulate gravity acceleration
            float x = elapsed / dropDuration;
            // Example: halfway through the drop, x = 0.5 gives t = 0.25, so the panel has covered
            // a quarter of the distance and speeds up toward the end.
            float t = x * x; 
            
            doorPanel.localPosition = Vector3.Lerp(startPos, closedLocalPos, t);
            yield return null;
        }

        // Snap to final position
        doorPanel.localPosition = closedLocalPos;

        // Play audio when the slam hits the sill
        PlayAudioSources(slamAudioSources);
    }

    private void PlayAudioSources(AudioSource[] sources)
    {
        if (sources == null) return;
        
        foreach (AudioSource source in sources)
        {
            if (source != null) source.Play();
        }
    }
}
