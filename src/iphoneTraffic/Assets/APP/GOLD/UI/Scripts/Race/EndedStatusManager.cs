using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public class EndedStatusManager : IStatusManager
{

	public float cameraRightDistance = 20f;

	/// <summary>
	/// Virtual so split mode can frame a different car.
	/// </summary>
	protected virtual void enable()
	{
		//Le decimos al singleton que somos el manager actual
		IStatusManager.CurrentStatusManager = this;

		Car c = RaceManager.Instance.GetCurrentUserCar();

		// The camera sits R up, 2R to the right and R ahead of the car. Example: R 20 puts it 20
		// up, 40 right and 20 ahead, looking back at the car.
		Vector3 p = Vector3.up * cameraRightDistance + c.transform.position + c.transform.right * cameraRightDistance * 2 + c.transform.forward * cameraRightDistance;

		cameraMover = GetComponentInChildren<CameraMover>();
		cameraMover.target = c.transform;
		cameraMover.transform.position = p;
		cameraMover.transform.LookAt(c.transform.position);
		
		// Frozen so the shot stays fixed on the finished car.
		cameraMover.CanMove = false;
	}

	/// <summary>
	/// Manejador del estado seleccionado
	/// </summary>
	/// <param name="s">nuevo estado al que nos dirigimos</param>
	protected override void _OnStatusChange(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
	{
        if (s == RaceManager.gameStatus.ended)
        {
            toggle.SetActive(true);
            enable();
        }
        else
        {
            toggle.SetActive(false);
        }
	}
}
