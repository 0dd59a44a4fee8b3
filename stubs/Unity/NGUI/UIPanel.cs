// Stand-in for NGUI's UIPanel, UIRoot and UIWidgetContainer (NGUI UI toolkit): a panel holds its alpha and depth; nothing is drawn or clipped.
using UnityEngine;

public class UIPanel : UIRect
{
	public int depth;
	float mAlpha = 1f;

	public override float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	// no clipping here: the view is the whole screen
	public Vector2 GetViewSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}

	public void Refresh()
	{
	}
}

public class UIRoot : MonoBehaviour
{
}

public class UIWidgetContainer : MonoBehaviour
{
}
