/*
 * Shows the split-screen race cameras while the race is starting or started. RaceCamera is aimed
 * at the current user car and RaceCameraL at the other user car. Any other status hides the
 * cameras, except paused, which leaves everything as it was. When the race starts straight after
 * the powerup status, both cameras are snapped behind and above their cars.
 */
using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public class StartedStatusManagerSplit : IStatusManager 
{

	/// <summary>
	/// Manejador del estado seleccionado
	/// </summary>
	/// <param name="s">nuevo estado al que nos dirigimos</param>
	protected override void _OnStatusChange(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
	{
        //No hacemos nada porque pausamos el juego
        if(s == RaceManager.gameStatus.paused)
        {
            return;
        }

		if(s == RaceManager.gameStatus.started || s == RaceManager.gameStatus.starting)
        {
            // RaceCamera is fetched again from the container's child on each such status, while
            // RaceCameraL must already be set on RaceManagerSplit.
            RaceManagerSplit.Instance.RaceCamera = toggle.transform.FindChild("RaceCamera").GetComponent<CameraMover>();

            RaceManagerSplit.Instance.RaceCamera.setTarget(RaceManagerSplit.Instance.GetCurrentUserCar().transform);
            RaceManagerSplit.Instance.RaceCameraL.setTarget(RaceManagerSplit.Instance.GetOtherUserCar().transform);

            //Lo activamos
            toggle.SetActive(true);

            if(s == RaceManager.gameStatus.starting && lastStatus == RaceManager.gameStatus.powerup)
            {
                //Camara 1
                Vector3 p = RaceManagerSplit.Instance.GetCurrentUserCar().transform.position;
                Vector3 f = RaceManagerSplit.Instance.GetCurrentUserCar().transform.forward;

                // Equal back and up offsets place the camera on a 45-degree line behind the car.
                // With a distance of 5, d is 7.07, so the camera sits 7.07 units back and 7.07
                // units up, looking down at the car.
                float d = RaceManagerSplit.Instance.RaceCamera.distance * 2f * 0.707f;

                RaceManagerSplit.Instance.RaceCamera.transform.position = p - f*d + Vector3.up * d;
                RaceManagerSplit.Instance.RaceCamera.transform.forward = (p - RaceManagerSplit.Instance.RaceCamera.transform.position ).normalized;

                //Camara 2
                p = RaceManagerSplit.Instance.GetOtherUserCar().transform.position;
                f = RaceManagerSplit.Instance.GetOtherUserCar().transform.forward;

                d = RaceManagerSplit.Instance.RaceCameraL.distance * 2f * 0.707f;

                RaceManagerSplit.Instance.RaceCameraL.transform.position = p - f*d + Vector3.up * d;
                RaceManagerSplit.Instance.RaceCameraL.transform.forward = (p - RaceManagerSplit.Instance.RaceCameraL.transform.position ).normalized;
            }
        }
        else
        {
            toggle.SetActive(false);
        }
	}

}
