/*
 * Drives the 3D shop screen by moving a camera between car and power-up shelves and keeping the 2D
 * overlay in step with the item in view. Arrow and switch buttons ask ShopManager for a new shelf
 * position and start a camera tween. When the tween finishes, onFinishAnim refreshes the HUD
 * through _UpdateHUD, which fills labels, skill bars, counters and buy, equip, lock or prize
 * buttons for the current state. Static fields set before the panel is enabled choose whether the
 * shop opens on a car, on a power-up type or in edit mode. PowerShop at the end describes one
 * power-up item with its enum type, sprite name and quantity.
 */
using System;


using UnityEngine;

/// <summary>
/// 3d shop manager
/// </summary>
public class PanelShopManager : FinderBaseClass
{
	/// <summary>
	/// One-shot request read in Start: when true it is cleared and the shop enters edit mode behind
	/// a loading modal.
	/// </summary>
	public static bool loadInEditMode = false;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so IsInstanced turns false once the panel object is
	/// destroyed.
	/// </summary>
	private static PanelShopManager _instance;

	/// <summary>
	/// Car id that _MoveToStartCar jumps to each time the panel is enabled with no power-up type
	/// requested.
	/// </summary>
	public static int startCarId = 0;
	/// <summary>
	/// One-shot flag: when set, the next _MoveToStartCar clears it and flashes the starting car for
	/// 0.3 seconds.
	/// </summary>
	public static bool startAnimGift = false;

	// Instance Access
	public static PanelShopManager Instance
	{ get { return _instance; } }

	public static bool IsInstanced()
	{
		return _instance != null;
	}

	// Components
	public Camera camera3DShop;
	
	/// <summary>
	/// Camera position that every tween heads to; onFinishAnim copies it into _currentPosition and
	/// onto the camera.
	/// </summary>
	private Vector3 _targetPosition  = new Vector3();
	private Vector3 _currentPosition = new Vector3();

	private Vector3	_origCameraPos = new Vector3();
	/// <summary>
	/// The camera's local z from Awake; each target position has its z replaced by this value, so
	/// the camera keeps its distance from the shelves.
	/// </summary>
	private float	_cameraDist    = 10.0f;
	/// <summary>
	/// The camera's local y from Awake, added to every shelf position's y to keep the same viewing
	/// height.
	/// </summary>
	private float	_cameraHeight  = 0f;
	private float	_duration      = 0.5f;
	private float	_selAnimTime   = 0.5f;
	
	// Slider
	private bool	_animateSelection = false;
	private MoneyLabel		_moneyLabel = null;

	/// <summary>
	/// Raised at the end of each _UpdateHUD so other components can refresh with the shop.
	/// </summary>
	public event Action OnUpdateHud;
	
	// elements
	private UISprite	_accFiller  = null;
	private UILabel		_accAmount  = null;
	private UISprite	_spdFiller  = null;
	private UILabel		_spdAmount  = null;
	private UISprite	_hldFiller  = null;
	private UILabel		_hldAmount  = null;
	private UILabel		_carCat     = null;
	private UILabel		_carName    = null;
	private UILabel		_pwrName    = null;
	private UISprite	_btnOpsBuyBtn = null;
	private UISprite	_btnOpsEquipeBtn = null;
	private UISprite	_btnOpsLockBtn = null;
	private UISprite	_btnPrizeBtn = null;


	private GameObject _switchButton = null;
	private GameObject _carButton = null;
	private GameObject _pwrButton = null;

	private UILabel _lblCounterCount = null;
	private UILabel _lblCounterTotal = null;

	// status control
	private GameObject _hand = null;
	private bool _isSkillsAnimating = false;
	private bool _isSwitched = false;

	private GameObject _barOverlay = null;

	private GameObject _carEdit = null;
	private GameObject _carsShop = null;
	private GameObject _powerShop = null;

	/// <summary>
	/// Power-up type to open on; a value other than none makes OnEnable go to that power-up.
	/// onFinishAnim and _MoveToStartCar set it back to none.
	/// </summary>
	public static IPowerUp.powerUpType pType = IPowerUp.powerUpType.none;


