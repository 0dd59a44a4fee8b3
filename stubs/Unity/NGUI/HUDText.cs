// Stand-in for HUDText and UIFollowTarget (Tasharen's HUD Text add-on for NGUI): floating texts that rise and fade; a widget that follows a 3D target.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	protected class Entry
	{
		public float time;
		public float stay;
		public UILabel label;
	}

	// after its stay an entry rises riseHeight over fadeEnd seconds, fading out from fadeStart on
	const float riseHeight = 40f;
	const float fadeStart = 1f;
	const float fadeEnd = 3f;

	protected List<Entry> mList = new List<Entry>();
	int counter;

	// a new label with obj's text, stationary for stayDuration seconds
	public void Add(object obj, Color c, float stayDuration)
	{
		if (!enabled)
			return;
		GameObject go = new GameObject(counter.ToString());
		++counter;
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		Entry ne = new Entry();
		ne.time = Time.time;
		ne.stay = stayDuration;
		ne.label = go.AddComponent<UILabel>();
		ne.label.color = c;
		ne.label.text = obj.ToString();
		mList.Add(ne);
	}

	protected void Delete(Entry ent)
	{
		mList.Remove(ent);
		NGUITools.Destroy(ent.label.gameObject);
	}

	void Update()
	{
		float offset = 0f;
		for (int i = mList.Count; i > 0; ) {
			Entry ent = mList[--i];
			float t = Time.time - ent.time - ent.stay;
			if (t > fadeEnd) {
				Delete(ent);
				continue;
			}
			ent.label.alpha = 1f - Mathf.Clamp01((t - fadeStart) / (fadeEnd - fadeStart));
			offset = Mathf.Max(offset, riseHeight * Mathf.Clamp01(t / fadeEnd));
			ent.label.transform.localPosition = new Vector3(0f, offset, 0f);
			offset += ent.label.fontSize;
		}
	}
}

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
}
