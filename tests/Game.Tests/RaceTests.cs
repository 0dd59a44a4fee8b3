using System;
using UnityEngine;
using Xunit;

// The race (race_scene as the host opens it, driven through its buttons). Races are one lap long through
// the code's own DebugRaceManager; the first-run player has car 100 and one missile in slot 0.
public class RaceTests : GameTest
{
	public RaceTests()
	{
		// Every test starts from the first-run player that the class comment describes.
		User.deleteLocalData();
		Client.firstRun = false;
		// already rated: the rate prompt stays out of the end screen
		PPCache.SetBool(Utils.hash("rated"), true);
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
		// These settings are static and are set again in each constructor, because one test turns
		// FirstCarIsBot on.
		DebugRaceManager.Active = true;
		DebugRaceManager.TestLapNum = 1;
		DebugRaceManager.FirstCarIsBot = false;
	}

	static RaceManager Race { get { return RaceManager.Instance; } }
	static Car User0 { get { return Race.Cars[0]; } }
	static Car Bot { get { return Race.Cars[1]; } }

	static void OpenRace(int world, int level)
	{
		RaceManager.world = world;
		RaceManager.level = level;
		Application.LoadLevel("race_scene");
		// The race object exists before its track is built; nothing and loading are the statuses
		// that come before it can be driven.
		Run(() => RaceManager.IsInstanced() && Race.Status != RaceManager.gameStatus.nothing && Race.Status != RaceManager.gameStatus.loading);
	}

	// frames (not paced) until done, at most a minute of game time
	static void Run(Func<bool> done)
	{
		for (int i = 0; !done(); i++) {
			// 3600 frames is a minute at 60 frames a second. The message names the scene and the
			// race status, or "-" with no race, so a hang shows where it stopped.
			Assert.True(i < 3600, "timed out " + Application.loadedLevelName + " " + (RaceManager.IsInstanced() ? RaceManager.Instance.Status.ToString() : "-"));
			PlayerLoop.Frame();
		}
	}

	// also inactive ones
	static GameObject Find(string path)
	{
		// GameObject.Find only reaches the active UI root. Transform.Find below it also returns
		// inactive panels, and gives null for a path that does not exist.
		Transform t = GameObject.Find("UI").transform.Find("HUD/" + path);
		return t != null ? t.gameObject : null;
	}

	static void Tap(string path)
	{
		// A hidden button fails here, on its own path, rather than in a later assert.
		Assert.True(Find(path) != null && Find(path).activeInHierarchy, path);
		UICamera.Click(Find(path));
		// One frame so the click's effect is in place before the next check.
		PlayerLoop.Frame();
	}

	static void Throttle(bool on)
	{
		// The press lasts until Throttle(false), so true keeps the car accelerating across frames.
		UICamera.Press(Find("StartedPanel/RaceButtons/AccButton"), on);
	}

	// waiting room -> power-up panel -> countdown -> race
	static void StartRace()
	{
		Tap("WaitingPanel");
		Tap("PowerupPanel/StartButton");
		Run(() => Race.Status == RaceManager.gameStatus.started);
		PlayerLoop.Frame();
	}

	// the menu scene the race leads to, once it has settled
	static TransitionMenu Menu()
	{
		Run(() => Application.loadedLevelName == "menu");
		// The menu's panels change for a while after the scene loads; 60 frames lets the current
		// panel settle before it is read.
		PlayerLoop.Frames(60);
		return SceneSingleton<TransitionMenu>.Instance;
	}

	static void Ended()
	{
		Run(() => Race.Status == RaceManager.gameStatus.ended);
		PlayerLoop.Frame();
	}

