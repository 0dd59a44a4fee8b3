/*
 * Renders one power-up slot of the shop or race panel and handles the actions on it. refresh picks
 * the locked, empty or filled look for a ShopManager.Slot. A filled slot either redraws at once
 * through refreshSlot or, when activeAnimation was set beforehand, first flies a copy of the icon
 * from spawnPivot into the slot and redraws when that ends. Swaps and sales go to panelShopManager
 * when one is assigned, otherwise straight to the static ShopManager.
 */
using UnityEngine;

public class MenuPowerUpShop : FinderBaseClass {
	public PanelShopManager panelShopManager;

	public Transform horizontalPivot;
	public int powerupSlot;
	public Transform spawnPivot;
	/// <summary>
	/// Set from outside before a refresh so that the refresh plays the purchase animation once;
	/// _AnimatePowerBuy clears it again.
	/// </summary>
	public bool activeAnimation;

	private UILabel number;
	private UISprite icon;
	private IPowerUp.powerUpType animIconType;

	private UISprite backgroundButton;
	private UISprite backgroundNumber;

	private float slotPadding;

	private GameObject disposablePanel;

	private float animationTime = 0.75f;

	private void Awake(){
		Initialize ();
	}

	private void Initialize(){
		backgroundNumber = getSprite ("powerUpShop/Unlocked/BackgroundNumber");
		number = getLabel("powerUpShop/Unlocked/BackgroundNumber/Number");
		backgroundButton = getSprite ("powerUpShop/Unlocked/BackgroundButton");
		icon = getSprite("powerUpShop/Unlocked/BackgroundButton/Icon");
	}

	public void refresh (ShopManager.Slot s) {
		// Returns early until Initialize has found the number label.
		if (number == null)
			return;
		if (s.locked) {
			getWidget ("powerUpShop/Unlocked").gameObject.SetActive(false);
			getWidget ("powerUpShop/Locked").gameObject.SetActive(true);
		} else {
			getWidget ("powerUpShop/Unlocked").gameObject.SetActive(true);
			getWidget ("powerUpShop/Locked").gameObject.SetActive(false);

			animIconType = s.powType;
			if (s.powType == IPowerUp.powerUpType.none) {
				number.text = "--";
				backgroundNumber.color = Utils.darkenColor (Palette.POWUP_BG_COUNTER, 2);
				backgroundButton.color = Utils.darkenColor (Utils.fullColor, 2);
				icon.gameObject.SetActive(false);
			} else {
				if (activeAnimation) {
					_AnimatePowerBuy(s);
				} else {
					refreshSlot (s);
				}
			}
		}
	}

	private void refreshSlot(ShopManager.Slot s) {
		if (number == null)
			return;
		// A limited slot shows its count over the limit, for example 2/3; an unlimited one shows
		// only the count.
		if (SlotManager.isSlotUnlimited ()) {
			number.text = s.powCount.ToString ();
		} else {
			number.text = s.powCount.ToString () + "/" + SlotManager.getSlotLimit ().ToString ();
		}
		backgroundNumber.color = Utils.brightenColor (Palette.POWUP_BG_COUNTER, 2);
		backgroundButton.color = Utils.brightenColor (Utils.fullColor, 2);
		// Sprite names follow the enum value, so a type with value 2 uses powerup2.
		icon.spriteName = "powerup" + (int)s.powType;
		icon.transform.localScale = Vector3.one;
		icon.gameObject.SetActive(true);

		// In a race scene outside single player, rocket and shield are drawn darkened, the same
		// two types that MenuPowerup refuses to sell outside single player.
		if (ScenesManager.Instance.isRaceScene() && RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)
		{
			switch (s.powType)
			{
                default:
                    icon.color = Utils.fullColor;
                    break;
                case IPowerUp.powerUpType.rocket:
				case IPowerUp.powerUpType.shield:
					icon.color = Utils.darkenColor(Utils.fullColor, 4);
					break;
			}
		}
	}

	public void swapWith (MenuPowerUpShop destination) {
		if (panelShopManager != null) {
			panelShopManager.swapSlots(powerupSlot, destination.powerupSlot);
		} else {
			ShopManager.swapSlot (powerupSlot, destination.powerupSlot);
		}
	}

	public void recycle (bool all = false) {
		if (panelShopManager != null) {
			panelShopManager.sellSlot(powerupSlot, all);
		} else {
			ShopManager.sellSlot (powerupSlot, all);
		}
	}

