using System;
using UnityEngine;

// Tells its listeners when the back key (Escape) is pressed.
public class KeyListener : InstantiatedSingleton<KeyListener>
{
	public event Action onEscapePress;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && onEscapePress != null)
			onEscapePress();
	}
}
