/*
 * Keyboard-driven camera: LateUpdate first handles one-shot key toggles, then moves the camera in
 * the first mode that applies. The modes are free flight that keeps looking at target, hand-off to
 * an enabled CameraMover, orbit around target, or plain free flight. Yaw, pitch and roll live in
 * fields and rebuild the rotation every frame, so direct moves of the transform must resync them
 * through fixPosition.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/TrailerCamera")]
public class TrailerCamera : FinderBaseClass 
{
	public Transform target;
	public Transform targetPosRot;	
	public float distance 	= 10f;
	public float zoomSpd 		= 0.5f;
	public float xSpeed 		= 50;
	public float ySpeed 		= 50;
	/// <summary>
	/// xRotation holds yaw (Euler y) and yRotation pitch (Euler x); each Quaternion.Euler call
	/// below passes them back in x, y, z order.
	/// </summary>
	private float xRotation =0;
	private float yRotation = 0;
	private float zRotation = 0;
	public bool fixPositionStatus = false;

	public float panYSpeed 	= 0.01f;	
	public float panXZSpeed 	= 0.25f;
	private Vector3 movement 	= Vector3.zero; 
	public bool followTarget = false;
	
	private Quaternion rotation;
	private Vector3 position;
	bool isCarEnabled = true;
	CameraMover cameraMover;
	private bool isObjectsDisabled = false;
	public GameObject[] toDisable;

	// Use this for initialization
	public void Start () 
	{
		var angles = transform.eulerAngles;
	   	xRotation = angles.y;
	   	yRotation = angles.x;
	   	zRotation = angles.z;
	   	// Make the rigid body not change rotation
	   	if (rigidbody)
			rigidbody.freezeRotation = true;
		
		// With a CameraMover on the same object, its target is adopted and the camera starts in
		// the look-at mode.
		cameraMover	=	GetComponent<CameraMover>();
		if( cameraMover != null ) 
		{
			target = cameraMover.target;	
			followTarget = true;
		}
	}

	public void LateUpdate () 
	{
		if( Input.GetKeyUp( KeyCode.F ) ) 
		{
			followTarget = !followTarget;
		}
		
		if( Input.GetKeyUp( KeyCode.G ) && cameraMover != null ) 
		{
			cameraMover.enabled = !cameraMover.enabled;
		}
		if( Input.GetKeyUp( KeyCode.H ) ) 
		{
			// Without a CameraMover, H can only clear target.
			if(  target == null && cameraMover != null ) 
			{
				target = cameraMover.target;
			} else {
				target = null;
			}
		}

		if( Input.GetKeyUp( KeyCode.J ) )
		{
			isObjectsDisabled = !isObjectsDisabled;
			foreach (GameObject g in toDisable)
			{
				g.SetActive(!isObjectsDisabled);
			}
		}


		if( Input.GetKeyUp( KeyCode.K ) ) 
		{
			isCarEnabled = !isCarEnabled;
			foreach( Car car in SceneSingleton<RaceManager>.Instance.Cars ) 
			{
			 	car.enabled = isCarEnabled; 
			}
		}
		if( Input.GetKeyUp( KeyCode.Z ) )
		{
			// The flag makes fixPosition copy the snapped angles into the fields later this frame;
			// otherwise the mode code would overwrite the snapped rotation with the old angles.
			transform.position = targetPosRot.position;
			transform.rotation = targetPosRot.rotation;
			fixPositionStatus = true;	
		}

		if( Input.GetKeyUp( KeyCode.X ) && cameraMover != null ) 
		{
			// Takes the first listed car that is not the current target, so with cars A, B, C the
			// key switches A to B and B back to A.
			foreach( Car car in SceneSingleton<RaceManager>.Instance.Cars ) 
			{
				if( cameraMover.target != car.transform )
				{					
					cameraMover.setTarget(car.transform);
					break;
				}
			}
		}


		if( fixPositionStatus )	 
		{
			fixPosition();
		}

		if( followTarget ) 
		{
			if (Input.GetKey (KeyCode.UpArrow)) {
				// Each held arrow turns 0.02 * speed degrees per frame, 1 degree at the default
				// 50.
				yRotation += ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.DownArrow)) {
				yRotation -= ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.LeftArrow)) {
				xRotation -= xSpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.RightArrow)) {
				xRotation += xSpeed * 0.02f;
			}
			distance -= Input.GetAxis("Fire1") * zoomSpd * 0.1f;
			distance += Input.GetAxis("Fire2") * zoomSpd * 0.1f;

			rotation = Quaternion.Euler(yRotation, xRotation, zRotation);

			transform.rotation = rotation;
			movement = Vector3.zero;
			if ( Input.GetKey("w")){movement.z += panXZSpeed;}
			if ( Input.GetKey("s")){movement.z -= panXZSpeed;}
			if ( Input.GetKey("a")){movement.x -= panXZSpeed;}
			if ( Input.GetKey("d")){movement.x += panXZSpeed;}
			if ( Input.GetKey("q")){movement.y += panYSpeed;}
			if ( Input.GetKey("e")){movement.y -= panYSpeed;}
			// The pan moves along the axes of the arrow-built rotation, then LookAt replaces the
			// orientation, so arrows steer travel while the view stays on target.
			transform.Translate(movement, Space.Self);
			transform.LookAt(target);
		} else if( cameraMover != null && cameraMover.enabled ) {
			return;	
		} else if( target != null ) {			
			if (Input.GetKey (KeyCode.UpArrow)) {
				yRotation += ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.DownArrow)) {
				yRotation -= ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.LeftArrow)) {
				xRotation -= xSpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.RightArrow)) {
				xRotation += xSpeed * 0.02f;
			}

			if ( Input.GetKey("w")){distance -= panXZSpeed;}
			if ( Input.GetKey("s")){distance += panXZSpeed;}
			distance -= Input.GetAxis("Fire1") * zoomSpd * 0.1f;
			distance += Input.GetAxis("Fire2") * zoomSpd * 0.1f;

			rotation = Quaternion.Euler(yRotation, xRotation, zRotation);
			// With distance 10 and zero angles the camera sits at target.position + (0, 0.1, -10),
			// facing the target.
			position = rotation * new Vector3(0, 0.1f, -distance) + target.position;
			
			transform.rotation = rotation;
			transform.position = position;
		} else {
			
			if (Input.GetKey (KeyCode.UpArrow)) {
				yRotation += ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.DownArrow)) {
				yRotation -= ySpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.LeftArrow)) {
				xRotation -= xSpeed * 0.02f;
			}
			if (Input.GetKey (KeyCode.RightArrow)) {
				xRotation += xSpeed * 0.02f;
			}
			
			distance -= Input.GetAxis("Fire1") * zoomSpd * 0.1f;
			distance += Input.GetAxis("Fire2") * zoomSpd * 0.1f;
			
			rotation = Quaternion.Euler(yRotation, xRotation, zRotation);
			
			transform.rotation = rotation;
			movement = Vector3.zero;
			if ( Input.GetKey("w")){movement.z += panXZSpeed;}
			if ( Input.GetKey("s")){movement.z -= panXZSpeed;}
			if ( Input.GetKey("a")){movement.x -= panXZSpeed;}
			if ( Input.GetKey("d")){movement.x += panXZSpeed;}
			if ( Input.GetKey("q")){movement.y += panYSpeed;}
			if ( Input.GetKey("e")){movement.y -= panYSpeed;}
			transform.Translate(movement, Space.Self);
		}	
	
	}

	/// <summary>
	/// Wraps by one turn at most before clamping: -370 becomes -10, then Mathf.Clamp limits it to
	/// [min, max].
	/// </summary>
	public static float ClampAngle(float angle, float min, float max) 
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}

	/// <summary>
	/// Clears the flag after resyncing, so it runs once per Z press.
	/// </summary>
	public void fixPosition() {
		var angles = transform.eulerAngles;
		xRotation = angles.y;
	   	yRotation = angles.x;
	   	zRotation = angles.z;
	   	fixPositionStatus = false;
	}
}
