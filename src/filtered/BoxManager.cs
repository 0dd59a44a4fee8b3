/*
 * Loads a shop texture named after the item onto the renderer of its child 'cartone'.
 */
using System;
using UnityEngine;

public class BoxManager : MonoBehaviour {

	private Texture _tex = null;

	public void ChangeTexture(string name){
			// Spaces and '!' are removed and the name is lowercased, e.g. "Big Box!" loads
			// Textures/Shop/bigbox.
			_tex = Resources.Load<Texture>("Textures/Shop/"+ name.Replace(" ", string.Empty).Replace("!", string.Empty).ToLower());
			transform.Find("cartone").renderer.material.mainTexture = _tex;
	}
}
