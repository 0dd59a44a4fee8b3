using UnityEngine;
// ===========================================================================
//
// ANIM SPREAD
//
// ===========================================================================
// This class spread a GameObject in a certain direction,
// Each directionf has a animation prepared
// ===========================================================================
public class AnimSpread : MonoBehaviour {

    #region VAR

    public enum AnimDirection {
        LEFT_RIGHT,
        RIGHT_LEFT,
        UP_DOWN,
        BOTTOM_UP
    }
    
    private bool alreadyRun = false;
    private Vector3 initialPos;
    private Vector3 outPos;
    
    public AnimDirection direction;
    public float delay = 0;
    public bool startOnEnable = true;

    #endregion

    #region PUBLIC METHODS
    
    /// <summary>
    /// Moves the object in from its off screen position
    /// </summary>
    /// <param name="onFinish">method to execute once animation has finished</param>
    public void ShowSpread (EventDelegate.Callback onFinish = null) {
        GameObject go = gameObject;
        // A call made while a tween is pending or running is ignored, and its onFinish never runs.
        if (!alreadyRun) {
            alreadyRun = true;
            // Snaps to the start point before the delay, so the object waits off screen.
            go.transform.localPosition = outPos;
            Utils.CallDelayCoroutine(delegate() {
                TweenPosition tp = TweenPosition.Begin(go, .5f, initialPos);
                // TweenPosition.Begin reuses the tween on the object, so earlier finish listeners
                // are cleared first.
                tp.onFinished.Clear();
                tp.animationCurve = TweenAnimations.rebound;
                tp.AddOnFinished(new EventDelegate(delegate() {
                    alreadyRun = false;
                }));
                if (onFinish != null) {
                    tp.AddOnFinished(new EventDelegate(onFinish));
                }
            }, delay);
        }
    }
    
    /// <summary>
    /// Moves the object out to its off screen position
    /// </summary>
    /// <param name="onFinish">method to execute once animation has finished</param>
    public void HideSpread (EventDelegate.Callback onFinish = null) {
        GameObject go = gameObject;
        
        if (!alreadyRun) {
            alreadyRun = true;
            // Snaps on screen before the delay, then slides to outPos.
            go.transform.localPosition = initialPos;
            Utils.CallDelayCoroutine(delegate() {
                TweenPosition tp = TweenPosition.Begin(go, .5f, outPos);

                tp.onFinished.Clear();
                tp.animationCurve = TweenAnimations.rebound;
                tp.AddOnFinished(new EventDelegate(delegate () {
                    alreadyRun = false;
                }));

                if (onFinish != null) {
                    tp.AddOnFinished(new EventDelegate(onFinish));
                }
            }, delay);
        }
    }
    #endregion
    
    

    #region PRIVATE METHODS

    void Awake () {
        // Captured once. A later move of the object does not update either end point.
        initialPos = transform.localPosition;
        // the out positon is calculated by the direction of the animation
        // (off screeen)
        switch (direction) {
            case AnimDirection.LEFT_RIGHT:
                // One screen away in local units, e.g. initial x 0 with a width of 1280 gives
                // outPos x -1280.
                outPos = new Vector3(initialPos.x - Screen.width, initialPos.y, initialPos.z);
                break;
            case AnimDirection.RIGHT_LEFT:
                outPos = new Vector3(initialPos.x + Screen.width, initialPos.y, initialPos.z);
                break;
            case AnimDirection.UP_DOWN:
                outPos = new Vector3(initialPos.x, initialPos.y - Screen.height, initialPos.z);
                break;
            case AnimDirection.BOTTOM_UP:
                outPos = new Vector3(initialPos.x, initialPos.y + Screen.height, initialPos.z);
                break;
        }
    }
    
    void OnEnable () {
        // Slides in on every enable, not only the first.
        if (startOnEnable) {
            ShowSpread();
        }
    }
    
	// Update is called once per frame
	void Update () {
	
	}
    
    #endregion
}
