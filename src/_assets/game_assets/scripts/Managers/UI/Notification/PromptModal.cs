/*
 * Shows a single prompt with a translated title, a symbol and an input field prefilled with a
 * text. OK or cancel handlers receive that original text and the current input, then both are
 * cleared so each fires once. Opening registers a native back-button operation that acts as cancel
 * when the cancel button is shown and as OK otherwise; closing removes the last registered
 * operation. The modal tweens in with a rebound and, while the input has focus, Update lifts it by
 * 180. onShowModal and onCloseModal fire after the overlay fade and are then cleared.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class PromptModal : FinderBaseClass
{
    public event System.Action onShowModal;
    public event System.Action onCloseModal;

	public event System.Action<string,string> onClickOk;
	public event System.Action<string,string> onClickCancel;

	protected bool visible=false;

	protected UIInput inputField;
	protected UISprite overlayer;
	protected GameObject modal;
	protected GameObject cancelButton;
	protected UILabel text, textSymbol;
	protected TweenPosition tp;
	protected Vector3 startPosition;
	bool isSelected;
	
	protected string startText=string.Empty;
	protected float time = 0.5f;
	
	private static PromptModal _instance = null;
	
	/// <summary>
	/// Lazily instantiates the PromptModal prefab under the first UICamera. OnDestroy clears
	/// _instance, so the next access recreates it.
	/// </summary>
	public static PromptModal Instance
    {
        get
        {
			if (_instance == null)
			{
				UICamera uiCamera = GameObject.FindObjectOfType<UICamera>();
				var g = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/PromptModal"));
				g.transform.parent = uiCamera.transform;
				g.transform.localPosition = Vector3.zero;
				g.transform.localScale = Vector3.one;
				
				_instance = g.GetComponent<PromptModal>();
			}
			
            return _instance;
        }
    }

	public bool isVisible
	{ 
		get{return visible;}
	}

	public string Text{
		get{
			return text.text;
		}
		set{
			text.text = Translate.l(value);
		}
	}

	/// <summary>
	/// Caches child references. The modal's initial local position is kept as the spot it slides
	/// back to on close.
	/// </summary>
	void Awake()
	{
		_instance = this;
		
		overlayer = getSprite("Overlayer");

		modal = getGO("Modal");
		cancelButton = getGO("Modal/CancelButton");
		text = getLabel("Modal/Text");
		textSymbol = getLabel("Modal/TextSymbol");
		inputField = getGO("Modal/InputField").GetComponent<UIInput>();

		startPosition = modal.transform.localPosition;
	}


	public virtual PromptModal  ShowModalCancel(string title, string text, string textSymbol="?")
	{
		return OpenModal(title, text,true,textSymbol);
	}

	public virtual PromptModal ShowModal(string title, string text, string textSymbol="!")
	{
		return OpenModal(title, text,false,textSymbol);
	}
	
	/// <summary>
	/// Ignored while a prompt is visible, so a second call during display or fade-out does nothing.
	/// The text argument is stored as startText for the callbacks and prefilled into the input
	/// field, which gets focus.
	/// </summary>
	protected virtual PromptModal OpenModal(string title, string text, bool showCancelButton, string textSymbol)
	{
		if (!visible)
		{
			startText = text;
			visible=true;
			gameObject.SetActive(true);
			if(showCancelButton){
				Utils.AddNativeBackButtonOp(()=>{
					Utils.AddNativeBackButtonOp(()=>{}, false);
					ClickExitDO();
				});
			}else{
				Utils.AddNativeBackButtonOp(()=>{
					Utils.AddNativeBackButtonOp(()=>{}, false);
					ClickOkDO();
				});
			}
			SoundManager.playFX(soundFX.fx_modal, 1f);
			cancelButton.SetActive(showCancelButton);
			this.text.text = Translate.l(title);
			this.textSymbol.text = textSymbol;
			inputField.value = text;
			inputField.isSelected = true;
			TweenAlpha ta = TweenAlpha.Begin(overlayer.gameObject, time, 0.5f);
			ta.eventReceiver = this.gameObject;
			ta.callWhenFinished = "OnShowModalComplete";
			TweenPositionTo(Vector3.zero);
		}
		return this;
	}

	/// <summary>
	/// isSelected remembers the last seen focus state, so a tween starts only when focus changes.
	/// </summary>
	void Update(){
		if(visible && isSelected != inputField.isSelected){
			isSelected = inputField.isSelected;
			if(isSelected){
				TweenPositionTo(new Vector3(0, 180, 0));
			}else{
				TweenPositionTo(Vector3.zero);
			}
		}
	}
	
	/// <summary>
	/// visible stays true until the fade finishes, so OpenModal calls during the fade-out are still
	/// ignored.
	/// </summary>
	public PromptModal CloseModal()
	{
		if (visible) {
			Utils.RemoveLastNativeBackButtonOp();
			SoundManager.playFX(soundFX.fx_woosh, 1f);
			TweenAlpha ta = TweenAlpha.Begin(overlayer.gameObject, time, 0);
			ta.eventReceiver = this.gameObject;
			ta.callWhenFinished = "OnCloseModalComplete";
			TweenPositionTo(startPosition);
		}
		return this;
	}

	void TweenPositionTo(Vector3 pos){
		tp = TweenPosition.Begin(modal, time, pos);
		tp.animationCurve = TweenAnimations.rebound;
	}
	
	void OnShowModalComplete()
	{
		if (null!=onShowModal) onShowModal();
		onShowModal=null;
	}

	/// <summary>
	/// visible is cleared and the handler is detached before it runs, so the handler can open a new
	/// prompt and register a fresh onCloseModal without that one being wiped.
	/// </summary>
	void OnCloseModalComplete()
	{
		visible=false;
		gameObject.SetActive(false);		
		System.Action closeHandler = onCloseModal;
		onCloseModal=null;
		if(null!=closeHandler) closeHandler();
	}

	public void ClickExit()
	{
		ClickExitDO();
	}
	
	public void ClickOK()
	{
		ClickOkDO();
	}

	/// <summary>
	/// Starts closing first, then reports startText and the current input value, and clears both
	/// click events so handlers run once.
	/// </summary>
	private void ClickExitDO(){
		CloseModal();
		if (null!=onClickCancel)
			onClickCancel(startText,inputField.value);
		onClickCancel=null;
		onClickOk=null;
	}
	private void ClickOkDO(){
		CloseModal();
		if (null!=onClickOk)
			onClickOk(startText,inputField.value);
		onClickOk=null;
		onClickCancel=null;
	}

	void OnDestroy(){
		_instance = null;
	}
}
