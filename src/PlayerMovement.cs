/*
 * First-person rigidbody controller. Update reads mouse look, movement keys, crouch and jump, and
 * stores them in fields. FixedUpdate then runs a ground check and applies forces according to
 * state: walking, flying or climbing. Climb zones call ToggleClimbing to switch between climbing
 * and walking. Crouching resizes the capsule and lowers the camera while the key is held.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
	public enum State
	{
		walking, flying, climbing
	}

	[Header("Movement")]
	public float walkSpeed = 3.25f;
	public float sprintSpeed = 5f;
	private float moveSpeed;
	public float groundDrag = 2f;
	public float floatingDrag = 1f;
	public float addGravity = 30f;
	public float jumpForce = 20f;
	public float jumpCooldown = 0.25f;
	public float airMultiplier = 0.55f;
	private bool readyToJump;
	[Header("Keybinds")]
	public KeyCode jumpKey = KeyCode.Space;
	public KeyCode sprintKey = KeyCode.LeftShift;
	public KeyCode crouchKey = KeyCode.LeftControl;
	[Header("Crouching")]
	public float crouchSpeedModifier = 0.5f;
	[Header("Ground Check")]
	public LayerMask layerMask;
	public float groundCheckRadius = 0.45f;
	public float groundCheckDistance = 0.2f;
	private bool grounded;
	[Header("Slopes")]
	public float maxSlopeAngle = 40f;
	public float minSlopeAngle = 10f;
	private RaycastHit slopeRaycastHit;
	[Header("Look")]
	public GameObject playerCam;
	public Transform orientation;
	public float sensitivity = 50f;
	private float horizontalInput;
	private float verticalInput;
	private Vector3 moveDirection;
	private float crouchCamY = 0.25f;
	private Rigidbody rb;
	public State state;
	private float xRotation;
	private float desiredX;

	private float crouchHeight;
	private float originalHeight;
	private CapsuleCollider col;
	private float originalColliderCenterY;
	private float crouchColliderCenterY;
	private float originalCamY;

	public bool Paused = false;

	/// <summary>
	/// Counts overlapping climb zones, so leaving one of two overlapping zones keeps the player
	/// climbing.
	/// </summary>
	int activeClimbZones = 0;

	private void Start()
	{
		Cursor.lockState = CursorLockMode.Locked;
		rb = GetComponent<Rigidbody>();
		col = GetComponent<CapsuleCollider>();

		rb.freezeRotation = true;
		readyToJump = true;
		originalHeight = col.height;
		crouchHeight = originalHeight * 0.5f;
		originalColliderCenterY = col.center.y;
		// Keeps the capsule's bottom in place: height 2 and center 0 give crouch height 1 and
		// center -0.5, and the bottom stays at -1 in both cases.
		crouchColliderCenterY = originalColliderCenterY - (originalHeight - crouchHeight) / 2f;
		originalCamY = playerCam.transform.localPosition.y;
	}

	private void Update()
	{
		if (Paused)
		{
			// Zeroing the inputs stops FixedUpdate from pushing with the last input while paused;
			// moveSpeed keeps its last value.
			horizontalInput = verticalInput = 0f;
			return;
		}

		Look();
		UserInputs();
	}

	private void FixedUpdate()
	{

		GroundCheck();

		if (state == State.walking)
		{
			Walking();
		}
		else if (state == State.flying)
		{
			Flying();
		}
		else if (state == State.climbing)
		{
			Climbing();
		}
	}

	private void Walking()
	{
		MovePlayer();
		if (grounded)
		{
			rb.linearDamping = groundDrag;
		}
		else
		{
			rb.linearDamping = floatingDrag;
		}
	}

	private void Flying()
	{
		FlyPlayer();
		rb.linearDamping = floatingDrag;
	}

    public void ToggleClimbing(bool entering)
    {
		if (entering)
		{
			activeClimbZones += 1;
		}
		else
        {
			activeClimbZones -= 1;
        }

		activeClimbZones = Mathf.Max(0, activeClimbZones);

		// Reaching zero zones always returns to walking, whatever the state was before.
		if (activeClimbZones > 0)
        {
			rb.useGravity = false;
			state = State.climbing;
		}
        else
        {
			rb.useGravity = true;
			state = State.walking;
        }
    }

    private void Climbing()
    {
		FlyPlayer();
		// Uses ground drag rather than floating drag, so the player holds position more readily
		// while climbing.
		rb.linearDamping = groundDrag;
	}

	private void UserInputs()
	{
		horizontalInput = Input.GetAxisRaw("Horizontal");
		verticalInput = Input.GetAxisRaw("Vertical");

		if (Input.GetKey(sprintKey))
		{
			moveSpeed = sprintSpeed;
		}
		else
		{
			moveSpeed = walkSpeed;
		}

		if (Input.GetKey(crouchKey))
		{
			//decrease speed multiplier
			moveSpeed *= crouchSpeedModifier;
		}

		// Only the press and release edges resize the collider, so held frames do no extra work.
		if (Input.GetKeyDown(crouchKey))
		{
			//teleport the camera position and adjust collider
			col.height = crouchHeight;
			col.center = new Vector3(col.center.x, crouchColliderCenterY, col.center.z);
			playerCam.transform.localPosition = new Vector3(playerCam.transform.localPosition.x, crouchCamY, playerCam.transform.localPosition.z);
		}

		if (Input.GetKeyUp(crouchKey))
		{
			//teleport the camera back and adjust collider
			col.height = originalHeight;
			col.center = new Vector3(col.center.x, originalColliderCenterY, col.center.z);
			playerCam.transform.localPosition = new Vector3(playerCam.transform.localPosition.x, originalCamY, playerCam.transform.localPosition.z);
		}

		// GetKey means holding jump jumps again after each cooldown whenever grounded is true;
		// grounded is set in FixedUpdate.
		if (Input.GetKey(jumpKey) && readyToJump && grounded)
		{
			readyToJump = false;

			Jump();

			Invoke("ResetJump", jumpCooldown);
		}
	}

	private void Look()
	{
		// Scaled by the fixed timestep, a constant, rather than frame time; with a 0.02 s step and
		// sensitivity 50 the factor is 1.
		float inputX = Input.GetAxisRaw("Mouse X") * sensitivity * Time.fixedDeltaTime;
		float inputY = Input.GetAxisRaw("Mouse Y") * sensitivity * Time.fixedDeltaTime;
		// Yaw is read back from the camera, but pitch is kept in its own field because eulerAngles
		// gives 0 to 360, which cannot be clamped to -90 to 90.
		desiredX = playerCam.transform.localRotation.eulerAngles.y + inputX;
		xRotation = Mathf.Clamp(xRotation - inputY, -90f, 90f);
		playerCam.transform.localRotation = Quaternion.Euler(xRotation, desiredX, 0);
		// The orientation gets yaw only, so walking stays horizontal when looking up or down.
		orientation.transform.localRotation = Quaternion.Euler(0, desiredX, 0);
	}

	private void MovePlayer()
	{
		moveDirection = orientation.forward * verticalInput + orientation.right * horizontalInput;
		// Normalizing keeps diagonal input from being faster; zero input stays zero.
		moveDirection = moveDirection.normalized;

		float gravity = addGravity;

		if (OnSlope())
		{
			// GetSlopeMoveDirection relies on slopeRaycastHit, which OnSlope has just filled.
			rb.AddForce(GetSlopeMoveDirection() * moveSpeed * 10f, ForceMode.Acceleration);
			gravity = addGravity / 2;
		}
		else if (grounded)
		{
			rb.AddForce(10f * moveSpeed * moveDirection, ForceMode.Acceleration);
		}
		else
		{
			rb.AddForce(10f * airMultiplier * moveSpeed * moveDirection, ForceMode.Acceleration);
		}

		rb.AddForce(Vector3.down * gravity, ForceMode.Force);
		// On a slope, built-in gravity is off and only half the extra gravity pulls down, which
		// reduces sliding.
		rb.useGravity = !OnSlope();
	}

	private void FlyPlayer()
	{
		// Follows the camera's full rotation, so looking up while moving forward climbs.
		moveDirection = playerCam.transform.forward * verticalInput + playerCam.transform.right * horizontalInput;
		moveDirection = moveDirection.normalized;

		rb.AddForce(10f * airMultiplier * moveSpeed * moveDirection, ForceMode.Acceleration);
		
		if (Input.GetKey(jumpKey))
		{
			rb.AddForce(10f * airMultiplier * moveSpeed * transform.up, ForceMode.Acceleration);
		}
	}

	private void Jump()
	{
		// Clearing vertical velocity first makes each jump the same height, even when falling.
		rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
		rb.AddForce(transform.up * jumpForce, ForceMode.Impulse);
	}

	private void ResetJump()
	{
		readyToJump = true;
	}

	private bool OnSlope()
	{
		if (Physics.Raycast(transform.position, Vector3.down, out slopeRaycastHit, 1.15f, layerMask, QueryTriggerInteraction.Ignore))
		{
			var angle = Vector3.Angle(Vector3.up, slopeRaycastHit.normal);
			// Both bounds are exclusive; flatter ground and steeper walls both count as no slope.
			return angle > minSlopeAngle && angle < maxSlopeAngle;
		}
		return false;
	}

	private Vector3 GetSlopeMoveDirection()
	{
		return Vector3.ProjectOnPlane(moveDirection, slopeRaycastHit.normal).normalized;
	}

	private void GroundCheck()
	{
		float playerHeight = transform.localScale.y;
		var rayOrigin = transform.position + Vector3.up * 0.01f;
		// Uses scale y as the height: scale 2 with distance 0.2 gives a 1.2 cast length.
		var rayDistance = playerHeight / 2 + groundCheckDistance;
		grounded = Physics.SphereCast(rayOrigin, groundCheckRadius, Vector3.down, out var _, rayDistance, layerMask, queryTriggerInteraction: QueryTriggerInteraction.Ignore);
	}

	void OnDrawGizmosSelected()
	{
		float playerHeight = transform.localScale.y;
		var rayOrigin = transform.position + Vector3.up * 0.01f;
		var rayDistance = playerHeight / 2 + groundCheckDistance;
		// The sphere is drawn where the cast ends, colored from the last ground check.
		Gizmos.color = grounded ? Color.green : Color.red;
		Gizmos.DrawWireSphere(rayOrigin + Vector3.down * rayDistance, groundCheckRadius);
	}
}
