/*
 * Runs the tournament list screen. On enable it makes sure the server knows the player, by
 * registering when no id is stored and fetching otherwise, and then fills a grid with one row
 * prefab per tournament. Each request first opens a shared wait modal and stores its cancel token
 * in cancelOperation. Success callbacks drop their result when that token was invalidated.
 * Failures go through errorCallBack, which either swallows the error once after a user cancel,
 * maps a server error type to a message, or shows a network error that navigates back. A
 * successful user load raises _syncNotification, which Update consumes once to attach the device
 * to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IP;

class PanelMPMain : MonoBehaviour
{
	string instId;
	string channelUri;

	List<MTournament> Tournaments = new List<MTournament> ();

	public bool ViewOnGUI = false;

	/// <summary>
	/// Becomes true only after a register, fetch or update succeeds; OnEnable uses it to choose
	/// between loading the user and loading tournaments.
	/// </summary>
	bool UserLoaded = false;
	/// <summary>
	/// Holds the token of the latest request only; each call overwrites it, so the cancel button
	/// and the callbacks' checks always refer to the most recent request.
	/// </summary>
	string cancelOperation;
	/// <summary>
	/// Raised by the wait modal's cancel button and consumed by errorCallBack, which swallows
	/// exactly one error after a cancel.
	/// </summary>
	bool _isOperationCanceled = false;

	MTournament SelectedTournament;
	public UIGrid TournamentsCont;
	Transform ScrollViewT;
	public GameObject TournamentsPrefab;
	/// <summary>
	/// Raised inside server callbacks and read by Update, so device registration starts from Update
	/// instead of from inside the callback.
	/// </summary>
	private bool _syncNotification = false;


	string newId = string.Empty;
	string username;

	/// <summary>
	/// Scroll threshold for reloading: past it, OnScrollEvent reloads and moves the threshold 100
	/// lower. Example: reaching y = -130 reloads and sets the threshold to -230.
	/// </summary>
	float minHeight = -100;
	// Use this for initialization
	void Awake ()
	{
		username = User.getUserName ();

		ScrollViewT = TournamentsCont.transform.parent;
	}

	void OnEnable ()
	{
		// On the first enable the stored id decides the path, and -1 means no account yet. On
		// later enables the list is reloaded only when it is empty.
		if (!UserLoaded) {

			if (User.getUserId () == -1) {
				RegisterUser ();
			} else {
				GetUser ();
			}
		} else {
			if (Tournaments.Count == 0)
				GetTournaments ();
		}

	}

	void Update ()
	{
		// Cleared before use, so each raise of the flag starts at most one registration.
		if (_syncNotification) {
			D.L ("Sync Notification...");
			_syncNotification = false;
			if (!User.hasDisabledNotification ()) {

				// Waits 0.1 s on this component before the request; the failure callback is empty,
				// so a failed device registration shows nothing.
				Utils.CallDelayCoroutine (delegate {
					D.L ("Sync Notification...step1");
					Server.AddDeviceToCurrentUser (delegate(object response, string json, ResponsePackage respP) {
						D.L ("Sync Notification...step2");

						D.L ("Device add success " + json);
					}, delegate(WWW www, ResponsePackage p) {

					});
				}, 0.1f, this);

			}
		}
	}

	void RegisterUser ()
	{
		User.setUserName (username);

		UserLoaded = false;

		ShowWaitModal ();

		cancelOperation = Server.RegisterUser (delegate(object response, string json, ResponsePackage respP) {

			// A request invalidated by the cancel button is ignored here, so the modal, the flags
			// and the list stay as the cancel handler left them.
			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}

			WaitPanel.Instance.CloseModal ();

			UserLoaded = true;

			_syncNotification = true;

			GetTournaments ();
		}, errorCallBack, false);
	}

	/// <summary>
	/// Only a success callback is passed; UserLoaded is set only when this request was not
	/// cancelled.
	/// </summary>
	void UpdateUser ()
	{
		User.setUserName (username);

		ShowWaitModal ();

		cancelOperation = Server.UpdateUser (delegate(object response, string json, ResponsePackage respP) {

			if (!Server.CatchCancelationToken (cancelOperation)) {
				UserLoaded = true;
			}
		});
	}

	void GetUser ()
	{
		UserLoaded = false;

		ShowWaitModal ();

		cancelOperation = Server.GetUser (delegate(object response, string json, ResponsePackage respP) {

			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}

			Dictionary<string, object> dResponse = (Dictionary<string, object>)response;
			
			User.CurrentUser = new MUser (dResponse, respP.refMapper);

			// The server's ID and username replace the stored ones, and the cached username is
			// refreshed to match.
			User.setUserId (Convert.ToInt32 (dResponse ["ID"]));
			User.setUserName (Convert.ToString (dResponse ["username"]));

			username = User.getUserName ();

			UserLoaded = true;

			AchievementManager.MultiplayerVictories ();

			_syncNotification = true;

			GetTournaments ();
		}, delegate(WWW www, ResponsePackage p) {
			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}


			// An authorization failure, typed USER_NOT_AUTHORIZED or with "403" in the message,
			// registers a new user instead of showing an error.
			if (p != null && p.Error) {

				if (p.ErrorType == ResponsePackage.ErrorTypes.USER_NOT_AUTHORIZED || p.Message.Contains ("403")) {
					RegisterUser ();
					return;
				}

			}

			//Other error
			errorCallBack (www, p);

		});
	}

	public void CreateRandomTournament ()
	{
		// Passes -1 as the user id, which CreateTournament forwards unchanged to the server.
		CreateTournament (-1);
	}

	private void CreateTournament (int userid)
	{

		ShowWaitModal ();

		cancelOperation = Server.CreateTournament (userid, false, delegate(object response, string json, ResponsePackage resp) {

			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}

			D.L (resp);
			D.L (json);

			FlurryEvents.Instance.MultiPlayerTourney (false);

			// The new tournament is handed to the race manager's static field for the stats
			// screen. The list is cleared so that the next OnEnable reloads it.
			SelectedTournament = new MTournament ((Dictionary<string, object>)response, resp.refMapper);
			AsyncMPRaceManager.CurrentTournament = SelectedTournament;
			Tournaments.Clear ();


			WaitPanel.Instance.CloseModal ();

			SceneSingleton<MenuButtons>.Instance.moveToMPStats ();

		}, errorCallBack);
	}

	public void GetTournaments ()
	{

		ShowWaitModal ();


		// Old rows are destroyed before the request, so a reload never shows duplicate rows next
		// to the new ones.
		Utils.DestroyImmediateAllChildren (TournamentsCont.transform);


		cancelOperation = Server.GetTournaments (delegate(object response, string json, ResponsePackage respP) {

			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}

			WaitPanel.Instance.CloseModal ();

			D.L (respP.refMapper);

			Tournaments.Clear ();

			List<System.Object> arrayResponse = (List<System.Object>)response;

			// Each array element must be a string-keyed map; each one becomes a model, a row under
			// the grid and an entry in Tournaments.
			foreach (Dictionary<string, object> r in arrayResponse) {
				MTournament t = new MTournament (r, respP.refMapper);
				GameObject row = NGUITools.AddChild (TournamentsCont.gameObject, TournamentsPrefab);
				row.GetComponent<MultiplayerTournamentRow> ().Init (t);
				Tournaments.Add (t);
			}

			TournamentsCont.repositionNow = true;
			// After rows are added, the grid repositions and its y is reset to 120, which brings
			// the list back to its top position.
			TournamentsCont.transform.localPosition = new Vector3 (TournamentsCont.transform.localPosition.x, 120, 0);
		}, errorCallBack);
	}

	private void GetTournamentByID (int id)
	{

		ShowWaitModal ();
		
		cancelOperation = Server.GetTournamentById (id, delegate(object response, string json, ResponsePackage respP) {

			if (Server.CatchCancelationToken (cancelOperation)) {
				return;
			}

			D.L (json);

			WaitPanel.Instance.CloseModal ();


			// The fetched tournament is only stored in SelectedTournament; no navigation happens
			// here.
			SelectedTournament = new MTournament ((Dictionary<string, object>)response, respP.refMapper);
		}, errorCallBack);

	}

	public void ShowFBFriends ()
	{
		// When not logged in, a login is done first; both failure callbacks close the wait modal
		// and show the same try-later message.
		if (SocialManager.isLogged ()) {
			SceneSingleton<MenuButtons>.Instance.moveToFBFriends ();
		} else {
			ShowWaitModal ();
			SocialManager.login (delegate(SocialUser res) {
				WaitPanel.Instance.CloseModal ();
				SceneSingleton<MenuButtons>.Instance.moveToFBFriends ();
			}, delegate(Exception loginExc) {
				WaitPanel.Instance.CloseModal ();
				ModalPanel.Instance.ShowModal ("error.tryLater", "!");
			}, delegate(string graphError) {
				WaitPanel.Instance.CloseModal ();
				ModalPanel.Instance.ShowModal ("error.tryLater", "!");
			});
		}
	}

	void OnScrollEvent ()
	{
		// Reloading also requires that no HTTP request is running, so continued scrolling does not
		// stack reloads.
		if (TournamentsCont.transform.parent.localPosition.y < minHeight && !http.isRequesting) {
			minHeight = TournamentsCont.transform.parent.localPosition.y - 100;
			GetTournaments ();
		}
	}

	void ShowWaitModal ()
	{
		// Only one wait modal exists at a time. Its cancel handler reads cancelOperation when
		// clicked, so it invalidates whichever request is current then.
		if (!WaitPanel.Instance.isVisible) {
			_isOperationCanceled = false;
			WaitPanel.Instance.ShowModal ("label.loading", false).onClickCancel += () => {
				Server.InvalidateRequest (cancelOperation);
				_isOperationCanceled = true;
				ModalPanel.Instance.ShowModal ("modal.networkError", "!");
				ModalPanel.Instance.onClickOk += delegate {
					Utils.onNativeBackButton ();
				};
			};
		}
	}

	private void errorCallBack (WWW www, ResponsePackage p)
	{
		Debug.Log ("ERROR CALLBACK");

		// After a user cancel, the invalidated request's error is consumed here without showing a
		// second modal.
		if (_isOperationCanceled) {
			_isOperationCanceled = false;
			return;
		}

		// A non-null package is a server-reported error; a null package means the request failed
		// without a parsed response and is shown as a network error.
		if (p != null) {

			_ParseCustomResponseError (p);

		} else {

			if (WaitPanel.Instance.isVisible) {
				WaitPanel.Instance.CloseModal ();
			}

			D.L (www.error);
			D.L (www);
			ModalPanel.Instance.ShowModal ("modal.networkError", "!");
			ModalPanel.Instance.onClickOk += delegate {
				Utils.onNativeBackButton();

			};
		}
	}

	private void _ParseCustomResponseError (ResponsePackage rp)
	{
		WaitPanel.Instance.CloseModal ();
		switch (rp.ErrorType) {
		case ResponsePackage.ErrorTypes.USER_MAX_MULTIPLAYER_MATCH:
			// The OK handler is attached before the modal opens, so confirming opens the purchase
			// panel.
			ModalPanel.Instance.onClickOk += delegate {
				FlurryEvents.Instance.askToBuy (FlurryEvents.whyBuy.premiumMultiplayer);
				PurchasePanel.Instance.Show ();
			};
			ModalPanel.Instance.ShowModalCancel ("multiplayer.NoPremiumMaxMatch", "?");
			break;
		case ResponsePackage.ErrorTypes.TOURNAMENT_NEW_NO_USER_CHALLANGE:
			ModalPanel.Instance.ShowModal ("multiplayer.NoUsersToChallenge", "!");
			break;
		default:
			ModalPanel.Instance.ShowModal ("multiplayer.ServerError", "!");
			break;
		}
	}
}
