// Stand-in for NGUI's UICamera (NGUI UI toolkit): the UI camera's event system; here the host hands it the object clicked or pressed.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	// host-facing: the pointer goes down on target, moves dx across the screen over ten frames and lets go over surface (or
	// nothing); NGUI sends target OnPress(true), OnDragStart, then OnDragEnd (a UIDragDropItem drops there) and OnPress(false)
	public static void Drag(GameObject target, float dx, GameObject surface)
	{
		if (target == null || !target.activeInHierarchy)
			return;
		hoveredObject = target;
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnDragStart", null, SendMessageOptions.DontRequireReceiver);
		for (int i = 0; i < 10; i++) {
			Input.mousePosition += new Vector3(dx / 10f, 0f, 0f);
			PlayerLoop.Frame();
		}
		hoveredObject = surface;
		target.SendMessage("OnDragEnd", null, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// host-facing: the pointer is over target and clicks it; NGUI sends OnClick to the object hit
	public static void Click(GameObject target)
	{
		if (target == null || !target.activeInHierarchy)
			return;
		hoveredObject = target;
		target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}

	// host-facing: the pointer goes down (or up) on target, and NGUI sends it OnPress
	public static void Press(GameObject target, bool pressed)
	{
		if (target == null || !target.activeInHierarchy)
			return;
		hoveredObject = target;
		if (pressed)
			Input.Hold(KeyCode.Mouse0);
		else
			Input.Release(KeyCode.Mouse0);
		target.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
	}
}
