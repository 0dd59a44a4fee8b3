using UnityEngine;

// The replay button of a played tournament game: its click opens that game's race through the tournament panel.
public class StartReplayButton : MonoBehaviour
{
	public MGame CurrentGame;
	public PanelMPTournament MPPanel;

	public void OnClick()
	{
		if (MPPanel != null)
			MPPanel.OpenMPRaceScene(CurrentGame);
	}
}
