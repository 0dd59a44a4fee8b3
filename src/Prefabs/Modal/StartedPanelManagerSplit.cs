/*
 * Drives the split-screen race HUD for two cars: the current user's place and lap go to the
 * PosIndicator and LapsIndicator nodes, and the other car's go to their L counterparts. OnEnable
 * subscribes to both cars' position events and to the race status and start-line events, and
 * OnDisable removes them. A position change only sets mustRefreshPosition; LateUpdate applies it
 * at most once per positionUpdateRatio seconds.
 */
using UnityEngine;

public class StartedPanelManagerSplit : StartedPanelManager
{
    /// <summary>
    /// Cleared in OnDisable.
    /// </summary>
    public static StartedPanelManagerSplit    Instance = null;

    /// <summary>
    /// Starts at 1, so a first report of first place from the other car does not trigger a refresh.
    /// </summary>
    protected int     lastPositionOther = 1;

	protected override void Start()
	{
	    DisableCountDown();

		// Places 1 to 4 stay hidden on both sides until LateUpdate shows one per car.
		for (int position = 1; position < 5; position++)
		{
			getGO("RaceButtons/PosIndicator/" + position.ToString()).SetActive(false);
			getGO("RaceButtons/PosIndicatorL/" + position.ToString()).SetActive(false);
		}
	}

	protected override void OnEnable()
    {
        refreshVisibility(RaceManagerSplit.Instance.Status, RaceManagerSplit.Instance.LastStatus);

        RaceManagerSplit.Instance.GetCurrentUserCar().OnUpdatePositionEvent += ChangeCarPosition;
        RaceManagerSplit.Instance.GetOtherUserCar().OnUpdatePositionEvent   += StartedPanelManagerSplit_OnUpdatePositionEvent;

        RaceManager.Instance.onChangeStatus += OnChangeStatus;
        RaceManagerSplit.Instance.onCarPassedOnStart += OnCarPassedOnStart;

        getLabel("RaceButtons/LapsIndicator/LabelTotLaps").text  = "" + RaceManager.Instance.TotalLaps;
        getLabel("RaceButtons/LapsIndicatorL/LabelTotLaps").text = "" + RaceManager.Instance.TotalLaps;
    }

    protected override void OnDisable()
    {
        Instance = null;

        if (RaceManager.IsInstanced())
        {
            if (RaceManagerSplit.Instance.GetCurrentUserCar() != null)
            {
                RaceManagerSplit.Instance.GetCurrentUserCar().OnUpdatePositionEvent -= ChangeCarPosition;
                RaceManagerSplit.Instance.GetOtherUserCar().OnUpdatePositionEvent   -= StartedPanelManagerSplit_OnUpdatePositionEvent;
            }

            RaceManager.Instance.onChangeStatus         -= OnChangeStatus;
            RaceManager.Instance.onCarPassedOnStart     -= OnCarPassedOnStart;
        }
    }

    protected override void OnCarPassedOnStart(Car car)
    {
        // Shows the final-lap banner when either car starts its last lap; with TotalLaps 3, that
        // happens at NumLaps 2.
        if (car.NumLaps == RaceManager.Instance.TotalLaps - 1)
        {
            getGO("CountDown/finalLap").SetActive(true);
        }
    
        if (RaceManager.IsInstanced() && (RaceManager.Instance.Status == RaceManager.gameStatus.started))
        {
            int currentLap = car.NumLaps + 1;
            // Clamps the count, so a car crossing after its last lap (NumLaps 3 of 3) still reads
            // 3/.
            currentLap = (currentLap > RaceManager.Instance.TotalLaps) ? RaceManager.Instance.TotalLaps : currentLap;

            if (car.IsCurrentUserCar())
            {
                 getLabel("RaceButtons/LapsIndicator/LabelCurrLaps").text  = currentLap + "/";
            }
            else
            {
                getLabel("RaceButtons/LapsIndicatorL/LabelCurrLaps").text  = currentLap + "/";
            }
        }
    }

    private void StartedPanelManagerSplit_OnUpdatePositionEvent(Car car)
    {
        // Ignores repeats, so an unchanged place does not force a redraw.
        if (lastPositionOther == car.Position)
        {
            return;
        }

        lastPositionOther = car.Position;

        mustRefreshPosition = true;
    }

    protected override void LateUpdate()
    {
        if (mustRefreshPosition)
        {
            // lastPositionUpdate 0 means nothing has been drawn yet, so the first change is drawn
            // at once.
            if (lastPositionUpdate == 0 || Time.time - lastPositionUpdate > positionUpdateRatio)
            {
                mustRefreshPosition = false;
                lastPositionUpdate  = Time.time;

                // Shows only the indicator matching each car's place and hides the other three on
                // that side.
                for (int position = 1; position < 5; position++)
                {
                    if (position == lastPosition)
                    {
                        getGO("RaceButtons/PosIndicator/" + position.ToString()).SetActive(true);
                    }
                    else
                    {
                        getGO("RaceButtons/PosIndicator/" + position.ToString()).SetActive(false);
                    }

                    if (position == lastPositionOther)
                    {
                        getGO("RaceButtons/PosIndicatorL/" + position.ToString()).SetActive(true);
                    }
                    else
                    {
                        getGO("RaceButtons/PosIndicatorL/" + position.ToString()).SetActive(false);
                    }
                }
            }
        }
    }
}
