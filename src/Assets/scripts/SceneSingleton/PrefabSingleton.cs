using UnityEngine;

// Created on first use from Resources/Prefabs/<type name> when the game has that prefab, else on a new object; kept across scene loads.
public class PrefabSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject prefab = Resources.Load<GameObject>("Prefabs/" + typeof(T).Name);
				GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(typeof(T).Name);
				// Kept across scene loads; the prefab may lack the component, so it is added below
				// when missing.
				DontDestroyOnLoad(go);
				instance = go.GetComponent<T>();
				if (instance == null)
					instance = go.AddComponent<T>();
			}
			return instance;
		}
	}

	public static bool IsIntanced()
	{
		return instance != null;
	}
}
