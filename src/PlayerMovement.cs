/*
 * Drives a networked first-person player from keyboard and mouse input each frame. Mouse input
 * turns the player's yaw and the camera's pitch, and axis input moves a CharacterController with
 * smoothed horizontal speed and gravity applied by hand. Crouch input lowers the legs locally and
 * sends a command to the server, which then tells every client to resize the collider. Start must
 * find the MatchManager before Update runs, because its pause flag is read every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : NetworkBehaviour {

	private float sensitivity = 4f;
	private const float walkSpeed = 12f;
	private const float runSpeed = 20f;
	private const float jumpHeight = 24f;
	private const float gravity = 1.22625f;
	private const float lookSmoothTime = 2f;
	private const float moveSmoothTime = 14f;
	/// <summary>
	/// Target angles and positions taken from input; the current values below ease toward them.
	/// </summary>
	private float xRotation, yRotation, xPosition, zPosition;
	private float currentXRotation, currentYRotation, currentXPosition, currentZPosition;
	/// <summary>
	/// Velocity state that SmoothDamp needs, one per smoothed value.
	/// </summary>
	private float xRotationV, yRotationV, xPositionV, zPositionV;
	private Vector3 currentMovement;

	private CharacterController contr;
	[SerializeField] private Animator anim;
	[SerializeField] private Transform playerCamera;
	[SerializeField] private Transform legs;
	private Vector3 legsDefaultPos = new Vector3(0f, -3.32f, 0f);
	private Vector3 legsCrouchPos = new Vector3(0f, -1.4f, 0f);
	private Vector3 contrDefaultPos = new Vector3(0f, -1.63f, 0f);
	private Vector3 contrCrouchPos = new Vector3(0f, -0.8f, 0f);
	private bool unCrouched;
	private const float contrDefaultHeight = 6.77f;
	private const float contrCrouchHeight = 5.5f;
	private MatchManager mm;

	void Start() {
		contr = GetComponent<CharacterController>();
		mm = GameObject.Find("MatchManager").GetComponent<MatchManager>();
	}
	
	void Update() {
		if (!mm.pauseKeyToggle) { //If game is not paused
			UpdateCameraRotation();
			UpdateCrouch();
		}
		// Movement runs even while paused, with its input zeroed, so the player keeps falling and
		// slows to a stop.
		UpdateMovement();
	}

	private void UpdateMovement() {
		float vertAxis = Input.GetAxisRaw("Vertical");
		float horAxis = Input.GetAxisRaw("Horizontal");
		bool jumpInput = Input.GetButton("Jump");

		if (mm.pauseKeyToggle) { //If game is paused
			vertAxis = 0f;
			horAxis = 0f;
			jumpInput = false;
		}
		
		float moveSpeed;
		// The speed is chosen only on the ground; in the air, forward movement always targets
		// walkSpeed.
		if ((vertAxis != 0f || horAxis != 0f) && contr.isGrounded) {
			// Raw axis input must be exactly 1, so running works only straight forward.
			if (vertAxis == 1 && Input.GetButton("Run") && !Input.GetButton("Crouch")) { //Running
				anim.SetInteger("playerMoveSpeed", 2);
				moveSpeed = runSpeed;
			} else { //Walking
				anim.SetInteger("playerMoveSpeed", 1);
				moveSpeed = walkSpeed;
			}
		} else { //Standing
			anim.SetInteger("playerMoveSpeed", 0);
			moveSpeed = walkSpeed;
		}
		
		// Sideways movement always targets walkSpeed. The smoothing time grows with frame time: at
		// 60 fps it is 14 × 0.0167 ≈ 0.23 s.
		currentXPosition = Mathf.SmoothDamp(currentXPosition, horAxis * walkSpeed, ref xPositionV, moveSmoothTime * Time.deltaTime); //Smooth Movement
		currentZPosition = Mathf.SmoothDamp(currentZPosition, vertAxis * moveSpeed, ref zPositionV, moveSmoothTime * Time.deltaTime); //Smooth Movement
		// Only y carries over from the last frame, since x and z are rebuilt from the smoothed
		// values.
		currentMovement = new Vector3(currentXPosition, currentMovement.y, currentZPosition);
		
		if (contr.isGrounded) currentMovement.y = 0f; //No falling speed builds up on the ground
		if (jumpInput && contr.isGrounded) currentMovement.y = jumpHeight; //Jump
		// If fixedDeltaTime is 0.02, this removes 1.22625 / 0.02 ≈ 61.3 from y per second, so a
		// jump at 24 stops rising after about 0.39 s.
		currentMovement -= new Vector3(0f, gravity * Time.deltaTime / Time.fixedDeltaTime, 0f); //"Artificial" gravity, the same per second at any frame rate
		// Rotating about y leaves the vertical speed unchanged.
		currentMovement = transform.rotation * currentMovement; //Update movement based on player's rotation
		contr.Move(currentMovement * Time.deltaTime); //Move controller
	}

	private void UpdateCameraRotation() {
		xRotation -= Input.GetAxisRaw("Mouse Y") * sensitivity;
		yRotation += Input.GetAxisRaw("Mouse X") * sensitivity;
		// The target is clamped before smoothing, so pitch eases toward a value between -80 and
		// 80.
		xRotation = Mathf.Clamp(xRotation, -80f, 80f); //Clamp vertical axis

		currentXRotation = Mathf.SmoothDamp(currentXRotation, xRotation, ref xRotationV, lookSmoothTime * Time.deltaTime); //Smooth rotation
		currentYRotation = Mathf.SmoothDamp(currentYRotation, yRotation, ref yRotationV, lookSmoothTime * Time.deltaTime); //Smooth rotation
		
		playerCamera.localRotation = Quaternion.Euler(currentXRotation, 0f, 0f); //Rotate camera
		transform.rotation = Quaternion.Euler(0f, currentYRotation, 0f); //Rotate player
	}

	private void UpdateCrouch() {
		if (Input.GetButton("Crouch")) { //Crouch
			legs.localPosition = legsCrouchPos;
			CmdUpdateContrCrouch(contrCrouchPos, contrCrouchHeight);
			unCrouched = true;
		} else { //Un-crouch
			// The flag stays set while crouch is held, so the 1.5-unit lift happens once, on the
			// first frame after release.
			if (unCrouched) { //Fix vertical change when rotating camera
				transform.position = new Vector3(transform.position.x, transform.position.y + 1.5f, transform.position.z);
				unCrouched = false;
			}
			legs.localPosition = legsDefaultPos;
			CmdUpdateContrCrouch(contrDefaultPos, contrDefaultHeight);
		}
	}

	/// <summary>
	/// Runs on the server, which passes the collider size on to all clients.
	/// </summary>
	[Command]
	void CmdUpdateContrCrouch(Vector3 center, float height) {
		RpcUpdateContrCrouch(center, height);
	}

	[ClientRpc]
	void RpcUpdateContrCrouch(Vector3 center, float height) {
		contr.center = center;
		contr.height = height;
	}
}
