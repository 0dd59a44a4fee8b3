using System;
using System.Collections.Generic;
using System.IO;
using GameServerStub;
using UnityEngine;
using Xunit;

// Async multiplayer between two players (two data folders) on one stand-in server of the test's own, so that the
// random opponent is the other player: the multiplayer panels of the menu and mp_menu scenes, the races against
// the ghosts (one lap long, through the code's own DebugRaceManager), the server's rules.
public class MultiplayerTests : GameTest, IDisposable
{
	/// <summary>
	/// Each test has its own server, so the two registered players are the only candidates for a
	/// random opponent.
	/// </summary>
	readonly GameServer own = new GameServer();
	readonly string alice = Folder(), bob = Folder();

	public MultiplayerTests()
	{
		// Points the game at the test's own server; Dispose points it back at the shared one.
		Server.serverUri = "http://127.0.0.1:" + own.Start(0) + "/api/";
		http.hasInternetConnection = true;
		// Every race is one lap long.
		DebugRaceManager.Active = true;
		DebugRaceManager.TestLapNum = 1;
	}

	public void Dispose()
	{
		// Leaves neither player's folder current and clears the signed-in player before the next
		// test.
		Be(Folder());
		DebugRaceManager.Active = false;
		Server.serverUri = serverUri;
		// Disposed only after the URI has been restored.
		own.Dispose();
	}

	static string Folder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	// the player of that data folder takes the device: signed out, nothing of the other in memory
	static void Be(string folder, string facebookId = null, string friends = null)
	{
		Environment.SetEnvironmentVariable("GAME_DATA", folder);
		// A null clears the value, so a player without a social account really has none.
		Environment.SetEnvironmentVariable("GAME_FB_ID", facebookId);
		Environment.SetEnvironmentVariable("GAME_FB_FRIENDS", friends);
		PlayerLoop.Reset();
		// the reset took the object that runs EventDispatcherStatic (the game keeps it): a new subscriber makes another
		Action none = delegate {};
		EventDispatcherStatic.OnCustomUpdate += none;
		EventDispatcherStatic.OnCustomUpdate -= none;
		// Without this, the other player's server user would still be held in memory.
		User.CurrentUser = null;
		IP.SocialManager.logout();
	}

