using UnityEngine;

// make this world camera a skybox for main camera
public class ThreeDSkyboxCamera : MonoBehaviour {
	private Transform target;
	private Transform targetCamera;
	private Transform myT;
	private Vector3 myStartPosition;
	private Vector3 targetStartPosition;
	/// <summary>
	/// With 0.01, moving the target 100 units moves this camera 1 unit from its start.
	/// </summary>
	public float movementRatio = 0.01F;
	
	#region MonoBehaviour methods
	void Start () { 
		myT = transform;
		myStartPosition = myT.position;
		Camera c = GetComponent<Camera>();
		c.depth = -3;
		c.nearClipPlane = 0.01F;
	}
		
	/// <summary>
	/// Runs in LateUpdate so it follows the main camera after that camera has moved this frame.
	/// </summary>
	void LateUpdate () { 
		if(IStatusManager.CurrentStatusManager == null) {
			return;
		}
		
		// A new camera mover's position becomes the new origin, so the offset restarts from zero.
		if(target != IStatusManager.CurrentStatusManager.cameraMover.transform) {
			target = IStatusManager.CurrentStatusManager.cameraMover.transform;
			targetCamera = IStatusManager.CurrentStatusManager.cameraMover.CameraObj.transform;
			targetStartPosition = target.position;
		}
		
		// make cameras rotations identic
		myT.rotation = targetCamera.rotation;
		// move skybox with the right ratio: a given units number from the target position will be a scaled down units number from its own position
		myT.position = myStartPosition + (target.position - targetStartPosition) * movementRatio;
	}
	#endregion
}
