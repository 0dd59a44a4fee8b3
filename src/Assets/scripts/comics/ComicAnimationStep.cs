using UnityEngine;

// One step of a comic strip: what it animates (or a pause), for how long, on which object, with which curve.
public class ComicAnimationStep
{
	public enum animType
	{
		fade,
		position,
		scale,
		pause
	}

	public animType Type;
	public float Duration;
	public GameObject gameObject;
	public AnimationCurve animationCurve;

	public ComicAnimationStep(animType type, float duration, GameObject target = null, AnimationCurve curve = null)
	{
		Type = type;
		Duration = duration;
		gameObject = target;
		animationCurve = curve;
	}
}
