/*
 * Shows the shop panel as a lazily created singleton under the UI camera, fading it in and out and
 * registering a native back-button handler each time it opens. Every access to Instance refreshes
 * the premium price and the credit packet rows from ShopPurchase. Enabling or opening the panel
 * switches the premium banner between its price button and its purchased button. A premium click
 * shows the WaitPanel modal and runs the purchase; on success it grants premium, re-enables the
 * world list and then offers a rating prompt.
 */
using UnityEngine;
using IP.ExtensionMethods;

[RequireComponent (typeof(UIPanel))]
public class PurchasePanel : FinderBaseClass {

	private static PurchasePanel _instance = null;
	
	protected float time = 0.3f;
	
	protected UISprite 			overlayer;
	protected GameObject		container;
	protected UIEventTrigger	buttonBack;
	protected MoneyLabel		moneyLabel;
	protected UISprite			btnPrice;
	protected UISprite			btnPurchased;
	protected UILabel			labelPurchased;
    public static int _premiumReward = 5000;

    public static PurchasePanel Instance {
		get {
			// Created on first use from the Resources prefab, parented under the UICamera found in
			// the scene, and reset to local origin and unit scale.
			if(_instance == null) {
				UICamera camera = GameObject.FindObjectOfType<UICamera>();
				GameObject go = (GameObject) Instantiate (Resources.Load("Prefabs/GUI/PurchasePanel"));
				go.transform.parent = camera.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				_instance = go.GetComponent<PurchasePanel>();
			}
            // Runs on every access, not only at creation, so the prices reflect the current
            // ShopPurchase data whenever a caller goes through Instance.
            _instance._UpdateInfo();
			return _instance;
		}
	}

	public static bool isOpened() {
		if (_instance==null) {
			return false;
		}
		// Goes through Instance, so an open check also triggers _UpdateInfo.
		return Instance.gameObject.activeSelf;
	}
	
	private void Awake() {
		// Registers whichever PurchasePanel wakes, so the static reference is already set when
		// Instantiate returns inside the Instance getter.
		_instance = this;
		container = getGO("Container");
	    moneyLabel = getGO("Container/UserMoney/Label").GetComponent<MoneyLabel>();
			buttonBack = getGO("Container/ButtonBack").GetComponent<UIEventTrigger>();
			btnPrice = getSprite ("Container/PremiumBanner/BgPostIt/BtnPrice");
			btnPurchased = getSprite ("Container/PremiumBanner/BgPostIt/BtnPurchased");
			labelPurchased = getLabel("Container/PremiumBanner/BgPostIt/BtnPurchased/Label");
	}

	private void OnEnable()
	{
		// Re-evaluates the premium buttons whenever the object is activated, including by the
		// SetActive(true) call in Show.
		_ShowStatusPremium();
	}

	// Open Shop panel
	public virtual GameObject Show() {
		// In the race scene the native back button is initialised before an op is pushed; the
		// pushed op discards it again on close.
		if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene) {
			Utils.InitNativeBackButton ();
		}
		
