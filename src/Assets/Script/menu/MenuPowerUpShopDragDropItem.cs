/*
 * Handles dropping a dragged power-up: over another slot it swaps the two, and over a MenuShopBin
 * it sells the origin slot, selling everything when the bin's SellAll is set. Slots are found by
 * walking up from each object to the first MenuPowerUpShop. After either action, the dragged
 * object is destroyed and the nearest PowerupPanelManager above the origin redraws its slots.
 */
using UnityEngine;

public class MenuPowerUpShopDragDropItem : UIDragDropItem {

	protected override void OnDragDropRelease(GameObject container) {
		bool needUpdate = false;
 		if (container != null) {
			MenuPowerUpShop origin = findMenuPowerUpShop(this.gameObject);
			MenuPowerUpShop destination = findMenuPowerUpShop(container);
			MenuShopBin bin = container.GetComponent<MenuShopBin>();
			if (origin != null && destination != null) {
				origin.swapWith(destination);
				NGUITools.Destroy(gameObject);
                needUpdate = true;
			} else if (bin != null) {
				origin.recycle(bin.SellAll);
				NGUITools.Destroy(gameObject);
                needUpdate = true;
            }

            if (needUpdate)
            {
                PowerupPanelManager p = findPowerupPanelManager(origin.gameObject);
                if (p != null)
                {
                    p.refreshSlots();
                }
            }
		}
		// The base release runs in every case, including a drop on nothing.
		base.OnDragDropRelease(container);
	}

	private MenuPowerUpShop findMenuPowerUpShop(GameObject go) {
		MenuPowerUpShop mpus = go.GetComponent<MenuPowerUpShop>();
		if (mpus != null) {
			return mpus;
		}
		if (go.transform.parent == null) {
			return null;
		}
		return findMenuPowerUpShop(go.transform.parent.gameObject);
	}

    private PowerupPanelManager findPowerupPanelManager(GameObject go)
    {
        PowerupPanelManager p = go.GetComponent<PowerupPanelManager>();
        if (p != null)
        {
            return p;
        }
        if (go.transform.parent == null)
        {
            return null;
        }
        return findPowerupPanelManager(go.transform.parent.gameObject);
    }
}
