/*
 * Drives one thumbnail of a saved customisation of the current car in the car editor. Init binds
 * the thumbnail to a CloudCar; if that car is still syncing, the thumbnail waits for syncComplete.
 * Texture loads go through a static queue shared by all thumbnails, one every 0.25 seconds, and
 * changedVisibility frees the texture when the thumbnail goes off screen. Clicking applies the
 * texture to the current car and saves the choice. Share and Delete act only after a confirmation
 * modal.
 */
using UnityEngine;
using System.Collections;
using IP;
using System.Collections.Generic;

public class ThumbManager : FinderBaseClass
{
	
	
	public static Vector3 upPos = new Vector3();
	/// <summary>
	/// Distance a selected thumbnail is raised; OnClick and Reposition add or subtract it.
	/// </summary>
	private const float MOVE = 25.0f;

	public static Queue<ThumbManager> textureLoadingQueue = new Queue<ThumbManager>(); 
	/// <summary>
	/// True while a load is waiting out its 0.25-second gap, so new entries only join the queue.
	/// </summary>
	private static bool processingTextureQueue = false; 

	public string fileName = null;
	public bool isDefault = false;
	
	private bool thumbReady = false;
	/// <summary>
	/// Set by other code; displayed turns it into an OnClick once the load animation ends.
	/// </summary>
	public bool clicked = false;
	
	private Transform _thumb;
	private bool _isSelected = false;
	private GameObject _buttons;
	private UISprite _new;
	private UITexture _polaroid;
	private CloudCar myCar;
	private GameObject _downloadSprite;

	void Awake()
	{
		_buttons = getGO("Buttons");
		_new = getSprite("NewSprite");
		_polaroid = getTexture("bgBlackTexture/PolaroidTexture");
		_downloadSprite = getGO("bgBlackTexture/downloadSprite");
	}

	void OnEnable()
	{
		_thumb = this.transform.parent;
	}

	void OnDisable()
	{
		// Unsubscribing stops sync callbacks reaching a disabled thumbnail; the download sprite is
		// shown again for the next enable.
		if(myCar != null)
		{
			myCar.syncComplete -= onTextureReady ;
		}
		_downloadSprite.SetActive(true);
	}

	/// <summary>
	/// When visible, this requests a texture without chaining the next thumbnail; when hidden, it
	/// drops the texture and shows the download sprite.
	/// </summary>
	public void changedVisibility()
	{
		if(myCar != null)
		{
			if(_polaroid.isVisible)
			{
				SetTexture(false);
			} else
			{
				_downloadSprite.SetActive(true);
				_polaroid.mainTexture = null;
			}
		}
	}
	
	void Start()
	{
		int carId = ShopManager.Instance.GetCurrentCarId();
		_new.gameObject.SetActive(false);
		if(!isDefault)
		{
			CloudCar car = Cloud.Instance.getCar(carId, fileName);
			
			// Clearing IsNew here means the "new" badge shows on the first display only.
			if (car != null && car.IsNew)
			{
				car.IsNew = false;			
				_new.gameObject.SetActive(true);
			}
		}

		if(thumbReady)
		{
			SetTexture(true);
		}
	}

	/// <summary>
	/// There are three cases: with no car, no download sprite is shown; with an online, unsynced
	/// car, the thumbnail waits for syncComplete; otherwise it is marked ready, and the load
	/// happens in Start or changedVisibility.
	/// </summary>
	public void Init(string filename, CloudCar car)
	{
		thumbReady = false;
		myCar = car;
		fileName = filename;
		if(myCar == null)
		{
			_downloadSprite.SetActive(false);
		} else if(myCar.isOnline() && !myCar.isSynched())
		{
			_downloadSprite.SetActive(true);
			myCar.syncComplete += onTextureReady;
		} else {
			thumbReady = true;
		}
	}

	void onTextureReady()
	{
		thumbReady = true;
		SetTexture(true);
	}

	/// <summary>
	/// After 0.15 seconds, this acts only if the polaroid is visible. It queues a load only when no
	/// texture is set, and with loadNext it starts CarEditor.ShowNextThumb.
	/// </summary>
	void SetTexture(bool loadNext)
	{
		Utils.CallDelayCoroutine(()=>{
			if(_polaroid.isVisible)
			{
				_downloadSprite.SetActive(false);
				if(_polaroid.mainTexture == null) {
					setTextureQueue(this);
				}
				if(loadNext)
				{
					StartCoroutine(CarEditor.Instance.ShowNextThumb());
				}
			}
		}, 0.15f);
	}

