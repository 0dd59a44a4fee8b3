/*
 * Offers on start to resume a saved single-player race, whose JSON must hold world and level. OK
 * switches to single-player mode and loads that race, and Cancel clears the save. A save that
 * fails to parse is only logged, with no prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaveGameResumeManager : MonoBehaviour 
{	
	void Start () 
	{
		string savedgame = User.getSavedGame();
		
		if(!string.IsNullOrEmpty(savedgame))
		{
			try
			{
				Dictionary<string, object> obj = IP.Json.Deserialize(savedgame) as Dictionary<string, object>;
				int world = System.Convert.ToInt32(obj["world"]);
				int level = System.Convert.ToInt32(obj["level"]);
				
				ModalPanel.Instance.ShowModalCancel("modal.riprendiGame", "!");
				ModalPanel.Instance.onClickOk += delegate() 
				{
					WaitPanel.Instance.ShowModal("label.loading", false);
					RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
					RaceManager.world = world;
					RaceManager.level = level;
					MenuButtons.Instance.goToRaceScene(world, level);
				};

				ModalPanel.Instance.onClickCancel += delegate ()
				{
					User.SetSaveGame(string.Empty);
				};

			}
			catch(System.Exception e)
			{
				D.L ("SaveGameResumeManager " + e.ToString(), LogType.Error);
			}

		}
	}	
}
