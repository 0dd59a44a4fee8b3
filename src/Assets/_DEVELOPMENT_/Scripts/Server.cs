/*
 * Builds the game's REST calls. Each static method appends a path to serverUri, serializes a JSON
 * body when needed and hands the request to the http singleton along with the caller's callbacks.
 * Most methods also register a cancellation token in the shared _cancelRequest table and return
 * it. The caller may flag that token with InvalidateRequest, and its success handler calls
 * CatchCancelationToken, which reports the flag and deletes the entry. A few calls wrap the reply:
 * RegisterUser stores the returned user and credentials, and the count endpoints convert the
 * content to an int.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class Server {

	public static string serverUri;

	/// <summary>
	/// The base URI comes from the GAME_SERVER environment variable when it is set, otherwise from
	/// a built-in default. Endpoint paths are appended with no separator, which is why the default
	/// ends with a slash.
	/// </summary>
	static Server()
	{
		// Set the RESTful service url
        serverUri = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "https://api.game-backend.example/api/";
		_cancelRequest = new Dictionary<string, bool>();
	}

	// Register a new user or update current one

	static Dictionary<string, bool> _cancelRequest;
	/// <summary>
	/// Always sends the username and premium flag. A logged-in user also sends exported data and
	/// its version when state has changed or force is set, and force itself is added to the body.
	/// </summary>
	public static string RegisterUser(NetworkCallback OnComplete, NetworkErrorCallback OnError = null, bool force = false)
	{
		string _token = _MakeCancelationToken();

		var _uri = Server.serverUri + "user/new/";
		Dictionary<string, object> _newUser = new Dictionary<string, object>
		{
			{ "username", User.getUserName() },
			{ "IsPremium", User.isPremium() }
		};

		if (User.IsLogged()) {
            // send user data (for update)
            if (User.hasStateChange || force) {
				// just send user data if necessary
				_newUser.Add("UserData", new Dictionary<string, object> {
					{ "Data", User.exportData() },
					{ "Version", User.GetUserVersion() }
				});
			}
		} 

		// new user (first registration)
		if (force) _newUser.Add("force", true);
		string _data = IP.Json.Serialize(_newUser);
		// Hydration runs before OnComplete, so by then User.CurrentUser and the stored ID and hash
		// already reflect the reply. getAuthString in http builds every later request's header
		// from that ID and hash.
		Singleton<http>.Instance.POST(_uri, _data, delegate(object response, string j, ResponsePackage respP) {         
			// Hydrate and save User object       
			var _json = (Dictionary<string, object>)response;
			User.CurrentUser = new MUser(_json, respP.refMapper);
			// Convert accepts whatever numeric type the JSON parser produced for the ID.
			User.setUserId(Convert.ToInt32(_json["ID"]));
			User.setUserHash(Convert.ToString(_json["_pwd"]));

			// OnComplete receives the content and the raw JSON text but not the ResponsePackage.
			OnComplete(response, j);
		}, OnError);
		return _token;
	}

	// Return the information about the user
	// GET user/get/5   // 5 = userId
	public static string GetUser(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();

		// The user ID is read when the call is made and placed in the path.
		var _uri = serverUri + "user/get/" + User.getUserId() + "/";
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	// Update the user
	// PUT user/update/
	public static string UpdateUser(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();

		var _uri = serverUri + "user/update/";
		Dictionary<string, object> _newUser = new Dictionary<string, object>{
			{ "ID", User.getUserId() },
			{ "username", User.getUserName() },
			{ "IsPremium", User.isPremium() }
		};

		// Unlike RegisterUser there is no force option: the data block is added only when the user
		// is logged in and state has changed.
		if (User.hasStateChange && User.IsLogged()) {
			// just send user data if necessary
			_newUser.Add("UserData", new Dictionary<string, object> {
				{ "Data", User.exportData() },
				{ "Version", User.GetUserVersion() }
			});
		}

		string _data = IP.Json.Serialize(_newUser);
		// The update is sent by POST to user/update/.
		Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
		return _token;
	}

	// Link a social linkId to an user
	// POST useraccount/add/
	public static void AddSocialAccount(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Prepare data to be sent to the server
		var _toSend = new Dictionary<string, object> {
			{ "Token", IP.SocialManager.getId() },
			{ "Type", (int)IP.SocialManager.getAccountType() },
			{ "Email", IP.SocialManager.getMail() }
		};

		// Same endpoint and field names as AddPlatformAccount, but the identity comes from the
		// social manager and no cancellation token is issued.
		var _uri = serverUri + "useraccount/add/";
		var _data = IP.Json.Serialize(_toSend);
		Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
	}

	public static string AddPlatformAccount(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();

		// Prepare data to be sent to the server
		var _toSend = new Dictionary<string, object> {
			{ "Token", User.GetLoginId() },
			{ "Type", (int)User.GetLoginType() },
			{ "Email", User.getEmail() }
		};

		var _uri = serverUri + "useraccount/add/";
		var _data = IP.Json.Serialize(_toSend);
		Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
		return _token;
	}

	// Assign the device to current user, due to the modification route for GooglePlay version
	public static void AddDeviceToCurrentUser(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
    {
		// Device registration reports the GPlay platform, the device's unique identifier and a
		// channel URI obtained from the Android GCM registration.
		string _platfromName = "GPlay";
		string _instId = SystemInfo.deviceUniqueIdentifier;
		var _channelUri = IP.IPAndroidGCM.register(false);
		
        _deviceToCurrentUserServerCall( _platfromName, _instId, _channelUri, OnComplete, OnError);
    }

    private static void _deviceToCurrentUserServerCall(string platform, string instId, string channelUri, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Keeps only the language part of the culture name; for example, en-US becomes en.
		var _lang = System.Globalization.CultureInfo.CurrentCulture.Name.Split('-')[0].Trim();
		// Without a channel URI no request is sent and neither callback runs; only a log line is
		// written.
		if (!string.IsNullOrEmpty(channelUri)) {
			var _uri = serverUri + "device/add/";
			var _toSend = new Dictionary<string, object> {
				{ "deviceType", platform },
				{ "deviceId", instId },
				{ "channelUri", channelUri },
				{ "lang", _lang }
			};
			var _data = IP.Json.Serialize(_toSend);
			Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
		} 
        else
        {
			D.L("GetChannelUri Error");
        }
	}

	// Link the current account to an existing one
	// POST useraccount/sub/
	public static void OverwriteAccount(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Sends the same login identity fields as AddPlatformAccount, but to useraccount/sub/ and
		// with no cancellation token.
		Dictionary<string, object> _loginInfo = new Dictionary<string, object>{
            { "Token", User.GetLoginId() },
			{ "Type", (int)User.GetLoginType() },
			{ "Email", User.getEmail() }
		};
		
		var _uri = serverUri + "useraccount/sub/";
		string _data = IP.Json.Serialize(_loginInfo);

		Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
	}

	// Delete a candidate account
	// POST /user/candel
	public static void CandidateDelete(int relocateU, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// The relocate value travels as a query parameter, and the POST has an empty body, which
		// GetForm turns into a one-byte payload.
		var _uri = serverUri + "user/candel/?relocate=" + relocateU;
		
		Singleton<http>.Instance.POST(_uri, string.Empty, OnComplete, OnError);
	}

	// Create a new tournament with current user
	// GET tournament/new/OPPONENT-ID/
	public static string CreateTournament(int opponentId, bool friends, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		var _token = _MakeCancelationToken();
		
		// friends is appended through bool.ToString, so the query reads True or False.
		var _uri = serverUri + "tournament/new/" + opponentId + "?friends="+ friends;

		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string GetTournaments(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();

		var _uri = serverUri + "tournament/GetAll/";
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}
	
	// GET tournament/get/ID
	public static string GetTournamentById(int tournamentId, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		var _token = _MakeCancelationToken();
		
		var _uri = serverUri + "tournament/get/" + tournamentId;

		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}
	
	public static string GetGameById(int gameId, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		
		// Ordinary games and direct games use separate path families, game/ and directgame/.
		var _uri = serverUri + "game/get/" + gameId;
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	// Update race result
	// POST game/update
	public static string UpdateGame(MGame game, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		var _token = _MakeCancelationToken();
		
		var _uri = serverUri + "game/update/";

		Singleton<http>.Instance.POST(_uri, IP.Json.Serialize(game.RemoveUserAccounts().ToDictionary()), OnComplete, OnError);
		return _token;
	}

	public static void AbortGame(MGame game, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Changes the caller's game object in place. The whole game and the local user's race are
		// both set to -1 before the same update call sends it.
		game.Status = -1;
		game.GetRaceByUserId(User.getUserId()).Status = -1;
		// The token UpdateGame returns is not passed back to the caller.
		UpdateGame(game, OnComplete, OnError);
	}

	// PRIZES
	
	public static void GetAllPrizes(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// The current localization language is sent as a query parameter.
		var _uri = serverUri + "prize/getall/?lang=" + Localization.language;
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
	}

	public static void ConsumeAllPrizes(List<int> ids, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		var _uri = serverUri + "prize/Consume/";
		// The ID list is serialized as a JSON array body.
		Singleton<http>.Instance.POST(_uri, IP.Json.Serialize(ids), OnComplete, OnError);
	}
	

	// END PRIZES

	public static void GetNotificationTournamentsBadge(Action<int> OnComplete, NetworkErrorCallback OnError = null)
	{
		var _uri = serverUri + "game/Count/";
		Singleton<http>.Instance.GET(_uri,delegate(object res, string j, ResponsePackage respP){
			// The response content is converted to an int before OnComplete sees it; the
			// ResponsePackage is not passed on.
			var _total = Convert.ToInt32(res);
			OnComplete(_total);
		}, OnError);
	}

	public static void CheckProductPurchase(Dictionary<string, object> data, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Adds Store and UserId to the caller's dictionary in place. Dictionary.Add throws if
		// either key already exists, so one dictionary cannot be passed in twice.
		data.Add("Store", 1);
		data.Add("UserId", User.getUserId());
		var _uri = serverUri + "purchase/verify/";
		var _data = IP.Json.Serialize(data);
		D.L("RECEIPT VERIFY: "+_data);
		Singleton<http>.Instance.POST(_uri, _data, OnComplete, OnError);
	}

	public static void GetSocialFriends(string[] fIds, Action<List<MUser>> OnComplete, NetworkErrorCallback OnError = null)
	{
		// The friend IDs go in the body as a JSON array and the account type as a query parameter.
		// Each row of the returned list becomes an MUser built with the response's refMapper.
		var _uri = serverUri + "user/friends/?type=" + (int)IP.SocialManager.getAccountType();
		var _data = IP.Json.Serialize(fIds);
		Singleton<http>.Instance.POST(_uri, _data , delegate(object res, string j, ResponsePackage respP){
			var _users = new List<MUser>();
			var _rows = (List<object>)res;
			for (int i = 0; i < _rows.Count; i++) {
				var _dict = (Dictionary<string, object>)_rows[i];
				_users.Add(new MUser(_dict, respP.refMapper));
			}
			OnComplete(_users);
		}, OnError);
	}

	public static void shortUrl(string hash, string qrcode, string thumbUrl, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		// Registers the hash, QR code and thumbnail URL; revertShortUrl looks a record up again by
		// its code.
		var _uri = serverUri + "shorturl/add/";
		var _shortUrl = new Dictionary<string, object> {
			{ "hash", hash },
			{ "qrcode", qrcode },
			{ "url", thumbUrl }
		};
		var _shortUrlJson = IP.Json.Serialize(_shortUrl);
		Singleton<http>.Instance.POST(_uri, _shortUrlJson, OnComplete, OnError);
	}
	public static void revertShortUrl(string code, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		var _uri = serverUri + "shorturl/getbyhash/"+code;
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
	}

	// Token cancelation system
	private static string _MakeCancelationToken()
	{
		// Each token is a new GUID string mapped to false, meaning not cancelled. Entries stay in
		// the table until CatchCancelationToken removes them.
		var _identifier = Guid.NewGuid();
		_cancelRequest.Add(_identifier.ToString(), false);
		return _identifier.ToString();
	}

	/// <summary>
	/// Returns false for a null, empty or unknown token, including one already consumed by
	/// CatchCancelationToken; otherwise it marks the token cancelled and returns true.
	/// </summary>
	public static bool InvalidateRequest(string token)
	{
		if (!string.IsNullOrEmpty(token)) {
			if (_cancelRequest.ContainsKey(token)) {
				_cancelRequest[token] = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the stored flag and removes the entry, so a second call with the same token returns
	/// false. Null, empty and unknown tokens also return false.
	/// </summary>
	public static bool CatchCancelationToken(string token)
	{
		if (!string.IsNullOrEmpty(token)) {
			if (_cancelRequest.ContainsKey(token)) {
				var response = _cancelRequest[token];
				_cancelRequest.Remove(token);
				return response;
			}
		}
		return false;
	}

	#region DIRECT CHALLENGE
	public static string CreateDirectGame(int type, int uid, int carLevel, NetworkCallback OnComplete, NetworkErrorCallback OnError = null) {
		string _token = _MakeCancelationToken();
		// type, uid and carLevel are all sent as query parameters on a GET.
		var _uri = serverUri + "directgame/new/?type="+type+"&uid="+uid + "&carLevel=" + carLevel;
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string UpdateDirectGame(MDirectGame game, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "directgame/update/";
		Singleton<http>.Instance.POST(_uri, IP.Json.Serialize(game.RemoveUserAccounts().ToDictionary()), OnComplete, OnError);
		return _token;
	}

	public static string GetDirectGames(NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "directgame/getall/";
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string GetDirectGameById(long gameId, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "directgame/get/" + gameId;
	
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string AbortDirectGameById(long gameId, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		
		// Aborting a direct game is a GET by ID, unlike AbortGame, which edits the game object and
		// posts it whole.
		var _uri = serverUri + "directgame/abort/" + gameId;
		
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);  
		return _token;
	}

	public static string PlayDirectGame(long gameId, NetworkCallback OnComplete, NetworkErrorCallback OnError = null)
	{
		string _token = _MakeCancelationToken();
		// Shares its shape with GetDirectGameById and differs only in the path segment;
		// MultiplayerDirectGameRow chooses between the two by whose turn it is.
		var _uri = serverUri + "directgame/play/" + gameId;
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string GetGamesStats(NetworkCallback OnComplete, NetworkErrorCallback OnError = null) {
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "directgame/stats/";
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}
	public static string CountActiveDirectGame(Action<int> OnComplete, NetworkErrorCallback OnError = null) {
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "directgame/count/";
		// As with the badge count, the plain content is converted to an int for OnComplete.
		Singleton<http>.Instance.GET(_uri, delegate(object res, string j, ResponsePackage respP){
			var _val = Convert.ToInt32(res);
			OnComplete(_val);
		}, OnError);
		return _token;
	}

	public static string GetRanks(NetworkCallback OnComplete, NetworkErrorCallback OnError = null) {
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "ranks/all/";
		Singleton<http>.Instance.GET(_uri, OnComplete, OnError);
		return _token;
	}

	public static string GetRankingDeltaTime(Action<int> OnComplete, NetworkErrorCallback OnError = null) {
		string _token = _MakeCancelationToken();
		var _uri = serverUri + "ranks/deltatime/";
		// The delta time reaches OnComplete as an int converted from the response content.
		Singleton<http>.Instance.GET(_uri, delegate(object res, string j, ResponsePackage respP){
			var _val = Convert.ToInt32(res);
			OnComplete(_val);
		}, OnError);
		return _token;
	}

	#endregion
}
