// Stand-in for NGUI's UIButtonScale and UIEventTrigger (NGUI UI toolkit): UIEventTrigger runs its EventDelegate lists on a click, a press and a release.
using System.Collections.Generic;
using UnityEngine;

// scales its target on hover and press: nothing to show here
public class UIButtonScale : MonoBehaviour
{
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();

	void OnClick()
	{
		EventDelegate.Execute(onClick);
	}

	void OnPress(bool pressed)
	{
		EventDelegate.Execute(pressed ? onPress : onRelease);
	}
}
