/*
 * Moves its object in local space from where it stood at Start to toPosition over duration
 * seconds. It spins about local z at a random rate in [-maxSpin, maxSpin] degrees per second, then
 * disables itself and raises OnComplete with its transform.
 */
using System;
using UnityEngine;

// Flies its object to toPosition (local) in duration seconds, spinning at a random speed.
public class AnimatePositionAndRotationWithRandomSeed : MonoBehaviour {
	public event Action<Transform> OnComplete;

	public Vector3 toPosition;
	public float duration = 0.5f;
	public float maxSpin = 720f;

	private Vector3 fromPosition;
	private float spin;
	private float time;

	void Start () {
		fromPosition = transform.localPosition;
		spin = UnityEngine.Random.Range (-maxSpin, maxSpin);
	}

	void Update () {
		time += Time.deltaTime;
		// Vector3.Lerp clamps t to 1, so the last frame lands exactly on toPosition.
		transform.localPosition = Vector3.Lerp (fromPosition, toPosition, time / duration);
		transform.Rotate (Vector3.forward, spin * Time.deltaTime);
		if (time >= duration) {
			// Disabling the component stops Update, so OnComplete fires only once.
			enabled = false;
			if (OnComplete != null) {
				OnComplete (transform);
			}
		}
	}
}
