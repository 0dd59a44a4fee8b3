/*
 * Runs the splash screen. Awake caps the frame rate, schedules the Android notification and loads
 * the alternative font. Start asks for the launch intent and starts billing. Initialize runs only
 * from the intent callback, including when the URI is null. It stores any QR code from an
 * "overvolt" link, starts a 30-second connection test and, after 0.3 seconds, moves to the QR
 * dialog or the logo scene.
 */
using UnityEngine;
using GooglePlayGames;
using IP;

public class Splash : SceneSingleton<Splash> 
{
	protected override void Awake() 
	{
		base.Awake();
		Application.targetFrameRate = 40;
		
		PlayGamesPlatform.DebugLogEnabled = Client.debug;
	
		Utils.CallDelayCoroutine(()=>{
				NotificationsManager.ScheduleAndroidNotification();
		}, 2f);
		
		Cloud cloud = Cloud.Instance;
		
		Translate.alternativeFont = Resources.Load<Font>("Fonts/GranaPadano");
	}

	bool firstUpdate = true;
	ScenesManager.Scene targetScene;

	void OnEnable()
	{
		IPAndroidUtility.onGetUriIntentEvent += onGetUriIntent;
	}

	void OnDisable()
	{
		IPAndroidUtility.onGetUriIntentEvent -= onGetUriIntent;
	}


	void Start () {
		IPAndroidUtility.getUriIntent();
		ShopPurchase.Init();
	}

	void Initialize()
	{
		Application.runInBackground = false;
		
		PrefabSingleton<SoundManager>.Instance.playMusic(soundTrack.soundtrack_int);
		
		targetScene = ScenesManager.Scene.dialogLogoffensive;
		if(!string.IsNullOrEmpty(User.getUrlQRCode()))
		{
			targetScene = ScenesManager.Scene.dialogQrcode;
		}
		Utils.CallIntervalCoroutine((int num) =>{ 
			http.TestConnection();
		}, 30);
		PanelShopManager.startCarId = User.getCurrentCar();
		Utils.CallDelayCoroutine(() => { 
			ScenesManager.Instance.smoothChangingSceneTo(targetScene); 
		}, 0.3f, this);
	}

	void onGetUriIntent(System.Uri uri)
	{
		if(uri != null)
		{
			if(uri.Scheme.Equals("overvolt")) 
			{
				// A query of "?qrcode=ABC" is stored as "ABC".
				User.setUrlQRCode(uri.Query.Replace("?qrcode=", string.Empty));
			}
		} 
		Initialize();
	}
}
