using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies a force each physics step, once per body, to the Rigidbody, non-kinematic or
/// kinematic, of every collider staying in the trigger.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class WaterCurrent: MonoBehaviour {
    [Header("Current Settings")]
    public Vector3 flowDirection;
    
    public bool localRotation = true;
    public float flowForce = 15f;
    
    [Header("Physics Tuning")]
    public ForceMode forceMode;

    private readonly HashSet<Rigidbody> pushedThisStep = new HashSet<Rigidbody>();

    private void FixedUpdate() {
        pushedThisStep.Clear();
    }

    private void OnTriggerStay(Collider other) {
        // The force goes to the collider's body, so a body with several colliders, or with
        // colliders on child objects, is pushed once per physics step.
        Rigidbody rb = other.attachedRigidbody;
        if (rb != null && pushedThisStep.Add(rb)) {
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
