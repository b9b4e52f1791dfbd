/*
 * Drives a first-person player with a Rigidbody. Update reads look and move input, picks the walk
 * or sprint speed, applies crouching, and decides on jumps; FixedUpdate runs a sphere-cast ground
 * check, updates the coyote timer, and applies the forces for the current walking, flying or
 * climbing state. Input fields, moveSpeed and grounded/groundHit pass data between the two loops.
 * Walking combines input acceleration, a hover spring over the ground hit, and a braking force
 * when there is no input. Callers switch to climbing through ToggleClimbing, and NewMonsterAI
 * reads crouching, the Rigidbody velocity and the child camera.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class NewPlayerMovement : MonoBehaviour
{
    public enum State
    {
        walking,
        flying,
        climbing
    }

    [Header("Movement")]
    private float moveSpeed;
    public float counterForceMultiplier = 2f;
    public float walkSpeed = 2.5f;
    public float sprintSpeed = 5f;
    public float groundDrag = 2.25f;
    public float floatingDrag = 1f;
    public float addGravity = 20f;
    public float jumpForce = 10f;
    public float airMultiplier = 0.55f;

    [Header("Crouching")]
    public float crouchSpeedModifier = 0.5f;
    public float crouchLerpSpeed = 20f;

    [Header("Keybinds")]
    private InputAction moveAction;
    private InputAction lookAction;
    private InputAction jumpAction;
    private InputAction sprintAction;
    private InputAction crouchAction;

    [Header("Ground Check")]
    public LayerMask groundMask;
    public float groundCheckRadius = 0.4f;
    public float groundCheckDistance = 0.2f;
    /// <summary>
    /// True only when the sphere cast hits ground no steeper than maxSlopeAngle.
    /// </summary>
    public bool grounded;
    private RaycastHit groundHit;

    [Header("Jump Assist")]
    public float coyoteTime = 0.15f;
    /// <summary>
    /// Refilled each physics step while grounded and drained in the air. A jump is allowed while it
    /// is above zero, so up to 0.15 s after leaving ground.
    /// </summary>
    private float coyoteTimeCounter;
    public float jumpCooldown = 0.25f;
    private float jumpCooldownTimer = 0f;

    [Header("Hovering")]
    public float hoverHeight = 0.15f;
    public float hoverSpringStrength = 800f;
    public float hoverSpringDamper = 25f;

    [Header("Slopes")]
    public float maxSlopeAngle = 40f;

    private float horizontalInput;
    private float verticalInput;
    private Vector3 moveDirection;
    private Rigidbody rb;
    /// <summary>
    /// While set, input is zeroed, so FixedUpdate stops adding move forces even though physics
    /// keeps running.
    /// </summary>
    public bool Paused = false;

    [Header("Look")]
    public GameObject cameraContainer;
    public Transform orientation;
    public float sensitivity = 1f;
    private float xRotation;
    private float desiredX;
    public bool crouching = false;
    private float crouchCamY = -0.1f;
    
    private CapsuleCollider col;
    private float originalHeight;
    private float crouchHeight;
    private float originalColliderCenterY; 
    private float crouchColliderCenterY;   
    private float originalCamY;

    /// <summary>
    /// Counts overlapping climb zones, so leaving one of two still keeps the player climbing.
    /// </summary>
    private int activeClimbZones = 0;
    public State state = State.walking;

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        rb = GetComponent<Rigidbody>();
        col = GetComponent<CapsuleCollider>();
        rb.freezeRotation = true;

        moveAction = InputSystem.actions.FindAction("Move");
        lookAction = InputSystem.actions.FindAction("Look");
        jumpAction = InputSystem.actions.FindAction("Jump");
        sprintAction = InputSystem.actions.FindAction("Sprint");
        crouchAction = InputSystem.actions.FindAction("Crouch");

        originalHeight = col.height;
        
        crouchHeight = originalHeight * 0.5f;
        originalColliderCenterY = col.center.y;
        // Lowers the center by half the lost height so the capsule's bottom stays put. Example:
        // height 2 at center 0 becomes height 1 at center −0.5, and the bottom stays at −1.
        crouchColliderCenterY = originalColliderCenterY - (originalHeight - crouchHeight) / 2f;
        
        originalCamY = cameraContainer.transform.localPosition.y;
    }

    void Update()
    {
        // Returning early also freezes the jump cooldown while paused.
        if (Paused) { horizontalInput = verticalInput = 0f; return; }

        if (jumpCooldownTimer > 0f) jumpCooldownTimer -= Time.deltaTime;

        Look();
        UserInputs();
    }

    void FixedUpdate()
    {
        GroundCheck();

        if (grounded) coyoteTimeCounter = coyoteTime;
        else coyoteTimeCounter -= Time.fixedDeltaTime;

        switch (state)
        {
            case State.walking:
                Walking();
                break;
            case State.flying:
                Flying();
                break;
            case State.climbing:
                Climbing();
                break;
        }
    }

    void ApplyHoverForce()
    {
        if (!grounded) return;

        // Gap between the ground hit and localScale.y below the transform.
        float actualDistance = (transform.position.y - groundHit.point.y) - transform.localScale.y;
        float displacement = hoverHeight - actualDistance;
        float velocityAlongUp = Vector3.Dot(rb.linearVelocity, Vector3.up);
        // Spring-damper acceleration: a gap 0.1 short of hoverHeight gives 0.1 × 800 = 80 m/s² up,
        // minus 25 times the upward speed.
        float springForce = (displacement * hoverSpringStrength) - (velocityAlongUp * hoverSpringDamper);

        rb.AddForce(Vector3.up * springForce, ForceMode.Acceleration);
    }

    void ApplyGroundCounterForce()
    {
        if (!grounded) return;
        // Brakes only when both input axes are near zero. At 5 m/s horizontal speed and a
        // multiplier of 2, the deceleration is 10 m/s².
        if (Mathf.Abs(horizontalInput) > 0.05f || Mathf.Abs(verticalInput) > 0.05f) return;

        Vector3 horizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.AddForce(-horizontalVelocity * counterForceMultiplier, ForceMode.Acceleration);
    }

    private void Walking()
    {
        MovePlayer();
        ApplyHoverForce();
        ApplyGroundCounterForce();
        rb.linearDamping = grounded ? groundDrag : floatingDrag;
    }

    private void Flying()
    {
        FlyPlayer();
        rb.linearDamping = floatingDrag;
    }

    public void ToggleClimbing(bool entering)
    {
        if (entering) activeClimbZones++;
        else activeClimbZones--;

        // The clamp keeps extra leave calls from driving the count negative.
        activeClimbZones = Mathf.Max(0, activeClimbZones);

        if (activeClimbZones > 0)
        {
            rb.useGravity = false;
            state = State.climbing;
        }
        else
        {
            // Leaving the last zone always restores gravity and walking, even if the state was
            // flying before.
            rb.useGravity = true;
            state = State.walking;
        }
    }

    private void Climbing()
    {
        FlyPlayer();
        // Climbing reuses the flying forces but with ground drag, so movement stops more quickly.
        rb.linearDamping = groundDrag;
    }

    private bool CanStandUp()
    {
        // The test capsule spans from the crouched collider's top to the standing top. Its end
        // points are set in by checkRadius so the caps stay inside that band, with 0.05 of
        // headroom.
        float checkRadius = col.radius * 0.9f; 
        
        float crouchTopDistance = crouchColliderCenterY + (crouchHeight / 2f);
        float originalTopDistance = originalColliderCenterY + (originalHeight / 2f);
        float checkStart = crouchTopDistance + checkRadius;
        
        float checkEnd = originalTopDistance - checkRadius - 0.05f; 
        
        Vector3 bottom = transform.position + (Vector3.up * checkStart);
        Vector3 top = transform.position + (Vector3.up * checkEnd);

        // Anything on groundMask above the head keeps the player crouched; trigger colliders are
        // ignored.
        bool obstructed = Physics.CheckCapsule(bottom, top, checkRadius, groundMask, QueryTriggerInteraction.Ignore);

        return !obstructed;
    }

    private void Crouching()
    {
        bool isTryingToCrouch = crouchAction.IsPressed();

        // Crouching starts at once, but standing waits until CanStandUp reports clear space.
        if (isTryingToCrouch && !crouching)
        {
            crouching = true;
        }
        else if (!isTryingToCrouch && crouching)
        {
            if (CanStandUp())
            {
                crouching = false; 
            }
        }
        
        if (crouching) moveSpeed *= crouchSpeedModifier;

        float targetHeight = crouching ? crouchHeight : originalHeight;
        float targetColliderCenterY = crouching ? crouchColliderCenterY : originalColliderCenterY;
        float targetCamY = crouching ? crouchCamY : originalCamY;

        // Height, center and camera ease toward their targets at rate 20, so a crouch settles
        // within a few frames.
        col.height = Mathf.Lerp(col.height, targetHeight, Time.deltaTime * crouchLerpSpeed);
        
        Vector3 currentCenter = col.center;
        currentCenter.y = Mathf.Lerp(currentCenter.y, targetColliderCenterY, Time.deltaTime * crouchLerpSpeed);
        col.center = currentCenter;

        Vector3 localPos = cameraContainer.transform.localPosition;
        localPos.y = Mathf.Lerp(localPos.y, targetCamY, Time.deltaTime * crouchLerpSpeed);
        cameraContainer.transform.localPosition = localPos;
    }

    private void UserInputs()
    {
        Vector2 moveInput = moveAction.ReadValue<Vector2>();
        horizontalInput = moveInput.x;
        verticalInput = moveInput.y;

        if (sprintAction.IsPressed()) moveSpeed = sprintSpeed;
        else moveSpeed = walkSpeed;

        Crouching();

        // A jump needs a press this frame, coyote time left and an expired cooldown. The cooldown
        // blocks repeat jumps during the coyote window.
        if (jumpAction.triggered && coyoteTimeCounter > 0f && jumpCooldownTimer <= 0f)
        {
            Jump();
            jumpCooldownTimer = jumpCooldown;
        }
    }

    private void Look()
    {
        Vector2 lookVector = lookAction.ReadValue<Vector2>();
        // Dividing sensitivity by 100 makes the default of 1 turn 0.01° per input unit.
        float mouseX = lookVector.x * (sensitivity / 100);
        float mouseY = lookVector.y * (sensitivity / 100);

        desiredX += mouseX;
        xRotation -= mouseY;
        // Pitch is clamped to straight up or down, while yaw accumulates without bounds.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        cameraContainer.transform.localRotation = Quaternion.Euler(xRotation, desiredX, 0);
        // The orientation only yaws, so walking stays horizontal whatever the camera's pitch.
        orientation.transform.localRotation = Quaternion.Euler(0, desiredX, 0);
    }

    private void MovePlayer()
    {
        moveDirection = orientation.forward * verticalInput + orientation.right * horizontalInput;

        if (grounded)
        {
            float slopeAngle = Vector3.Angle(Vector3.up, groundHit.normal);

            // On slopes between 1° and maxSlopeAngle, the input is projected onto the ground and
            // keeps its length, so walking uphill is not slower.
            if (slopeAngle > 1f && slopeAngle <= maxSlopeAngle)
            {
                float speed = moveDirection.magnitude; 
                moveDirection = Vector3.ProjectOnPlane(moveDirection, groundHit.normal).normalized * speed;
            }
        }

        // Acceleration is 10 × moveSpeed per unit of input, so walking at 2.5 gives 25 m/s², and
        // in the air it is scaled by 0.55.
        if (grounded) rb.AddForce(10f * moveSpeed * moveDirection, ForceMode.Acceleration);
        else rb.AddForce(10f * airMultiplier * moveSpeed * moveDirection, ForceMode.Acceleration);

        // Extra gravity is applied in ForceMode.Force, so it is divided by the Rigidbody's mass.
        rb.AddForce(Vector3.down * addGravity, ForceMode.Force);
    }

    private void FlyPlayer()
    {
        // Uses the camera's axes, so looking up while moving forward also climbs.
        moveDirection = cameraContainer.transform.forward * verticalInput + cameraContainer.transform.right * horizontalInput;

        rb.AddForce(10f * airMultiplier * moveSpeed * moveDirection, ForceMode.Acceleration);

        // Holding jump pushes along the body's up axis, giving vertical control while flying or
        // climbing.
        if (jumpAction.IsPressed()) rb.AddForce(10f * airMultiplier * moveSpeed * transform.up, ForceMode.Acceleration);
    }

    private void Jump()
    {
        // Zeroing the coyote timer and the vertical speed gives every jump the same height and
        // stops a second jump within the coyote window.
        coyoteTimeCounter = 0f;
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.AddForce(transform.up * jumpForce, ForceMode.Impulse);
    }

    private void GroundCheck()
    {
        float bodyScaleY = transform.localScale.y;
        // The cast starts just above the pivot and reaches half the Y scale plus
        // groundCheckDistance below it.
        Vector3 origin = transform.position + Vector3.up * 0.01f;
        float rayDistance = (bodyScaleY / 2f) + groundCheckDistance;

        bool hit = Physics.SphereCast(
            origin, groundCheckRadius, Vector3.down,
            out groundHit, rayDistance,
            groundMask, QueryTriggerInteraction.Ignore
        );

        if (hit)
        {
            float angle = Vector3.Angle(Vector3.up, groundHit.normal);
            // A hit steeper than maxSlopeAngle counts as not grounded, so the hover spring and
            // ground drag are not applied there.
            grounded = angle <= maxSlopeAngle;
        }
        else grounded = false;
    }

    public void Reset()
    {
        // Unity also sends Reset when the component is added or reset in the editor, before Start
        // has set rb.
        if (rb == null) return;

        // Restores gravity and walking and clears the climb count and all motion.
        rb.useGravity = true;
        state = State.walking;
        activeClimbZones = 0;

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    void OnDrawGizmosSelected()
    {
        float bodyScaleY = transform.localScale.y;
        Vector3 origin = transform.position + Vector3.up * 0.01f;
        float rayDistance = (bodyScaleY / 2f) + groundCheckDistance;

        Gizmos.color = grounded ? Color.green : Color.red;
        // Draws the sphere where the ground cast ends, green while grounded.
        Gizmos.DrawWireSphere(origin + Vector3.down * rayDistance, groundCheckRadius);
    }
}
