/*
 * Counts an integer on the UILabel of the same object. init sets the range, shows the start value
 * and starts the count. Update then shows a truncated interpolation each frame, and EndAnimation
 * shows the final value and raises OnEndAnimation at most once.
 */
using System;
using UnityEngine;

// Counts the UILabel beside it from one value to another.
public class AnimateCounterLabel : MonoBehaviour {
	public event Action OnEndAnimation;

	public int CurrentVal { get; private set; }
	public bool HasStarted { get; private set; }

	private int fromVal;
	private int toVal;
	private float duration;
	private float time;
	private string suffix;
	private bool separator;
	private bool ended;
	private UILabel label;

	public void init (int from, int to, float duration, string suffix, bool separator) {
		fromVal = from;
		toVal = to;
		this.duration = duration;
		this.suffix = suffix;
		this.separator = separator;
		// The label is looked up here, so Show works only after init has run.
		label = GetComponent<UILabel> ();
		time = 0f;
		ended = false;
		HasStarted = true;
		Show (from);
	}

	void Update () {
		if (!HasStarted || ended) {
			return;
		}
		time += Time.deltaTime;
		if (time >= duration) {
			EndAnimation ();
		} else {
			// The cast truncates the value. For example, counting 0 to 100 over 2 s shows 25 at
			// 0.5 s, and 99 until time reaches duration.
			Show ((int)Mathf.Lerp (fromVal, toVal, time / duration));
		}
	}

	public void EndAnimation () {
		// The ended flag makes the end run once, whether Update triggers it or a caller skips
		// ahead.
		if (ended) {
			return;
		}
		ended = true;
		Show (toVal);
		if (OnEndAnimation != null) {
			OnEndAnimation ();
		}
	}

	void Show (int val) {
		CurrentVal = val;
		// With the invariant N0 format, 12345 shows as "12,345"; without separator it shows as
		// "12345".
		label.text = (separator ? val.ToString ("N0", System.Globalization.CultureInfo.InvariantCulture) : val.ToString ()) + suffix;
	}
}
