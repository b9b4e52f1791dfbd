/*
 * Keeps one scene-wide instance that handles death and restart. Death unlocks the cursor, shows
 * the menu with a death message, plays the death clip and pauses player movement. Restart hides
 * the menu and relocks the cursor, resets the current elevator level and the underwater state,
 * then unpauses and resets the player.
 */
using UnityEngine;
using TMPro;

public class GameController : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip deathClip;

    public TMP_Text menuText; 
    public GameObject menuScreen; 

    public NewPlayerMovement playerMovement;
    public UnderwaterController underwaterController;

    public static GameController Singleton { get; private set; }

    private void Awake()
    {
        if (Singleton != null && Singleton != this)
        {
            Destroy(this);
            return;
        }

        Singleton = this;
    }

    public void Death()
    {
        Cursor.lockState = CursorLockMode.None;
        menuText.text = "You died.";
        menuScreen.SetActive(true);
        audioSource.PlayOneShot(deathClip);
        
        playerMovement.Paused = true;
    }

    public void Restart()
    {
        Cursor.lockState = CursorLockMode.Locked;
        menuScreen.SetActive(false);

        ElevatorSceneManager.Instance.ResetCurrentLevel();
        
        underwaterController.Reset();
        
        playerMovement.Paused = false;
        playerMovement.Reset();
    }
}
