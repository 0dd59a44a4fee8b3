/*
 * Shows a single, lazily created modal dialog with a translated message, a symbol label, and
 * either OK alone or OK plus Cancel. OpenModal fades in an overlay and slides the box in;
 * CloseModal reverses both, and when the fade ends OnCloseModalComplete hides the object and fires
 * onCloseModal once. Button and native-back handlers go through ClickOkDO or ClickExitDO, which
 * close the dialog, fire the matching callback and clear both click callbacks so none carry over
 * to the next dialog.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIPanel))]
public class ModalPanel : FinderBaseClass {
	protected static ModalPanel _instance;
	protected bool visible = false;
	protected new static string prefabName = "Prefabs/GUI/ModalPanel";
	protected float time = 0.5f;
	
	protected UISprite overlayer;
	protected GameObject modal;
	protected GameObject cancelButton;
	protected UILabel text;
	protected UILabel textSymbol;
	
	protected TweenPosition tp;
	
	public event Action onShowModal;
	public event Action onCloseModal;
	public event Action onClickOk;
	public event Action onClickCancel;
	
	/// <summary>
	/// Instantiates the prefab under the scene's UICamera on first use.
	/// </summary>
	public static ModalPanel Instance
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
				
				_instance = go.GetComponent<ModalPanel>();
			}
			return _instance;
			}
	}
	
	public bool isVisible{
		get{
			return visible;
		}
	}

	/// <summary>
	/// Setting translates the given key with Translate.l; getting returns the shown, already
	/// translated text.
	/// </summary>
	public string Text {
		get {
			return text.text;
		}
		set {
			text.text = Translate.l(value);
		}
	}

	protected virtual void Awake()
	{
		_instance = this;
		overlayer 	= getSprite("Overlayer");
		modal 		= getGO("Modal");
		cancelButton= getGO("Modal/CancelButton");
		text 		= getLabel("Modal/Text");
		textSymbol 	= getLabel("Modal/TextSymbol");

	}
	
	public virtual ModalPanel ShowModalCancel(string text, string textSymbol = "?")
	{
		return OpenModal(text, true, textSymbol);
	}
	
	public virtual ModalPanel ShowModal(string text, string textSymbol = "!")
	{
		return OpenModal(text, false, textSymbol);
	}

	/// <summary>
	/// Does nothing while visible, so a second call cannot replace an open dialog's message. Native
	/// back maps to Cancel when that button is shown and to OK otherwise; it pushes an empty op
	/// first, then reaches the RemoveLastNativeBackButtonOp call in CloseModal.
	/// </summary>
	protected virtual ModalPanel OpenModal(string text, bool showCancelButton, string textSymbol)
	{
		if( visible == false )
		{			
			visible = true;
			gameObject.SetActive (true);

			if (showCancelButton){
				Utils.AddNativeBackButtonOp(() => {
					Utils.AddNativeBackButtonOp(() => {});
					ClickExitDO();
				});
			} else {
				Utils.AddNativeBackButtonOp(() => {
					Utils.AddNativeBackButtonOp(() => {});
					ClickOkDO ();
				});
			}
			
			SoundManager.playFX(soundFX.fx_modal);
			
			cancelButton.SetActive(showCancelButton);
			this.text.text = Translate.l(text);
			this.textSymbol.text = textSymbol;
			
			TweenAlpha ta = TweenAlpha.Begin( overlayer.gameObject, time, 0.5f );
			ta.eventReceiver = gameObject;
			ta.callWhenFinished = "OnShowModalComplete";
			
			// Kept so CloseModal can play the same slide in reverse.
			tp = TweenPosition.Begin( modal, time, Vector3.zero );
			tp.animationCurve = TweenAnimations.rebound;
		}
		
		return this;
	}
	
	public ModalPanel CloseModal()
	{
		if( visible == true )
		{
			Utils.RemoveLastNativeBackButtonOp();
			
			SoundManager.playFX(soundFX.fx_woosh);
			
			
			TweenAlpha tw = TweenAlpha.Begin( overlayer.gameObject, time, 0f );
			tw.eventReceiver = gameObject;
			tw.callWhenFinished = "OnCloseModalComplete";
			
			tp.PlayReverse();
		}
		
		return this;
	}
	
	protected void OnShowModalComplete()
	{
		if( onShowModal != null )
		{
			onShowModal();
		}
		
		onShowModal = null;
	}
	
	/// <summary>
	/// The handler is copied and cleared before it runs, so it can register again for the next
	/// closing.
	/// </summary>
	protected void OnCloseModalComplete()
	{
		visible = false;
		
		gameObject.SetActive (false);
		
		Action local = onCloseModal;
		
		onCloseModal = null;
		
		if( local != null )
		{
			local();
		}
	}

	public void ClickExit(){
		ClickExitDO ();
	}
	
	public void ClickOK()
	{
		ClickOkDO ();
	}
	
	protected void ClickExitDO()
	{
		CloseModal();
		
		if( onClickCancel != null )
		{
			onClickCancel();
		}
		
		onClickCancel 	= null;
		onClickOk 		= null;
	}
		
	protected void ClickOkDO()
	{
		CloseModal();
		
		if( onClickOk != null )
		{	
			onClickOk();
		}
		onClickOk = null;
	onClickCancel = null;
	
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
}
