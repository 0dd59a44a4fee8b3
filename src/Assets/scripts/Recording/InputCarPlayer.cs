/*
 * Replays recorded acceleration as AccInput on each physics step while the race runs. InitFromJSON
 * builds one list of BoolInputItem intervals from the acc array that InputCarRecorder logs.
 * FixedUpdate walks that list with a per-list index and presses while the clock is inside the
 * current interval or has reached the start of the next one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IP;

public class InputCarPlayer : MonoBehaviour
{
    Car car;

    float realTime;
    public List<BoolInputItem>[] records;

    int[] currentIndex = new int[2];

    void Awake()
    {
        car = GetComponent<Car>();
        SceneSingleton<RaceManager>.Instance.onChangeStatus += OnRaceChangeStatus;
    }

    public float RealTime { get { return realTime; } }

    void FixedUpdate()
    {

        if (SceneSingleton<RaceManager>.Instance.IsRaceRunning())
        {
            realTime += Time.fixedDeltaTime;

            int i = 0;
            foreach (List<BoolInputItem> record in records)
            {
                bool pressed = false;

                // Past the last interval, nothing more is pressed.
                if (record.Count <= currentIndex[i])
                {
                    if (i == 0)
                        car.AccInput = pressed;
                    continue;
                }

                // Example with intervals 1.0 to 2.0 and 3.0 to 3.5: at 2.5 neither applies and
                // AccInput is false; at 3.0 the index moves to the second interval and AccInput is
                // true.
                if (record[currentIndex[i]].IsInsideTime(realTime))
                {
                    if (i == 0)
                        pressed = true;
                }
                else if (record.Count > currentIndex[i] + 1
                    && this.RealTime >= record[currentIndex[i] + 1].StartFixedTime)
                {
                    Debug.Log("Cambio indice " + currentIndex[i]);
                    currentIndex[i]++;
                    if (i == 0)
                        pressed = true;
                }

                // Only the first list drives AccInput, and the index moves by at most one interval
                // per step.
                if (i == 0)
                    car.AccInput = pressed;

                i++;
            }
        }
    }

    void OnRaceChangeStatus(RaceManager.gameStatus status, RaceManager.gameStatus lastStatus)
    {
        if (status == RaceManager.gameStatus.ended)
        {

        }
    }

    void OnDestroy()
    {
        if (SceneSingleton<RaceManager>.IsInstanced())
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnRaceChangeStatus;
    }

    public static InputCarPlayer InitFromJSON(string json, ref InputCarPlayer icp)
    {
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;

        return InitFromDictionary(dict, ref icp);
    }

    /// <summary>
    /// Each acc entry must be a dictionary with s and e keys.
    /// </summary>
    public static InputCarPlayer InitFromDictionary(Dictionary<string, object> dict, ref InputCarPlayer icp)
    {
        icp.records = new List<BoolInputItem>[1];
        icp.records[0] = new List<BoolInputItem>();
        List<object> ar = dict["acc"] as List<object>;

        foreach (Dictionary<string, object> d in ar)
        {
            icp.records[0].Add(BoolInputItem.FromDictionary(d));
        }

        return icp;
    }
}
