/*
 * Shows one asynchronous tournament. OnEnable takes AsyncMPRaceManager.CurrentTournament, and
 * GetTournamentByID clears the rows, fetches the full tournament and calls RefreshTournamentView.
 * That method orders the users with the current user (or the challenger) first, then RefreshUsers
 * fills names, photos and the score line, and ViewCurrentTournament draws each game row by its
 * status. The static fromRace flag makes the redraw collect result, icon and credits widgets,
 * which _AnimateFromRace animates before clearing the flag. OpenMPRaceScene fetches a game and
 * loads the race scene, and AbortGame aborts NextGame after confirmation and then reloads.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelMPTournament : FinderBaseClass
{
	/// <summary>
	/// Tournament being shown; replaced by the server copy on each fetch and handed to
	/// AsyncMPRaceManager when a race starts.
	/// </summary>
	private MTournament SelectedTournament;
	/// <summary>
	/// Game in which the current user has the next turn, found by ViewCurrentTournament. While it
	/// is null, BottomCont is hidden and AbortGame does nothing.
	/// </summary>
	private MGame NextGame;

	/// <summary>
	/// Users in display order with the current user or challenger first; position n in the list
	/// matches the TopCont/Usern and Resultn widgets.
	/// </summary>
	public List<MUser> users;
	
	/// <summary>
	/// Result widgets of finished games, collected while fromRace is set; _AnimateFromRace scales
	/// in the last two.
	/// </summary>
	private List<GameObject> _winLoseAnimation;	
	/// <summary>
	/// Turn icons of current games, collected while fromRace is set; they are hidden, then popped
	/// in by _AnimIcons.
	/// </summary>
	private List<GameObject> _okWaitAnimation;
	
	/// <summary>
	/// Win or lose credits container of the first listed user in the last finished game the loop
	/// reached; it slides in after a race.
	/// </summary>
	private GameObject _creditsReward;
	
	/// <summary>
	/// True when the final game in the list has status 2.
	/// </summary>
	private bool _isLastGame = false;
	
	/// <summary>
	/// Shared failure handler: logs the request, closes the wait modal, and shows a network error
	/// whose OK acts as the native back button.
	/// </summary>
	private NetworkErrorCallback errorCallBack = (WWW www, ResponsePackage p) => 
	{
		Debug.Log (www.error);
		Debug.Log (www);
		WaitPanel.Instance.CloseModal();
		ModalPanel.Instance.ShowModal("modal.networkError", "!");
		ModalPanel.Instance.onClickOk += () => { Utils.onNativeBackButton(); };
	};

	void Awake()
	{
		_infoStatus = getSprite("MainCont/InfoStatus");
		_infoStatusText = getLabel("MainCont/InfoStatus/Label");
	}

	void OnEnable()
	{
		// Without a current tournament, nothing is reset or requested and the previous view stays.
		SelectedTournament = AsyncMPRaceManager.CurrentTournament;
		if(SelectedTournament == null)
		{
			return;
		}
		// Fresh lists on each enable, so animation targets from an earlier visit are not reused.
		users = new List<MUser>();
		_winLoseAnimation = new List<GameObject>();
		_okWaitAnimation = new List<GameObject>();
		
		GetTournamentByID(SelectedTournament.ID);
		// Cleared here; ViewCurrentTournament sets it again when the reply arrives.
		NextGame = null;
	}
	
	private void ViewCurrentTournament()
	{
		
		if(SelectedTournament == null)
		{
			return;
		}
		
		MGame prevGame = null;
		NextGame = null;
		_isLastGame = false;
		// Rows are 1-based: the game at list position idx uses MainCont/GameRow{idx}.
		int idx = 1;
		foreach(MGame game in SelectedTournament.Games)
		{
			getGO("MainCont/GameRow" + idx).SetActive(true);
			getSprite("MainCont/GameRow" + idx + "/static/LoseCreditsCont").gameObject.SetActive(false);
			getSprite("MainCont/GameRow" + idx + "/static/WinCreditsCont").gameObject.SetActive(false);
			// A game is current when it is open (status 0 or 1) and is either first or follows a
			// finished game (status 2). The user whose turn it is gets game-icon; others get
			// ok-icon if the status is 1, or pending-icon if it is 0. For example, statuses 2, 1,
			// 0 make only the second row current, and the third falls to the status 0 branch.
			if((prevGame == null || prevGame.Status == 2) && (game.Status == 1 || game.Status == 0))
			{
				getGO("MainCont/GameRow" + idx + "/BtnReplay").SetActive(false);
				int ur = 1;
				foreach(MUser user in users)
				{
					bool isPlayer = game.NextTurn.ID == user.ID;
					
					getSprite("MainCont/GameRow" + idx + "/Result" + ur + "/badge").gameObject.SetActive(false);
					getLabel("MainCont/GameRow" + idx + "/Result" + ur + "/Label").gameObject.SetActive(false);
					getSprite("MainCont/GameRow" + idx + "/Result" + ur + "/icon").gameObject.SetActive(true);
					getSprite("MainCont/GameRow" + idx + "/Result" + ur + "/icon").spriteName = isPlayer ? "game-icon" : game.Status == 1 ? "ok-icon" : "pending-icon";
					
					if(fromRace)
					{
						this._okWaitAnimation.Add(getGO("MainCont/GameRow" + idx + "/Result" + ur + "/icon"));
					}
					
					ur++;
				}
				// Only a current game whose next turn belongs to this user becomes NextGame.
				if(game.NextTurn.ID == User.getUserId())
				{
					NextGame = game;
				}
			}
			else if(game.Status == 0)
			{
				// Later open games hide all result widgets and the replay button.
				for(int i = 1; i <= users.Count; i++)
				{
					getSprite("MainCont/GameRow" + idx + "/Result" + i + "/badge").gameObject.SetActive(false);
					getLabel("MainCont/GameRow" + idx + "/Result" + i + "/Label").gameObject.SetActive(false);
					getSprite("MainCont/GameRow" + idx + "/Result" + i + "/icon").gameObject.SetActive(false);
				}
				getGO("MainCont/GameRow" + idx + "/BtnReplay").SetActive(false);
			}
			else if(game.Status == -1)
			{
				// Status -1 marks an abandoned game: the user whose race status is -1 gets
				// abandon-icon, and every other user is shown as WIN.
				int dx = 1;
				foreach(MUser user in users)
				{
					bool done = game.GetRaceByUserId(user.ID).Status == -1;
					if(!done)
					{
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/badge").gameObject.SetActive(true);
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/badge").color = Palette.GREEN;
						getLabel("MainCont/GameRow" + idx + "/Result" + dx + "/Label").gameObject.SetActive(true);
						getLabel("MainCont/GameRow" + idx + "/Result" + dx + "/Label").text = "WIN";
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/icon").gameObject.SetActive(false);
					}
					else
					{
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/badge").gameObject.SetActive(false);
						getLabel("MainCont/GameRow" + idx + "/Result" + dx + "/Label").gameObject.SetActive(false);
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/icon").gameObject.SetActive(true);
						getSprite("MainCont/GameRow" + idx + "/Result" + dx + "/icon").spriteName = "abandon-icon";
					}
					
					dx++;
				}
				
				getGO("MainCont/GameRow" + idx + "/BtnReplay").SetActive(false);
			}
			else if(game.Status == 2)
			{
				
				// Finished game: the winner gets a green WIN badge and the others a red LOSE, and
				// the replay button is wired to this game and panel.
				int ix = 1;
				foreach(MUser user in users)
				{
					bool winner = game.Winner.ID == user.ID;
					
					getSprite("MainCont/GameRow" + idx + "/Result" + ix + "/badge").gameObject.SetActive(true);
					getSprite("MainCont/GameRow" + idx + "/Result" + ix + "/badge").color = winner ? Palette.GREEN : Palette.RED;
					getLabel("MainCont/GameRow" + idx + "/Result" + ix + "/Label").gameObject.SetActive(true);
					getLabel("MainCont/GameRow" + idx + "/Result" + ix + "/Label").text = winner ? "WIN" : "LOSE";
					getSprite("MainCont/GameRow" + idx + "/Result" + ix + "/icon").gameObject.SetActive(false);
					
					if(fromRace)
					{
						this._winLoseAnimation.Add(getGO("MainCont/GameRow" + idx + "/Result" + ix));
					}	
					
					// Credits follow the first listed user, who is the current user when they
					// belong to the tournament. Each later finished game overwrites
					// _creditsReward.
					if(ix == 1)
					{
						getSprite("MainCont/GameRow" + idx + "/static/LoseCreditsCont").gameObject.SetActive(!winner);
						getSprite("MainCont/GameRow" + idx + "/static/WinCreditsCont").gameObject.SetActive(winner);
						if(fromRace)
						{
							this._creditsReward = getGO("MainCont/GameRow" + idx + "/static/" + (winner ? "WinCreditsCont" : "LoseCreditsCont"));
						}
					}
					
					ix++;
				}
				
				getGO("MainCont/GameRow" + idx + "/BtnReplay").SetActive(true);
				StartReplayButton start = getGO("MainCont/GameRow" + idx + "/BtnReplay").GetComponent<StartReplayButton>();
				start.CurrentGame = game;
				start.MPPanel = this;
			}
			
			prevGame = game;
			
			if(idx == SelectedTournament.Games.Count && game.Status == 2)
			{
				_isLastGame = true;
			}
			
			idx++;
		}

		// Bottom controls appear only when the user has a turn to play.
		getGO("BottomCont").SetActive(NextGame != null);

		// The banner must run first because it also reads fromRace, which _AnimateFromRace clears.
		_ShowInfoStatus();
		_AnimateFromRace();
	}
	
	void RefreshUsers()
	{
		int idx = 1;
		// Builds the score line from each user's AuxPnt joined by '-'; for example, 2 and 1 give
		// "2-1" after Substring cuts the trailing dash.
		string results = string.Empty;
		foreach(MUser user in users)
		{
			UITexture photoImage = getTexture ("TopCont/User" + (idx) + "/photoBg/photoImg");
			// The photo loads asynchronously, and a null texture keeps the current image.
			user.AsyncGetUserProfileImage((Texture2D img) =>
			                              {
				if(img != null)
				{
					photoImage.mainTexture = img;
				}
			});
			getLabel("TopCont/User" + idx + "/Label").text = user.username;
			results += string.Empty + SelectedTournament.GetUserById(user.ID).AuxPnt + "-";
			idx++;
		}
		results = results.Substring(0, results.Length - 1);
		getLabel("TopCont/ScoreCont/Label").text = results;
	}
	
	/// <summary>
	/// Static, so it outlives this panel instance. AbortGame sets it true so the next redraw
	/// collects and plays the arrival animations.
	/// </summary>
	public static bool fromRace = false;
	public void OpenNextGameMPRaceScene()
	{
		OpenMPRaceScene(NextGame);
	}
	
	/// <summary>
	/// The passed game is fetched again from the server, and the callback overwrites the parameter
	/// with the reply.
	/// </summary>
	public void OpenMPRaceScene(MGame game)
	{	
		if(game != null)
		{
			ShowWaitModal();
			_token = Server.GetGameById(game.ID, new NetworkCallback( (object response, string json, ResponsePackage respP) => {
				if(Server.CatchCancelationToken(_token)) { return; }
				
				game = new MGame(response as Dictionary<string, object>, respP.refMapper);
				// TrackId packs world*100+level. For example, 305 gives world 3 and level 5,
				// stored as RaceManager.world 12 (3 plus 9) and level 5.
				int _world = game.TrackId / 100;
				int _level = game.TrackId - _world * 100;
				RaceManager.level = _level;
				RaceManager.world = _world + 9;
				AsyncMPRaceManager.CurrentGame = game;
				AsyncMPRaceManager.CurrentTournament = this.SelectedTournament;
				RaceModesManager.mode = RaceModesManager.RaceModes.AsyncTournament;
				ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.race_scene, true);
				WaitPanel.Instance.CloseModal();
			}), (WWW www, ResponsePackage p) => {
				// Cancelled requests skip the shared error handler.
				if(Server.CatchCancelationToken(_token)) { return; }
				
				errorCallBack(www, p);
			});
		}
	}

	public void AbortGame()
	{
		if(NextGame != null)
		{
			ModalPanel.Instance.ShowModalCancel("modal.abortGame", "?");
			// After a successful abort, fromRace is set so the reloaded view animates the result.
			ModalPanel.Instance.onClickOk += () => {
				ShowWaitModal();
				Server.AbortGame(this.NextGame, new NetworkCallback( (object response, string json, ResponsePackage respP) => {
					fromRace = true;
					GetTournamentByID(SelectedTournament.ID);
				}), this.errorCallBack);
			};
		}
	}


	private void GetTournamentByID(int id)
	{
		// Hides GameRow1 to GameRow3 and blanks the names and score until the reply redraws them.
		for(int idx = 1; idx < 4; idx++)
		{
			getGO("MainCont/GameRow" + idx).SetActive(false);
		}
		getLabel("TopCont/User" + 1 + "/Label").text = string.Empty;
		getLabel("TopCont/User" + 2 + "/Label").text = string.Empty;
		getLabel("TopCont/ScoreCont/Label").text = "-";

		ShowWaitModal();
		// The reply replaces both SelectedTournament and AsyncMPRaceManager.CurrentTournament
		// before the view is redrawn.
		_token = Server.GetTournamentById(id, new NetworkCallback( (object response, string json, ResponsePackage respP) => {
			if(Server.CatchCancelationToken(_token)) { return; }
			
			SelectedTournament = new MTournament(response as Dictionary<string, object>, respP.refMapper);
			AsyncMPRaceManager.CurrentTournament = SelectedTournament;
			RefreshTournamentView();
			WaitPanel.Instance.CloseModal();
		}), this.errorCallBack);
	}
	
	private void RefreshTournamentView()
	{
		// The current user goes first when in the tournament, otherwise the challenger; the rest
		// follow in tournament order, skipping that first user.
		MUser CurrentUser = SelectedTournament.GetUserById(User.getUserId());
		if(CurrentUser != null)
		{
			this.users = new List<MUser>() { CurrentUser };
		}
		else
		{
			this.users = new List<MUser>() { SelectedTournament.Challenger };
		}
		
		SelectedTournament.RefreshStatusAndPoints();
		
		foreach(MUser user in SelectedTournament.Users)
		{
			if(user.ID != this.users[0].ID)
			{
				this.users.Add(user);
			}
		}
		
		RefreshUsers();
		ViewCurrentTournament();
	}
	
	private void _AnimateFromRace()
	{
		
		// The flag is cleared first, so later redraws do not animate again.
		if(fromRace)
		{
			fromRace = false;

			bool hasWinLose = false;
			GameObject winLose = null;
			GameObject lastWinLose = null;
			if(_winLoseAnimation.Count > 0)
			{
				// Takes the last two collected result widgets, which with two users belong to the
				// latest finished game.
				winLose = _winLoseAnimation[_winLoseAnimation.Count - 1];
				lastWinLose = _winLoseAnimation[_winLoseAnimation.Count - 2];
				hasWinLose = true;
			}
			_winLoseAnimation.Clear();

			// Turn icons are hidden now and revealed later by _AnimIcons.
			for(int i=0; i < _okWaitAnimation.Count; i++)
			{
				_okWaitAnimation[i].SetActive(false);
			}

			// Result and credits animations run when the final game is finished, or when a new
			// turn exists and at least one game has finished; otherwise only the icons animate.
			if(_isLastGame || (NextGame != null && hasWinLose))
			{

				_creditsReward.SetActive(false);

				Vector3 oCredits = _creditsReward.transform.localPosition;
				// Credits start shifted left by their width plus 5 and slide back to oCredits
				// after 0.4 s. Icons follow at 0.7 s, after the 0.3 s scale tweens.
				_creditsReward.transform.localPosition += new Vector3(-(_creditsReward.GetComponent<UIWidget>().width + 5), 0, 0);

				Debug.Log ("WIN LOSE: " + winLose.transform.parent.name + "/" + winLose.name + " => " + lastWinLose.transform.parent.name + "/" + lastWinLose.name);
				// Results start at ten times their scale and shrink to one over 0.3 s.
				winLose.transform.localScale = winLose.transform.localScale * 10;
				lastWinLose.transform.localScale = lastWinLose.transform.localScale * 10;
				TweenScale.Begin(winLose, 0.3f, Vector3.one);
				TweenScale.Begin(lastWinLose, 0.3f, Vector3.one);
				

				Utils.CallDelayCoroutine(() => { 
					_creditsReward.SetActive(true);
					TweenPosition.Begin(_creditsReward, 0.2f, oCredits);
				}, 0.4f, this);

				Utils.CallDelayCoroutine(() => { 
					_AnimIcons();
					
				}, 0.7f, this);
			}
			else
			{
				_AnimIcons();
			}
			
		}
	}
	
	private void _AnimIcons()
	{
		for(int i=0; i < _okWaitAnimation.Count; i++)
		{
			Debug.Log ("OK WAIT: " + _okWaitAnimation[i].transform.parent.transform.parent.name + "/" + _okWaitAnimation[i].transform.parent.name + "/" + _okWaitAnimation[i].name);
			// Each icon pops from ten times its scale down to one over 0.5 s.
			_okWaitAnimation[i].transform.localScale = _okWaitAnimation[i].transform.localScale * 10;
			_okWaitAnimation[i].SetActive(true);
			TweenScale.Begin(_okWaitAnimation[i], 0.5f, Vector3.one);
		}
	}

	private void _ShowInfoStatus()
	{
		// Reset to black so the left and waiting states do not keep an earlier win or lose tint.
		_infoStatus.color = Color.black;
		Vector3 orig = _infoStatus.transform.localPosition;

		float duration = 0.3f;

		// Status 2 shows win or lose in green or red, -1 shows left, and no NextGame shows
		// waiting; a playable turn hides the banner. After a race, the banner starts 100 units up
		// and tweens back after 1 s.
		if(SelectedTournament.Status == 2)
		{
			_infoStatusText.text = SelectedTournament.Winner.ID == User.getUserId() ? 
				Translate.l("label.tournament.status.win") : 
				Translate.l("label.tournament.status.lose");

			_infoStatus.color = SelectedTournament.Winner.ID == User.getUserId() ? 
				new Color(0f, 156f / 255f, 0f, 1f) : new Color(156f / 255f, 18f / 255f, 23f / 255f, 1f);
			_infoStatus.gameObject.SetActive(true);
			
			if(fromRace)
			{
				_infoStatus.transform.localPosition += Vector3.up * 100;
				
				Utils.CallDelayCoroutine(() => { 
					TweenPosition.Begin(_infoStatus.gameObject, duration, orig);
				}, 1f, this);
				
				// A prize sync is requested only when arriving at a finished tournament.
				NotificationsManager.RequestSyncPrize();
			}
		}
		else if(SelectedTournament.Status == -1)
		{
			_infoStatusText.text = Translate.l("label.tournament.status.leaved");
			_infoStatus.gameObject.SetActive(true);
			
			if(fromRace)
			{
				_infoStatus.transform.localPosition += Vector3.up * 100;
				
				Utils.CallDelayCoroutine(() => { 
					TweenPosition.Begin(_infoStatus.gameObject, duration, orig);
				}, 1f, this);
			}
		}
		else if(NextGame == null)
		{
			_infoStatusText.text = Translate.l("label.tournament.status.waiting");
			_infoStatus.gameObject.SetActive(true);
			
			if(fromRace)
			{
				_infoStatus.transform.localPosition += Vector3.up * 100;
				
				Utils.CallDelayCoroutine(() => { 
					TweenPosition.Begin(_infoStatus.gameObject, duration, orig);
				}, 1f, this);
			}
		}
		else
		{
			_infoStatus.gameObject.SetActive(false);
		}
	}

	private UISprite _infoStatus;
	private UILabel _infoStatusText;
	/// <summary>
	/// Token of the latest request. Each fetch in this panel overwrites it, so a cancel invalidates
	/// only the newest request.
	/// </summary>
	private string _token;

	
	private void ShowWaitModal()
	{
		if(!WaitPanel.Instance.isVisible)
		{
			// Cancelling invalidates the request in _token and shows a network error whose OK acts
			// as the native back button.
			WaitPanel.Instance.ShowModal("label.loading", false).onClickCancel += () => { 
				Server.InvalidateRequest(this._token);
				ModalPanel.Instance.ShowModal("modal.networkError", "!");
				ModalPanel.Instance.onClickOk += () => { Utils.onNativeBackButton(); };
			};
		}
	}
}
