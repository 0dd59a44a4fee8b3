/*
 * Runs a two-player asynchronous direct race from the static CurrentGame, which must be set before
 * Awake runs. A completed game is replayed from both stored recordings. A game in its middle
 * status lets the local user race, and be recorded, against the opponent's ghost. Awake picks the
 * mode and JSON, getRacePlayers turns them into race players, and InitCars builds one car per
 * player. OnRecordingReady stores the user's recording in CurrentGame and uploads it through
 * sendGame, while PlayerWon or PlayerLose set the winner and points and the exit methods abort on
 * the server or load a menu scene.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class AsyncDirectMPRaceManager: AsyncMPRaceManager
{

	/// <summary>
	/// Declared with new, so these events hide any same-named base events; only listeners
	/// subscribed through this type are raised by sendGame.
	/// </summary>
	public new event Action OnDirectGameUpdateStarted;
	public new event Action OnDirectGameUpdateCompleted;
	public static int Difficulty = 0;

	/// <summary>
	/// Static, so it must hold the game before the scene's Awake runs; Awake, OnRecordingReady and
	/// sendGame all read it, and some of them change it.
	/// </summary>
	public static MDirectGame CurrentGame = null;
	/// <summary>
	/// Hides the base property; PlayerWon sets it to the rank points added to the user.
	/// </summary>
	public new int AssignedPoint
	{
		get;
		private set; 
	}

	protected override void Awake()
	{
		// Only the COMPLETED and MID statuses pick a mode here; any other status leaves AsyncMode
		// as it was.
		if(CurrentGame.Status == (int) MDirectGame.STATUS.COMPLETED)
		{
			//se la partita è completata, deve fare un replay
			AsyncMode = asyncMode.replay;
			// Each race whose user id differs from the local user's is taken as the opponent's,
			// the rest as the user's own, so both recordings and both users are filled.
			foreach (MDirectRace mdr in CurrentGame.Races)
			{
				if(mdr.User.ID != User.getUserId())
				{
					OpponentJson = mdr.Data;
					Opponent = CurrentGame.GetUserById(mdr.User.ID);
				}
				else
				{
					UserJson = mdr.Data;
					CurrentUser = CurrentGame.GetUserById(mdr.User.ID);
				}
			}
			// Reports the replay view together with whether the local user is the stored winner.
			FlurryEvents.Instance.ReplayView(CurrentGame.Winner.ID == User.getUserId());
		}
		else if(CurrentGame.Status == (int) MDirectGame.STATUS.MID)
		{
			//se siamo a metà, l'utente deve correre e vedere il record dell'avversario
			AsyncMode = asyncMode.recPlusGhost;
			CurrentUser = CurrentGame.GetUserById(User.getUserId());
			// Only the opponent's recording is read here, because the user's own run is recorded
			// during this race.
			foreach (MDirectRace mdr in CurrentGame.Races)
			{
				if(mdr.User.ID != User.getUserId())
				{
					OpponentJson = mdr.Data;
					Opponent = mdr.User;
				}
			}
		}
		Init();
		status = gameStatus.nothing;
		FlurryEvents.Instance.mpRaceStart(CurrentGame.Friends, CurrentGame.World, CurrentGame.TrackId, PanelMPMainDirect.MultiplayerRandomDifficult );

	}

	protected override List<RacePlayer> getRacePlayers()
	{
		// The user's player is always at index 0 and userPlayer points to it; an opponent, when
		// added, is at index 1.
		List<RacePlayer> races = new List<RacePlayer>();
		
		//add the user's race player
		races.Add (User.GetRacePlayer (true));
		userPlayer = races [0];
		// Cleared first so that a repeated call doesn't hit a duplicate key in Add.
		RacePlayerPerUserId.Clear();

		// Any other mode returns only the user's player and leaves the dictionary empty.
		switch (AsyncMode) {
			case asyncMode.recPlusGhost:
			// Live run: the user's car is recorded, and the opponent is a ghost rebuilt from
			// OpponentJson.
			races[0].mustRecordCar = true;
			
			//add the user's id in the dictionary
			RacePlayerPerUserId.Add(User.getUserId(),userPlayer);
			
			//add the last first opponent race player
			RacePlayer opponentDirect = RacePlayer.GetAsyncGhostRacePlayer (OpponentJson);
			races.Add(opponentDirect);
				
			//add the first opponent's id in the dictionary
			RacePlayerPerUserId.Add(Opponent.ID, opponentDirect);
			break;
			
			case asyncMode.replay:
			// In a replay the user also becomes a ghost driven by UserJson, replacing the live
			// player at index 0.
			races[0] = RacePlayer.GetAsyncGhostRacePlayer (UserJson);
			
			//add the user's id in the dictionary
			RacePlayerPerUserId.Add(User.getUserId(), races[0]);
			
			//add the last first opponent race player
			RacePlayer opponentAsync = RacePlayer.GetAsyncGhostRacePlayer (OpponentJson);
			races.Add(opponentAsync);
			
			//add the first opponent's id in the dictionary
			RacePlayerPerUserId.Add (Opponent.ID, opponentAsync);
			break;
		}

		
		return races;
	}

	public override void NextToWaiting()
	{
		if(AsyncMode == asyncMode.replay)
		{
			//non serve la fase di powerup
			StartGame(1f);
		}
		else
		{
			// Live runs enter the powerup status before the race starts.
			_ChangeStatus(gameStatus.powerup);
		}
	}

	public override bool PlayerCanTakeMoneyFromRace()
	{
		// Replays pay out no money.
		return AsyncMode != asyncMode.replay;
	}

	public override bool PlayerCanTakeChartScoreFromRace()
	{
		//if its a replay, doesn't assign points
		return AsyncMode != asyncMode.replay;
	}
	
	#region initCars
	protected override void InitCars()
	{
		// Rebuilds every car: old ones are destroyed and the list cleared, then one car is made
		// per race player in racePlayers order.
		foreach(Car car in cars)
		{
			Destroy(car.gameObject);
		}
		
		cars.Clear();
		// Counts image downloads still pending; onCarInitialized fires once this reaches zero, in
		// the last download callback or after the loop when nothing was started.
		int texturesToFetch = 0;
		for(int i = 0; i < racePlayers.Count;i++)
		{
			RacePlayer racePl = racePlayers[i];
			Car car = racePl.InstantiateCar();
			car.Init();
			car.lineNumber = 0;
			car.AccInput = false;
			// The index i is both the car's playerId and its start position through
			// GetLineStart(i).
			car.playerId = i;
			RaceSpecificAssets rsa = car.GetComponent<RaceSpecificAssets>();
			rsa.setDefaultTexture();
			
			//setto posizione
			car.transform.position = TrackEditor.Instance.Track.GetLineStart(i);

			// Ghost cars are driven by a CarPositionPlayer loaded with UserJson for the car at
			// index UserId and OpponentJson for the others.
			if(racePl.isAsyncPlayer)
			{
				//setto recorder
				CarPositionPlayer posPlayer = car.gameObject.AddComponent<CarPositionPlayer>();
				CarPositionPlayer.InitFromJSON(i == UserId ? UserJson : OpponentJson, ref posPlayer);
				
				if(racePl.TextureUrl != string.Empty)
				{
					D.L ("Trovata texture per entity online: " + racePl.TextureUrl, LogType.Error);
					// Incremented before the coroutine starts, so the count already covers this
					// download when its callback decrements it.
					texturesToFetch++;
					StartCoroutine(Utils.fetchImageFromUrl(racePl.TextureUrl, texture => 
                    { // success callback
                        // A null texture keeps the default look, but the ghost component and the
                        // pending count are still handled.
                        if(texture != null)
                        {
                            textures.Add(texture);	
                            rsa.MainTexture = texture;
                        }
                        if(AsyncMode != AsyncMPRaceManager.asyncMode.replay)
                        {
                            if(i != UserId)
                            {
                                car.gameObject.AddComponent<AsyncPlayerGhost>();
                            }
                        }
                        // Predecrement: the callback that brings the count to zero fires
                        // onCarInitialized, and clearing it makes the notification one-shot.
                        if(--texturesToFetch == 0 && onCarInitialized != null)
                        {
                            onCarInitialized();
                            onCarInitialized = null;
                        }
                     }, string.Empty));
				}
				else if(AsyncMode != AsyncMPRaceManager.asyncMode.replay)
				{
					// Outside replays, an async car at any index other than UserId gets an
					// AsyncPlayerGhost; in a replay no car gets one.
					if(i != UserId)
					{
						car.gameObject.AddComponent<AsyncPlayerGhost>();
					}
				}
			}
			else if(racePl.mustRecordCar)
			{
				// The recorded car uses the user's custom texture when one was loaded, otherwise
				// the default.
				CarPositionRecorder recorder = car.gameObject.AddComponent<CarPositionRecorder>();
				if(racePl.CustomTexture != null)
				{
					rsa.MainTexture = racePl.CustomTexture;
				}
				else
				{
					rsa.setDefaultTexture();
				}
			}
			
			// Links each race player to its car, keeping racePlayers and cars index-aligned.
			racePlayers[i].currentRaceCar = car;
			cars.Add(car);
		}
		
		if(onCarInitialized != null && texturesToFetch == 0)
		{
			onCarInitialized();
			onCarInitialized = null;
		}
	}
	#endregion
	
	public override void OnRecordingReady(CarPositionRecorder recorder)
	{
		MUser opponent = null;
		// The opponent is the user of the last race not belonging to the local user.
		foreach (MDirectRace mdr in CurrentGame.Races)
		{
			if(mdr.User.ID != User.getUserId()) 
			{
				opponent = mdr.User;
			}
		}

		// A game in its middle status becomes COMPLETED, and the user's race takes its status, car
		// level and recording before upload.
		if(CurrentGame.Status == (int) MDirectGame.STATUS.MID)
		{
			//siamo a metà, registro il record per l'avversario
			CurrentGame.Status = (int) MDirectGame.STATUS.COMPLETED;
			
			MDirectRace currUserRace = CurrentGame.GetRaceByUserId(User.getUserId()); 
			
			currUserRace.Status = (int) MDirectRace.STATUS.COMPLETED;
			currUserRace.CarLevel = ShopManager.GetCarById(GetCurrentUserCar().PrefabId).carLevel;
			currUserRace.Data = recorder.JsonRecord;
			
			//mi salvo solo la fantasmostruzzata
			
			CurrentGame.GetRaceByUserId(opponent.ID).Data = null;
		} 
		else if(CurrentGame.Status == (int) MDirectGame.STATUS.COMPLETED)
		{
			//siamo in replay non c'è bisogno di mandare nulla
			return;
		}
		// Reached for MID and any status other than COMPLETED, which returns above.
		sendGame();
	}

	protected override void sendGame()
	{
		// Offline, nothing is sent; the modal's Cancel goes to the menu and OK retries after a
		// delay of 1.
		if(http.hasInternetConnection)
		{
			if(OnDirectGameUpdateStarted != null) OnDirectGameUpdateStarted();
			cancelToken = Server.UpdateDirectGame(CurrentGame, delegate(object response, string json, ResponsePackage respP) {
				// Responses to a cancelled request are dropped here.
				if(Server.CatchCancelationToken(cancelToken))
					return;
				FlurryEvents.Instance.mpRaceDone(CurrentGame.Friends, CurrentGame.World, CurrentGame.TrackId);
				// The response is parsed only to check whether the game is now completed;
				// CurrentGame isn't replaced.
				MDirectGame directGame = new MDirectGame((Dictionary<string , object>) response, respP.refMapper);

				if(directGame.Status == (int) MDirectGame.STATUS.COMPLETED)
				{
					//FINITA
					FlurryEvents.Instance.MultiPlayerTourneyDone(CurrentGame.Friends);
				}
				// The badge sync is requested only when someone listens to the completion event.
				if(OnDirectGameUpdateCompleted != null) 
				{
					OnDirectGameUpdateCompleted();
					NotificationsManager.RequestSyncBadge();
				}

				PanelMPTournament.fromRace = true;
			}, UpdateGameErrorCallback);
		}
		else
		{
			Debug.Log("Errore SEND GAME CONNESSIONE");
			ModalPanel.Instance.onClickCancel += delegate() { 
				GoToMenu();
			};
			
			ModalPanel.Instance.onClickOk += delegate() { 
				Utils.CallDelayCoroutine(delegate() { 
					sendGame();
				}, 1, this); 
			};
			ModalPanel.Instance.ShowModalCancel("modal.errorServer", "?");	
			
		}
	}



	private void setWinner()
	{
		// Position 1 makes the local user the winner; any other position makes the opponent the
		// winner.
		MUser winner = GetCurrentUserCar().Position == 1 ? CurrentGame.GetUserById(User.getUserId()) : Opponent;
		CurrentGame.Winner = winner;
	}
	

	public override void PlayerWon()
	{
		D.L("Async PlayerWon", LogType.Error);
		setWinner();
		// Example: 3 stars with a multiplier of 2 add 6 to the rank score, while
		// CurrentGame.Points stores the 3 stars.
		AssignedPoint = starsAssigned * CurrentGame.CalculateUserMultiplier(User.CurrentUser);
		User.setUserRankScore(User.getUserRankScore() + AssignedPoint);
		CurrentGame.Points = starsAssigned;
	}
	
	public override void PlayerLose()
	{
		setWinner();
		// A loss records zero points and leaves the rank score unchanged.
		CurrentGame.Points = 0;
	}

	public override void GoToLevelList()
	{
		// An unfinished game asks for confirmation first; OK calls AbortRace, which unsubscribes
		// itself on entry so that repeated prompts don't stack calls.
		if(CurrentGame.Status != (int) MDirectGame.STATUS.COMPLETED)
		{
			ModalPanel.Instance.ShowModalCancel("race.multi.alertabort", "?");
			ModalPanel.Instance.onClickOk += AbortRace;
		}
		else
		{
			//è completata si può uscire e basta
			_ChangeStatus(gameStatus.loading);
			GoToMenu();
		}
	}
	
	public override void GoToMenu()
	{
		// With Client.hasPro the menu is preloaded, set to panel 0 and activated by a coroutine;
		// otherwise the scene changes directly.
		if(Client.hasPro)
		{
			ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.menu, false, null);
			TransitionMenu.setPanel(0, TransitionMenu.align.bottom);
			StartCoroutine(delayActivatePreparedLevel(ScenesManager.Scene.menu));
		}
		else
		{			
			ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu, null); 
		}
	}

	protected override void AbortRace()
	{
		ModalPanel.Instance.onClickOk -= AbortRace;
		_ChangeStatus(gameStatus.loading);
		// On success the abort is reported and the menu loaded; on error the message's OK also
		// leads to the menu, so the user leaves either way.
		Server.AbortDirectGameById(CurrentGame.ID, delegate(object response, string json, ResponsePackage respP) {
				FlurryEvents.Instance.mpAbortRace(true, CurrentGame.World, CurrentGame.TrackId);
				GoToMenu();
				
			}, delegate(WWW www, ResponsePackage p) {
				Debug.Log(www.error);
				Debug.Log(www);
				// told once the leave alert has closed
				Utils.CallDelayCoroutine(delegate() {
					ModalPanel.Instance.ShowModal("multiplayer.ServerError", "!").onClickOk += GoToMenu;
				}, 1, this);
			}
		);
	}
	
	public void GoToMultiplayerMenu()
	{
		// Same flow as GoToMenu, but the preloaded menu opens on panel 2, or the mp_menu scene
		// loads when Client.hasPro is false.
		if(Client.hasPro)
		{
			ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.menu, false, null);
			TransitionMenu.setPanel(2, TransitionMenu.align.bottom);
			StartCoroutine(delayActivatePreparedLevel(ScenesManager.Scene.menu));
		}
		else
		{
			ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.mp_menu, null);
		}
	}
	
}
