/*
 * Adds a second control set for the other split-screen car. Its accelerator and switch state are
 * kept beside the first player's, and Update sends both sets to RaceManagerSplit each frame while
 * the race runs, with no bot or joypad check.
 */
using UnityEngine;
using System.Collections;


public class TouchInputControllerSplit : TouchInputController
{
	public int OtherId = 1;
	protected int accInputOther = 0;
	protected bool switchOnOther = false;
	public event System.Action<bool> OnSwitchOtherChanged;

	/// <summary>
	/// Casts the shared singleton, so it only works when the scene's instance is this subclass.
	/// </summary>
	public static TouchInputControllerSplit Instance
	{
		get
		{
			return (TouchInputControllerSplit) TouchInputController.Instance;
		}
	}

	public bool SwitchOnOther
	{
		get { return switchOnOther;}
		set { 
			switchOnOther = value; 
			// Like SwitchOn, raises its event on every set.
			if (OnSwitchOtherChanged != null)
				OnSwitchOtherChanged(switchOnOther); 
		}
	}
	
	protected override void OnEnable()
	{
		accInput          = 0;
		switchOn          = false;
		switchOnOther     = false;
		// Both ids come from RaceManagerSplit; OtherId is read at the end of enabling.
		UserId            = RaceManagerSplit.Instance.UserId;

		if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
		{
		    // In single-player, buttons 1 to 3 are enabled in both containers.
		    for (int i = 1; i < 4; i++)
		    {
		    	transform.FindChild("RaceButtons/PowerUpContainer/powerupbutton" + i).gameObject.SetActive(true);
		        transform.FindChild("RaceButtons/PowerUpContainerL/powerupbutton" + i).gameObject.SetActive(true);
		    }
		}

		StartCoroutine("delayedCheckMouse");
		OtherId = RaceManagerSplit.Instance.OtherId;
	}

	/// <summary>
	/// Checks only the AccButton name, as the base class does.
	/// </summary>
	IEnumerator delayedCheckMouse()
	{
		yield return new WaitForEndOfFrame();
		GameObject btn = UICamera.hoveredObject;
		
		if (btn != null && btn.name == "AccButton" && Input.GetMouseButton(0))
		{
			btn.SendMessage("OnPress", true);
		}
	}

	#region OnPress methods
	
	/**
	 * Acceleration input
	 **/
	public void OnAccInputDownOther()
	{
		accInputOther = 1;
	}
	
	public void OnAccInputUpOther()
	{
		accInputOther = 0;
	}
	
	/**
	 * Switch input (for cross sections)
	 **/
	public void OnSwitchInputDownOther()
	{
		SwitchOnOther = (!SwitchOnOther);
	}
	
	/**
	 * Power up triggering 
	 **/
	public void UsePowerUpOther(int slotnum)
	{
		// Sends the slot for OtherId instead of UserId.
		RaceManagerSplit.Instance.SetActionForCar(OtherId, Car.actions.usePowerUp, slotnum);
	}
	
	#endregion
	
	
	#region Update
	void Update()
	{
		
		if(RaceManager.Instance.IsRaceRunning())
		{				
			RaceManagerSplit.Instance.SetActionForCar(UserId,  Car.actions.acc,         accInput);
			RaceManagerSplit.Instance.SetActionForCar(OtherId, Car.actions.acc,         accInputOther);
			RaceManagerSplit.Instance.SetActionForCar(UserId,  Car.actions.switchLine,  switchOn ? 1 : 0);
			RaceManagerSplit.Instance.SetActionForCar(OtherId, Car.actions.switchLine,  switchOnOther ? 1 : 0);
		}
	}
	
	#endregion
}
