using UnityEngine;

// The dialog scenes that the Splash opens: each goes on to its next scene.
public class DialogScene : MonoBehaviour
{
	public ScenesManager.Scene nextScene = ScenesManager.Scene.menu;

	void Start()
	{
		ScenesManager.Instance.changingSceneTo(nextScene);
	}
}
