/*
 * Drives the shop through its UI. Each test opens the menu scene, clicks objects by their
 * hierarchy paths and checks labels, shown objects and the User store. The helpers click, drag or
 * read a label, and the first two then run frames so the UI settles before the next assertion. The
 * constructor resets static shop state and gives each test the same starting player. Tests that
 * reach in-app purchases call this class's Connect, and server purchase verification is switched
 * on only inside try blocks and switched off again in finally.
 */
using UnityEngine;
using Xunit;

// The menu's shop as the host opens it: browsing and equipping cars, buying them, overvolting a skill, power-ups in
// their slots and the slots' capacity, the in-app purchases (unpaid unless a test pays) and the gift bag.
public class ShopTests : GameTest
{
	const string Shop = "Menu/Shop/";
	/// <summary>
	/// A slot index is appended to this to get the slot's root; Icon is appended after that index.
	/// </summary>
	const string Slot = Shop + "PowerShop/Slot/Grid/Slot";
	const string Icon = "/powerUpShop/Unlocked/BackgroundButton/Icon";

	public ShopTests()
	{
		// the shop's car list and its start are static: what an earlier test equipped is not current here
		foreach (CarShop car in ShopManager.Cars)
			car.isCurrent = false;
		// With this, the shop opens on the first car in the list, counter 1 of 19.
		PanelShopManager.startCarId = 0;
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
		// a player as the first start leaves one: world 1 open, the first car owned
		User.setWorldUnlocked(1, true);
		User.setCarOwned(100, true, false);
	}

	static void OpenShop()
	{
		Application.LoadLevel("menu");
		// The menu needs these frames to load before the splash button can be found.
		PlayerLoop.Frames(60);
		Click("Menu/Splash/ShopButton");
	}

	static void Click(string path)
	{
		GameObject target = GameObject.Find(path);
		// Naming the path makes a renamed object fail here with a clear message, rather than as a
		// null passed to UICamera.Click.
		Assert.True(target != null, "no " + path);
		UICamera.Click(target);
		PlayerLoop.Frames(60);
	}

	static void Drop(string item, string onto)
	{
		// A drag of zero distance released on the target object; the UI decides whether it is a
		// swap, a sale or nothing.
		UICamera.Drag(GameObject.Find(item), 0f, GameObject.Find(onto));
		PlayerLoop.Frames(60);
	}