	[Fact]
	public void TheThrottleHeldThroughTheFastCurvesOfLevelOneWinsIt()
	{
		OpenRace(1, 1);
		Assert.Equal(100, User0.PrefabId);
		// The bot's top speed is 100 less the level's penalty of 10 percent: 100 × (1 − 10/100) =
		// 90.
		Assert.Equal(90f, Bot.maxSpeed, 3);
		StartRace();
		Throttle(true);
		Ended();

		Assert.True(Race.PlayerWonThisGame);
		// Four curves taken well in this lap give the three stars checked next.
		Assert.Equal(4, User0.CurvesOkCount);
		Assert.Equal(3, Race.starsAssigned);
		Assert.Equal(3, User.getLevelStars(1, 1));
		// Winning level 1 opens level 2, and the finished race clears the saved game.
		Assert.Equal(2, User.getCurrentLevel(1));
		Assert.Equal(string.Empty, User.getSavedGame());

		// the end screen's next button: level 2 on the same scene
		Run(() => Find("EndedPanel/WinPanel/BgPanel/Buttons").activeInHierarchy);
		Tap("EndedPanel/WinPanel/BgPanel/Buttons/Next");
		Run(() => Race.Status == RaceManager.gameStatus.waiting);
		Assert.Equal(2, RaceManager.level);
		// Next loads the following level's track file on the scene already open.
		Assert.Equal("1_2", TrackEditor.Instance.FileName);
	}

	[Fact]
	public void EveryTrackFileBuildsAClosedLoopWithItsStartCurvesAndACross()
	{
		OpenRace(1, 1);
		TrackEditor editor = TrackEditor.Instance;
		Assert.Equal("1_1", editor.name);
		Assert.Equal(2, editor.transform.Find(EnvironmentModel.pivotName).childCount);

		// Thirty tracks through one editor. Reset comes before each Init so no block of the
		// previous track is left in the new one.
		for (int world = 1; world <= 3; world++)
			for (int level = 1; level <= 10; level++) {
				editor.Reset();
				editor.Init(world + "_" + level);
				TrackModel track = editor.Track;
				// Every block of the track takes part in the race.
				Assert.Equal(track.Blocks.Count, track.RaceBlocks.Count);
				Assert.Equal(0, track.StartBlock.IndexBlock);
				Assert.Contains(track.RaceBlocks, b => b.GetBlockType() == IRaceBlock.blockType.curve);
				Assert.Contains(track.RaceBlocks, b => b is BlockGroup && ((BlockGroup)b).groupType == BlockGroup.GroupType.cross);
				// the last block reaches the start as it is: nothing stretched
				Assert.Equal(1f, track.RaceBlocks[track.RaceBlocks.Count - 1].transform.localScale.z, 3);
			}
	}

	[Fact]
	public void ACurveTakenTooFastThrowsTheCarOffWhileTheBotBrakesAndSwitchesLane()
	{
		OpenRace(1, 2);
		StartRace();
		Throttle(true);
		// Full throttle from the grid is too fast for the first curve of level 2.
		Run(() => User0.IsExited());
		Assert.Equal(1, User0.OffRoadCount);
		// back on the curve where it left, standing, for a second as a ghost
		Run(() => !User0.IsExited());
		Assert.IsType<CurveBlock>(User0.currentBlock);
		Assert.Equal(0f, User0.currentSpeed);
		Assert.True(User0.isGhost);

		// the switch button: the next crossing takes the car to the other lane
		Tap("StartedPanel/RaceButtons/SwitchButton");
		Assert.Equal("icon-btn-change", Find("StartedPanel/RaceButtons/SwitchButton/Sprite").GetComponent<UISprite>().spriteName);
		// Lane 1 is the other lane. The icon shows the pending change until the crossing is taken,
		// then goes back to nochange.
		Run(() => User0.lineNumber == 1);
		Assert.Equal("icon-btn-nochange", Find("StartedPanel/RaceButtons/SwitchButton/Sprite").GetComponent<UISprite>().spriteName);

		Ended();
		Assert.Equal(0, Bot.OffRoadCount);
		Assert.Equal(0, Bot.lineNumber);
		Assert.False(Race.PlayerWonThisGame);
		Assert.True(Find("EndedPanel/LosePanel").activeSelf);
		Assert.False(Find("EndedPanel/WinPanel").activeSelf);
		Assert.Equal("20", Find("EndedPanel/LosePanel/Prize/Label").GetComponent<UILabel>().text);
		// The first-run balance of 1500 plus the 20 prize for a lost race.
		Assert.Equal(1520, User.getUserMoney());
	}

