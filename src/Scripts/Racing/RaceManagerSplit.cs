/*
 * A two-player variant of RaceManager. Both racers are built from the user's data and get random
 * cars from prefab ids 300 to 310. The race ends as soon as either car finishes, and that car is
 * recorded in FirstCarFinish. Awake clears local user data and caches a ShowCount value before the
 * shared Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RaceManagerSplit : RaceManager
{
    public CameraMover RaceCameraL;

    public int OtherId = 1;

    public Car FirstCarFinish{ get; private set; }

    protected RacePlayer otherPlayer;

    public override event System.Action<Car> onCarPassedOnStart;

    public  RacePlayer OtherPlayer
    {
        get { return otherPlayer; }
    }

    /// <summary>
    /// Hides the base Instance with a cast, which holds only when the scene's manager is this
    /// subclass.
    /// </summary>
    new public static RaceManagerSplit Instance
    {
        get { return (RaceManagerSplit)RaceManager.Instance; }
    }

    protected override void Awake()
    {
        User.deleteLocalData();
        PPCache.SetInt(Utils.hash("ShowCount"), 100);

        Init();
    }

    protected override List<RacePlayer> getRacePlayers()
    {
        var result = new List<RacePlayer>();
        result.Add(User.GetRacePlayer(false));
        result.Add(User.GetRacePlayer(false));

        userPlayer = result[0];
        otherPlayer = result[1];

        return result;
    }

    public Car GetOtherUserCar()
    {
        if (cars == null)
        {
            return null;
        }

        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i].playerId != UserId)
            {
                return cars[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike the base, any car reaching totalLaps ends the race, so the first finisher decides it.
    /// The event raised here is this class's own override.
    /// </summary>
    protected override void _CheckLapsCount(Car car)
    {
        SortCars();

        if (onCarPassedOnStart != null) onCarPassedOnStart(car);

        if (car.NumLaps >= totalLaps)
        {
            FirstCarFinish = car;

            alreadyFinished++;
            car.LapBonus = (10-alreadyFinished) * 20000;
            _ChangeStatus(gameStatus.ended);
        }
    }

    protected override void _ChangeStatus(gameStatus s)
    {
        base._ChangeStatus(s);
    }

    protected override void InitCars()
    {
        foreach (Car c in cars)
        {
            c.DeInitialize();
            Destroy(c.gameObject);
        }

        cars.Clear();

        for (int i = 0; i < racePlayers.Count; i++)
        {
            RacePlayer p = racePlayers[i];
            // Integer Random.Range excludes the upper bound, so ids run from 300 to 310.
            p.carPrefabId = UnityEngine.Random.Range(300, 311);

            Car c = p.InstantiateCar();

            c.Init();
            c.lineNumber = i % 2;
            c.AccInput = false;
            c.playerId = i;
            c.transform.position = TrackEditor.Instance.Track.GetLineStart(i);
            c.transform.forward = TrackEditor.Instance.track.StartBlock.GetDirection(c); ;

            if (p.CustomTexture != null && !p.isBot)
                c.GetComponent<RaceSpecificAssets>().MainTexture = p.CustomTexture;
            else
                c.GetComponent<RaceSpecificAssets>().setDefaultTexture();

            racePlayers[i].currentRaceCar = c;
            cars.Add(c);
        }

        if (onCarInitialized != null)
        {
            onCarInitialized();
            onCarInitialized = null;
        }
    }

    /// <summary>
    /// Replays the current world and level through the base reset, skipping the random pick in
    /// ResetGame.
    /// </summary>
    public override void GoToNextRace()
    {
        base.ResetGame();
    }

    /// <summary>
    /// Picks world 10 and a random level from 1 to 9 before rebuilding the track.
    /// </summary>
    public override void ResetGame()
    {
        RaceManager.level = UnityEngine.Random.Range(1, 10);
        RaceManager.world = 10;
        base.ResetGame();
    }
}
