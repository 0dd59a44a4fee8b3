/*
 * Sets up a bare developer race: Awake loads track "t" plus trackNum (the default "1" gives "t1"),
 * StartGame marks it started and initializes input, and SetActionForCar applies an input to a car
 * by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// 
/// Classe che gestisce una gara offline per gli sviluppatori
/// 
public class RuntimeTrackGenerator : SceneSingleton<RuntimeTrackGenerator> 
{	
	#region gameStatus enum
	public enum gameStatus
	{
		starting,
		started,
		paused,
		ending,
		ended
	}
	#endregion
		
	// Gli stati del gioco
	private gameStatus status;
	public gameStatus Status 
	{
		get { return status; }
	}
	
	public int CarNum = 1;
	
	public string trackNum = "1";
	
	// L'array delle macchine
	private Car[] cars;
	public Car[] Cars 
	{
		get { return cars; }
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		TrackEditor.Instance.Init("t"+ trackNum);
	}

	private IEnumerator _delayStartGame()
	{
		yield return new WaitForSeconds(0);
		StartGame();
	}
	
	public void StartGame()
	{
		status = gameStatus.started;
		RaceInputManager.Instance.Init();
	}
	
	#region Set Action
	public void SetActionForCar(int carId, Car.actions action, int value)
	{
		Car c = cars[carId];
		// Only acc is handled; a positive value presses the accelerator, and any other action is
		// ignored.
		switch(action)
		{
		case Car.actions.acc:
			c.AccInput = value > 0;
			break;
		}
		
	}
	#endregion
	
		
}