	[Fact]
	public void PowerUpsBoughtOnThePanelAreUsedInTheRaceAndRefilledMidRace()
	{
		OpenRace(1, 1);
		Tap("WaitingPanel");
		// One missile of at most five in the slot.
		Assert.Equal("1/5", Text(Slot0));
		// another missile into the slot that holds one
		Tap("PowerupPanel/Powerups/ScrollView/Grid/Missile");
		Assert.Equal(2, User.getPowerUpCount(0));
		// 1500 − 1350 = 150 for the missile.
		Assert.Equal(1350, User.getUserMoney());
		// The slot label updates only after these frames.
		PlayerLoop.Frames(60);
		Assert.Equal("2/5", Text(Slot0));
		Tap("PowerupPanel/StartButton");
		Run(() => Race.Status == RaceManager.gameStatus.started);

		// the bot gets ahead, a missile catches it
		PlayerLoop.Frames(60);
		Tap(Button1);
		// Two missiles before firing, one left.
		Assert.Equal("1", Text(Button1 + "/number/Label"));
		Run(() => Bot.IsExited());
		Assert.Equal(1, User0.EnemiesBlckedCount);
		Assert.Equal(1, AchievementManager.GetAchievementCount(AchievementManager.AchievementsCounter.missiles));
		PlayerLoop.Frame();
		// The missile object is gone once it has hit.
		Assert.Null(UnityEngine.Object.FindObjectOfType<FollowMissile>());

		// the last one used, the empty slot refills on the panel while the race waits
		Run(() => Race.UserPlayer.powerUps[0].powerup.HasFinished);
		Tap(Button1);
		// "+" marks an empty slot, and tapping it then opens the power-up panel with the race held
		// in powerupRace.
		Run(() => Text(Button1 + "/number/Label") == "+");
		Tap(Button1);
		Assert.Equal(RaceManager.gameStatus.powerupRace, Race.Status);
		Tap("PowerupPanel/Powerups/ScrollView/Grid/Boost");
		Tap("PowerupPanel/StartButton");
		Assert.Equal(RaceManager.gameStatus.started, Race.Status);
		Assert.Equal(IPowerUp.powerUpType.boost, Race.UserPlayer.powerUps[0].powerup.Type);

		Throttle(true);
		PlayerLoop.Frames(30);
		Tap(Button1);
		// The boost doubles the top speed from 100 to 200 for less than a second, then it falls
		// back.
		Assert.Equal(200f, User0.maxSpeed);
		PlayerLoop.Frames(60);
		Assert.Equal(100f, User0.maxSpeed);
		// The boost bought mid-race is used up, so the slot holds none.
		Assert.Equal(0, User.getPowerUpCount(0));
	}

	[Fact]
	public void EscapePausesResumeAndRestartComeBackAndMenuLeavesForTheLevelList()
	{
		OpenRace(1, 1);
		StartRace();
		Throttle(true);
		PlayerLoop.Frames(30);
		Input.Press(KeyCode.Escape);
		// Two frames for the key press to reach the race.
		PlayerLoop.Frames(2);
		Assert.Equal(RaceManager.gameStatus.paused, Race.Status);
		Assert.True(Find("PausedPanel/BgPanel/Buttons/Restart").activeInHierarchy);
		Vector3 at = User0.transform.position;
		PlayerLoop.Frames(30);
		// While paused, the car does not move at all over 30 frames.
		Assert.Equal(at, User0.transform.position);
		Tap("PausedPanel/BgPanel/Buttons/Resume");
		Assert.Equal(RaceManager.gameStatus.started, Race.Status);
		PlayerLoop.Frames(2);
		Assert.NotEqual(at, User0.transform.position);

		// restart: new cars on the grid, the power-up panel again
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frames(2);
		Tap("PausedPanel/BgPanel/Buttons/Restart");
		PlayerLoop.Frame();
		Assert.Equal(RaceManager.gameStatus.powerup, Race.Status);
		// On the grid the lap count is -1. Crossing the start line makes it 0, and leaving the
		// start block at 0 ends the one-lap race, as the stars test sets up.
		Assert.Equal(-1, User0.NumLaps);

		// before the race the pause offers no restart; the menu button leaves for the level list
		Tap("PowerupPanel/PauseButton");
		PlayerLoop.Frame();
		Assert.False(Find("PausedPanel/BgPanel/Buttons/Restart").activeInHierarchy);
		Tap("PausedPanel/BgPanel/Buttons/Menu");
		TransitionMenu menu = Menu();
		Assert.Same(menu.PanelLevel, menu.getCurrentPanel());
	}

