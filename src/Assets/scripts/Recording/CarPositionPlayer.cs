/*
 * Plays a recorded run back on a car. InitFromJSON reads the pos array written by
 * CarPositionRecorder into a list of CarStatusItem samples. LateUpdate advances a private clock
 * while the race runs and for one more second after it ends. It places the car by linear
 * interpolation between the current and next sample and copies speed, status, exit rotation and
 * boost visibility. While the race is starting, a car that also has AsyncPlayerGhost is pushed
 * sideways, disabled and slid back toward its start, then re-enabled when the race starts.
 */
using System.Collections.Generic;
using UnityEngine;
using IP;

public class CarPositionPlayer : MonoBehaviour
{
    private Car car;

    private float realTime;
    public List<CarStatusItem>[] records;

    private float timeSinceEnd = 0;
    private bool canGo = false;
    private bool ended = false;

    private int[] currentIndex = new int[2];
    float currentDelta = -1;
    Vector3 nextPos;

    public CarStatusItem currItem;
    public CarStatusItem nextItem;

    private Vector3 startPosition;
    AsyncPlayerGhost carPlayerGhost;
    void Awake()
    {
        car = GetComponent<Car>();
        car.ExitTimeOutSeconds = 20;
        SceneSingleton<RaceManager>.Instance.onChangeStatus += OnRaceChangeStatus;
    }

    public float RealTime { get { return realTime; } }

    /// <summary>
    /// Once ended is set, playback never resumes.
    /// </summary>
    void LateUpdate()
    {
        if (ended)
            return;
        canGo = false;
        if (SceneSingleton<RaceManager>.Instance.IsRaceRunning())
        {
            canGo = true;
        }
        else if (SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.ended)
        {
            // Zero marks that the end time is not stored yet. If the race ended at realTime 42.0,
            // playback continues until realTime reaches 43.0.
            if (timeSinceEnd == 0)
            {
                canGo = true;
                timeSinceEnd = realTime;
            }
            else if (timeSinceEnd + 1 > realTime)
                canGo = true;
            else
            {
                if (!ended)
                {
                    ended = true;
                }
            }
        }
        else if (SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.starting
          && carPlayerGhost)
        {
            // Slerp with Time.deltaTime closes a fraction of the remaining gap each frame, easing
            // the car back from the 7-unit shift made in OnRaceChangeStatus.
            car.transform.position = Vector3.Slerp(car.transform.position, startPosition, Time.deltaTime);

            if (carPlayerGhost)
                carPlayerGhost.LerpColor(carPlayerGhost.transp);
        }
        if (canGo)
        {
            realTime += Time.deltaTime;

            // When the clock has passed the next sample and more samples remain, the pair advances
            // by one sample per frame. At the end of the list the pair stays put and the
            // interpolation factor grows past 1.
            if (!(currItem.FixedTime <= RealTime && nextItem.FixedTime >= RealTime))
            {
                if (nextItem.FixedTime >= RealTime)
                {
                    // A currentDelta of -1 marks a gap that has not been computed yet.
                    if (currentDelta == -1)
                        currentDelta = nextItem.FixedTime - currItem.FixedTime;
                }
                else if (records[0].Count - 1 > (currentIndex[0] + 1))
                {
                    currentIndex[0]++;
                    currItem = records[0][currentIndex[0]];
                    nextItem = records[0][currentIndex[0] + 1];
                    currentDelta = nextItem.FixedTime - currItem.FixedTime;
                }
            }
            else
            {
                if (currentDelta == -1)
                    currentDelta = nextItem.FixedTime - currItem.FixedTime;
            }

            // Example: samples at 0.0 and 0.1 with realTime 0.05 give a factor of 0.5, the
            // midpoint. Vector3.Lerp clamps factors above 1, so the car holds at the later sample.
            nextPos = Vector3.Lerp(currItem.Position, nextItem.Position,
            (RealTime - currItem.FixedTime) / currentDelta);
            car.currentSpeed = currItem.Speed;
            car.transform.position = nextPos;

            car.ChangeStatus((Car.status)currItem.Status);
            if (currItem.Status == (int)Car.status.exited)
            {
                car.transform.localRotation = currItem.Rotation;
            }
            else if (currItem.Status == (int)Car.status.inGame)
            {
                switch (currItem.PowerUp)
                {
                    case (int)Car.powerUp.none:
                        if (car.boostAnimation.activeSelf)
                            car.boostAnimation.SetActive(false);
                        break;

                    case (int)Car.powerUp.boost:
                        if (!car.boostAnimation.activeSelf)
                            car.boostAnimation.SetActive(true);
                        break;


                }

            }
        }

    }

    /// <summary>
    /// carPlayerGhost is looked up on every status change because AsyncPlayerGhost can be added
    /// after this component, for example once a texture download finishes.
    /// </summary>
    void OnRaceChangeStatus(RaceManager.gameStatus status, RaceManager.gameStatus lastStatus)
    {
        carPlayerGhost = car.GetComponent<AsyncPlayerGhost>();
        if (status == RaceManager.gameStatus.starting && carPlayerGhost)
        {
            carPlayerGhost.SetColor(Color.white);

            startPosition = car.transform.position;
            car.transform.position = car.transform.position + car.transform.right * 7;
            car.enabled = false;
        }
        else if (status == RaceManager.gameStatus.started)
        {

            car.enabled = true;
        }
    }

    void OnDestroy()
    {
        if (SceneSingleton<RaceManager>.IsInstanced())
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnRaceChangeStatus;
    }

    public static CarPositionPlayer InitFromJSON(string json, ref CarPositionPlayer icp)
    {
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;

        return InitFromDictionary(dict, ref icp);
    }

    /// <summary>
    /// Needs at least two samples, since the first two become currItem and nextItem. Each pos entry
    /// must be a list.
    /// </summary>
    public static CarPositionPlayer InitFromDictionary(Dictionary<string, object> dict, ref CarPositionPlayer icp)
    {

        icp.records = new List<CarStatusItem>[1];
        icp.records[0] = new List<CarStatusItem>();
        List<object> ar = dict["pos"] as List<object>;

        foreach (List<object> d in ar)
        {
            icp.records[0].Add(CarStatusItem.FromArray(d));
        }

        icp.currItem = icp.records[0][0];
        icp.nextItem = icp.records[0][1];

        return icp;
    }
}
