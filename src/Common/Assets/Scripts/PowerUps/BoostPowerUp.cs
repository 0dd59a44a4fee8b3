/*
 * For 0.7 seconds doubles the car's acceleration and max speed, shows its boost animation and
 * plays turbo sounds; deactivation restores the values saved at activation.
 */
using UnityEngine;

public class BoostPowerUp : IPowerUp
{
	private readonly float bonus = 2f;
	private float oldAcc = 1f;
	private float oldMaxSpeed = 1f;

	private AudioSource loopAudio;
	
	public BoostPowerUp()
	{
	}
	
	protected override void InitPowerUp()
	{
		type = powerUpType.boost;
		duration = 0.7f;
	}
	
	protected override void OnActivatePowerUp()
	{
		currentCar.boostAnimation.SetActive(true);
		currentCar.fxAudio.playEffect(soundFX.race_fx_powerup_turbo_on, false);
		loopAudio = currentCar.fxAudio.playEffect(soundFX.race_fx_powerup_turbo_loop, true);
		
		
		// Saving before scaling lets deactivation restore exactly: an acceleration of 10 becomes
		// 20 and returns to 10.
		oldAcc = currentCar.acceleration;
		oldMaxSpeed = currentCar.maxSpeed;
		currentCar.acceleration = oldAcc * bonus;
		currentCar.maxSpeed = oldMaxSpeed * bonus; 
		// The wider view applies only to the local user's car with a camera index below 2.
		if (SceneSingleton<RaceManager>.Instance.UserId == currentCar.playerId && SceneSingleton<HUDRaceManager>.Instance.CurrentCameraIndex < 2) {
			SceneSingleton<RaceManager>.Instance.RaceCamera.ChangeFOVTo(100);
		}
	}
		
	
	protected override void OnUpdatePowerUp()
	{
		
	}
	
	protected override void OnDeactivatePowerUp()
	{
		currentCar.acceleration = oldAcc;
		currentCar.maxSpeed = oldMaxSpeed; 
		currentCar.boostAnimation.SetActive(false);
		Object.Destroy(loopAudio);
		
		// Resets to 60 for the local user's car whatever the camera index.
		if (SceneSingleton<RaceManager>.Instance.UserId == currentCar.playerId) {
			SceneSingleton<RaceManager>.Instance.RaceCamera.ChangeFOVTo(60);
		}
	}
}
