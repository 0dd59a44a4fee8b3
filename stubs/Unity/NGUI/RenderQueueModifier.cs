// Stand-in for RenderQueueModifier (community NGUI script): draws a renderer in front of or behind a widget; here it only holds its settings.
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
}
