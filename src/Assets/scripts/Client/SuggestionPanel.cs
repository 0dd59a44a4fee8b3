/*
 * Shows a tip popup as a lazily created singleton, in either a shop variant or a special/customize
 * variant, each with its own character texture, button and balloon text. Show stores optional
 * button and close callbacks, registers a native back-button op and fades the panel in. While the
 * pulse is active, the button row scales every frame along an AnimationCurve; pressing the button
 * pauses it. Only shop suggestions bump a show counter kept in PPCache, and a separate customize
 * counter is exposed for callers to increase.
 */
using UnityEngine;

[RequireComponent (typeof(UIPanel))]
public class SuggestionPanel : FinderBaseClass {

	public enum SuggestionType {
		SHOP,
		SPECIAL,
		CUSTOMIZE
	}

	protected float time = 0.7f;
	private const float ANIM_DURATION = 1f;
	/// <summary>
	/// Pulse amplitude: the button row scales between 1 and 1 plus 0.1 times the curve value.
	/// </summary>
	private const float ANIM_WIDTH = 0.1f;

	protected GameObject _container;
	protected UITexture _char;
	protected UITexture _balloon;
	protected UILabel _balloonTips;
	protected GameObject _btnShop;
	protected GameObject _btnSpecial;
	protected GameObject _btnWrap;
	/// <summary>
	/// Guards the lookup of child references, which Show can need before Unity has called Start.
	/// </summary>
	protected bool _initialized;

	private bool _activePulse = true;
	public Texture2D shopTexture;
	public Texture2D specialTexture;
	public AnimationCurve anim;
	private System.Action _btnCallback;
	private System.Action _closeCallback;
	private float _timeAnim;

	/// <summary>
	/// Both counters are stored in PPCache under hashed keys rather than under the plain names.
	/// </summary>
	private static string _ppShowCount = Utils.hash("ShowCount");
	private static string _ppShowCustom = Utils.hash("ShowCustom");
	private static SuggestionPanel _instance = null;
	public static SuggestionPanel Instance {
		get {
			if (_instance == null) {
				UICamera camera = GameObject.FindObjectOfType<UICamera>();
				GameObject go = (GameObject) Instantiate (Resources.Load("Prefabs/GUI/SuggestionPanel"));
				go.transform.parent = camera.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				_instance = go.GetComponent<SuggestionPanel>();
			}
			return _instance;
		}
	}

	public static bool isOpened() {
		if (_instance==null) {
			return false;
		}
		return Instance.gameObject.activeSelf;
	}

	private void Awake() {
		_instance = this;
	}

	protected virtual void Start () {
		if (!_initialized) {
			_container = get<GameObject>("Container");
			_char = get<UITexture>("Container/Char");
			_balloon = get<UITexture>("Container/Balloon");
			_balloonTips = get<UILabel>("Container/Balloon/Label");
			_btnWrap = get<GameObject>("Container/BtnWrap");
			_btnShop = get<GameObject>("Container/BtnWrap/ShopButton");
			_btnSpecial = get<GameObject>("Container/BtnWrap/SpecialButton");
			_timeAnim = 0f;
			_initialized = true;
		}
	}

	public virtual GameObject Show(SuggestionType t = SuggestionType.SHOP, System.Action btnCb = null, System.Action closeCb = null) {
		// Special and customize suggestions are refused while the purchase panel is open, and the
		// caller gets null instead of the container.
		if ((t == SuggestionType.SPECIAL || t == SuggestionType.CUSTOMIZE) && PurchasePanel.isOpened()) {
			return null;
		}
		// In the race scene the back button is initialised and global animation is stopped; the
		// back-button op below undoes both.
		if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene) {
			Utils.InitNativeBackButton ();
			Client.GlobalActiveAnim = false;
		}
		
