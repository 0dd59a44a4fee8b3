using UnityEngine;

// One instance per scene: registered by Awake, found in the scene when asked before it.
public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
				instance = Object.FindObjectOfType<T>();
			return instance;
		}
	}

	public static bool IsInstanced()
	{
		return Instance != null;
	}

	protected virtual void Awake()
	{
		instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		// Only the registered object clears the slot, so destroying a duplicate leaves the first
		// one registered.
		if (instance == this)
			instance = null;
	}
}
