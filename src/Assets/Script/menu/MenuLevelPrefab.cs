/*
 * Passes clicks on this child object to the MenuLevel on its parent.
 */
using UnityEngine;

public class MenuLevelPrefab : MonoBehaviour {
	void OnClick() {
		gameObject.transform.parent.GetComponent<MenuLevel> ().OnClick ();
	}
}
