/*
 * Runs one race scene as a singleton. It loads the world's environment and track, spawns a car for
 * each race player, and drives a status state machine that listeners follow through
 * onChangeStatus. Lap crossings from the track's start block arrive through _CheckLapsCount, which
 * re-sorts positions and may move the status to ended. That transition runs calcWinOrLose, which
 * scores the user, assigns stars and sets winResult for GoToNextRace or GoToLevelList to act on.
 * The static world, level and BotPenalty carry over between races, and a running single-player
 * race is saved as JSON on pause or quit and restored at start.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using IP;

public class RaceManager : SceneSingleton<RaceManager>
{
    public const int blocksObjLayer = 15;
    public const int roadObjLayer= 18;
    public const int otherObjLayer = 17;
    public const int carExternalObjColliderLayer = 16;
    public const int carPhysicsColliderLayer = 21;
    public const int sceneExtColliderLayer = 22;

    /// <summary>
    /// Status flow as driven here: nothing in Init, loading in Start, waiting or powerup once the
    /// cars exist, starting and started through StartGame, paused and back through TogglePause, and
    /// ended when a finish is detected.
    /// </summary>
    public enum gameStatus { nothing, loading, waiting, starting, started, paused, ended, powerup, powerupRace }

    public LayerMask RaceBlocksMask;

    public int UserId = 0; //should never change. Player's car is 0 [use val| playerId] just to be more generic

    public int totalScore { get; private set; }

    public int maxScore { get; private set; }
    public int secondStarScore { get; private set; }
    public int thirdStarScore { get; private set; }
    public int unlockedCarId { get; private set; }
    public int starsAssigned { get; private set; }
    public int previousStars { get; private set; }
    public bool PlayerWonThisGame { get; private set; }

    /// <summary>
    /// Laps a car must complete; _CheckLapsCount compares NumLaps against it, and debug mode
    /// overrides it in Init.
    /// </summary>
    protected int totalLaps = 3;

    public int players;

    protected RacePlayer userPlayer;

    protected gameStatus status;
    /// <summary>
    /// Status held before the latest change; TogglePause resumes into it.
    /// </summary>
    private gameStatus lastStatus;

    /// <summary>
    /// Extra penalty added to the enemy player in getRacePlayers. It grows by 3 per loss up to 15
    /// and returns to 0 on a win, on leaving to the level list and in Init.
    /// </summary>
    public static float BotPenalty = 0;

    protected List<Car> cars;
    protected List<RacePlayer> racePlayers;

    public CameraMover RaceCamera;

    /// <summary>
    /// One-shot callback: InitCars invokes it once all cars exist and then clears it, so Start and
    /// each ResetGame add a fresh handler.
    /// </summary>
    public System.Action onCarInitialized;

    /// <summary>
    /// Makes the additive environment load in Start run only once per manager.
    /// </summary>
    private bool AlreadyLoadedWorld;

    public bool SavedGameLoaded { get; private set; }

    public int LoseCount { get; set; }

    public  RacePlayer UserPlayer
    {
        get { return userPlayer; }
    }

    public  gameStatus Status
    {
        get { return status; }
    }

    public  gameStatus LastStatus
    {
        get { return lastStatus; }
    }

    public  List<Car> Cars
    {
        get { return cars; }
    }

    public  List<RacePlayer> RacePlayers
    {
        get { return racePlayers; }
    }

    public  int TotalLaps
    {
        get { return totalLaps; }
        set { totalLaps = value; }
    }

    public virtual event System.Action<gameStatus, gameStatus> onChangeStatus;
    public virtual event System.Action<int, bool> onAccInput;
    public virtual event System.Action<Car> onCarPassedOnStart;
    public virtual event System.Action onPauseDipendentUpdate;

    protected override void Awake()
    {
        Init();
    }

    /// <summary>
    /// Shared setup for Awake overrides. The player list is built before the car list so that list
    /// can be sized to the player count, and debug mode overrides the lap count last.
    /// </summary>
    protected void Init()
    {
        SavedGameLoaded = false;
        base.Awake();
        BotPenalty = 0;
        PlayCurrentMusic();

        Utils.DiscardNativeBackButton();

        _ChangeStatus(gameStatus.nothing);
        racePlayers = getRacePlayers();
        cars = new List<Car>(racePlayers.Count);
        

        if (DebugRaceManager.Active)
        {
            totalLaps = DebugRaceManager.TestLapNum;
        }
    }

    /// <summary>
    /// Picks music by the static world: worlds 1, 2 and 3 get their own tracks and any other world,
    /// such as 7, gets world_4. Nothing plays unless a SoundManager instance exists.
    /// </summary>
    private void PlayCurrentMusic()
    {
        var currentTrack = soundTrack.world_1;
        if (world == 2) currentTrack = soundTrack.world_2;
        else if (world == 3) currentTrack = soundTrack.world_3;
        else if (world != 1) currentTrack = soundTrack.world_4;

        if (SoundManager.IsIntanced())
        {
            SoundManager.Instance.playMusic(currentTrack);
        }
    }

    /// <summary>
    /// Rebuilds the grid. Previous cars are deinitialized and destroyed, then one car is created
    /// per race player. Each car's playerId equals its index in both racePlayers and cars, which
    /// SortCars and SetActionForCar rely on.
    /// </summary>
    protected virtual void InitCars()
    {
        foreach (Car c in cars)
        {
            c.DeInitialize();
            Destroy(c.gameObject);
        }

        cars.Clear();

        for (int i = 0; i < racePlayers.Count; i++)
        {
            RacePlayer p = racePlayers[i];

            // Debug overrides: a nonzero TestCars entry replaces the prefab, the user gets up to
            // three power-up slots of 10 uses each from the debug list with the rest left empty,
            // and the user's car can be made a bot.
            if (DebugRaceManager.Active)
            {
                if (DebugRaceManager.TestCars[i] != 0)
                {
                    p.carPrefabId = DebugRaceManager.TestCars[i];
                }

                if (i == UserId && DebugRaceManager.PowerUps.Length > 0)
                {
                    RacePlayer.PowerUpSlot[] slotsP = new RacePlayer.PowerUpSlot[3];

                    for (int k = 0; k < 3; k++)
                    {
                        if (k < DebugRaceManager.PowerUps.Length)
                        {
                            slotsP[k].num = 10;
                            slotsP[k].powerup = IPowerUp.GetPowerUpById(DebugRaceManager.PowerUps[k]);
                        }
                        else
                        {
                            slotsP[k] = new RacePlayer.PowerUpSlot();
                        }
                    }
                    p.powerUps = slotsP;
                }

                if (i == UserId && DebugRaceManager.FirstCarIsBot)
                {
                    racePlayers[i].isBot = true;
                }
            }

            Car c = p.InstantiateCar();

            c.Init();
            c.lineNumber = i % 2;
            c.AccInput = false;
            c.playerId = i;
            c.transform.position = TrackEditor.Instance.Track.GetLineStart(i);
            c.transform.forward = TrackEditor.Instance.track.StartBlock.GetDirection(c);

            // Custom textures apply only to non-bot players that have one; everyone else gets the
            // default texture.
            if (p.CustomTexture != null && !p.isBot)
                c.GetComponent<RaceSpecificAssets>().MainTexture = p.CustomTexture;
            else
                c.GetComponent<RaceSpecificAssets>().setDefaultTexture();

            racePlayers[i].currentRaceCar = c;
            cars.Add(c);
        }

        // Fires the one-shot status change queued by Start or ResetGame, then clears it.
        if (onCarInitialized != null)
        {
            onCarInitialized();
            onCarInitialized = null;
        }
    }

    /// <summary>
    /// Prepares a rematch or the next level. The track name follows the rule in Start: worlds below
    /// 30 are capped at 10, so world 12 level 3 gives "10_3" while world 35 level 3 gives "35_3".
    /// If that track is already loaded, only the cars are rebuilt and the status moves to powerup.
    /// Otherwise the lap handler is moved from the old start block to the new one around the
    /// reload, and the status moves to waiting.
    /// </summary>
    public virtual void ResetGame()
    {
        // The finish counter feeds LapBonus, so it must start from zero every race.
        alreadyFinished = 0;

        gameStatus preStatus = gameStatus.powerup;

        PlayCurrentMusic();
        string trackName = (world < 30 ? Math.Min(10, world) : world) + "_" + level;
        if (TrackEditor.Instance.FileName != trackName)
        {
            preStatus = gameStatus.waiting;
            TrackEditor.Instance.Track.StartBlock.onLapCheck -= _CheckLapsCount;
            TrackEditor.Instance.Reset();
            TrackEditor.Instance.Init(trackName);
            TrackEditor.Instance.Track.StartBlock.onLapCheck += _CheckLapsCount;
        }

        // Players are rebuilt so the current BotPenalty and user data apply.
        racePlayers = getRacePlayers();

        this.onCarInitialized += () => _ChangeStatus(preStatus);
        InitCars();
    }

    /// <summary>
    /// Sets loading, then loads the current world's environment scene additively. Its completion
    /// callback initializes the track, hooks lap checks, spawns the cars (which moves the status to
    /// waiting) and then restores a saved game if one exists.
    /// </summary>
    protected virtual void Start()
    {
        _ChangeStatus(gameStatus.loading);

        if (!AlreadyLoadedWorld)
        {
            AlreadyLoadedWorld = true;

            StartCoroutine(ScenesManager.Instance.PrepareAdditiveAsync("Enviroment_" + world,
                async => {
                    if (world < 30)
                    {
                        TrackEditor.Instance.Init(Math.Min( 10 , world) + "_" + level);
                    }
                    else
                    {
                        TrackEditor.Instance.Init(world + "_" + level);
                    }

                    TrackEditor.Instance.Track.StartBlock.onLapCheck += _CheckLapsCount;
                    this.onCarInitialized += () => _ChangeStatus(gameStatus.waiting);
                    InitCars();

                    // The restore must follow InitCars because it writes into the freshly created
                    // cars by index.
                    string savegame = User.getSavedGame();
                    if (!string.IsNullOrEmpty(savegame))
                    {
                        RestoreSavedGame(savegame);
                    }
                })
            );
        }
    }

    /// <summary>
    /// Listeners of onPauseDipendentUpdate are ticked every frame except while paused.
    /// </summary>
    void Update()
    {
        if (status != gameStatus.paused)
        {
            if (onPauseDipendentUpdate != null) onPauseDipendentUpdate();
        }
    }

    public virtual void NextToWaiting()
    {
        _ChangeStatus(gameStatus.powerup);
    }

    /// <summary>
    /// Pauses first, then sets powerupRace; from started, this leaves status powerupRace with
    /// lastStatus paused.
    /// </summary>
    public virtual void PowerupRace()
    {
        TogglePause();
        _ChangeStatus(gameStatus.powerupRace);
    }

    /// <summary>
    /// Reloads the user's power-ups from User, then goes straight to started rather than through
    /// TogglePause.
    /// </summary>
    public virtual void BackToRace()
    {
        userPlayer.powerUps = User.GetRacePlayer(userPlayer.isMultiPlayer).powerUps;

        _ChangeStatus(gameStatus.started);
    }

    /// <summary>
    /// Two pause-aware waits run in sequence: d seconds until starting, then 3.5 more until started
    /// and input init. With d = 2, the race starts after 5.5 unpaused seconds.
    /// </summary>
    private IEnumerator _delayStartGame(float d)
    {
		if(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
		{
			FlurryEvents.Instance.spRaceStart(world, level);
		}

        yield return StartCoroutine(PausedDelayFunction(d, () => 
        {
            _ChangeStatus(gameStatus.starting);
        }));

        yield return StartCoroutine(PausedDelayFunction(3.5f, () =>
        {
            _ChangeStatus(gameStatus.started);
            RaceInputManager.Instance.Init();
        }));
    }

    /// <summary>
    /// Immediate start with no countdown; RestoreSavedGame also uses it.
    /// </summary>
    public void StartGame()
    {
		if(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
		{
			FlurryEvents.Instance.spRaceStart(world, level);
		}

        _ChangeStatus(gameStatus.started);
        RaceInputManager.Instance.Init();
    }

    public void StartGame(float d)
    {
        StartCoroutine(_delayStartGame(d));
    }

    public virtual bool PlayerCanTakeMoneyFromRace()
    {
        return true;
    }

    public virtual bool PlayerCanTakeChartScoreFromRace()
    {
        return false;
    }

    /// <summary>
    /// Result of User.unlockNextLevel, set in PlayerWon: positive means a level was unlocked,
    /// negative means a world was, and zero means neither. ResetVars clears it at each race end.
    /// </summary>
    private int winResult = 0;
    /// <summary>
    /// Acts on winResult. A positive value advances the level and rebuilds the race in this scene.
    /// A negative value queues the world's comic and leaves for the comics scene, loaded
    /// asynchronously for pro users and changed directly otherwise. Zero only clears LoseCount.
    /// </summary>
    public virtual void GoToNextRace()
    {
        LoseCount = 0;

        if (winResult > 0)
        {
            D.L("Sbloccato il livello " + winResult);
            level++;

            FlurryEvents.Instance.RacePage(world, level);

            winResult = 0;
            ResetGame();
        }
        else if (winResult < 0)
        {
            FlurryEvents.Instance.WorldsPage();

            D.L("Sbloccato il mondo " + -winResult);

            Utils.RemoveLastNativeBackButtonOp();
            ComicsManager.setComic(world, 2, ScenesManager.Scene.menu);
            TransitionMenu.setPanel(2, TransitionMenu.align.center);
            if (Client.hasPro)
            {
                ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.comics, true, null, ThreadPriority.Low);
            }
            else
            {
                ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.comics, null);
            }
        }
    }

    /// <summary>
    /// Leaves the race for the menu, or for the comics scene when a world was unlocked.
    /// </summary>
    public virtual void GoToLevelList()
    {
        BotPenalty = 0;

        _ChangeStatus(gameStatus.loading);
        FlurryEvents.Instance.RacingTimeStop(world, level);


        // When the back-button stack is empty or this race came from a save, it pushes back
        // operations that move to the splash and world panels.
        if (Utils.isBackButtonEmpty() || SavedGameLoaded)
        {
            Utils.AddNativeBackButtonOp(() => 
                {
                    TransitionMenu.Instance.moveTo(TransitionMenu.Instance.PanelSplash);
                }, false);

            Utils.AddNativeBackButtonOp(() => 
                {
                    TransitionMenu.Instance.moveTo(TransitionMenu.Instance.PanelWorld);
                }, false);
        }

        if (winResult < 0)
        {
            FlurryEvents.Instance.WorldsPage();

            D.L("Sbloccato il mondo: " + (-winResult));

            Utils.RemoveLastNativeBackButtonOp();
            ComicsManager.setComic(world, 2, ScenesManager.Scene.menu);
            TransitionMenu.CurrentWorld = world;
            TransitionMenu.setPanel(2, TransitionMenu.align.center);
            // Pro users get a prepared async load that delayActivatePreparedLevel activates one
            // second later; others switch scenes directly.
            if (Client.hasPro)
            {
                ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.comics, false, null, ThreadPriority.Low);
                StartCoroutine(delayActivatePreparedLevel(ScenesManager.Scene.comics));
            }
            else
            {
                ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.comics, null);
            }
        }
        else
        {
            FlurryEvents.Instance.LevelsPage(world);

            TransitionMenu.CurrentWorld = world;
            TransitionMenu.setPanel(3, TransitionMenu.align.center);
            if (Client.hasPro)
            {
                ScenesManager.Instance.PrepareLoadAsync(ScenesManager.Scene.menu, false, null, ThreadPriority.Low);
                StartCoroutine(delayActivatePreparedLevel(ScenesManager.Scene.menu));
            }
            else
            {
                ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu, null);
            }
        }

        // Hands the user's current car to the shop panel before leaving.
        PanelShopManager.startCarId = User.getCurrentCar();
    }

    public void StartLoading()
    {
        _ChangeStatus(gameStatus.loading);
    }

    protected IEnumerator delayActivatePreparedLevel(ScenesManager.Scene scene)
    {
        yield return new WaitForSeconds(1f);
        ScenesManager.Instance.ActivatePreparedLevel(scene, null);
    }

    /// <summary>
    /// Counts only unpaused frame time and checks before adding, so the callback fires on the first
    /// frame after the total reaches time; pausing stretches the wait.
    /// </summary>
    IEnumerator pausedDelay(float time, OnPausedDelayComplete onComplete)
    {
        float increment = 0;
        while (true)
        {
            if (increment >= time)
            {
                onComplete();
                yield break;
            }

            if (status != gameStatus.paused)
            {
                increment += Time.deltaTime;
            }

            yield return null;
        }
    }

    /// <summary>
    /// A zero time calls back immediately, in the same frame, without starting the inner coroutine.
    /// </summary>
    public IEnumerator PausedDelayFunction(float time, OnPausedDelayComplete onComplete)
    {
        if (time == 0)
        {
            onComplete();
            yield break;
        }

        yield return StartCoroutine(pausedDelay(time, onComplete));
    }

    public bool IsRaceRunning()
    {
        return status == gameStatus.started;
    }

    /// <summary>
    /// Positions come from RaceProgression, highest first, and are written to Position as 1 to n.
    /// Ties compare equal and Array.Sort is not stable, so tied cars may swap places.
    /// </summary>
    public void SortCars() //ordered array: first place -> last place
    {
        if (cars.Count > 0)
        {
            Car[] sortedCars = new Car[cars.Count]; //copy of the list to be sorted
            cars.CopyTo(sortedCars);

            Array.Sort(sortedCars, (c1, c2) =>
            {
                float v1 = c1.RaceProgression;
                float v2 = c2.RaceProgression;

                if (v1 < v2)
                {
                    return 1;
                }

                if (v1 > v2)
                {
                    return -1;
                }

                return 0;
            });

            Car ResetCarPlayer = null;
            bool carIsInFirstLap = false;
            for (int i = 0; i < sortedCars.Length; i++)
            {
                int pos = i + 1; //first place = 1, second place 2, ... last place = tot cars

                // Indexing cars by playerId works because InitCars makes playerId equal the list
                // index.
                Car userCar = this.cars[sortedCars[i].playerId];
                // A car whose stored position is higher than its new one has just overtaken; the
                // last such car in the loop is kept for the horn.
                bool needResetAnimation = userCar.Position > pos;
                if (needResetAnimation)
                    ResetCarPlayer = userCar;
                if (userCar.currentBlock != null)
                {
                    if (userCar.currentBlock.IndexBlock < 2)
                    {
                        carIsInFirstLap = true;
                    }
                }

                this.cars[sortedCars[i].playerId].Position = pos;
            }
            // No horn plays while any car is on a block with IndexBlock below 2.
            if (!carIsInFirstLap && ResetCarPlayer != null)
                ResetCarPlayer.PlayClacson();
        }
    }

    /// <summary>
    /// Linear search that returns null when no car holds pos.
    /// </summary>
    public Car GetCarByPosition(int pos)
    {
        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i].Position == pos)
            {
                return cars[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null before the cars exist or when no car has UserId.
    /// </summary>
    public Car GetCurrentUserCar()
    {
        if (cars == null)
        {
            return null;
        }

        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i].playerId == UserId)
            {
                return cars[i];
            }
        }

        return null;
    }

    /// <summary>
    /// carId indexes both cars and racePlayers. A value above 0 becomes the on flag for
    /// acceleration and line switching, while usePowerUp passes value unchanged to ConsumePowerUp.
    /// fValue is used only for acceleration.
    /// </summary>
    public void SetActionForCar(int carId, Car.actions action, int value, float fValue = 1)
    {
        Car c = cars[carId];

        bool act = value > 0;
        switch (action)
        {
            case Car.actions.acc:
                c.AccInput = act;
                c.FloatInput = fValue;

                if (onAccInput != null)
                {
                    onAccInput(carId,act);
                }
                break;
            case Car.actions.switchLine:
                c.switchLineInput = act;
                break;
            case Car.actions.usePowerUp:
                racePlayers[carId].ConsumePowerUp(value);
                break;
        }
    }

    protected int alreadyFinished = 0;

    /// <summary>
    /// Called by the start block on each lap crossing. Positions are re-sorted first so
    /// onCarPassedOnStart listeners see current places. A car reaching totalLaps gets LapBonus of
    /// (10 - finish order) * 20000, so the first finisher gets 180000 and the second 160000. Only
    /// the user's finish moves the status to ended; a bot finishing first just takes its bonus.
    /// </summary>
    protected virtual void _CheckLapsCount(Car car)
    {
        SortCars();

        if (onCarPassedOnStart != null) onCarPassedOnStart(car);

        if (car.NumLaps >= totalLaps)
        {
            alreadyFinished++;
            car.LapBonus = (10 - alreadyFinished) * 20000;

            if (car.playerId == UserId || status == gameStatus.ended)
            {
                D.W("Race Ended");
                FlurryEvents.Instance.RacingTimeStop(world, level);
                _ChangeStatus(gameStatus.ended);
            }
        }
    }

    /// <summary>
    /// Calls with the current status do nothing. On ended, the result is computed before
    /// onChangeStatus listeners run, so they can read score, stars and PlayerWonThisGame. Music
    /// goes to full volume when paused and to 0.3 when starting or started.
    /// </summary>
    protected virtual void _ChangeStatus(gameStatus s)
    {
        if (status != s)
        {
            lastStatus = status;
            status = s;

            if (status == gameStatus.started)
                FlurryEvents.Instance.RacingTimeStart(world, level);

            if (status == gameStatus.ended)
            {
                calcWinOrLose();
            }

            if (onChangeStatus != null) onChangeStatus(status, lastStatus);

            if (status == RaceManager.gameStatus.paused)
            {
                SoundManager.Instance.FadeMusicVolTo(1);
            }
            else if (status == RaceManager.gameStatus.started || status == RaceManager.gameStatus.starting)
            {
                SoundManager.Instance.FadeMusicVolTo(0.3f);
            }
        }
    }

    /// <summary>
    /// Ignored while the purchase panel is open. A paused race resumes to lastStatus. Only
    /// starting, started, waiting, powerup and powerupRace can pause, so nothing, loading and ended
    /// are left unchanged.
    /// </summary>
    public void TogglePause()
    {
        if (PurchasePanel.isOpened())
        {
            return;
        }

        if (status == gameStatus.paused)
        {
            _ChangeStatus(lastStatus);
        }
        else if (status == gameStatus.starting ||
            status == gameStatus.started ||
            status == gameStatus.waiting ||
            status == gameStatus.powerup ||
            status == gameStatus.powerupRace)
        {
            _ChangeStatus(gameStatus.paused);
        }
    }

    /// <summary>
    /// Runs both when the app goes to the background and when it returns. It saves first, because
    /// SaveCurrentGame only writes while the status is still started, and then pauses.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        SaveCurrentGame();
        if (status != gameStatus.paused)
        {
            TogglePause();
        }
    }

    void OnApplicationQuit()
    {
        SaveCurrentGame();
    }

    /// <summary>
    /// Only a running single-player race is saved: each car's restore dictionary in Cars order,
    /// plus world and level, serialized to JSON and stored through User.
    /// </summary>
    void SaveCurrentGame()
    {
        if (status == gameStatus.started)
        {
            if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
            {
                Dictionary<string, object> gameDataSnapshot = new Dictionary<string, object>();
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

                foreach (Car c in Cars)
                {
                    list.Add(c.GetRestoreDictionary());
                }

                gameDataSnapshot["cars"] = list;
                gameDataSnapshot["world"] = world;
                gameDataSnapshot["level"] = level;

                string json = Json.Serialize(gameDataSnapshot);
                User.SetSaveGame(json);
            }
        }
    }

    private void ResetVars()
    {
        PlayerWonThisGame = false;
        unlockedCarId = -1;
        totalScore = 0;
        winResult = 0;
    }

    /// <summary>
    /// ResetVars clears the previous result first. The user wins only by holding position 1 after a
    /// fresh sort. On a win, scoring runs before PlayerWon because PlayerWon stores starsAssigned.
    /// </summary>
    private void calcWinOrLose()
    {
        ResetVars();
        PlayerWonThisGame = false;

        SortCars();

        if (GetCurrentUserCar().Position == 1)
        {
            PlayerWonThisGame = true;
        }

        if (PlayerWonThisGame)
        {
            // The unlock animation plays only when this level is the user's current level in this
            // world.
            if (level == User.getCurrentLevel(world))
            {
                TransitionMenu.AnimateUnlockedLevel = true;
            }

            calculateScoreAndStars();
            PlayerWon();
        }
        else
        {
            PlayerLose();
            TransitionMenu.AnimateUnlockedLevel = false;
        }

        if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
        {
            FlurryEvents.Instance.spRaceDone(PlayerWonThisGame, world, level);
        }
    }

    public virtual void PlayerWon()
    {
        D.L("SP PlayerWon");
        User.SetSaveGame("");
        CheckCarToUnlock();
        AssignPlayerStars(starsAssigned);
        BotPenalty = 0;
        winResult = User.unlockNextLevel(world, level);
        LoseCount = 0;
    }

    /// <summary>
    /// Clears the save and raises BotPenalty by 3 while it is below 15, so 12 becomes 15 and 15
    /// stays. Losses are counted only in single player.
    /// </summary>
    public virtual void PlayerLose()
    {
        User.SetSaveGame("");

        if (BotPenalty < 15)
        {
            BotPenalty += 3;
        }

        if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
        {
            LoseCount++;
        }
    }

    /// <summary>
    /// Stored stars only rise: with 2 saved, assigning 1 keeps 2.
    /// </summary>
    public void AssignPlayerStars(int stars)
    {
        int prevStars = User.getLevelStars(world, level);
        if (prevStars < stars)
        {
            User.setLevelStars(world, level, stars);
        }
    }
    /// <summary>
    /// Unlocks the car mapped to this world and level in Client.unlockCarsLevel only if the user
    /// doesn't own it yet; otherwise unlockedCarId stays -1 from ResetVars.
    /// </summary>
    public void CheckCarToUnlock()
    {
        if (Client.unlockCarsLevel.ContainsKey(world) &&
            Client.unlockCarsLevel[world].ContainsKey(level) &&
                !User.isCarOwned(Client.unlockCarsLevel[world][level]))
        {
            unlockedCarId = Client.unlockCarsLevel[world][level];
            User.setCarOwned(unlockedCarId, true, true);
        }
    }

    /// <summary>
    /// maxScore assumes every curve scores CurveOkPoints, and the second and third stars need 40%
    /// and 70% of it, with integer division. With 20 curves, the max is 200 and the thresholds are
    /// 80 and 140. Two off-roads, 15 good curves and 1 enemy out give -30 + 150 + 20 = 140, which
    /// earns 3 stars. Negative totals clamp to 0, and a win always earns at least 1 star.
    /// </summary>
    private void calculateScoreAndStars()
    {
        this.previousStars = User.getLevelStars(world,level);
        Car c = GetCurrentUserCar();

        this.maxScore = c.CurvesTotCount * RaceManager.CurveOkPoints;
        this.secondStarScore = (this.maxScore * 4) / 10;
        this.thirdStarScore = (this.maxScore * 7) / 10;

        this.numScores = new int[] { c.OffRoadCount, c.CurvesOkCount, c.EnemiesBlckedCount };
        this.scoresBonus = new int[] { -RaceManager.OffRoadPenalty, RaceManager.CurveOkPoints, RaceManager.EnemyOutPoints };
        this.totalScore = this.numScores[0] * this.scoresBonus[0] + this.numScores[1] * this.scoresBonus[1] + this.numScores[2] * this.scoresBonus[2];

        if (this.totalScore < 0)
        {
            this.totalScore = 0;
        }

        starsAssigned = 1;

        if (this.totalScore >= this.secondStarScore)
        {
            starsAssigned = 2;
        }
        if (this.totalScore >= this.thirdStarScore)
        {
            starsAssigned = 3;
        }
    }
    /// <summary>
    /// Per-category counts and per-unit points from the last scoring, in the order off-road, good
    /// curves, enemies out.
    /// </summary>
    public int[] numScores;
    public int[] scoresBonus;

    public static int OffRoadPenalty = 15;
    public static int CurveOkPoints = 10;
    public static int EnemyOutPoints = 20;
    public static int PowerUpUsed = 10;

    /// <summary>
    /// Current world and level, shared statically across scenes; the track name, music, saves and
    /// unlocks all read them.
    /// </summary>
    public static int world = 1;
    public static int level = 1;

    /// <summary>
    /// Applies a save only when its world and level match the current ones. It starts the race and
    /// then pauses it, so lastStatus is started and resuming continues the race. Car states are
    /// matched to Cars by index, following the order SaveCurrentGame wrote. Any failure, such as a
    /// missing key, a wrong type or too few entries, is logged and shown as an error modal.
    /// </summary>
    public void RestoreSavedGame(string savegame)
    {
        try
        {

            Dictionary<string, object> gameDataSnapshot = Json.Deserialize(savegame) as Dictionary<string, object>;

            if (world == Convert.ToInt32(gameDataSnapshot["world"]) && level == Convert.ToInt32(gameDataSnapshot["level"]))
            {

                List<object> cars = (List<object>)gameDataSnapshot["cars"];
                SavedGameLoaded = true;
                StartGame();
                _ChangeStatus(gameStatus.paused);

                int i = 0;
                foreach (Car c in Cars)
                {
                    c.RestoreFromDictionary((Dictionary<string, object>)cars[i]);
                    i++;
                }
                User.SetSaveGame("");
                SortCars();
                if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
                {
                    FlurryEvents.Instance.spRaceResume(world, level);
                }
                FlurryEvents.Instance.RacingTimeStart(world, level);
            }
        }
        catch (Exception e)
        {
            D.L("RaceManager " + e.ToString());
            ModalPanel.Instance.ShowModal("modal.errorGame", "!");
        }
    }

    /// <summary>
    /// Puts the user at index 0 to match UserId, and one enemy at index 1 whose penalty includes
    /// the current BotPenalty.
    /// </summary>
    protected virtual List<RacePlayer> getRacePlayers()
    {
        var result = new List<RacePlayer>();
        RacePlayer playerUser = User.GetRacePlayer(false) ;
        result.Add(playerUser);
        userPlayer = playerUser; //SP it doesn't need multiplayer players type

        RacePlayer enemyPlayer = RacePlayer.GetEnemyRacePlayer(world, level, 0);
        enemyPlayer.penalty = enemyPlayer.penalty + BotPenalty;

        result.Add(enemyPlayer);

        return result;
    }
    /// <summary>
    /// Reloads the user's power-up slots from User.
    /// </summary>
    public void refreshUserPlayer()
    {
        userPlayer.powerUps = User.GetRacePlayer(userPlayer.isMultiPlayer).powerUps;
    }
    private List<RacePlayer> getBotPlayers()
    {
        var result = new List<RacePlayer>();

        result.Add(RacePlayer.GetEnemyRacePlayer(world, level, 0));
        userPlayer = result[0]; //SP it doesn't need multiplayer players type
        result[0].carPrefabId = 100;
        result.Add(RacePlayer.GetEnemyRacePlayer(world, level, 0));

        return result;
    }

    /// <summary>
    /// Deinitializes the remaining cars, clears the static Car.scoreEffectPrefab and reinitializes
    /// the native back button.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        foreach (Car c in cars)
        {
            c.DeInitialize();
        }
        Car.scoreEffectPrefab = null;

        Utils.InitNativeBackButton();
    }
}
