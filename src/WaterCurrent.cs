using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class WaterCurrent: MonoBehaviour {
    /// <summary>
    /// Applies a force each physics step to every non-kinematic and kinematic Rigidbody collider
    /// staying in the trigger.
    /// </summary>
    [Header("Current Settings")]
    public Vector3 flowDirection;
    
    public bool localRotation = true;
    public float flowForce = 15f;
    
    [Header("Physics Tuning")]
    public ForceMode forceMode;

    private void OnTriggerStay(Collider other) {
        // The force goes through per collider, so a body with several colliders in the zone is
        // pushed once per collider.
        if (other.TryGetComponent(out Rigidbody rb)) {
            Vector3 activeDirection = localRotation
                                          ? transform.TransformDirection(flowDirection.normalized)
                                          : flowDirection.normalized;

            rb.AddForce(activeDirection * flowForce, forceMode);
        }
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.cyan;

        Vector3 activeDirection = localRotation
                                      ? transform.TransformDirection(flowDirection.normalized)
                                      : flowDirection.normalized;

        Vector3 start = transform.position;

        Gizmos.DrawRay(start, activeDirection * 2f);
        Gizmos.DrawWireSphere(start + activeDirection * 2f, 0.2f);
    }
}
