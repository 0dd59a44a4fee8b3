/*
 * Opens the menu and comics scenes as the game would and drives them by clicks and Escape. Each
 * test checks which TransitionMenu panel is current, the labels it shows, and the values stored
 * through User. The static TransitionMenu, RaceManager and ComicsManager settings are set before a
 * scene opens, because the scene reads them when it starts. Open and Click in GameTest each run 60
 * frames, which is enough for a panel move to end before the next assertion.
 */
using UnityEngine;
using Xunit;

// The menu scene as the host opens it: its panels, worlds and levels, the resume question, options, credits,
// the website code and the logo; and the comics scene.
public class MenuTests : GameTest
{
	static void Escape()
	{
		// The frames that follow let a panel move ended by the back key finish before Current is
		// read.
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frames(60);
	}

	static TransitionMenuPanel Current
	{
		// The tests compare the current panel by reference with the menu's panel fields.
		get { return SceneSingleton<TransitionMenu>.Instance.getCurrentPanel(); }
	}

	[Fact]
	public void PanelsMoveForwardWithTheirTitlesAndTheBackKeyComesBack()
	{
		Open("menu");
		TransitionMenu menu = SceneSingleton<TransitionMenu>.Instance;
		Assert.Same(menu.PanelSplash, Current);
		int moves = 0;
		menu.animationFinishedCallback += () => moves++;

		UICamera.Click(GameObject.Find("Menu/Splash/PlayButton"));
		// a second move while the first one runs is ignored
		UICamera.Click(GameObject.Find("Menu/Splash/OptionsButton"));
		PlayerLoop.Frames(60);
		Assert.Same(menu.PanelWorld, Current);
		Assert.Equal("Select a world", Label("Menu/World/Title/Label"));
		// The splash panel is deactivated once the world panel has moved in.
		Assert.False(GameObject.Find("Menu/Splash") != null);

		Click("Menu/World/Worlds/World1/MenuWorld");
		Assert.Same(menu.PanelLevel, Current);
		Assert.Equal("World 1", Label("Menu/Level/Title/Label"));
		// one end per move, though the world panel's tween served both
		Assert.Equal(2, moves);

		Escape();
		Assert.Same(menu.PanelWorld, Current);
		Escape();
		Assert.Same(menu.PanelSplash, Current);

		Click("Menu/Splash/OptionsButton");
		Assert.Same(menu.PanelOptions, Current);
		Assert.Equal("Options", Label("Menu/Options/Title/Label"));
	}

