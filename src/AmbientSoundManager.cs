/*
 * Keeps one AmbientSoundManager reachable through Singleton and plays clips on its AudioSource. A
 * later duplicate removes only its own component in Awake.
 */
using UnityEngine;

public class AmbientSoundManager : MonoBehaviour
{
    public static AmbientSoundManager Singleton { get; private set; }

    public AudioSource audioSource;

    private void Awake()
    {
        if (Singleton != null && Singleton != this)
        {
            Destroy(this);
        }
        else
        {
            Singleton = this;
        }
    }

    public void PlayAmbientSound(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }
}
