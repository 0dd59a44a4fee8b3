// Stand-in for NGUI's UITweener (NGUI UI toolkit): base of the tweens, run on the player loop from `from` to `to` over duration after delay, shaped by animationCurve.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted;
	float mStartTime;
	float mFactor;
	bool mReverse;

	float amountPerDelta {
		get { return (duration > 0f ? 1f / duration : 1000f) * (mReverse ? -1f : 1f); }
	}

	void Update()
	{
		if (!mStarted) {
			mStarted = true;
			mStartTime = Time.time + delay;
		}
		if (Time.time < mStartTime)
			return;
		mFactor += amountPerDelta * Time.deltaTime;
		if (duration == 0f || mFactor > 1f || mFactor < 0f) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			// delegates run on a list of their own: what they add lands in the new one, the lasting ones come back
			List<EventDelegate> list = onFinished;
			onFinished = new List<EventDelegate>();
			EventDelegate.Execute(list);
			foreach (EventDelegate del in list)
				EventDelegate.Add(onFinished, del);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		} else {
			Sample(mFactor, false);
		}
	}

	void OnDisable()
	{
		mStarted = false;
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, new EventDelegate(del));
	}

	public void AddOnFinished(EventDelegate del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void Play(bool forward)
	{
		mReverse = !forward;
		enabled = true;
		Update();
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// a tween of no duration takes its end value at once
	protected void EndIfInstant()
	{
		if (duration <= 0f) {
			Sample(1f, true);
			enabled = false;
		}
	}

	// adds the tween to the object or reuses it, and starts it from the beginning
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mReverse = false;
		comp.mFactor = 0f;
		comp.duration = duration;
		comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.enabled = true;
		return comp;
	}
}
