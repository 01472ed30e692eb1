using UnityEngine;

public class PlayerSlerp : MonoBehaviour {

	//this script controls the camera rotation using vector3 slerp

	private const float sensitivity = 4f, lookSmoothTime = 10f, maxSlerp = 10f, jumpBob = 55f;
	float xRotation, yRotation, currentXRotation, currentYRotation, xRotationV, yRotationV;
	PlayerManager pm;
	MatchManager mm;
	CharacterController contr;
	bool canJumpBob = false;

	void Start (){
		mm = GameObject.Find ("MatchManager").GetComponent<MatchManager> ();
		contr = transform.root.GetComponent <CharacterController>();

	}
	
	void Update () {

		//this is the actual rotation movement method. it multiplies the inputs of x and y by the rotation speed
		if (!mm.pauseKeyToggle) {
			xRotation = -(Input.GetAxisRaw ("Mouse Y") * sensitivity);

			yRotation = Input.GetAxisRaw ("Mouse X") * sensitivity;

			// The targets are per-frame mouse deltas, not accumulated angles, so the view sways
			// back to rest when the mouse stops. The clamp limits the sway to 10 degrees each way.
			xRotation = Mathf.Clamp (xRotation, -maxSlerp, maxSlerp);
			yRotation = Mathf.Clamp (yRotation, -maxSlerp, maxSlerp);

			//this checks if player is grounded so that the camera can jump a little when player jumps
			if (contr.isGrounded && !canJumpBob) {
				// On the first grounded frame after being airborne (and the first grounded frame
				// after start), the pitch target is replaced with 55 degrees, once per landing.
				xRotation = jumpBob;
				canJumpBob = true;
			}

			if (contr.isGrounded == false) {
				// Re-arms the bob so the next landing triggers it again.
				canJumpBob = false;
			}

			//smoothly damps the rotation
			currentXRotation = Mathf.SmoothDamp (currentXRotation, xRotation, ref xRotationV, lookSmoothTime * Time.deltaTime);
			currentYRotation = Mathf.SmoothDamp (currentYRotation, yRotation, ref yRotationV, lookSmoothTime * Time.deltaTime);

			//applies the recent smoothy damped rotation to the transform
			transform.localRotation = Quaternion.Euler (currentXRotation, currentYRotation, 0);
		}

	}

}
