/*
 * Defines a six-step comic panel: Background1 scales in, Text1 fades in, a pause follows, then
 * Background2 and Text2 slide in, and a longer pause ends it. initialValues gives each step, by
 * index, the value matching its type.
 */
using UnityEngine;
using System.Collections;

public class ComicPanel1_1 : ComicPanel {

	protected override void Awake()
	{
		base.Awake ();

		// Base step time in seconds; Text2 takes 0.75 and the closing pause takes 2.25.
		float duration = 1.5f;
		
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.scale, duration, getGO("Background1"), TweenAnimations.rebound));
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.fade, duration, getGO("Text1"), TweenAnimations.rebound));
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.pause, duration));
		
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.position, duration, getGO("Background2"), TweenAnimations.rebound));
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.position, duration * 0.5f, getGO("Text2"), TweenAnimations.rebound));
		steps.Add (new ComicAnimationStep(ComicAnimationStep.animType.pause, duration * 1.5f));
	}

	protected override void initialValues()
	{
		initialValue = new System.Collections.Hashtable();

		// Keys are step indexes: a scale of (0,0,1) collapses Background1, an alpha of 0 hides
		// Text1, and the pauses get null.
		initialValue.Add (0, new Vector3 (0, 0, 1));
		initialValue.Add (1, 0f);
		initialValue.Add (2, null);
		// Background2 starts 1000 units down on its own x; Text2 starts 1000 units left on its own
		// y.
		initialValue.Add (3, new Vector3 (steps[3].gameObject.transform.localPosition.x, 
			-1000f, 1));
		initialValue.Add (4, new Vector3 (-1000f, 
			steps[4].gameObject.transform.localPosition.y, 
			1));
		initialValue.Add (5, null);
	}
}
