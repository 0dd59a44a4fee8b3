/*
 * Holds the row center that UIGridAlignement.Align writes for each active child.
 */
using UnityEngine;

public class UIGridElement : MonoBehaviour {
	public float gridCenter = 0;	
}