	/// <summary>
	/// Caches camera defaults and UI element lookups by child path, so the HUD methods can run
	/// without searching again.
	/// </summary>
	void Awake ()
	{
		_instance = this;
		
		_currentPosition = camera3DShop.transform.localPosition;
		_targetPosition  = _currentPosition;
		_cameraDist      = camera3DShop.transform.localPosition.z;
		_cameraHeight    = camera3DShop.transform.localPosition.y;

		// Kept so onExit can snap the camera back to where the scene placed it.
		_origCameraPos   = _currentPosition;
		
		_moneyLabel      = getLabel("UserMoney/Label").GetComponent<MoneyLabel>();
		
		_accFiller       = getSprite("CarsShop/Acceleration/SkillContainer/Filler");
		_accAmount       = getLabel("CarsShop/Acceleration/SkillContainer/Filler/Value");
		_spdFiller       = getSprite("CarsShop/Speed/SkillContainer/Filler");
		_spdAmount       = getLabel("CarsShop/Speed/SkillContainer/Filler/Value");
		_hldFiller       = getSprite("CarsShop/Holding/SkillContainer/Filler");
		_hldAmount       = getLabel("CarsShop/Holding/SkillContainer/Filler/Value");
		_carCat          = getLabel("CarsShop/CarName/Cat");
		_carName         = getLabel("CarsShop/CarName/Name");
		_pwrName         = getLabel("PowerShop/PowerName/Name");

		_btnOpsBuyBtn    = getSprite("ButtonsOps/BuyButton");
		_btnOpsEquipeBtn = getSprite("ButtonsOps/EquipButton");
		_btnOpsLockBtn   = getSprite("ButtonsOps/LockedButton");
		_btnPrizeBtn     = getSprite("ButtonsOps/PrizeButton");

		_switchButton    = getGO("SwitchButton");
		_carButton       = getGO("SwitchButton/CarButton");
		_pwrButton       = getGO("SwitchButton/PowerUpButton");

		_lblCounterCount = getLabel("Counter/LabelCount");
		_lblCounterTotal = getLabel("Counter/LabelTotal");

		_hand            = getGO("PowerShop/Hand");
		_barOverlay      = getGO("Bar");
		_carsShop        = getGO("CarsShop");
		_powerShop       = getGO("PowerShop");
		_carEdit         = getGO("CarEditor");

	}

	/// <summary>
	/// Slots are built first, then the HUD, and only then is the camera sent to the start car or
	/// the requested power-up.
	/// </summary>
	void OnEnable()
	{
		_InitSlotGraphics();
		_ActivateArrows();
		this._UpdateHUD();

		if (pType == IPowerUp.powerUpType.none)
		{
			_MoveToStartCar();
		}
		else
		{
			_MoveToPowerUp();
		}
	}

