/*
 * Animates the difficulty cards in and out with position tweens. Entrance starts in OnEnable and
 * exit starts from switchOff.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelMPCards : SceneSingleton<PanelMPCards>
{

	public List<MultiplayerRaceCard> cards = new List<MultiplayerRaceCard>();
	public GameObject ButtonBack;

	void OnEnable ()
	{
		StartCoroutine (AnimateCard (true));
	}

	public void switchOff ()
	{

		StartCoroutine (AnimateCard (false));

	}


	IEnumerator AnimateCard (bool entrance)
	{
		// Yielding first moves the work to a later frame, after the cards' own OnEnable has
		// recorded initialPosition and moved them off screen.
		yield return new WaitForSeconds (0f);

		if (ButtonBack != null) {
			ButtonBack.SetActive (entrance);
		}

		if (entrance) {
			
			for (int i = 0; i < cards.Count; i++) {
				
				MultiplayerRaceCard c = cards [i];
				TweenPosition tp = c.GetComponent<TweenPosition> ();

				// The first entrance creates the tween toward initialPosition; later entrances
				// replay the existing tween. Card i waits i × 0.25 s, so the third card starts
				// after 0.5 s.
				if (tp == null) {
					tp = TweenPosition.Begin (c.gameObject, 0.5f, c.initialPosition);
					tp.onFinished.Clear ();
					tp.delay = i * 0.25f;
					tp.animationCurve = TweenAnimations.rebound;

				} else {
					tp.delay = i * 0.25f;
					tp.PlayForward ();
				}

			}
			
		} else {

			int count = 0;

			// Exit runs from the last card to the first: the last card waits 0 s and the first
			// waits (Count − 1) × 0.25 s.
			for (int i = cards.Count - 1; i >= 0; i--) {

				MultiplayerRaceCard c = cards [i];

				TweenPosition tp = c.GetComponent<TweenPosition> ();
				tp.delay = (cards.Count - (i + 1)) * 0.25f;
				tp.onFinished.Clear ();
				// Every finished callback increments the shared count; when it reaches 3, the
				// card's parent object is deactivated, which hides the whole panel.
				tp.onFinished.Add (new EventDelegate (delegate {
					count++;
					if (count == 3) {
						c.transform.parent.gameObject.SetActive (false);
					}
				}));
				tp.PlayReverse ();
			}
		
		}
		

	}




}
