// Stand-in for NGUI's UIRect, UIWidget, UIBasicSprite, UISprite, UITexture and UILabel (NGUI UI toolkit): widgets that hold their state; nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	GameObject mAnchor;

	public abstract float alpha { get; set; }

	public bool isAnchored { get { return mAnchor != null; } }

	/// <summary>
	/// Only the target object is kept and the four side offsets are ignored, whereas NGUI anchors
	/// each side of the rect with them.
	/// </summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		mAnchor = go;
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;

	public override float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual Texture mainTexture { get; set; }

	public virtual Material material { get; set; }

	// shown when enabled, active and not faded out by itself or its parents
	public bool isVisible {
		get {
			if (!enabled || !gameObject.activeInHierarchy)
				return false;
			float a = 1f;
			for (Transform t = transform; t != null; t = t.parent) {
				UIRect r = t.GetComponent<UIRect>();
				if (r != null)
					a *= r.alpha;
			}
			return a > 0.001f;
		}
	}

	/// <summary>
	/// Empty here; in NGUI this marks the widget so that its panel rebuilds the geometry.
	/// </summary>
	public void SetDirty()
	{
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing }

	public Flip flip = Flip.Nothing;
	float mFillAmount = 1f;

	public float fillAmount {
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UILabel : UIWidget
{
	public enum Effect { None }

	public string text = "";
	public int fontSize = 16;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Effect effectStyle = Effect.None;
	public Font trueTypeFont;
}
