// Stand-in for NGUI's UIInput, UIToggle, UIProgressBar and UISlider (NGUI UI toolkit): input widgets holding their value and running their EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : UIWidgetContainer
{
	public UILabel label;
	public bool isSelected;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue = "";

	// a new text shows in the label and runs onChange
	public string value {
		get { return mValue; }
		set {
			if (value == null)
				value = "";
			if (mValue == value)
				return;
			mValue = value;
			if (label != null)
				label.text = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIToggle : UIWidgetContainer
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mIsActive;

	public bool value {
		get { return mIsActive; }
		set {
			if (mIsActive == value)
				return;
			mIsActive = value;
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public delegate void OnDragFinished();

	public UIWidget foregroundWidget;
	public OnDragFinished onDragFinished;
	float mValue = 1f;

	public float value {
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UISlider : UIProgressBar
{
}
