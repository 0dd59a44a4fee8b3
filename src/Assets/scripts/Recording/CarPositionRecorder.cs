/*
 * Samples a car's state into CarStatusItem entries on physics steps, while the race runs and for
 * one second after it ends. It then serializes them with the world, level and car details and
 * hands itself to AsyncMPRaceManager.OnRecordingReady. The pos array it writes is the one
 * CarPositionPlayer reads back. The cast in SaveJson needs the scene's RaceManager to be an
 * AsyncMPRaceManager.
 */
using System.Collections.Generic;
using UnityEngine;
using IP;

public class CarPositionRecorder : MonoBehaviour
{
    private Car car;
    public const float BASE_FREQ = 0.1f;
    private float realTime;
    public List<CarStatusItem>[] records;
    private int[] index;
    private string jsonRecord;
    private float freq;
    public float RealTime { get { return realTime; } }

    private float timeSinceEnd = 0;
    private bool canRec = false;

    private bool saved = false;


    void Awake()
    {
        car = GetComponent<Car>();
        records = new List<CarStatusItem>[1];
        records[0] = new List<CarStatusItem>();
        index = new int[2];
        SceneSingleton<RaceManager>.Instance.onChangeStatus += OnRaceChangeStatus;
    }

    void FixedUpdate()
    {
        if (saved)
            return;
        canRec = false;
        if (SceneSingleton<RaceManager>.Instance.IsRaceRunning())
        {
            canRec = true;
        }
        else if (SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.ended)
        {
            // Zero marks that the end time is not stored yet. With the end at 42.0, sampling goes
            // on until realTime reaches 43.0, and then SaveJson runs once.
            if (timeSinceEnd == 0)
            {
                canRec = true;
                timeSinceEnd = realTime;
            }
            else if (timeSinceEnd + 1 > realTime)
                canRec = true;
            else
            {
                if (!saved)
                {
                    saved = true;
                    SaveJson();
                }
            }
        }

        // Sets the gap between samples. A straight block is checked first and gives 0.3 s; an
        // exited car is sampled every fixed step; anything else uses BASE_FREQ. With the last
        // sample at 1.0 on a straight, the next one is taken once realTime reaches 1.3.
        if (car.currentBlock != null && car.currentBlock.GetBlockType() == IRaceBlock.blockType.straight)
            freq = 0.3f;
        else if (car.currentStatus == Car.status.exited)
            freq = 0.0f;
        else
            freq = BASE_FREQ;

        if (canRec)
        {
            realTime += Time.fixedDeltaTime;



            // The first sample is taken on the first recording step. index points at the last
            // sample added, which the gap check measures from.
            if (records[0].Count == 0)
                records[0].Add(new CarStatusItem(this.RealTime, car));
            else if (realTime >= records[0][index[0]].FixedTime + freq)
            {
                index[0]++;
                records[0].Add(new CarStatusItem(this.RealTime, car));
            }
        }
    }

    void OnRaceChangeStatus(RaceManager.gameStatus status, RaceManager.gameStatus lastStatus)
    {
        if (status == RaceManager.gameStatus.ended)
        {
        }
    }

    public string JsonRecord
    {
        get { return jsonRecord; }
    }
    void SaveJson()
    {

        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("w", RaceManager.world);
        d.Add("l", RaceManager.level);

        Dictionary<string, object> d1 = new Dictionary<string, object>();
        d1.Add("uid", "1");
        d1.Add("cid", car.PrefabId);
        d1.Add("ov", ShopManager.GetCarById(car.PrefabId).Overvolt.GetOvervoltStringFormat());
        // Texture URL of the customised car, or an empty string when Cloud returns no car.
        CloudCar cc = Cloud.Instance.getCar(car.PrefabId,User.getCarCustomization(car.PrefabId));
        d1.Add("cT", cc != null ? cc.TextureUrl : string.Empty);

        d.Add("car", d1);

        List<List<object>> p1 = new List<List<object>>();

        foreach (CarStatusItem b in records[0])
        {
            p1.Add(b.ToArray());
        }

        d.Add("pos", p1);
        jsonRecord = Json.Serialize(d);

        ((AsyncMPRaceManager)SceneSingleton<RaceManager>.Instance).OnRecordingReady(this);
    }



    void OnDestroy()
    {
        if (SceneSingleton<RaceManager>.IsInstanced())
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnRaceChangeStatus;
    }
}
