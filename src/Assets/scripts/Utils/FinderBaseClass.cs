/*
 * Finds objects or components under this transform by relative path and caches each hit under type
 * name plus path. Misses are not cached, so children created later are still found.
 */
using System.Collections.Generic;
using UnityEngine;

// Base of the UI scripts: lookups by path below this transform, cached.
public class FinderBaseClass : MonoBehaviour
{
	private Dictionary<string, Object> hash;
	private Transform hashRoot;

	public T get<T>(string path) where T : Object
	{
		// a copy made by Instantiate starts its own cache
		if (hash == null || hashRoot != transform)
		{
			hash = new Dictionary<string, Object>();
			hashRoot = transform;
		}
		// "Row/Name/" and "Row/Name" share one entry; an empty path means this object itself.
		path = path.TrimEnd('/');
		string key = typeof(T).Name + ":" + path;
		Object found;
		// A cached object that was since destroyed compares equal to null and is looked up again.
		if (hash.TryGetValue(key, out found) && found != null)
			return (T)found;
		Transform t = path.Length == 0 ? transform : transform.Find(path);
		if (t == null)
			return null;
		if (typeof(T) == typeof(GameObject))
			found = t.gameObject;
		else
			found = t.GetComponent(typeof(T));
		if (found == null)
			return null;
		hash[key] = found;
		return (T)found;
	}

	public void resetHash()
	{
		// The next get starts a fresh cache.
		hash = null;
	}

	public GameObject getGO(string path)
	{
		return get<GameObject>(path);
	}

	public UILabel getLabel(string path)
	{
		return get<UILabel>(path);
	}

	public UISprite getSprite(string path)
	{
		return get<UISprite>(path);
	}

	public UITexture getTexture(string path)
	{
		return get<UITexture>(path);
	}

	public UIWidget getWidget(string path)
	{
		return get<UIWidget>(path);
	}

	public UIPanel getPanel(string path)
	{
		return get<UIPanel>(path);
	}

	public UISlider getSlider(string path)
	{
		return get<UISlider>(path);
	}

	public UIScrollView getScrollView(string path)
	{
		return get<UIScrollView>(path);
	}
}
