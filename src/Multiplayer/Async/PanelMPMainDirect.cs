/*
 * Runs the direct-game list screen, following the same flow as the tournament panel. Before the
 * usual user load it may ask a player still named "username" for a new name. After loading the
 * user it fetches direct games into a grid, toggles an empty label and may show a one-time offer.
 * It also opens the difficulty card panel and creates a random game for the chosen difficulty.
 * Creating a game sets up the race managers and starts loading the race scene. Requests share one
 * cancel token and one wait modal, as in the tournament panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IP;

public class PanelMPMainDirect : SceneSingleton<PanelMPMainDirect>
{
	string instId;
	string channelUri;
	public bool ViewOnGUI = false;
	bool UserLoaded = false;
	string cancelOperation;
	bool _isOperationCanceled = false;
	
	List<MDirectGame> Games = new List<MDirectGame>();
	MDirectGame SelectedGame;
	public UIGrid GamesCont;
	Transform ScrollViewT;
	public GameObject GamesPrefab;
	private bool _syncNotification = false;

	string newId = string.Empty;

	float minHeight = -100;

	public PanelMPCards cardPanel;

	/// <summary>
	/// Difficulty of the last random game requested; _CreateDirectGame writes it before sending the
	/// request.
	/// </summary>
	public static MultiplayerDifficulty MultiplayerRandomDifficult = MultiplayerDifficulty.Easy;

	private delegate void OnCompleteCallback();

	// Use this for initialization
	protected override void Awake() {
		// The singleton base Awake runs before the scroll view parent is cached.
		base.Awake();

		ScrollViewT = GamesCont.transform.parent;
	}

	void OnEnable() {

		// The card panel starts hidden on every enable and is shown only by ShowRandomGameCards.
		cardPanel.gameObject.SetActive(false);

		// A case-insensitive match on the default name "username" triggers the rename flow.
		if (User.getUserName().ToLower().Equals("username")) {

			int nameShowedDialog = PPCache.GetInt("uNamePrompt",0);
			PPCache.SetInt("uNamePrompt",nameShowedDialog+1);

			// The stored count goes up on every such enable and the prompt opens when the count
			// read is 0, 5, 10 and so on, which is the 1st, 6th and 11th visit.
			if (nameShowedDialog == 0 || nameShowedDialog%5==0) {
				var modal = PromptModal.Instance.ShowModalCancel("label.selectUsername",User.getUserName(),"!");
				modal.onClickOk += delegate(string lastUN, string newUN) {

					// With no account, the new name is set and then registered. Otherwise the user
					// is fetched first, because GetUser overwrites the stored name with the
					// server's name. Setting newUN in its completion callback keeps the new name
					// from being replaced.
					if (User.getUserId() == -1) {
						
						User.setUserName(newUN);
						RegisterUser();
						
					} else {
						
						GetUser(delegate {
							User.setUserName(newUN);
							UpdateUser();
						});
						
					}
				};

				// Cancelling the prompt continues with the normal load.
				modal.onClickCancel += delegate {
					Init();
				};
			} else {
				Init();
			}

		} else {
			Init();
		}

	}

	void Init() {
		if(!UserLoaded) {
			
			if (User.getUserId() == -1) {
				RegisterUser();
			} else {
				GetUser();
			}
		} else {
			if (Games.Count == 0) GetGames();
		}
	}
	
	void Update () {
		if (_syncNotification) {
			D.L("Sync Notification...");
			_syncNotification = false;
			if (!User.hasDisabledNotification()) {
				
				Utils.CallDelayCoroutine(delegate {
					D.L("Sync Notification...step1");
					Server.AddDeviceToCurrentUser(delegate(object response, String json, ResponsePackage respP) {
						D.L("Sync Notification...step2");
						
						D.L("Device add success "+ json);
					}, delegate(WWW www,ResponsePackage p) {
						
					});
				},0.1f, this);
				
			}
		}
	}
	
	void RegisterUser() {
		UserLoaded = false;

		ShowWaitModal();

		cancelOperation = Server.RegisterUser(delegate(object response, String json, ResponsePackage respP) {

			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}

			WaitPanel.Instance.CloseModal();

			UserLoaded = true;
			
			_syncNotification = true;

			GetGames();
		}, errorCallBack, false);
	}
	
	void UpdateUser() {
		
		ShowWaitModal();

		cancelOperation = Server.UpdateUser(delegate(object response, String json, ResponsePackage respP) {

			if (!Server.CatchCancelationToken(cancelOperation)) {
				UserLoaded = true;
			}
		});
	}
	
	/// <summary>
	/// The optional callback runs only on success, after GetGames has started, and it is skipped
	/// when the request was cancelled.
	/// </summary>
	void GetUser(OnCompleteCallback oncomplete = null) {
		UserLoaded = false;

		ShowWaitModal();

		cancelOperation = Server.GetUser(delegate(object response, String json, ResponsePackage respP) {

			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}

			Dictionary<string, object> dResponse = (Dictionary<string, object>)response;

			User.CurrentUser = new MUser(dResponse,respP.refMapper);

			User.setUserId(Convert.ToInt32(dResponse["ID"]));
			User.setUserName(Convert.ToString(dResponse["username"]));
			// The rank score is copied from the freshly built CurrentUser, so this must follow the
			// MUser construction.
			User.setUserRankScore(User.CurrentUser.RankPoints);

			UserLoaded = true;

			AchievementManager.MultiplayerVictories();

			_syncNotification = true;

			GetGames();

			if (oncomplete!=null) {
				oncomplete();
			}

		},delegate(WWW www,ResponsePackage p) {
			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}
			
			
			if (p!=null && p.Error) {
				
				if (p.ErrorType == ResponsePackage.ErrorTypes.USER_NOT_AUTHORIZED || p.Message.Contains("403")) {
					RegisterUser();
					return;
				}
				
			}
			
			//Other error
			errorCallBack(www,p);
			
		});
	}

	public void GetGames() {

		ShowWaitModal();


		Utils.DestroyImmediateAllChildren(GamesCont.transform);

		
		cancelOperation = Server.GetDirectGames (delegate(object response, string json, ResponsePackage respP) {

			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}

			WaitPanel.Instance.CloseModal();

			D.E(respP.refMapper);

			Games.Clear();

			List<System.Object> arrayResponse = (List<System.Object>)response;

			foreach (Dictionary<string, object> r in arrayResponse) {
				MDirectGame t = new MDirectGame(r,respP.refMapper);
				GameObject row = NGUITools.AddChild(GamesCont.gameObject, GamesPrefab);
				row.GetComponent<MultiplayerDirectGameRow>().Init(t);
				Games.Add(t);
			}

			if (Games.Count==0) {
				// An "EmptyLabel" child of the scroll view is shown only when the server returned
				// no games.
				ScrollViewT.transform.Find("EmptyLabel").gameObject.SetActive(true);
			} else {
				ScrollViewT.transform.Find("EmptyLabel").gameObject.SetActive(false);
			}

			GamesCont.repositionNow = true;
			GamesCont.transform.localPosition = new Vector3(GamesCont.transform.localPosition.x, 120, 0);

			//show special offer
			if (User.getNumMPPlayed() == 5 && !User.isPremium()) {
				Utils.CallDelayCoroutine(delegate {
					User.IncrementNumMPPlayed();
					SuggestionPanel.Instance.Show(SuggestionPanel.SuggestionType.SPECIAL, delegate {
						PurchasePanel.Instance.Show();
					}, null);
				}, 0.5f, null);
			}

		}, errorCallBack);
		
	}
	
	private void GetDirectGameByID(long id) {

		ShowWaitModal();

		cancelOperation = Server.GetDirectGameById(id, delegate(object response, string json, ResponsePackage respP) {

			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}

			D.L(json);

			WaitPanel.Instance.CloseModal();

			SelectedGame = new MDirectGame((Dictionary<string, object>)response,respP.refMapper);
		}, errorCallBack);
		
	}
	
	public void ShowFBFriends() {
		if (SocialManager.isLogged()) {
			SceneSingleton<MenuButtons>.Instance.moveToFBFriends();
		} else {
			ShowWaitModal();
			SocialManager.login(delegate(SocialUser res) {
				WaitPanel.Instance.CloseModal();
				SceneSingleton<MenuButtons>.Instance.moveToFBFriends();
			}, 
			                    delegate(Exception loginExc) {
				WaitPanel.Instance.CloseModal();
				ModalPanel.Instance.ShowModal("error.tryLater", "!");
			}, 
			                    delegate(string graphError) {
				WaitPanel.Instance.CloseModal();
				ModalPanel.Instance.ShowModal("error.tryLater", "!");
			});
		}
	}
	
	void OnScrollEvent() {
		if (GamesCont.transform.parent.localPosition.y < minHeight && !http.isRequesting) {
			minHeight = GamesCont.transform.parent.localPosition.y - 100;
			GetGames();
		}
	}
	
	void ShowWaitModal() {
		if (!WaitPanel.Instance.isVisible) {
			// The cancel handler here navigates back first, then shows the error. On OK it
			// navigates back again only when the transition menu's current panel is PanelMPMain.
			_isOperationCanceled = false;
			
			WaitPanel.Instance.ShowModal("label.loading", false).onClickCancel += delegate {
				Server.InvalidateRequest(cancelOperation);
				_isOperationCanceled = true;
				Utils.onNativeBackButton();
				ModalPanel.Instance.ShowModal("modal.networkError", "!");
				ModalPanel.Instance.onClickOk += delegate {
					if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelMPMain) {
						Utils.onNativeBackButton();
					}
				};
			};
		}
	}
	
	private void errorCallBack(WWW www,ResponsePackage p) {
		
		// Consumes the cancel flag so only the first error after a user cancel is silenced.
		if (_isOperationCanceled) {
			_isOperationCanceled = false;
			return;
		}
		
		if (p != null) {
			
			_ParseCustomResponseError(p);
			
		} else {
			
			if (WaitPanel.Instance.isVisible) {
				WaitPanel.Instance.CloseModal();
			}
			
			D.E(www.error);
			D.E(www);
			ModalPanel.Instance.ShowModal("modal.networkError", "!");
			ModalPanel.Instance.onClickOk += delegate {
				// Navigating back happens only when the transition menu still shows PanelMPMain,
				// so a panel the user already left is not popped.
				if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelMPMain) {
					Utils.onNativeBackButton();
				}
			};
		}
	}
	
	private void _ParseCustomResponseError(ResponsePackage rp) {
		WaitPanel.Instance.CloseModal();
		switch (rp.ErrorType) {
		case ResponsePackage.ErrorTypes.USER_MAX_MULTIPLAYER_MATCH:
			ModalPanel.Instance.onClickOk += delegate {
				FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.premiumMultiplayer);
				PurchasePanel.Instance.Show();
			};
			ModalPanel.Instance.ShowModalCancel("multiplayer.NoPremiumMaxMatch", "?");
			break;
		case ResponsePackage.ErrorTypes.TOURNAMENT_NEW_NO_USER_CHALLANGE:
			ModalPanel.Instance.ShowModal("multiplayer.NoUsersToChallenge", "!");
			break;
		default:
			ModalPanel.Instance.ShowModal("multiplayer.ServerError", "!");
			break;
		}
	}

	/// <summary>
	/// Shows the difficulty cards and registers a native back action that animates them out.
	/// _CreateDirectGame removes the last registered action once the race scene is prepared.
	/// </summary>
	public void ShowRandomGameCards() {

		cardPanel.gameObject.SetActive(true);

		D.L("ADDING NATIVE CLOSE CARDS");
		Utils.AddNativeBackButtonOp(delegate {

			cardPanel.switchOff();

		}, false);
	}

	public void CreateRandomDirectGame(MultiplayerDifficulty diff) {
		// Type 0 is passed through to the server as the game type.
		_CreateDirectGame(0, diff);//random level with selected difficult
	}

	private void _CreateDirectGame(int type, MultiplayerDifficulty diff) {
		
		ShowWaitModal();

		// -1 is sent as the user id.
		int userid = -1;
		
		MultiplayerRandomDifficult = diff;

		cancelOperation = Server.CreateDirectGame(type,userid,(int)diff, delegate(object response, string json, ResponsePackage resp) {

			if (Server.CatchCancelationToken(cancelOperation)) {
				return;
			}

			D.E("CREATE SUCCESSFULL");

			MDirectGame newGame = new MDirectGame((Dictionary<string, object>)response,resp.refMapper);

			FlurryEvents.Instance.MultiPlayerTourney(false);

			// Race mode, level, world and current game must be set before the race scene loads,
			// because they are handed over only through these static fields.
			RaceModesManager.mode = RaceModesManager.RaceModes.AsyncDirect;

			SelectedGame = newGame;

			RaceManager.level = newGame.TrackId;
			RaceManager.world = newGame.World;

			AsyncDirectMPRaceManager.CurrentGame = newGame;
			// Stores the difficulty's integer value minus one; for example, a value that casts to
			// 2 gives Difficulty 1.
			AsyncDirectMPRaceManager.Difficulty = ((int)diff)-1;

			// Once the scene is prepared, the played count goes up, the list is cleared so it
			// reloads later, and the wait modal closes. The last native back action, the one added
			// with the cards, is then removed.
			ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.race_scene,true,delegate {
				User.IncrementNumMPPlayed();
				Games.Clear();
				WaitPanel.Instance.CloseModal();

				Utils.RemoveLastNativeBackButtonOp();
			});
		
		}, errorCallBack);
	}
}