	[Fact]
	public void QuittingMidRaceSavesItAndTheMenusResumeBringsItBack()
	{
		OpenRace(1, 2);
		StartRace();
		Throttle(true);
		// out once in the first curves, then on the way
		Run(() => User0.OffRoadCount == 1 && !User0.IsExited() && User0.currentBlock.IndexBlock == 9);
		Vector3 at = User0.transform.position;
		int curves = User0.CurvesTotCount;
		// Quitting writes the running race to the saved game as JSON.
		Application.Quit();
		Assert.Contains("\"level\":2", User.getSavedGame());

		// the next launch: the menu asks, OK opens the race where it was, paused
		PlayerLoop.Reset();
		Open("menu");
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");
		Run(() => RaceManager.IsInstanced() && Race.Status == RaceManager.gameStatus.paused);
		Assert.True(Race.SavedGameLoaded);
		Assert.Equal(at, User0.transform.position);
		Assert.Equal(0, User0.NumLaps);
		Assert.Equal(curves, User0.CurvesTotCount);
		Assert.Equal(1, User0.OffRoadCount);
		// Loading the saved race clears it, so the next launch does not offer it again.
		Assert.Equal(string.Empty, User.getSavedGame());
		Tap("PausedPanel/BgPanel/Buttons/Resume");
		Assert.Equal(RaceManager.gameStatus.started, Race.Status);
	}

	[Fact]
	public void WinningTheLastLevelPaysTheStarsShowsThePrizeCarAndGoesThroughTheComic()
	{
		User.setCurrentLevel(1, 10);
		// the code's own test setting: the bot drives the player's car
		DebugRaceManager.FirstCarIsBot = true;
		OpenRace(1, 10);
		// With FirstCarIsBot set, Cars[1] is the level's own bot, which has car 101 on level 10.
		Assert.Equal(101, Bot.PrefabId);
		StartRace();
		Ended();
		Assert.True(Race.PlayerWonThisGame);
		// the level's own bot used its boost on the way
		Assert.Equal(0, Race.RacePlayers[1].powerUps[0].num);
		Assert.True(Find("EndedPanel/WinPanel").activeSelf);
		Assert.True(User.isWorldUnlocked(2));
		// Car 102 is the prize for the last level of world 1.
		Assert.True(User.isCarOwned(102));

		// the score counts up to what the curves gave, then the prize car waits to be seen
		PlayerLoop.Frames(300);
		Assert.Equal(Race.totalScore.ToString(), Text("EndedPanel/WinPanel/BgPanel/Counters/TotalValue"));
		Assert.True(Find("EndedPanel/WinPanel/BgPanel/Stars/Star" + Race.starsAssigned).activeSelf);
		// The next button stays hidden until the prize has been seen.
		Assert.False(Find("EndedPanel/WinPanel/BgPanel/Buttons").activeSelf);
		Tap("EndedPanel/WinPanel/BgPanel/ShowPrizes");
		GameObject ok = GameObject.Find("UI/PrizeModal(Clone)/OkButton");
		UICamera.Click(ok);
		PlayerLoop.Frame();
		// credits: a won race of world 1 and each new star
		int credits = 100 + 50 + (Race.starsAssigned > 1 ? 75 : 0) + (Race.starsAssigned > 2 ? 100 : 0);
		Assert.Equal(credits.ToString(), Text("EndedPanel/WinPanel/BgPanel/Prize/Label"));
		// With three stars, credits are 100 + 50 + 75 + 100 = 325, and the balance is 1500 + 325 =
		// 1825.
		Assert.Equal(1500 + credits, User.getUserMoney());

		Tap("EndedPanel/WinPanel/BgPanel/Buttons/Next");
		Run(() => Application.loadedLevelName == "comics");
		PlayerLoop.Frame();
		// The comic between world 1 and world 2.
		Assert.NotNull(GameObject.Find("Comics/Comics1_2/Background1"));
		Input.Press(KeyCode.Escape);
		// Escape skips the comic and leaves for the world list.
		TransitionMenu menu = Menu();
		Assert.Same(menu.PanelWorld, menu.getCurrentPanel());
	}