	void OnDisable()
	{
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	private void Start()
	{
		// Runs after OnEnable, so edit mode is applied on top of the car view that OnEnable set
		// up.
		if (PanelShopManager.loadInEditMode == true)
		{
			PanelShopManager.loadInEditMode = false;
			WaitPanel.Instance.ShowOpened("label.loading", false);

			this.ActivateEditMode();
		}
	}

	public void onRightArrow()
	{
		// While moving between cars the edit, equip and buy buttons are hidden; the refresh in
		// onFinishAnim shows the right ones for the new car.
		if (ShopManager.Instance.State == ShopManager.ShopState.CARS || ShopManager.Instance.State == ShopManager.ShopState.EDIT)
		{
			_carsShop.transform.Find("EditButton").gameObject.SetActive(false);
			_btnOpsEquipeBtn.gameObject.SetActive(false);
			_btnOpsBuyBtn.gameObject.SetActive(false);
			_targetPosition = ShopManager.Instance.GetNextCarPosition();
		}
		else
		{
			_targetPosition = ShopManager.Instance.GetNextPowPosition();
		}

		// Shelf positions come without the camera's distance and height, so both are applied here
		// before the tween starts.
		_targetPosition.z = _cameraDist;
		_targetPosition.y += _cameraHeight;

		// Pulses the skill bars while the camera moves; this runs in power-up mode as well.
		this._AnimCarsSkills();
		this._ConfigAnim();
	}

	public void onLeftArrow()
	{
		if (ShopManager.Instance.State == ShopManager.ShopState.CARS || ShopManager.Instance.State == ShopManager.ShopState.EDIT )
		{
			_btnOpsEquipeBtn.gameObject.SetActive(false);
			_carsShop.transform.Find("EditButton").gameObject.SetActive(false);
			_btnOpsBuyBtn.gameObject.SetActive(false);
			_targetPosition = ShopManager.Instance.GetPrevCarPosition();
		}
		else
		{
			_targetPosition = ShopManager.Instance.GetPrevPowPosition();
		}

		_targetPosition.z = _cameraDist;
		_targetPosition.y += _cameraHeight;

		this._AnimCarsSkills();
		this._ConfigAnim();
	}

	public void onSwitchButton()
	{
		SoundManager.playFX(soundFX.fx_woosh, 1f);
		// Goes to the other shelf group; the panel fades out now and onFinishAnim fades it back
		// in.
		_targetPosition = ShopManager.Instance.GetNextStateShopPosition();

		_targetPosition.z = _cameraDist;
		_targetPosition.y += _cameraHeight;

		this._ConfigAnim();

		this._Hide();
	}

	/// <summary>
	/// A duration of -1 means "use _duration" (0.5 s). _MoveToStartCar and _MoveToPowerUp pass 0.01
	/// to jump almost at once.
	/// </summary>
	private void _ConfigAnim(float dur = -1f)
	{
		if (dur == -1f)
		{
			dur = this._duration;
		}

		TweenPosition tp = TweenPosition.Begin(camera3DShop.gameObject, dur, _targetPosition);
		// The tween calls onFinishAnim by name on this object, so that method must keep its name.
		tp.eventReceiver = this.gameObject;
		tp.callWhenFinished = "onFinishAnim";

		// Short moves get an overshoot curve: with a shelf delta of 2 the limit is 6, so a 4-unit
		// move reaches 105% of the way at 80% of the time, then settles. Longer moves go straight
		// from 0 to 1.
		if (Mathf.Abs(camera3DShop.transform.localPosition.x - _targetPosition.x) < (ShopManager.Instance.GetShelfDelta()*3f) )
		{
			
			tp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.8f, 1.05f), new Keyframe(1f, 1f));
		}
		else
		{
			tp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		}
	}
	
	// SKILLS (ACC, SPD, HLD)
	private void _ShowCarSkills()
	{
		_accFiller.fillAmount = Utils.getPercUnit(ShopManager.Instance.GetCurrentCarAcceleration(), 150f);
		// The label shows raw acceleration minus 50; an acceleration of 100 shows "50". Speed
		// below uses the same offset, and both bars use a scale of 150.
		_accAmount.text = (ShopManager.Instance.GetCurrentCarAcceleration() - 50f).ToString();
		
		_spdFiller.fillAmount = Utils.getPercUnit(ShopManager.Instance.GetCurrentCarSpeed(), 150f);
		_spdAmount.text = (ShopManager.Instance.GetCurrentCarSpeed() - 50f).ToString();
		
		_hldFiller.fillAmount = Utils.getPercUnit(ShopManager.Instance.GetCurrentCarHold(), 70f);
		// Hold uses a scale of 70 and adds 30 for display; a hold of 40 shows "70".
		_hldAmount.text  = (ShopManager.Instance.GetCurrentCarHold() + 30f).ToString();
	}
	
	// CAR NAME
	private void _ShowCarName()
	{
		CarShop car = ShopManager.Instance.GetCurrentCar();
		_carCat.text = ShopManager.Instance.GetCurrentCarCategory();
		_carName.text = ShopManager.Instance.GetCurrentCarName();
	}
	
	// POWER NAME
	private void _ShowPowerName()
	{
		// The power-up name is a translation key, so it goes through Translate before display.
		_pwrName.text = Translate.l(ShopManager.Instance.GetCurrentPowerName(), false);
	}
	
	// BUY BUTTONS
	private void _ShowBuyButton()
	{
		// Cases are checked in order: unowned prize car, then the selected car, then an owned car,
		// then unlocked, then locked. The power-up state always shows the buy button. In EDIT
		// state neither branch runs and the buttons stay as they were.
		if (ShopManager.Instance.State == ShopManager.ShopState.CARS)
		{
			CarShop car = ShopManager.Instance.GetCurrentCar();

			_btnPrizeBtn.gameObject.SetActive(false);
			
			if (car.isPrize && !car.isOwned)
			{
				_btnOpsBuyBtn.gameObject.SetActive(false);
				_btnOpsEquipeBtn.gameObject.SetActive(false);
				_btnOpsLockBtn.gameObject.SetActive(false);

				_btnPrizeBtn.gameObject.SetActive(true);
				
			}
			else
			{
				// The selected car shows only the edit button, since it is already equipped.
				if (ShopManager.Instance.IsCurrentCarSelected())
				{
					_btnOpsBuyBtn.gameObject.SetActive(false);
					_btnOpsEquipeBtn.gameObject.SetActive(false);
					_btnOpsLockBtn.gameObject.SetActive(false);
					_btnPrizeBtn.gameObject.SetActive(false);

					_carsShop.transform.Find("EditButton").gameObject.SetActive(true);
				}
				else if (ShopManager.Instance.IsCurrentCarOwned())
				{
					_btnOpsBuyBtn.gameObject.SetActive(false);
					_btnOpsEquipeBtn.gameObject.SetActive(true);
					_btnOpsLockBtn.gameObject.SetActive(false);
					_btnPrizeBtn.gameObject.SetActive(false);

					_carsShop.transform.Find("EditButton").gameObject.SetActive(true);
				}
				else
				{
					// An unowned car is buyable when unlocked; otherwise the lock button shows
					// instead.
					if (ShopManager.Instance.IsCurrentCarLocked() == false)
					{
						if (ShopManager.Instance.GetCurrentCarBuyType() == CarShop.CarBuyType.MONEY)
						{
							getSprite("ButtonsOps/BuyButton/Icon").spriteName = string.Empty;
						}
						else
						{
							getSprite("ButtonsOps/BuyButton/Icon").spriteName = "icon-money";
						}
						_btnOpsBuyBtn.gameObject.SetActive(true);
						_btnOpsEquipeBtn.gameObject.SetActive(false);
						_btnOpsLockBtn.gameObject.SetActive(false);
						_btnPrizeBtn.gameObject.SetActive(false);
					}
					else
					{
						_btnOpsBuyBtn.gameObject.SetActive(false);
						_btnOpsEquipeBtn.gameObject.SetActive(false);

						// Selected World TEXTURE!
						int thisCarWorld = ShopManager.Instance.GetCurrentCarWorld();
						// Only worlds 2 and 3 have a number texture; for any other world both
						// textures stay hidden.
						getGO("ButtonsOps/LockedButton/numTexture2").SetActive(thisCarWorld == 2);
						getGO("ButtonsOps/LockedButton/numTexture3").SetActive(thisCarWorld == 3);
						_btnOpsLockBtn.gameObject.SetActive(true);
					}


					getLabel("ButtonsOps/BuyButton/Label").text = Utils.CheckZeroFormatCurrency(ShopManager.Instance.GetCurrentCarPrice());

					_carsShop.transform.Find("EditButton").gameObject.SetActive(false);
				}
			}
		}
		else if (ShopManager.Instance.State == ShopManager.ShopState.POWERS)
		{
			_btnPrizeBtn.gameObject.SetActive(false);

			_btnOpsBuyBtn.gameObject.SetActive(true);
			_btnOpsEquipeBtn.gameObject.SetActive(false);
			_btnOpsLockBtn.gameObject.SetActive(false);

			getLabel("ButtonsOps/BuyButton/Label").text = Utils.CheckZeroFormatCurrency(ShopManager.Instance.GetCurrentPowPrice());
			getSprite("ButtonsOps/BuyButton/Icon").spriteName = "icon-money";
		}
	}
	
	// Finish camera tween
	public void onFinishAnim()
	{
		// Snaps the camera exactly to the target and stores it as current before the HUD reads the
		// new item.
		camera3DShop.transform.localPosition = _targetPosition;
		_currentPosition = _targetPosition;
		this._UpdateHUD();

		_Show();
		ShopManager.Instance.ResetRotationsItems();
		// Clearing the request means the next enable opens on the start car unless a caller sets
		// pType again.
		pType = IPowerUp.powerUpType.none;
	}
	
	// BUY THE CURRENT CAR
	public void onBuy()
	{
		float timeDelay = 1.5f;
		float timeDelayPowers = 0.6f;
		// Arrows stay off until the purchase result is handled, so the current item cannot change
		// while it is bought; each result branch turns them back on.
		this._DeactivateArrows();

		ShopManager.Instance.BuyCurrentElement(delegate(ShopManager.ItemShopState res)
		{
			switch(res)
			{
			case ShopManager.ItemShopState.OWNED:
			case ShopManager.ItemShopState.PURCHASED:

				if (ShopManager.Instance.State == ShopManager.ShopState.CARS)
				{
					AchievementManager.CarBuyed();

					_btnOpsBuyBtn.gameObject.SetActive(false);
					_btnOpsEquipeBtn.gameObject.SetActive(false);
					_btnOpsLockBtn.gameObject.SetActive(false);
					
					// Money label updates after 1.5 s, then at 2.0 s the bought car is equipped
					// and the arrows come back.
					Utils.CallDelayCoroutine(() =>{
						
						_moneyLabel.changeMoney(User.getUserMoney());
						
					}, timeDelay, this);
				
					Utils.CallDelayCoroutine(() =>
					{
						this.onEquip();
						this._ActivateArrows();
						
					}, timeDelay + 0.5f, this);

				}
				else if (ShopManager.Instance.State == ShopManager.ShopState.POWERS)
				{
					Utils.CallDelayCoroutine(() =>{
						
						_moneyLabel.changeMoney(User.getUserMoney());
						_ActivateArrows();

					}, timeDelayPowers, this);
					
					// Starts the slot animation on the currently active slot's MenuPowerUpShop
					// after a power-up purchase.
					int actSlot = ShopManager.GetCurrentSlotActive();
					
					MenuPowerUpShop shop = getGO("PowerShop/Slot/Grid/Slot" + actSlot).GetComponent<MenuPowerUpShop>();
					shop.activeAnimation = true;
					
					this._UpdateHUD();
				}
			break;
			case ShopManager.ItemShopState.NO_MONEY:
					//mensaje, ir a boutique
				ModalPanel.Instance.onClickOk += delegate {
					FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.lowCredits);
					PurchasePanel.Instance.Show();
				};
				ModalPanel.Instance.ShowModal("shop.buy.noCredits", "!");
				this._ActivateArrows();
					
					break;
				case ShopManager.ItemShopState.NO_SLOTS:

					ModalPanel.Instance.ShowModal("shop.buy.noSlot", "!");
					this._ActivateArrows();
					break;
				case ShopManager.ItemShopState.MAX_POW:
					ModalPanel.Instance.ShowModal("shop.buy.maxPowerUpForType", "!");
					this._ActivateArrows();
					break;
					
					default:
					this._ActivateArrows();
					break;
			}
		});
	}
	
	// EQUIP THE CURRENT CAR
	public void onEquip()
	{
		// Does nothing outside the car state; the HUD refresh then switches the buttons to the
		// selected-car layout.
		if(ShopManager.Instance.State == ShopManager.ShopState.CARS)
		{
			FlurryEvents.Instance.EquippedCar(ShopManager.Instance.GetCurrentCarId());
			ShopManager.Instance.SetCurrentCarSelected();
			this._UpdateHUD();
		}
	}

	public void onExit()
	{
		// Resets ShopManager and puts the camera back at its original position with no tween.
		ShopManager.Instance.Reset();
		camera3DShop.transform.localPosition = _origCameraPos;
		this._UpdateHUD();
	}

	public void onGiftBag()
	{
		GiftBagPanel.Instance.ShowGift();
	}

	public void onPrizeCarSelected()
	{
		// A car tied to an achievement shows that achievement for 5 s; other prize cars show a 2 s
		// toast with the car's world and level.
		IP.Achievement aP = AchievementManager.GetAchievementByCar(ShopManager.Instance.GetCurrentCarId());

		if (aP != null)
		{
			// Mostrar logro
			NotificationPanel.Instance.ShowAchievement(aP, 5f, true);
		}
		else
		{
			CarShop thisCar = ShopManager.Instance.GetCurrentCar();
			NotificationPanel.Instance.ShowToast(thisCar.world, thisCar.level, 2f);
		}
	}

	private void _UpdateHUD()
	{

		// The default case shares the CARS branch, so any other state shows the car view.
		switch(ShopManager.Instance.State)
		{
		case ShopManager.ShopState.CARS:
		default:
			this._ShowCarSkills();
			this._ShowCarName();
			_switchButton.SetActive(true);
			_carButton.SetActive(false);
			_pwrButton.SetActive(true);

			// Counters are 1-based: index 0 shows "1" of the total.
			_lblCounterCount.text = (ShopManager.Instance.GetCurrentCarIndex() + 1).ToString();
			_lblCounterTotal.text = (ShopManager.Instance.GetTotalCars()).ToString();

			this.transform.FindChild("PowerShop").gameObject.SetActive(false);
			this.transform.FindChild("CarsShop").gameObject.SetActive(true);

			_carEdit.SetActive(false);
			break;
		case ShopManager.ShopState.POWERS:
			this.UpdateSlots();
			this._ShowPowerName();
			_switchButton.SetActive(true);
			_carButton.SetActive(true);
			_pwrButton.SetActive(false);

			_lblCounterCount.text = (ShopManager.Instance.GetCurrentPowIndex() + 1).ToString();
			_lblCounterTotal.text = (ShopManager.Instance.GetTotalPowers()).ToString();


			this.transform.FindChild("PowerShop").gameObject.SetActive(true);
			this.transform.FindChild("CarsShop").gameObject.SetActive(false);
			break;
		case ShopManager.ShopState.EDIT:
			// EDIT hides the bar, the skill rows, the edit button, the arrows and the switch;
			// DeactivateEditMode turns these back on.
			this._barOverlay.SetActive(false);
			_carsShop.transform.Find("Acceleration").gameObject.SetActive(false);
			_carsShop.transform.Find("Holding").gameObject.SetActive(false);
			_carsShop.transform.Find("Speed").gameObject.SetActive(false);
			_carsShop.transform.Find("EditButton").gameObject.SetActive(false);
			

			this._DeactivateArrows();
			_switchButton.SetActive(false);
			_btnOpsEquipeBtn.gameObject.SetActive(false);
			_powerShop.SetActive(false);

			this._ShowCarName();
			
			_lblCounterCount.text = (ShopManager.Instance.GetCurrentCarIndex() + 1).ToString();
			_lblCounterTotal.text = (ShopManager.Instance.GetTotalCars()).ToString();

			_carEdit.SetActive(true);
			break;
		}

		// Runs after every branch, so buttons always match the state that was just drawn.
		this._ShowBuyButton();

		if (OnUpdateHud != null)
		{
			OnUpdateHud();
		}

	}

	private void _AnimCarsSkills()
	{
		// Stops overlapping pulses. The flag is cleared by the first tween that finishes.
		if (this._isSkillsAnimating == true)
			return;

		GameObject[] skills = GameObject.FindGameObjectsWithTag("SkillContainer");
		this._isSkillsAnimating = true;

		for (int i = 0; i < skills.Length; i++)
		{
			TweenScale ts = TweenScale.Begin(skills[i], 0.5f, skills[i].transform.localScale * 1.1f);
			ts.eventReceiver = this.gameObject;
			ts.callWhenFinished = "_OnFinishSkillsAnimation";
			// The curve rises to 1 at the midpoint and falls back to 0, so each container grows by
			// 10% and returns to its start scale within 0.5 s.
			ts.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
		}
	}

	private void _OnFinishSkillsAnimation()
	{
		this._isSkillsAnimating = false;
	}
		
	private void _Hide()
	{
		// Fades the whole panel over 0.15 s (30% of the 0.5 s duration); _Show fades it back the
		// same way.
		TweenAlpha.Begin(this.gameObject, this._duration * 0.3f, 0);
	}

	private void _Show()
	{
		TweenAlpha.Begin(this.gameObject, this._duration * 0.3f, 1);
	}


	public void swapSlots(int i, int j)
	{
		ShopManager.swapSlot(i, j);
		UpdateSlots();
	}

	public void sellSlot(int i, bool sellAll = false)
	{
		// Slots are redrawn only when ShopManager reports the sale succeeded.
		if (ShopManager.sellSlot(i, sellAll))
		{
			UpdateSlots();
		}
	}

	public void UpdateSlots()
	{
		// Reloads the user's power-ups into ShopManager.Slots before the grid is redrawn from
		// them.
		ShopManager.CheckUserPowerup();
		_InitSlotGraphics();
	}

	private void _InitSlotGraphics()
	{
		//reset
		for (int i=0; i<3; i++)
		{
			// All three slot objects are hidden first, so slots with no matching entry stay
			// hidden.
			getGO("PowerShop/Slot/Grid/Slot" + i).SetActive(false);
		}

		if (ShopManager.Slots != null)
			for (int i=0; i<ShopManager.Slots.Length; i++)
			{
				getGO("PowerShop/Slot/Grid/Slot" + i).SetActive(true);
				getGO("PowerShop/Slot/Grid/Slot" + i).GetComponent<MenuPowerUpShop>().refresh(ShopManager.Slots[i]);
			}
	}



	/// <summary>
	/// MOVE TO START WHEN ENTER SHOP
	/// </summary>
	private void _MoveToStartCar()
	{
		// The camera jumps to the requested start car and the shop state is forced to CARS.
		_targetPosition = ShopManager.Instance.GetCarPositionId(startCarId);

		if (startAnimGift)
		{
			startAnimGift = false;
			ShopManager.Instance.FlashAnimCar(0.3f);
		}


		_targetPosition.z = _cameraDist;
		_targetPosition.y += _cameraHeight;

		pType = IPowerUp.powerUpType.none;
		ShopManager.Instance.State = ShopManager.ShopState.CARS;
		this._ConfigAnim(0.01f);
	}

	private void _MoveToPowerUp()
	{
		// Does nothing while no type is requested; otherwise it switches to the power-up state and
		// jumps to that type's shelf.
		if (pType != IPowerUp.powerUpType.none)
		{
			_targetPosition = ShopManager.Instance.GetPowPositionType(pType);

			_targetPosition.z = _cameraDist;
			_targetPosition.y += _cameraHeight;
		

			ShopManager.Instance.State = ShopManager.ShopState.POWERS;
			this._ConfigAnim(0.01f);
		}
	}

	public void AnimHand()
	{
		//MOVIENDO LA MANO
		GameObject o = Resources.Load<GameObject>("Prefabs/Shop/HandTouchEffect");
		o.particleSystem.startDelay = 0.1f;
		o.GetComponent<RenderQueueModifier>().m_target = _hand.transform.FindChild("Sprite").GetComponent<UISprite>();
		o = (GameObject) Instantiate(o);
		o.transform.parent = _hand.transform;
		o.transform.localPosition = Vector3.zero;


		// The hand starts on the slot grid and moves to the recycle bin over 1 s after a 0.5 s
		// delay.
		_hand.transform.localPosition = this.transform.FindChild("PowerShop/Slot/Grid").localPosition;

		TweenPosition tp = TweenPosition.Begin(_hand, 1f, this.transform.FindChild("PowerShop/RecycleBin").localPosition);
		tp.eventReceiver = this.gameObject;
		tp.callWhenFinished = "_FinishAnimHand";
		tp.delay = 0.5f;

		_hand.transform.FindChild("Sprite").gameObject.SetActive(true);
	}

	private void _FinishAnimHand()
	{
		// Hides the hand sprite 0.2 s after the hand tween ends.
		Utils.CallDelayCoroutine(() =>
		{
			this.transform.FindChild("PowerShop/Hand/Sprite").gameObject.SetActive(false);
		}, 0.2f, this);
	}

	/// <summary>
	/// The switch to edit happens inside the wait modal's show callback, behind the loading screen.
	/// The modal closes 0.25 s later, and the device back button is set to leave edit mode.
	/// </summary>
	public void ActivateEditMode()
	{
		WaitPanel.Instance.onShowModal += delegate
		{
			this._Hide();
			Utils.AddNativeBackButtonOp(this.DeactivateEditMode, false);
			ShopManager.Instance.State = ShopManager.ShopState.EDIT;
			_instance._UpdateHUD();
			this._Show();

			Utils.CallDelayCoroutine(() =>
			                         {
				WaitPanel.Instance.CloseModal();
			}, 0.25f, null);
		};

		WaitPanel.Instance.ShowModal("label.loading", false);

	}

	/// <summary>
	/// Undoes edit mode behind the loading modal: state goes back to CARS, the hidden bar, skill
	/// rows and arrows return, and the HUD is redrawn.
	/// </summary>
	public void DeactivateEditMode()
	{
		WaitPanel.Instance.onShowModal += delegate {

			_instance._Hide();

			ShopManager.Instance.State = ShopManager.ShopState.CARS;


			_instance._barOverlay.SetActive(true);
			_instance._carsShop.transform.Find("Acceleration").gameObject.SetActive(true);
			_instance._carsShop.transform.Find("Holding").gameObject.SetActive(true);
			_instance._carsShop.transform.Find("Speed").gameObject.SetActive(true);


			_instance._ActivateArrows();
			_instance._UpdateHUD();
			_instance._Show();

			
			Utils.CallDelayCoroutine(() =>
			{
				WaitPanel.Instance.CloseModal();
			}, 0.25f, null);
		};
		
		WaitPanel.Instance.ShowModal("label.loading", false);
	}

	private void _ActivateArrows()
	{
		getGO("LeftArrow").SetActive(true);
		getGO("RightArrow").SetActive(true);
	}

	private void _DeactivateArrows()
	{
		getGO("LeftArrow").SetActive(false);
		getGO("RightArrow").SetActive(false);
	}



	public void OnClickCustomizeButton()
	{
		// Builds a web address from the current car id and opens it outside the game.
		int idAuto = ShopManager.Instance.GetCurrentCarId();
		string url = "http://cars.example/customize/car" + idAuto + "?game=1";
		FlurryEvents.Instance.Web(FlurryEvents.WebCalls.carCustomization, url);
		Application.OpenURL(url);
	}

	/// <summary>
	/// The overvolt price is charged as soon as the user can pay; equal money is enough. The skill
	/// is set and saved only in the overvolt animation callback, and cb gets true there. If money
	/// is short, the no-credits modal shows and cb gets false at once.
	/// </summary>
	public void OnBuyOvervolt(CarShop.SkillType type, System.Action<bool> cb = null)
	{
		CarShop car = ShopManager.Instance.GetCurrentCar();

		if (User.getUserMoney() >= car.overvoltPrice)
		{
			User.addUserMoney(-1*car.overvoltPrice);

			ShopManager.Instance.StartAnimOvervoltCar(()=>{
				car.Overvolt.SetOvervoltSkill(type);
				FlurryEvents.Instance.CarOverVolted(car.id, type);
				User.SetCarOvervolt(car.id, car.Overvolt.GetOvervoltStringFormat());

				if (cb != null)
					cb(true);	

			});			
		}
		else
		{
			ModalPanel.Instance.onClickOk += delegate {
				FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.lowCredits);
				PurchasePanel.Instance.Show();
			};

			ModalPanel.Instance.ShowModal("shop.buy.noCredits", "!");	
			if (cb != null)
				cb(false);																														
		}
	}

}


//  POWERS
public class PowerShop : AShopItem
{
	/// <summary>
	/// Holds one power-up item's type, sprite name and amount on top of the shared shop item data.
	/// </summary>
	public IPowerUp.powerUpType type;
	public string sprite;
	
	// powers class
	public PowerShop(int id, float price, string model, int type, int level, int world, string name)
	:base(id, price, level, world, model, name)
	{
		this.type   = (IPowerUp.powerUpType)type;
		FormattedPrice = Utils.formatCurrency(price, 0);
		// Uses the integer type in the sprite name, so type 3 gives "powerup3".
		sprite = "powerup" + type;
	}
	
	// POWERS LIST
	// clone
	public PowerShop(PowerShop p) : base(p.id, p.price, p.level, p.world, p.model, p.name)
	{	
		// Copies type, formatted price and sprite; Qnt is not copied, so a clone starts at 0.
		this.type   = p.type;
		this.FormattedPrice = p.FormattedPrice;
		sprite = p.sprite;
	}

	// amount
	public int Qnt
	{
		get;
		set;
	}
}
