/*
 * Passes clicks on this object to the MenuPowerup on its grandparent.
 */
using UnityEngine;

public class MenuPowerupPrefab : MonoBehaviour {
	void OnClick () {
		gameObject.transform.parent.parent.GetComponent<MenuPowerup> ().OnClick ();
	}
}