	static string Label(string path)
	{
		// Unlike Click, a missing object throws here without a message.
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Hides GameTest.Connect, so a test here that calls Connect also gets ShopPurchase initialised
	/// after the base connection.
	/// </summary>
	static new void Connect()
	{
		GameTest.Connect();
		ShopPurchase.Init();
	}

	[Fact]
	public void ArrowsBrowseTheCarsAndThePowerUpsEquipMakesACarCurrentAndADragTurnsIt()
	{
		User.setCarOwned(105, true, false);
		OpenShop();
		Assert.Equal("Spark", Label(Shop + "CarsShop/CarName/Name"));
		Assert.Equal("Street", Label(Shop + "CarsShop/CarName/Cat"));
		Assert.Equal("1", Label(Shop + "Counter/LabelCount"));
		Assert.Equal("19", Label(Shop + "Counter/LabelTotal"));
		Assert.Equal("10", Label(Shop + "CarsShop/Acceleration/SkillContainer/Filler/Value"));
		Assert.Equal("50", Label(Shop + "CarsShop/Speed/SkillContainer/Filler/Value"));
		Assert.Equal("40", Label(Shop + "CarsShop/Holding/SkillContainer/Filler/Value"));

		// a prize car is won, not bought
		Click(Shop + "RightArrow");
		Assert.Equal("Bolt", Label(Shop + "CarsShop/CarName/Name"));
		Assert.True(Shown(Shop + "ButtonsOps/PrizeButton"));
		Assert.False(Shown(Shop + "ButtonsOps/BuyButton"));
		// Counter trace: Spark is 1 and the right arrow gives Bolt at 2. One left returns to 1 and
		// a second wraps to the last car, 19.
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Assert.Equal("19", Label(Shop + "Counter/LabelCount"));
		Assert.Equal("Gold Volt", Label(Shop + "CarsShop/CarName/Name"));

		// Switching mode shows the power-ups, 1 of 4 with a price of 100.
		Click(Shop + "SwitchButton/PowerUpButton");
		Assert.Equal("Magnet", Label(Shop + "PowerShop/PowerName/Name"));
		Assert.Equal("1", Label(Shop + "Counter/LabelCount"));
		Assert.Equal("4", Label(Shop + "Counter/LabelTotal"));
		Assert.Equal("100", Label(Shop + "ButtonsOps/BuyButton/Label"));
		// back on the car left
		Click(Shop + "SwitchButton/CarButton");
		Assert.Equal("Gold Volt", Label(Shop + "CarsShop/CarName/Name"));

		// From 19, six right arrows wrap through 1 and land on 6, Pebble, the car with id 105 that
		// the constructor's setup plus this test own.
		for (int i = 0; i < 6; i++)
			Click(Shop + "RightArrow");
		Assert.Equal("Pebble", Label(Shop + "CarsShop/CarName/Name"));
		Assert.True(Shown(Shop + "ButtonsOps/EquipButton"));
		Click(Shop + "ButtonsOps/EquipButton");
		Assert.Equal(105, User.getCurrentCar());
		Assert.False(Shown(Shop + "ButtonsOps/EquipButton"));
		// The flag on the pedestal marks the equipped car.
		Assert.True(Shown("Shop3D/BoxCar105/Piedistallo/_g/Bandiera"));

		Transform box = GameObject.Find("Shop3D/BoxCar105").transform;
		float turned = box.localRotation.eulerAngles.y;
		// A drag of 200 on the gesture area with no target must turn the car's box by more than a
		// degree; DeltaAngle keeps the 359-to-0 wrap from counting as a large turn.
		UICamera.Drag(GameObject.Find(Shop + "Gestures"), 200f, null);
		PlayerLoop.Frames(60);
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(turned, box.localRotation.eulerAngles.y)) > 1f);
	}

	[Fact]
	public void BuyingACarSpendsItsPriceUnwrapsItAndEquipsIt()
	{
		OpenShop();
		// Five right arrows from car 1 reach 6, car 105, priced at 500.
		for (int i = 0; i < 5; i++)
			Click(Shop + "RightArrow");
		Assert.Equal("500", Label(Shop + "ButtonsOps/BuyButton/Label"));
		Click(Shop + "ButtonsOps/BuyButton");
		Assert.True(User.isCarOwned(105));
		// 500 spent, 100 back for the first car bought (achievement "car1")
		Assert.Equal(1500 - 500 + 100, User.getUserMoney());
		// The unwrapping takes these frames before the box (Scatola) is hidden.
		PlayerLoop.Frames(120);
		Assert.False(Shown("Shop3D/BoxCar105/Scatola"));
		Assert.True(Shown("Shop3D/BoxCar105/Piedistallo"));
		Assert.Equal(105, User.getCurrentCar());
		// The money label uses a thousands separator: 1100 shows as "1,100".
		Assert.Equal("1,100", Label(Shop + "UserMoney/Label"));
	}

	[Fact]
	public void OvervoltBuysOneSkillOfTheCarAndKeepsItPerCar()
	{
		OpenShop();
		string bolt = Shop + "CarsShop/Speed/Overvolt/Btn";
		// the first tap shows the price, the second buys
		Click(bolt);
		Assert.Equal("500", Label(bolt + "/Buy/LabelPrice"));
		// The first tap only shows the price, so the money is still 1500.
		Assert.Equal(1500, User.getUserMoney());
		Click(bolt);
		Assert.Equal(1000, User.getUserMoney());
		PlayerLoop.Frames(180);
		// Buying the speed overvolt on car 100 sets the middle digit of that car's string.
		Assert.Equal("010", User.GetCarOvervolt(100));
		Assert.Equal(Palette.GREEN, GameObject.Find(Shop + "CarsShop/Speed/SkillContainer").GetComponent<UISprite>().color);
		Assert.True(Shown(Shop + "CarsShop/Speed/Overvolt/BoltOver"));
		Assert.False(Shown(bolt));
		Assert.True(Shown(Shop + "CarsShop/Acceleration/Overvolt/Btn"));
		// Car 105 keeps "000": overvolts are stored per car.
		Assert.Equal("000", User.GetCarOvervolt(105));
	}

	[Fact]
	public void PowerUpsFillTheSlotsSwapSellToTheBinAndTheSlotsGrow()
	{
		// World 1 opens only one slot, so world 2 is unlocked to give this test a second slot.
		User.setWorldUnlocked(2, true);
		OpenShop();
		Click(Shop + "SwitchButton/PowerUpButton");
		Click(Shop + "ButtonsOps/BuyButton");
		Click(Shop + "RightArrow");
		Click(Shop + "ButtonsOps/BuyButton");
		Assert.Equal(IPowerUp.powerUpType.magnet, User.getPowerUpType(0));
		Assert.Equal(IPowerUp.powerUpType.boost, User.getPowerUpType(1));
		// Two power-ups at 100 each: 1500 - 200 = 1300.
		Assert.Equal(1300, User.getUserMoney());
		// The slot label shows its count over the per-type limit of 5.
		Assert.Equal("1/5", Label(Slot + "1/powerUpShop/Unlocked/BackgroundNumber/Number"));
		// The icon sprite is "powerup" plus the type's number: boost is powerup1 here and magnet
		// powerup0 after the swap.
		Assert.Equal("powerup1", GameObject.Find(Slot + "1" + Icon).GetComponent<UISprite>().spriteName);

		// Dropping slot 0's icon on slot 1's button swaps the two slots' contents.
		Drop(Slot + "0" + Icon, Slot + "1/powerUpShop/Unlocked/BackgroundButton");
		Assert.Equal(IPowerUp.powerUpType.boost, User.getPowerUpType(0));
		Assert.Equal(IPowerUp.powerUpType.magnet, User.getPowerUpType(1));
		Assert.Equal("powerup0", GameObject.Find(Slot + "1" + Icon).GetComponent<UISprite>().spriteName);

		// the bin takes one back at three quarters of its price
		Drop(Slot + "0" + Icon, Shop + "PowerShop/RecycleBin");
		Assert.Equal(IPowerUp.powerUpType.none, User.getPowerUpType(0));
		// 1300 + 75, three quarters of the 100 paid.
		Assert.Equal(1375, User.getUserMoney());
		// An empty slot shows "--".
		Assert.Equal("--", Label(Slot + "0/powerUpShop/Unlocked/BackgroundNumber/Number"));

		// a power-up's own card buys it too
		Click(Shop + "PowerShop/Powerups/Powerup3/MenuPowerup/PurchaseButton");
		Assert.Equal(IPowerUp.powerUpType.shield, User.getPowerUpType(0));
		// Shield costs 150 (1375 - 1225) and goes into the slot just emptied.
		Assert.Equal(1225, User.getUserMoney());

		string box = Shop + "PowerShop/SlotsBox/";
		// Before the upgrade the per-type limit is 5 and the next level's is 10.
		Assert.Equal("5/10", Label(box + "SlotTo/Number"));
		Assert.Equal("1,000", Label(box + "PurchaseButton/Price"));
		Click(box + "PurchaseButton");
		Assert.Equal(1, User.getSlotLevel());
		// The upgrade costs 1000: 1225 - 1000 = 225.
		Assert.Equal(225, User.getUserMoney());
		Assert.Equal(10, ShopManager.MAX_POW_COUNT);
		Assert.Equal("10/10", Label(box + "SlotFrom/Number"));
		// At the top level the box shows MenuSlotsBox.infinte as its next limit.
		Assert.Equal(MenuSlotsBox.infinte.ToString(), Label(box + "SlotTo/Number"));
		// the sign keeps its size when the box shows again
		int size = GameObject.Find(box + "SlotTo/Number").GetComponent<UILabel>().fontSize;
		Click(Shop + "SwitchButton/CarButton");
		Click(Shop + "SwitchButton/PowerUpButton");
		Assert.Equal(size, GameObject.Find(box + "SlotTo/Number").GetComponent<UILabel>().fontSize);
	}

	[Fact]
	public void UnpaidInAppPurchasesGiveNothing()
	{
		Connect();
		OpenShop();
		Click(Shop + "UserMoney");
		string grid = "Camera/PurchasePanel(Clone)/Container/WrapperScroll/BgSinglePackets/ScrollView/Grid/";
		// The pack ids are read from the CreditsInAppManager on each grid item.
		Assert.Equal("virtual1", GameObject.Find(grid + "Pack1").GetComponent<CreditsInAppManager>().Pkg.Id);
		Assert.Equal("virtual3", GameObject.Find(grid + "Pack3").GetComponent<CreditsInAppManager>().Pkg.Id);

		Click(grid + "Pack2/BtnPrice");
		// No payment answer is set, so once the wait panel hides the money is unchanged.
		RunUntil(() => !WaitPanel.Instance.isVisible);
		Assert.Equal(1500, User.getUserMoney());

		Click("Camera/PurchasePanel(Clone)/Container/PremiumBanner/BgPostIt/BtnPrice");
		RunUntil(() => !WaitPanel.Instance.isVisible);
		PlayerLoop.Frames(10);
		Assert.False(User.isPremium());
		Assert.Equal(Translate.l("shop.buy.credits.fulfillment"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");
		Click("Camera/PurchasePanel(Clone)/Container/ButtonBack");

		// a car for real money
		for (int i = 0; i < 8; i++)
			Click(Shop + "RightArrow");
		Assert.Equal("Red Fury", Label(Shop + "CarsShop/CarName/Name"));
		Click(Shop + "ButtonsOps/BuyButton");
		RunUntil(() => !WaitPanel.Instance.isVisible);
		PlayerLoop.Frames(10);
		Assert.False(User.isCarOwned(108));
		// The unpaid car stays in its box (Scatola).
		Assert.True(Shown("Shop3D/BoxCar108/Scatola"));

		Click(Shop + "GiftBagButton");
		Assert.Equal("5", Label("Camera/GiftBagPanel(Clone)/Container/Roulette/R2/Powerup/Num"));
		Click("Camera/GiftBagPanel(Clone)/Container/BuyButton");
		RunUntil(() => !WaitPanel.Instance.isVisible);
		// Enough frames for a roulette spin; none starts, since nothing was paid.
		PlayerLoop.Frames(300);
		Assert.Equal(IPowerUp.powerUpType.none, User.getPowerUpType(0));
		Assert.Equal(1500, User.getUserMoney());
		Assert.False(Shown("Camera/GiftBagPanel(Clone)/Result"));
	}

	[Fact]
	public void ARealMoneyCarPaidAndVerifiedIsUnwrappedAndARestoreOnANewInstallGivesItBack()
	{
		Connect();
		OpenShop();
		for (int i = 0; i < 8; i++)
			Click(Shop + "RightArrow");
		// With verification on, the server checks the purchase's order, token and signature before
		// the car is given.
		server.VerifyPurchases = true;
		try
		{
			// The next purchase answers with this product, so it has to be set before the Buy
			// click.
			GoogleIAB.testPurchaseAnswer = new GooglePurchase { productId = "car108", orderId = "order-car", purchaseToken = "token-car", signature = "signature", originalJson = "{}" };
			Click(Shop + "ButtonsOps/BuyButton");
			RunUntil(() => User.isCarOwned(108));
			PlayerLoop.Frames(60);
			Assert.False(Shown("Shop3D/BoxCar108/Scatola"));
			// no credits spent; 100 for the first car bought
			Assert.Equal(1500 + 100, User.getUserMoney());

			// the store still holds the car: on a new install a restore asks it, and the server checks it again
			PPCache.DeleteAll();
			Connect();
			Application.LoadLevel("menu");
			PlayerLoop.Frames(60);
			Click("Menu/Splash/OptionsButton");
			Click("Menu/Options/Wrapper/7_RestorePurchase");
			RunUntil(() => User.isCarOwned(108) && !WaitPanel.Instance.isVisible);
			// The restore brings back only the car, not premium.
			Assert.False(User.isPremium());
		}
		finally
		{
			server.VerifyPurchases = false;
			// Consuming the product keeps later tests from finding car108 still held by the store.
			GoogleIAB.consumeProduct("car108");
		}
	}

	[Fact]
	public void ALockedCarOffersNoBuyAndTooFewCreditsChangeNothingButOfferThePacks()
	{
		OpenShop();
		// Seven right arrows from car 1 reach 8, Jolt, which is locked and offers no Buy.
		for (int i = 0; i < 7; i++)
			Click(Shop + "RightArrow");
		Assert.Equal("Jolt", Label(Shop + "CarsShop/CarName/Name"));
		Assert.True(Shown(Shop + "ButtonsOps/LockedButton"));
		Assert.False(Shown(Shop + "ButtonsOps/BuyButton"));

		// 400 is below Pebble's price of 500, and two left arrows go from 8 back to 6.
		User.setUserMoney(400);
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Assert.Equal("Pebble", Label(Shop + "CarsShop/CarName/Name"));
		Click(Shop + "ButtonsOps/BuyButton");
		Assert.Equal(400, User.getUserMoney());
		Assert.False(User.isCarOwned(105));
		Assert.True(Shown("Shop3D/BoxCar105/Scatola"));
		Assert.Equal(Translate.l("shop.buy.noCredits"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");
		// After the OK, the purchase panel opens offering credit packs.
		Assert.True(Shown("Camera/PurchasePanel(Clone)/Container"));

		// an overvolt above the credits too
		Click("Camera/PurchasePanel(Clone)/Container/ButtonBack");
		// Five left arrows go from 6 to 1, car 100. Its overvolt costs 500, more than the 400
		// held, so the two taps below change nothing.
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Click(Shop + "LeftArrow");
		Click(Shop + "CarsShop/Holding/Overvolt/Btn");
		Click(Shop + "CarsShop/Holding/Overvolt/Btn");
		PlayerLoop.Frames(180);
		Assert.Equal("000", User.GetCarOvervolt(100));
		Assert.Equal(400, User.getUserMoney());
	}

	[Fact]
	public void ASlotTakesNoMoreThanItsLimitAndAFullRowOfSlotsNoOtherType()
	{
		OpenShop();
		Click(Shop + "SwitchButton/PowerUpButton");
		for (int i = 0; i < 5; i++)
			Click(Shop + "ButtonsOps/BuyButton");
		Assert.Equal(5, User.getPowerUpCount(0));
		Click(Shop + "ButtonsOps/BuyButton");
		Assert.Equal(Translate.l("shop.buy.maxPowerUpForType"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Assert.Equal(5, User.getPowerUpCount(0));
		Assert.Equal(1000, User.getUserMoney());
		Click("Camera/ModalPanel(Clone)/Modal/OkButton");

		// world 1 opens one slot only
		Click(Shop + "RightArrow");
		Click(Shop + "ButtonsOps/BuyButton");
		Assert.Equal(Translate.l("shop.buy.noSlot"), Label("Camera/ModalPanel(Clone)/Modal/Text"));
		Assert.Equal(IPowerUp.powerUpType.none, User.getPowerUpType(1));
		Assert.Equal(1000, User.getUserMoney());
	}

	[Fact]
	public void TheGiftBagGivesThePrizeTheRouletteStopsOnOnceItIsPaidAndVerified()
	{
		Connect();
		OpenShop();
		Click(Shop + "GiftBagButton");
		string bag = "Camera/GiftBagPanel(Clone)/";
		GiftBagPanel panel = GameObject.Find("Camera/GiftBagPanel(Clone)").GetComponent<GiftBagPanel>();
		// With debug on, forcedItem picks where the roulette stops; with 2 set, the test expects
		// it to stop on R3.
		panel.debug = true;
		panel.forcedItem = 2;
		// The prize's sprite and count are read before buying, to compare with what is given.
		string prize = GameObject.Find(bag + "Container/Roulette/R3/Powerup/Icon").GetComponent<UISprite>().spriteName;
		Assert.Equal("10", Label(bag + "Container/Roulette/R3/Powerup/Num"));

		server.VerifyPurchases = true;
		try
		{
			GoogleIAB.testPurchaseAnswer = new GooglePurchase { productId = "giftbag1", orderId = "order-bag", purchaseToken = "token-bag", signature = "signature", originalJson = "{}" };
			Click(bag + "Container/BuyButton");
			RunUntil(() => Shown(bag + "Result/Reward/r"));
		}
		finally
		{
			// Verification is switched off before the assertions, so a failed assertion cannot
			// leave it on.
			server.VerifyPurchases = false;
		}
		Assert.Equal("powerup" + (int)User.getPowerUpType(0), prize);
		Assert.Equal(10, User.getPowerUpCount(0));
		Assert.Equal("10", Label(bag + "Result/Reward/r/Powerup/Num"));
		Vector3 stop = GameObject.Find(bag + "Container/Roulette/R3").transform.localPosition;
		float arrow = GameObject.Find(bag + "Container/Roulette/Arrow").transform.localRotation.eulerAngles.z;
		// The arrow's angle must point within a degree of the direction from the roulette's centre
		// to R3's position, with Atan2 turned into degrees.
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(arrow, Mathf.Atan2(stop.y, stop.x) * Mathf.Rad2Deg)) < 1f);
	}

	[Fact]
	public void TheThirdVisitToTheWebsiteCodeSuggestsPremiumToAPlayerWithoutIt()
	{
		Application.LoadLevel("menu");
		PlayerLoop.Frames(60);
		// Visits 1 and 2 show no suggestion; Escape closes each one before the third visit.
		for (int visit = 1; visit < 3; visit++)
		{
			Click("Menu/Splash/CustomizationButton");
			Assert.False(Shown("Camera/SuggestionPanel(Clone)/Container"));
			Input.Press(KeyCode.Escape);
			PlayerLoop.Frames(60);
		}
		Click("Menu/Splash/CustomizationButton");
		Assert.Equal(Translate.l("label.suggestion.cutomize"), Label("Camera/SuggestionPanel(Clone)/Container/Balloon/Label"));
		Click("Camera/SuggestionPanel(Clone)/Container/BtnWrap/SpecialButton");
		Assert.True(Shown("Camera/PurchasePanel(Clone)/Container"));
	}
}
