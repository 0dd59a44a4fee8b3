using UnityEngine;

// Smooth follow camera: stays distance behind and height above its target, turning with it.
// With CanMove off it stays where it is and only keeps looking at the target.
public class CameraMover : MonoBehaviour {
	const float fovSpeed = 5f;

	public Transform target;
	public float distance = 10f;
	public float height = 5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;
	public float TargetAngle = 0f;
	public bool CanMove = true;
	public GameObject CameraObj;

	private Camera cam;
	private float targetFOV;

	void Awake () {
		cam = GetComponentInChildren<Camera> ();
		if (CameraObj == null) {
			// Without a child camera, the camera object falls back to this one and the FOV easing
			// below is skipped.
			CameraObj = cam != null ? cam.gameObject : gameObject;
		}
		if (cam != null) {
			targetFOV = cam.fieldOfView;
		}
	}

	public void setTarget (Transform t) {
		target = t;
	}

	public void ChangeFOVTo (float fov) {
		targetFOV = fov;
	}

	void LateUpdate () {
		if (cam != null) {
			// Runs even without a target. With fovSpeed 5 at 60 fps it closes about 8% of the
			// remaining gap per frame (5 * 1/60).
			cam.fieldOfView = Mathf.Lerp (cam.fieldOfView, targetFOV, fovSpeed * Time.deltaTime);
		}
		if (target == null) {
			return;
		}

		if (CanMove) {
			// Each frame closes rotationDamping * deltaTime of the yaw gap: about 5% at 60 fps
			// with the default 3.
			float angle = Mathf.LerpAngle (transform.eulerAngles.y, target.eulerAngles.y, rotationDamping * Time.deltaTime);
			float h = Mathf.Lerp (transform.position.y, target.position.y + height, heightDamping * Time.deltaTime);

			// Placed distance units behind the target along the damped yaw; the height is then
			// overwritten with the damped value.
			Vector3 pos = target.position - Quaternion.Euler (0f, angle, 0f) * Vector3.forward * distance;
			pos.y = h;
			transform.position = pos;
		}

		transform.LookAt (target);
		// The tilt is applied after LookAt every frame, so TargetAngle is an offset from aiming
		// straight at the target.
		transform.Rotate (Vector3.right, TargetAngle);
	}
}
