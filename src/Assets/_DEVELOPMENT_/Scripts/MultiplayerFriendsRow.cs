/*
 * Shows one social friend with a button that either challenges them through the owning
 * PanelFBFriends or posts an invite status that names them. Init chooses the mode and sets the
 * button colour and text. OnClick then either calls parent.StartChallengeWith or posts the invite.
 * The button turns red and alreadyInvited is set only after the post succeeds.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerFriendsRow : FinderBaseClass
{
	MUser user;
	PanelFBFriends parent;
	bool clicked;

	bool friendToInvite;
	UISprite button;
	UILabel buttonLabel;
	bool alreadyInvited;

    /// <summary>
    /// The button sprite and its label are cached here, so Init depends on Awake having run first.
    /// </summary>
    private void Awake() {
		button = getSprite("BtnVs");
		buttonLabel = getLabel("BtnVs/Label");
    }

    void OnEnable() {
		clicked = false;
	}
	
	public void Init(MUser u, PanelFBFriends parent, bool toBeInvited = false)
	{
		if (u == null) return;

		this.user = u;
		this.parent = parent;
		this.friendToInvite = toBeInvited;
		this.alreadyInvited = false;


		if (friendToInvite) {
			this.button.color = Palette.ORANGE;
			this.buttonLabel.text = Translate.l("social.sendInvite");
		} else {
			this.button.color = Palette.GREEN;
			this.buttonLabel.text = "VS";
		}
		
		getLabel("Label").text = u.username + " ("+ u.ID +")";

        u.AsyncGetUserProfileImage(img => {
            if(img!=null) 
                getTexture("BgPhoto/Texture").mainTexture = img;
        });
	}

	public void OnClick()
	{
		if (friendToInvite) {
			if (!alreadyInvited) {
				WaitPanel.Instance.ShowModal("label.loading");
				var _text = "weibo.inviteMessage";
				// Placeholders 0 and 1 in the translated invite message are filled with the
				// friend's username and a download address.
				var _params = new Dictionary<string, string>();
				_params.Add("0", this.user.username);
				_params.Add("1", "http://game-site.example/download/");
				IP.SocialManager.postStatus(Translate.l(_text, _params), (error, result) => {
					WaitPanel.Instance.CloseModal();
					// A non-empty error string means the post failed. The button stays in invite
					// mode, so a later tap tries again.
					if (!string.IsNullOrEmpty(error)) {
						ModalPanel.Instance.ShowModal("error.tryLater", "!");
						return;
					}
					NotificationPanel.Instance.ShowToast("social.invite.sent", 2f);
					this.button.color = Palette.RED;
					this.buttonLabel.text = Translate.l("social.invited");
					this.alreadyInvited = true;
				});
			}
		} else {
			parent.StartChallengeWith(user);
		}
	}	
}
