using System;
using System.Collections.Generic;
using System.IO;
using GameServerStub;
using UnityEngine;
using Xunit;

// Async multiplayer between two players (two data folders) on one stand-in server of the test's own, so that the
// random opponent is the other player: the multiplayer panels of the menu and mp_menu scenes, the server's rules.
public class MultiplayerTests : GameTest, IDisposable
{
	readonly GameServer own = new GameServer();
	readonly string alice = Folder(), bob = Folder();

	public MultiplayerTests()
	{
		Server.serverUri = "http://127.0.0.1:" + own.Start(0) + "/api/";
		http.hasInternetConnection = true;
	}

	public void Dispose()
	{
		Be(Folder());
		Server.serverUri = serverUri;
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
		Environment.SetEnvironmentVariable("GAME_FB_ID", facebookId);
		Environment.SetEnvironmentVariable("GAME_FB_FRIENDS", friends);
		PlayerLoop.Reset();
		// the reset took the object that runs EventDispatcherStatic (the game keeps it): a new subscriber makes another
		Action none = delegate {};
		EventDispatcherStatic.OnCustomUpdate += none;
		EventDispatcherStatic.OnCustomUpdate -= none;
		User.CurrentUser = null;
		IP.SocialManager.logout();
	}

	// a named player registered as on its first run
	static int Register(string folder, string name)
	{
		Be(folder);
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
		for (int i = 0; i < 2; i++)
		{
			PlayerLoop.Seconds(0.3f);
			RunUntil(() => !WaitPanel.Instance.isVisible);
		}
	}