		if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu) {
			if ((SceneSingleton<TransitionMenu>.Instance.getCurrentPanel () == SceneSingleton<TransitionMenu>.Instance.PanelShop ||
				SceneSingleton<TransitionMenu>.Instance.getCurrentPanel () == SceneSingleton<TransitionMenu>.Instance.PanelSplash)) {
				Client.GlobalActiveAnim = false;
			}
		}
		Utils.AddNativeBackButtonOp(() => {
			Close();
			if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu) {
				if ((SceneSingleton<TransitionMenu>.Instance.getCurrentPanel () == SceneSingleton<TransitionMenu>.Instance.PanelShop ||
					SceneSingleton<TransitionMenu>.Instance.getCurrentPanel () == SceneSingleton<TransitionMenu>.Instance.PanelSplash)) {
					Client.GlobalActiveAnim = true;
				}
			}
			if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene) {
				Utils.DiscardNativeBackButton();
				Client.GlobalActiveAnim = true;
			}
		});
		// Makes sure the child references exist when Show runs before the first Start.
		if (!_initialized) Start();
		SoundManager.playFX (soundFX.fx_woosh, 1.0f);
		// Both callbacks are replaced on every Show, so a null argument clears the previous one.
		_btnCallback = btnCb;
		_closeCallback = closeCb;
		// Resets any pulse scale left over from a previous showing.
		_btnWrap.transform.localScale = Vector3.one;
		gameObject.SetActive(true);
		
		switch (t) {
		case SuggestionType.SHOP:
			_ShowShop();
			// Only the shop variant counts towards GetShowCount.
			_IncreaseShowCount();
			break;
		case SuggestionType.SPECIAL: case SuggestionType.CUSTOMIZE:
			_ShowSpecial(t);
			break;
		default:
			_ShowSpecial();
			break;
		}
		// Alpha is forced to 0 first, so each showing fades in from transparent.
		GetComponent<UIPanel>().alpha = 0f;
		TweenAlpha.Begin(gameObject, time, 1.0f);
		return _container;
	}

	// Close Popup
	public void Close() {
		// The close callback runs when the fade-out starts, before the panel is deactivated.
		if(_closeCallback != null) {
			_closeCallback();
		}
		TweenAlpha t = TweenAlpha.Begin(this.gameObject, time, 0f);
		t.eventReceiver = gameObject;
		t.callWhenFinished = "_Deactivate";
	}

	private void _Deactivate()
	{
		gameObject.SetActive(false);
	}
	
	private void Update() {
		if (_activePulse) {
			_timeAnim+=Time.deltaTime;
			// Scale on both axes is 1 + 0.1 × anim(t / 1 s), so a curve value of 0.5 gives 1.05;
			// _timeAnim is never reset, so values past 1 follow the curve's wrap mode.
			_btnWrap.transform.localScale = new Vector3(ANIM_WIDTH*anim.Evaluate(_timeAnim/ANIM_DURATION)+1f, ANIM_WIDTH*anim.Evaluate(_timeAnim/ANIM_DURATION)+1f, 1f);
		}
	}

	private void _ShowShop() {
		_char.mainTexture = shopTexture;
		_btnSpecial.SetActive(false);
		_btnShop.SetActive(true);
		_balloonTips.text = Translate.l ("label.suggestion.shop1");
	}
	
	private void _ShowSpecial(SuggestionType t = SuggestionType.SPECIAL) {
		_char.mainTexture = specialTexture;
		_btnSpecial.SetActive(true);
		_btnShop.SetActive(false);
		if (t == SuggestionType.CUSTOMIZE) {
			_balloonTips.text = Translate.l("label.suggestion.cutomize");
		} else {
			_balloonTips.text = Translate.l ("multiplayer.NoPremiumMaxMatch");
		}
	}

	public void OnBtnClick() {
		// Runs the native back-button handling before the button callback.
		Utils.onNativeBackButton ();
		if (_btnCallback != null) {
			_btnCallback();
		}
	}

	public void OnBtnPress() {
		// Pressing freezes the pulse at its current scale; releasing resumes it from the same
		// time, because _timeAnim is not reset.
		_activePulse = false;
	}

	public void OnBtnRelease() {
		_activePulse = true;
	}
	
	public static int GetShowCount() {
		return PPCache.GetInt(_ppShowCount, 0);
	}
	
	private static void _IncreaseShowCount() {
		int cnt = GetShowCount();
		// Pre-increment stores count + 1, so the first call stores 1 because the default is 0.
		PPCache.SetInt(_ppShowCount, ++cnt);
	}

	public static int GetShowCustom() {
		return PPCache.GetInt(_ppShowCustom, 0);
	}
	
	public static void IncreaseShowCustom() {
		int cnt = GetShowCustom();
		PPCache.SetInt(_ppShowCustom, ++cnt);
	}
}
