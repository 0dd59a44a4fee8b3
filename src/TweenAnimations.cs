/*
 * Shared curves over time 0 to 1: rebound overshoots to 1.05 before settling at 1; pingpong rises
 * to 1 and returns to 0.
 */
using UnityEngine;

public static class TweenAnimations {
	
	public static AnimationCurve rebound = new AnimationCurve(new Keyframe[] {
		new Keyframe(0f, 0f),
		new Keyframe(0.8f, 1.05f),
		new Keyframe(1f, 1f)
	});
	public static AnimationCurve pingpong = new AnimationCurve(new Keyframe[] { 
		new Keyframe(0f, 0f), 
		new Keyframe(0.5f, 1f),
		new Keyframe(1f, 0f)
	});
	
}
