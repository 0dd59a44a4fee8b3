/*
 * Shows a blocking wait modal as a singleton that slides its box in from the prefab position and
 * fades an overlay to half alpha. While the modal is shown and counting, Update accumulates time
 * and, after 30 s, reveals a cancel button that is also bound to the native back button.
 * CloseModal reverses the animation. The show and close events are cleared after they fire, and
 * the cancel event is cleared on every close.
 */
using UnityEngine;
using System;

[RequireComponent (typeof(UIPanel))]
public class WaitPanel : FinderBaseClass {

	/// <summary>
	/// Seconds of counted visibility before the panel is treated as stuck and offers cancel.
	/// </summary>
	private const float MAX_TIME_WAIT = 30;
	
	private float _elapsedTimeWait;
	private bool	_isStuck;
	private bool _counting;
	
	private static WaitPanel _instance;

	public event Action onShowModal;

	public event Action onCloseModal;

	public event Action onClickCancel;

	public static WaitPanel Instance {
		get {
			if(_instance == null) {
				UICamera camera = GameObject.FindObjectOfType<UICamera>();
				GameObject go = (GameObject) Instantiate (Resources.Load("Prefabs/GUI/WaitPanel"));
				go.transform.parent = camera.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				_instance = go.GetComponent<WaitPanel>();
				// Records the prefab's modal position as the starting point that CloseModal tweens
				// back to.
				_instance.initialPosition = _instance.getGO("Modal").transform.localPosition;
			}
			return _instance;
		}
	}

	protected UISprite 			overlayer;
	protected GameObject		modal;
	protected GameObject 		cancelButton;
	protected UILabel 			text;
	protected TweenPosition		tp;

	private Vector3				initialPosition = Vector3.zero;
	protected float time = 0.5f;
	protected bool visible;

	public bool isVisible
	{
		get {
			return visible;
		}
	}

	public string Text
	{
		get{return text.text;}
		// Ignored while hidden; the value is a translation key.
		set{if(isVisible) text.text = Translate.l(value);}
	}

	private void Awake() {
		_instance = this;
		overlayer = getSprite("Overlayer");
		modal = getGO("Modal");
		cancelButton = getGO("Modal/CancelButton");
		text = getLabel("Modal/Text");
		_isStuck = false;
		_elapsedTimeWait = 0f;
	}

	private void Update() {
		// Once stuck, counting stops until ShowModal, ShowOpened, CloseModal or
		// OnCloseModalComplete clears the flag.
		if (_counting && visible && !_isStuck) {
			// The cancel button appears on the first frame after more than 30 s have accumulated.
			if (_elapsedTimeWait>MAX_TIME_WAIT) {
				_elapsedTimeWait = 0f;
				_isStuck = true;
				_ShowCancelButton();
			} else {
				_elapsedTimeWait+=Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Calling again while visible only restarts the stuck timer and hides the cancel button; text,
	/// animation and showCancelButton are ignored.
	/// </summary>
	public virtual WaitPanel ShowModal(string text = "label.loading", bool showCancelButton = false) {
		_elapsedTimeWait = 0f;
		_isStuck = false;
		_counting = true;
		cancelButton.SetActive (false);
		if (!visible) {
			Utils.DiscardNativeBackButton();
			SoundManager.playFX (soundFX.fx_woosh, 1.0f);
			visible = true;
			gameObject.SetActive(true);
			if (showCancelButton) {
				_ShowCancelButton();
			}
			this.text.text = Translate.l(text);
			TweenAlpha.Begin(overlayer.gameObject, time, 0.5f);
			tp = TweenPosition.Begin(modal, time, Vector3.zero);
			tp.animationCurve = TweenAnimations.rebound;
			tp.eventReceiver = gameObject;
			tp.callWhenFinished = "OnShowModalComplete";
		}
		return this;
	}
	
	/// <summary>
	/// Shows at once with the overlay at half alpha and the modal already centred, without sound;
	/// the zero-distance tween still fires OnShowModalComplete.
	/// </summary>
	public virtual WaitPanel ShowOpened(string text = "label.loading", bool showCancelButton = false) {
		_elapsedTimeWait = 0f;
		_isStuck = false;
		_counting = true;
		cancelButton.SetActive (false);
		Utils.DiscardNativeBackButton();
		visible = true;
		gameObject.SetActive(true);
		if (showCancelButton) {
			_ShowCancelButton();
		}
		this.text.text = Translate.l(text);
		overlayer.alpha = 0.5f;
		modal.transform.localPosition = Vector3.zero;
		tp = TweenPosition.Begin(modal, time, Vector3.zero);
		tp.animationCurve = TweenAnimations.rebound;
		tp.eventReceiver = gameObject;
		tp.callWhenFinished = "OnShowModalComplete";
		return this;
	}

	public WaitPanel CloseModal() {
		if (visible) {
			Utils.InitNativeBackButton();
			// _ShowCancelButton pushed a back-button op, so that op is removed whenever the cancel
			// button is showing.
			if (cancelButton.activeSelf) {
				D.L("[DEBUG][MODAL] Remove Back Button Op");
				Utils.RemoveLastNativeBackButtonOp();
			}
			SoundManager.playFX (soundFX.fx_woosh, 1.0f);
			visible = false;
			TweenAlpha t = TweenAlpha.Begin(overlayer.gameObject, time, 0f);
			t.eventReceiver = gameObject;
			t.callWhenFinished = "OnCloseModalComplete";		
			// Playing the show tween in reverse from the recorded start slides the modal back out.
			tp.from = initialPosition;
			tp.PlayReverse();
		}
		_counting = false;
		_elapsedTimeWait = 0f;
		_isStuck = false;
		// Cancel handlers are dropped on every close, so they must be subscribed again after each
		// show.
		this.onClickCancel = null;
		return this;
	}

	private void OnShowModalComplete() {
		if (onShowModal != null) {
			onShowModal();
		}
		onShowModal = null;
	}

	private void OnCloseModalComplete() {
		gameObject.SetActive(false);
		_elapsedTimeWait = 0f;
		_isStuck = false;
		if (onCloseModal != null) {
			onCloseModal();
		}
		onCloseModal = null;
	}

	// Cancel Related
	public void ClickCancel() {
		ClickCancelDO();
	}
	
	private void ClickCancelDO() {
		// Copied first because CloseModal clears onClickCancel.
		Action cancel = onClickCancel;
		CloseModal();
		if (cancel != null) {
			cancel();
		}
		onClickCancel = null;
	}

	private void OnDestroy() {
		_instance = null;
	}

	private void _ShowCancelButton() {
		cancelButton.SetActive (true);
		Utils.InitNativeBackButton();
		Utils.AddNativeBackButtonOp(() => {
			// Pushes a no-op before cancelling, so the RemoveLastNativeBackButtonOp that
			// CloseModal runs while the cancel button is active removes that no-op.
			Utils.AddNativeBackButtonOp(() => {return;});
			ClickCancel();
		});
	}
		
	public WaitPanel startTimer() {
		_elapsedTimeWait = 0f;
		_counting = true;
		return this;
	}
	
	public WaitPanel stopTimer() {
		_counting = false;
		return this;
	}
}
