using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start: the host opens the scene that holds Splash, which leads through the first dialog scene to the menu.
public class SplashTests : GameTest
{
	[Fact]
	public void AFirstRunRegistersThePlayerWithTheServerAndGoesOnToTheMenu()
	{
		// Without local data the launch counts as a first run, so the splash has to register a new
		// user.
		User.deleteLocalData();
		Application.LoadLevel("splash");
		RunUntil(() => User.getUserId() > 0 && Application.loadedLevelName == "menu");
		Assert.NotEqual("Hash", User.GetUserHash());
		Assert.Equal(100, User.getCurrentCar());
	}

	[Fact]
	public void AnIntentWithAQrcodeStoresTheCodeAndLeadsToTheQrcodeDialog()
	{
		// a launch: the intent is not yet heard by the running game's NotificationsManager (that an earlier test started)
		FieldInfo listeners = typeof(IPAndroidUtility).GetField("onGetUriIntentEvent", BindingFlags.NonPublic | BindingFlags.Static);
		object running = listeners.GetValue(null);
		// Cleared so no running listener takes the intent first; the finally puts it back for
		// later tests.
		listeners.SetValue(null, null);
		try
		{
			Environment.SetEnvironmentVariable("GAME_INTENT_URI", "overvolt://car?qrcode=AB12");
			Application.LoadLevel("splash");
			RunUntil(() => Application.loadedLevelName == "dialogQrcode");
			Assert.Equal("AB12", User.getUrlQRCode());
		}
		finally
		{
			listeners.SetValue(null, running);
		}
	}

	[Fact]
	public void AnIntentOfAnotherSchemeIsIgnored()
	{
		// Only the overvolt scheme is read: the code stays empty and the normal path goes on to
		// dialogLogoffensive.
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", "https://example.org/car?qrcode=AB12");
		Application.LoadLevel("splash");
		RunUntil(() => Application.loadedLevelName == "dialogLogoffensive");
		Assert.Equal(string.Empty, User.getUrlQRCode());
	}
}
