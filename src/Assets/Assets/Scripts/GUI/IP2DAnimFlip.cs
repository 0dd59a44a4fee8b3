using System;
using UnityEngine;

// Turns this sprite over around Y (half a turn); past the edge its sprite is mirrored so that the back reads right.
public class IP2DAnimFlip : MonoBehaviour
{
	public float duration = 0.5f;

	private Action onEnd;
	private Action<float> onFlip;
	private float time;
	private bool animating = false;

	public void BeginAnimation(Action end, Action<float> flip)
	{
		onEnd = end;
		onFlip = flip;
		time = 0;
		animating = true;
	}

	void Update()
	{
		if (!animating)
			return;

		time += Time.deltaTime;
		float angle = 180 * Mathf.Clamp01(time / duration);
		transform.localRotation = Quaternion.Euler(0, angle, 0);

		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null)
			sprite.flip = angle > 90 ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

		if (onFlip != null)
			onFlip(angle);

		if (time >= duration)
		{
			animating = false;
			if (onEnd != null)
				onEnd();
		}
	}
}
