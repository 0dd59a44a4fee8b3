/*
 * Fills one tournament row from a tournament model. It shows the opponent's name and photo, and an
 * icon for the local player's status. A click stores the tournament for the race manager and opens
 * the stats screen. A clicked flag blocks repeat clicks until the row is enabled again.
 */
using UnityEngine;

public class MultiplayerTournamentRow:FinderBaseClass
{
	private MTournament tournament;

	private bool clicked;

	void OnEnable ()
	{
		// Re-enabling the row makes it clickable again.
		clicked = false;
	}

	public void Init (MTournament t)
	{
		if (t == null) {
			return;
		}
		tournament = t;

		//I don't want myself
		MUser otherUser = null;
		// The last user whose id differs from the local id becomes otherUser.
		foreach (MUser user in tournament.Users) {
			if (user.ID != User.getUserId ()) {
				otherUser = user;
			}
		}

		clicked = false;
		getLabel ("Label").text = otherUser.username;

		// The photo loads asynchronously and is assigned only when an image comes back; otherwise
		// the prefab's texture stays.
		otherUser.AsyncGetUserProfileImage (img => {
			if (img != null) {
				getTexture ("UserPhoto/Texture").mainTexture = img;
			}
		});

		// The result label is hidden by default and shown only for the win and lose stamps.
		this.getLabel ("GeneralIcon/Label").gameObject.SetActive (false);

		//Set the status of battle
		MTournament.UserStatusInTournament status = tournament.GetStatusByUserId (User.getUserId ());
		// A status not listed here keeps the prefab's default icon.
		switch (status) {
		case MTournament.UserStatusInTournament.wait:
			getSprite ("GeneralIcon").spriteName = "pending-icon";
			break;
		case MTournament.UserStatusInTournament.yourturn:
			getSprite ("GeneralIcon").spriteName = "game-icon";
			break;
		case MTournament.UserStatusInTournament.youlose:
			getSprite ("GeneralIcon").spriteName = "stamp";
			getSprite ("GeneralIcon").color = Palette.RED;
			this.getLabel ("GeneralIcon/Label").gameObject.SetActive (true);
			getLabel ("GeneralIcon/Label").text = "LOSE";
			break;
		case MTournament.UserStatusInTournament.youwin:
			getSprite ("GeneralIcon").spriteName = "stamp";
			getSprite ("GeneralIcon").color = Palette.GREEN;
			this.getLabel ("GeneralIcon/Label").gameObject.SetActive (true);
			getLabel ("GeneralIcon/Label").text = "WIN";
			break;
		case MTournament.UserStatusInTournament.youleft:
			getSprite ("GeneralIcon").spriteName = "abandon-icon";
			break;
		}

	}

	public void OnClick ()
	{
		if (!clicked) {
			clicked = true;//block second click;

			AsyncMPRaceManager.CurrentTournament = tournament;
			SceneSingleton<MenuButtons>.Instance.moveToMPStats ();
		}
	}
}
