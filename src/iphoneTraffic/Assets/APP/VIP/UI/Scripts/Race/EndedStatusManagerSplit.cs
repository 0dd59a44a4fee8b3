using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public class EndedStatusManagerSplit : EndedStatusManager
{
	protected override void enable()
	{
		// Frames the first car to finish, not the user's car. Unlike the base, this does not set
		// CurrentStatusManager.
		Car c = RaceManagerSplit.Instance.FirstCarFinish;

		Vector3 p = Vector3.up * cameraRightDistance + c.transform.position + c.transform.right * cameraRightDistance * 2 + c.transform.forward * cameraRightDistance;

		cameraMover = GetComponentInChildren<CameraMover>();
		cameraMover.target = c.transform;
		cameraMover.transform.position = p;
		cameraMover.transform.LookAt(c.transform.position);
		
		cameraMover.CanMove = false;
	}
}
