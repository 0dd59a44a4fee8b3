/*
 * Tests the split-screen race. The constructor sets static race settings, loads race_split, waits
 * for a RaceManagerSplit in the waiting state and taps through the waiting and power-up panels.
 * Run steps frames one at a time under an assertion cap, Find resolves paths under UI/HUD, and Tap
 * clicks a HUD object and steps one frame. The tests then wait for a race status, work one
 * player's controls and check the cars, the HUD and RaceManager's statics.
 */
using System;
using UnityEngine;
using Xunit;

// The split-screen race (race_split as the host opens it): world 1 level 1 first, one lap through the code's own DebugRaceManager.
// Player 1's buttons are RaceButtons/<name>, player 2's RaceButtons/<name>L.
public class SplitTests : GameTest
{
	public SplitTests()
	{
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
		DebugRaceManager.Active = true;
		DebugRaceManager.TestLapNum = 1;
		RaceManager.world = 1;
		RaceManager.level = 1;
		Application.LoadLevel("race_split");
		// The scene loads over several frames, so this waits for both the instance and its status.
		Run(() => RaceManagerSplit.IsInstanced() && Race.Status == RaceManager.gameStatus.waiting);
		Tap("WaitingPanel");
		Tap("PowerupPanel/StartButton");
	}

	static RaceManagerSplit Race { get { return RaceManagerSplit.Instance; } }

	// frames (not paced) until done, at most a minute of game time
	static void Run(Func<bool> done)
	{
		for (int i = 0; !done(); i++) {
			Assert.True(i < 3600, "timed out");
			PlayerLoop.Frame();
		}
	}

	static GameObject Find(string path)
	{
		return GameObject.Find("UI/HUD/" + path);
	}

	static void Tap(string path)
	{
		UICamera.Click(Find(path));
		PlayerLoop.Frame();
	}

	[Fact]
	public void PlayerTwoAloneOverTheLineEndsTheRaceAsItsWinnerAndARestartPicksALevelOfWorldTen()
	{
		Car user = Race.GetCurrentUserCar(), other = Race.GetOtherUserCar();
		Assert.InRange(user.PrefabId, 300, 310);
		Assert.InRange(other.PrefabId, 300, 310);
		Run(() => Race.Status == RaceManager.gameStatus.started);
		// One more frame lets the HUD react to the status change.
		PlayerLoop.Frame();
		// The press is never released, so player 2's car keeps accelerating while player 1 stays
		// still.
		UICamera.Press(Find("StartedPanel/RaceButtons/AccButtonL"), true);
		Run(() => Race.Status == RaceManager.gameStatus.ended);
		PlayerLoop.Frame();

		Assert.Same(other, Race.FirstCarFinish);
		Assert.Equal(1, other.NumLaps);
		// still on the grid
		Assert.Equal(-1, user.NumLaps);
		Assert.False(Race.PlayerWonThisGame);
		Assert.True(Find("EndedPanel/LosePanel").activeSelf);
		Assert.Same(other.transform, GameObject.Find("Cameras/Ended/ToggleContainer/EndCamera").GetComponent<CameraMover>().target);

		Tap("EndedPanel/LosePanel/Buttons/Retry");
		// Retry after this loss moves to world 10 with a level from 1 to 9 and loads the track
		// file named world_level.
		Assert.Equal(10, RaceManager.world);
		Assert.InRange(RaceManager.level, 1, 9);
		Assert.Equal("10_" + RaceManager.level, TrackEditor.Instance.FileName);
		Assert.Equal(RaceManager.gameStatus.waiting, Race.Status);
	}

	[Fact]
	public void PlayerTwosLastMissileEmptiesItsOwnButtonAndWarnsNoHudOfAnEarlierRace()
	{
		Run(() => Race.Status == RaceManager.gameStatus.started);
		PlayerLoop.Frame();
		UISprite left = Find("StartedPanel/MissileAim").GetComponent<UISprite>();
		RaceManagerSplit earlier = Race;
		Application.LoadLevel("race_split");
		// Waiting for a new instance makes sure the first race's objects are gone; left still
		// refers to that race's aim sprite, which must stay disabled.
		Run(() => Race != earlier && Race.Status == RaceManager.gameStatus.waiting);
		Tap("WaitingPanel");
		Tap("PowerupPanel/StartButton");
		Run(() => Race.Status == RaceManager.gameStatus.started);
		PlayerLoop.Frame();

		// each player starts with one missile: player 2 fires it, player 1's HUD warns
		Tap("StartedPanel/RaceButtons/PowerUpContainerL/powerupbutton1");
		Assert.True(Find("StartedPanel/MissileAim").GetComponent<UISprite>().enabled);
		Assert.False(left.enabled);
		Run(() => Race.OtherPlayer.powerUps[0].powerup.HasFinished);
		PlayerLoop.Frame();
		// Firing the only missile leaves player 2's button showing "+" with no icon, while player
		// 1 still has one.
		Assert.Equal("+", Find("StartedPanel/RaceButtons/PowerUpContainerL/powerupbutton1/number/Label").GetComponent<UILabel>().text);
		Assert.Null(Find("StartedPanel/RaceButtons/PowerUpContainerL/powerupbutton1/pUpBtn/icon"));
		Assert.Equal("1", Find("StartedPanel/RaceButtons/PowerUpContainer/powerupbutton1/number/Label").GetComponent<UILabel>().text);
	}

	[Fact]
	public void BothPlayersInputsReachTheirCarsOnlyOnceTheRaceRuns()
	{
		Run(() => Race.Status == RaceManager.gameStatus.starting);
		PlayerLoop.Frame();
		// what the throttle buttons call, held through the countdown
		TouchInputControllerSplit.Instance.OnAccInputDown();
		TouchInputControllerSplit.Instance.OnAccInputDownOther();
		PlayerLoop.Frames(60);
		// Input held during the countdown does not reach the cars.
		Assert.False(Race.GetCurrentUserCar().AccInput);
		Assert.False(Race.GetOtherUserCar().AccInput);
		Run(() => Race.Status == RaceManager.gameStatus.started);
		PlayerLoop.Frame();
		// Once the race runs, the held input reaches both cars with no new press.
		Assert.True(Race.GetCurrentUserCar().AccInput);
		Assert.True(Race.GetOtherUserCar().AccInput);
	}
}
