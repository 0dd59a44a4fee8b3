/*
 * A component whose empty Awake gives it no behaviour of its own.
 */
using UnityEngine;

public class WorldPanel : MonoBehaviour {
	
	void Awake() {
	}
}