	/// <summary>
	/// For three thumbnails queued at once, the first loads immediately, the second after 0.25
	/// seconds and the third after 0.5 seconds.
	/// </summary>
	static void setTextureQueue(ThumbManager t) {
		textureLoadingQueue.Enqueue(t);
		if(!processingTextureQueue) {
			processTextureQueue();
		}
	}

	static void processTextureQueue() {
		if( textureLoadingQueue.Count > 0 ) {
			processingTextureQueue = true;
			ThumbManager t = textureLoadingQueue.Dequeue();
			// Destroyed entries compare equal to null through Unity's overload and are skipped
			// with no delay; the recursion ends with the flag false once the queue is empty.
			if(t != null && t.gameObject != null) {
				t._polaroid.mainTexture = t.myCar.getThumb(Utils.Compression.low);
				Utils.CallDelayCoroutine(()=>{
					processingTextureQueue = false;
					processTextureQueue();
				}, 0.25f);
			} else {
				processingTextureQueue = false;
				processTextureQueue();
			}
		}
	}
	
	public void OnClick()
	{
		
		// Clicks are ignored while the car's texture is still syncing.
		if(myCar != null && myCar.isOnline() && !myCar.isSynched())
		{
			return;
		}

		// Resets every thumbnail before raising this one, so only one stays selected.
		CarEditor.RepositionThumbs(true);
		
		_thumb.localPosition += Vector3.up * MOVE;
		_isSelected = true;
		
		
		RaceSpecificAssets racespecificassets;
		int carId = ShopManager.Instance.GetCurrentCarId();
		int carIndex = ShopManager.Instance.GetCurrentCarIndex();
		
		racespecificassets = ShopManager.Instance._carsG[carIndex].GetComponentInChildren<RaceSpecificAssets>();
		
		if(!isDefault)
			{
			_new.gameObject.SetActive(false);
			_buttons.SetActive(true);
			CloudCar car = Cloud.Instance.getCar(carId, fileName);
			racespecificassets.MainTexture = car.getTexture();
			User.setCarCustomization(carId, car.FileName);
				
		} else
		{
			racespecificassets.setDefaultTexture();
			User.setCarCustomization(carId, string.Empty);
		}
		
		
		
		
	}
	
	/// <summary>
	/// Acts only on a selected thumbnail; reset lowers it by MOVE and hides the buttons, while a
	/// call without reset raises it by MOVE again.
	/// </summary>
	public void Reposition(bool reset = false)
	{
		if(_isSelected)
		{
			if(!reset)
			{
				_thumb.localPosition += Vector3.up * MOVE;
				_isSelected = true;
			}
			else
			{
				_thumb.localPosition -= Vector3.up * MOVE;
				_isSelected = false;
				
				if(!isDefault)
					_buttons.SetActive(false);
				
			}
			
		}
	}

	/// <summary>
	/// Drops the thumbnail 300 units, then tweens it back over 0.3 seconds, so its final position
	/// is unchanged; displayed runs when the tween finishes.
	/// </summary>
	public void AnimateLoad()
	{
		float offSetMove = 300.0f;
		_thumb.localPosition -= Vector3.up * offSetMove;
		
		_thumb.GetComponent<UIWidget>().alpha = 1;
		
		TweenPosition tPosition = TweenPosition.Begin(_thumb.gameObject, 0.3f, _thumb.localPosition + (Vector3.up * offSetMove));
		tPosition.eventReceiver = gameObject;
		tPosition.callWhenFinished="displayed";
	}

