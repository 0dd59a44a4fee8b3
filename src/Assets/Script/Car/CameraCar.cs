/*
 * Drives a car on its own: it turns on the throttle two seconds after Start and reacts to race
 * status changes by resetting to the start line, resuming or releasing the throttle. About once
 * per second, Update raises maxSpeed when a ramp-up or undefined block lies within the next five
 * blocks. It always scales from the base speed saved in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraCar : Car
{
	float lastTimeCheckRamps;
	float lastMaxSpeed;
	float checkRampsRatio = 1.0f;

	public CameraCar():base(){}

	public override void Awake()
	{
		base.Awake ();
		isCameraCar = true;
		this.lastMaxSpeed = this.maxSpeed;

		SceneSingleton<RaceManager>.Instance.onChangeStatus += this.OnCameraCarRaceChangeStatus;

	}

	void Start()
	{
		// wait for countdown before this car can move
		StartCoroutine (delayStart (2.0f));
	}

	IEnumerator delayStart(float t)
	{
		yield return new WaitForSeconds (t);
		AccInput = true;
	}

	void OnCameraCarRaceChangeStatus(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
	{
		D.L("CAMERA CAR: " + lastStatus + " > " + s + " input: " + this.AccInput, LogType.Log);
		// A powerup that interrupts a running race leaves the throttle as it is, so the car keeps
		// driving.
		if (s == RaceManager.gameStatus.powerup && lastStatus == RaceManager.gameStatus.started) 
		{
			// maintain current throttle
		}
		else if (s == RaceManager.gameStatus.waiting || s ==  RaceManager.gameStatus.powerup)
		{
			if (lastStatus == RaceManager.gameStatus.loading || lastStatus == RaceManager.gameStatus.ended) 
			{
				// reset the start line
				this.transform.position = SceneSingleton<TrackEditor>.Instance.Track.GetLineStart(0);
				this.AccInput = true;
				this.FloatInput = 1.0f;
			}
			// resume from pause
			else if (lastStatus == RaceManager.gameStatus.paused) 
			{
				this.AccInput = true;
				this.FloatInput = 1.0f;
			}
		}
		else if (s == RaceManager.gameStatus.paused) 
		{
			this.AccInput = false;
		}

	}

    protected override void Update ()
	{
		base.Update();

		// A zero timestamp means no check has run yet, so the first frame checks at once. After
		// that, checks run at most once per checkRampsRatio seconds.
		if (lastTimeCheckRamps == 0.0f || Time.time - lastTimeCheckRamps > checkRampsRatio)
		{
			lastTimeCheckRamps = Time.time;

			if (this.currentBlock == null)
				return;
			int indexBlock = this.currentBlock.IndexBlock;

			int indexCheck;
			int blocksCount = SceneSingleton<TrackEditor>.Instance.Track.Blocks.Count;
			// The base speed is restored before each scan so that boosts from earlier checks never
			// stack.
			this.maxSpeed = this.lastMaxSpeed;
			IRaceBlock rb;
			for(int d = 5; d >= 0; d--)
			{
				// The modulo wraps the look-ahead past the last block back to block 0, so the
				// check also works on the final lap stretch.
				indexCheck = (indexBlock + d) % (blocksCount);
				rb = SceneSingleton<TrackEditor>.Instance.Track.RaceBlocks[indexCheck];
				if( rb.GetBlockType() == IRaceBlock.blockType.rampup || rb.GetBlockType() == IRaceBlock.blockType.undefined)
				{
					// The loop runs from far to near, so the nearest match wins. A match five
					// blocks ahead adds 10, and one on the current block (d=0) adds 60.
					this.maxSpeed = this.lastMaxSpeed + ((6-d) * 10);
				}
				
			}
		}
	}



}