	[Fact]
	public void TheLevelsShowProgressAndAnUnlockedLevelStartsTheRace()
	{
		// With current level 3 of world 1, the world's label reads 3 of its 10 levels.
		User.setCurrentLevel(1, 3);
		// Level 2 of world 1 gets two stars, so its second star is full and its third empty.
		User.setLevelStars(1, 2, 2);
		Open("menu");
		Click("Menu/Splash/PlayButton");
		Assert.Equal("3/10", Label("Menu/World/Worlds/World1/MenuWorld/LevelsContainer/LevelsLabel"));

		// a locked world answers with the modal
		Click("Menu/World/Worlds/World2/MenuWorld");
		// Only the modal appears, and the current panel stays the world panel.
		Assert.Same(SceneSingleton<TransitionMenu>.Instance.PanelWorld, Current);
		Assert.Equal(Translate.l("label.youMustComplete"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");

		Click("Menu/World/Worlds/World1/MenuWorld");
		string stars = "Menu/Level/Levels/Level2/MenuLevel/LevelImage/StarsContainer/Star";
		Assert.Equal("star", GameObject.Find(stars + "2").GetComponent<UISprite>().spriteName);
		Assert.Equal("star-empty", GameObject.Find(stars + "3").GetComponent<UISprite>().spriteName);

		// a locked level ignores the click
		RaceManager.level = 0;
		// The level is reset to 0 first, so the later value 3 can only come from the level 3
		// click.
		Click("Menu/Level/Levels/Level4/MenuLevel");
		Assert.Equal("menu", Application.loadedLevelName);

		Click("Menu/Level/Levels/Level3/MenuLevel");
		Assert.Equal("race_scene", Application.loadedLevelName);
		Assert.Equal(1, RaceManager.world);
		Assert.Equal(3, RaceManager.level);
	}

	[Fact]
	public void ASavedGameOffersToResumeTheRaceAndCancelClearsIt()
	{
		// A save that names world 2, level 4 makes the menu ask to resume, and OK loads that race.
		User.SetSaveGame("{\"cars\":[],\"world\":2,\"level\":4}");
		Open("menu");
		Assert.Equal(Translate.l("modal.riprendiGame"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");
		Assert.Equal("race_scene", Application.loadedLevelName);
		Assert.Equal(2, RaceManager.world);
		Assert.Equal(4, RaceManager.level);

		Open("menu");
		// Cancel clears the save and stays in the menu.
		Click("Camera/ModalPanel(Clone)/Modal/CancelButton");
		Assert.Equal(string.Empty, User.getSavedGame());
		Assert.Equal("menu", Application.loadedLevelName);

		// a malformed save asks nothing
		User.SetSaveGame("{\"world\":");
		Open("menu");
		Assert.Null(GameObject.Find("Camera/ModalPanel(Clone)"));
	}

	[Fact]
	public void TheComicPlaysStepByStepToTheStoredSceneAndEscapeSkipsIt()
	{
		// Comic 1_2 is stored with menu as the scene to load when it ends.
		ComicsManager.setComic(1, 2, ScenesManager.Scene.menu);
		Open("comics");
		Assert.NotNull(GameObject.Find("Comics/Comics1_2/Background1"));
		Assert.Null(GameObject.Find("Comics/Comics1_2/Background2"));
		// After 240 frames the second picture shows, and after 360 more the comic has ended and
		// loaded the menu.
		PlayerLoop.Frames(240);
		Assert.NotNull(GameObject.Find("Comics/Comics1_2/Background2"));
		PlayerLoop.Frames(360);
		Assert.Equal("menu", Application.loadedLevelName);

		Open("comics");
		Escape();
		Assert.Equal("menu", Application.loadedLevelName);
	}

	[Fact]
	public void OptionsRenameThePlayerOnTheServerAndStoreTheVolumes()
	{
		Open("menu");
		Click("Menu/Splash/OptionsButton");
		// Each rename shows the wait panel while the server call runs.
		Rename("Alice");
		Assert.Equal("Alice", User.getUserName());
		Assert.Equal("ID: " + User.getUserId(), Label("Menu/Options/UserId"));
		Rename("Bob");
		Assert.Equal("Bob", ServerName());

		// the same name again makes no server call
		SetName("Bob");
		Assert.False(WaitPanel.Instance.isVisible);
		// An empty name falls back to the name "UserName".
		Rename("");
		Assert.Equal("UserName", User.getUserName());

		UISlider sfx = GameObject.Find("Menu/Options/Wrapper/3_SoundFX").GetComponent<UISlider>();
		sfx.value = 0.25f;
		// Ending the drag is what stores the volume and applies it to the sound manager.
		sfx.onDragFinished();
		Assert.Equal(0.25f, User.GetSFXVolume());
		Assert.Equal(0.25f, PrefabSingleton<SoundManager>.Instance.SFXVolume);
	}

	static void SetName(string name)
	{
		UIInput input = GameObject.Find("Menu/Options/Wrapper/1_UsernameLabel").GetComponent<UIInput>();
		input.value = name;
		// Runs the input's submit handlers directly with the new value.
		EventDelegate.Execute(input.onSubmit);
	}

	static void Rename(string name)
	{
		SetName(name);
		Assert.True(WaitPanel.Instance.isVisible);
		RunUntil(() => !WaitPanel.Instance.isVisible);
	}

	static string ServerName()
	{
		string name = null;
		// Reads the name back from the server rather than from local storage.
		Server.GetUser(delegate(object r, string j, ResponsePackage rp) { name = new MUser((System.Collections.Generic.Dictionary<string, object>)r, rp.refMapper).username; });
		RunUntil(() => name != null);
		return name;
	}

	[Fact]
	public void CreditsShowTheVersionAndTheWebsiteCodeOpensTheSite()
	{
		Open("menu");
		Click("Menu/Splash/CreditsButton");
		Assert.Equal("Version " + Client.GetVersionApp(), Label("Menu/Credits/Version"));
		Transform roll = GameObject.Find("Menu/Credits/ScrollView/Container").transform;
		float y = roll.localPosition.y;
		PlayerLoop.Frames(10);
		// The credits roll moves upward, so its y grows over ten frames.
		Assert.True(roll.localPosition.y > y);

		Escape();
		Click("Menu/Splash/CustomizationButton");
		string code = Label("Menu/Customization/Code");
		Assert.Equal(User.getWebSiteHashCode(), code);
		// The site's URL embeds the player's website code, and opening it leaves no wait panel
		// behind.
		Assert.Contains("Application.OpenURL: http://cars-customizer.example/customize/" + code + "?game=1", Logged(() => Click("Menu/Customization/WebsiteButton")));
		Assert.False(WaitPanel.Instance.isVisible);
	}

	[Fact]
	public void TheLogoHonksForItsAchievementAndCheatsOnlyInDebug()
	{
		Open("menu");
		// Eleven taps on the logo earn the honk achievement, stored under a hashed key, and world
		// 2 stays locked in this build.
		for (int i = 0; i < 11; i++)
			UICamera.Click(GameObject.Find("Menu/Splash/Logo"));
		PlayerLoop.Frames(60);
		Assert.True(PPCache.GetBool(Utils.hash("uAsound1")));
		Assert.Equal("Honk!", Label("Camera/NotificationPanel(Clone)/Achievement/Content/Title"));
		Assert.False(User.isWorldUnlocked(2));
	}

	[Fact]
	public void AReturnFromAnotherSceneOpensTheChosenPanelOnlyThatTime()
	{
		// Chosen before the menu opens, panel 3 shows once, and the next opening is back at the
		// splash.
		TransitionMenu.setPanel(3, TransitionMenu.align.center);
		Open("menu");
		Assert.Same(SceneSingleton<TransitionMenu>.Instance.PanelLevel, Current);
		Open("menu");
		Assert.Same(SceneSingleton<TransitionMenu>.Instance.PanelSplash, Current);

		// chosen while the menu is open, it shows at once (and again at the menu's next opening)
		TransitionMenu.setPanel(3, TransitionMenu.align.center);
		// Chosen while the menu is open, the level panel shows within ten frames.
		PlayerLoop.Frames(10);
		Assert.Same(SceneSingleton<TransitionMenu>.Instance.PanelLevel, Current);
		Open("menu");
	}
}