	// a click that opens the race
	static void Race(string path)
	{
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

	static string Logged(Action action)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	[Fact]
	public void OpeningMultiplayerRegistersThePlayerAsksItsNameAddsItsDeviceAndAStaleHashRegistersAgain()
	{
		// no prize or badge sync here: a stale hash stops them for the rest of the process
		http.hasInternetConnection = false;
		Be(alice);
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
		Assert.Equal(id, User.getUserId());

		User.setUserHash("stale");
		OpenMultiplayer();
		Assert.NotEqual(id, User.getUserId());
		Assert.NotEqual("stale", User.GetUserHash());
		MUser me = null;
		Server.GetUser(delegate(object r, string j, ResponsePackage p) { me = new MUser((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => me != null);
		Assert.Equal("Alice", me.username);
	}

	const string Recording = "{\"w\":10,\"l\":3,\"car\":{\"uid\":\"1\",\"cid\":100,\"ov\":\"000\",\"cT\":\"\"},\"pos\":[[0,1,0,0,0,0],[0.1,2,0,0,5,0]]}";

	static MUser Other(IEnumerable<MUser> users)
	{
		foreach (MUser user in users)
			if (user.ID != User.getUserId())
				return user;
		return null;
	}

	// the player's race of AsyncMPRaceManager.CurrentGame as OnRecordingReady sends it at the race's end
	static void SendTournamentRace(bool won)
	{
		MGame game = AsyncMPRaceManager.CurrentGame;
		MTournament tournament = AsyncMPRaceManager.CurrentTournament;
		MUser other = Other(tournament.Users);
		if (game.Status == 0)
		{
			game.Status = 1;
			game.NextTurn = other;
		}
		else
		{
			game.Status = 2;
			game.NextTurn = null;
			game.Winner = won ? tournament.GetUserById(User.getUserId()) : other;
			game.GetRaceByUserId(other.ID).Data = null;
		}
		game.GetRaceByUserId(User.getUserId()).Status = 1;
		game.GetRaceByUserId(User.getUserId()).Data = Recording;
		bool done = false;
		Server.UpdateGame(game, delegate(object r, string j, ResponsePackage p) { done = true; });
		RunUntil(() => done);
		PanelMPTournament.fromRace = true;
	}

	// the player's race of AsyncDirectMPRaceManager.CurrentGame as OnRecordingReady sends it, with PlayerWon's points
	static void SendDirectRace(int stars)
	{
		MDirectGame game = AsyncDirectMPRaceManager.CurrentGame;
		MUser other = null;
		foreach (MDirectRace race in game.Races)
			if (race.User.ID != User.getUserId())
				other = race.User;
		game.Status = (int)MDirectGame.STATUS.COMPLETED;
		game.Winner = stars > 0 ? game.GetUserById(User.getUserId()) : other;
		game.Points = stars;
		MDirectRace mine = game.GetRaceByUserId(User.getUserId());
		mine.Status = (int)MDirectRace.STATUS.COMPLETED;
		mine.CarLevel = User.CurrentCarShop.carLevel;
		mine.Data = Recording;
		game.GetRaceByUserId(other.ID).Data = null;
		bool done = false;
		Server.UpdateDirectGame(game, delegate(object r, string j, ResponsePackage p) { done = true; });
		RunUntil(() => done);
	}

	static MTournament Tournament(int id)
	{
		MTournament tournament = null;
		Server.GetTournamentById(id, delegate(object r, string j, ResponsePackage p) { tournament = new MTournament((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => tournament != null);
		return tournament;
	}

	// that player's turn in the tournament (a new one against a random opponent when 0): raced and sent
	static int PlayTurn(string folder, int tournament, bool won)
	{
		Be(folder);
		if (tournament == 0)
		{
			Server.CreateTournament(-1, false, delegate(object r, string j, ResponsePackage p) { tournament = Convert.ToInt32(((Dictionary<string, object>)r)["ID"]); });
			RunUntil(() => tournament != 0);
		}
		AsyncMPRaceManager.CurrentTournament = Tournament(tournament);
		AsyncMPRaceManager.CurrentGame = null;
		foreach (MGame game in AsyncMPRaceManager.CurrentTournament.Games)
			if (game.NextTurn != null && game.NextTurn.ID == User.getUserId())
				Server.GetGameById(game.ID, delegate(object r, string j, ResponsePackage p) { AsyncMPRaceManager.CurrentGame = new MGame((Dictionary<string, object>)r, p.refMapper); });
		RunUntil(() => AsyncMPRaceManager.CurrentGame != null);
		SendTournamentRace(won);
		return tournament;
	}

	[Fact]
	public void ATournamentPassesTheTurnHandsOnTheRecordingAndReplaysTheFinishedGame()
	{
		Register(bob, "Bob");
		Register(alice, "Alice");
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Assert.Equal("Alice", Label("Menu/MPStats/Tournament/TopCont/User1/Label"));
		Assert.Equal("Bob", Label("Menu/MPStats/Tournament/TopCont/User2/Label"));
		Assert.Equal("0-0", Label("Menu/MPStats/Tournament/TopCont/ScoreCont/Label"));
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		Assert.Equal(RaceModesManager.RaceModes.AsyncTournament, RaceModesManager.mode);
		Assert.Equal(10, RaceManager.world);
		Assert.Equal(AsyncMPRaceManager.CurrentGame.TrackId % 100, RaceManager.level);
		Assert.Equal(0, AsyncMPRaceManager.CurrentGame.Status);
		SendTournamentRace(false);

		Be(bob);
		OpenMultiplayer();
		string row = "Menu/MPMain/Tournaments/ScrollView/Grid/TournamentRow(Clone)";
		Assert.Equal("Alice", Label(row + "/Label"));
		Assert.Equal("game-icon", GameObject.Find(row + "/GeneralIcon").GetComponent<UISprite>().spriteName);
		Tap(row);
		Assert.Equal("Bob", Label("Menu/MPStats/Tournament/TopCont/User1/Label"));
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		Assert.Equal(1, AsyncMPRaceManager.CurrentGame.Status);
		Assert.Equal(Recording, AsyncMPRaceManager.CurrentGame.GetRaceByUserId(Other(AsyncMPRaceManager.CurrentTournament.Users).ID).Data);
		SendTournamentRace(true);

		Be(alice);
		OpenMultiplayer();
		Tap(row);
		string game1 = "Menu/MPStats/Tournament/MainCont/GameRow1";
		Assert.Equal("LOSE", Label(game1 + "/Result1/Label"));
		Assert.Equal("WIN", Label(game1 + "/Result2/Label"));
		Assert.Equal("0-1", Label("Menu/MPStats/Tournament/TopCont/ScoreCont/Label"));
		// the loser starts the next game
		Assert.True(GameObject.Find("Menu/MPStats/Tournament/MainCont/GameRow2").activeSelf);
		Assert.True(GameObject.Find("Menu/MPStats/Tournament/BottomCont").activeSelf);
		// the next game abandoned: the tournament is left, the other one wins it; the played game replays
		Tap("Menu/MPStats/Tournament/BottomCont/AbortButton");
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal(Translate.l("label.tournament.status.leaved"), Label("Menu/MPStats/Tournament/MainCont/InfoStatus/Label"));
		Race(game1 + "/BtnReplay");
		Assert.Equal(2, AsyncMPRaceManager.CurrentGame.Status);
		foreach (MRace race in AsyncMPRaceManager.CurrentGame.Races)
			Assert.Equal(Recording, race.Data);
		Be(bob);
		OpenMultiplayer();
		Assert.Equal("WIN", Label(row + "/GeneralIcon/Label"));
	}

	[Fact]
	public void ARandomDirectGameByDifficultyRacesAGhostAndTheListsTheStatsAndTheBadgeShowIt()
	{
		// Alice's tournament race: her ghost is the opponent
		Register(alice, "Alice");
		Register(bob, "Bob");
		Be(alice);
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Race("Menu/MPStats/Tournament/BottomCont/PlayButton");
		SendTournamentRace(false);

		Be(bob);
		Open("mp_menu");
		Settle();
		Assert.True(GameObject.Find("MPMain/ScrollView/EmptyLabel").activeSelf);
		Tap("MPMain/NewGameButton");
		Assert.Equal("x3", Label("MPMain/Cards/Card1/MPRaceCard/Texture/Thumb/Bg/BgStar/Star/Points"));
		Assert.Equal("x5", Label("MPMain/Cards/Card3/MPRaceCard/Texture/Thumb/Bg/BgStar/Star/Points"));
		Race("MPMain/Cards/Card3/MPRaceCard");
		MDirectGame game = AsyncDirectMPRaceManager.CurrentGame;
		Assert.Equal(RaceModesManager.RaceModes.AsyncDirect, RaceModesManager.mode);
		Assert.Equal((int)MDirectGame.STATUS.MID, game.Status);
		Assert.Equal(Recording, game.GetRaceByUserId(Other(new MUser[] { game.Races[0].User, game.Races[1].User }).ID).Data);
		Assert.Equal(10, RaceManager.world);
		Assert.Equal(3, RaceManager.level);
		Assert.Equal(1, User.getNumMPPlayed());

		// not raced yet: the badge counts it, a row plays it
		NotificationsManager.RequestSyncBadge();
		Open("menu");
		RunUntil(() => NotificationsManager.NumBadge == 1);
		Tap("Menu/Splash/MultiplayerButton");
		string row = "Menu/MPMain/Direct/ScrollView/Grid/DirectGameRow(Clone)";
		Assert.Equal("Alice", Label(row + "/Label"));
		Assert.Equal("x4", Label(row + "/Multiplier/MLabel"));
		Assert.Null(GameObject.Find(row + "/GeneralIcon"));
		Race(row);
		SendDirectRace(2);

		// two stars at x4
		OpenMultiplayer();
		Assert.Equal(8, User.getUserRankScore());
		Tap("Menu/MPMain/StatsButton");
		Assert.Equal("1", Label("Menu/MPStats/Direct/StatsWon/Label"));
		Assert.Equal("WIN", Label("Menu/MPStats/Direct/RaceHistory/BgPanel/ScrollView/Grid/DirectGameRow(Clone)/GeneralIcon/Label"));
		Race("Menu/MPStats/Direct/RaceHistory/BgPanel/ScrollView/Grid/DirectGameRow(Clone)");
		Assert.Equal((int)MDirectGame.STATUS.COMPLETED, AsyncDirectMPRaceManager.CurrentGame.Status);
	}

	[Fact]
	public void TheRankingShowsBothPlayersWithThePrizesAndATournamentPrizeIsPaidOnce()
	{
		Register(alice, "Alice");
		Register(bob, "Bob");
		// Alice wins two games of two: the tournament and its prize are hers
		int tournament = PlayTurn(alice, 0, false);
		PlayTurn(bob, tournament, false);
		PlayTurn(bob, tournament, false);
		PlayTurn(alice, tournament, true);
		// Bob wins a direct game against Alice's ghost with three stars (x4)
		Be(bob);
		bool created = false;
		Server.CreateDirectGame(0, -1, (int)MultiplayerDifficulty.Medium, delegate(object r, string j, ResponsePackage p) {
			AsyncDirectMPRaceManager.CurrentGame = new MDirectGame((Dictionary<string, object>)r, p.refMapper);
			created = true;
		});
		RunUntil(() => created);
		SendDirectRace(3);

		Be(alice);
		NotificationsManager.RequestSyncPrize();
		Open("menu");
		RunUntil(() => GameObject.Find("Camera/ModalPanel(Clone)/Modal/Text") != null);
		Assert.Equal("You won 500 credits!", Modal);
		Tap("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal(2000, User.getUserMoney());
		NotificationsManager.RequestSyncPrize();
		PlayerLoop.Seconds(1f);
		Assert.Equal(2000, User.getUserMoney());

		Tap("Menu/Splash/MultiplayerButton");
		Tap("Menu/MPMain/RankingButton");
		string rows = "Menu/MPRanking/Ranking/BgPanel/ScrollView/Grid";
		Transform grid = GameObject.Find(rows).transform;
		Assert.Equal(2, grid.childCount);
		Assert.Equal("Bob", grid.GetChild(0).Find("Row/Name").GetComponent<UILabel>().text);
		Assert.Equal("12", grid.GetChild(0).Find("Row/Score").GetComponent<UILabel>().text);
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
	public void AFriendOnTheServerIsChallengedToRaceItsGhostAndTheOthersAreInvited()
	{
		Register(alice, "Alice");
		Register(bob, "Bob");
		PlayTurn(bob, 0, false);

		// each one's friends panel puts its social account on the server
		Be(bob, "fb-bob", "fb-alice=Alice");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		Assert.Equal(0, GameObject.Find("Menu/FBFriends/ScrollView/Grid").transform.childCount);

		Be(alice, "fb-alice", "fb-bob=Bob,fb-carol=Carol");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		string row = "Menu/FBFriends/ScrollView/Grid/FriendsRow(Clone)";
		Assert.Equal(1, GameObject.Find("Menu/FBFriends/ScrollView/Grid").transform.childCount);
		Assert.StartsWith("Bob (", Label(row + "/Label"));
		Assert.Equal("VS", Label(row + "/BtnVs/Label"));
		Assert.Contains("fb-alice asked 2 friends", Logged(() => Tap("Menu/FBFriends/InviteButton")));

		Race(row);
		MDirectGame game = AsyncDirectMPRaceManager.CurrentGame;
		Assert.True(game.Friends);
		Assert.Equal((int)MDirectGame.STATUS.MID, game.Status);
		Assert.Equal("Bob", Other(new MUser[] { game.Races[0].User, game.Races[1].User }).username);
		Assert.Equal(Recording, game.GetRaceByUserId(Other(new MUser[] { game.Races[0].User, game.Races[1].User }).ID).Data);
	}

	[Fact]
	public void NoOpponentTooManyOpenMatchesAndNoFriendsReachTheirMessages()
	{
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
		for (int i = 0; i < 3; i++)
			PlayTurn(alice, 0, false);
		OpenMultiplayer();
		Tap("Menu/MPMain/Tournaments/NewButton");
		Assert.Equal(Translate.l("multiplayer.NoPremiumMaxMatch"), Modal);

		Be(alice, "fb-alice", "");
		OpenMultiplayer();
		Tap("Menu/MPMain/Direct/FriendsButton");
		Assert.Equal(Translate.l("facebook.emptyfriendlist"), Modal);
	}
}