	private void _AnimatePowerBuy (ShopManager.Slot s) {
		activeAnimation = false;
		UIGridElement grd = GetComponent<UIGridElement> ();
		float gridCenter = 0f;
		bool inGrid = false;
		if (grd != null) {
			gridCenter = GetComponent<UIGridElement> ().gridCenter;
			inGrid = true;
		}
		// Button scaling is disabled before cloning, so the copy is made with it off too; the
		// finish handler turns it back on for the real icon.
		icon.gameObject.GetComponent<UIButtonScale> ().enabled = false;
		if (animIconType == IPowerUp.powerUpType.none) {
			icon.gameObject.SetActive(false);
		}
		// The copy is what gets tweened and then destroyed, never the slot's own icon.
		UISprite animIcon = (UISprite)Object.Instantiate (icon);
		animIcon.transform.parent = icon.transform.parent;
		animIcon.transform.localScale = Vector3.one;
		animIcon.transform.localPosition = icon.transform.localPosition;
		animIcon.transform.localRotation = icon.transform.localRotation;
		animIcon.depth = 20;
		animIcon.name = "animIcon";

		animIcon.spriteName = "powerup" + (int)animIconType;
		animIcon.gameObject.SetActive(true);
		Vector3 endPosition;
		if (inGrid) {
			// In a grid, the start is spawnPivot's local position shifted by gridCenter minus this
			// slot's x, and the copy stays under the icon's parent.
			animIcon.transform.localPosition = spawnPivot.localPosition + Vector3.right * (gridCenter - transform.localPosition.x);
			endPosition = backgroundButton.transform.localPosition;
		} else {
			// Outside a grid, the copy moves under a child named disposablePanel of the nearest
			// UIPanel. That child is reused if found, or else created on this layer with its own
			// UIPanel at depth 20.
			if (disposablePanel == null) {
				Transform t = NGUITools.FindInParents<UIPanel> (gameObject).transform.Find("disposablePanel");
				if (t != null) {
					disposablePanel = t.gameObject;
				}
			}
			if (disposablePanel == null) {
				disposablePanel = new GameObject ("disposablePanel");
				NGUITools.SetLayer(disposablePanel, gameObject.layer);
				disposablePanel.transform.parent = NGUITools.FindInParents<UIPanel> (gameObject).transform;
				disposablePanel.transform.localPosition = Vector3.zero;
				disposablePanel.transform.localScale = Vector3.one;
				UIPanel panel = disposablePanel.AddComponent<UIPanel>();
				panel.depth = 20;
			}
			animIcon.transform.position = spawnPivot.position;
			animIcon.transform.parent = disposablePanel.transform;

			Vector3 parent = transform.localPosition;
			Vector3 child = backgroundButton.transform.localPosition;
			// The target is the sum of this slot's local position and the button's local position
			// inside it.
			endPosition = parent + child;
		}

		if (ScenesManager.Instance.isRaceScene() && RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)
		{
            switch (s.powType)
            {
                default:
                    animIcon.color = Utils.fullColor;
                    break;
                case IPowerUp.powerUpType.rocket:
                case IPowerUp.powerUpType.shield:
                    animIcon.color = Utils.darkenColor(Utils.fullColor, 4);
                    break;
            }
		}

		// The move takes half of animationTime, 0.375 s, while the scale runs the full 0.75 s.
		TweenPosition.Begin (animIcon.gameObject, animationTime/2f, endPosition);
		TweenScale tScale = TweenScale.Begin (animIcon.gameObject, animationTime, animIcon.transform.localScale * 10f);
		// The curve rises linearly from 0 to 1 at the midpoint and falls back to 0. So the copy
		// grows to ten times its size just as it arrives and shrinks back to its starting scale by
		// 0.75 s.
		tScale.animationCurve = new AnimationCurve (
			new Keyframe (0, 0, 0, 1.73f), 
			new Keyframe (0.1f, 0.2f, 1.73f, 1.73f), 
			new Keyframe (0.2f, 0.4f, 1.73f, 1.73f), 
			new Keyframe (0.3f, 0.6f, 1.73f, 1.73f), 
			new Keyframe (0.4f, 0.8f, 1.73f, 1.73f), 
			new Keyframe (0.5f, 1, 1.73f, -1.73f), 
			new Keyframe (0.6f, 0.8f, -1.73f, -1.73f), 
			new Keyframe (0.7f, 0.6f, -1.73f, -1.73f), 
			new Keyframe (0.8f, 0.4f, -1.73f, -1.73f), 
			new Keyframe (0.9f, 0.2f, -1.73f, -1.73f), 
			new Keyframe (1, 0, -1.73f, 0)
		);
		// When the scale tween ends, the real icon returns with a puff, the money label is updated
		// in a race scene, the slot is redrawn and the copy is destroyed.
		tScale.onFinished.Add (new EventDelegate (delegate() {
			SoundManager.playFX (soundFX.fx_blip);
			GameObject puff = Resources.Load("Prefabs/Shop/PuffEffect") as GameObject;
			puff = Instantiate(puff) as GameObject;
			puff.transform.parent = backgroundButton.transform;
			puff.transform.localPosition = Vector3.zero;
			icon.gameObject.GetComponent<UIButtonScale> ().enabled = true;
			icon.gameObject.SetActive(true);
			if (ScenesManager.Instance.isRaceScene()) {
				NGUITools.FindInParents<PowerupPanelManager>(transform).moneyLabel.changeMoney(User.getUserMoney());
			}
			refreshSlot (s);
			Destroy (animIcon.gameObject);
		}));
	}
}
