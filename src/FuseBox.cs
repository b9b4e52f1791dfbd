/*
 * Acts as a socket for a fuse object. While a Fuse-tagged object on layer 10 stays in the trigger
 * and the box is empty, the fuse is made kinematic and snapped to insertPoint. The box then swaps
 * its containers, plays a random spark sound and particles, opens one door list and closes the
 * other. Update then watches the held fuse's Rigidbody, and once it stops being kinematic the fuse
 * counts as removed and these changes are reversed.
 */
using UnityEngine;

public class FuseBox : MonoBehaviour
{
    [Header("Fusebox Settings")]
    public Transform insertPoint;
    public GameObject activateContainer;
    public GameObject deactivateContainer;
    public BlastDoor[] doorsToOpenOnFuse;
    public BlastDoor[] doorsToCloseOnFuse;

    [Header("Vfx & Sfx Settings")]
    public AudioSource audioSource;
    public AudioClip[] sparksSounds;
    public ParticleSystem SparksParticles;
    public float minPitch = 0.65f;
    public float maxPitch = 1.5f;
    public float minVolume = 0.75f;
    public float maxVolume = 1f;

    GameObject currentFuse;
    Rigidbody currentFuseRb;

    /// <summary>
    /// Starts in the empty-box state so the containers match having no fuse.
    /// </summary>
    private void Start()
    {
        if (activateContainer != null) activateContainer.SetActive(false);
        if (deactivateContainer != null) deactivateContainer.SetActive(true);
    }

    private void Update()
    {
        if (currentFuse == null) return; // Don't enter unless fusebox has a fuse

        // This class only ever sets the fuse to kinematic, so a cleared flag is the removal
        // signal.
        if (currentFuseRb.isKinematic == false) RemoveFuse();
    }

    void OnTriggerStay(Collider other)
    {
        // Proceed if other has tag "Fuse", is on layer 10, and if the current fusebox is currently empty.
        if (other.CompareTag("Fuse") && other.gameObject.layer == 10 && currentFuse == null) InsertFuse(other.gameObject);
    }

    void RemoveFuse()
    {
        currentFuse = null;
        currentFuseRb = null;

        PlayRandomSFX();
        SparksParticles.Play();
        
        if (activateContainer != null) activateContainer.SetActive(false);
        if (deactivateContainer != null) deactivateContainer.SetActive(true);

        // Door roles reverse on removal: doors the fuse opened close again, and doors it closed
        // reopen.
        foreach (BlastDoor itemOpen in doorsToOpenOnFuse) itemOpen.CloseDoor();
        foreach (BlastDoor itemClose in doorsToCloseOnFuse) itemClose.OpenDoor();
    }

    void InsertFuse(GameObject fuse)
    {
        currentFuse = fuse;
        currentFuseRb = fuse.GetComponent<Rigidbody>();

        PlayRandomSFX();
        SparksParticles.Play();

        currentFuseRb.isKinematic = true;
        fuse.transform.SetPositionAndRotation(insertPoint.position, insertPoint.rotation);

        if (activateContainer != null) activateContainer.SetActive(true);
        if (deactivateContainer != null) deactivateContainer.SetActive(false);

        foreach (BlastDoor itemOpen in doorsToOpenOnFuse) itemOpen.OpenDoor();
        foreach (BlastDoor itemClose in doorsToCloseOnFuse) itemClose.CloseDoor();
    }

    void PlayRandomSFX()
    {
        // An empty clip list skips the sound, while the particles still play.
        if (sparksSounds.Length == 0) return;

        audioSource.clip = sparksSounds[Random.Range(0, sparksSounds.Length)];
        audioSource.pitch = Random.Range(minPitch, maxPitch);
        audioSource.volume = Random.Range(minVolume, maxVolume);

        audioSource.PlayOneShot(audioSource.clip);
    }
}
