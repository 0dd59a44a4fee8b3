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
			sprite.color = Utils.Utils.darkenColor(Utils.Utils.fullColor, 2);
		} else {
			sprite.color = Utils.Utils.brightenColor(Utils.Utils.fullColor, 2);
		}
	}
}
