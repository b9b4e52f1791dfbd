/*
 * Calls the game controller's death routine when a collider tagged Player enters this trigger.
 */
using UnityEngine;

public class PlayerDeath : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
			GameController.Singleton.Death();
        }
    }
}