		if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu) {
			// Over the menu's shop or splash panel, the global animation flag is turned off while
			// this panel is open and turned back on by the back-button op.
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
			}
		});
		
		SoundManager.playFX (soundFX.fx_woosh, 1.0f);
		gameObject.SetActive(true);
		getLabel ("Container/MenuTitle/Label").text = Translate.l ("label.shop");
			labelPurchased.text = Translate.l ("label.premium.purchased");
			_ShowStatusPremium();
		// Fades the whole panel to full alpha over time (0.3 s); Close runs the same tween back to
		// 0.
		TweenAlpha.Begin(gameObject, time, 1.0f);
		return container;
	}
	
	// Close Popup
	public void Close() {
		// Logs an ask-to-buy rejection on every close, however the close was reached.
		FlurryEvents.Instance.askToBuyRejected();
		TweenAlpha t = TweenAlpha.Begin(this.gameObject, time, 0f);
		// The tween calls _Deactivate by name when the fade ends, so the object is deactivated
		// only after it has become transparent.
		t.eventReceiver = gameObject;
		t.callWhenFinished = "_Deactivate";
    }

    private void _Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void onPremiumClick()
    {
        // Does nothing for a user who is already premium.
        if (!User.isPremium())
        {
			WaitPanel.Instance.ShowModal("label.loading");
            ShopPurchase.PurchasePremium(st =>
            {
                WaitPanel.Instance.CloseModal();
                switch (st)
                {
                    case ShopManager.ItemShopState.OWNED:
                    case ShopManager.ItemShopState.PURCHASED:
                        // Both an already owned and a freshly purchased premium grant premium; the
                        // flag passed is true only for PURCHASED.
                        User.AssignPremium(st == ShopManager.ItemShopState.PURCHASED);
                        // The success modal appears after a 0.03 s delay, and pressing its OK
                        // opens the rating prompt through _showRate.
                        Utils.CallDelayCoroutine(() =>
                        {
                            ModalPanel.Instance.ShowModal("shop.buy.premium.succedeed", "!").onClickOk += () =>
                            {
                                _showRate();
                            };
                        }, 0.03f, this);
                        // Force origin values
                        Transform worlds = SceneSingleton<TransitionMenu>.Instance.PanelWorld.transform.Find("Worlds");
                        // Switching every world child off and then on again makes Unity run their
                        // disable and enable handlers.
                        for (int i = 0; i < worlds.childCount; i++)
                        {
                            worlds.GetChild(i).gameObject.SetActive(false);
                            worlds.GetChild(i).gameObject.SetActive(true);
                        }
                        _ShowStatusPremium();
                        break;

                    // Any other ItemShopState shows the fulfillment message after the same 0.03 s
                    // delay.
                    default:
                        Utils.CallDelayCoroutine(() =>
                        {
                            ModalPanel.Instance.ShowModal("shop.buy.credits.fulfillment", "!");
                        }, 0.03f, this);
                        break;
                }
            }, true);
        }
    }
    private void _showRate() {
		InstantiatedSingleton<FeedbackCheck>.Instance.PromptRateDialog(true,true);
    }
    private void _UpdateInfo() {
        // Without premium product data, neither the banner nor the credit rows are updated.
        if (ShopPurchase.premium != null){
			getLabel("Container/PremiumBanner/BgPostIt/BtnPrice/DealLabel").gameObject.SetActive(false);
            getLabel("Container/PremiumBanner/BgPostIt/BtnPrice/Label").text = Utils.CheckZeroFormatCurrency(ShopPurchase.premium.FormattedPrice);
			if(ShopPurchase.premium.IsDeal){
				getLabel("Container/PremiumBanner/BgPostIt/BtnPrice/DealLabel").gameObject.SetActive(true);
				// Keeps only digits, dots and commas and turns commas into dots; for example
				// "€1,99" becomes "1.99".
				string actualPrice = System.Text.RegularExpressions.Regex.Replace(ShopPurchase.premium.FormattedPrice, @"[^0-9.,]+",string.Empty).Replace(",",".");
				float formattedPrice = System.Convert.ToSingle(actualPrice);
				// Multiplying by 100 and dividing by 50 doubles the price, so 1.99 is shown struck
				// through as 3.98 in the deal label.
				formattedPrice = (formattedPrice * 100.0f)/50;
				getLabel("Container/PremiumBanner/BgPostIt/BtnPrice/DealLabel").text = "[s]"+formattedPrice+"[/s]";
			}

	        GameObject credits = getGO("Container/WrapperScroll/BgSinglePackets/ScrollView/Grid");
	        var clist = ShopPurchase.creditsList.ToList();
	        // Grid children and creditsList entries are paired by index in the dictionary's
	        // enumeration order, so the list needs at least as many entries as the grid has
	        // children.
	        for (int i = 0; i < credits.transform.childCount; ++i)
	        {
	            var child = credits.transform.GetChild(i);
	            child.Find("BtnPrice/Label").GetComponent<UILabel>().text = Utils.CheckZeroFormatCurrency(clist[i].Value.FormattedPrice);
	            child.Find("LabelPrice").GetComponent<UILabel>().text = clist[i].Value.Desc;
	            // Hands the matching package to the row's CreditsInAppManager.
	            child.GetComponent<CreditsInAppManager>().Pkg = clist[i].Value;
	        }
        }
    }
	/// <summary>
	/// Exactly one of the price and purchased buttons is active, chosen by the user's premium flag.
	/// </summary>
	private void _ShowStatusPremium() {
		if (User.isPremium()) {
			btnPrice.gameObject.SetActive (false);
			btnPurchased.gameObject.SetActive (true);
		} else {
			btnPrice.gameObject.SetActive (true);
			btnPurchased.gameObject.SetActive (false);
		}
	}

}
