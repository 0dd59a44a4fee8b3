// Stand-in for the game's REST server: the endpoints Server.cs and http.cs call, in memory, on 127.0.0.1, in ResponsePackage's envelope.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServerStub
{
	public class GameServer : IDisposable
	{
		// ResponsePackage.ErrorTypes
		const int USER_LOGIN_EXIST = 1, USER_INPUT_FRIENDS_LIST_EMPTY = 3, USER_NOT_AUTHORIZED = 6, USER_MAX_MULTIPLAYER_MATCH = 7,
			TOURNAMENT_NEW_WRONG_PARAMETERS = 8, TOURNAMENT_NEW_NO_USER_CHALLANGE = 9, GENERIC_ERROR = 10, BETA_USER_REWARDED = 11;
		// Game and race states (MGame/MRace; MDirectGame.STATUS/MDirectRace.STATUS use the same numbers)
		const int NEW = 0, MID = 1, DONE = 2, ABORTED = -1, RACED = 1;
		const int MaxFreeMatches = 3;		// open matches of a user without premium
		const int TournamentPrize = 500;	// credits for the winner of a tournament, as a prize
		const int TopRanks = 10;

		// No store to check a receipt against: purchase/verify accepts none unless a test sets this
		public bool VerifyPurchases;

		class Player
		{
			public int ID, RankPoints, Won, Played;
			public string Pwd, Name;
			public bool IsPremium;
			public List<Account> Accounts = new List<Account>();
			public UserData Data;
			public Ghost Ghost;
		}
		class Account { public int ID, Type; public string Token, Email; }
		class UserData { public int ID, Version; public string Data; public DateTime Date; }
		// A user's last recorded race: what a direct game puts against an opponent
		class Ghost { public string Data; public int World, Level, CarLevel; }
		class Race { public Player User; public int Status, CarLevel; public string Data; }
		class Tournament { public int ID, Status; public bool Friends; public Player Challenger, Opponent, Winner; public List<Game> Games = new List<Game>(); }
		class Game { public int ID, Status, TrackId; public Player NextTurn, Winner; public Race[] Races; public Tournament Tournament; }
		class DirectGame { public long ID; public int Status, TrackId, World, Points; public bool Friends; public Player Winner; public Race[] Races; }
		class Prize { public int ID; public Player User; public Dictionary<string, object> Data; }

		readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
		readonly List<Tournament> tournaments = new List<Tournament>();
		readonly Dictionary<int, Game> games = new Dictionary<int, Game>();
		readonly Dictionary<long, DirectGame> directGames = new Dictionary<long, DirectGame>();
		readonly List<Prize> prizes = new List<Prize>();
		readonly Dictionary<string, Dictionary<string, object>> shortUrls = new Dictionary<string, Dictionary<string, object>>();
		readonly Dictionary<string, Dictionary<string, object>> devices = new Dictionary<string, Dictionary<string, object>>();
		readonly Random random = new Random();
		readonly object gate = new object();
		int lastId;
		HttpListener listener;
		// The users of the answer being built: one repeated in it goes out as a $ref, as Json.NET sends it
		Dictionary<Player, Dictionary<string, object>> userViews;

		// Listens on 127.0.0.1:port (0: a free port) and returns the port
		public int Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(Serve);
			return port;
		}

		public void Stop()
		{
			if (listener != null && listener.IsListening)
				listener.Close();
		}

		public void Dispose() { Stop(); }

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				Handle(context);
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			string text;
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				Dictionary<string, object> answer;
				lock (gate)
				{
					userViews = new Dictionary<Player, Dictionary<string, object>>();
					answer = Answer(context.Request, Parse(body));
				}
				if (answer == null)
				{
					response.StatusCode = 404;
					text = "Not found";
				}
				else
				{
					text = JsonSerializer.Serialize(WithReferences(answer, new Dictionary<object, string>(ReferenceEqualityComparer.Instance)));
					response.ContentType = "application/json; charset=utf-8";
				}
			}
			catch (Exception e)
			{
				response.StatusCode = 500;
				text = e.Message;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		// Routes on the path under an optional "api/", case-insensitively; every call comes with a body, so the method is not looked at
		Dictionary<string, object> Answer(HttpListenerRequest request, object body)
		{
			List<string> path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
			if (path.Count > 0 && path[0].Equals("api", StringComparison.OrdinalIgnoreCase))
				path.RemoveAt(0);
			if (path.Count == 0)
				return Ok(null);	// http.TestConnection
			string route = (path[0] + "/" + (path.Count > 1 ? path[1] : "")).ToLowerInvariant();
			string arg = path.Count > 2 ? path[2] : null;
			NameValueCollection query = request.QueryString;
			Dictionary<string, object> dict = body as Dictionary<string, object>;
			Player me = Authorized(request.Headers["Authorization"]);

			if (route == "user/new")
				return NewUser(me, dict);
			if (route == "prize/add")
				return AddPrize(Int(query["uid"]), dict);
			if (route == "shorturl/getbyhash")
				return shortUrls.ContainsKey(arg ?? "") ? Ok(shortUrls[arg]) : Error(GENERIC_ERROR, "Unknown short url");
			if (me == null)
				return Error(USER_NOT_AUTHORIZED, "403 Forbidden: user not authorized");

			switch (route)
			{
				case "user/get":
					Player user;
					return players.TryGetValue(Int(arg), out user) ? Ok(UserView(user)) : Error(GENERIC_ERROR, "Unknown user");
				case "user/update":
					UpdatePlayer(me, dict);
					return Ok(UserView(me));
				case "useraccount/add": return AddAccount(me, dict, false);
				case "useraccount/sub": return AddAccount(me, dict, true);
				case "user/candel": return DeleteCandidate(me, Int(query["relocate"]));
				case "device/add":
					dict["UserId"] = me.ID;
					devices[Str(dict, "deviceId")] = dict;
					return Ok(null);
				case "user/friends": return Friends(Int(query["type"]), body as List<object>);
				case "tournament/new": return NewTournament(me, Int(arg ?? "-1"), string.Equals(query["friends"], "true", StringComparison.OrdinalIgnoreCase));
				case "tournament/getall":
					return Ok(tournaments.Where(t => t.Challenger == me || t.Opponent == me).Reverse().Select(t => (object)TournamentView(t)).ToList());
				case "tournament/get":
					Tournament tournament = tournaments.Find(t => t.ID == Int(arg));
					return tournament != null ? Ok(TournamentView(tournament)) : Error(GENERIC_ERROR, "Unknown tournament");
				case "game/get":
					Game game;
					return games.TryGetValue(Int(arg), out game) && RaceOf(game.Races, me) != null ? Ok(GameView(game, true)) : Error(GENERIC_ERROR, "Unknown game");
				case "game/update": return UpdateGame(me, dict);
				case "game/count":
					return Ok(games.Values.Count(g => (g.Status == NEW || g.Status == MID) && g.NextTurn == me));
				case "prize/getall":
					return Ok(prizes.Where(p => p.User == me).Select(p => (object)PrizeView(p, false)).ToList());
				case "prize/consume": return ConsumePrizes(me, body as List<object>);
				case "purchase/verify": return Ok(VerifyPurchases);
				case "shorturl/add":
					shortUrls[Str(dict, "hash")] = new Dictionary<string, object> { { "qrcode", Str(dict, "qrcode") }, { "url", Str(dict, "url") } };
					return Ok(null);
				case "directgame/new": return NewDirectGame(me, Int(query["type"]), Int(query["uid"]), Int(query["carLevel"]));
				case "directgame/update": return UpdateDirectGame(me, dict);
				case "directgame/getall":
					return Ok(DirectGamesOf(me).Where(g => g.Status != ABORTED).Select(g => (object)DirectGameView(g, false)).ToList());
				case "directgame/stats":
					return Ok(DirectGamesOf(me).Where(g => g.Status == DONE).Select(g => (object)DirectGameView(g, false)).ToList());
				case "directgame/count":
					return Ok(DirectGamesOf(me).Count(g => g.Status == MID && RaceOf(g.Races, me).Status == NEW));
				case "directgame/get":
				case "directgame/play":
				case "directgame/abort":
					DirectGame direct;
					if (!directGames.TryGetValue(Int(arg), out direct) || RaceOf(direct.Races, me) == null)
						return Error(GENERIC_ERROR, "Unknown game");
					if (route == "directgame/get")
						return Ok(DirectGameView(direct, true));
					if (direct.Status != MID || RaceOf(direct.Races, me).Status != NEW)
						return Error(GENERIC_ERROR, "Not your turn");
					if (route == "directgame/play")
						return Ok(DirectGameView(direct, true));
					direct.Status = ABORTED;
					RaceOf(direct.Races, me).Status = ABORTED;
					return Ok(null);
				case "ranks/all": return Ranks(me);
				case "ranks/deltatime":
					// seconds to the end of the ranking week (Monday 00:00 UTC)
					DateTime now = DateTime.UtcNow;
					return Ok((int)(now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7) - now).TotalSeconds);
			}
			return null;
		}

		Player Authorized(string header)
		{
			if (header == null || !header.StartsWith("Basic "))
				return null;
			string[] credentials;
			try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':'); }
			catch (FormatException) { return null; }
			int id;
			Player player;
			if (credentials.Length == 2 && int.TryParse(credentials[0], out id) && players.TryGetValue(id, out player) && player.Pwd == credentials[1])
				return player;
			return null;
		}

		#region Users
		// A caller already registered is updated, anyone else gets a new user
		Dictionary<string, object> NewUser(Player me, Dictionary<string, object> body)
		{
			if (me == null)
			{
				me = new Player { ID = ++lastId, Pwd = Guid.NewGuid().ToString("N"), Name = "UserName" };
				players[me.ID] = me;
			}
			UpdatePlayer(me, body);
			Dictionary<string, object> view = UserView(me);
			view["_pwd"] = me.Pwd;
			return Ok(view);
		}

		void UpdatePlayer(Player player, Dictionary<string, object> body)
		{
			if (Str(body, "username") != null)
				player.Name = Str(body, "username");
			if (Get(body, "IsPremium") != null)
				player.IsPremium = Convert.ToBoolean(Get(body, "IsPremium"));
			Dictionary<string, object> data = Get(body, "UserData") as Dictionary<string, object>;
			if (data != null)
			{
				if (player.Data == null)
					player.Data = new UserData { ID = ++lastId };
				player.Data.Data = Str(data, "Data");
				player.Data.Version++;
				player.Data.Date = DateTime.UtcNow;
			}
		}

		// add: links the account to the caller, or answers with the data of the user it belongs to; sub: moves it to the caller
		Dictionary<string, object> AddAccount(Player me, Dictionary<string, object> body, bool take)
		{
			int type = Int(Get(body, "Type"));
			string token = Str(body, "Token");
			if (string.IsNullOrEmpty(token))
				return Error(GENERIC_ERROR, "No account");
			Player owner = players.Values.FirstOrDefault(p => p.Accounts.Any(a => a.Type == type && a.Token == token));
			if (owner != null && owner != me && !take)
				return Error(USER_LOGIN_EXIST, "Account of another user", new Dictionary<string, object> { { "UserData", UserDataView(owner) } });
			if (owner != me)
			{
				if (owner != null)
					owner.Accounts.RemoveAll(a => a.Type == type && a.Token == token);
				me.Accounts.Add(new Account { ID = ++lastId, Type = type, Token = token, Email = Str(body, "Email") });
			}
			return Ok(null, prizes.Any(p => p.User == me) ? BETA_USER_REWARDED : 0);
		}

		// The caller gives up its user for another one (an account it linked belongs to it): what it had goes there
		Dictionary<string, object> DeleteCandidate(Player me, int relocate)
		{
			Player target;
			if (!players.TryGetValue(relocate, out target) || target == me)
				return Error(GENERIC_ERROR, "Unknown user");
			target.Accounts.AddRange(me.Accounts.Where(a => !target.Accounts.Any(b => b.Type == a.Type && b.Token == a.Token)));
			foreach (Dictionary<string, object> device in devices.Values.Where(d => Int(d["UserId"]) == me.ID))
				device["UserId"] = target.ID;
			foreach (Prize prize in prizes.Where(p => p.User == me))
				prize.User = target;
			players.Remove(me.ID);
			return Ok(null);
		}

		Dictionary<string, object> Friends(int type, List<object> ids)
		{
			if (ids == null || ids.Count == 0)
				return Error(USER_INPUT_FRIENDS_LIST_EMPTY, "Empty friend list");
			return Ok(players.Values.Where(p => p.Accounts.Any(a => a.Type == type && ids.Contains(a.Token))).Select(p => (object)UserView(p)).ToList());
		}
		#endregion

		#region Tournaments
		Dictionary<string, object> NewTournament(Player me, int opponentId, bool friends)
		{
			if (!me.IsPremium && OpenMatches(me) >= MaxFreeMatches)
				return Error(USER_MAX_MULTIPLAYER_MATCH, "Too many open matches");
			Player opponent;
			if (opponentId == -1)
			{
				List<Player> others = players.Values.Where(p => p != me).ToList();
				if (others.Count == 0)
					return Error(TOURNAMENT_NEW_NO_USER_CHALLANGE, "No user to challenge");
				opponent = others[random.Next(others.Count)];
			}
			else if (!players.TryGetValue(opponentId, out opponent) || opponent == me)
				return Error(TOURNAMENT_NEW_WRONG_PARAMETERS, "Unknown opponent");
			Tournament tournament = new Tournament { ID = ++lastId, Friends = friends, Challenger = me, Opponent = opponent };
			tournaments.Add(tournament);
			NextGame(tournament, me);
			return Ok(TournamentView(tournament));
		}

		// Tracks are those of world 10 (MP), levels 1-9; the client decodes TrackId as (world - 9) * 100 + level
		void NextGame(Tournament tournament, Player first)
		{
			Game game = new Game { ID = ++lastId, TrackId = 100 + random.Next(1, 10), NextTurn = first, Tournament = tournament,
				Races = new[] { new Race { User = tournament.Challenger }, new Race { User = tournament.Opponent } } };
			tournament.Games.Add(game);
			games[game.ID] = game;
		}

		// The caller's race of the game; the other one is kept as the server has it (the client sends its Data null)
		Dictionary<string, object> UpdateGame(Player me, Dictionary<string, object> body)
		{
			Game game;
			if (!games.TryGetValue(Int(Get(body, "ID")), out game) || RaceOf(game.Races, me) == null)
				return Error(GENERIC_ERROR, "Unknown game");
			Tournament tournament = game.Tournament;
			Race mine = RaceOf(game.Races, me), other = game.Races.First(r => r != mine);
			if (tournament.Status != NEW || game.Status == DONE || game.Status == ABORTED)
				return Error(GENERIC_ERROR, "Game over");

			if (Int(Get(body, "Status")) == ABORTED)
			{
				game.Status = mine.Status = ABORTED;
				game.NextTurn = null;
				EndTournament(tournament, ABORTED, other.User);
				return Ok(TournamentView(tournament));
			}
			if (game.NextTurn != me)
				return Error(GENERIC_ERROR, "Not your turn");

			Dictionary<string, object> sent = SentRace(body, me, "UserId");
			mine.Status = RACED;
			mine.Data = Str(sent, "Data");
			SetGhost(me, mine.Data, 0);
			if (other.Status != RACED)
			{
				game.Status = MID;
				game.NextTurn = other.User;
				return Ok(TournamentView(tournament));
			}

			game.Status = DONE;
			game.NextTurn = null;
			game.Winner = WinnerOf(body, other.User, me);
			int myWins = tournament.Games.Count(g => g.Winner == me), otherWins = tournament.Games.Count(g => g.Winner == other.User);
			if (myWins == 2 || otherWins == 2 || tournament.Games.Count == 3)
				EndTournament(tournament, DONE, myWins > otherWins ? me : other.User);
			else
				NextGame(tournament, game.Winner == me ? other.User : me);
			return Ok(TournamentView(tournament));
		}

		void EndTournament(Tournament tournament, int status, Player winner)
		{
			tournament.Status = status;
			tournament.Winner = winner;
			tournament.Challenger.Played++;
			tournament.Opponent.Played++;
			winner.Won++;
			if (status == DONE)
				prizes.Add(new Prize { ID = ++lastId, User = winner, Data = new Dictionary<string, object> { { "credits", TournamentPrize } } });
		}
		#endregion

		#region Direct games
		// The opponent's last recorded race is put against the caller, on its track: the game starts at MID.
		// A card's difficulty (carLevel 1..3) is the opponent's car level; a friend's game (-1) keeps the recorded race's
		Dictionary<string, object> NewDirectGame(Player me, int type, int uid, int carLevel)
		{
			if (!me.IsPremium && OpenMatches(me) >= MaxFreeMatches)
				return Error(USER_MAX_MULTIPLAYER_MATCH, "Too many open matches");
			Player opponent;
			if (type == 1)
			{
				if (!players.TryGetValue(uid, out opponent) || opponent == me)
					return Error(TOURNAMENT_NEW_WRONG_PARAMETERS, "Unknown opponent");
				if (opponent.Ghost == null)
					return Error(TOURNAMENT_NEW_NO_USER_CHALLANGE, "The friend has no recorded race yet");
			}
			else
			{
				List<Player> others = players.Values.Where(p => p != me && p.Ghost != null).ToList();
				if (others.Count == 0)
					return Error(TOURNAMENT_NEW_NO_USER_CHALLANGE, "No user to challenge");
				opponent = others[random.Next(others.Count)];
			}
			Ghost ghost = opponent.Ghost;
			DirectGame game = new DirectGame { ID = ++lastId, Status = MID, World = ghost.World, TrackId = ghost.Level, Friends = type == 1,
				Races = new[] { new Race { User = me }, new Race { User = opponent, Status = RACED, CarLevel = carLevel > 0 ? carLevel : ghost.CarLevel, Data = ghost.Data } } };
			directGames[game.ID] = game;
			return Ok(DirectGameView(game, true));
		}

		Dictionary<string, object> UpdateDirectGame(Player me, Dictionary<string, object> body)
		{
			DirectGame game;
			if (!directGames.TryGetValue(Int(Get(body, "ID")), out game) || RaceOf(game.Races, me) == null)
				return Error(GENERIC_ERROR, "Unknown game");
			Race mine = RaceOf(game.Races, me), other = game.Races.First(r => r != mine);
			if (game.Status != MID || mine.Status != NEW)
				return Error(GENERIC_ERROR, "Not your turn");

			Dictionary<string, object> sent = SentRace(body, me, "User");
			mine.Status = RACED;
			mine.CarLevel = Int(Get(sent, "CarLevel"));
			mine.Data = Str(sent, "Data");
			SetGhost(me, mine.Data, mine.CarLevel);
			game.Status = DONE;
			game.Points = Int(Get(body, "Points"));
			game.Winner = WinnerOf(body, other.User, me);
			if (game.Winner == me)
				me.RankPoints += game.Points * Multiplier(mine.CarLevel, other.CarLevel);
			me.Played++;
			other.User.Played++;
			game.Winner.Won++;
			return Ok(DirectGameView(game, true));
		}

		// User.getDifficultyMultiplier: 3 + (3 - car level) - (3 - difficulty), the difficulty the opponent's car level (Medium when unknown)
		static int Multiplier(int level, int opponentLevel)
		{
			if (opponentLevel == 0)
				opponentLevel = 2;
			return 3 - level + opponentLevel;
		}

		IEnumerable<DirectGame> DirectGamesOf(Player me)
		{
			return directGames.Values.Where(g => RaceOf(g.Races, me) != null).Reverse();
		}
		#endregion

		#region Prizes and ranks
		// The back office's gift to a user (not a call of the game): POST prize/add/?uid=N with the prize's Data, e.g. {"credits":300}
		Dictionary<string, object> AddPrize(int uid, Dictionary<string, object> data)
		{
			Player user;
			if (!players.TryGetValue(uid, out user) || data == null)
				return Error(GENERIC_ERROR, "Unknown user");
			Prize prize = new Prize { ID = ++lastId, User = user, Data = data };
			prizes.Add(prize);
			return Ok(PrizeView(prize, false));
		}

		// The caller's prizes among the ids are given: removed, and answered with Assigned set
		Dictionary<string, object> ConsumePrizes(Player me, List<object> ids)
		{
			List<object> given = new List<object>();
			foreach (Prize prize in prizes.Where(p => p.User == me && ids != null && ids.Any(id => Int(id) == p.ID)).ToList())
			{
				prizes.Remove(prize);
				given.Add(PrizeView(prize, true));
			}
			return Ok(given);
		}

		Dictionary<string, object> Ranks(Player me)
		{
			List<Player> ranked = players.Values.OrderByDescending(p => p.RankPoints).ThenBy(p => p.ID).ToList();
			int mine = ranked.IndexOf(me);
			List<object> around = new List<object>();
			for (int i = mine - 1; mine >= TopRanks && i <= mine + 1 && i < ranked.Count; i++)
				around.Add(RankView(ranked[i], i + 1));
			return Ok(new Dictionary<string, object> {
				{ "Prizes", new List<object> { RanksPrize(0, 5000, 1, 1), RanksPrize(0, 2000, 2, 3), RanksPrize(1, 10, 4, 10) } },
				{ "FirtsUsers", ranked.Take(TopRanks).Select((p, i) => (object)RankView(p, i + 1)).ToList() },
				{ "CurrentUserRank", around },
				{ "TotalRank", ranked.Count } });
		}

		// Type: PrizeType (0 credits, 1 power-ups)
		static Dictionary<string, object> RanksPrize(int type, int value, int from, int to)
		{
			return new Dictionary<string, object> { { "Type", type }, { "Value", value }, { "From", from }, { "To", to } };
		}
		#endregion

		#region Helpers
		int OpenMatches(Player me)
		{
			return tournaments.Count(t => t.Status == NEW && (t.Challenger == me || t.Opponent == me))
				+ DirectGamesOf(me).Count(g => g.Status == MID && RaceOf(g.Races, me).Status == NEW);
		}

		static Race RaceOf(Race[] races, Player player)
		{
			return races.FirstOrDefault(r => r.User == player);
		}

		// The caller's race in a game sent back (Races[] with "UserId", or with "User":{ID})
		static Dictionary<string, object> SentRace(Dictionary<string, object> body, Player me, string userKey)
		{
			foreach (object item in (List<object>)Get(body, "Races"))
			{
				Dictionary<string, object> race = (Dictionary<string, object>)item;
				object user = Get(race, userKey);
				if (Int(user is Dictionary<string, object> ? Get((Dictionary<string, object>)user, "ID") : user) == me.ID)
					return race;
			}
			return new Dictionary<string, object>();
		}

		static Player WinnerOf(Dictionary<string, object> body, Player other, Player me)
		{
			Dictionary<string, object> winner = Get(body, "Winner") as Dictionary<string, object>;
			return winner != null && Int(Get(winner, "ID")) == other.ID ? other : me;
		}

		// The recorded race's track is in its own JSON ("w", "l")
		static void SetGhost(Player player, string data, int carLevel)
		{
			if (string.IsNullOrEmpty(data))
				return;
			Dictionary<string, object> record = Parse(data) as Dictionary<string, object>;
			if (record != null)
				player.Ghost = new Ghost { Data = data, World = Int(Get(record, "w")), Level = Int(Get(record, "l")), CarLevel = carLevel };
		}

		static Dictionary<string, object> Ok(object content, int errorType = 0)
		{
			return new Dictionary<string, object> { { "Error", false }, { "Message", "" }, { "Content", content }, { "ErrorType", errorType } };
		}

		static Dictionary<string, object> Error(int errorType, string message, object content = null)
		{
			return new Dictionary<string, object> { { "Error", true }, { "Message", message }, { "Content", content }, { "ErrorType", errorType } };
		}

		static object Get(Dictionary<string, object> dict, string key)
		{
			object value;
			return dict != null && dict.TryGetValue(key, out value) ? value : null;
		}

		static string Str(Dictionary<string, object> dict, string key)
		{
			object value = Get(dict, key);
			return value != null ? value.ToString() : null;
		}

		static int Int(object value)
		{
			int number;
			return value == null ? 0 : value is string ? (int.TryParse((string)value, out number) ? number : 0) : Convert.ToInt32(value);
		}

		// JSON to Dictionary / List / long / double / string / bool / null; anything else (the client's one-byte body) is null
		static object Parse(string text)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(text))
					return Plain(document.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Plain(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
						dict[property.Name] = Plain(property.Value);
					return dict;
				case JsonValueKind.Array: return element.EnumerateArray().Select(Plain).ToList();
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					long integer;
					return element.TryGetInt64(out integer) ? integer : (object)element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// Json.NET's PreserveReferencesHandling.Objects: each object gets a "$id", a repeated one is sent as {"$ref": id}
		static object WithReferences(object value, Dictionary<object, string> ids)
		{
			Dictionary<string, object> dict = value as Dictionary<string, object>;
			if (dict != null)
			{
				string id;
				if (ids.TryGetValue(dict, out id))
					return new Dictionary<string, object> { { "$ref", id } };
				id = (ids.Count + 1).ToString();
				ids[dict] = id;
				Dictionary<string, object> copy = new Dictionary<string, object> { { "$id", id } };
				foreach (KeyValuePair<string, object> pair in dict)
					copy[pair.Key] = WithReferences(pair.Value, ids);
				return copy;
			}
			List<object> list = value as List<object>;
			return list != null ? list.Select(item => WithReferences(item, ids)).ToList() : value;
		}
		#endregion

		#region Views (the JSON the models read)
		Dictionary<string, object> UserView(Player player)
		{
			Dictionary<string, object> view;
			if (userViews.TryGetValue(player, out view))
				return view;
			view = new Dictionary<string, object> {
				{ "ID", player.ID }, { "username", player.Name }, { "IsPremium", player.IsPremium }, { "RankPoints", player.RankPoints },
				{ "TournamentsWon", player.Won }, { "TournamentsPlayed", player.Played },
				{ "Accounts", player.Accounts.Select(a => (object)new Dictionary<string, object> {
					{ "ID", a.ID }, { "Type", a.Type }, { "Token", a.Token }, { "Email", a.Email }, { "RealName", null } }).ToList() } };
			userViews[player] = view;
			return view;
		}

		static Dictionary<string, object> UserDataView(Player player)
		{
			UserData data = player.Data ?? new UserData { Date = DateTime.UtcNow };
			return new Dictionary<string, object> {
				{ "ID", data.ID }, { "Data", data.Data }, { "UserID", player.ID }, { "Version", data.Version }, { "Date", data.Date.ToString("o") } };
		}

		Dictionary<string, object> TournamentView(Tournament tournament)
		{
			return new Dictionary<string, object> {
				{ "ID", tournament.ID }, { "Status", tournament.Status }, { "Friends", tournament.Friends },
				{ "Users", new List<object> { UserView(tournament.Challenger), UserView(tournament.Opponent) } },
				{ "Games", tournament.Games.Select(g => (object)GameView(g, false)).ToList() },
				{ "Winner", tournament.Winner != null ? UserView(tournament.Winner) : null },
				{ "Challenger", UserView(tournament.Challenger) } };
		}

		// Lists leave the recorded races out; a game asked for by itself carries them
		Dictionary<string, object> GameView(Game game, bool withData)
		{
			return new Dictionary<string, object> {
				{ "ID", game.ID }, { "Status", game.Status }, { "TrackId", game.TrackId },
				{ "NextTurn", game.NextTurn != null ? UserView(game.NextTurn) : null },
				{ "Winner", game.Winner != null ? UserView(game.Winner) : null },
				{ "Races", game.Races.Select(r => (object)new Dictionary<string, object> {
					{ "UserId", r.User.ID }, { "Status", r.Status }, { "Data", withData ? r.Data : null } }).ToList() } };
		}

		Dictionary<string, object> DirectGameView(DirectGame game, bool withData)
		{
			return new Dictionary<string, object> {
				{ "ID", game.ID }, { "Status", game.Status }, { "TrackId", game.TrackId }, { "World", game.World },
				{ "Friends", game.Friends }, { "Points", game.Points },
				{ "Winner", game.Winner != null ? UserView(game.Winner) : null },
				{ "Races", game.Races.Select(r => (object)new Dictionary<string, object> {
					{ "User", UserView(r.User) }, { "Status", r.Status }, { "CarLevel", r.CarLevel }, { "Data", withData ? r.Data : null } }).ToList() } };
		}

		static Dictionary<string, object> PrizeView(Prize prize, bool assigned)
		{
			return new Dictionary<string, object> { { "ID", prize.ID }, { "UserId", prize.User.ID }, { "Data", prize.Data }, { "Assigned", assigned } };
		}

		Dictionary<string, object> RankView(Player player, int position)
		{
			return new Dictionary<string, object> { { "UserID", player.ID }, { "Score", player.RankPoints }, { "Position", position }, { "User", UserView(player) } };
		}
		#endregion
	}
}
