/*
 * Turns climbing on for the player's movement component when a Player-tagged collider enters this
 * trigger, and off when it leaves.
 */
using UnityEngine;

public class LadderZone : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponent<NewPlayerMovement>().ToggleClimbing(true);
        }
    }
    
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponent<NewPlayerMovement>().ToggleClimbing(false);
        }
    }
}
