/*
 * Runs the in-race panel: the start countdown, the lap counter, the final-lap banner and the race
 * position indicator. It reacts to race status changes, to the user's car crossing the start line,
 * and to position updates on the user's car. Status changes decide which objects are shown or
 * hidden; entering the starting status schedules five timed steps that walk the countdown from 3
 * down to go. Position changes are stored as a flag and applied in LateUpdate at most once per
 * positionUpdateRatio seconds.
 */
using UnityEngine;
using System.Collections;

public class StartedPanelManager : FinderBaseClass 
{
	/// <summary>
	/// Objects hidden during the countdown and for statuses other than starting, started and ended;
	/// entering started turns them back on.
	/// </summary>
	public GameObject[] toHideOnStarting;
	public GameObject[] toShowOnStarting;

    /// <summary>
    /// Static handle to the current panel: set in Awake and cleared in OnDisable, so it is null
    /// while the panel is disabled, even after it is enabled again.
    /// </summary>
    public static StartedPanelManager Instance = null;

	/// <summary>
	/// Time of the last position indicator refresh; 0 means none yet, which lets the first refresh
	/// happen right away.
	/// </summary>
	protected float lastPositionUpdate = 0;
    protected int lastPosition = -1;
    protected float positionUpdateRatio = 1f;
    protected bool mustRefreshPosition = false;
    protected bool countDownStarted = false;
	/// <summary>
	/// Index of the next countdown step that ActivateCount will show, from 0 to 4.
	/// </summary>
	private int countDown = 0;
	
	protected void Awake()
	{
        Instance = this;
	}
	
	protected virtual void Start ()
    {
        DisableCountDown();

        // Position indicators exist only for places 1 to 4; all start hidden.
        for (int i = 1; i < 5; i++)
        {
            getGO("RaceButtons/PosIndicator/" + i).SetActive(false);
        }
	}

    protected void DisableCountDown()
    {
        getGO("CountDown/1").SetActive(false);
        getGO("CountDown/2").SetActive(false);
        getGO("CountDown/3").SetActive(false);
        getGO("CountDown/go").SetActive(false);
        getGO("CountDown/finalLap").SetActive(false);
    }
    
    protected virtual void OnEnable()
    {
        // Applies the current status on enable, since status changes that happened while the panel
        // was disabled were not received.
        refreshVisibility(SceneSingleton<RaceManager>.Instance.Status, SceneSingleton<RaceManager>.Instance.LastStatus);
		SceneSingleton<RaceManager>.Instance.GetCurrentUserCar().OnUpdatePositionEvent += ChangeCarPosition;
		SceneSingleton<RaceManager>.Instance.onChangeStatus += OnChangeStatus;
        SceneSingleton<RaceManager>.Instance.onCarPassedOnStart += OnCarPassedOnStart;

        // Writes the total lap count once per enable; the current lap is written when the user's
        // car crosses the start line.
        getLabel("RaceButtons/LapsIndicator/LabelTotLaps").text = "" + SceneSingleton<RaceManager>.Instance.TotalLaps;
    }

    protected virtual void OnDisable()
    {
        Instance = null;
		if(SceneSingleton<RaceManager>.IsInstanced())
		{
            // The user's car can be null during teardown, so its event is unsubscribed only when
            // the car is present.
            if (SceneSingleton<RaceManager>.Instance.GetCurrentUserCar() != null)
            {
                SceneSingleton<RaceManager>.Instance.GetCurrentUserCar().OnUpdatePositionEvent -= ChangeCarPosition;
            }
			SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnChangeStatus;
            SceneSingleton<RaceManager>.Instance.onCarPassedOnStart -= OnCarPassedOnStart;
		}
    }
    
