/*
 * Drives car painting end to end through the scenes, always with car 100 and a 4x4 red PNG as the
 * texture. The helpers prepare the inputs a test needs: cars saved on disk, a car code stored on
 * the stub server under a short link, a QR image the camera reads, and logins set through
 * environment variables. Each test then clicks through the scenes and checks the files, the
 * cloud's car list, credits and the stored customization. Tests that set an environment variable
 * clear it in a finally block, because the next test would otherwise inherit it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Car painting: the camera editor's pictures, shared cars loaded by QR code or link, the shop's edit mode (pick, delete,
// share, the website), the cloud's share queue and the texture importer.
public class CustomizationTests : GameTest
{

	const string Editor = "CameraEditor/";
	/// <summary>
	/// The modal panel is created at run time under the camera, so its path carries the "(Clone)"
	/// suffix, and its Text, OkButton and CancelButton sit under Modal.
	/// </summary>
	const string Modal = "Camera/ModalPanel(Clone)/Modal/";
	/// <summary>
	/// This is the first thumbnail in the car editor's grid. It exists only once a saved texture is
	/// listed, so Shown(Thumb) works as the signal that the list is ready.
	/// </summary>
	const string Thumb = "Menu/Shop/CarEditor/ThumbScroll/Grid/Thumb(Clone)0/bgWhiteTexture";

	public CustomizationTests()
	{
		// a new start: the cloud (its cars and their folder) and the painter's car are static
		typeof(Cloud).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Each saved car lives here as a pair of files, 100_<name>_texture.png and
		// 100_<name>_thumb.png, as SaveOnDisk and the checks below use them.
		Cloud.carsPath = Path.Combine(Application.persistentDataPath, "Cars");
		TextureManager.carToSpawn = 0;
		foreach (CarShop car in ShopManager.Cars)
			car.isCurrent = false;
		PanelShopManager.startCarId = 0;
		// World 1 is unlocked and car 100 owned, since every save, share code and thumb in these
		// tests is for car 100.
		User.setWorldUnlocked(1, true);
		User.setCarOwned(100, true, false);
	}

	// a 4x4 red texture in a PNG file, its file:// address
	static string RedPng(string file)
	{
		Texture2D red = new Texture2D(4, 4);
		Color32[] pixels = new Color32[16];
		for (int i = 0; i < 16; i++)
			pixels[i] = new Color32(255, 0, 0, 255);
		red.SetPixels32(pixels);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, red.EncodeToPNG());
		return new Uri(file).AbsoluteUri;
	}

	static bool IsRed(string file)
	{
		Texture2D t = new Texture2D();
		// A file counts as RedPng's image only if it decodes, is 4 pixels wide and has pure red at
		// (1,1), so a file of any other width fails.
		return t.LoadImage(File.ReadAllBytes(file)) && t.width == 4 && t.GetPixel(1, 1) == Color.red;
	}

	// the camera films a QR code of text
	static void FilmQrCode(string text)
	{
		string file = Path.Combine(Application.persistentDataPath, "qrcode.png");
		// Writes the text as a 256x256 QR PNG and points the camera at that file through
		// GAME_WEBCAM_IMAGE, which the caller must clear afterward.
		IP.QRCodeWrapper.write(data => File.WriteAllBytes(file, data), text, 256, 256, 1);
		Environment.SetEnvironmentVariable("GAME_WEBCAM_IMAGE", file);
	}

	// a car shared on the server under the short link Cloud.wwwUrl + hash, its texture red
	static void ShareOnServer(string hash)
	{
		Connect();
		string texture = RedPng(Path.Combine(Application.persistentDataPath, "shared", hash + ".png"));
		bool added = false;
		Server.shortUrl(hash, "^OverVolt}100}" + hash + "}" + texture, "", delegate(object r, string j, ResponsePackage rp) { added = !rp.Error; });
		RunUntil(() => added);
	}

	static void SaveOnDisk(string file)
	{
		// Writes the texture and thumb files under the same naming pattern that a save through the
		// editor produces.
		RedPng(Path.Combine(Cloud.carsPath, "100_" + file + "_texture.png"));
		RedPng(Path.Combine(Cloud.carsPath, "100_" + file + "_thumb.png"));
	}

	// signed in on Google Play and Facebook as new players, as far as the game logs in
	static void SignedIn(Action run)
	{
		Environment.SetEnvironmentVariable("GAME_GPG_ID", "gpg-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("GAME_FB_ID", "fb-" + Guid.NewGuid());
		try
		{
			Connect();
			// One car named abc is saved, so edit mode has a thumb to pick and share.
			SaveOnDisk("abc");
			run();
		}
		finally
		{
			// These are cleared and both sessions signed out even when run throws, so later tests
			// start as nobody.
			Environment.SetEnvironmentVariable("GAME_GPG_ID", null);
			Environment.SetEnvironmentVariable("GAME_FB_ID", null);
			PlayGamesPlatform.Instance.SignOut();
			IP.SocialManager.logout();
		}
	}

	static void OpenEditMode()
	{
		Open("menu");
		Click("Menu/Splash/ShopButton");
		Click("Menu/Shop/CarsShop/EditButton");
		// Waiting for the wait panel to hide lets edit mode finish loading before the caller looks
		// for thumbs.
		RunUntil(() => !WaitPanel.Instance.isVisible);
	}

	static void TakePicture()
	{
		Click(Editor + "PanelCamera/PhotoButton");
		// The photo's buttons appear only after the shot, so Save is clicked once they show.
		RunUntil(() => Shown(Editor + "PanelPhoto/Buttons"));
		Click(Editor + "PanelPhoto/Buttons/SaveButton");
	}

	static int SavedCars()
	{
		// A null list counts as zero saved cars.
		return Cloud.Instance.getCars(100) != null ? Cloud.Instance.getCars(100).Count : 0;
	}

	[Fact]
	public void APictureSavedFor100CreditsGoesToTheCloudAndBackOpensTheShopInEditModeWithIt()
	{
		Open("camera_editor");
		TakePicture();
		// The price is asked before saving, and OK spends 100 of the starting 1500 credits, which
		// leaves 1400.
		Assert.Equal("Save this photo for 100 credits?", Label(Modal + "Text"));
		Click(Modal + "OkButton");
		RunUntil(() => SavedCars() == 1);
		Assert.Equal(1400, User.getUserMoney());
		CloudCar car = (CloudCar)Cloud.Instance.getCars(100)[0];
		// The new name is digits, then 'i', then the player's id, in the same form as the 123i9
		// used for player 9 below.
		Assert.Matches("^[0-9]+i" + User.getUserId() + "$", car.FileName);
		Assert.True(File.Exists(Path.Combine(Cloud.carsPath, "100_" + car.FileName + "_texture.png")));
		Assert.True(File.Exists(Path.Combine(Cloud.carsPath, "100_" + car.FileName + "_thumb.png")));
		// the achievement and its 100 credits
		RunUntil(() => User.getUserMoney() == 1500);

		Click(Editor + "BackButton");
		// Back loads the menu scene, where the shop opens in edit mode with the new thumb listed.
		RunUntil(() => Application.loadedLevelName == "menu" && Shown(Thumb) && !WaitPanel.Instance.isVisible);
		Assert.Equal(ShopManager.ShopState.EDIT, ShopManager.Instance.State);
	}

	[Fact]
	public void AQrCodeFilmedLoadsTheSharedCarThroughItsShortLinkAndSavingKeepsItsName()
	{
		ShareOnServer("123i9");
		// The QR text is the full short link, and the editor resolves it on the server to the code
		// that ShareOnServer stored.
		FilmQrCode(Cloud.wwwUrl + "123i9");
		try
		{
			Open("camera_editor");
			Click(Editor + "PanelCamera/QRCodeButton");
			RunUntil(() => Shown(Editor + "PanelPhoto/Buttons"));
			Click(Editor + "PanelPhoto/Buttons/SaveButton");
			Click(Modal + "OkButton");
			RunUntil(() => SavedCars() == 1);
			// The saved car keeps the shared name 123i9 rather than getting a new one, and its
			// texture is the shared red image.
			Assert.True(IsRed(Path.Combine(Cloud.carsPath, "100_123i9_texture.png")));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_WEBCAM_IMAGE", null);
		}
	}

	[Fact]
	public void ALinkTheGameIsResumedWithOpensTheEditorWithItsCar()
	{
		ShareOnServer("456i9");
		Open("menu");
		// The intent carries the escaped short link in its qrcode parameter.
		Environment.SetEnvironmentVariable("GAME_INTENT_URI", "overvolt://car?qrcode=" + Uri.EscapeDataString(Cloud.wwwUrl + "456i9"));
		// the website takes the screen; back in the game, the intent is read
		Click("Menu/Splash/CustomizationButton");
		Click("Menu/Customization/WebsiteButton");
		RunUntil(() => Application.loadedLevelName == "camera_editor" && Shown(Editor + "PanelPhoto/Buttons"));
		// The pending link is emptied once the editor has used it.
		Assert.Equal(string.Empty, User.getUrlQRCode());
	}

	[Fact]
	public void EditModeListsTheSavedTexturesAClickPaintsTheCarForTheRaceAndDeleteRemovesIt()
	{
		SaveOnDisk("abc");
		OpenEditMode();
		RunUntil(() => Shown(Thumb));
		Click(Thumb);
		// Clicking a thumb stores its name as car 100's customization.
		Assert.Equal("abc", User.getCarCustomization(100));
		RaceSpecificAssets shopCar = ShopManager.Instance._carsG[0].GetComponentInChildren<RaceSpecificAssets>();
		// Width 4 shows that the shop car's first material now holds RedPng's texture.
		Assert.Equal(4, shopCar.customizableMesh[0].materials[0].GetTexture("_MainTex").width);
		// the race paints the player's car with it
		RaceModesManager.mode = RaceModesManager.RaceModes.SinglePlayer;
		RaceManager.world = 1;
		RaceManager.level = 1;
		Open("race_scene");
		// This waits until the race has spawned its cars, and index 0 is taken as the player's
		// car.
		RunUntil(() => RaceManager.IsInstanced() && RaceManager.Instance.Cars != null && RaceManager.Instance.Cars.Count > 0);
		RaceSpecificAssets raceCar = RaceManager.Instance.Cars[0].GetComponent<RaceSpecificAssets>();
		Assert.Equal(4, raceCar.customizableMesh[0].materials[0].GetTexture("_MainTex").width);
		OpenEditMode();
		RunUntil(() => Shown(Thumb));

		Click(Thumb + "/Buttons/DeleteButton");
		Assert.Equal("Delete this car?", Label(Modal + "Text"));
		Click(Modal + "OkButton");
		// Deleting removes the thumb, both files, the cloud's entry and the stored customization.
		RunUntil(() => !Shown(Thumb) && !WaitPanel.Instance.isVisible);
		Assert.False(File.Exists(Path.Combine(Cloud.carsPath, "100_abc_texture.png")));
		Assert.Equal(0, SavedCars());
		Assert.Equal(string.Empty, User.getCarCustomization(100));
	}

	[Fact]
	public void SharingOffersBothLoginsThenPostsTheImageWithTheQrCodeOfTheShortLink()
	{
		SignedIn(() => {
			OpenEditMode();
			RunUntil(() => Shown(Thumb));
			Click(Thumb);
			Click(Thumb + "/Buttons/ShareButton");
			// Each Share press first asks for a missing login, Google Play and then Facebook, and
			// only then asks to share, so each OK clears one step.
			Assert.Equal("Log in with Google Play to continue and get 250 free credits!", Label(Modal + "Text"));
			Click(Modal + "OkButton");
			RunUntil(() => User.isPlatformLogged() && !WaitPanel.Instance.isVisible);
			Click(Thumb + "/Buttons/ShareButton");
			Assert.Equal("Log in with Facebook to continue and get 250 free credits!", Label(Modal + "Text"));
			Click(Modal + "OkButton");
			Click(Thumb + "/Buttons/ShareButton");
			Assert.Equal("Share your car on Facebook?", Label(Modal + "Text"));
			Click(Modal + "OkButton");

			string posts = Path.Combine(Application.persistentDataPath, "facebook");
			// The post is written as a file under "facebook", and the share queue is empty once it
			// has been posted.
			RunUntil(() => Directory.Exists(posts) && Directory.GetFiles(posts).Length == 1 && string.IsNullOrEmpty(User.nextCarSharing()));
			Texture2D image = new Texture2D();
			image.LoadImage(File.ReadAllBytes(Directory.GetFiles(posts)[0]));
			string read = null;
			// Decoding the QR code in the posted image gives back the short link for abc.
			IP.QRCodeWrapper.read((text, format) => read = text, null, image.GetPixels32(), image.width, image.height, TextureFormat.ARGB32);
			Assert.Equal(Cloud.wwwUrl + "abc", read);
			// the short link on the server, to the texture on the drive
			string qrcode = null;
			Server.revertShortUrl("abc", delegate(object r, string j, ResponsePackage rp) { qrcode = ((Dictionary<string, object>)rp.Content)["qrcode"].ToString(); });
			RunUntil(() => qrcode != null);
			// The fourth '}' field is the texture's file URI, and its local file must still hold
			// the red picture.
			Assert.StartsWith("^OverVolt}100}abc}file://", qrcode);
			Assert.True(IsRed(new Uri(qrcode.Split('}')[3]).LocalPath));
		});
	}

	[Fact]
	public void TheCustomizeButtonOpensTheCarsPageOnTheWebsite()
	{
		OpenEditMode();
		// Logged captures the console line written when the URL opens, and the URL names car 100
		// with game=1.
		Assert.Contains("Application.OpenURL: http://cars.example/customize/car100?game=1", Logged(() => Click("Menu/Shop/CarEditor/CustomizeButton")));
	}

	[Fact]
	public void TheImporterMovesEachTextureToItsCarsFolderBesideAThumbReplacingOneOfTheSameNameAndRefusesAnIdThatIsNoNumber()
	{
		string toProcess = Path.Combine(Application.persistentDataPath, "toProcess");
		RedPng(Path.Combine(toProcess, "a.png"));
		RedPng(Path.Combine(toProcess, "b.png"));
		Open("car_texture_importer");
		const string Inputs = "Importer/Panel/ToProcess/ToProcessTexture/";
		// Two images wait but the label says "1 to go", because the image being shown is not
		// counted.
		Assert.Equal("1 to go", Label("Importer/Panel/LabelToDo"));
		RunUntil(() => Shown("Importer/Panel/Buttons/ButtonPhoto"));
		GameObject.Find(Inputs + "CarName").GetComponent<UIInput>().value = "abc";
		Click("Importer/Panel/Buttons/ButtonPhoto");
		// A car id that is not a number is refused with a modal that names it.
		Assert.Equal("Invalid Car Name: abc", Label(Modal + "Text"));
		Click(Modal + "OkButton");

		GameObject.Find(Inputs + "CarName").GetComponent<UIInput>().value = "101";
		GameObject.Find(Inputs + "TextureName").GetComponent<UIInput>().value = "Red One";
		Click("Importer/Panel/Buttons/ButtonPhoto");
		RunUntil(() => Shown("Importer/Panel/Buttons/ButtonConfirm"));
		Click("Importer/Panel/Buttons/ButtonConfirm");
		RunUntil(() => Label("Importer/Panel/LabelToDo") == "0 to go");
		// "Red One" is lowercased and its space becomes an underscore, so the files are
		// red_one_texture.png and red_one_thumb.png under newTextures/car101.
		string saved = Path.Combine(Application.persistentDataPath, "newTextures", "car101", "red_one_");
		Assert.True(IsRed(saved + "texture.png"));
		Assert.True(File.Exists(saved + "thumb.png"));
		// The processed image is moved out of toProcess, leaving only b.png.
		Assert.Single(Directory.GetFiles(toProcess));

		// the same car and name again: the texture is replaced
		RunUntil(() => Shown("Importer/Panel/Buttons/ButtonPhoto"));
		GameObject.Find(Inputs + "CarName").GetComponent<UIInput>().value = "101";
		GameObject.Find(Inputs + "TextureName").GetComponent<UIInput>().value = "Red One";
		Click("Importer/Panel/Buttons/ButtonPhoto");
		RunUntil(() => Shown("Importer/Panel/Buttons/ButtonConfirm"));
		Click("Importer/Panel/Buttons/ButtonConfirm");
		// Once toProcess is empty, the importer reports in its modal that it is done.
		RunUntil(() => Label(Modal + "Text") == "No more texture to process! Yuppi!" && !WaitPanel.Instance.isVisible);
		Assert.Empty(Directory.GetFiles(toProcess));
		// The second image, with the same car and name, overwrote the first, and it is still red.
		Assert.True(IsRed(saved + "texture.png"));
	}

	[Fact]
	public void AMalformedCodeACarNotOwnedAndAFileNameWithASlashAreRefused()
	{
		Connect();
		string texture = RedPng(Path.Combine(Application.persistentDataPath, "t.png"));
		// Each row pairs a code with its message: a code missing the texture field, a link not in
		// short-link form, car 105 not owned, a name with a slash, and a texture file that does
		// not exist.
		string[,] cases = {
			{ "^OverVolt}100}123i9", "This QR code is not valid." },
			{ "http://elsewhere.example/car123i9", "This QR code is not valid." },
			{ "^OverVolt}105}123i9}" + texture, "You don't own the car of this QR code." },
			{ "^OverVolt}100}a/b}" + texture, "This QR code is not valid." },
			{ "^OverVolt}100}123i9}" + texture + ".gone", "This QR code is no longer valid." },
		};
		for (int i = 0; i < cases.GetLength(0); i++)
		{
			// The code is stored escaped, and the editor reads it as soon as it opens.
			User.setUrlQRCode(Uri.EscapeDataString(cases[i, 0]));
			Open("camera_editor");
			RunUntil(() => Shown(Modal + "Text") && !WaitPanel.Instance.isVisible);
			Assert.Equal(cases[i, 1], Label(Modal + "Text"));
		}
		// None of the refused codes saved a car.
		Assert.Equal(0, SavedCars());
	}

	[Fact]
	public void SavingCosts100CreditsOnlyWithoutPremiumAndIsRefusedWithFewer()
	{
		User.setUserMoney(50);
		Open("camera_editor");
		TakePicture();
		// With 50 credits the save is refused, and this modal has no cancel button.
		Assert.Equal("Not enough credits! Get more in the shop.", Label(Modal + "Text"));
		Assert.Null(Label(Modal + "CancelButton/Label"));

		User.setPremium(true);
		Click(Modal + "OkButton");
		// OK on the refusal opens the purchase panel, and its back button returns to the photo.
		Click("Camera/PurchasePanel(Clone)/Container/ButtonBack");
		Click(Editor + "PanelPhoto/Buttons/SaveButton");
		// With premium, the prompt drops the price and the money stays at 50.
		Assert.Equal("Save this photo?", Label(Modal + "Text"));
		Click(Modal + "OkButton");
		RunUntil(() => SavedCars() == 1);
		Assert.Equal(50, User.getUserMoney());
	}

	[Fact]
	public void AShareStaysQueuedUntilItIsPosted()
	{
		SignedIn(() => {
			bool logged = false;
			User.Login(() => logged = true);
			RunUntil(() => logged);
			// not on Facebook: nothing is posted
			Cloud.Instance.shareCar(Cloud.Instance.getCar(100, "abc"));
			PlayerLoop.Seconds(3f);
			// The share waits in the queue as carId@name, here "100@abc", for as long as Facebook
			// is not logged in.
			Assert.Equal("100@abc", User.nextCarSharing());

			IP.SocialManager.login(null, null, null);
			// After the Facebook login, consumeSharing posts the queued share and empties the
			// queue.
			Cloud.Instance.consumeSharing();
			RunUntil(() => string.IsNullOrEmpty(User.nextCarSharing()));
		});
	}

	[Fact]
	public void AFailedListingOfTheDriveHoldsBackNoShareAndAFileGoneFromTheDriveSaysSo()
	{
		SignedIn(() => {
			Open("menu");
			bool logged = false;
			User.Login(() => logged = true);
			RunUntil(() => logged);
			IP.SocialManager.login(null, null, null);
			// the device signs out of Google Play while the cloud gets its folder: the listing fails
			Cloud.Instance.refreshCars(true);
			PlayGamesPlatform.Instance.SignOut();
			PlayerLoop.Seconds(1f);
			logged = false;
			User.Login(() => logged = true);
			RunUntil(() => logged);
			// After logging in again, a share still goes through despite the failed listing.
			Cloud.Instance.shareCar(Cloud.Instance.getCar(100, "abc"));
			RunUntil(() => string.IsNullOrEmpty(User.nextCarSharing()));

			// its thumb gone from the drive, the car's next share fails and says so
			File.Delete(new Uri(Cloud.Instance.getCar(100, "abc").ThumbUrl).LocalPath);
			Cloud.Instance.shareCar(Cloud.Instance.getCar(100, "abc"));
			// The failure comes out as the general error modal.
			RunUntil(() => ModalPanel.Instance.isVisible);
			Assert.Equal("Something went wrong. Please try again.", Label(Modal + "Text"));
		});
	}
}