	[Fact]
	public void CamerasFollowTheStatusesAndTheHudShowsTheRace()
	{
		OpenRace(1, 2);
		// the waiting room: the camera over the car that laps the track
		Assert.IsType<WaitingStatusManager>(IStatusManager.CurrentStatusManager);
		Transform cameraCar = GameObject.Find("Cameras/Waiting/ToggleContainer/CameraCar").transform;
		Vector3 start = cameraCar.position;
		PlayerLoop.Frames(10);
		Vector3 above = WaitingStatusManager.Instance.cameraMover.transform.position - cameraCar.position;
		// 150 × 0.707 = 106.05 above the car with almost no horizontal offset, so the camera sits
		// right over it.
		Assert.Equal(150f * 0.707f, above.y, 3);
		Assert.True(Mathf.Abs(above.x) + Mathf.Abs(above.z) < 1f);
		PlayerLoop.Frames(150);
		Assert.NotEqual(start, cameraCar.position);
		Tap("WaitingPanel/CameraButton");
		// The camera button moves the camera in to distance 20.
		Assert.Equal(20f, WaitingStatusManager.Instance.cameraMover.distance);

		Tap("WaitingPanel");
		Tap("PowerupPanel/StartButton");
		Run(() => Find("StartedPanel/CountDown/3").activeInHierarchy);
		Run(() => Find("StartedPanel/CountDown/go").activeInHierarchy);
		// By the time "go" shows, the "1" of the countdown is hidden again.
		Assert.False(Find("StartedPanel/CountDown/1").activeSelf);
		Run(() => Race.Status == RaceManager.gameStatus.started);
		PlayerLoop.Frame();
		Assert.Same(Race.RaceCamera, IStatusManager.CurrentStatusManager.cameraMover);
		Assert.Same(User0.transform, Race.RaceCamera.target);
		Tap("StartedPanel/RaceButtons/CameraButton");
		Assert.Equal(20f, Race.RaceCamera.distance);
		// One lap in all, as DebugRaceManager sets.
		Assert.Equal("1", Text("StartedPanel/RaceButtons/LapsIndicator/LabelTotLaps"));

		Throttle(true);
		PlayerLoop.Frames(60);
		// The position indicator has one child per place, named by its number; only the current
		// place is shown.
		Run(() => Find("StartedPanel/RaceButtons/PosIndicator/" + User0.Position).activeSelf);
		Assert.True(Find("StartedPanel/RaceButtons/SpeedMeter/fg").GetComponent<UISprite>().fillAmount > 0.5f);
		Assert.True(Find("StartedPanel/RaceButtons/MiniMap/bg/player1Thumb").GetComponent<UIProgressBar>().value > 0f);
		// too fast into the curve: the meter over the car fills, then the car is out and the HUD says -15
		UIProgressBar meter = Find("StartedPanel/DifficultyIndicator/Bar").GetComponent<UIProgressBar>();
		Run(() => meter.value > 0.5f);
		Run(() => User0.IsExited());
		// -15 is the score taken for going off the track.
		Assert.Contains(Find("ScoreText").GetComponentsInChildren<UILabel>(), l => l.text == "-15");
		// a missile of the bot's: the warning over the user's car
		Assert.False(Find("StartedPanel/MissileAim").GetComponent<UISprite>().enabled);
		// Fired from the bot, so the user's car is the target.
		IPowerUp.GetPowerUpById(IPowerUp.powerUpType.rocket).ActivatePowerup(Bot);
		Assert.True(Find("StartedPanel/MissileAim").GetComponent<UISprite>().enabled);

		// the end: a still camera to the side of the user's car
		Ended();
		Assert.IsType<EndedStatusManager>(IStatusManager.CurrentStatusManager);
		// The ended status holds its camera still, aimed at the user's car.
		Assert.False(IStatusManager.CurrentStatusManager.cameraMover.CanMove);
		Assert.Same(User0.transform, IStatusManager.CurrentStatusManager.cameraMover.target);
	}