    protected void OnChangeStatus (RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
    {        
        refreshVisibility(s,lastStatus);
    }
    
    protected virtual void OnCarPassedOnStart(Car car)
    {
        if (car.IsCurrentUserCar())
        {
            // The final-lap banner appears when the user's car completes the second-to-last lap;
            // for example, with 3 total laps it shows at NumLaps == 2.
            if (car.NumLaps == SceneSingleton<RaceManager>.Instance.TotalLaps - 1)
            {
                getGO("CountDown/finalLap").SetActive(true);
            }

            if (SceneSingleton<RaceManager>.IsInstanced() && SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.started)
            {
                // The displayed lap is one past the completed laps, capped at the total; for
                // example, after finishing lap 3 of 3, NumLaps + 1 = 4 is capped to 3, so the
                // label shows "3/".
                int currVal = car.NumLaps + 1;
                currVal = currVal > SceneSingleton<RaceManager>.Instance.TotalLaps ? SceneSingleton<RaceManager>.Instance.TotalLaps : currVal;

                getLabel("RaceButtons/LapsIndicator/LabelCurrLaps").text = currVal + "/";
            }
        }
    }

    protected void ChangeCarPosition(Car car)
    {
        // Repeated reports of the same place are ignored, so only a real change sets the refresh
        // flag.
        if (lastPosition == car.Position)
            return;
		lastPosition = car.Position;
        mustRefreshPosition = true;
    }

    protected virtual void LateUpdate()
    {    
        // Refreshes at most once per positionUpdateRatio second; a change that arrives sooner
        // waits in mustRefreshPosition until the interval has passed.
        if (mustRefreshPosition && (lastPositionUpdate == 0 || (Time.time - lastPositionUpdate > positionUpdateRatio)))
        {
            mustRefreshPosition = false;
            lastPositionUpdate = Time.time;

            for (int i = 1; i < 5; i++)
            {
                // Shows only the indicator for the current place; any place outside 1 to 4 hides
                // all of them.
                if (i == lastPosition)
                {
                    getGO("RaceButtons/PosIndicator/" + i).SetActive(true);
                }
                else
                {
                    getGO("RaceButtons/PosIndicator/" + i).SetActive(false);
                }
            }
        }
    }
    
    protected void refreshVisibility(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
    {      
		// Entering starting from waiting or powerup resets the countdown, so a fresh countdown can
		// run.
		if(lastStatus == RaceManager.gameStatus.waiting || lastStatus == RaceManager.gameStatus.powerup)
		{
			if(s == RaceManager.gameStatus.starting)
			{
				countDown = 0;
                countDownStarted = false;
			}
		}
		
		if(s == RaceManager.gameStatus.starting)
        {   
            // The coroutine is started only when the object is active, since a coroutine cannot
            // start on an inactive object.
            if(gameObject.activeSelf)
                StartCoroutine("delayedRefreshStarting");
			
			// The guard keeps a second starting notification from scheduling a second set of
			// countdown steps.
			if(!countDownStarted)
            {
				countDownStarted = true;
				RefreshTimeOut();
			}

			GetComponent<UIPanel>().Refresh();
		}
        else if(s == RaceManager.gameStatus.started)
        {
            foreach (GameObject go in toHideOnStarting)
            {
                // On the switch to started, the objects hidden during the countdown are shown
                // again.
                go.SetActive(true);
            }
        }
		else if(s == RaceManager.gameStatus.ended)
		{
			// On ended, the countdown state is reset for the next race.
			countDown = 0;
            countDownStarted = false;
		}
        else
        {
            HideOnStarting();
        }
    }

    IEnumerator delayedRefreshStarting()
    {
        // The show and hide work waits until the end of the frame.
        yield return new WaitForEndOfFrame();

        HideOnStarting();
        // Null entries in the inspector arrays are skipped.
        foreach (GameObject go in toShowOnStarting)
        {
            if (go != null)
            {
                go.SetActive(true);
            }
        }
    }

    private void HideOnStarting()
    {
        foreach (GameObject go in toHideOnStarting)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }
    }

	
	private void RefreshTimeOut()
	{   
        // Nothing is scheduled while the object is inactive, so countDownStarted can be true
        // without any countdown running.
        if (!gameObject.activeSelf)
            return;
        
        // Schedules ActivateCount at 0.5, 1.5, 2.5, 3.5 and 4.5 seconds, one call per countdown
        // step, spaced one second apart.
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(.5f, ActivateCount));
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(1.5f, ActivateCount));
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(2.5f, ActivateCount));
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(3.5f, ActivateCount));
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(4.5f, ActivateCount));
	}

	private void ActivateCount()
    {
		// Each call shows one step and hides the previous one: 0 shows 3, 1 shows 2, 2 shows 1, 3
		// shows go, and 4 hides go. Any value past 4 matches no case.
		switch(countDown)
		{
		case 0:
			
			getGO("CountDown/3").SetActive(true);
            // Steps 3, 2 and 1 play the countdown sound, and go plays its own sound.
            SoundManager.playFX(soundFX.fx_countdown_on);
			getGO("CountDown/3").GetComponent<ScaleTweenPauseDipendent>().Begin();
			
			break;
		case 1:
			
			getGO("CountDown/3").SetActive(false);
			getGO("CountDown/2").SetActive(true);
            SoundManager.playFX(soundFX.fx_countdown_on);
            getGO("CountDown/2").GetComponent<ScaleTweenPauseDipendent>().Begin();
			
			break;
		case 2:
			
			getGO("CountDown/2").SetActive(false);
			getGO("CountDown/1").SetActive(true);
            SoundManager.playFX(soundFX.fx_countdown_on);
            getGO("CountDown/1").GetComponent<ScaleTweenPauseDipendent>().Begin();
			
			break;
		case 3:
			
			getGO("CountDown/1").SetActive(false);
			getGO("CountDown/go").SetActive(true);
            SoundManager.playFX(soundFX.fx_countdown_go);
			getGO("CountDown/go").GetComponent<ScaleTweenPauseDipendent>().Begin();
			
			break;
		case 4:
			
			getGO("CountDown/go").SetActive(false);
			
			break;
		}
		
		// Advances on every call, including when no case matched.
		countDown++;
	}
}
