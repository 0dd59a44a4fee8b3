/*
 * Drives the options panel: it fills the UI from the stored user, writes name, volume and
 * notification edits back to User, SoundManager and NotificationsManager, and runs platform and
 * social login and logout. RefreshStatus is the hub: OnEnable calls it, and most server and login
 * callbacks call it again so labels match the new state. Renaming and account linking use Server
 * calls that return a token; the WaitPanel cancel handler invalidates that token, and each
 * callback checks CatchCancelationToken before touching the UI. The static login helpers can run
 * without a panel, and the account-conflict path refreshes the panel only when Instance is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelOptions : FinderBaseClass
{
	public const string noticesEnabled = "noticesEnabled";
	
	/// <summary> Ci dice se si sta scrivendo un nuvo nome utente. </summary>
	private bool usernameInputChanged = false;
	/// <summary>
	/// Prefix for widget paths under the panel's Wrapper child; every lookup except the UserId
	/// label is built on it.
	/// </summary>
	private string root = "Wrapper/";
	private UILabel userId = null;
	/// <summary>
	/// Resolved on the first RefreshStatus and reused afterwards; SaveUserName and OnInputFocus
	/// read it without a null check, so RefreshStatus must have run first.
	/// </summary>
	private UIInput usernameInput = null;
	private UIToggle noticesToggle = null;
	public Color LiveColor = new Color(0.21176471f, 0.21176471f, 0.21176471f);

	/// <summary>
	/// Shared network-failure handler: it logs the error and the request, then shows the generic
	/// network-error modal. The rename callbacks invoke it after closing the wait panel.
	/// </summary>
	private NetworkErrorCallback errorCallBack = delegate(WWW www, ResponsePackage p)
	{
		D.L(www.error, LogType.Log);
		D.L(www, LogType.Log);
		ModalPanel.Instance.ShowModal ("modal.networkError", "!").onClickOk += delegate {
			D.L ("Ok!", LogType.Log);
		};
	};

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so static helpers can test IsInstaced before
	/// refreshing a panel that may no longer exist.
	/// </summary>
	public static PanelOptions Instance { get; private set; }

	public static bool IsInstaced ()
	{ return (PanelOptions.Instance != null); }

	private void Awake()
	{
		Instance = this;
		userId = getLabel ("UserId");

		//Recuperare icone servizi
		getSprite (root + "2_LiveConnectButton/IconLive").spriteName = "gplus";
	}

	private void OnEnable()
    {
		// Rebuilds the panel each time it is shown, so values changed while it was hidden are
		// picked up.
		RefreshStatus();
    }

	private void OnDestroy()
	{
		Instance = null;
	}

	public void RefreshStatus()
    {
		// Resetting the flag lets the next edit register a fresh native back-button operation in
		// SaveUserNameOnBackButton.
		usernameInputChanged = false;

		// -1 marks a user with no server ID yet; in that case the ID label is left empty.
		if (User.getUserId() != -1)
			userId.text = "ID: " + User.getUserId();
		else
			userId.text = String.Empty;
		
		/** USERNAME **/
		getGO (root + "1_ChangeNameButton").SetActive(false);
		getLabel (root + "1_UsernameLabel/Label").text = User.getUserName();

		// ref input
		if (usernameInput == null)
			usernameInput = getGO(root + "1_UsernameLabel").GetComponent<UIInput> ();

		usernameInput.value = User.getUserName();
		// Handlers are cleared before being added because RefreshStatus runs on every enable and
		// after each server reply; without Clear, each run would add another SaveUserName and a
		// submit would fire it several times.
		usernameInput.onSubmit.Clear();
		usernameInput.onSubmit.Add(new EventDelegate(SaveUserName));

		usernameInput.onChange.Clear();
		// onChange arms the back-button save, while onSubmit saves directly.
		usernameInput.onChange.Add(new EventDelegate(SaveUserNameOnBackButton));

		
		/** AUDIO **/
		// sfx
		getSlider(root + "3_SoundFX").value = PrefabSingleton<SoundManager>.Instance.SFXVolume;
		// Volume is written back only when a drag ends, not on every slider step.
		getSlider (root + "3_SoundFX").onDragFinished = OnSFXVolChange;

		// music
		getSlider(root + "4_MusicFX").value = PrefabSingleton<SoundManager>.Instance.MusicVolume;
		getSlider(root + "4_MusicFX").onDragFinished = OnMusicVolChange;

		/**NOTIFICATIONS**/
		if (noticesToggle == null)
			noticesToggle = getGO (root + "6_DisableNotification").GetComponent<UIToggle> ();

		noticesToggle.value = NotificationsManager.NotificationsEnabled;
		
		/*** ACCEDI CON ***/
		if (User.IsLogged())	// live
			getLabel (root + "2_LiveConnectButton/Label").text = Translate.l ("label.logout");
		else
			getLabel (root + "2_LiveConnectButton/Label").text = Translate.l ("label.login");
		
		// The platform account (User) and the social account (IP.SocialManager) are tracked
		// separately; each button shows logout or login text for its own state.
		if (IP.SocialManager.isLogged())	// facebook | G+ | twitter | ecc.../
			getLabel (root + "2_FBConnectButton/Label").text = Translate.l ("label.logout");
		else
			getLabel (root + "2_FBConnectButton/Label").text = Translate.l ("label.login");
	}

	public void SaveUserNameOnBackButton ()
	{
		// Only the first change since the last RefreshStatus registers the back-button operation,
		// so pressing back saves the name once and then runs the normal back navigation; later
		// keystrokes only keep the flag set.
		if (!usernameInputChanged)
			Utils.AddNativeBackButtonOp (delegate {
				SaveUserName ();
				Utils.onNativeBackButton ();
			}, false);

		usernameInputChanged = true;
	}

	public void SaveUserName()
	{
		string newName = usernameInput.value;
		
		// ridefiniamo tutte le compenti per le modifiche
		getGO (root + "1_ChangeNameButton").SetActive(false);

		// When the name is unchanged, nothing is sent, but the change button is still hidden.
		if (User.getUserName() != newName)
        {
			WaitPanel.Instance.ShowModal("label.loading", false);

			// The new name is stored locally before any request is made, and the failure callbacks
			// do not restore the old one.
			User.setUserName(newName);

			// Without a server ID the user is registered; otherwise the existing record is
			// updated. On success or failure, both paths close the wait panel and call
			// RefreshStatus.
			if (User.getUserId() == -1)
            {
				// token is declared before the call so the callbacks can capture it; when
				// CatchCancelationToken returns true, the callback leaves the UI untouched.
				string token = null;
                token = Server.RegisterUser(delegate(System.Object response, string json, ResponsePackage respP)
                    {
                        if (!Server.CatchCancelationToken(token))
                        {
                            WaitPanel.Instance.CloseModal();
                            RefreshStatus();
                        }
                    }, delegate(WWW www, ResponsePackage p)
                    {
                        if (!Server.CatchCancelationToken(token))
                        {
							WaitPanel.Instance.CloseModal();
                            errorCallBack.Invoke(www, p);
							RefreshStatus();
                        }
                    }, false);

                // Cancelling the wait panel invalidates this request's token.
                WaitPanel.Instance.onClickCancel += delegate()
                {
                    Server.InvalidateRequest(token);
                };
            }
            else
            {
				string token = null;
                token = Server.UpdateUser(delegate(System.Object response, string json, ResponsePackage resp)
                    {
                        if (!Server.CatchCancelationToken(token))
                        {
                            WaitPanel.Instance.CloseModal();
                            RefreshStatus();
                        }
                    }, delegate(WWW www, ResponsePackage p)
                    {
                        if (!Server.CatchCancelationToken(token))
                        {
                            WaitPanel.Instance.CloseModal();
                            errorCallBack.Invoke(www, p);
                            RefreshStatus();
                        }
                    });

				WaitPanel.Instance.onClickCancel += delegate () {
					Server.InvalidateRequest(token);
				};
            }
        }
    }
	
    public void OnInputFocus()
    {
		// Shows the change-name button, which RefreshStatus and SaveUserName hide again.
		usernameInput.isSelected = true;
        getGO(root+ "1_ChangeNameButton").SetActive(true);
    }
	
    public void OnSFXVolChange()
    {		
		// The slider value is saved in the user's settings and applied to the sound manager at
		// once.
		float newVol = getSlider(root+ "3_SoundFX").value;
		User.SetSFXVolume(newVol);
		PrefabSingleton<SoundManager>.Instance.SFXVolume = newVol;
    }
    public void OnMusicVolChange()
    {
		// Same flow as the SFX slider, for music volume.
		float newVol = getSlider(root+ "4_MusicFX").value;
		User.SetMusicVolume(newVol);
		PrefabSingleton<SoundManager>.Instance.MusicVolume = newVol;
    }

	public void OnToggleNotices ()
	{
		D.L ("TOGGLE: "+noticesToggle.value, LogType.Log);

		// For an unregistered user, nothing is sent and the toggle keeps the value just clicked.
		if (User.getUserId () == -1)	// Utente non registrato
			return;
		
		// se il toggle č acceso
		if (noticesToggle.value)
			NotificationsManager.EnableNotifications (delegate(bool res) {
				// After the enable request, the toggle is reset to the manager's actual state.
				noticesToggle.value = NotificationsManager.NotificationsEnabled;
			});
		else
			NotificationsManager.DisableNotifications ();
	}
    
	public static void _PlatformLogin(Action<bool> complete)
	{
		// Toggles the platform account. When logged in, it cancels cloud operations, logs out and
		// reports true at once. Otherwise it starts User.Login and reports true or false from its
		// callbacks, and a successful login first runs _DispatchUserLogin to register or link the
		// account. complete may be null.
		WaitPanel.Instance.ShowModal("label.loading", false);
		
		if (User.IsLogged())
		{
			Cloud.Instance.cancelOperations();
			User.Logout();
			WaitPanel.Instance.CloseModal();
			if (complete != null)
				complete(true);
		}
		else 
		{
			WaitPanel.Instance.stopTimer();
			
			if (User.Login(
				delegate() {
					WaitPanel.Instance.CloseModal();
					_DispatchUserLogin();
					if (complete != null)
						complete(true);
				}, 
				delegate() {
					WaitPanel.Instance.CloseModal();
					if (complete != null)
						complete(false);
				}
			)
			)
				D.L("Logging...", LogType.Log);
			else
				D.L("Already logged", LogType.Log);
		}
	}

	public void PlatformAccountLogin()
	{
		// On success the labels are redrawn; on failure the platform login error is shown.
		_PlatformLogin((r) => {
			if (r) RefreshStatus();
			else ModalPanel.Instance.ShowModal(Translate.l("login.errorLive"), "!");
		});
	}
	
	public static void _FBLogin (Action<bool> complete)
	{
		// se sono giŕ loggato effettuo il logout se no eseguo il login
		if (IP.SocialManager.isLogged()) 
		{
			IP.SocialManager.logout();
			complete(true);
		} 
		else 
		{
			WaitPanel.Instance.ShowModal("label.loading", false);
			WaitPanel.Instance.stopTimer();
			
			IP.SocialManager.login(delegate(IP.SocialUser res) {
				D.L(res.id + " " + res.email + " " + res.first_name + " " + res.last_name, LogType.Log);
				WaitPanel.Instance.CloseModal();
				complete(true);
			}, delegate(Exception loginExc) {
				D.L("Exception on login: " + loginExc.Message, LogType.Log);
				WaitPanel.Instance.CloseModal();
				complete(false);
			}, delegate(string graphError) {
				WaitPanel.Instance.CloseModal();
				complete(false);
			});
			
		}
	}
	
	public void FBLogin()
	{
		_FBLogin((r) => {
			if (r) RefreshStatus();
			else ModalPanel.Instance.ShowModal("error.tryLater", "!");
		});
	}

	public void OnRestorePurchase()
    {
		ShopPurchase.RecoveryPurchase();
    }
	
	/// <summary> Torno al menu. </summary>
	public void BackFromPanel()
	{
		Utils.onNativeBackButton();
	}

	// altro
	public static void _DispatchUserLogin ()
	{
		// se non ho un id
		if (User.getUserId () == -1)
		{
			// A platform login needs a server user. Without an ID, the user is registered and, on
			// success, the platform account is sent; with an ID, it is sent directly.
			WaitPanel.Instance.ShowModal("label.loading", false);


			string token = null;
			token = Server.RegisterUser(
				delegate(System.Object r, string j, ResponsePackage resp) { 
                    if (!Server.CatchCancelationToken(token))
                    { 
                        WaitPanel.Instance.CloseModal();
                        _SendPlatformAccount(); 
                    }
                    else
                    {
						// When registration returns after the request was cancelled, the login ID
						// is cleared instead of linking the platform account.
						User.setLoginId(null);

						WaitPanel.Instance.CloseModal();
                    }
				}, 
				delegate(WWW r, ResponsePackage p) { // error callback
                    if (!Server.CatchCancelationToken(token))
                    { 
                        // A null WWW error means the server answered with an error body, which is
                        // parsed for known cases; otherwise the transport error is logged.
                        if (r.error == null)
                            _ParseCustomResponseError(r.text);
                        else
                            Debug.Log("Errore Server " + r.error);

                        WaitPanel.Instance.CloseModal();
                    }
				}
			, false);

            WaitPanel.Instance.onClickCancel += delegate()
            {
                Server.InvalidateRequest(token);
            };

		}
		else
			_SendPlatformAccount ();
	}

	private static void _SendPlatformAccount ()
	{

		string token = null;
        // On success the user state is marked changed and the whole user is refreshed with
        // UpdateUser, whose reply closes the wait panel opened below; the error path closes it
        // directly.
        token = Server.AddPlatformAccount(delegate(System.Object r, string j, ResponsePackage resp) { // success callback
            if (!Server.CatchCancelationToken(token))
            {
                User.hasStateChange = true;

                // A beta-user reward reported along with the success triggers a prize sync.
                if(resp.ErrorType == ResponsePackage.ErrorTypes.BETA_USER_REWARDED)
                {
                    NotificationsManager.RequestSyncPrize();
                }

                // quando ho aggiunto l'account aggiorno tutto l'utente
                Server.UpdateUser(
                    delegate (object r1, string j1, ResponsePackage resp1) {
                        WaitPanel.Instance.CloseModal();
                    }, null);
            }
		}, 
		delegate(WWW r, ResponsePackage p) { // error callback
            if (!Server.CatchCancelationToken(token))
            {
                // Errore specializzato non gestito (se errore generico il campo text č null)
                if (r.error == null)
                    _ParseCustomResponseError(r.text);
                else
                    Debug.Log("Errore Server " + r.error);
                WaitPanel.Instance.CloseModal();
            }
		});

        WaitPanel.Instance.onClickCancel += delegate()
        {
            Server.InvalidateRequest(token);
        };

        WaitPanel.Instance.ShowModal("label.loading", false);

    }


	private static void _ParseCustomResponseError (string resp)
	{
		// Deserializzo la chiamata
		ResponsePackage pkg = new ResponsePackage((Dictionary<string, System.Object>)IP.Json.Deserialize(resp));

		// Only USER_LOGIN_EXIST is handled, and any other error type is ignored. The response
		// content carries the other account's UserData, and the user chooses between adopting that
		// account (OK) and calling OverwriteAccount (Cancel).
		switch (pkg.ErrorType)
		{
		// mostro il la modale con un pulsante di conferma
		case ResponsePackage.ErrorTypes.USER_LOGIN_EXIST:
						Dictionary<string, System.Object> ctn = (Dictionary<string, System.Object>)pkg.Content;

                        MUserData altUser = new MUserData();
                        altUser.RetrieveFromDictionay((Dictionary<string, System.Object>)ctn["UserData"], pkg.refMapper);

                        // OK branch: the current server user is deleted and the other account's
                        // data imported. The panel is refreshed only if it still exists, and in
                        // the menu scene the shop panel is left (ending edit mode first) before
                        // shop data is reloaded.
                        ModalPanel.Instance.onClickOk += delegate {

                            // elimino utente attuale
                            Server.CandidateDelete(altUser.UserID, null);

                            // carico nuovo utente
                            User.importData(altUser.Data);

                            // ridisegno interfaccia
                            if (IsInstaced())
                            {
                                PanelOptions.Instance.RefreshStatus();
                            }

                            // se sono nelle scene
                            if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu)
                            {
                                // CASO IN CUI SONO IN UNA SCENA
                                if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelShop)
                                {
                                    // se sono in edit mode esco
                                    if (SceneSingleton<ShopManager>.Instance.State == ShopManager.ShopState.EDIT)
                                    {
                                        PanelShopManager.Instance.DeactivateEditMode();
                                    }

                                    // riporto al menĂą
                                    SceneSingleton<MenuButtons>.Instance.moveToSplashAndResetBackButtonOp();

                                }

                                // mando ad aggiornare i dati dello shop
                                SceneSingleton<ShopManager>.Instance.RefreshShop(true);

                            }

                        };

                        // OPPURE GLI LASCIO I SOLDI
                        ModalPanel.Instance.onClickCancel += delegate {
                            // mostro caricamento per la chiamata
                            WaitPanel.Instance.ShowModal("label.loading", false);

                            // chiamata overwrite account
                            Server.OverwriteAccount(

                                delegate (System.Object r, string j, ResponsePackage resp1) {
                                    WaitPanel.Instance.CloseModal();

                                    if (resp1.ErrorType == ResponsePackage.ErrorTypes.BETA_USER_REWARDED)
                                        NotificationsManager.RequestSyncPrize();
                                }
                            ,
                                delegate (WWW w, ResponsePackage p) { WaitPanel.Instance.CloseModal(); }
                            );
                        };

						// The message shows the other account's ID and date.
						ModalPanel.Instance.ShowModalCancel (Translate.l("login.existingAccount")+" (id: "+altUser.UserID+" data: "+altUser.Date.ToString()+")", "?");
						break;
		}
	}
}
