/*
 * Calls every listener attached to onInteract whenever Interact runs.
 */
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    [Tooltip("What using this object does, wired in the scene (for example a BlastDoor's OpenDoor).")]
    public UnityEvent onInteract = new UnityEvent();

    public void Interact()
    {
        onInteract.Invoke();
    }
}
