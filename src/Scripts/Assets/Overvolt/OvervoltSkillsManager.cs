/*
 * Drives one car skill's overvolt button in the shop through a small state machine: a bolt icon, a
 * price-to-buy view, and the active overvolt look. On enable it subscribes its refresh to the
 * shop's HUD update event and refreshes at once, picking a view from the current car's owned flag
 * and the overvolt flag for its skill type. Clicks move bolt to price, then price to a purchase
 * request. While overvolted, Update replays a sound and effect at random intervals.
 */
using UnityEngine;

public class OvervoltSkillsManager : FinderBaseClass 
{
	private enum BtnState
	{
		/// <summary>
		/// NONE matches neither click branch, so clicks do nothing during the price tween or when
		/// the car is not owned.
		/// </summary>
		NONE, BOLT, PRICE, OVER
	}

	// EDITOR PROPERTIES
	private UIWidget btnOver;
	private GameObject iconBolt;
	private UILabel labelPrice;
	private GameObject buyObj;
	private UISprite sklCont;
	private GameObject iconBoltOver;
	public CarShop.SkillType type;
	private GameObject effect;

	// ATTRIBUTES
	private BtnState state = BtnState.BOLT;

	private bool _loopAnimation;
	private float _loopAnimationTime;
	private float _loopAnimationDelay;

	/// <summary>
	/// Static, so one pending purchase blocks clicks on every instance until its callback or
	/// animation clears it.
	/// </summary>
	public static bool locked = false;

	void Awake()
	{
		btnOver = get<UIWidget>("Overvolt/Btn");
		iconBolt = get<GameObject>("Overvolt/Btn/IconBolt");
		labelPrice = get<UILabel>("Overvolt/Btn/Buy/LabelPrice");
		buyObj = get<GameObject>("Overvolt/Btn/Buy");
		sklCont = get<UISprite>("SkillContainer");
		iconBoltOver = get<GameObject>("Overvolt/BoltOver");
		effect = get<GameObject> ("Overvolt/effect");
	}

	void OnEnable()
	{
		if (PanelShopManager.IsInstanced()){
			// Removing before adding keeps repeated enables from subscribing the handler twice.
			PanelShopManager.Instance.OnUpdateHud -= _refresh;
			PanelShopManager.Instance.OnUpdateHud += _refresh;
		}
		_refresh ();
	}

	void Start()
	{
	}

	void Update()
	{
		if (_loopAnimation && Client.GlobalActiveAnim)
		{
			_loopAnimationTime += Time.deltaTime;
			// Time only accumulates while global animation is on; with a delay of 5.3, the sound
			// and effect fire after 5.3 such seconds, then a new 4 to 8 second delay is drawn.
			if(_loopAnimationTime >= _loopAnimationDelay)
			{
				_loopAnimationTime = 0f;
				_loopAnimationDelay = Random.Range(4f,8f);
				SoundManager.playFX( soundFX.fx_unlock_level, 1f );
				effect.SetActive(true);
			}
		}
	}

	public void ShowBolt()
	{
		_loopAnimation = false;
		buyObj.SetActive (false);
		iconBolt.SetActive (true);
		iconBoltOver.SetActive (false);
		sklCont.color = new Color(1f,1f,1f);
		btnOver.gameObject.SetActive (true);
		btnOver.width = 50;
		BoxCollider col = btnOver.GetComponent<BoxCollider>();
		col.size = new Vector3( 180f, col.size.y, 0f );
		col.center = new Vector3( -40f, col.center.y, 0f );
		state = BtnState.BOLT;
	} // ShowBolt

	public void ShowPrice()
	{
		_loopAnimation = false;
		// Clicks are ignored for the 0.2 second widen tween; PRICE is set only once it finishes.
		state = BtnState.NONE;
		TweenWidth tw = TweenWidth.Begin (btnOver, .2f, 115);
		tw.AddOnFinished ( delegate() 
		{
			buyObj.SetActive (true);
			iconBolt.SetActive (false);
			iconBoltOver.SetActive (false);
			sklCont.color = new Color(1f,1f,1f);
			btnOver.gameObject.SetActive (true);
			BoxCollider col = btnOver.GetComponent<BoxCollider>();
			col.size = new Vector3( 240f, col.size.y, 0f );
			col.center = new Vector3( -5f, col.center.y, 0f );
			state = BtnState.PRICE;			
		});
		
	} // ShowPrice

	public void ShowOvervolt()
	{
		_loopAnimationTime = 0f;
		_loopAnimationDelay = Random.Range(4f,8f);
		buyObj.SetActive (false);
		iconBolt.SetActive (false);
		btnOver.gameObject.SetActive (false);
		sklCont.color = Palette.GREEN;
		iconBoltOver.SetActive (true);
		_loopAnimation = true;
		state = BtnState.OVER;
	}
	
	public void OnBtnClick()
	{
		if(locked) return;

		if( state == BtnState.BOLT )
		{
			ShowPrice();
		}
		else if( state == BtnState.PRICE )
		{
			locked = true;
			PanelShopManager.Instance.OnBuyOvervolt( type, delegate( bool res ) 
			{
				// On failure the lock is released at once; on success it stays set until the scale
				// animation completes.
				if( res ) _AnimateOvervolt();
				else locked = false;
			});
		}
	}

	private void _refresh()
	{
		CarShop shop = SceneSingleton< ShopManager >.Instance.GetCurrentCar();
		if( !shop.isOwned )
		{
			_OffAll ();
			return;
		}
		_loopAnimation = false;

		bool active = false;
		switch( type )
		{
		case CarShop.SkillType.ACCELERATION:
			active = shop.Overvolt.overvoltAcc == 1;
		break;
		case CarShop.SkillType.SPEED:
			active = shop.Overvolt.overvoltSpeed == 1;
		break;
		case CarShop.SkillType.HOLDING:
			active = shop.Overvolt.overvoltHold == 1;
		break;
		// Other skill types return with widgets and the price label left as they were.
		default :
			return;
		}
		labelPrice.text = shop.overvoltPrice.ToString();
		if( active  ) ShowOvervolt ();
		else ShowBolt ();


	}// _refresh

	private void _AnimateOvervolt()
	{
		// The scale is saved before being set to 30, so the tween shrinks the icon back to it.
		Vector3 org  = iconBoltOver.transform.localScale;
		iconBoltOver.SetActive (true);
		iconBoltOver.transform.localScale = new Vector3( 30f, 30f, 0f );
		TweenScale tw = TweenScale.Begin( iconBoltOver, 0.2f, org );
		tw.AddOnFinished (delegate() 
		{
			ShowOvervolt();
			SoundManager.playFX(soundFX.fx_overvolt_skill, 1f);
			effect.SetActive(true);
			locked = false;
		});
	}// _AnimateOvervolt

	private void _OffAll()
	{
		_loopAnimation = false;
		buyObj.SetActive (false);
		iconBolt.SetActive (false);
		btnOver.gameObject.SetActive (false);
		sklCont.color = new Color(1f,1f,1f);
		iconBoltOver.SetActive (false);
		effect.SetActive (false);
		state = BtnState.NONE;
	}

} // OvervoltSkillsManager
