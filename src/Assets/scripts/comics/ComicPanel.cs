using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for a comic page played as an ordered list of steps. Step i tweens one object from
/// initialValue[i] to the value it had in the scene, captured as finalValue[i].
/// </summary>
public abstract class ComicPanel : FinderBaseClass {

	protected System.Collections.Hashtable finalValue	= new System.Collections.Hashtable();
	protected System.Collections.Hashtable initialValue	= new System.Collections.Hashtable();
	protected List<ComicAnimationStep> steps			= new List<ComicAnimationStep>();

	protected bool 				onPause		= false;
	protected bool 				playing		= false;
	protected int 				counter		= 0;
	protected UITweener 		currentTween;
	protected int 				currentCounter;
	
	/// <summary>
	/// Must fill initialValue keyed by step index: a float for fade, a Vector3 for position and
	/// scale, any value for pause. Runs in Start, after Awake has built steps.
	/// </summary>
	protected abstract void initialValues();

	public bool isPlaying{
		get
		{
			return playing;
		}
	}

	protected virtual void Awake()
	{
		finalValue.Clear ();
		initialValue.Clear ();
		steps.Clear ();
		counter = 0;
	}
	
	protected virtual void Start()
	{
		initialValues ();
		initialize ();
		// Hidden until ComicsManager activates the panel and calls play.
		gameObject.SetActive (false);
	}
	
	public void play()
	{
		counter = 0;
		playing = true;
		playStep();
	}
	
	protected IEnumerator pause(float duration)
	{
		onPause = true;
		yield return new WaitForSeconds(duration);
		// skipStep clears onPause, so a pause that was skipped does not advance the sequence a
		// second time.
		if(onPause)
		{
			playStep();
		}
	}

	protected void animationEnd()
	{
		playing = false;
		SceneSingleton<ComicsManager>.Instance.skipAnimation ();
	}
	
	protected virtual void initialize()
	{
		for(int i=0; i<steps.Count; ++i)
		{
			switch(steps[i].Type)
			{
			case ComicAnimationStep.animType.fade:
				// The scene value becomes the tween target. The object is then moved to its start
				// value and hidden until its own step plays.
				finalValue.Add(i, steps[i].gameObject.GetComponent<UIRect>().alpha);
				steps[i].gameObject.GetComponent<UIRect>().alpha = (float)initialValue[i];
				break;
			case ComicAnimationStep.animType.position:
				finalValue.Add (i, steps[i].gameObject.transform.localPosition);
				steps[i].gameObject.transform.localPosition = (Vector3)initialValue[i];
				break;
			case ComicAnimationStep.animType.scale:
				finalValue.Add(i, steps[i].gameObject.transform.localScale);
				steps[i].gameObject.transform.localScale = (Vector3)initialValue[i];
				break;
			}		

			if(steps[i].gameObject != null)
			{
				steps[i].gameObject.SetActive(false);
			}
		}
	}

	protected virtual void playStep()
	{
		// Reached after the last step finishes, a trailing pause included; this ends the comic.
		if(counter >= steps.Count)
		{
			animationEnd();
			return;
		}

		if(steps[counter].Type == ComicAnimationStep.animType.pause)
		{
			StartCoroutine(pause(steps[counter].Duration));
		}
		else
		{
			onPause = false;

			steps[counter].gameObject.SetActive(true);
			UITweener tween = null;

			switch(steps[counter].Type)
			{
			case ComicAnimationStep.animType.fade:
				tween = TweenAlpha.Begin(steps[counter].gameObject, steps[counter].Duration, (float)finalValue[counter]);
				break;
			case ComicAnimationStep.animType.position:
				tween = TweenPosition.Begin(steps[counter].gameObject, steps[counter].Duration, (Vector3) finalValue[counter]);
				((TweenPosition)tween).from = (Vector3) initialValue[counter];
				break;
			case ComicAnimationStep.animType.scale:
				tween = TweenScale.Begin(steps[counter].gameObject, steps[counter].Duration, (Vector3) finalValue[counter]);
				break;
			}
			
			currentCounter = counter;
			currentTween = tween;

			if(tween != null)
			{
				if(steps[counter].animationCurve != null)
				{
					tween.animationCurve = steps[counter].animationCurve;
				}
				// Steps chain by message name on the event receiver: every step but the last calls
				// playStep when done, the last calls animationEnd.
				if(counter < steps.Count - 1)
				{
					tween.eventReceiver = this.gameObject;
					tween.callWhenFinished = "playStep";
				}
				else
				{
					tween.eventReceiver = this.gameObject;
					tween.callWhenFinished = "animationEnd";
				}
			}
		}
		// Once a step starts, counter points at the next one; currentCounter keeps the step in
		// flight for skipStep.
		counter++;
	}

	/// <summary>
	/// Snaps the running tween to its final value, starts the next step at once, and cuts every
	/// step to 0.1 s for the rest of playback.
	/// </summary>
	public void skipStep()
	{
		onPause = false;
		if(currentTween != null)
		{
			currentTween.enabled = false;
			if(currentTween is TweenAlpha)
			{
				currentTween.gameObject.GetComponent<UIRect>().alpha = (float)finalValue[currentCounter];
			}
			else if(currentTween is TweenPosition)
			{
				currentTween.gameObject.transform.localPosition = (Vector3)finalValue[currentCounter];
			}
			else if(currentTween is TweenScale)
			{
				currentTween.gameObject.transform.localScale = (Vector3)finalValue[currentCounter];
			}
		}
		foreach(ComicAnimationStep step in steps)
		{
			step.Duration = .1f;
		}
		playStep();
	}
}
