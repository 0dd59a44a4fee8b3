/*
 * Sets the loading background by world number, cycling the list (with three textures, world 4
 * reuses index 0), then darkens it.
 */
using UnityEngine;
using System.Collections.Generic;


public class HUDLoadingPanel : FinderBaseClass
{
	public List<Texture2D> backgrounds;

	private UITexture background;

	void Awake ()
	{
		background = getTexture ("Background");
		background.mainTexture = backgrounds[(RaceManager.world - 1) % backgrounds.Count];
		background.color = TransitionMenu.darkColor;
	}
}
