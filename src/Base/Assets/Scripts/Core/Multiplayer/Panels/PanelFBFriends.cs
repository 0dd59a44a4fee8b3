/*
 * Builds the friends panel for the logged-in social account. On enable it registers the account
 * with the server and loads the stored invite list. On first use it also fetches the social friend
 * map, asks the server which of those ids are registered players, and fills a grid with one row
 * per player; later enables reuse the cached list. Weibo accounts get extra rows for friends who
 * are not yet players. StartChallengeWith creates a direct game and loads the race scene, and
 * InviteFriends adds Facebook request recipients to the stored invite list.
 */
using UnityEngine;
using IP;
using System.Collections.Generic;

public class PanelFBFriends : FinderBaseClass {

	/// <summary>
	/// Social ids already invited, reloaded from User's stored JSON by refreshFbInvites.
	/// </summary>
	public List<string> fBInvites {get;set;}

	List<MUser> friends;
	/// <summary>
	/// Maps social id to name for every fetched friend. RefreshFriendList removes the friends who
	/// are players, leaving the ones still to invite.
	/// </summary>
	Dictionary<string,string> friendsInvite;

	public GameObject friendsRowPrefab;
	UIGrid friendsCont;

	void OnEnable()
	{
		// Nothing is shown when no social account is logged in.
		if(IP.SocialManager.isLogged())
		{
			// the social account goes to the server, whose user/friends finds this player for the friends
			Server.AddSocialAccount(null);
			D.L(User.getFBInvitesJson());
			refreshFbInvites();
			// friends stays null until the first successful server reply, so the network fetch
			// runs until one succeeds.
			if (friends == null)
			{
				WaitPanel.Instance.ShowModal("label.loading",false);
				SocialManager.getFriends(delegate(Dictionary<string,string> frs)
				{
					if(frs.Count>0)
					{
						// FbIds is refilled from the keys so that InviteFriends can skip ids that
						// are already friends.
						FbIds.Clear();
						FbIds.AddRange(frs.Keys);
						Server.GetSocialFriends(FbIds.ToArray(),delegate(List<MUser> users) 
						{
							friends = users;
							friendsInvite = frs;
							RefreshFriendList();
							if(SocialManager.getAccountType() == MUserAccount.AccountType.WEIBO)
							{
								RefreshInviteFriends();
							}
							WaitPanel.Instance.CloseModal();
						}, delegate(WWW www,ResponsePackage p) {
							WaitPanel.Instance.CloseModal();
							if(p!=null && p.ErrorType == ResponsePackage.ErrorTypes.USER_INPUT_FRIENDS_LIST_EMPTY)
							{
								ModalPanel.Instance.ShowModal("facebook.emptyfriendlist","!");
							}
							else
							{
								// On OK the panel is left through the native back handler.
								ModalPanel.Instance.ShowModal("error.tryLater","!").onClickOk += delegate {
									Utils.onNativeBackButton();
								};
							}
						});	
					}
					else 
					{
						WaitPanel.Instance.CloseModal();
						ModalPanel.Instance.ShowModal("facebook.emptyfriendlist","!");
					}
				},delegate(string error) {
					WaitPanel.Instance.CloseModal();
					ModalPanel.Instance.ShowModal("facebook.retry","!").onClickOk += delegate {
						Utils.onNativeBackButton();
					};
				});
			}
			else
			{
				RefreshFriendList();
				if(SocialManager.getAccountType() == MUserAccount.AccountType.WEIBO)
				{
					RefreshInviteFriends();
				}
			}
		}

	}

	List<string> FbIds = new List<string>();

	void RefreshInviteFriends()
	{
		if(SocialManager.getAccountType() == MUserAccount.AccountType.WEIBO)
		{
			// Runs after RefreshFriendList has removed the matched players, so each remaining
			// entry becomes a row for a user with ID -1 whose account token is the social id.
			foreach (var f in friendsInvite) 
			{
				var friend = NGUITools.AddChild(friendsCont.gameObject,friendsRowPrefab);
				MUser user = new MUser();
				user.ID = -1;
				user.username = f.Value;
				MUserAccount account = new MUserAccount();
				account.ID = -1;
				account.Token = f.Key;
				account.RealName = f.Value;
				account.Type = MUserAccount.AccountType.WEIBO;
				user.Accounts = new List<MUserAccount>();
				user.Accounts.Add(account);
				friend.GetComponent<MultiplayerFriendsRow>().Init(user,this,true);
			}
		}
	}

