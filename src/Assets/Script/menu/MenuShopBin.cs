/*
 * Drop target for selling a dragged slot's power-ups. The tint is darkened when sellAll is on and
 * brightened otherwise, and MenuPowerUpShopDragDropItem reads SellAll to choose how much to sell.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class MenuShopBin : UIDragDropContainer {

	private UITexture sprite;
	private bool sellAll;

	public bool SellAll {
		get{return sellAll;}
	}

	private void Awake() {
		sellAll = false;
		sprite = GetComponent<UITexture> ();
	}

	private void OnEnable() {
		refresh();
	}

	private void OnClick() {
	}

	private void refresh() {
		if (sellAll) {
			sprite.color = Utils.darkenColor(Utils.fullColor, 2);
		} else {
			sprite.color = Utils.brightenColor(Utils.fullColor, 2);
		}
	}
}