	// a named player registered as on its first run
	static int Register(string folder, string name)
	{
		Be(folder);
		// Set before registering, so the server gets the name.
		User.setUserName(name);
		bool done = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage p) { done = true; });
		RunUntil(() => done);
		return User.getUserId();
	}

	// a click, and the requests it starts answered
	static void Tap(string path)
	{
		Click(path);
		Settle();
	}

	static void Settle()
	{
		// Each round gives requests 0.3 s to start, then waits for the wait panel to close; the
		// second round catches requests started by the answers of the first.
		for (int i = 0; i < 2; i++)
		{
			PlayerLoop.Seconds(0.3f);
			RunUntil(() => !WaitPanel.Instance.isVisible);
		}
	}

	// a click that opens the race
	static void Race(string path)
	{
		// Waits for the scene itself instead of a fixed 60 frames.
		UICamera.Click(GameObject.Find(path));
		RunUntil(() => Application.loadedLevelName == "race_scene");
		PlayerLoop.Frames(5);
	}

	static void OpenMultiplayer()
	{
		Open("menu");
		Tap("Menu/Splash/MultiplayerButton");
	}

	static string Modal
	{
		get { return Label("Camera/ModalPanel(Clone)/Modal/Text"); }
	}

	static GameObject HUD(string path)
	{
		// Transform.Find reaches inactive children, unlike GameObject.Find, so activeSelf can be
		// read on hidden panels.
		Transform t = GameObject.Find("UI/HUD").transform.Find(path);
		return t != null ? t.gameObject : null;
	}

	// frames (not paced) until done, at most two minutes of game time
	static void Frames(Func<bool> done)
	{
		for (int i = 0; !done(); i++)
		{
			// 7200 frames at 60 per second is 120 s.
			Assert.True(i < 7200, "timed out");
			PlayerLoop.Frame();
		}
	}

	static AsyncMPRaceManager Manager
	{
		get { return (AsyncMPRaceManager)RaceManager.Instance; }
	}

	// the race opened, from the waiting room to its end, the throttle held from the start or that many frames late;
	// a race that records sends its recording (one second after the end) and its answer comes
	static void Drive(int late = 0)
	{
		Frames(() => RaceManager.IsInstanced() && RaceManager.Instance.Status == RaceManager.gameStatus.waiting);
		UICamera.Click(HUD("WaitingPanel"));
		PlayerLoop.Frame();
		// The power-up panel shows only in some races; when it does, its start button is needed.
		if (HUD("PowerupPanel").activeSelf)
			UICamera.Click(HUD("PowerupPanel/StartButton"));
		Frames(() => RaceManager.Instance.Status == RaceManager.gameStatus.started);
		// the race buttons show a frame after the start
		PlayerLoop.Frames(1 + late);
		UICamera.Press(HUD("StartedPanel/RaceButtons/AccButton"), true);
		Frames(() => RaceManager.Instance.Status == RaceManager.gameStatus.ended);
		// A replay sends nothing, so there is no answer to wait for.
		if (Manager.AsyncMode != AsyncMPRaceManager.asyncMode.replay)
		{
			// Cleared first, so the wait ends on this race's answer and not on an earlier one.
			PanelMPTournament.fromRace = false;
			RunUntil(() => PanelMPTournament.fromRace || ModalPanel.Instance.isVisible);
		}
	}

	static MTournament Tournament(int id)
	{
		MTournament tournament = null;
		Server.GetTournamentById(id, delegate(object r, string j, ResponsePackage p) { tournament = new MTournament((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => tournament != null);
		return tournament;
	}

	// that player's turn in the tournament (a new one against a random opponent when 0), set up as PanelMPTournament opens it
	static int TakeTurn(string folder, int tournament)
	{
		Be(folder);
		if (tournament == 0)
		{
			// The new tournament's ID comes from the answer.
			Server.CreateTournament(-1, false, delegate(object r, string j, ResponsePackage p) { tournament = Convert.ToInt32(((Dictionary<string, object>)r)["ID"]); });
			RunUntil(() => tournament != 0);
		}
		AsyncMPRaceManager.CurrentTournament = Tournament(tournament);
		AsyncMPRaceManager.CurrentGame = null;
		// Only the game whose next turn belongs to this player is loaded; if there is none, the
		// wait below times out.
		foreach (MGame game in AsyncMPRaceManager.CurrentTournament.Games)
			if (game.NextTurn != null && game.NextTurn.ID == User.getUserId())
				Server.GetGameById(game.ID, delegate(object r, string j, ResponsePackage p) { AsyncMPRaceManager.CurrentGame = new MGame((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => AsyncMPRaceManager.CurrentGame != null);
		RaceModesManager.mode = RaceModesManager.RaceModes.AsyncTournament;
		RaceManager.world = 10;
		// A track ID of 1003, for example, gives level 3.
		RaceManager.level = AsyncMPRaceManager.CurrentGame.TrackId % 100;
		return tournament;
	}

	// ... and raced
	static int PlayTurn(string folder, int tournament, int late)
	{
		tournament = TakeTurn(folder, tournament);
		Application.LoadLevel("race_scene");
		Drive(late);
		return tournament;
	}

	// the race opened, started, paused and restarted: it comes back to the power-ups with the same players
	static void Restart()
	{
		Frames(() => RaceManager.IsInstanced() && RaceManager.Instance.Status == RaceManager.gameStatus.waiting);
		UICamera.Click(HUD("WaitingPanel"));
		PlayerLoop.Frame();
		UICamera.Click(HUD("PowerupPanel/StartButton"));
		Frames(() => RaceManager.Instance.Status == RaceManager.gameStatus.started);
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frame();
		Click("UI/HUD/PausedPanel/BgPanel/Buttons/Restart");
		Assert.Equal(RaceManager.gameStatus.powerup, RaceManager.Instance.Status);
		Assert.Same(Manager.UserPlayer, Manager.GetRacePlayerByUserId(User.getUserId()));
	}

	// the race opened (or restarted), left from its pause while the server is out of reach: the player is told, OK goes to the menu
	static void LeaveOutOfReach()
	{
		// After a restart the race waits at the power-ups instead of the waiting room.
		Frames(() => RaceManager.IsInstanced() && (RaceManager.Instance.Status == RaceManager.gameStatus.waiting || RaceManager.Instance.Status == RaceManager.gameStatus.powerup));
		string uri = Server.serverUri;
		Server.serverUri = "http://127.0.0.1:9/api/";
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frame();
		Click("UI/HUD/PausedPanel/BgPanel/Buttons/Menu");
		// This OK confirms leaving; the one after the error goes to the menu.
		Click("UI/ModalPanel(Clone)/Modal/OkButton");
		RunUntil(() => Label("UI/ModalPanel(Clone)/Modal/Text") == Translate.l("multiplayer.ServerError"));
		// Restored before the last OK, so the menu's requests reach the server again.
		Server.serverUri = uri;
		Click("UI/ModalPanel(Clone)/Modal/OkButton");
		RunUntil(() => Application.loadedLevelName == "menu");
	}

	// a random direct game of the player against another's last race, raced as PanelMPMainDirect opens it
	static void PlayDirect(int late)
	{
		// Be cleared CurrentUser, so it is fetched from the server before the game is created.
		Server.GetUser(delegate(object r, string j, ResponsePackage p) { User.CurrentUser = new MUser((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => User.CurrentUser != null);
		AsyncDirectMPRaceManager.CurrentGame = null;
		Server.CreateDirectGame(0, -1, (int)MultiplayerDifficulty.Medium, delegate(object r, string j, ResponsePackage p) {
			AsyncDirectMPRaceManager.CurrentGame = new MDirectGame((Dictionary<string, object>)r, p.refMapper);
		});
		RunUntil(() => AsyncDirectMPRaceManager.CurrentGame != null);
		RaceModesManager.mode = RaceModesManager.RaceModes.AsyncDirect;
		RaceManager.world = AsyncDirectMPRaceManager.CurrentGame.World;
		RaceManager.level = AsyncDirectMPRaceManager.CurrentGame.TrackId;
		Application.LoadLevel("race_scene");
		Drive(late);
	}

	static List<object> Samples(string recording)
	{
		return (List<object>)((Dictionary<string, object>)IP.Json.Deserialize(recording))["pos"];
	}

	static MUser Other(IEnumerable<MUser> users)
	{
		foreach (MUser user in users)
			if (user.ID != User.getUserId())
				return user;
		// Null when every user is this player.
		return null;
	}

	static MUser Opponent(MDirectGame game)
	{
		return Other(new MUser[] { game.Races[0].User, game.Races[1].User });
	}

	[Fact]
	public void OpeningMultiplayerRegistersThePlayerAsksItsNameAddsItsDeviceAndAStaleHashRegistersAgain()
	{
		// no prize or badge sync here: a stale hash stops them for the rest of the process
		http.hasInternetConnection = false;
		Be(alice);
		// With a push token the device is added; the token is cleared again so that no other test
		// adds one.
		Environment.SetEnvironmentVariable("GAME_GCM_TOKEN", "push-alice");
		try
		{
			Assert.Contains("Device add success", Logged(OpenMultiplayer));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_GCM_TOKEN", null);
		}
		int id = User.getUserId();
		Assert.True(id > 0);
		Assert.Equal(Translate.l("label.selectUsername"), Label("Camera/PromptModal(Clone)/Modal/Text"));
		GameObject.Find("Camera/PromptModal(Clone)/Modal/InputField").GetComponent<UIInput>().value = "Alice";
		Tap("Camera/PromptModal(Clone)/Modal/OkButton");
		Assert.Equal("Alice", User.getUserName());
		// Naming the player keeps its ID.
		Assert.Equal(id, User.getUserId());
		// the back key then leaves the panel that opened the prompt
		Input.Press(KeyCode.Escape);
		Settle();
		Assert.Same(SceneSingleton<TransitionMenu>.Instance.PanelSplash, SceneSingleton<TransitionMenu>.Instance.getCurrentPanel());

		// The server rejects the stale hash, so opening multiplayer registers again with a new ID
		// and hash, and keeps the name.
		User.setUserHash("stale");
		OpenMultiplayer();
		Assert.NotEqual(id, User.getUserId());
		Assert.NotEqual("stale", User.GetUserHash());
		MUser me = null;
		Server.GetUser(delegate(object r, string j, ResponsePackage p) { me = new MUser((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => me != null);
		Assert.Equal("Alice", me.username);
	}

	[Fact]
	public void ATournamentPassesTheTurnRacesTheRecordedGhostAndReplaysTheFinishedGame()
	{
		// Bob is registered first so that he exists as Alice's random opponent.
		Register(bob, "Bob");
		int aliceId = Register(alice, "Alice");
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Assert.Equal("Alice", Label("Menu/MPStats/Tournament/TopCont/User1/Label"));
		Assert.Equal("Bob", Label("Menu/MPStats/Tournament/TopCont/User2/Label"));
		Assert.Equal("0-0", Label("Menu/MPStats/Tournament/TopCont/ScoreCont/Label"));
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		Assert.Equal(RaceModesManager.RaceModes.AsyncTournament, RaceModesManager.mode);
		Assert.Equal(10, RaceManager.world);
		Assert.Equal(AsyncMPRaceManager.CurrentGame.TrackId % 100, RaceManager.level);
		// the first race of a game: alone, recorded, sent
		Drive(30);
		Assert.Single(Manager.Cars);
		Assert.NotNull(Manager.Cars[0].GetComponent<CarPositionRecorder>());
		Assert.Equal(1, AsyncMPRaceManager.CurrentGame.Status);

		Be(bob);
		OpenMultiplayer();
		string row = "Menu/MPMain/Tournaments/ScrollView/Grid/TournamentRow(Clone)";
		Assert.Equal("Alice", Label(row + "/Label"));
		Assert.Equal("game-icon", GameObject.Find(row + "/GeneralIcon").GetComponent<UISprite>().spriteName);
		Tap(row);
		Assert.Equal("Bob", Label("Menu/MPStats/Tournament/TopCont/User1/Label"));
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		// Alice's recording comes back as the ghost Bob races (and beats)
		List<object> samples = Samples(AsyncMPRaceManager.CurrentGame.GetRaceByUserId(aliceId).Data);
		Assert.True(samples.Count >= 2);
		Drive();
		Car ghost = Manager.Cars[1];
		// The ghost plays back every sample Alice recorded.
		Assert.Equal(samples.Count, ghost.GetComponent<CarPositionPlayer>().records[0].Count);
		Assert.NotNull(ghost.GetComponent<AsyncPlayerGhost>());
		Assert.NotNull(Manager.Cars[0].GetComponent<CarPositionRecorder>());
		Assert.True(Manager.PlayerWonThisGame);
		Assert.Equal(2, AsyncMPRaceManager.CurrentGame.Status);
		// the win pays the multiplayer world's credits; no rank points in a tournament
		int money = User.getUserMoney();
		string prize = "UI/HUD/EndedPanel/WinPanel/BgPanel/Prize/Label";
		RunUntil(() => Label(prize) != null);
		// The prize shown is exactly the number of credits added.
		Assert.Equal(money + int.Parse(Label(prize)), User.getUserMoney());
		Assert.Null(Label("UI/HUD/EndedPanel/WinPanel/BgPanel/MultiPlayerChartCont/stars"));

		Be(alice);
		OpenMultiplayer();
		Tap(row);
		string game1 = "Menu/MPStats/Tournament/MainCont/GameRow1";
		Assert.Equal("LOSE", Label(game1 + "/Result1/Label"));
		Assert.Equal("WIN", Label(game1 + "/Result2/Label"));
		Assert.Equal("0-1", Label("Menu/MPStats/Tournament/TopCont/ScoreCont/Label"));
		// the loser starts the next game
		Assert.NotNull(GameObject.Find("Menu/MPStats/Tournament/MainCont/GameRow2"));
		Assert.NotNull(GameObject.Find("Menu/MPStats/Tournament/BottomCont"));

		// the next game abandoned: the tournament is left, the other one wins it; the played game replays both ghosts
		Tap("Menu/MPStats/Tournament/BottomCont/AbortButton");
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal(Translate.l("label.tournament.status.leaved"), Label("Menu/MPStats/Tournament/MainCont/InfoStatus/Label"));
		Race(game1 + "/BtnReplay");
		Drive();
		Assert.Equal(AsyncMPRaceManager.asyncMode.replay, Manager.AsyncMode);
		Assert.NotNull(Manager.Cars[0].GetComponent<CarPositionPlayer>());
		Assert.NotNull(Manager.Cars[1].GetComponent<CarPositionPlayer>());
		Assert.False(Manager.PlayerWonThisGame);
		Be(bob);
		OpenMultiplayer();
		// The player left behind wins the abandoned tournament.
		Assert.Equal("WIN", Label(row + "/GeneralIcon/Label"));
	}

	[Fact]
	public void ARandomDirectGameByDifficultyRacesAGhostForStarsTimesTheMultiplierAndTheListsStatsAndBadgeShowIt()
	{
		Register(alice, "Alice");
		Register(bob, "Bob");
		// Alice's race: her ghost is the opponent
		PlayTurn(alice, 0, 30);

		Be(bob);
		Open("mp_menu");
		Settle();
		Assert.NotNull(GameObject.Find("MPMain/ScrollView/EmptyLabel"));
		Tap("MPMain/NewGameButton");
		// Easy, the first card, multiplies by 3; the third card multiplies by 5.
		Assert.Equal("x3", Label("MPMain/Cards/Card1/MPRaceCard/Texture/Thumb/Bg/BgStar/Star/Points"));
		Assert.Equal("x5", Label("MPMain/Cards/Card3/MPRaceCard/Texture/Thumb/Bg/BgStar/Star/Points"));
		Race("MPMain/Cards/Card1/MPRaceCard");
		MDirectGame game = AsyncDirectMPRaceManager.CurrentGame;
		Assert.Equal(RaceModesManager.RaceModes.AsyncDirect, RaceModesManager.mode);
		Assert.Equal((int)MDirectGame.STATUS.MID, game.Status);
		Assert.True(Samples(game.GetRaceByUserId(Opponent(game).ID).Data).Count >= 2);
		Assert.Equal(10, RaceManager.world);
		// Opening the race already counts one game played.
		Assert.Equal(1, User.getNumMPPlayed());

		// left before racing: the badge counts it, its row resumes it
		NotificationsManager.RequestSyncBadge();
		Open("menu");
		RunUntil(() => NotificationsManager.NumBadge == 1);
		Tap("Menu/Splash/MultiplayerButton");
		string row = "Menu/MPMain/Direct/ScrollView/Grid/DirectGameRow(Clone)";
		Assert.Equal("Alice", Label(row + "/Label"));
		// the Easy card's multiplier, with the first car
		Assert.Equal("x3", Label(row + "/Multiplier/MLabel"));
		Assert.Null(GameObject.Find(row + "/GeneralIcon"));
		Race(row);
		Drive();
		Assert.True(Manager.PlayerWonThisGame);
		// The card's multiplier: 3 stars, for example, give 9 points.
		int points = Manager.starsAssigned * 3;
		Assert.Equal(points, ((AsyncDirectMPRaceManager)Manager).AssignedPoint);
		Assert.Equal("x3", Label("UI/HUD/EndedPanel/WinPanel/BgPanel/MultiPlayerChartCont/Multiplier/MLabel"));

		// the server counts the same points
		OpenMultiplayer();
		// The rank score on the server equals the points the race gave.
		Assert.Equal(points, User.getUserRankScore());
		Tap("Menu/MPMain/StatsButton");
		Assert.Equal("1", Label("Menu/MPStats/Direct/StatsWon/Label"));
		string played = "Menu/MPStats/Direct/RaceHistory/BgPanel/ScrollView/Grid/DirectGameRow(Clone)";
		Assert.Equal("WIN", Label(played + "/GeneralIcon/Label"));
		Race(played);
		Drive();
		Assert.Equal(AsyncMPRaceManager.asyncMode.replay, Manager.AsyncMode);
	}

	[Fact]
	public void TheRankingShowsBothPlayersWithThePrizesAndATournamentPrizeIsPaidOnce()
	{
		Register(alice, "Alice");
		Register(bob, "Bob");
		// Alice wins both games: the tournament and its prize are hers
		int tournament = PlayTurn(alice, 0, 30);
		PlayTurn(bob, tournament, 60);
		PlayTurn(bob, tournament, 60);
		PlayTurn(alice, tournament, 30);
		Assert.True(Manager.PlayerWonThisGame);
		// Bob beats Alice's ghost in a direct game
		Be(bob);
		PlayDirect(0);
		// Medium multiplies by 4.
		int points = Manager.starsAssigned * 4;

		Be(alice);
		NotificationsManager.RequestSyncPrize();
		Open("menu");
		RunUntil(() => GameObject.Find("Camera/ModalPanel(Clone)/Modal/Text") != null);
		Assert.Equal("You won 500 credits!", Modal);
		int money = User.getUserMoney();
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal(money + 500, User.getUserMoney());
		// A second sync pays nothing more.
		NotificationsManager.RequestSyncPrize();
		PlayerLoop.Seconds(1f);
		Assert.Equal(money + 500, User.getUserMoney());

		Tap("Menu/Splash/MultiplayerButton");
		// the won tournament viewed (once the list has come), then a new one left from its panel
		RunUntil(() => Shown("Menu/MPMain/Tournaments/ScrollView/Grid/TournamentRow(Clone)"));
		Tap("Menu/MPMain/Tournaments/ScrollView/Grid/TournamentRow(Clone)");
		Input.Press(KeyCode.Escape);
		Settle();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Tap("Menu/MPStats/Tournament/BottomCont/AbortButton");
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal(Translate.l("label.tournament.status.leaved"), Label("Menu/MPStats/Tournament/MainCont/InfoStatus/Label"));
		Input.Press(KeyCode.Escape);
		Settle();
		Tap("Menu/MPMain/RankingButton");
		Transform grid = GameObject.Find("Menu/MPRanking/Ranking/BgPanel/ScrollView/Grid").transform;
		Assert.Equal(2, grid.childCount);
		// Only Bob has rank points, from the direct game; the tournament gave Alice none.
		Assert.Equal("Bob", grid.GetChild(0).Find("Row/Name").GetComponent<UILabel>().text);
		Assert.Equal(points.ToString(), grid.GetChild(0).Find("Row/Score").GetComponent<UILabel>().text);
		Assert.Equal("Alice", grid.GetChild(1).Find("Row/Name").GetComponent<UILabel>().text);
		Assert.Equal("2°", grid.GetChild(1).Find("Row/Position").GetComponent<UILabel>().text);
		Assert.True(grid.GetChild(1).Find("Row/Me").gameObject.activeSelf);
		Assert.Equal(2, User.getUserRankPosition());
		Assert.Equal("2", Label("Menu/MPRanking/Ranking/BgPanel/Position/Pos"));
		Assert.Equal("5000", Label("Menu/MPRanking/Prizes/GoldPrize/RankPrize/SpriteStamp/Quantity"));
		Assert.Equal("1° - 1°", Label("Menu/MPRanking/Prizes/GoldPrize/RankPrize/SpriteStamp/SpriteLabel/Label"));
		Assert.NotNull(GameObject.Find("Menu/MPRanking/Prizes/BronzePrize/RankPrize/SpriteStamp/Powerups"));
	}

	[Fact]
	public void AGhostWhoseTextureIsGoneStillRacesARestartKeepsItsPlayersAndARaceLeftOutOfTheServersReachIsToldAndGoesToTheMenu()
	{
		int aliceId = Register(alice, "Alice");
		Register(bob, "Bob");
		int tournament = PlayTurn(alice, 0, 30);

		// Bob's turn against Alice's recording of a shared car whose texture is no longer on the drive
		TakeTurn(bob, tournament);
		MRace recorded = AsyncMPRaceManager.CurrentGame.GetRaceByUserId(aliceId);
		Dictionary<string, object> recording = (Dictionary<string, object>)IP.Json.Deserialize(recorded.Data);
		((Dictionary<string, object>)recording["car"])["cT"] = new Uri(Path.Combine(alice, "Cars", "gone_texture.png")).AbsoluteUri;
		recorded.Data = IP.Json.Serialize(recording);
		Application.LoadLevel("race_scene");
		Frames(() => RaceManager.IsInstanced() && RaceManager.Instance.Status == RaceManager.gameStatus.waiting);
		// The ghost is still built without its texture.
		Assert.NotNull(Manager.Cars[1].GetComponent<AsyncPlayerGhost>());
		Assert.Same(Manager.UserPlayer, Manager.GetRacePlayerByUserId(User.getUserId()));
		Restart();
		LeaveOutOfReach();

		// the same in a direct game
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/NewGameButton");
		Race("Menu/MPMain/Direct/Cards/Card1/MPRaceCard");
		Restart();
		LeaveOutOfReach();
	}

	[Fact]
	public void AFriendOnTheServerIsChallengedToRaceItsGhostAndTheOthersAreInvited()
	{
		Register(alice, "Alice");
		Register(bob, "Bob");
		PlayTurn(bob, 0, 30);

		// each one's friends panel puts its social account on the server
		Be(bob, "fb-bob", "fb-alice=Alice");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		// Alice has not yet put her account on the server, so Bob has no friends to show.
		Assert.Equal(0, GameObject.Find("Menu/FBFriends/ScrollView/Grid").transform.childCount);

		Be(alice, "fb-alice", "fb-bob=Bob,fb-carol=Carol");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		string row = "Menu/FBFriends/ScrollView/Grid/FriendsRow(Clone)";
		// Only Bob is on the server; Carol is not listed.
		Assert.Equal(1, GameObject.Find("Menu/FBFriends/ScrollView/Grid").transform.childCount);
		Assert.StartsWith("Bob (", Label(row + "/Label"));
		Assert.Equal("VS", Label(row + "/BtnVs/Label"));
		Assert.Contains("fb-alice asked 2 friends", Logged(() => Tap("Menu/FBFriends/InviteButton")));

		Race(row);
		MDirectGame game = AsyncDirectMPRaceManager.CurrentGame;
		Assert.True(game.Friends);
		Assert.Equal("Bob", Opponent(game).username);
		Drive();
		Assert.True(Manager.PlayerWonThisGame);
		List<object> games = null;
		Server.GetDirectGames(delegate(object r, string j, ResponsePackage p) { games = (List<object>)r; });
		RunUntil(() => games != null);
		// A list entry from the raw answer, read with a fresh ref mapper.
		MDirectGame played = new MDirectGame((Dictionary<string, object>)games[0], new AzureWebApiJsonRefMapper());
		Assert.Equal((int)MDirectGame.STATUS.COMPLETED, played.Status);
		Assert.Equal("Alice", played.Winner.username);
	}

	[Fact]
	public void NoOpponentTooManyOpenMatchesNoFriendsAndARefusedRaceReachTheirMessages()
	{
		// Alice alone on the server: there is nobody to challenge.
		Register(alice, "Alice");
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Assert.Equal(Translate.l("multiplayer.NoUsersToChallenge"), Modal);
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Tap("Menu/MPMain/Direct/NewGameButton");
		Tap("Menu/MPMain/Direct/Cards/Card2/MPRaceCard");
		Assert.Equal(Translate.l("multiplayer.NoUsersToChallenge"), Modal);
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");

		// three open matches are the most without premium
		Register(bob, "Bob");
		Be(alice);
		// Three tournaments against Bob reach the limit, so the fourth is refused.
		for (int i = 0; i < 3; i++)
		{
			bool created = false;
			Server.CreateTournament(-1, false, delegate(object r, string j, ResponsePackage p) { created = true; });
			RunUntil(() => created);
		}
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Assert.Equal(Translate.l("multiplayer.NoPremiumMaxMatch"), Modal);
		Tap("Camera/ModalPanel(Clone)/Modal/CancelButton");

		// the game left on another device while this one races it: the server refuses the race, the race offers to retry
		Tap("Menu/MPMain/Tournaments/ScrollView/Grid/TournamentRow(Clone)");
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		MGame copy = null;
		// A separate copy of the game is aborted, as another device would do it.
		Server.GetGameById(AsyncMPRaceManager.CurrentGame.ID, delegate(object r, string j, ResponsePackage p) { copy = new MGame((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => copy != null);
		bool aborted = false;
		Server.AbortGame(copy, delegate(object r, string j, ResponsePackage p) { aborted = true; });
		RunUntil(() => aborted);
		Drive();
		Assert.Equal(Translate.l("modal.errorServer"), Label("UI/ModalPanel(Clone)/Modal/Text"));

		// An empty friend list reaches its own message.
		Be(alice, "fb-alice", "");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		Assert.Equal(Translate.l("facebook.emptyfriendlist"), Modal);
	}
}
