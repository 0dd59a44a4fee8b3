/*
 * Runs a paid gift bag as a five-slot roulette: slot 0 holds a car (or its credit value if that
 * car is already owned) and slots 1 to 4 hold powerups, with the gifts list index-aligned to the
 * R1 to R5 slot objects in giftG. Each activation rebuilds the gifts and their cumulative odds.
 * ShowGift opens the panel and ClickOK starts the store purchase. A completed purchase picks a
 * slot by the odds, spins the pointer to it, grants the gift when the spin ends and shows it
 * enlarged. CloseGift fades out, and the end of the fade clears the shown prize and stars, hides
 * the panel and fires onCloseGift once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class GiftBagPanel : FinderBaseClass {
	public const float resultViewTime = 0.01f;
	protected static GiftBagPanel _instance;
	protected bool visible = false;
	/// <summary>
	/// Hides the base prefabName; the lazy Instance getter loads the panel from this Resources
	/// path.
	/// </summary>
	protected new static string prefabName = "Prefabs/GUI/GiftBagPanel";
	protected float time = 0.5f;
	
	public RenderToTexture renderManager;
	public IP2DAnimRotation anim;
	public GameObject starAnim;
	
	/// <summary>
	/// Index-aligned with giftG: index 0 is the car or credits gift, and 1 to 4 are powerups.
	/// </summary>
	protected List<Gift> gifts = new List<Gift>();
	protected List<GameObject> giftG = new List<GameObject>();
	protected List<int[]> pGifts = new List<int[]>();
	private float respawnTime = 0.5f;
	
	public bool debug;
	public int forcedItem;
	
	//****** INTERFACCE DEGLI ELEMENTI
	protected UIWidget container;
	protected UIEventTrigger buttonBack;
	protected MoneyLabel moneyLabel;
	protected UILabel price;
	protected IP2DAnimFlip buyButton;
	
	//**** IN CASO DI VITTORIA
	protected UIWidget result;
	protected GameObject reward;
	protected GameObject stars;
	/// <summary>
	/// Gates ClickOK: only TO_BUY starts a purchase, so taps during BUYING or after BUYED are
	/// ignored. In debug mode the state never leaves TO_BUY on success, which allows repeated
	/// spins.
	/// </summary>
	private enum GiftState{
		TO_BUY,
		BUYING,
		BUYED,
	}
	private GiftState state = GiftState.TO_BUY;
	
	//item selezionato
	protected int _selectedItem;
	
	private string giftId;

	//ultima traccia suonata
	private soundTrack lastSound;	
	
	public event Action onShowGift;
	public event Action onCloseGift;
	public event Action onClickOk;
	public event Action onClickCancel;
	
	/// <summary>
	/// Creates the panel from the prefab on first use, parented under the scene's UICamera at zero
	/// position and unit scale, so a UICamera must exist in the scene.
	/// </summary>
	public static GiftBagPanel Instance
	{
		get
		{
			if( _instance == null )
			{					
				//detecting the camera
				UICamera cam = UIRoot.FindObjectOfType<UICamera>();
				
				//instaziating the prefab
				GameObject go 	= (GameObject)UIRoot.Instantiate( Resources.Load( prefabName ) );			
				
				go.transform.parent 		= cam.transform;
				go.transform.localPosition 	= Vector3.zero;
				go.transform.localScale 	= Vector3.one;
				
				_instance = go.GetComponent<GiftBagPanel>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Checks _instance first, so asking whether the panel is open never creates it.
	/// </summary>
	public static bool isOpened()
	{ 
		if (_instance == null)
			return false;
		
		return Instance.gameObject.activeSelf;
	}
	
	public bool isVisible{
		get{
			return visible;
		}
	}
	
	/// <summary>
	/// The five roulette slots R1 to R5 go into giftG in this order, matching the gifts indices.
	/// </summary>
	protected virtual void Awake()
	{
		_instance = this;
		
		//interfacing element
		container		= getWidget("Container");
		moneyLabel 		= getGO ("Container/UserMoney/Label").GetComponent<MoneyLabel>();
		buttonBack		= getGO ("Container/ButtonBack").GetComponent<UIEventTrigger>();
		price 			= getLabel("Container/BuyButton/Price");
		result 			= getWidget("Result");
		stars 			= getGO("Result/Stars");
		reward			= getGO("Result/Reward");
		buyButton		= get<IP2DAnimFlip>("Container/BuyButton");

		for (int i = 1; i <= 5; i++)
			giftG.Add(getGO("Container/Roulette/R"+i));
	}
	
	/// <summary>
	/// Runs on each activation, including the one in _Init, so every opening draws a fresh set of
	/// gifts; the graphics calls read gifts and must follow _GenerateRoulette.
	/// </summary>
	protected virtual void OnEnable(){
		_GenerateRoulette();
		_MakeCarGraphics(0);
		_MakePowerupsGraphics();
	}
	
	// funzione invocata quando si entra in una pannello che presenta una moneta 
	public virtual GiftBagPanel ShowGift(string gId = "giftbag1"){		
		// Saves the playing soundtrack so CloseGift can restore it. The full setup (back button,
		// price from ShopPurchase.giftBags[gId], fade-in) runs only when the panel is not visible;
		// a repeat call only resets the container, the result and the buy button.
		lastSound = SoundManager.Instance.GetLastSoundTrack();
		SoundManager.Instance.playMusic(soundTrack.giftbag );

		giftId = gId;
											
		if( visible == false )
		{
			// In the race scene, takes over the native back button and blocks the pause and level
			// list buttons while the panel is up; ClickExitDO restores them.
			if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene)
			{
				Utils.InitNativeBackButton();
				HUDRaceManager.activePause = false;
				LevelListButton.activeBtn = false;
			}
			
			visible = true; 
			
			// Pannello mostrato
			SoundManager.playFX(soundFX.fx_woosh);
			
			_Init ();

			// Native back pushes an empty op and then exits, which reaches the
			// RemoveLastNativeBackButtonOp call in CloseGift.
			Utils.AddNativeBackButtonOp(() => {
				Utils.AddNativeBackButtonOp(() => {});
				ClickExitDO();
			});

			Debug.Log("GiftId: "+giftId);

			price.text = ShopPurchase.giftBags [giftId].FormattedPrice;

			TweenAlpha.Begin( gameObject, time, 1f );
		}
		
		container.gameObject.SetActive(true);
		container.alpha = 1;
		
		result.gameObject.SetActive(false);
		result.alpha = 1;
		
		buyButton.gameObject.SetActive(true);
		
		return this;
	}
	
	/// <summary>
	/// Undoes what the buy button's flip may have left (rotation, color, flip) and returns to
	/// TO_BUY; activating the object here triggers OnEnable and a new roulette.
	/// </summary>
	private void _Init(){
		gameObject.SetActive (true);
		
		buyButton.gameObject.transform.localRotation = Quaternion.identity;
		buyButton.GetComponent<UISprite>().color = Palette.GREEN;
		buyButton.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Nothing;
		price.transform.localRotation = Quaternion.identity;
		
		state = GiftState.TO_BUY;
	}
	
	/// <summary>
	/// Acts only while visible. visible stays true until the fade ends; the cleanup happens in
	/// OnCloseGiftComplete, which the tween calls by name.
	/// </summary>
	public GiftBagPanel CloseGift()
	{
		if( visible == true )
		{
			Utils.RemoveLastNativeBackButtonOp();
			SoundManager.playFX(soundFX.fx_woosh);
			SoundManager.Instance.playMusic(lastSound);
			TweenAlpha tw = TweenAlpha.Begin( gameObject, time, 0f );
			tw.eventReceiver = gameObject;
			tw.callWhenFinished = "OnCloseGiftComplete";
		}
		
		return this;
	}
	
	/// <summary>
	/// Fires onShowGift once and then clears it, so subscribers must register again for each
	/// showing.
	/// </summary>
	protected void OnShowGiftComplete()
	{
		if( onShowGift != null )
		{
			onShowGift();
		}
		
		onShowGift = null;
	}
	
	/// <summary>
	/// Destroys the cloned prize named r and the spawned stars before hiding, so the next showing
	/// starts empty. The handler is copied and cleared before it runs, so it can subscribe again
	/// without being wiped.
	/// </summary>
	protected void OnCloseGiftComplete()
	{
		visible = false;
		
		Transform o = reward.transform.Find("r");
		if (o != null)
			Destroy(o.gameObject);

		Utils.DestroyImmediateAllChildren(stars.transform);
		
		gameObject.SetActive (false);
		
		Action local = onCloseGift;
		
		onCloseGift = null;
		
		if( local != null )
		{
			local();
		}
	}
	
	public void ClickExit()
	{
		ClickExitDO();
	}
	
	public void ClickOK()
	{
		if (state == GiftState.TO_BUY)
			ClickOkDO();
	}
	
	/// <summary>
	/// Restores the race pause, and one frame later the level list button, then closes. Both click
	/// callbacks are cleared so onClickOk cannot fire after a cancel.
	/// </summary>
	protected void ClickExitDO()
	{
		if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene)
		{
			Utils.DiscardNativeBackButton();
			HUDRaceManager.activePause = true;
			Utils.CallWaitFrameCoroutine(() => {
				LevelListButton.activeBtn = true;
			});
		}

		CloseGift();
		
		if( onClickCancel != null )
		{
			onClickCancel();
		}
		
		onClickCancel 	= null;
		onClickOk 		= null;
	}
	
	/// <summary>
	/// Shows a wait modal and buys the bag; the callback closes the wait modal on every outcome.
	/// PURCHASED picks a slot and spins, granting the gift only when the spin ends. OWNED grants
	/// gifts[_selectedItem] at once (slot 0 if none was picked yet) and closes after a delay.
	/// CANCELED and errors return to TO_BUY so the player can retry, and errors also show a modal
	/// after resultViewTime.
	/// </summary>
	protected void ClickOkDO()
	{
		if (!debug)
			state = GiftState.BUYING;
			
		WaitPanel.Instance.ShowModal("label.loading");

		ShopPurchase.PurchaseGiftBag(giftId, st => {
			switch (st) {
			case ShopManager.ItemShopState.PURCHASED:
				//estraggo il prodotto in base alle percentuali
				_SelectRandomGift();
				ShopPurchase.ReportCreditsDelivery(ShopPurchase.giftBags[giftId].Id);
				if (!debug) {
					state = GiftState.BUYED;
				}
				break;
			case ShopManager.ItemShopState.OWNED:
				User.AssignGiftBag(gifts[_selectedItem]);
				ShopPurchase.ReportCreditsDelivery(ShopPurchase.giftBags[giftId].Id);
				_DelayedClose();
				break;
			case ShopManager.ItemShopState.CANCELED:
				state = GiftState.TO_BUY;
				break;
			default: // Error
				state = GiftState.TO_BUY;
				Utils.CallDelayCoroutine(() => {
					ModalPanel.Instance.ShowModal("shop.buy.credits.fulfillment", "!");
				}, resultViewTime, this);
				break;
			}

			WaitPanel.Instance.CloseModal();
		});
	}

	/// <summary>
	/// Waits five seconds, then closes and fires onClickOk once, clearing both click callbacks.
	/// </summary>
	private void _DelayedClose(){
		Utils.CallDelayCoroutine(() => {
			CloseGift();
			
			if( onClickOk != null )
			{
				onClickOk();
			}
			onClickOk = null;
			onClickCancel = null;
		}, 5f);
	}
	
	protected virtual void OnDestroy()
	{
		_instance = null;
	}
	
	public void ClearClickOk()
	{
		onClickOk = null;
	}
	
	public void ClearClickCancel()
	{
		onClickCancel = null;
	}
	
	/// <summary>
	/// Closes the panel, then sets shop hints by prize type: car and credits prizes pass the car
	/// id, and powerups pass the powerup type. Other types return without navigating. Outside the
	/// menu with a RaceManager present, loading starts at 0.7 of time (0.35 s) and the scene change
	/// at time plus 0.1 (0.6 s).
	/// </summary>
	public void _RedirectToStore(){
		ClickExit();
				
		switch (gifts[_selectedItem].type){
			case GiftBagType.Car:
			case GiftBagType.Credits:
				PanelShopManager.startAnimGift = true;
				PanelShopManager.startCarId = gifts[_selectedItem].Car.id;
				break;
			case GiftBagType.Powerup:
				PanelShopManager.pType = gifts[_selectedItem].Power.type;
				ButtonBackManager.avoidShopDoubleCall = true;
				break;
			default:
				return;
		}
		
		if (ScenesManager.Instance.getCurrentScene() != ScenesManager.Scene.menu){
			TransitionMenu.setPanel(3, TransitionMenu.align.bottom);
			if (RaceManager.IsInstanced()){
				Utils.CallDelayCoroutine(() => {
					RaceManager.Instance.StartLoading();
				}, time * 0.7f);
				Utils.CallDelayCoroutine(() => {
					ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu);
				}, time + 0.1f);
			} else {
				ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu);
			}
		} else {
			MenuButtons.Instance.moveToShop ();
		}
	}
	
	#region ROULETTE
	
	/// <summary>
	/// Genera l'insieme di gifts
	/// </summary>
	private void _GenerateRoulette(){
		// Weights each gift by one minus its share of the total value, so cheaper gifts are
		// likelier, then stores cumulative Coverage. With a non-zero total, the weights sum to 4.
		// Values 40, 10, 20, 10, 20 give weights 0.6, 0.9, 0.8, 0.9, 0.8, shares 0.15, 0.225, 0.2,
		// 0.225, 0.2, and Coverage 0.15, 0.375, 0.575, 0.8, 1.0.
		gifts.Clear();
		
		gifts.Add(new Gift(User.ElaborateCarGift()));
		float maxValue = gifts[0].Value;
		
		for (int i = 1; i < 5; i++){
			// Powerup quantities grow with the slot: 5, 10, 15, 20.
			Gift m = new Gift(new PowerShop(ShopManager.GetPowerByType(User.ElaboratePowerUp())){Qnt = i*5});
			gifts.Add(m);
			
			maxValue += m.Value;
		}
		
		float[] gChance = new float[gifts.Count]; //rappresenta l'inverso delle percentuali
		float totalChance = 0;
		
		for (int i = 0; i < gifts.Count; i++){
			gChance[i] = 1 - gifts[i].Value/maxValue;
			totalChance += gChance[i];
		}
		
		for (int i = 0; i < gifts.Count; i++){
			gifts[i].Coverage = gChance[i]/totalChance;
			if (i!=0)
				gifts[i].Coverage += gifts[i-1].Coverage;
		}
	}
	
	/// <summary>
	/// Genera la grafica di ciascuna auto / crediti
	/// </summary>
	private void _MakeCarGraphics(int index){
		// Only index 0 is passed, and the slot and credit label use index 0 regardless. An unowned
		// car is instantiated into the RenderToTexture, which takes its texture two frames later.
		if (!User.isCarOwned(gifts[index].Car.id))
		{
			giftG[0].transform.Find ("Car").gameObject.SetActive (true);
			giftG[0].transform.Find ("Credits").gameObject.SetActive (false);
		
			GameObject carPrefab = Resources.Load<GameObject> ("Prefabs/Cars/Car" + gifts[index].Car.id);
			GameObject insCar = (GameObject) Instantiate (carPrefab);

			renderManager.Init (insCar, Vector3.zero, Vector3.one, Vector3.up * -58f);
			Utils.CallWaitFrameCoroutine(() => {
				renderManager.TakeTexture();
			}, 2);
		}
		else
		{
			giftG[0].transform.Find ("Car").gameObject.SetActive (false);
			giftG[0].transform.Find ("Credits").gameObject.SetActive (true);
			giftG[0].transform.Find ("Credits/Qnt").GetComponent<UILabel>().text = string.Empty + gifts[0].Value;
		}
	}
	
	/// <summary>
	/// Genere la grafica di ciascun powerup
	/// </summary>
	private void _MakePowerupsGraphics(){
		for (int i = 1; i < 5; i++){
			giftG[i].transform.Find("Powerup/Icon").GetComponent<UISprite>().spriteName = gifts[i].Power.sprite;
			giftG[i].transform.Find("Powerup/Num").GetComponent<UILabel>().text = string.Empty + gifts[i].Power.Qnt;
		}
	}
	
	/// <summary>
	/// Takes the first slot whose range, from the previous Coverage (exclusive) to its own
	/// (inclusive), holds r. With Coverage 0.15, 0.375, 0.575, 0.8, 1.0 and r = 0.5, slot 2 wins.
	/// If no range matches, slot 0 stays selected; debug mode overrides the pick with forcedItem.
	/// </summary>
	private void _SelectRandomGift(){
		float r = UnityEngine.Random.Range(0.0f, 1.0f);
		int selectedItem = 0;

		for (int i = 0; i < gifts.Count; i++){
			if (i == 0){
				if (r <= gifts[i].Coverage){
					selectedItem = i;
					break;
				} 
			} else {
				if (r > gifts[i-1].Coverage && r <= gifts[i].Coverage){
					selectedItem = i;
					break;
				}
			}
		}

		if (debug)
			selectedItem = forcedItem;
		
		anim.to = giftG[selectedItem].transform.localPosition;
		
		_selectedItem = selectedItem;

		float lastA = 0;
		// Start Animation
		anim.BeginAnimation(() => {
			//fine animazione
			//assegno percio agli utenti il premio sbloccato										
			User.AssignGiftBag(gifts[_selectedItem]);
			
			//mostro il risulato
			_ShowResult();
		}, 
		(currRot) => {
			// Ticks when the rotation mod 360 is within 10 degrees of a slot's angle from the
			// pointer center, measured from 0 to 360; lastA stops repeats on the same slot. A slot
			// straight above the center sits at 90, so rotation 455 (95) ticks.
			for (int i = 0; i < giftG.Count; i++)
			{
				//calcolo
				float currAngDeg = Mathf.Atan2( giftG[i].transform.localPosition.y - anim.transform.localPosition.y
					                               , giftG[i].transform.localPosition.x - anim.transform.localPosition.x) * Mathf.Rad2Deg;
				if (currAngDeg < 0)
				{
					currAngDeg = currAngDeg + 360;
				}
				
				if (currRot % 360 <= currAngDeg + 10 && currRot % 360 >= currAngDeg - 10 && lastA != currAngDeg) {
					SoundManager.playFX(soundFX.fx_slot);
					lastA = currAngDeg;
					break;
				}
			}
		});
		
		if (!debug)
			buyButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Clones the won slot into Reward under the name r so OnCloseGiftComplete can find it,
	/// cross-fades from roulette to result, and deactivates the container after the fade.
	/// </summary>
	private void _ShowResult(){
		result.gameObject.SetActive(true);
		container.alpha = 1;
		result.alpha = 0;

		//mostro il premio vinto
		GameObject iGo = (GameObject) Instantiate (giftG[_selectedItem]);
		iGo.transform.parent = reward.transform;
		iGo.transform.localPosition = Vector3.zero;
		iGo.name = "r";
		iGo.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
		
		TweenAlpha.Begin( result.gameObject, resultViewTime, 1f );
		TweenAlpha.Begin( container.gameObject, resultViewTime, 0f );
		Utils.CallDelayCoroutine(() => {
			SoundManager.playFX(soundFX.fx_fanfare_gift);
			container.gameObject.SetActive(false);
		}, resultViewTime + 0.1f);

		StartCoroutine( _AnimStar() );
	}
	
	/// <summary>
	/// Spawns one star, waits a random 0 to respawnTime seconds and restarts itself, so stars keep
	/// appearing while the coroutine runs.
	/// </summary>
	private System.Collections.IEnumerator _AnimStar(){
		GameObject g = (GameObject) Instantiate (starAnim);
		g.transform.parent = stars.transform;
		g.SetActive(true);
		
		yield return new WaitForSeconds (UnityEngine.Random.Range (0.0f, respawnTime));
		StartCoroutine (_AnimStar ());
	}
	
	#endregion
}
