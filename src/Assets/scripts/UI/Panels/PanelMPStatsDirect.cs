/*
 * Shows the player's direct multiplayer stats. OnEnable writes tournaments won and played from
 * User.CurrentUser, then calls GetGames. GetGames clears the history grid, shows a cancellable
 * wait modal, and adds one row for each game dictionary in the server's list. Cancelling
 * invalidates the request token and sets _isOperationCanceled, so errorCallBack drops that one
 * failure; a reply carrying a response package shows a generic server error.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelMPStatsDirect : FinderBaseClass
{
	
	public GameObject GamesPrefab;
	private UILabel gamesWon;
	private UILabel gamesPlayed;
	private UIGrid GamesCont;
	
	
	/// <summary>
	/// Token from Server.GetGamesStats; the callback checks it and the cancel handler invalidates
	/// it.
	/// </summary>
	private string cancelOperation;
	private bool _isOperationCanceled = false;
	
	void Awake()
	{
		gamesWon = getLabel("StatsWon/Label");
		gamesPlayed = getLabel("StatsPlayed/Label");
		GamesCont = getGO("RaceHistory/BgPanel/ScrollView/Grid").GetComponent<UIGrid>();
	}
	
	void OnEnable()
	{
		gamesWon.text = User.CurrentUser.TournamentsWon.ToString();
		gamesPlayed.text = User.CurrentUser.TournamentsPlayed.ToString();
		GetGames();
	}
	
	public void GetGames()
	{
		ShowWaitModal();
		Utils.DestroyImmediateAllChildren(GamesCont.transform);
		cancelOperation = Server.GetGamesStats(new NetworkCallback((object response, string json, ResponsePackage respP) => 
		{
			
			// Replies to a cancelled request are ignored.
			if(Server.CatchCancelationToken(cancelOperation)) { return; }
			
			// Each list element is read as a dictionary, turned into an MDirectGame, and shown as
			// one prefab row.
			List<object> games = response as List<object>;
			foreach(Dictionary<string, object> _g in games)
			{
				MDirectGame game = new MDirectGame(_g, respP.refMapper);
				var gameRow = NGUITools.AddChild(GamesCont.gameObject, this.GamesPrefab);
				gameRow.GetComponent<MultiplayerDirectGameRow>().Init(game);
			}

			GamesCont.repositionNow = true;
			// The grid is pinned to local y 120 after repositioning, and the modal closes at once.
			GamesCont.transform.localPosition = new Vector3(GamesCont.transform.localPosition.x, 120, 0);
			
			WaitPanel.Instance.CloseModal();
		}), errorCallBack);
	}
	
	private void ShowWaitModal()
	{
		if(!WaitPanel.Instance.isVisible)
		{
			_isOperationCanceled = false;
			WaitPanel.Instance.ShowModal("label.loading", false).onClickCancel += () => { 
				Server.InvalidateRequest(cancelOperation);
				this._isOperationCanceled = true;
				ModalPanel.Instance.onClickOk += () => { Utils.onNativeBackButton(); };
				ModalPanel.Instance.ShowModal("modal.networkError", "!");
			};
		}
	}
	
	private void errorCallBack(WWW www, ResponsePackage p)
	{
		// A failure caused by the user's cancel is ignored once, and the flag is cleared.
		if(_isOperationCanceled)
		{
			_isOperationCanceled = false;
			return;
		}
		
		if(p != null)
		{
			_ParseCustomResponseError(p);
			return;
		}
		
		if(WaitPanel.Instance.isVisible)
		{
			WaitPanel.Instance.CloseModal();
		}
		D.L(www.error, LogType.Log);
		D.L(www, LogType.Log);
		ModalPanel.Instance.ShowModal("modal.networkError", "!");
		ModalPanel.Instance.onClickOk += () => { Utils.onNativeBackButton(); };
	}
	
	/// <summary>
	/// Shows a generic server error without reading the package.
	/// </summary>
	private void _ParseCustomResponseError(ResponsePackage rp)
	{
		WaitPanel.Instance.CloseModal();
		ModalPanel.Instance.ShowModal("multiplayer.ServerError", "!");
	}
}
