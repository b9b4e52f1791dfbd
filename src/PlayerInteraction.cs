/*
 * Each frame, casts a ray from the centre of the camera view and sets the crosshair sprite by what
 * it hits. When an Interactable is hit and either input action fired this frame, its Interact is
 * called. While the gravity gun holds a body, the grabbed sprite is shown and no ray is cast.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PlayerInteraction : MonoBehaviour {
    [Header("References")] public Camera cam;
    public NEWGravityGun gravityGun;
    public Image Crosshair;

    [Header("Crosshairs")] public Sprite CrosshairDefault;
    public Sprite CrosshairUse;
    public Sprite CrosshairGrabbable;
    public Sprite CrosshairGrabbed;

    [Header("Settings")] public float maxInteractionDistance = 3f;
    /// <summary>
    /// ~0 sets every bit, so by default the ray can hit all layers.
    /// </summary>
    public LayerMask interactionLayer = ~0;

    [Tooltip("Layer index used to identify grabbable objects (Default: 10)")]
    public int grabbableLayer = 10;

    private InputAction leftAction;
    private InputAction rightAction;

    private void Start() {
        leftAction = InputSystem.actions.FindAction("LeftAction");
        rightAction = InputSystem.actions.FindAction("RightAction");
    }

    private void Update() {
        if (gravityGun != null && gravityGun.grabbedRB != null) {
            Crosshair.sprite = CrosshairGrabbed;
            return;
        }

        Ray interactionRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        if (Physics.Raycast(interactionRay, out RaycastHit hit, maxInteractionDistance, interactionLayer,
            QueryTriggerInteraction.Ignore)) {
            // An Interactable takes priority over the grabbable-layer check, even on an object in
            // that layer.
            if (hit.collider.TryGetComponent(out Interactable interactable)) {
                Crosshair.sprite = CrosshairUse;

                // triggered is true only in the frame the action fired, so holding a button calls
                // Interact once.
                if (leftAction.triggered || rightAction.triggered) {
                    interactable.Interact();
                }
            } else if (hit.collider.gameObject.layer == grabbableLayer) {
                Crosshair.sprite = CrosshairGrabbable;
            } else {
                Crosshair.sprite = CrosshairDefault;
            }
        } else {
            Crosshair.sprite = CrosshairDefault;
        }
    }
}
