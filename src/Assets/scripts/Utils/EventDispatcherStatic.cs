/*
 * Calls every OnCustomUpdate subscriber once per frame from a hidden Host behaviour, created on
 * the first subscription and kept across scene loads.
 */
using System;
using UnityEngine;

// OnCustomUpdate: raised every frame for listeners that are not behaviours.
public static class EventDispatcherStatic
{
	private static Action onCustomUpdate;
	private static Host host;

	private class Host : MonoBehaviour
	{
		void Update()
		{
			if (onCustomUpdate != null)
				onCustomUpdate();
		}
	}

	public static event Action OnCustomUpdate
	{
		add
		{
			// Also true after the host object was destroyed, so it is recreated.
			if (host == null)
			{
				GameObject go = new GameObject("EventDispatcherStatic");
				UnityEngine.Object.DontDestroyOnLoad(go);
				host = go.AddComponent<Host>();
			}
			onCustomUpdate += value;
		}
		remove
		{
			onCustomUpdate -= value;
		}
	}
}