	[Fact]
	public void AMissileInARaceOpenedAgainFromTheMenuWarnsOnlyItsOwnHud()
	{
		OpenRace(1, 1);
		StartRace();
		// This sprite belongs to the HUD of the first race opened.
		UISprite left = Find("StartedPanel/MissileAim").GetComponent<UISprite>();
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frames(2);
		Tap("PausedPanel/BgPanel/Buttons/Menu");
		Menu();

		OpenRace(1, 1);
		StartRace();
		IPowerUp.GetPowerUpById(IPowerUp.powerUpType.rocket).ActivatePowerup(Bot);
		Assert.True(Find("StartedPanel/MissileAim").GetComponent<UISprite>().enabled);
		// The HUD of the race that was left gets no warning.
		Assert.False(left.enabled);
	}

	[Fact]
	public void OvervoltSkillsBoughtForTheCarRaiseItsRaceValues()
	{
		// as the garage's purchase leaves them
		OvervoltCar overvolt = ShopManager.GetCarById(100).Overvolt;
		try {
			overvolt.SetOvervoltSkill(CarShop.SkillType.ACCELERATION);
			overvolt.SetOvervoltSkill(CarShop.SkillType.SPEED);
			User.SetCarOvervolt(100, overvolt.GetOvervoltStringFormat());
			OpenRace(1, 1);
			// Speed goes from 100 to 105 with the speed skill, and holding stays 10 because that
			// skill is not bought.
			Assert.Equal(63f, User0.acceleration, 3);
			Assert.Equal(105f, User0.maxSpeed, 3);
			Assert.Equal(10f, User0.roadHolding, 3);
		} finally {
			// The car list is static, so "000" takes off all three skills and leaves car 100 plain
			// for other tests.
			overvolt.FillOvervoltFromString("000");
		}
	}

	[Theory]
	[InlineData(7, 0, 3, 70)]
	[InlineData(6, 0, 2, 60)]
	[InlineData(4, 0, 2, 40)]
	[InlineData(3, 0, 1, 30)]
	[InlineData(7, 3, 1, 25)]
	[InlineData(1, 2, 1, 0)]
	public void StarsComeFromTheCurvesTakenWellLessTheTimesOffTheTrack(int curvesOk, int offRoad, int stars, int score)
	{
		OpenRace(1, 1);
		// Ten curves in all. The score is 10 per curve taken well less 15 per time off the track,
		// floored at 0: 7 and 3 give 70 − 45 = 25, and 1 and 2 give 0.
		User0.CurvesTotCount = 10;
		User0.CurvesOkCount = curvesOk;
		User0.OffRoadCount = offRoad;
		// the user's car leaves the start line at the end of its lap
		User0.NumLaps = 0;
		// Ends the race directly, without driving the lap.
		TrackEditor.Instance.Track.StartBlock.OnExitBlock(User0);
		Assert.Equal(RaceManager.gameStatus.ended, Race.Status);
		Assert.True(Race.PlayerWonThisGame);
		Assert.Equal(score, Race.totalScore);
		// A won race gets at least one star, even with a score of 0.
		Assert.Equal(stars, Race.starsAssigned);
	}

