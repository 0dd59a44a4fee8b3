// Stand-in for NGUI's UICamera (NGUI UI toolkit): the UI camera's event system; here the host hands it the object clicked.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	// host-facing: the pointer is over target and clicks it; NGUI sends OnClick to the object hit
	public static void Click(GameObject target)
	{
		if (target == null || !target.activeInHierarchy)
			return;
		hoveredObject = target;
		target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}
}
