using UnityEngine;

// Scale tween whose clock stops while the race is paused (the countdown digits).
public class ScaleTweenPauseDipendent : MonoBehaviour {
	public Vector3 from = new Vector3 (2f, 2f, 2f);
	public Vector3 to = Vector3.one;
	public float duration = 0.5f;

	private float time = -1f;

	public void Begin () {
		time = 0f;
		transform.localScale = from;
	}

	void Update () {
		if (time < 0f || SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.paused) {
			return;
		}
		time += Time.deltaTime;
		transform.localScale = Vector3.Lerp (from, to, time / duration);
		if (time >= duration) {
			time = -1f;
		}
	}
}
