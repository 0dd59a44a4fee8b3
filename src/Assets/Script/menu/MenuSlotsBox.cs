/*
 * Offers the next slot-capacity upgrade and animates when one is bought. refresh fills in the
 * current and next limits and the price, hides the box once slots are unlimited, and then redraws
 * the slot panel. OnEnable and OnDisable pair the subscription to SlotManager.onPurchase, so a
 * disabled box does not animate.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class MenuSlotsBox : FinderBaseClass {
	public const char infinte = '∞';

	protected UILabel slotFrom;
	protected UILabel slotTo;
	protected UILabel price;

	private bool animating = false;
	private int slotToFontSize;

    public PowerupPanelManager manager;

	private void Awake() {
		slotFrom = getLabel ("SlotFrom/Number");
		slotTo = getLabel ("SlotTo/Number");
		slotToFontSize = slotTo.fontSize;
		price = getLabel ("PurchaseButton/Price");
	}

	private void OnEnable() {
		SlotManager.onPurchase += startAnimation;
		refresh ();
	}

	private void OnDisable() {
		SlotManager.onPurchase -= startAnimation;
	}

	public void refresh () {
		if (SlotManager.isSlotUnlimited ()) {
			gameObject.SetActive (false);
		} else {
			// The from label shows the current limit on both sides, for example 3/3. The to label
			// shows the current limit over the next one, for example 3/5, or the infinity sign
			// once the next level is unlimited.
			slotFrom.text = (SlotManager.getSlotLimit ()).ToString() + "/" + SlotManager.getSlotLimit ();
			if (SlotManager.nextLevelUnlimited()) {
				slotTo.trueTypeFont = Resources.Load("Fonts/GranaPadano") as Font;
				slotTo.text = infinte.ToString();
				// The infinity sign uses a separate font and a size 10 above the label's original
				// size.
				slotTo.fontSize = slotToFontSize + 10;
			} else {
				slotTo.text = (SlotManager.getSlotLimit ()).ToString() + "/" + SlotManager.nextLevelLimit ();
			}
			price.text = Utils.formatCurrency (SlotManager.nextLevelCost());
		}
        if (manager != null)
        {
            manager.refreshSlots();
        }
        else
        {
            // in the menu's shop: the shop panel's slots
            PanelShopManager.Instance.UpdateSlots();
        }
	}

	public void startAnimation() {
		Vector3 position = transform.localPosition;
		UIWidget w = GetComponent<UIWidget> ();
		// Moves down by 1.2 times the widget height and fades over one second, both following the
		// pingpong curve.
		TweenPosition tPos = TweenPosition.Begin (gameObject, 1f, new Vector3 (position.x, position.y - w.height * 1.2f, position.z));
		TweenAlpha tAlpha = TweenAlpha.Begin (gameObject, 1f, 0f);
		tPos.animationCurve = TweenAnimations.pingpong;
		tAlpha.animationCurve = TweenAnimations.pingpong;
		// While animating, buyNextSlotLevel ignores taps. The slot numbers pulse at 0.25 s, and
		// the flag clears with the refresh at 0.5 s.
		animating = true;
		Utils.CallDelayCoroutine(delegate() {
			animateLabels();
		}, 0.25f);
		Utils.CallDelayCoroutine(delegate() {
			animating = false;
			refresh();
		}, 0.5f);
	}

	public void animateLabels () {
        if (this.manager != null)
        {
            // Only the slots below GetUserSlotAvailable pulse, each scaling toward double size.
            for (int i = 0; i < User.GetUserSlotAvailable(); i++)
            {
                GameObject go = this.manager.getSlotNumber(i).gameObject;
                TweenScale scale = TweenScale.Begin(go, 0.5f, new Vector3(2, 2, 1));
                scale.animationCurve = TweenAnimations.pingpong;
            }
        }
	}

	public void buyNextSlotLevel() {
		if (!animating) {
			SlotManager.buyNextLevel();
		}
	}
}
