/*
 * Shows one purchasable power-up card and buys it on click. refresh takes the first
 * ShopManager.PowerUps entry of the card's type for price and purchase, and builds the label,
 * description and sprite names from the enum value. Outside single player, rocket and shield show
 * as not available, and clicking them only opens a modal. A successful buy either updates the menu
 * shop's slots or, in a race panel, marks the active slot to fly this card's icon in on its next
 * redraw.
 */
using UnityEngine;

public class MenuPowerup : FinderBaseClass {
	public PowerupPanelManager manager;
	public IPowerUp.powerUpType powerup;
	protected PowerShop p;
	protected UISprite sprite;
	protected UILabel powerupLabel;
	protected UISprite bgDescription;
	protected UILabel description;
	protected UILabel price;
	protected GameObject button;
	protected GameObject notAvailable;

	private void Awake() {
		sprite = getSprite ("MenuPowerup/bg/bgPowerup/Sprite");
		powerupLabel = getLabel ("MenuPowerup/PowerupLabel");
		bgDescription = getSprite ("MenuPowerup/bgDescription");
		description = getLabel("MenuPowerup/bgDescription/Description");
		price = getLabel ("MenuPowerup/PurchaseButton/Price");
		button = getGO ("MenuPowerup/PurchaseButton");
		notAvailable = getGO ("MenuPowerup/notAvailable");
		// Shop data is loaded here because Awake runs before OnEnable, whose refresh reads
		// ShopManager.PowerUps.
		ShopManager._LoadShopData ();
	}

	private void OnEnable() {
		refresh ();
	}

	public void OnClick() {
		if (RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)
		{
			if (this.powerup == IPowerUp.powerUpType.rocket || this.powerup == IPowerUp.powerUpType.shield)
			{
				ModalPanel.Instance.ShowModal ("modal.powerupNotMP", "!");
				return;
			}
		}
		ShopManager.buyPowerup(p, delegate(ShopManager.ItemShopState res){
			switch (res) {
			case ShopManager.ItemShopState.OWNED:
			case ShopManager.ItemShopState.PURCHASED:
				int currentSlot = ShopManager.GetCurrentSlotActive ();
				if (manager == null) {
					// in the menu's shop: the shop panel's slots
					PanelShopManager.Instance.UpdateSlots ();
					break;
				}
				// spawnPivot and activeAnimation must be set before refreshSlots, because that
				// slot's refresh is what plays the animation from this card's sprite.
				MenuPowerUpShop menu = manager.getSlot (currentSlot).GetComponent<MenuPowerUpShop>();
				menu.spawnPivot = sprite.transform;
				menu.activeAnimation = true;
				manager.refreshSlots();
                break;
			case ShopManager.ItemShopState.NO_MONEY:
				// The OK handler is attached before the modal opens, so confirming it opens the
				// purchase panel.
				ModalPanel.Instance.onClickOk += delegate () {
					FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.lowCredits);
					PurchasePanel.Instance.Show ();
				};
				ModalPanel.Instance.ShowModal ("shop.buy.noCredits", "!");
				break;
			case ShopManager.ItemShopState.NO_SLOTS:
				ModalPanel.Instance.ShowModal ("shop.buy.noSlot", "!");
				break;
			case ShopManager.ItemShopState.MAX_POW:
				ModalPanel.Instance.ShowModal ("shop.buy.maxPowerUpForType", "!");
				break;
			}
		});
	}

	public void refresh () {
		// If no entry matches, p and the price text keep their earlier values.
		foreach (PowerShop p in ShopManager.PowerUps) {
			if (p.type == powerup) {
				this.p = p;
				price.text = p.price.ToString ();
				break;
			}
		}
		// Example: enum value 1 gives label.powerup1, sprite powerup1 and
		// label.powerup.description1.
		powerupLabel.text = Translate.l ("label.powerup" + ((int)powerup).ToString());
		sprite.spriteName = "powerup" + ((int)powerup).ToString ();
		description.text = Translate.l ("label.powerup.description" + ((int)powerup).ToString());
        switch (powerup)
        {
            default:
            // Any other type falls back to the magnet colour.
            case IPowerUp.powerUpType.magnet:
                bgDescription.color = Palette.POWUP_MAGNET;
                break;
            case IPowerUp.powerUpType.rocket:
                bgDescription.color = Palette.POWUP_ROCKET;
                break;
            case IPowerUp.powerUpType.shield:
                bgDescription.color = Palette.POWUP_SHIELD;
                break;
            case IPowerUp.powerUpType.boost:
                bgDescription.color = Palette.POWUP_BOOST;
                break;
        }
		if (RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer) 
		{
			if (this.powerup == IPowerUp.powerUpType.rocket || this.powerup == IPowerUp.powerUpType.shield)
			{
				this.button.SetActive(false);
				this.notAvailable.SetActive(true); 
				return;
			}
		}
		this.button.SetActive(true);
		this.notAvailable.SetActive(false);
	}
}
