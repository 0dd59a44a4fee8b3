/*
 * Fills one row of the direct-challenge list from an MDirectGame and, when the row is tapped,
 * fetches or plays that game and then loads the race scene. Init finds the opponent among the
 * game's races and shows their name and profile image. It colours the multiplier badge against the
 * hard-difficulty multiplier and stamps WIN or LOSE on finished games. OnClick calls
 * PlayDirectGame when it is the local user's turn and GetDirectGameById otherwise, and both send
 * success to loadRaceByGameId. The clicked flag blocks repeat taps until an error, Init or
 * OnEnable clears it.
 */
using IP;
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerDirectGameRow : FinderBaseClass
{
	MDirectGame game;

	/// <summary>
	/// Set on the first tap and cleared by OnEnable, Init or a failed request, so a row starts at
	/// most one request until one of those resets it.
	/// </summary>
	bool clicked;

	// CANCEL REQUEST SYSTEM
	string _cancelToken;

    void OnEnable() {
		clicked = false;

	}
	public void Init(MDirectGame t)
	{
		if (t == null) return;

        game = t;

        // The opponent is the last race whose user ID differs from the local user's; with a
        // two-race game that is the other player.
        MUser _opponent = null;
        foreach (MDirectRace _r in game.Races)
        {
            if(_r.User.ID != User.getUserId())
            {
                _opponent = _r.User;
            }
        }

		clicked = false;

		getLabel("Label").text = _opponent.username;

        _opponent.AsyncGetUserProfileImage(img => {
            if(img!=null)
                getTexture("UserPhoto/Texture").mainTexture = img;
        });

        // The stamp label starts hidden and is turned back on only by the win and lose cases of
        // the switch below.
        getLabel("GeneralIcon/Label").gameObject.SetActive(false);

        var _gameStatus = game.GetStatusByUserId(User.getUserId());
        getSprite("GeneralIcon").gameObject.SetActive(true);
        getSprite("DirectIcon").gameObject.SetActive(true);
        
        var multiplier = t.CalculateUserMultiplier(User.CurrentUser);
        var hardMulti = User.getDifficultyMultiplier(MultiplayerDifficulty.Hard);

        getLabel("Multiplier/MLabel").text = "x" + multiplier;
        // Colour bands, with a hard multiplier of 3: a multiplier of 3 or more is hard, 2 up to
        // just under 3 is medium, and anything below 2 is easy.
        if (multiplier >= hardMulti)
        {
            getLabel("Multiplier/MLabel").color = Palette.MP_HARD;
            getSprite("Multiplier/Circle").color = Palette.MP_HARD;
        }
        else if (multiplier >= hardMulti - 1)
        {
            getLabel("Multiplier/MLabel").color = Palette.MP_MEDIUM;
            getSprite("Multiplier/Circle").color = Palette.MP_MEDIUM;
        }
        else
        {
            getLabel("Multiplier/MLabel").color = Palette.MP_EASY;
            getSprite("Multiplier/Circle").color = Palette.MP_EASY;
        }

        // Any status other than youwin or youlose hides the general icon; the two finished states
        // turn it into a coloured stamp and switch the sub icon to the replay icon.
        switch (_gameStatus)
		{
		case MTournament.UserStatusInTournament.yourturn:
		case MTournament.UserStatusInTournament.wait:
		case MTournament.UserStatusInTournament.youleft:
		default:
            getSprite("GeneralIcon").gameObject.SetActive(false);
			break;
		case MTournament.UserStatusInTournament.youlose:
					getSprite("GeneralIcon").spriteName = "stamp";
					getSprite("GeneralIcon").color = Palette.RED;
                    getLabel("GeneralIcon/Label").gameObject.SetActive(true);
                    getLabel("GeneralIcon/Label").text = "LOSE";
                    getSprite("DirectIcon/SubIcon").spriteName = "replay-icon";
			break;
		case MTournament.UserStatusInTournament.youwin:
					getSprite("GeneralIcon").spriteName = "stamp";
					getSprite("GeneralIcon").color = Palette.GREEN;
                    getLabel("GeneralIcon/Label").gameObject.SetActive(true);
                    getLabel("GeneralIcon/Label").text = "WIN";
                    getSprite("DirectIcon/SubIcon").spriteName = "replay-icon";
			break;
		}
	}
	
	public void loadRaceByGameId(object resp, string json, ResponsePackage rp)
	{
        D.L("PLAY SUCCESS");
		// CatchCancelationToken also removes the token, so a response that was invalidated in the
		// meantime is dropped before the race mode or the current game is changed.
		if(Server.CatchCancelationToken(_cancelToken)) {
			return;
		}
        RaceModesManager.mode = RaceModesManager.RaceModes.AsyncDirect;

        // The response is rebuilt into a new MDirectGame instead of reusing the row's copy. Its
        // track and world select the level, and it becomes the current game before the scene load
        // starts.
        var game = new MDirectGame((Dictionary<string, object>)resp, rp.refMapper);
		RaceManager.level = game.TrackId;
		RaceManager.world = game.World;
        AsyncDirectMPRaceManager.CurrentGame = game;
	    // The wait modal opened in OnClick stays up until the race scene preparation calls back.
	    ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.race_scene, true, () => { 
			WaitPanel.Instance.CloseModal();
		});
	}

	public void OnClick()
	{
        if (!clicked) {

			clicked = true;
			WaitPanel.Instance.ShowModal("label.loading");

			// On the local user's turn the game is played; otherwise it is only fetched. Both
			// paths share the same success handler.
			if (game.GetStatusByUserId(User.getUserId()) == MTournament.UserStatusInTournament.yourturn) {
                Debug.Log("PLAY SUCCESS");
				_cancelToken = Server.PlayDirectGame(game.ID, loadRaceByGameId, (www, p) => {
                    Debug.Log("ERRORE GET GAME " + www.error);
					// A failure re-arms the row and closes the modal so the user can tap again.
					clicked = false;
					WaitPanel.Instance.CloseModal();
				});

			} else {
				_cancelToken = Server.GetDirectGameById(game.ID, loadRaceByGameId, (www, p) => {
                    Debug.Log("ERRORE GET GAME " + www.error);
					clicked = false;
					WaitPanel.Instance.CloseModal();
				});
			}
		}
	}
}
