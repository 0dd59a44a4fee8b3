using System;
using System.IO;
using GameServerStub;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests: one stand-in game server for the run (GAME_SERVER points the game at it),
// and for each test its own GAME_DATA folder, a reset player loop and no saved data.
public abstract class GameTest
{
	protected static readonly GameServer server = new GameServer();
	protected static readonly string serverUri;

	static GameTest()
	{
		// Start returns the port it listens on, so the URI is only known after it starts.
		serverUri = "http://127.0.0.1:" + server.Start(0) + "/api/";
		Environment.SetEnvironmentVariable("GAME_SERVER", serverUri);
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", null);
		// A fresh folder before the first User call, so the one-time first-run registration writes
		// nowhere a test reads.
		NewData();
		// User's static constructor runs its first-run registration once per process: let it pass here.
		User.getUserId();
	}

	/// <summary>
	/// Runs before every test, so no test sees another's saved data, scene, back-key stack or
	/// intent.
	/// </summary>
	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", null);
		NewData();
		PlayerLoop.Reset();
		PPCache.DeleteAll();
		// the back key's stack is static, as in the game
		Utils.RemoveAllNativeBackButtonOp();
		Utils.DiscardNativeBackButton();
		// the menu asks the first run's push question once per process: not in the tests
		Client.firstRun = false;
	}

	static void NewData()
	{
		// Each call makes a new folder name (32 hex digits), so a folder is never shared or
		// reused.
		Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
	}

	protected static void RunUntil(Func<bool> done)
	{
		// Fails with a message instead of hanging when done never comes true within the limit.
		Assert.True(PlayerLoop.Until(done, 15f), "timed out");
	}

	// a scene opened as the host opens it, a click as the host gives it, an active label's text (null when not shown), an active object
	protected static void Open(string scene)
	{
		Application.LoadLevel(scene);
		PlayerLoop.Frames(60);
	}

	protected static void Click(string path)
	{
		GameObject target = GameObject.Find(path);
		// An assert here names the missing path instead of failing later on a null.
		Assert.True(target != null, "no " + path);
		UICamera.Click(target);
		PlayerLoop.Frames(60);
	}

	protected static string Label(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	protected static bool Shown(string path)
	{
		return GameObject.Find(path) != null;
	}

	// what the game logs while action runs
	protected static string Logged(Action action)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// The finally restores the console even when action throws, so later tests still log to
		// it.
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

	// the player registered again (the test's data starts empty) and the connection tested
	protected static void Connect()
	{
		bool registered = false, connected = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { registered = true; });
		http.TestConnection(delegate(bool c) { connected = c; });
		// Both callbacks must have fired; a false connection result keeps the loop waiting until
		// it times out.
		RunUntil(() => registered && connected);
	}
}
