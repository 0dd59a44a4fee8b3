// Stand-in for CFX_AutoRotate (Cartoon FX effects pack): turns its object by rotation degrees per second.
using UnityEngine;

public class CFX_AutoRotate : MonoBehaviour
{
	public Vector3 rotation;

	void Update()
	{
		transform.Rotate(rotation * Time.deltaTime);
	}
}
