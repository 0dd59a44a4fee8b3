/*
 * Forwards a click on this object to the MenuWorld on its parent.
 */
using UnityEngine;

public class MenuWorldPrefab : MonoBehaviour {

	void OnClick(){
		gameObject.transform.parent.GetComponent<MenuWorld> ().OnClick ();
	}
}
