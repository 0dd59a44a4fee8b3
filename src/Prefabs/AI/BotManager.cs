/*
 * Decides, for each AI-driven race player, a 0 or 1 value for each control (accelerate, boost,
 * magnet, missile, shield, line switch) by scanning the track blocks ahead of the car's current
 * block. Each Get method reads the shared track from TrackEditor.Instance and wraps block indices
 * with modulo Blocks.Count, so the look-ahead carries on past the end of the lap. Most results
 * pass through ReturnLuckyNum, which keeps the chosen value or flips it at random depending on the
 * player's RuntimeBotLuck. Init does nothing.
 */
using UnityEngine;

public class BotManager : SceneSingleton<BotManager>
{
    public void Init()
    {
    }

    /// <summary>
    /// Returns 0 for a finished car or for a car with no current block; otherwise it weighs the
    /// blocks ahead against how cautious the bot's aggro setting makes it.
    /// </summary>
    public int GetAccForRacePlayer(RacePlayer player)
    {
        if (player.currentRaceCar.hasFinished)
	    {
	        return 0;
	    }

        IRaceBlock currBlock = player.currentRaceCar.currentBlock;
        
        if (currBlock != null)
        {
            int indexRefBlock = currBlock.IndexBlock;
            int maxBlocks = TrackEditor.Instance.Track.Blocks.Count;
            int indexBlock = indexRefBlock;

            // Lower aggro gives a longer look-ahead: the loop below checks payAttention + 1
            // blocks, the current one included, so payAttention 4 checks the current block and the
            // next 4. A negative value skips the loop, and the method returns 1.
            int payAttention = RacePlayer.maxAggroParam - player.botAggro;

            int nonMaxSpeed = 0;
            bool possibleJump = false;
            // Walks from the farthest block back to the current one; the order does not matter
            // because the loop only counts and sets a flag.
            for (int i = payAttention; i >= 0; i--)
            {
                indexBlock = (indexRefBlock + i) % maxBlocks;
                IRaceBlock block = TrackEditor.Instance.Track.RaceBlocks[indexBlock];

                if (!block.IsInMaxSpeed(player.currentRaceCar))
                {
                    nonMaxSpeed++;
                }

                if (block.GetBlockType() == IRaceBlock.blockType.group
                    && ((BlockGroup)block).containsJump)
                {
                    possibleJump = true;
                }
            }

            // Uses integer division, so with payAttention 4, two or more blocks not at max speed
            // lead to 0 before the luck roll. The nonMaxSpeed > 0 test stops payAttention 0 or 1,
            // whose half is 0, from always taking this branch.
            if (nonMaxSpeed > 0
                && nonMaxSpeed >= (payAttention/2))
            {
                return ReturnLuckyNum(0, player.RuntimeBotLuck);
            }
            else if (possibleJump)
            {
                // A jump group ahead only matters above speed 130; slower cars get 1 with no luck
                // roll.
                if (player.currentRaceCar.currentSpeed > 130f)
                {
                    return ReturnLuckyNum(0, player.RuntimeBotLuck);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }
        else
	    {
	        return 0;
	    }
    }

    /// <summary>
    /// Only considered while on a straight; it scans the next botDOV - 1 blocks and does not check
    /// the current one.
    /// </summary>
    public int GetBoostForRacePlayer(RacePlayer player)
    {
        Car car = player.currentRaceCar;

        IRaceBlock currBlock = car.currentBlock;
        if (currBlock != null)
        {
            if (currBlock.GetBlockType() != IRaceBlock.blockType.straight)
                return 0;

            int indexBlock;
            int maxBlocks = TrackEditor.Instance.Track.Blocks.Count;
            int indexRefBlock = currBlock.IndexBlock;
            IRaceBlock block;
            bool possibleJump = false;
            int nextStraightOrRamp = 0;

            for (int i = 1; i < player.botDOV; i++)
            {
                indexBlock = (indexRefBlock + i) % maxBlocks;
                block = TrackEditor.Instance.Track.RaceBlocks[indexBlock];

                if (block.GetBlockType() == IRaceBlock.blockType.straight
                    || block.GetBlockType() == IRaceBlock.blockType.rampdown
                    || block.GetBlockType() == IRaceBlock.blockType.rampup)
                {
                    nextStraightOrRamp++;
                }

               if (block.GetBlockType() == IRaceBlock.blockType.group
                    && ((BlockGroup)block).containsJump)
                {
                    possibleJump = true;
                }
            }

            // Any jump group in range vetoes the boost outright, before any luck roll.
            if (possibleJump)
            {
                return 0;
            }

            // For example, botDOV 6 scans 5 blocks and needs at least 3 straights or ramps.
            if (nextStraightOrRamp >=  (player.botDOV / 2))
            {
                return ReturnLuckyNum(1, player.RuntimeBotLuck);
            }
        }

        return 0;
    }

    /// <summary>
    /// Counts curves in the next botDOV - 1 blocks. The test is strict, so botDOV 6 scans 5 blocks
    /// and needs 4 curves.
    /// </summary>
    public int GetMagnetForRacePlayer(RacePlayer player)
    {
        Car car = player.currentRaceCar;

        IRaceBlock currBlock = car.currentBlock;
        if (currBlock != null)
        {
            int indexBlock;
            int maxBlocks = TrackEditor.Instance.Track.Blocks.Count;
            int indexRefBlock = currBlock.IndexBlock;
            IRaceBlock block;
            int curveAhead = 0;

            for (int i = 1; i < player.botDOV; i++)
            {
                indexBlock = (indexRefBlock + i) % maxBlocks;
                block = TrackEditor.Instance.Track.RaceBlocks[indexBlock];

                if (block.GetBlockType() == IRaceBlock.blockType.curve)
                {
                    curveAhead++;
                }
            }

            if (curveAhead > (player.botDOV / 2))
            {
                return ReturnLuckyNum(1, player.RuntimeBotLuck);
            }
        }

        return 0;
    }

    /**
     * If car is not the leader and there is no curve between it and the car ahead, uses missile
     **/
    public int GetMissileForRacePlayer(RacePlayer player)
    {
        Car car = player.currentRaceCar;

        if (car.Position > 1 && !car.IsFlying)
        {
            Car toCar = RaceManager.Instance.GetCarByPosition(car.Position - 1);

            IRaceBlock currFromBlock = car.currentBlock;

            if (currFromBlock != null && toCar != null)
            {
                IRaceBlock currToBlock   = toCar.currentBlock;

                if (currToBlock == null)
                {
                    return 0;
                }

                int indexBlock;
                int maxBlocks = TrackEditor.Instance.Track.Blocks.Count;
                int fromIndexBlock = currFromBlock.IndexBlock;
                int toIndexBlock = currToBlock.IndexBlock;
                IRaceBlock block;
                // Forward gap in blocks to the car one place ahead, wrapped over the lap: with 20
                // blocks, from 18 and to 3 gives (3 - 18 + 20) % 20 = 5.
                int missilesTrigger = (toIndexBlock - fromIndexBlock + maxBlocks) % maxBlocks;

                // BOT can lauch missile trigger on 4 blocks ahead
                if (player.botDOV >= missilesTrigger && missilesTrigger > 3)
                {
                    // Checks every block up to and including the target car's block; a single
                    // curve returns 0 with no luck roll.
                    for (int i = 1; i <= missilesTrigger; i++)
                    {
                        indexBlock = (fromIndexBlock + i) % maxBlocks;
                        block = TrackEditor.Instance.Track.RaceBlocks[indexBlock];

                        if (block.GetBlockType() == IRaceBlock.blockType.curve)
                        {
                            return 0;
                        }
                    }

                    return ReturnLuckyNum(1, player.RuntimeBotLuck);
                }
            }
        }

        return 0;
    }

    /**
     * if BOT has been aimed by a missile, tries to shields
     **/
    public int GetShieldForRacePlayer(RacePlayer player)
    {
        Car car = player.currentRaceCar;

        // Only the aim check counts here; the track layout is ignored.
        if (MissilePowerUp.AmIAimed(car.playerId))
        {
            return ReturnLuckyNum(1, player.RuntimeBotLuck);
        }

        return 0;
    }

    public int GetSwitchForRacePlayer(RacePlayer player)
    {
        Car car = player.currentRaceCar;

        IRaceBlock currBlock = car.currentBlock;
        if (currBlock != null)
        {
            // A decision is only made while the car is on a cross block.
            if (currBlock.GetBlockType() != IRaceBlock.blockType.cross)
                return 0;

            int indexBlock;
            int maxBlocks = TrackEditor.Instance.Track.Blocks.Count;
            int indexRefBlock = currBlock.IndexBlock;
            IRaceBlock block;

            // Only the first curve within botDOV - 1 blocks decides; later curves are never
            // examined, and no curve in range gives 0.
            for (int i = 1; i < player.botDOV; i++)
            {
                indexBlock = (indexRefBlock + i) % maxBlocks;
                block = TrackEditor.Instance.Track.RaceBlocks[indexBlock];

                if (block.GetBlockType() == IRaceBlock.blockType.curve)
                {
                    CurveBlock curveB = (CurveBlock)block;
                    float currentLineRadius = curveB.GetRealRadius(car.lineNumber);
                    float switchedLineRadius = curveB.GetRealRadius(car.lineNumber == 0 ? 1 : 0);

                    // Returns 1 when the other line has the smaller real radius; this result skips
                    // the luck roll.
                    if (currentLineRadius > switchedLineRadius)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Keeps originalInput when botLuck equals MaxLuck. Otherwise it rolls an int in [botLuck, 12),
    /// upper bound excluded, and keeps the input only if the roll reaches MaxLuck; a lower roll
    /// turns 1 into 0 and anything else into 1. A higher botLuck shrinks the share of rolls that
    /// fall below MaxLuck.
    /// </summary>
    private int ReturnLuckyNum(int originalInput, int botLuck)
    {
        if (botLuck == RacePlayer.MaxLuck)
        {
            return originalInput;
        }

        int toss = Random.Range(botLuck, 12);

        if (toss >= RacePlayer.MaxLuck)
        {
            return originalInput;
        }
        else
        {
            return (originalInput == 1)? 0 : 1;
        }
    }

}
