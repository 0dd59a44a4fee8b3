/*
 * Turns the object around Z with an ease-out curve over duration seconds once BeginAnimation is
 * called, ending at the facing toward to plus whole extra turns. Update drives each frame and
 * reports every angle, then the end, through the callbacks.
 */
using System;
using UnityEngine;

// Spins this object around Z for a few turns, slowing down, until it points (its x axis) at `to`.
public class IP2DAnimRotation : MonoBehaviour
{
	public Vector3 to;
	public float duration = 4f;
	public int turns = 4;

	private Action onEnd;
	private Action<float> onRotate;
	private float angle = 0;
	private float startAngle;
	private float endAngle;
	private float time;
	private bool animating = false;

	public void BeginAnimation(Action end, Action<float> rotate)
	{
		onEnd = end;
		onRotate = rotate;

		// Atan2 gives -180..180 degrees, moved here to 0..360, so -90 becomes 270.
		float target = Mathf.Atan2(to.y - transform.localPosition.y, to.x - transform.localPosition.x) * Mathf.Rad2Deg;
		if (target < 0)
			target += 360;

		// Starting from the last angle modulo 360 lets a second run begin at the current facing
		// without unwinding earlier turns.
		startAngle = angle % 360;
		// Whole extra turns leave the final facing unchanged: turns 4 and target 270 end at 1710.
		endAngle = target + 360 * turns;
		time = 0;
		animating = true;
	}

	void Update()
	{
		if (!animating)
			return;

		time += Time.deltaTime;
		// t runs from 1 to 0, so 1 - t³ eases out; halfway through, the angle is already 0.875 of
		// the way.
		float t = 1 - Mathf.Clamp01(time / duration);
		angle = Mathf.Lerp(startAngle, endAngle, 1 - t * t * t);
		transform.localRotation = Quaternion.Euler(0, 0, angle);

		if (onRotate != null)
			onRotate(angle);

		if (time >= duration)
		{
			animating = false;
			if (onEnd != null)
				onEnd();
		}
	}
}
