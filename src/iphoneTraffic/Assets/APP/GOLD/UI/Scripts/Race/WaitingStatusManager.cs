/*
 * Shows the waiting-state container while the race is waiting or loading, and across the listed
 * transitions among waiting, powerup, paused and ended; any other status hides it. On an entry
 * into waiting that does not come from pause, it places the intro camera above the camera car
 * after a short delay. Start publishes the instance through the static Instance property, and
 * OnDestroy clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public class WaitingStatusManager : IStatusManager
{
    private static WaitingStatusManager instance;

    /// <summary>
    /// Returns null before Start has run and after OnDestroy.
    /// </summary>
    public static WaitingStatusManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Start()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Manejador del estado seleccionado
    /// </summary>
    /// <param name="s">nuevo estado al que nos dirigimos</param>
    protected override void _OnStatusChange(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
    {
        if ( s == RaceManager.gameStatus.waiting || s == RaceManager.gameStatus.loading || (lastStatus == RaceManager.gameStatus.waiting && s == RaceManager.gameStatus.powerup) || (lastStatus == RaceManager.gameStatus.waiting && s == RaceManager.gameStatus.paused) || (lastStatus == RaceManager.gameStatus.powerup && s == RaceManager.gameStatus.paused) || (lastStatus == RaceManager.gameStatus.paused && s == RaceManager.gameStatus.powerup) ||(lastStatus == RaceManager.gameStatus.ended && s == RaceManager.gameStatus.powerup)
          )
        {
            //Le decimos al singleton que somos el manager actual
            IStatusManager.CurrentStatusManager = this;
            //Lo activamos
            toggle.SetActive(true);

            // Coming back from pause keeps the camera where it was; only other entries into
            // waiting reposition it.
            if(s == RaceManager.gameStatus.waiting && lastStatus != RaceManager.gameStatus.paused)
            {
                StartCoroutine("delayedSetCamera");
            }
        }
        else
        {
            toggle.SetActive(false);
        }
    }

    IEnumerator delayedSetCamera()
    {
        yield return new WaitForSeconds(0.1f);

        Transform camera = transform.Find("ToggleContainer/RaceInitCamera");
        Transform cameracar = transform.Find("ToggleContainer/CameraCar");

        Vector3 p = cameracar.position;
        Vector3 f = cameracar.forward;

        // Example: a distance of 10 gives d = 7.07, so the camera is placed 7.07 units straight
        // above CameraCar and the next step points it straight down.
        float d = camera.GetComponent<CameraMover>().distance * 0.707f;

        camera.position = p + Vector3.up * d; 
        camera.forward = (p - camera.position ).normalized;
    }
}
