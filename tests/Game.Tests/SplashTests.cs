using System;
using UnityEngine;
using Xunit;

// The start: the host opens the scene that holds Splash, which leads to the first dialog scene.
public class SplashTests : GameTest
{
	[Fact]
	public void AFirstRunRegistersThePlayerWithTheServer()
	{
		User.deleteLocalData();
		Application.LoadLevel("splash");
		RunUntil(() => User.getUserId() > 0 && Application.loadedLevelName == "dialogLogoffensive");
		Assert.NotEqual("Hash", User.GetUserHash());
		Assert.Equal(100, User.getCurrentCar());
	}

	[Fact]
	public void AnIntentWithAQrcodeStoresTheCodeAndLeadsToTheQrcodeDialog()
	{
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", "overvolt://car?qrcode=AB12");
		Application.LoadLevel("splash");
		RunUntil(() => Application.loadedLevelName == "dialogQrcode");
		Assert.Equal("AB12", User.getUrlQRCode());
	}

	[Fact]
	public void AnIntentOfAnotherSchemeIsIgnored()
	{
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", "https://example.org/car?qrcode=AB12");
		Application.LoadLevel("splash");
		RunUntil(() => Application.loadedLevelName == "dialogLogoffensive");
		Assert.Equal(string.Empty, User.getUrlQRCode());
	}
}
