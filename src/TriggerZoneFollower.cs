/*
 * While the Player-tagged object is inside this trigger, moves followerTransform each frame to the
 * point on this object's local Z axis nearest the player, clamped to the river's length. The
 * script stays disabled otherwise, because Unity still delivers trigger messages to a disabled
 * script.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TriggerZoneFollower: MonoBehaviour {
    public Transform followerTransform;
    [Tooltip("Total length of the collider.")]
    public float riverLength = 30f;

    private Transform playerTransform;

    private void Awake() {
        enabled = false;
    }

    private void Start() {
        playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            enabled = true;
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            enabled = false;
        }
    }

    private void LateUpdate() {
        Vector3 localPlayerPos = transform.InverseTransformPoint(playerTransform.position);

        float limit = riverLength * 0.5f;
        // Clamping works in local units: riverLength 30 limits Z to ±15, so a player at local Z 20
        // puts the follower at 15.
        float clampedZ = Mathf.Clamp(localPlayerPos.z, -limit, limit);

        Vector3 constrainedLocalPos = new Vector3(0f, 0f, clampedZ);

        followerTransform.position = transform.TransformPoint(constrainedLocalPos);
    }
}
