/*
 * Shows the multiplayer ranking. Each OnEnable subscribes refresh to User.OnRankingChange, caches
 * the position and score labels, paints the stored rank and calls GetRanks. GetRanks clears the
 * grid, shows a cancellable wait modal, and on the reply fills the three prize widgets, rebuilds
 * rows for the top users and the user's block with blank gap rows between non-adjacent blocks, and
 * writes the user's score and position back to User. Cancelling invalidates the request and sets
 * _isOperationCanceled, so errorCallBack ignores the resulting failure once.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelMPRanking : FinderBaseClass
{

	public GameObject RankingRowPrefab;
	private UILabel userPosition;
	private UILabel userPositionSymbol;
	private UILabel userScore;
	private UIGrid GamesCont;


	/// <summary>
	/// Token returned by Server.GetRanks; the callback checks it and the cancel handler invalidates
	/// it.
	/// </summary>
	private string cancelOperation;
	/// <summary>
	/// Set when the user cancels the wait modal, so errorCallBack skips its error dialog once.
	/// </summary>
	private bool _isOperationCanceled = false;
	private Vector3 initPosition = Vector3.zero;
	private UIScrollView scroll;

	void Awake()
	{
		scroll = get<UIScrollView>("Ranking/BgPanel/ScrollView");
	}

	void OnEnable()
	{
		// Each enable adds one handler, and the matching OnDisable removes it.
		User.OnRankingChange += refresh;
		// Labels are looked up here rather than in Awake, and the null checks stop repeated
		// enables from searching again.
		if(userPosition == null)
		{
			userPosition = getLabel("Ranking/BgPanel/Position/Pos");
		}
		if(userPositionSymbol == null)
		{
			userPositionSymbol = getLabel("Ranking/BgPanel/Position/PosSymbol");
		}
		if(userScore == null)
		{
			userScore = getLabel("Ranking/BgPanel/Points/Label");
		}
		if(GamesCont == null)
		{
			GamesCont = getGO("Ranking/BgPanel/ScrollView/Grid").GetComponent<UIGrid>();
		}
		
		refresh();
		GetRanks();
	}

	void OnDisable()
	{
		User.OnRankingChange -= refresh;
	}

	void refresh()
	{
		// A position of zero or less means unranked: it shows "---" and hides the symbol. GetRanks
		// stores -1 for this case.
		int userPosition = User.getUserRankPosition();
		if(userPosition > 0)
		{
			this.userPosition.text = userPosition.ToString();
			this.userPositionSymbol.gameObject.SetActive(true);
		}
		else
		{
			this.userPosition.text = "---";
			this.userPositionSymbol.gameObject.SetActive(false);
		}
		userScore.text = User.getUserRankScore().ToString();
	}

	/// <summary>
	/// Maps a prize index to a child name under Prizes. Indices above 2 return an empty string, and
	/// GetRanks skips them.
	/// </summary>
	private string prizeGOMapper(int index)
	{
		switch(index)
		{
		case 0:
			return "GoldPrize";
		case 1:
			return "SilverPrize";
		case 2:
			return "BronzePrize";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Index 0 is gold, 1 is silver, and every other index is bronze.
	/// </summary>
	private RanksPrize medalGOMapper(int index)
	{
		switch(index)
		{
		case 0:
			return RanksPrize.GOLD;
		case 1:
			return RanksPrize.SILVER;
		default:
			return RanksPrize.BRONZE;
		}
	}

	public void GetRanks()
	{
		ShowWaitModal();
		// Captured by the callback; records whether the current user appeared in either list from
		// the server.
		bool hasUser = false;
		// Old rows are destroyed before the request, so stale entries are not mixed with the new
		// reply.
		Utils.DestroyImmediateAllChildren(GamesCont.transform);
		cancelOperation = Server.GetRanks(new NetworkCallback((object response, string json, ResponsePackage respP) => 
		                                                      {
			
			// A cancelled request returns here without touching the UI.
			if(Server.CatchCancelationToken(cancelOperation)) { return; }
			
			MResultRank result = new MResultRank(response as Dictionary<string, object>, respP.refMapper);
			for(int i = 0; i < result.Prizes.Count; i++)
			{
				string goName = prizeGOMapper(i);
				if(goName != string.Empty)
				{
					RankingPrize prize = getGO("Prizes/" + goName).GetComponent<RankingPrize>();
					if(prize != null)
					{
						result.Prizes[i].setMedal(medalGOMapper(i));
						prize.Init(result.Prizes[i]);
					}
				}
			}

			// Reset before scanning, so a user absent from both lists ends with score 0 and
			// position -1.
			User.setUserRankScore(0);
			User.setUserRankPosition(-1);

			foreach (MUserRank firstUser in result.FirtsUsers)
			{
				if(firstUser.UserID == User.getUserId())
				{
					hasUser = true;
					User.setUserRankScore(firstUser.Score);
					User.setUserRankPosition(firstUser.Position);
				}

				var rankRow = NGUITools.AddChild(GamesCont.gameObject, this.RankingRowPrefab);
				rankRow.GetComponent<RankingRow>().Init(firstUser);
			}

			// A blank gap row separates the top list from the user's block when positions are not
			// consecutive. If the top list ends at 10 and the block starts at 15, then 15 - 10 = 5
			// > 1 and a gap is added; a block starting at 11 gives 1 and no gap.
			if(result.CurrentUserRank.Count > 0  && result.CurrentUserRank[0].Position - result.FirtsUsers[result.FirtsUsers.Count -1 ].Position > 1)
			{
				var rankRow = NGUITools.AddChild(GamesCont.gameObject , this.RankingRowPrefab);
				rankRow.GetComponent<RankingRow>().Init(null);	
			}

			foreach (MUserRank currentRank in result.CurrentUserRank)
			{
				if(currentRank.UserID == User.getUserId())
				{
					hasUser = true;
					User.setUserRankScore(currentRank.Score);
					User.setUserRankPosition(currentRank.Position);
				}
				var rankRow = NGUITools.AddChild(GamesCont.gameObject, this.RankingRowPrefab);
				rankRow.GetComponent<RankingRow>().Init(currentRank);
			}

			// If the user appeared in neither list and the ranking is not empty, a gap row is
			// appended, followed by a row for the user built from the reset score 0 and position
			// -1.
			if(!hasUser && result.TotalRank != 0)
			{
				User.setUserRankPosition(-1);

				var breakGap = NGUITools.AddChild(GamesCont.gameObject, this.RankingRowPrefab);
				breakGap.GetComponent<RankingRow>().Init(null);

				var userRow = NGUITools.AddChild(GamesCont.gameObject, this.RankingRowPrefab);
				userRow.GetComponent<RankingRow>().Init(new MUserRank(User.getUserId(), User.getUserRankScore(), User.getUserRankPosition(), User.CurrentUser));
			}
			
			// After repositioning, the grid is placed at local y 120 and the scroll view is reset.
			GamesCont.repositionNow = true;
			GamesCont.transform.localPosition = new Vector3(GamesCont.transform.localPosition.x, 120, 0);
			scroll.ResetPosition();
			
			// The wait modal closes after a 0.5 second delay.
			Utils.CallDelayCoroutine(() => {
				WaitPanel.Instance.CloseModal();
			}, 0.5f);
			
		}), errorCallBack);

	}

	private void ShowWaitModal()
	{
		// Only one wait modal is opened. If one is already visible, no cancel handler is added and
		// the cancel flag is left unchanged.
		if(!WaitPanel.Instance.isVisible)
		{
			_isOperationCanceled = false;
			// Cancelling invalidates the pending request, marks the cancel so errorCallBack stays
			// silent, and shows a network error whose OK acts as the native back button.
			WaitPanel.Instance.ShowModal("label.loading", false).onClickCancel += () => { 
				Server.InvalidateRequest(cancelOperation);
				this._isOperationCanceled = true;
				ModalPanel.Instance.onClickOk += () => { Utils.onNativeBackButton(); };
				ModalPanel.Instance.ShowModal("modal.networkError", "!");
			};
		}
	}

	/// <summary>
	/// Failures are handled in order: a user cancel is swallowed once, a response package goes to
	/// _ParseCustomResponseError, and anything else closes the wait modal, logs the request and
	/// shows a network error that goes back on OK.
	/// </summary>
	private void errorCallBack(WWW www, ResponsePackage p)
	{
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
	/// The package content is not read; every server-side error shows the same generic message.
	/// </summary>
	private void _ParseCustomResponseError(ResponsePackage rp)
	{
		WaitPanel.Instance.CloseModal();
		ModalPanel.Instance.ShowModal("multiplayer.ServerError", "!");
	}
}
