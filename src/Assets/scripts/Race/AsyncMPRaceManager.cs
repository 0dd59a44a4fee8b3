/*
 * Runs a turn-based asynchronous multiplayer race for the static CurrentGame and
 * CurrentTournament. Awake reads the game status and whose turn it is to pick a mode: record only,
 * record against the opponent's stored run played as a ghost, or replay both stored runs.
 * getRacePlayers and InitCars then build the players and cars for that mode, giving each car a
 * CarPositionRecorder or a CarPositionPlayer. When the recorder finishes it calls
 * OnRecordingReady, which advances the game state and posts it with sendGame. Network failures
 * show a modal that offers a retry or a return to the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IP;

public class AsyncMPRaceManager : RaceManager
{
    /// <summary>
    /// Awake reads both at once, so both must be assigned before this component wakes.
    /// </summary>
    public static MGame CurrentGame;
    public static MTournament CurrentTournament;

    public asyncMode AsyncMode;

    /// <summary>
    /// Token returned by Server.UpdateGame. The success and error callbacks both pass it to
    /// Server.CatchCancelationToken and stop early when that returns true.
    /// </summary>
    public string cancelToken;

    public event Action OnGameUpdateStarted;
    public event Action OnGameUpdateCompleted;

    /// <summary>
    /// Recorded run JSON for the local user and the opponent. Awake fills them from
    /// CurrentGame.Races, and they are later parsed into ghost players and CarPositionPlayer
    /// components.
    /// </summary>
    protected string UserJson = string.Empty;
    protected string OpponentJson = string.Empty;

    /// <summary>
    /// Returns null when no RaceManager singleton exists. The cast assumes the scene's RaceManager
    /// is this type or a subclass.
    /// </summary>
    public static AsyncMPRaceManager GetInstance()
    {
        if (!SceneSingleton<RaceManager>.IsInstanced())
            return null;
        return (AsyncMPRaceManager)SceneSingleton<RaceManager>.Instance;
    }

    /// <summary>
    /// An instance field initializer cannot use this, so the lambda fetches the manager through the
    /// singleton when it is called. An error text containing 500 only offers a way back to the
    /// menu. Any other failure lets OK retry sendGame after one second and lets Cancel go to the
    /// menu.
    /// </summary>
    protected NetworkErrorCallback UpdateGameErrorCallback = new NetworkErrorCallback((www, data) =>
    {
        AsyncMPRaceManager instance = (AsyncMPRaceManager)SceneSingleton<RaceManager>.Instance;

        if (Server.CatchCancelationToken(instance.cancelToken))
            return;

        if (www.error != null && www.error.Contains("500"))
        {
            ModalPanel.Instance.ShowModalCancel("multiplayer.CriticalServerError", "?").onClickOk += () => instance.GoToMenu();
        }
        else
        {
            ModalPanel.Instance.onClickCancel += () => instance.GoToMenu();
            ModalPanel.Instance.onClickOk += () => Utils.CallDelayCoroutine(delegate ()
            {
                instance.sendGame();
            }, 1.0f, instance);

            ModalPanel.Instance.ShowModalCancel("modal.errorServer", "?");
        }

    });

    /// <summary>
    /// Status 2, which OnRecordingReady sets after the second recording, selects replay and sorts
    /// each race entry into the user's or the opponent's data by user id. Otherwise the user
    /// records only when NextTurn is them: status 1 makes the opponent's run a ghost, and status 0
    /// leaves no one to race against. If no branch matches, AsyncMode keeps its field default
    /// onlyRec and CurrentUser stays unset.
    /// </summary>
    protected override void Awake()
    {
        if (CurrentGame.Status == 2)
        {
            AsyncMode = asyncMode.replay;
            foreach (MRace item in CurrentGame.Races)
            {

                if (item.UserId != User.getUserId())
                {
                    OpponentJson = item.Data;
                    Opponent = CurrentTournament.GetUserById(item.UserId);
                }
                else
                {
                    UserJson = item.Data;
                    CurrentUser = CurrentTournament.GetUserById(item.UserId);
                }

            }

            FlurryEvents.Instance.ReplayView(CurrentGame.Winner.ID == User.getUserId());

        }

        else if (CurrentGame.NextTurn != null && CurrentGame.NextTurn.ID == User.getUserId())
        {
            CurrentUser = CurrentTournament.GetUserById(User.getUserId());
            if (CurrentGame.Status == 1)
            {
                AsyncMode = asyncMode.recPlusGhost;
                foreach (MRace item in CurrentGame.Races)
                {

                    if (item.UserId != User.getUserId())
                    {
                        OpponentJson = item.Data;
                        Opponent = CurrentTournament.GetUserById(item.UserId);
                    }


                }
            }
            else if (CurrentGame.Status == 0)
            {
                AsyncMode = asyncMode.onlyRec;
            }
        }

        Init();
        status = gameStatus.nothing;
        FlurryEvents.Instance.mpRaceStart(CurrentTournament.Friends, -1, CurrentGame.TrackId, MultiplayerDifficulty.Easy);
    }

    /// <summary>
    /// Puts the local user's player first and maps user ids to players for GetRacePlayerByUserId.
    /// onlyRec gives one recording car. recPlusGhost adds the opponent's ghost built from
    /// OpponentJson. replay also replaces the user with a ghost from UserJson, so nothing is
    /// recorded. Dictionary.Add throws if the opponent's id equals the user's.
    /// </summary>
    protected override List<RacePlayer> getRacePlayers()
    {
        List<RacePlayer> racePlayers = new List<RacePlayer>();


        racePlayers.Add(User.GetRacePlayer(true));

        userPlayer = racePlayers[0];
        // Cleared first so that a repeated call does not add duplicate keys.
        RacePlayerPerUserId.Clear();
        RacePlayerPerUserId.Add(User.getUserId(), userPlayer);

        switch (AsyncMode)
        {

            case asyncMode.onlyRec:

                racePlayers[0].mustRecordCar = true;
                break;

            case asyncMode.recPlusGhost:
                racePlayers[0].mustRecordCar = true;
                RacePlayer ghost = RacePlayer.GetAsyncGhostRacePlayer(OpponentJson);
                racePlayers.Add(ghost);
                RacePlayerPerUserId.Add(Opponent.ID, ghost);
                break;

            case asyncMode.replay:
                racePlayers[0] = RacePlayer.GetAsyncGhostRacePlayer(UserJson);
                RacePlayer ghost1 = RacePlayer.GetAsyncGhostRacePlayer(OpponentJson);
                racePlayers.Add(ghost1);
                RacePlayerPerUserId.Add(Opponent.ID, ghost1);
                break;
            default:

                break;
        }

        return racePlayers;
    }

    public List<Texture> textures = new List<Texture>();

    /// <summary>
    /// Destroys any existing cars, then spawns one per race player at the start position for its
    /// index. Players flagged isAsyncPlayer get a CarPositionPlayer fed with UserJson or
    /// OpponentJson, and the non-user ones in the ghost modes get AsyncPlayerGhost. Recording
    /// players get a CarPositionRecorder. onCarInitialized fires once: after the last texture
    /// download, or at once when none are needed.
    /// </summary>
    protected override void InitCars()
    {

        foreach (Car c in cars)
        {
            GameObject.Destroy(c.gameObject);

        }

        cars.Clear();

        int texturesToFetch = 0;



        for (int i = 0; i < racePlayers.Count; i++)
        {
            RacePlayer p = racePlayers[i];
            Car car = p.InstantiateCar();
            car.Init();
            car.lineNumber = 0;
            car.AccInput = false;
            car.playerId = i;
            RaceSpecificAssets rsa = car.GetComponent<RaceSpecificAssets>();
            rsa.setDefaultTexture();
            car.transform.position = TrackEditor.Instance.Track.GetLineStart(i);

            if (p.isAsyncPlayer)
            {
                CarPositionPlayer cip = car.gameObject.AddComponent<CarPositionPlayer>();
                CarPositionPlayer.InitFromJSON(i == UserId ? UserJson : OpponentJson, ref cip);


                if (p.TextureUrl != string.Empty)
                {
                    D.L("Trovata texture per entity online: " + p.TextureUrl);
                    // Counts pending downloads. Each callback decrements it, and the callback that
                    // reaches zero fires onCarInitialized, even when its own download returned
                    // null.
                    texturesToFetch++;
                    // Copy of the loop index. A for-loop variable is shared by every closure, so
                    // without the copy the callback would see the final value of i.
                    int playerIndex = i;

                    StartCoroutine(Utils.fetchImageFromUrl(
                    p.TextureUrl,
                    delegate (Texture2D texture)
                    {
                        if (texture != null)
                        {
                            textures.Add(texture);
                            rsa.MainTexture = texture;
                        }

                        if (--texturesToFetch == 0 && onCarInitialized != null)
                        {
                            onCarInitialized();
                            onCarInitialized = null;
                        }

                        // For a car with a texture URL, the ghost component is added only inside
                        // this callback, after the texture assignment.
                        if (AsyncMode != asyncMode.onlyRec && playerIndex != UserId)
                            car.gameObject.AddComponent<AsyncPlayerGhost>();
                    }, string.Empty));

                }
                else if (AsyncMode != asyncMode.onlyRec && i != UserId)
                    car.gameObject.AddComponent<AsyncPlayerGhost>();
            }

            else if (p.mustRecordCar)
            {
                car.gameObject.AddComponent<CarPositionRecorder>();

                if (p.CustomTexture != null)
                {
                    rsa.MainTexture = p.CustomTexture;

                }
                else
                    rsa.setDefaultTexture();

            }


            racePlayers[i].currentRaceCar = car;
            cars.Add(car);

        }

        // Handles the case where no download was started; otherwise the last callback fires it.
        if (onCarInitialized != null && texturesToFetch == 0)
        {
            onCarInitialized();

            onCarInitialized = null;
        }

    }

    /// <summary>
    /// Called by CarPositionRecorder once its JSON is saved. The opponent is the last tournament
    /// user whose id differs from the local one. From status 0 the game moves to 1 and the turn
    /// passes to the opponent. From status 1 it moves to 2: the local user wins only on finishing
    /// position 1, and the opponent's stored data is cleared. Status 2 returns without sending; any
    /// other status is sent unchanged.
    /// </summary>
    public virtual void OnRecordingReady(CarPositionRecorder recorder)
    {
        MUser opponentL = null;

        foreach (MUser item in CurrentTournament.Users)
        {
            if (item.ID != User.getUserId())
                opponentL = item;
        }

        if (CurrentGame.Status == 0)
        {

            CurrentGame.Status = 1;
            CurrentGame.NextTurn = opponentL;



            MRace cR = CurrentGame.GetRaceByUserId(User.getUserId());
            cR.Status = 1;
            cR.Data = recorder.JsonRecord;


        }
        else if (CurrentGame.Status == 1)
        {

            CurrentGame.Status = 2;
            CurrentGame.NextTurn = null;
            MUser winner = GetCurrentUserCar().Position == 1 ? CurrentTournament.GetUserById(User.getUserId()) : opponentL;


            MRace cR = CurrentGame.GetRaceByUserId(User.getUserId());
            cR.Status = 1;
            cR.Data = recorder.JsonRecord;


            CurrentGame.Winner = winner;

            CurrentGame.GetRaceByUserId(opponentL.ID).Data = null;

        }
        else if (CurrentGame.Status == 2)
        {
            return;
        }

        sendGame();

    }



    protected Dictionary<int, RacePlayer> RacePlayerPerUserId = new Dictionary<int, RacePlayer>();
    public MUser Opponent { get; protected set; }
    public MUser CurrentUser { get; protected set; }

    /// <summary>
    /// Throws KeyNotFoundException for an id that getRacePlayers did not add. In onlyRec mode only
    /// the local user is present.
    /// </summary>
    public RacePlayer GetRacePlayerByUserId(int id)
    {
        return RacePlayerPerUserId[id];
    }

    /// <summary>
    /// Posts CurrentGame. OnGameUpdateStarted fires before the request. The success callback logs
    /// analytics and parses the returned tournament only to check whether it reached status 2. It
    /// raises OnGameUpdateCompleted and the badge sync only when that event has subscribers, then
    /// sets PanelMPTournament.fromRace. Without a connection, the same retry-or-menu modal as
    /// UpdateGameErrorCallback is shown.
    /// </summary>
    protected virtual void sendGame()
    {
        if (http.hasInternetConnection)
        {
            if (OnGameUpdateStarted != null)
                OnGameUpdateStarted();

            cancelToken = Server.UpdateGame(CurrentGame,
        delegate (object response, string json, ResponsePackage respP)
        {
            if (Server.CatchCancelationToken(cancelToken))
                return;

            FlurryEvents.Instance.mpRaceDone(CurrentTournament.Friends, -1, CurrentGame.TrackId);
            MTournament tournamentL = new MTournament((Dictionary<string, object>)response, respP.refMapper);
            if (tournamentL.Status == 2)
            {
                FlurryEvents.Instance.MultiPlayerTourneyDone(CurrentTournament.Friends);

            }
            if (OnGameUpdateCompleted != null)
            {
                OnGameUpdateCompleted();
                NotificationsManager.RequestSyncBadge();
            }

            PanelMPTournament.fromRace = true;
        }
        ,
        UpdateGameErrorCallback);
        }
        else
        {


            Debug.Log("Errore SEND GAME CONNESSIONE");
            ModalPanel.Instance.onClickCancel += () => this.GoToMenu();
            ModalPanel.Instance.onClickOk += () => Utils.CallDelayCoroutine(delegate ()
            {

                sendGame();

            }, 1f, this);

            ModalPanel.Instance.ShowModalCancel("modal.errorServer", "?");

        }
    }

    /// <summary>
    /// An unfinished game (status not 2) asks for confirmation and aborts on OK. A finished game
    /// goes straight to the menu.
    /// </summary>
    public override void GoToLevelList()
    {

        if (CurrentGame.Status != 2)
        {
            ModalPanel.Instance.ShowModalCancel("race.multi.alertabort", "?");

            // AbortRace removes itself from onClickOk, so a later OK on another modal does not
            // abort again.
            ModalPanel.Instance.onClickOk += AbortRace;
        }
        else
        {

            _ChangeStatus(gameStatus.loading);


            this.GoToMenu();
        }
    }

    /// <summary>
    /// With hasPro, the menu scene loads in the background and delayActivatePreparedLevel activates
    /// it. Otherwise the scene is switched directly.
    /// </summary>
    public virtual void GoToMenu()
    {


        if (Client.hasPro)
        {
            ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.menu, false, null);
            TransitionMenu.setPanel(2, TransitionMenu.align.bottom);
            StartCoroutine(delayActivatePreparedLevel(ScenesManager.Scene.menu));
        }
        else
        {

            ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu, null);
        }

    }

    /// <summary>
    /// Sets the loading status, then asks the server to abort. On success it logs analytics and
    /// returns to the menu. On failure it logs the error and, after one second, shows a modal whose
    /// OK returns to the menu.
    /// </summary>
    protected virtual void AbortRace()
    {
        ModalPanel.Instance.onClickOk -= AbortRace;
        _ChangeStatus(gameStatus.loading);
        Server.AbortGame(CurrentGame,
            delegate (object response, string json, ResponsePackage respP)
            {
                FlurryEvents.Instance.mpAbortRace(true, -1, CurrentGame.TrackId);

                this.GoToMenu();


            },
        new NetworkErrorCallback((www, data) =>
        {
            Debug.Log(www.error);
            Debug.Log(www);
            // told once the leave alert has closed
            Utils.CallDelayCoroutine(delegate ()
            {
                ModalPanel.Instance.ShowModal("multiplayer.ServerError", "!").onClickOk += () => this.GoToMenu();
            }, 1f, this);
        }));
    }

    /// <summary>
    /// Unlike GoToMenu, the direct path targets mp_menu; the hasPro path still loads the menu
    /// scene.
    /// </summary>
    public void GoToMultiplayerMenu()
    {

        if (Client.hasPro)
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

    /// <summary>
    /// onlyRec records the user with no opponent. recPlusGhost records the user against the
    /// opponent's stored run. replay plays back both stored runs and records nothing.
    /// </summary>
    public enum asyncMode
    {
        onlyRec,
        recPlusGhost,
        replay
    }
}
