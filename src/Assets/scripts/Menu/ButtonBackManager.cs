using UnityEngine;

// On the menu's back buttons: a click does what the back key does.
public class ButtonBackManager : MonoBehaviour
{
	// set by the gift bag before it opens the shop: MenuButtons.moveToShop then adds no second way back
	public static bool avoidShopDoubleCall = false;

	void OnClick()
	{
		Utils.onNativeBackButton();
	}
}