	[Fact]
	public void EachLostRaceSlowsTheBotOnTheRetryUpToFifteenPercentUntilAWin()
	{
		OpenRace(1, 1);
		for (int lost = 1; lost <= 6; lost++) {
			// the bot crosses the line first
			Bot.NumLaps = 0;
			// The bot crosses first, so the race is lost when the user crosses after it.
			TrackEditor.Instance.Track.StartBlock.OnExitBlock(Bot);
			User0.NumLaps = 0;
			TrackEditor.Instance.Track.StartBlock.OnExitBlock(User0);
			Assert.False(Race.PlayerWonThisGame);
			PlayerLoop.Frame();
			Tap("EndedPanel/LosePanel/Buttons/Retry");
			// 3 more points per loss, capped at 15. After six losses the bot's top speed is 100 ×
			// (1 − (10 + 15)/100) = 75.
			Assert.Equal(Math.Min(15, 3 * lost), RaceManager.BotPenalty);
			Assert.Equal(100f * (1f - (10 + Math.Min(15, 3 * lost)) / 100f), Bot.maxSpeed, 3);
		}
		// Each lost race pays 20: 1500 + 6 × 20 = 1620.
		Assert.Equal(1500 + 6 * 20, User.getUserMoney());

		User0.NumLaps = 0;
		TrackEditor.Instance.Track.StartBlock.OnExitBlock(User0);
		Assert.True(Race.PlayerWonThisGame);
		// A win takes the penalty back to 0.
		Assert.Equal(0f, RaceManager.BotPenalty);
	}

	[Fact]
	public void ACarRunningIntoTheBackOfASlowerOneKnocksItOut()
	{
		OpenRace(1, 1);
		StartRace();
		// the user's car stays on the grid; the bot laps the track, takes the inner lane at the crossing
		// and comes to the grid on the user's lane
		Run(() => User0.IsExited());
		Assert.Equal(0, Bot.lineNumber);
		Assert.Equal(0, Bot.NumLaps);
		Assert.False(Bot.IsExited());
	}

	[Fact]
	public void APauseWhileTheTrackLoadsIsIgnored()
	{
		RaceManager.world = 1;
		RaceManager.level = 1;
		Application.LoadLevel("race_scene");
		Run(() => RaceManager.IsInstanced() && Race.Status == RaceManager.gameStatus.loading);
		// A pause during loading is ignored.
		Race.TogglePause();
		Assert.Equal(RaceManager.gameStatus.loading, Race.Status);
		Run(() => Race.Status == RaceManager.gameStatus.waiting);
		Race.TogglePause();
		Assert.Equal(RaceManager.gameStatus.paused, Race.Status);
	}

	[Fact]
	public void ALevelWithoutItsOwnBotTakesTheWorlds()
	{
		// Level 1 has its own bot with a penalty of 10. Level 2 has none, so the world's bot
		// brings its penalty of 3 and car 100.
		Assert.Equal(10f, RacePlayer.GetEnemyRacePlayer(1, 1, 0).penalty);
		RacePlayer bot = RacePlayer.GetEnemyRacePlayer(1, 2, 0);
		Assert.Equal(3f, bot.penalty);
		Assert.Equal(100, bot.carPrefabId);
		Assert.True(bot.isBot);
		Assert.Equal(101, RacePlayer.GetEnemyRacePlayer(1, 10, 0).carPrefabId);
	}

	[Fact]
	public void OneOrTwoMissedRaycastsKeepTheBlockTheThirdLeavesIt()
	{
		OpenRace(1, 1);
		StartRace();
		Throttle(true);
		Run(() => User0.currentBlock.IndexBlock == 2);
		IRaceBlock block = User0.currentBlock;
		LayerMask road = Race.RaceBlocksMask;
		// a gap between blocks: the raycast finds no road
		Race.RaceBlocksMask = 0;
		Vector3 at = User0.transform.position;
		// After two missed frames the car keeps its block and goes on moving; the third miss drops
		// the block.
		PlayerLoop.Frames(2);
		Assert.Same(block, User0.currentBlock);
		Assert.NotEqual(at, User0.transform.position);
		PlayerLoop.Frame();
		Assert.Null(User0.currentBlock);
		// With the road mask back, the next frame finds a block again.
		Race.RaceBlocksMask = road;
		PlayerLoop.Frame();
		Assert.NotNull(User0.currentBlock);
	}

	const string Slot0 = "PowerupPanel/RaceButtons/Slot0/powerUpShop/Unlocked/BackgroundNumber/Number";
	const string Button1 = "StartedPanel/RaceButtons/powerupbutton1";

	static string Text(string path)
	{
		return Find(path).GetComponent<UILabel>().text;
	}
}
