using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public class StartedStatusManager : IStatusManager 
{

	/// <summary>
	/// Manejador del estado seleccionado
	/// </summary>
	/// <param name="s">nuevo estado al que nos dirigimos</param>
	protected override void _OnStatusChange(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
	{
        //No hacemos nada porque pausamos el juego
        if (s == RaceManager.gameStatus.paused)
        {
            // Pausing keeps the toggle and camera as they were, so resuming from pause needs no
            // new setup.
            return;
        }
	
        // Going from paused back into powerupRace is handled here too, so the race camera returns.
        if (s == RaceManager.gameStatus.started || s == RaceManager.gameStatus.starting || (s == RaceManager.gameStatus.powerupRace && lastStatus == RaceManager.gameStatus.paused))
        {
            //Le decimos al singleton que somos el manager actual
            IStatusManager.CurrentStatusManager = this;

            RaceManager.Instance.RaceCamera = toggle.transform.FindChild("RaceCamera").GetComponent<CameraMover>();

            //Le decimos que siga al coche del usuario
			RaceManager.Instance.RaceCamera.setTarget(RaceManager.Instance.GetCurrentUserCar().transform);

            //Lo activamos
            toggle.SetActive(true);

            // The camera snaps behind and above the car only when starting right after the powerup
            // screen. Example: distance 10 gives d ≈ 14.14, so the camera sits 14.14 back and
            // 14.14 up and looks down at 45 degrees.
            if(s == RaceManager.gameStatus.starting && lastStatus == RaceManager.gameStatus.powerup)
            {
                Vector3 p = RaceManager.Instance.GetCurrentUserCar().transform.position;
                Vector3 f = RaceManager.Instance.GetCurrentUserCar().transform.forward;

                float d = RaceManager.Instance.RaceCamera.distance * 2f * 0.707f;

                RaceManager.Instance.RaceCamera.transform.position = p - f*d + Vector3.up * d;
                RaceManager.Instance.RaceCamera.transform.forward = (p - RaceManager.Instance.RaceCamera.transform.position ).normalized;
            }

        }
        else
        {
            toggle.SetActive(false);
        }
	}

}
