using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// LeftAction grabs the body under the crosshair or drops the held one; RightAction throws it. A
/// held body is carried toward a point in front of the camera.
/// </summary>
public class NEWGravityGun : MonoBehaviour {
    [Header("References")] public Camera cam;

    [Header("Settings")] public float grabDistance = 3f;
    [Tooltip("Distance in front of the camera at which a held body is carried.")]
    public float holdDistance = 1.5f;
    [Tooltip("Fraction of the gap to the hold point closed per second.")]
    public float followStrength = 15f;
    public float throwForce = 10f;

    [Tooltip("Layer index used to identify grabbable objects (Default: 10)")]
    public int grabbableLayer = 10;

    [HideInInspector] public Rigidbody grabbedRB;

    private InputAction leftAction;
    private InputAction rightAction;

    private void Start() {
        leftAction = InputSystem.actions.FindAction("LeftAction");
        rightAction = InputSystem.actions.FindAction("RightAction");
    }

    private void Update() {
        if (leftAction.triggered) {
            if (grabbedRB != null) Drop();
            else TryGrab();
        } else if (rightAction.triggered && grabbedRB != null) {
            Throw();
        }
    }

    private void FixedUpdate() {
        if (grabbedRB == null) return;

        Vector3 holdPoint = cam.transform.position + cam.transform.forward * holdDistance;
        grabbedRB.linearVelocity = (holdPoint - grabbedRB.worldCenterOfMass) * followStrength;
    }

    private void TryGrab() {
        Ray grabRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        if (Physics.Raycast(grabRay, out RaycastHit hit, grabDistance, ~0, QueryTriggerInteraction.Ignore) &&
            hit.collider.gameObject.layer == grabbableLayer && hit.collider.attachedRigidbody != null) {
            grabbedRB = hit.collider.attachedRigidbody;
            // A FuseBox counts its fuse turning non-kinematic as the fuse being pulled out.
            grabbedRB.isKinematic = false;
            grabbedRB.useGravity = false;
        }
    }

    private void Throw() {
        grabbedRB.AddForce(cam.transform.forward * throwForce, ForceMode.Impulse);
        Drop();
    }

    private void Drop() {
        grabbedRB.useGravity = true;
        grabbedRB = null;
    }
}
