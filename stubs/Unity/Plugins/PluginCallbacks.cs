// Part of the plug-in stand-ins (no Unity counterpart): hands their answers to the game on the next frame, as Unity plug-ins' callbacks arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
	static PluginCallbacks instance;
	static List<Action> pending = new List<Action>();

	public static void Post(Action action)
	{
		if (instance == null)
		{
			// a new game (or a reset loop) drops what the old one had pending
			pending.Clear();
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<PluginCallbacks>();
		}
		pending.Add(action);
	}

	void Update()
	{
		List<Action> now = new List<Action>(pending);
		pending.Clear();
		foreach (Action action in now)
			action();
	}
}
