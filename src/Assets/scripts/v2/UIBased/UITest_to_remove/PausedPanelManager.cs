/*
 * Runs the pause menu: when shown, it sets which buttons are visible from the status the race was
 * in before the pause, and it handles the restart and back-to-menu actions. A restart first
 * records analytics events and then asks the race manager to reset the game.
 */
using UnityEngine;

public class PausedPanelManager : FinderBaseClass 
{
	void OnEnable()
	{
        if (!SceneSingleton<RaceManager>.IsInstanced())
            return;

        // Only layouts that have a Restart button get the button visibility rules; otherwise both
        // buttons are left as they are.
        if(getGO("BgPanel/Buttons/Restart") != null)
        {
            // Restart is offered only when pausing from a running race, and Menu is hidden when
            // pausing during the starting countdown.
            getGO("BgPanel/Buttons/Restart").SetActive(SceneSingleton<RaceManager>.Instance.LastStatus == RaceManager.gameStatus.started);
		    getGO("BgPanel/Buttons/Menu").SetActive(SceneSingleton<RaceManager>.Instance.LastStatus != RaceManager.gameStatus.starting);
        }
	}

	public void RestartRace()
	{
		FlurryEvents.Instance.RacingTimeStop(world:RaceManager.world, level:RaceManager.level);
		if(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
		{
			// The restart event is recorded only in single-player mode, while the racing-time stop
			// is recorded for every mode.
			FlurryEvents.Instance.spRaceRestart(world:RaceManager.world, level:RaceManager.level);
		}
		SceneSingleton<RaceManager>.Instance.ResetGame();
	}

	public void GoToMenu()
    {
        SceneSingleton<RaceManager>.Instance.GoToLevelList();
    }
}
