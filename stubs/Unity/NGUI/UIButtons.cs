// Stand-in for NGUI's UIButton, UIButtonScale and UIEventTrigger (NGUI UI toolkit): click receivers that run their EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIWidgetContainer
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	public bool isEnabled {
		get { return enabled; }
		set { enabled = value; }
	}

	void OnClick()
	{
		if (isEnabled)
			EventDelegate.Execute(onClick);
	}
}

// scales its target on hover and press: nothing to show here
public class UIButtonScale : MonoBehaviour
{
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick()
	{
		EventDelegate.Execute(onClick);
	}
}
