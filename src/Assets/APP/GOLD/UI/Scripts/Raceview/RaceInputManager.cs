/*
 * Feeds race actions to RaceManager every frame while the race status is started. When
 * keyboardInput is set, player 0 gets keyboard actions. Bots get acceleration and lane-switch
 * values from BotManager on a short timer, and their powerups are checked on a slower timer. Async
 * players get nothing here. Every action goes through RaceManager.Instance.SetActionForCar keyed
 * by the car's playerId, and both timer dictionaries use the same key, so each bot car keeps its
 * own pair of timers.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceInputManager : SceneSingleton<RaceInputManager>
{
    //variables to count time from last update, one per bot car
    private Dictionary<int, float> lastTimeBotUpdate = new Dictionary<int, float>();
    /// <summary>
    /// Seconds accumulated per playerId toward the next powerup check for that bot; a key that is
    /// not present reads as 0.
    /// </summary>
    private Dictionary<int, float> lastTimeBotPowerupUpdate = new Dictionary<int, float>();
    //We count to update the bot actions randomly between 0 and this number
    public float botUpdateRatio = 0.3f;
    /// <summary>
    /// Seconds a bot must accumulate before its powerup slots are examined; with 5, the slots are
    /// checked once the timer passes 5 seconds, and the timer then restarts from 0.
    /// </summary>
    public float botUpdatePowerupRatio = 5;

    /// <summary>
    /// When true, player 0 is driven from the keyboard; otherwise this class sets no actions for
    /// human cars.
    /// </summary>
    public bool keyboardInput = false;

    public void Init()
    {

    }

    void Update()
    {
        if (!RaceManager.IsInstanced())
        {
            return;
        }

        if (RaceManager.Instance.Status == RaceManager.gameStatus.ended)
        {
            //Si terminó la carrera no actualizamos input
            return;
        }

        // Only the started status drives cars; no actions are set here in any other status.
        if (RaceManager.Instance.Status == RaceManager.gameStatus.started)
        {
            foreach (RacePlayer player in RaceManager.Instance.RacePlayers)
            {
                GetInputForPlayerCar(player);
            }
        }
    }//Update

    void GetInputForPlayerCar(RacePlayer player)
    {
        if (player.isBot)
        {
            GetBasicActionsForBotCar(player);
            GetPowerUpForBotCar(player);
        }
        else
        {
            // Async players are skipped, so no local input is applied to them.
            if (player.isAsyncPlayer)
                 return;
            
            GetBasicActionsForPlayerCar(player);
        }
    }

    void GetBasicActionsForPlayerCar(RacePlayer player)
    {
        // Skips cars that are not in game and any frame in which RaceManager reports that the race
        // is not running.
        if ((player.currentRaceCar.currentStatus != Car.status.inGame) || !RaceManager.Instance.IsRaceRunning())
        {
            return;
        }

        if (player.isBot == false)
        {
            //keyboard emulation: only fort player 1
            if (keyboardInput && player.currentRaceCar.playerId == 0)
            {
                // acc is written every frame, 1 while Space or Up is held and 0 otherwise, so the
                // sent value tracks the key state frame by frame.
                if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.UpArrow))
                {
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.acc, 1, 1);
                }
                else
                {
                    //Releasing
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.acc, 0, 1);
                }

                if (Input.GetKey(KeyCode.LeftCommand))
                {
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.switchLine, 1, 1);
                }
                else
                {
                    //Releasing
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.switchLine, 0, 1);
                }

                // GetKeyDown is true only on the frame a key is pressed, so keys 1, 2 and 3 each
                // request powerup slot 0, 1 or 2 once per press.
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.usePowerUp, 0, 1);
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.usePowerUp, 1, 1);
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.usePowerUp, 2, 1);
                }
            }
        }
    }

    /// <summary>
    /// Example with botUpdateRatio 0.3 and deltaTime 0.25: the bot acts and the timer is stored as
    /// 0.25; on the next frame 0.25 is not above 0.3, so the timer becomes 0.5; on the frame after,
    /// 0.5 is above 0.3, so the bot acts again and the timer is stored as 0.25. The bot therefore
    /// acts every second frame.
    /// </summary>
    void GetBasicActionsForBotCar(RacePlayer player)
    {
        float last;
        lastTimeBotUpdate.TryGetValue(player.currentRaceCar.playerId, out last);
        // A missing or zero entry forces an update, so a bot acts on its first started frame.
        if (last == 0 || last > botUpdateRatio)
        {
            // The timer restarts at this frame's deltaTime rather than 0, so the next frame is not
            // treated as a first frame again.
            lastTimeBotUpdate[player.currentRaceCar.playerId] = Time.deltaTime;

            RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.acc, BotManager.Instance.GetAccForRacePlayer(player), 1);
            RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.switchLine, BotManager.Instance.GetSwitchForRacePlayer(player), 1);
        }
        else
        {
            lastTimeBotUpdate[player.currentRaceCar.playerId] = last + Time.deltaTime;
        }
    }

    /// <summary>
    /// This timer has no first-frame case: it starts at 0, and a bot's slots are first examined
    /// only after more than botUpdatePowerupRatio seconds have accumulated.
    /// </summary>
    void GetPowerUpForBotCar(RacePlayer player)
    {
        float last;
        lastTimeBotPowerupUpdate.TryGetValue(player.currentRaceCar.playerId, out last);
        if (last > botUpdatePowerupRatio)
        {
            lastTimeBotPowerupUpdate[player.currentRaceCar.playerId] = 0;

            int slot = 0;
            bool use;

            foreach (RacePlayer.PowerUpSlot pu in player.powerUps)
            {
                // A slot is a candidate only if it holds at least one charge and its powerup has
                // finished; each powerup type uses its own BotManager query, and a positive result
                // fires that slot.
                if (pu.num > 0 && pu.powerup.HasFinished)
                {
                    use = false;

                    switch (pu.powerup.Type)
                    {
                        case IPowerUp.powerUpType.boost:
                            if (BotManager.Instance.GetBoostForRacePlayer(player) > 0)
                            {
                                use = true;
                            }
                            break;
                        case IPowerUp.powerUpType.magnet:
                            if (BotManager.Instance.GetMagnetForRacePlayer(player) > 0)
                            {
                                use = true;
                            }
                            break;
                        case IPowerUp.powerUpType.rocket:
                            if (BotManager.Instance.GetMissileForRacePlayer(player) > 0)
                            {
                                use = true;
                            }
                            break;
                        case IPowerUp.powerUpType.shield:
                            if (BotManager.Instance.GetShieldForRacePlayer(player) > 0)
                            {
                                use = true;
                            }
                            break;
                        default:
                            break;
                    }

                    if (use)
                    {
                        RaceManager.Instance.SetActionForCar(player.currentRaceCar.playerId, Car.actions.usePowerUp, slot, 1);
                    }
                }

                // slot advances for every slot, whether or not it was skipped, so the index sent
                // matches the slot's position in powerUps.
                slot++;
            }
        }
        else
        {
            lastTimeBotPowerupUpdate[player.currentRaceCar.playerId] = last + Time.deltaTime;
        }
    }
}//public class RaceInputManager : SceneSingleton<RaceInputManager>
