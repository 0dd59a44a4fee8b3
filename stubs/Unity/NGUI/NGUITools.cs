// Stand-in for NGUI's NGUITools and NGUIMath (NGUI UI toolkit): helpers on the hierarchy and widget bounds.
using UnityEngine;

public static class NGUITools
{
	// an instance of prefab under parent, at its origin, on the parent's layer
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
			return null;
		return FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}

	// a destroyed GameObject leaves its parent at once, so that its siblings no longer count it
	public static void Destroy(Object obj)
	{
		if (obj == null)
			return;
		GameObject go = obj as GameObject;
		if (go != null)
			go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
			SetLayer(t.GetChild(i).gameObject, layer);
	}
}

public static class NGUIMath
{
	// the box around the corners of the enabled widgets under trans, in trans's own space
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in widgets) {
			if (!w.enabled)
				continue;
			float x = w.width * 0.5f;
			float y = w.height * 0.5f;
			Vector3[] corners = { new Vector3(-x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f), new Vector3(x, -y, 0f) };
			foreach (Vector3 c in corners) {
				Vector3 p = trans.InverseTransformPoint(w.transform.TransformPoint(c));
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
