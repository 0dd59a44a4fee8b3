using UnityEngine;

// Created on first use in the current scene.
public class InstantiatedSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			// Not kept across scene loads: Unity's destroyed object compares equal to null, so the
			// next scene gets a new one.
			if (instance == null)
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance;
		}
	}

	public static bool IsIntanced()
	{
		return instance != null;
	}
}
