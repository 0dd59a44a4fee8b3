/*
 * Turns a release of the Escape key into an OnClick message on this object, at most once each time
 * the object is enabled, unless the static activeBtn switch is off.
 */
using UnityEngine;

public class LevelListButton : MonoBehaviour {
	public static bool activeBtn = true;

    bool clicked = false;

    void OnEnable() {
        // Resets the one-shot guard, so the button can fire again after it is hidden and shown.
        clicked = false;
    }

    void Update () {
        if (activeBtn && !clicked && Input.GetKeyUp(KeyCode.Escape))
        {
            clicked = true;

            // With DontRequireReceiver, no error is raised when no component on this object
            // handles OnClick.
            SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }	
	}
}
