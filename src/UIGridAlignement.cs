/*
 * Lays the active children out in one row each time the object is enabled, spacing them 1.5 times
 * the widest child's width, then shifts the grid itself so the row is centered.
 */
using UnityEngine;

public class UIGridAlignement : FinderBaseClass {
	public float gridWidth = 0f;// width of UIPanel

	void Awake () 
	{
	}
	
	void OnEnable () 
	{
		Align();
	}

	public void Align()
	{
		Transform t = base.transform;
		//calculate width of the widest ad
		Vector3 ad = new Vector3(0, 0, 0);
		float adWidth = 0f;
		int cpt = 0;
		for (int i=0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			if (!NGUITools.GetActive(child.gameObject))continue;
			ad = NGUIMath.CalculateRelativeWidgetBounds(child.transform).size;
			if (adWidth < ad.x) adWidth = ad.x;
			cpt++;
		}
		// With three active children 100 wide: spacing 150, positions 0, 150, 300, gridCenter 450
		// / 2 = 225; the last child's 50 of trailing spacing is removed, so gridLeft = -200 + 50 =
		// -150.
		float adPadding = adWidth + (adWidth / 2.0f);
		float gridWidthWithPadding = adPadding * cpt;
		//set position of ads
		int pos = 0;
		Transform lastAd = null;
		for (int i=0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			if (!NGUITools.GetActive(child.gameObject))continue;
			child.transform.localPosition = new Vector3(adPadding * pos++, child.transform.localPosition.y, child.transform.localPosition.z);
			// Every active child needs a UIGridElement component here.
			child.GetComponent<UIGridElement>().gridCenter = gridWidthWithPadding / 2.0f;
			lastAd = child;
		}
		if (lastAd == null) return;
		// adjust gridleft to be at center
		//calculate last ad width
		float lastAdWidth = NGUIMath.CalculateRelativeWidgetBounds (lastAd).size.x;
		//calculate padding of last ad
		float paddingLastAd = adPadding - lastAdWidth;
		float halfLastAdWidth = lastAdWidth / 2.0f;
		gridWidthWithPadding -= paddingLastAd;
		float gridLeft = -1.0f * (gridWidthWithPadding / 2.0f) + halfLastAdWidth;
		Vector3 gridLocalPosition = base.transform.localPosition;
		base.transform.localPosition = new Vector3(gridLeft, gridLocalPosition.y, gridLocalPosition.z);
	}
}
