/*
 * Holds the local player's touch state (accelerator held, line switch toggled). Each frame, while
 * the race runs and that player is neither a bot nor an async player, Update sends the state to
 * RaceManager as car actions for UserId. Power-up buttons send their slot at once.
 */
using UnityEngine;
using System.Collections;


public class TouchInputController : SceneSingleton<TouchInputController>
{
	public int UserId = 0;
	protected int accInput = 0;
	/// <summary>
	/// When set, Update stops sending touch acceleration; the switch state is still sent.
	/// </summary>
	public static bool JoyPadEnabled = false;
	protected bool switchOn = false;
	public event System.Action<bool> OnSwitchChanged;

	public void Init()
	{
	}

	/// <summary>
	/// Every set raises OnSwitchChanged, even when the value does not change.
	/// </summary>
	public bool SwitchOn
	{
		get { return switchOn;}
		set { 
			switchOn = value; 
			if(OnSwitchChanged != null)
				OnSwitchChanged(switchOn); 
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		accInput = 0;
	}
	
	protected virtual void OnEnable()
	{
		accInput          = 0;
		// Writes the field rather than the property, so enabling raises no change event.
		switchOn          = false;
		UserId            = RaceManager.Instance.UserId;

		if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
		{
		    // In single-player, power-up buttons 1 to 3 are shown.
		    for (int i = 1; i < 4; i++)
		    {
		    	transform.FindChild("RaceButtons/powerupbutton" + i).gameObject.SetActive(true);
		    }
		}

		StartCoroutine("delayedCheckMouse");
	}

	/// <summary>
	/// After the frame ends, if the pointer is already held on AccButton, re-sends OnPress so a
	/// press that began before enabling takes effect.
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
	public void OnAccInputDown()
	{
		accInput = 1;
	}
	
	public void OnAccInputUp()
	{
		accInput = 0;
	}
	
	/**
	 * Switch input (for cross sections)
	 **/
	public void OnSwitchInputDown()
	{
		// Toggles on each press; Update keeps sending the result as 1 or 0.
		SwitchOn = !SwitchOn;
	}
	
	/**
	 * Power up triggering 
	 **/
	
	// this is for the new onclick button
	public void UsePowerUp(int slotnum)
	{
		// Slot numbers are 0-based, as in the three fixed handlers below.
		RaceManager.Instance.SetActionForCar(UserId, Car.actions.usePowerUp, slotnum);
	}
	
	public void OnUsePowerUp1()
	{
		RaceManager.Instance.SetActionForCar(UserId, Car.actions.usePowerUp, 0);
	}
	
	public void OnUsePowerUp2()
	{
		RaceManager.Instance.SetActionForCar(UserId, Car.actions.usePowerUp, 1);
	}
	
	public void OnUsePowerUp3()
	{
		RaceManager.Instance.SetActionForCar(UserId, Car.actions.usePowerUp, 2);
	}
	
	#endregion
	
	
	#region Update
	void Update()
	{		
		if(RaceManager.Instance.IsRaceRunning())
		{
			if(!RaceManager.Instance.RacePlayers[UserId].isBot && !RaceManager.Instance.RacePlayers[UserId].isAsyncPlayer)
			{
				if(JoyPadEnabled == false)
					RaceManager.Instance.SetActionForCar(UserId, Car.actions.acc, accInput);
				
				RaceManager.Instance.SetActionForCar(UserId, Car.actions.switchLine, switchOn ? 1 : 0);
			}
		}
	}
	
	#endregion


}