	public void RefreshFriendList()
	{
		if(friendsCont==null)
		{
			friendsCont = getGO("ScrollView/Grid").GetComponent<UIGrid>();
		}
		// Old rows are destroyed first, so each call rebuilds the whole grid.
		Utils.DestroyImmediateAllChildren(friendsCont.transform);
		int friendsNumber = 0;
		foreach (var f in friends) 
		{
			var friend = NGUITools.AddChild(friendsCont.gameObject,friendsRowPrefab);
			friend.GetComponent<MultiplayerFriendsRow>().Init(f,this);
			var accountToken = f.GetAccountByType(SocialManager.getAccountType()).Token;
			// A friend who is a player is dropped from the invite map, so no invite row is made
			// for them.
			if(friendsInvite.ContainsKey(accountToken))
			{
				friendsInvite.Remove(accountToken);
			}
			friendsNumber++;
		}
		D.L("Friends Found "+friendsNumber);
		AchievementManager.FriendsCount(friendsNumber);
		friendsCont.repositionNow = true;
	}

	public void StartChallengeWith(MUser user)
	{
		// A null user does nothing.
		if(user!=null)
		{
			WaitPanel.Instance.ShowModal("label.loading",false);
			Server.CreateDirectGame(1,user.ID,-1,delegate(object response,string json,ResponsePackage resp) {
				Utils.RemoveLastNativeBackButtonOp();
				FlurryEvents.Instance.MultiPlayerTourney(true);
				MDirectGame g = new MDirectGame((Dictionary<string,object>)response,resp.refMapper);
				// The race settings come from the game the server created, and the wait modal
				// closes only once the race scene is prepared.
				RaceModesManager.mode = RaceModesManager.RaceModes.AsyncDirect;
				RaceManager.level = g.TrackId;
				RaceManager.world = g.World;
				AsyncDirectMPRaceManager.CurrentGame = g;
				ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.race_scene,true,delegate {
					WaitPanel.Instance.CloseModal();
				});
			},
			delegate(WWW www,ResponsePackage p) {
				if(p!=null)
				{
					_ParseCustomResponseError(p);
				}
				else
				{
					WaitPanel.Instance.CloseModal();
					ModalPanel.Instance.ShowModal("modal.networkError","!");
				}
			});
		}
	}
	public void InviteFriends()
	{
		if(SocialManager.getAccountType()==MUserAccount.AccountType.FACEBOOK)
		{
			WaitPanel.Instance.ShowModal("label.loading",false);
			FB.Instance.ShowAppRequestsDialog( Translate.l("facebook.invitefriends"),delegate(Dictionary<string, string> resp) 
			{
				int invCount = 0;
				refreshFbInvites();
				foreach(var k in resp)
				{
					D.L("FB Resp "+k.Key+" - "+k.Value);
					// Only keys starting with "to" are recipients, and each one is counted even if
					// it was already stored.
					if(k.Key.StartsWith("to"))
					{
						var id = k.Value.Replace("#_","");
						// An id is added only once, and never when it is already in the fetched
						// friend list.
						if(!fBInvites.Contains(id) && !FbIds.Contains(id))
						{
							fBInvites.Add(id);
						}
						invCount++;
					}
				}
				User.setFBInvitesJson(Json.Serialize(fBInvites));
				FlurryEvents.Instance.Invites(invCount);
				WaitPanel.Instance.CloseModal();
			});
		}
	}

	void refreshFbInvites()
	{
		List<object> tmp = (List<object>) IP.Json.Deserialize(User.getFBInvitesJson());
		fBInvites = new List<string>();
		// The foreach casts each element of the stored JSON list to string.
		foreach(string o in tmp)
		{
			fBInvites.Add(o);
		}
	}

	#region Parse Server Responses
	
	void _ParseCustomResponseError(ResponsePackage rp)
	{
		WaitPanel.Instance.CloseModal();
		switch(rp.ErrorType)
		{
			case ResponsePackage.ErrorTypes.USER_MAX_MULTIPLAYER_MATCH:
				// The OK handler is attached before the modal opens, so confirming opens the
				// purchase panel.
				ModalPanel.Instance.onClickOk += delegate()
				{
					FlurryEvents.Instance.askToBuy (FlurryEvents.whyBuy.premiumMultiplayer);
					PurchasePanel.Instance.Show();
				};
				ModalPanel.Instance.ShowModalCancel("multiplayer.NoPremiumMaxMatch","?");
			break;
			case ResponsePackage.ErrorTypes.TOURNAMENT_NEW_NO_USER_CHALLANGE:
				ModalPanel.Instance.ShowModal("multiplayer.NoUsersToChallenge","!");
			break;
			default:
				ModalPanel.Instance.ShowModal("multiplayer.ServerError","!");
			break;
		}
	}
	
	#endregion
}
