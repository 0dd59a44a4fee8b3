/*
 * Shows a reward modal: a translated-free text, a 3D prefab model that drops in with a rebound
 * tween and can spin, a dimmed overlay, and OK and store buttons. ClickOK and ClickExit fire their
 * event, then clear all three events so each handler runs once, and close. CloseModal fades the
 * panel out and reverses the drop-in before deactivating, and it returns the model. The store
 * button raises its event and switches to the menu scene, delayed while a race is running.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class PrizeModalPanel : FinderBaseClass
{
	protected bool initialized;
	public event System.Action onClickOk;
	public event System.Action onClickStore;
	public event System.Action onClickCancel;
	protected UISprite overlayer;
	protected GameObject model;
	protected UILabel text;
	public GameObject effects, okButton, storeButton;
	protected float time = 1.5f;
	protected TweenPosition tp;

	private static PrizeModalPanel _instance = null;
	
	/// <summary>
	/// Lazily instantiates the PrizeModal prefab under the first UICamera; Awake on the new object
	/// also sets _instance.
	/// </summary>
	public static PrizeModalPanel Instance
    {
        get
        {
			if (_instance == null)
			{
				UICamera uiCamera = GameObject.FindObjectOfType<UICamera>();
				var g = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/PrizeModal"));
				g.transform.parent = uiCamera.transform;
				g.transform.position = Vector3.zero;
				g.transform.localScale = Vector3.one;
				
				_instance = g.GetComponent<PrizeModalPanel>();
			}

            return _instance;
        }
    }

	void Awake()
	{
		_instance = this;
	}

	protected virtual void Start()
	{
		if (!initialized)
		{

			overlayer = getSprite("Overlayer");

			text = getLabel("Text");

			this.initialized = true;
		}
	}

	/// <summary>
	/// Destroys any previous model before loading the new one from Resources. Car prefabs have
	/// their Car component and race assets disabled. The model starts at local y 1000, and the
	/// tween's end point is then set to (0, -200, -280). Its renderers move to the 2DLayer3DObjects
	/// layer, and the overlay fades to 0.5 over time.
	/// </summary>
	public virtual PrizeModalPanel ShowModal(string text, string prefabUrl, Vector3 scale, Vector3 localPosition, bool autoRotate = true, bool showStoreButton = false)
	{
		if (!initialized) Start();
		GetComponent<UIPanel>().alpha = 1;
		okButton.SetActive(true);
		storeButton.SetActive(showStoreButton);
		effects.SetActive(true);
		gameObject.SetActive(true);		
		this.text.text = text;
		
		
		if (model!=null) Destroy(model);
		SoundManager.playFX(soundFX.fx_fanfare_gift);
		model = (GameObject)GameObject.Instantiate(Resources.Load(prefabUrl));
		if(model.GetComponent<Car>() != null){
			model.GetComponent<Car>().enabled = false;
			model.GetComponent<RaceSpecificAssets>().DisableAll();
		}
		model.transform.parent = gameObject.transform;
		model.transform.localScale = scale;
		model.transform.localPosition = new Vector3(0, 1000, 0);
		tp = TweenPosition.Begin(model, time, localPosition);
		tp.animationCurve = TweenAnimations.rebound;
		tp.to = new Vector3(0, -200, -280); 
		foreach(Renderer r in model.GetComponentsInChildren<Renderer>()){
			r.gameObject.layer = LayerMask.NameToLayer("2DLayer3DObjects");
		}
		TweenAlpha.Begin(overlayer.gameObject, time, 0.5f);
		if(autoRotate){
			CFX_AutoRotate a=model.AddComponent<CFX_AutoRotate>();
			a.rotation = Vector3.up*30;
		}
		return this;
	}

	/// <summary>
	/// Immediate close only deactivates the object, with no fade or reverse tween. The model is
	/// returned in both cases and is not destroyed here.
	/// </summary>
	public GameObject CloseModal(bool immediateClose = false)
	{
		if(!immediateClose){
			TweenAlpha ta = TweenAlpha.Begin(gameObject, time, 0);
			ta.eventReceiver = this.gameObject;
			ta.callWhenFinished = "OnCloseModalComplete";
			effects.SetActive(false);
			okButton.SetActive(false);
			storeButton.SetActive(false);
			tp.PlayReverse();
		}else{
			OnCloseModalComplete();
		}
		return this.model;
	}
	
	void OnCloseModalComplete()
	{		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// With time at 1.5, loading starts after 1.05 s and the scene changes after 1.6 s, just after
	/// the 1.5 s fade-out. Outside a race the scene changes at once. The store event is not cleared
	/// here.
	/// </summary>
	public void OnOpenStoreButton()
	{
		if (null!=onClickStore) onClickStore();
		TransitionMenu.setPanel(3, TransitionMenu.align.bottom);
		if(RaceManager.IsInstanced()){
			CloseModal();	
			Utils.CallDelayCoroutine(()=>{
				RaceManager.Instance.StartLoading();
			}, time*0.7f);
			Utils.CallDelayCoroutine(()=>{
				ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu);
			}, time + 0.1f);
		}else{
			ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.menu);
		}
	}

	public void ClickExit()
	{
		if (null!=onClickCancel) onClickCancel();
		onClickCancel = null;
		onClickOk = null;
		onClickStore = null;
		CloseModal();
	}

	public void ClickOK()
	{
		if (null!=onClickOk) onClickOk();
		onClickOk = null;
		onClickCancel = null;
		onClickStore = null;
		CloseModal();
	}
}
