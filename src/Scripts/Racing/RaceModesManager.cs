/*
 * Turns on the one mode manager object that matches the static mode, along with the status
 * controller and HUD. RaceManager also reads mode to limit saves, analytics calls and loss counts
 * to single player.
 */
using UnityEngine;

public class RaceModesManager : MonoBehaviour
{
    public enum RaceModes
    {
        SinglePlayer = 0,
		AsyncTournament = 1,
		AsyncDirect = 2
    }

    public static RaceModes mode = RaceModes.SinglePlayer;

    public GameObject HUD;
    public GameObject spModeManager;
    public GameObject asyncModeManager;
    public GameObject asyncDirectModeManager;
    public GameObject statusController;

    void Awake()
    {
        spModeManager.SetActive(mode == RaceModes.SinglePlayer);

        asyncModeManager.SetActive(mode == RaceModes.AsyncTournament);
		
		asyncDirectModeManager.SetActive(mode == RaceModes.AsyncDirect);

        statusController.SetActive(true);

        HUD.SetActive(true);
    }
}
