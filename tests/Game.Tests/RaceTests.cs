using System;
using UnityEngine;
using Xunit;

// The race (race_scene as the host opens it, driven through its buttons). Races are one lap long through
// the code's own DebugRaceManager; the first-run player has car 100 and one missile in slot 0.
public class RaceTests : GameTest
{
		public RaceTests()
	{
		User.deleteLocalData();
		// already rated: the rate prompt stays out of the end screen
		PPCache.SetBool(Utils.hash("rated"), true);
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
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
		Run(() => RaceManager.IsInstanced() && Race.Status != RaceManager.gameStatus.nothing && Race.Status != RaceManager.gameStatus.loading);
	}

	// frames (not paced) until done, at most a minute of game time
	static void Run(Func<bool> done)
	{
		for (int i = 0; !done(); i++) {
			Assert.True(i < 3600, "timed out");
			PlayerLoop.Frame();
		}
	}

	// also inactive ones
	static GameObject Find(string path)
	{
		Transform t = GameObject.Find("UI").transform.Find("HUD/" + path);
		return t != null ? t.gameObject : null;
	}

	static void Tap(string path)
	{
		Assert.True(Find(path) != null && Find(path).activeInHierarchy, path);
		UICamera.Click(Find(path));
		PlayerLoop.Frame();
	}

	static void Throttle(bool on)
	{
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
		Assert.Equal(90f, Bot.maxSpeed, 3);
		StartRace();
		Throttle(true);
		Ended();

		Assert.True(Race.PlayerWonThisGame);
		Assert.Equal(4, User0.CurvesOkCount);
		Assert.Equal(3, Race.starsAssigned);
		Assert.Equal(3, User.getLevelStars(1, 1));
		Assert.Equal(2, User.getCurrentLevel(1));
		Assert.Equal(string.Empty, User.getSavedGame());
	}

	[Fact]
	public void EveryTrackFileBuildsAClosedLoopWithItsStartCurvesAndACross()
	{
		OpenRace(1, 1);
		TrackEditor editor = TrackEditor.Instance;
		Assert.Equal("1_1", editor.name);
		Assert.Equal(2, editor.transform.Find(EnvironmentModel.pivotName).childCount);

		for (int world = 1; world <= 3; world++)
			for (int level = 1; level <= 10; level++) {
				editor.Reset();
				editor.Init(world + "_" + level);
				TrackModel track = editor.Track;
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
		Run(() => User0.lineNumber == 1);
		Assert.Equal("icon-btn-nochange", Find("StartedPanel/RaceButtons/SwitchButton/Sprite").GetComponent<UISprite>().spriteName);

		Ended();
		Assert.Equal(0, Bot.OffRoadCount);
		Assert.Equal(0, Bot.lineNumber);
		Assert.False(Race.PlayerWonThisGame);
		Assert.True(Find("EndedPanel/LosePanel").activeSelf);
		Assert.False(Find("EndedPanel/WinPanel").activeSelf);
		Assert.Equal("20", Find("EndedPanel/LosePanel/Prize/Label").GetComponent<UILabel>().text);
		Assert.Equal(1520, User.getUserMoney());
	}
}
