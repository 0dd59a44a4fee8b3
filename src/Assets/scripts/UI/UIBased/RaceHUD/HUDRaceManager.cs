/*
 * Shows one HUD panel at a time according to the race status and drives the race camera presets
 * and floating score text. Awake builds a status-to-panel table, and OnEnable subscribes
 * _SwitchPanelFromStatus to the race manager's status changes and TogglePause to the Escape
 * listener. Each status change starts delaySwitch, which waits for the end of the frame, turns off
 * every other active panel, and turns on the panel for the new status. The loading panel is
 * handled differently: it fades out and is switched off by a tween callback. ChangeCamera cycles
 * one index through the parallel preset arrays and copies the chosen values onto the race camera.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class HUDRaceManager : SceneSingleton<HUDRaceManager>
{    
	public MyHUDText text;  
    public UIFollowTarget follower;
    /// <summary>
    /// Global switch for Escape-driven pausing: when false, TogglePause does nothing.
    /// </summary>
    public static bool activePause = true;
    /// <summary>
    /// Several statuses share one panel object, so the same GameObject can appear under more than
    /// one key.
    /// </summary>
    protected Dictionary<RaceManager.gameStatus, GameObject> panels;
    /// <summary>
    /// Index into the five parallel camera preset arrays below; it starts at 0 and only
    /// ChangeCamera moves it.
    /// </summary>
    protected int cameraNum;
    protected float alphaDuration = 1.5f;

	/// <summary>
	/// The five arrays are read in parallel at the same index, so they must keep equal lengths;
	/// ChangeCamera wraps on the length of distances.
	/// </summary>
	protected float[] distances = new float[] {50,20,0,30,70};
	protected float[] heights = new float[] {30,10,80,70,15};
	protected float[] heightDamping = new float[] {1,3,3,3,3};
	protected float[] rotationDumping = new float[] {3,10,3,0,0.5f};
	protected float[] targetAngle = new float[] {-5,-10,0,0,0};

    protected override void Awake()
    {
        base.Awake();
        _InitPanels();
    }

    void OnEnable()
    {
        SceneSingleton<RaceManager>.Instance.onChangeStatus += _SwitchPanelFromStatus;
        InstantiatedSingleton<KeyListener>.Instance.onEscapePress += TogglePause;
    }

    void OnDisable()
    {
        // Each unsubscribe runs only when the singleton reports an instance, so disabling during
        // scene teardown does not reach for one that is gone.
        if (SceneSingleton<RaceManager>.IsInstanced())
        {
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= _SwitchPanelFromStatus;
        }
        if (InstantiatedSingleton<KeyListener>.IsIntanced())
        {
            InstantiatedSingleton<KeyListener>.Instance.onEscapePress -= TogglePause;
        }
    }

    protected void _SwitchPanelFromStatus(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
    {        
        // The panel switch is deferred to a coroutine, while the follow target below is set
        // immediately in this frame.
        StartCoroutine(delaySwitch(s));
       
        if(s == RaceManager.gameStatus.started)
        {
			// The score text follower is pointed at the user's car once the race has started.
			follower.target = SceneSingleton<RaceManager>.Instance.GetCurrentUserCar().transform;
        }
    }

    IEnumerator delaySwitch(RaceManager.gameStatus s)
    {
        // The switch waits until the end of the frame in which the status changed, so the panels
        // change only after the rest of that frame has run.
        yield return new WaitForEndOfFrame();

        foreach (KeyValuePair<RaceManager.gameStatus, GameObject> pair in panels)
        {
            if (pair.Key != s && pair.Value.activeSelf)
            {
                // The loading panel is faded from full alpha to 0 over alphaDuration, and the
                // tween then calls deactivateLoadingPanel by name on this object, so it stays
                // active until the fade ends.
                if (pair.Key == RaceManager.gameStatus.loading)
                {
                    pair.Value.GetComponent<UIPanel>().alpha = 1;
                    TweenAlpha alpha = TweenAlpha.Begin(pair.Value, alphaDuration, 0);
                    alpha.eventReceiver = gameObject;
                    alpha.callWhenFinished = "deactivateLoadingPanel";
                }
                else
                {
                    // Starting and started share StartedPanel, so it is kept on for that step. For
                    // other shared pairs, such as powerup to powerupRace, the panel is turned off
                    // here and then back on below, which runs its OnEnable again.
                    if (!(pair.Key == RaceManager.gameStatus.starting && s == RaceManager.gameStatus.started))
                    {
                        pair.Value.SetActive(false);

                        pair.Value.GetComponent<UIPanel>().Refresh();
                    }
                }
            }
        }

        // Turning on a panel that is already active is skipped, so its OnEnable does not rerun.
        if (panels.ContainsKey(s) && !panels[s].activeSelf)
        {
            if (s == RaceManager.gameStatus.ended)
            {
                // The ended panel picks its win or lose child before activation, so that child's
                // OnEnable runs when the panel turns on.
                bool won = SceneSingleton<RaceManager>.Instance.PlayerWonThisGame;
                panels[s].transform.FindChild("WinPanel").gameObject.SetActive(won);
                panels[s].transform.FindChild("LosePanel").gameObject.SetActive(!won);
            }

            panels[s].SetActive(true);

            if (s == RaceManager.gameStatus.loading)
            {
                panels[s].GetComponent<UIPanel>().alpha = 1;
            }
        }
    }

    protected void _InitPanels()
    {
        panels = new Dictionary<RaceManager.gameStatus, GameObject>();
        // Each FindChild must find its child, or reading gameObject from the missing result throws
        // and the table is left incomplete.
        panels.Add(RaceManager.gameStatus.loading, transform.FindChild("LoadingPanel").gameObject);
        panels.Add(RaceManager.gameStatus.powerup, transform.FindChild("PowerupPanel").gameObject);
        panels.Add(RaceManager.gameStatus.waiting, transform.FindChild("WaitingPanel").gameObject);
        panels.Add(RaceManager.gameStatus.started, transform.FindChild("StartedPanel").gameObject);
        panels.Add(RaceManager.gameStatus.paused, transform.FindChild("PausedPanel").gameObject);
        panels.Add(RaceManager.gameStatus.starting, transform.FindChild("StartedPanel").gameObject);
        panels.Add(RaceManager.gameStatus.powerupRace, transform.FindChild("PowerupPanel").gameObject);
        panels.Add(RaceManager.gameStatus.ended, transform.FindChild("EndedPanel").gameObject);
        // AsyncEndedPanel is removed from this HUD at start-up, and only EndedPanel is used for
        // the ended status.
        Destroy (transform.FindChild ("AsyncEndedPanel").gameObject);
    }

    protected void deactivateLoadingPanel()
    {
        panels[RaceManager.gameStatus.loading].SetActive(false);
    }

	public void TogglePause()
    {
        if (activePause) SceneSingleton<RaceManager>.Instance.TogglePause();
    }

    public int CurrentCameraIndex
    {
        get { return cameraNum; }
    }
    public void ChangeCamera()
	{
		// Wraps the index through 0 to 4; for example, index 4 becomes (4 + 1) % 5 = 0, the first
		// preset.
		cameraNum = (cameraNum+1) % distances.Length;
		
		SceneSingleton<RaceManager>.Instance.RaceCamera.distance = distances[cameraNum];
		SceneSingleton<RaceManager>.Instance.RaceCamera.height = heights[cameraNum];
		SceneSingleton<RaceManager>.Instance.RaceCamera.heightDamping = heightDamping[cameraNum];
		SceneSingleton<RaceManager>.Instance.RaceCamera.rotationDamping = rotationDumping[cameraNum];
		SceneSingleton<RaceManager>.Instance.RaceCamera.TargetAngle = targetAngle[cameraNum];
	}
    
    /// <summary>
    /// Forwards a floating message to the HUD text with its colour and display time.
    /// </summary>
    public void AddScore(string str, Color c, float time)
    {
        text.Add(str, c, time);
    }
}
