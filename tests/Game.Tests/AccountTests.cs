/*
 * Tests drive the running game by scene path: Open loads a screen, Click presses an object,
 * RunUntil runs frames until a condition holds, and Label reads text, while static game classes
 * such as User, AchievementManager and PPCache are checked or set directly. Sign-in identities
 * come from the GAME_GPG_ID and GAME_FB_ID environment variables, and SignedInAs clears them
 * whatever the outcome. Relaunch and SignInOnANewDevice imitate a new process or a new device, so
 * one test can open the menu several times and still see start-up behaviour.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Sign-in and the server backup, money, achievements, prizes and notifications, and the toasts, modals and prompts.
public class AccountTests : GameTest
{
	/// <summary>
	/// Modal and Toast end in a slash so child names can be appended, as in Modal + "OkButton".
	/// </summary>
	const string Modal = "Camera/ModalPanel(Clone)/Modal/";
	const string Toast = "Camera/NotificationPanel(Clone)/";
	const string LiveButton = "Menu/Options/Wrapper/2_LiveConnectButton";

	// a new start of the game: NotificationsManager and the modal queue begin again, as in a new process
	static void Relaunch()
	{
		// Every non-public static bool or int of the two types goes back to its default (false or
		// 0), because Activator.CreateInstance of a value type gives its zero value; fields of
		// other types keep their values.
		foreach (Type t in new Type[] { typeof(NotificationsManager), typeof(QueueModalPanel) })
			foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
				if (f.FieldType == typeof(bool) || f.FieldType == typeof(int))
					f.SetValue(null, Activator.CreateInstance(f.FieldType));
		// Modals still queued from the earlier launch would otherwise show before the ones this
		// launch raises.
		QueueModalPanel.QueueModal.Clear();
	}

	// the Options panel's Google button, answered
	static void PressLive(string expected)
	{
		Click(LiveButton);
		// A modal also ends the wait, so a sign-in that asks a question returns instead of waiting
		// for a label that only changes after the answer.
		RunUntil(() => !WaitPanel.Instance.isVisible && (Label(LiveButton + "/Label") == expected || ModalPanel.Instance.isVisible));
	}

	static void SignedInAs(string id, Action run)
	{
		Environment.SetEnvironmentVariable("GAME_GPG_ID", id);
		try
		{
			run();
		}
		finally
		{
			// Both ids are cleared and both services signed out even when run throws, so the next
			// test starts signed out; GAME_FB_ID is cleared here though callers set it themselves.
			Environment.SetEnvironmentVariable("GAME_GPG_ID", null);
			Environment.SetEnvironmentVariable("GAME_FB_ID", null);
			PlayGamesPlatform.Instance.SignOut();
			if (IP.SocialManager.isLogged())
				IP.SocialManager.logout();
		}
	}

	[Fact]
	public void SigningInOnGoogleAndFacebookPaysTheBonusOnceAndSigningOutChangesTheLabel()
	{
		// Fresh ids make each run a new account on the server, so the one-time bonus is not
		// already spent.
		Environment.SetEnvironmentVariable("GAME_FB_ID", "fb-" + Guid.NewGuid());
		SignedInAs("gpg-" + Guid.NewGuid(), () => {
			Open("menu");
			Click("Menu/Splash/OptionsButton");
			Assert.Equal("Log in", Label(LiveButton + "/Label"));
			Click("Menu/Options/Wrapper/2_FBConnectButton");
			RunUntil(() => Label("Menu/Options/Wrapper/2_FBConnectButton/Label") == "Log out");
			PressLive("Log out");
			// signed in on both: the achievement
			Assert.True(AchievementManager.isAchievementUnlocked("login"));
			Assert.True(User.IsLogged());
			Assert.NotEqual(-1, User.getUserId());
			// 1750 is the 1500 a new player starts with plus 250; the same value after signing out
			// and back in shows the 250 is not paid twice.
			Assert.Equal(1750, User.getUserMoney());

			PressLive("Log in");
			Assert.False(User.IsLogged());
			PressLive("Log out");
			Assert.Equal(1750, User.getUserMoney());
		});
	}

	// another device signs in with the same Google account: the server offers the user that holds it
	static string SignInOnANewDevice()
	{
		PlayGamesPlatform.Instance.SignOut();
		// GAME_GPG_ID stays set from SignedInAs, so the same Google account signs in; the reset,
		// the new GAME_DATA folder and the cleared PPCache stand for the other device's empty
		// state.
		PlayerLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		PPCache.DeleteAll();
		Open("menu");
		Click("Menu/Splash/OptionsButton");
		Click(LiveButton);
		RunUntil(() => ModalPanel.Instance.isVisible);
		return Label(Modal + "Text");
	}

	[Fact]
	public void AnAccountOfAnotherDeviceOffersItsBackupOkRestoresItAndCancelKeepsThisOne()
	{
		string gpg = "gpg-" + Guid.NewGuid();
		SignedInAs(gpg, () => {
			Open("menu");
			Click("Menu/Splash/Logo");
			User.setCurrentLevel(1, 4);
			User.addUserMoney(100);
			User.setLevelStars(1, 2, 3);
			Click("Menu/Splash/OptionsButton");
			PressLive("Log out");
			int first = User.getUserId();

			Assert.StartsWith(Translate.l("login.existingAccount") + " (id: " + first + " ", SignInOnANewDevice());
			Click(Modal + "OkButton");
			Assert.Equal(first, User.getUserId());
			Assert.Equal(4, User.getCurrentLevel(1));
			Assert.Equal(3, User.getLevelStars(1, 2));
			Assert.True(AchievementManager.isAchievementUnlocked("sound1"));
			// 1850 = 1500 starting money + the 100 added above + the same 250 the first test sees
			// after signing in.
			Assert.Equal(1500 + 100 + 250, User.getUserMoney());

			// Cancel keeps this device's progress, and the account moves to its user: a new sign-in asks nothing
			SignInOnANewDevice();
			// Cancel keeps the fresh device's progress, so the user id changes and world 1 is back
			// at level 1; signing out and in again then raises no modal.
			Click(Modal + "CancelButton");
			RunUntil(() => !WaitPanel.Instance.isVisible);
			Assert.NotEqual(first, User.getUserId());
			Assert.Equal(1, User.getCurrentLevel(1));
			PressLive("Log in");
			PressLive("Log out");
			Assert.False(ModalPanel.Instance.isVisible);
		});
	}

	[Fact]
	public void ABackupRestoresWhatItHoldsAndAnEmptyOneChangesNothing()
	{
		User.addUserMoney(120);
		User.setPowerUpType(1, IPowerUp.powerUpType.magnet);
		User.setPowerUpCount(1, 7);
		User.setWorldUnlocked(2, true);
		User.setCarOwned(101, true, false);
		// the game backs up only a signed-in player's data
		User.setLoginId("gpg-backup");
		string backup = User.exportData();
		PPCache.DeleteAll();
		User.importData(backup);
		// 1620 = 1500 starting money + the 120 added above, read back after the local data was
		// wiped.
		Assert.Equal(1620, User.getUserMoney());
		Assert.Equal(IPowerUp.powerUpType.magnet, User.getPowerUpType(1));
		Assert.Equal(7, User.getPowerUpCount(1));
		Assert.True(User.isWorldUnlocked(2));
		Assert.True(User.isCarOwned(101));

		// Cleared first so the assertion below can show that even an empty import marks the state
		// as changed.
		User.hasStateChange = false;
		User.importData("");
		Assert.Equal(1620, User.getUserMoney());
		Assert.True(User.hasStateChange);

		// a backup from before the prize cars: those that its progress has won are given
		User.setWorldUnlocked(1, true);
		User.setCurrentLevel(1, 4);
		// Stored keys are hashed names, so the car keys are passed through Utils.hash to find and
		// remove them from the exported backup.
		Dictionary<string, object> old = (Dictionary<string, object>)IP.Json.Deserialize(User.exportData());
		foreach (string key in new string[] { "cO101", "cOver101", "cO102", "cOver102" })
			old.Remove(Utils.hash(key));
		PPCache.DeleteAll();
		User.importData(IP.Json.Serialize(old));
		// Car 101 comes back from the progress alone (world 1 unlocked, level 4), while 102 does
		// not.
		Assert.True(User.isCarOwned(101));
		Assert.False(User.isCarOwned(102));
	}

	[Fact]
	public void TheMoneyLabelCountsToTheBalanceWhichNeverGoesBelowZero()
	{
		Open("menu");
		// The balance label is switched on here before it is read.
		SceneSingleton<TransitionMenu>.Instance.splashUserMoney.SetActive(true);
		const string label = "Menu/Splash/UserMoney/Label";
		Assert.Equal("1,500", Label(label));
		User.addUserMoney(250);
		PlayerLoop.Frames(2);
		// Two frames into the count the label has not reached the new balance yet; 60 more frames
		// let it arrive.
		Assert.NotEqual("1,750", Label(label));
		PlayerLoop.Frames(60);
		Assert.Equal("1,750", Label(label));

		User.addUserMoney(-99999);
		// Subtracting far more than the balance leaves 0, not a negative amount.
		Assert.Equal(0, User.getUserMoney());
		PlayerLoop.Frames(60);
		Assert.Equal("0", Label(label));
	}

	[Fact]
	public void AnAchievementToastsPaysOnceShowsInTheListAndOpensItsCard()
	{
		Open("menu");
		// Points are read first so the check is relative to whatever was already unlocked.
		int points = AchievementManager.points;
		Click("Menu/Splash/Logo");
		Assert.Equal("Honk!", Label(Toast + "Achievement/Content/Title"));
		Assert.Equal("10pt", Label(Toast + "Achievement/BackIcon/Points"));
		Assert.Equal(points + 10, AchievementManager.points);
		// The badge counts one unseen achievement; it is gone once the list has been opened.
		Assert.Equal("1", Label("Menu/Splash/Achievements/Badge/Not/Label"));
		Assert.Equal(points + 10 + "/" + AchievementManager.totalPoints + " pt", Label("Menu/Splash/Achievements/Wrapper/totalPoints"));

		Click(Toast + "Achievement");
		Assert.Equal("Unlocked", Label("Camera/AchievementPanel(Clone)/Container/LeftContent/Tag/Label"));
		Assert.Equal("Other", Label("Camera/AchievementPanel(Clone)/Container/RightContent/TitleWrapper/Label"));
		Assert.Equal("Honk!", Label("Camera/AchievementPanel(Clone)/Container/RightContent/Nexts/ScrollView/Grid/AchievementRow(Clone)/Title"));
		Click("Camera/AchievementPanel(Clone)/Container/RightArrow");
		Assert.Equal("Missiles", Label("Camera/AchievementPanel(Clone)/Container/RightContent/TitleWrapper/Label"));
		Click("Camera/AchievementPanel(Clone)/Container/OkButton");
		Assert.Null(GameObject.Find("Camera/AchievementPanel(Clone)"));

		// the list shows it, with its points, when it opens again
		Click("Menu/Splash/OptionsButton");
		Input.Press(KeyCode.Escape);
		// These frames let the screen change after Escape finish before the rows are read.
		PlayerLoop.Frames(60);
		// Each row is named Achievement(Clone) followed by the achievement key.
		string row = "Menu/Splash/Achievements/Wrapper/BgPanel/ScrollView/Grid/Achievement(Clone)sound1/";
		Assert.Equal("Honk!", Label(row + "Title"));
		Assert.Equal("10 pt", Label(row + "Reward/Points"));
		Assert.Null(Label("Menu/Splash/Achievements/Badge/Not/Label"));

		// the counters unlock at their thresholds and pay once; an unknown key is ignored
		for (int i = 0; i < 10; i++)
			AchievementManager.MissileStrikes();
		Assert.True(AchievementManager.isAchievementUnlocked("missile1") && AchievementManager.isAchievementUnlocked("missile2"));
		// 1700 = 1500 + the 200 that missile1 and missile2 pay together; the unlock by the logo
		// click adds none.
		Assert.Equal(1500 + 200, User.getUserMoney());
		AchievementManager.setAchievementUnlocked("missile2");
		AchievementManager.setAchievementUnlocked("no-such-achievement");
		Assert.Equal(1500 + 200, User.getUserMoney());
		// -1 is the default passed in, so getting it back shows nothing was stored for an unknown
		// key.
		Assert.Equal(-1, PPCache.GetInt(AchievementManager.ppAchievement("no-such-achievement"), -1));
	}

	[Fact]
	public void ThePrizesOfTheServerAndTheDailyRewardArePaidOnce()
	{
		bool registered = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { registered = true; });
		RunUntil(() => registered);
		http.TestConnection();
		RunUntil(() => http.hasInternetConnection);
		// the back office gives the player a prize
		WWW gift = new WWW(serverUri + "prize/add/?uid=" + User.getUserId(), Encoding.UTF8.GetBytes("{\"credits\":300}"), null);
		RunUntil(() => gift.isDone);

		Relaunch();
		// A last launch one day back earns the daily reward; the prize modal comes after it: 1500
		// + 100 + 300 = 1900.
		User.LastLaunchDate = DateTime.Now.AddDays(-1);
		Open("menu");
		RunUntil(() => ModalPanel.Instance.isVisible);
		Assert.Equal("Daily reward: 100 credits!", Label(Modal + "Text"));
		Click(Modal + "OkButton");
		RunUntil(() => Label(Modal + "Text") == "You won 300 credits!");
		Click(Modal + "OkButton");
		Assert.Equal(1900, User.getUserMoney());

		// the prize was consumed; a clock set back takes the penalty
		Relaunch();
		// A last launch in the future counts as a clock set back: 1900 - 100 = 1800, and no prize
		// modal follows because the prize was used.
		User.LastLaunchDate = DateTime.Now.AddDays(1);
		Open("menu");
		RunUntil(() => ModalPanel.Instance.isVisible);
		Assert.Equal("The device clock was changed: you lose 100 credits.", Label(Modal + "Text"));
		Click(Modal + "OkButton");
		// One second of frames lets the closed modal finish hiding.
		PlayerLoop.Seconds(1);
		Assert.False(ModalPanel.Instance.isVisible);
		Assert.Equal(1800, User.getUserMoney());

		// a push: a message is a toast, the second recall gives 500 credits
		NotificationsManager.onNotificationIntent("{\"type\":1,\"Message\":\"Your turn!\"}");
		PlayerLoop.Frames(2);
		Assert.Equal("Your turn!", Label(Toast + "ToastNotification/Background/Text"));
		// Type 3 with RecallType 2 raises a modal, and OK gives 500: 1800 + 500 = 2300.
		NotificationsManager.onNotificationIntent("{\"type\":3,\"Message\":\"\",\"Data\":{\"RecallType\":2}}");
		RunUntil(() => ModalPanel.Instance.isVisible);
		Click(Modal + "OkButton");
		Assert.Equal(2300, User.getUserMoney());
	}

	[Fact]
	public void ToastsComeOneAfterAnotherModalsOneAtATimeAndThePromptHandsOnTheText()
	{
		Open("menu");
		NotificationPanel.Instance.ShowToast("a", 1).ShowToast("", 1).ShowToast("c", 1);
		string text = Toast + "ToastNotification/Background/Text";
		Assert.Equal("a", Label(text));
		// The empty toast shows as an empty label between "a" and "c", so each of the three takes
		// its turn.
		RunUntil(() => Label(text) == "");
		RunUntil(() => Label(text) == "c");

		// the toasts that wait behind an achievement come after its card, all of them
		NotificationPanel.Instance.ShowAchievement(AchievementManager.Achievements["sound1"]).ShowToast("d", 1).ShowToast("e", 1);
		RunUntil(() => Shown(Toast + "Achievement"));
		Click(Toast + "Achievement");
		Click("Camera/AchievementPanel(Clone)/Container/OkButton");
		// Both toasts queued behind the achievement appear, in order, only after its card is
		// closed.
		RunUntil(() => Label(text) == "d");
		RunUntil(() => Label(text) == "e");

		bool shown = false;
		ModalPanel.Instance.onShowModal += () => shown = true;
		ModalPanel.Instance.ShowModal("first");
		ModalPanel.Instance.ShowModalCancel("second");
		Assert.Equal("first", Label(Modal + "Text"));
		// The second modal waits in the queue, so the first one, which has no Cancel, is the one
		// on screen.
		Assert.False(GameObject.Find(Modal + "CancelButton") != null);
		PlayerLoop.Frames(60);
		Assert.True(shown);
		Click(Modal + "OkButton");
		Assert.False(ModalPanel.Instance.isVisible);

		string given = null, typed = null;
		shown = false;
		PromptModal.Instance.onShowModal += () => shown = true;
		// onClickOk gets the text given at opening and the text typed, here "Bob" and "Alice".
		PromptModal.Instance.ShowModalCancel("label.selectUsername", "Bob").onClickOk += (o, n) => { given = o; typed = n; };
		Assert.Equal("Bob", GameObject.Find("Camera/PromptModal(Clone)/Modal/InputField").GetComponent<UIInput>().value);
		GameObject.Find("Camera/PromptModal(Clone)/Modal/InputField").GetComponent<UIInput>().value = "Alice";
		PlayerLoop.Frames(60);
		Assert.True(shown);
		Click("Camera/PromptModal(Clone)/Modal/OkButton");
		Assert.Equal("Bob", given);
		Assert.Equal("Alice", typed);
		Assert.False(PromptModal.Instance.isVisible);
	}
}
