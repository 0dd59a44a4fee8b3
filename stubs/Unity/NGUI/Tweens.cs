// Stand-in for NGUI's TweenAlpha, TweenPosition, TweenScale, TweenRotation, TweenColor and TweenWidth (NGUI UI toolkit): each moves one value of its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	UIRect mRect;

	public float value {
		// Only a UIRect is faded here; NGUI's TweenAlpha also fades a SpriteRenderer or a
		// renderer's material when no UIRect is found.
		get { return rect != null ? rect.alpha : 1f; }
		set {
			if (rect != null)
				rect.alpha = value;
		}
	}

	// the UIRect of this object (widget or panel), else of a child
	UIRect rect {
		get {
			if (mRect == null) {
				mRect = GetComponent<UIRect>();
				if (mRect == null)
					mRect = GetComponentInChildren<UIRect>();
			}
			return mRect;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value {
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(new Vector3(
			Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	UIWidget mWidget;

	public Color value {
		// Only a UIWidget on this object is coloured here, and other objects read as white; NGUI's
		// TweenColor also tints a sprite renderer, a renderer's material or a light.
		get { return widget != null ? widget.color : Color.white; }
		set {
			if (widget != null)
				widget.color = value;
		}
	}

	UIWidget widget {
		get {
			if (mWidget == null)
				mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	public int value {
		get { return GetComponent<UIWidget>().width; }
		set { GetComponent<UIWidget>().width = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}

	public static TweenWidth Begin(UIWidget widget, float duration, int width)
	{
		TweenWidth comp = UITweener.Begin<TweenWidth>(widget.gameObject, duration);
		comp.from = widget.width;
		comp.to = width;
		comp.EndIfInstant();
		return comp;
	}
}
