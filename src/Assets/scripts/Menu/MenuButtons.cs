using UnityEngine;

// The menu's navigation over TransitionMenu: each move forward leaves a back-key operation that comes back.
public class MenuButtons : SceneSingleton<MenuButtons>
{
	// true when the menu moved to the panel
	private static bool show(TransitionMenuPanel panel)
	{
		TransitionMenu menu = SceneSingleton<TransitionMenu>.Instance;
		TransitionMenuPanel previous = menu.getCurrentPanel();
		menu.moveTo(panel);
		if (previous == panel || menu.getCurrentPanel() != panel)
			return false;
		if (previous == menu.PanelShop && SceneSingleton<ShopManager>.IsInstanced())
			SceneSingleton<ShopManager>.Instance.Deactivate();
		if (panel == menu.PanelShop)
			SceneSingleton<ShopManager>.Instance.Activate();
		return true;
	}

	private static void moveForward(TransitionMenuPanel panel)
	{
		TransitionMenuPanel previous = SceneSingleton<TransitionMenu>.Instance.getCurrentPanel();
		// before the move: a prompt that the panel opens puts its own step above
		Utils.AddNativeBackButtonOp(() => show(previous), false);
		if (!show(panel))
			Utils.RemoveLastNativeBackButtonOp();
	}

	private static TransitionMenu Menu
	{
		get { return SceneSingleton<TransitionMenu>.Instance; }
	}

	public void moveToSplash()
	{
		show(Menu.PanelSplash);
	}

	public void moveToSplashAndResetBackButtonOp()
	{
		Utils.RemoveAllNativeBackButtonOp();
		Utils.AddNativeBackButtonOp(Exit, false);
		show(Menu.PanelSplash);
	}

	public void moveToWorldSelection()
	{
		moveForward(Menu.PanelWorld);
	}

	public void moveToCredits()
	{
		moveForward(Menu.PanelCredits);
	}

	public void moveToCustomization()
	{
		moveForward(Menu.PanelCustomization);
	}

	public void moveToOptions()
	{
		moveForward(Menu.PanelOptions);
	}

	public void moveToMPMain()
	{
		moveForward(Menu.PanelMPMain);
	}

	public void moveToMPRanking()
	{
		moveForward(Menu.PanelMPRanking);
	}

	public void moveToLevelSelectionWithWorld(int world)
	{
		TransitionMenu.CurrentWorld = world;
		moveForward(Menu.PanelLevel);
	}

	public void moveToShop()
	{
		if (ButtonBackManager.avoidShopDoubleCall)
		{
			ButtonBackManager.avoidShopDoubleCall = false;
			show(Menu.PanelShop);
		}
		else
			moveForward(Menu.PanelShop);
	}

	public void moveToMPStats()
	{
		moveForward(Menu.PanelMPStats);
	}

	public void moveToFBFriends()
	{
		moveForward(Menu.PanelFBFriends);
	}

	public void goToRaceScene(int world, int level)
	{
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
		RaceManager.world = world;
		RaceManager.level = level;
		TransitionMenu.CurrentWorld = world;
		TransitionMenu.CurrentLevel = level;
		show(Menu.PanelLoading);
		ScenesManager.Instance.smoothChangingSceneTo(ScenesManager.Scene.race_scene);
	}

	// the back key on the first screen: leave the game (the operation stays for when it does not quit)
	public void Exit()
	{
		Utils.AddNativeBackButtonOp(Exit, false);
		Application.Quit();
	}
}