	/// <summary>
	/// Applies the same net offset of zero as AnimateLoad, but instantly.
	/// </summary>
	public void SimpleLoad()
	{
		float offSetMove = 300.0f;
		_thumb.localPosition -= Vector3.up * offSetMove;
		
		_thumb.GetComponent<UIWidget>().alpha = 1;
		_thumb.localPosition = _thumb.localPosition + (Vector3.up * offSetMove);
		displayed();
	}

	
	void displayed()
	{
		if(clicked)
		{
			clicked = false;
			OnClick();
		}
	}
	
	
	/// <summary>
	/// Has three paths: logged into both platform and social, it confirms and then shares; logged
	/// into the platform only, it runs the social login; logged into neither, it runs the platform
	/// login. The prize wording is dropped once that login reward has been granted.
	/// </summary>
	public void Share()
	{
		if (User.isPlatformLogged())
		{
			// Already logged
			if(SocialManager.isLogged())
			{
				ModalPanel.Instance.onClickOk += () => {
					Cloud.Instance.shareCar(Cloud.Instance.getCar(ShopManager.Instance.GetCurrentCarId(), fileName));
					WaitPanel.Instance.ShowModal("facebook.sharingCar");
					Utils.CallDelayCoroutine(()=>{
						{
							// Registered before CloseModal, so the toast and achievement fire when
							// the three-second wait closes.
							WaitPanel.Instance.onCloseModal += () =>
							{ 
								NotificationPanel.Instance.ShowToast("facebook.sharing.done", 1.0f); 
								AchievementManager.ShareCar();
							};
							WaitPanel.Instance.CloseModal();
						}
					}, 3);
				};
				ModalPanel.Instance.ShowModalCancel( Translate.l("facebook.sharing", new Dictionary<string, string>(){ {"0", SocialManager.getPlatformName()} }), "?");
			} else
			{
				ModalPanel.Instance.onClickOk += () => {
					WaitPanel.Instance.ShowModal("label.loading");
					WaitPanel.Instance.stopTimer();
					// Not logged: login action
					SocialManager.login(
						(SocialUser res) =>
						{
							WaitPanel.Instance.CloseModal();
						
						}, 
						(System.Exception loginExc) =>
						{
							D.L("Exception on login: " + loginExc.Message, LogType.Log);
						
							WaitPanel.Instance.CloseModal();
							ModalPanel.Instance.ShowModal("error.tryLater", "!");
						},
						(string graphError) =>
						{
							WaitPanel.Instance.CloseModal();
							ModalPanel.Instance.ShowModal("error.tryLater", "!");
						});
				};
				string key = "login.mustBeLogged";
				if(User.hasGotExtraMoney(User.WhichExtraMoney.facebookLogin))
				{
					key = "login.mustBeLoggedNoPrize";
				}
				ModalPanel.Instance.ShowModalCancel( Translate.l(key, new Dictionary<string,string>(){ {"0", "Facebook"}, {"1", 250.ToString()} }), "?");
			}
			
		}
		else
		{
			ModalPanel.Instance.onClickOk += () => {
				WaitPanel.Instance.onClickCancel += () => Cloud.Instance.cancelOperations();
				WaitPanel.Instance.ShowModal("label.loading");
				WaitPanel.Instance.stopTimer();
				// Not logged: login action
				User.Login(
					() =>
					{
						WaitPanel.Instance.CloseModal();
						PanelOptions._DispatchUserLogin();
					}, 
					() =>
					{
						WaitPanel.Instance.CloseModal();
						ModalPanel.Instance.ShowModal("error.tryLater", "!");
					});
			};
			string key = "login.mustBeLogged";
			if(User.hasGotExtraMoney(User.WhichExtraMoney.platformLogin))
			{
				key = "login.mustBeLoggedNoPrize";
			}

			ModalPanel.Instance.ShowModalCancel( Translate.l(key, new Dictionary<string,string>(){ {"0", "Google Play"}, {"1", 250.ToString()} }), "?");
		}
	}
	
	/// <summary>
	/// After confirmation, it starts the delete and shows the loading modal for 3 seconds. The
	/// thumbnail is removed from the editor when that modal closes.
	/// </summary>
	public void Delete()
	{
		ModalPanel.Instance.onClickOk += () => {
			Cloud.Instance.deleteCar(Cloud.Instance.getCar(ShopManager.Instance.GetCurrentCarId(), fileName), null);
			
			WaitPanel.Instance.onCloseModal += () => {
				CarEditor.DeleteThumb(_thumb.gameObject);
			};
			WaitPanel.Instance.ShowModal("label.loading");
			
			Utils.CallDelayCoroutine(()=>{
				WaitPanel.Instance.CloseModal();
			}, 3);
		};
		
		ModalPanel.Instance.ShowModalCancel("modal.deletingCar", "?");
	}
	
}
