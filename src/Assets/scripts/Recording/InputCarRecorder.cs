/*
 * Records the two inputs in car.inputs as lists of BoolInputItem time intervals on each physics
 * step. It records while the race runs, and also in the ended status when the previous status was
 * started. When the race ends, the first list is packed under acc with the world, level and car
 * id, the shape InputCarPlayer reads, and written to the debug log.
 */
using System.Collections.Generic;
using UnityEngine;
using IP;

public class InputCarRecorder : MonoBehaviour
{
    Car car;

    float realTime;
    public List<BoolInputItem>[] records;

    bool[] prevInputs = new bool[2];

    void Awake()
    {
        car = GetComponent<Car>();
        records = new List<BoolInputItem>[2];
        records[0] = new List<BoolInputItem>();
        records[1] = new List<BoolInputItem>();

        SceneSingleton<RaceManager>.Instance.onChangeStatus += OnRaceChangeStatus;
    }

    public float RealTime { get { return realTime; } }

    void FixedUpdate()
    {

        if (SceneSingleton<RaceManager>.Instance.IsRaceRunning() ||
            (SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.ended &&
            SceneSingleton<RaceManager>.Instance.LastStatus == RaceManager.gameStatus.started))
        {
            realTime += Time.fixedDeltaTime;

            int i = 0;
            foreach (List<BoolInputItem> b in records)
            {



                // A held input stretches the last interval's end to now; a new press opens an
                // interval that starts and ends now. Example with 0.02 s steps: pressed from 1.00
                // through 1.20 gives one interval from 1.00 to 1.20.
                if (car.inputs[i])
                {
                    if (prevInputs[i])
                    {
                        // Makes sure an interval exists to extend.
                        if (b.Count == 0)
                            b.Add(new BoolInputItem(this.RealTime, this.RealTime));
                        b[b.Count - 1].EndFixedTime = this.RealTime;
                    }
                    else
                        b.Add(new BoolInputItem(this.RealTime, this.RealTime));
                }

                // Updated on every recording step, so a release followed by a press starts a new
                // interval.
                prevInputs[i] = car.inputs[i];

                i++;
            }
        }
    }

    void OnRaceChangeStatus(RaceManager.gameStatus status, RaceManager.gameStatus lastStatus)
    {
        if (status == RaceManager.gameStatus.ended)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("w", RaceManager.world);
            d.Add("l", RaceManager.level);

            Dictionary<string, object> d1 = new Dictionary<string, object>();
            d1.Add("uid", "1");
            d1.Add("cid", car.PrefabId);

            d.Add("car", d1);

            List<Dictionary<string, object>> p1 = new List<Dictionary<string, object>>();

            foreach (BoolInputItem b in records[0])
            {
                p1.Add(b.ToDictionary());
            }

            d.Add("acc", p1);

            Debug.Log(Json.Serialize(d));

        }
    }

    void OnDestroy()
    {
        if (SceneSingleton<RaceManager>.IsInstanced())
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnRaceChangeStatus;
    }
}
