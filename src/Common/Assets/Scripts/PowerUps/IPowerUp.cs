/*
 * Defines the lifecycle shared by timed power-ups and a factory that creates them. ActivatePowerup
 * binds an instance to a car, runs the subclass's OnActivatePowerUp and hooks Update onto the
 * car's OnCarUpdate. Update then adds frame time until duration is exceeded, runs
 * OnDeactivatePowerUp and unhooks itself. Subclasses set type and duration in InitPowerUp.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class IPowerUp
{
	
	/// <summary>
	/// These integer values match the cases of the int overload of GetPowerUpById.
	/// </summary>
	public enum powerUpType { none = -1, magnet = 0, boost = 1, rocket = 2, shield = 3 };
	public static List<powerUpType> MPPowerUps = new List<powerUpType> {
			powerUpType.magnet, 
			powerUpType.boost 
		};
	
	#region finals
	#endregion finals
	
	protected float duration;
	protected float elapsedTime;
	protected Car currentCar;
	
	protected powerUpType type;
	
	
	public IPowerUp()
	{
		// InitPowerUp runs here and again on every activation, so type and duration are reset each
		// time.
		InitPowerUp();
	}
	
	abstract protected void InitPowerUp();
	abstract protected void OnUpdatePowerUp();
	abstract protected void OnActivatePowerUp();
	abstract protected void OnDeactivatePowerUp();
	

	public virtual event System.Action<IPowerUp> OnActivatePowerUpEvent;
	public virtual event System.Action<IPowerUp> OnDeactivatePowerUpEvent;
	public virtual event System.Action<IPowerUp> OnUpdatePowerUpEvent;
	
	/// <summary>
	/// Each call returns a new instance; none and any unlisted value return null.
	/// </summary>
	public static IPowerUp GetPowerUpById(powerUpType type)
	{
		switch(type)
		{
			case powerUpType.magnet:
				return new MagnetPowerUp();
			case powerUpType.boost:
				return new BoostPowerUp();
			case powerUpType.rocket:
				return new MissilePowerUp();
			case powerUpType.shield:
				return new ShieldPowerUp();
			default:
				return null;
		}
	}
	
	
	
		public static IPowerUp GetPowerUpById(int id)
		{
			switch(id)
			{
			case 0:
				return new MagnetPowerUp();
			case 1:
				return new BoostPowerUp();;
			case 2:
				return new MissilePowerUp();
			case 3:
				return new ShieldPowerUp();
			default:
				return null;
			}
		}
		
		public powerUpType Type {
			get { return type; }
		}
	
	
	#region properties
	/// <summary>
	/// Starts true, so an instance that was never activated reports finished.
	/// </summary>
	protected bool hasFinished = true;
	
	public IPowerUp ActivatePowerup(Car car)
	{
		InitPowerUp();
		currentCar = car;
		elapsedTime = 0;
		
		// With a duration of 0 or less, Update is never hooked, so the power-up never deactivates
		// and hasFinished stays false.
		if(duration > 0)
		{
			car.OnCarUpdate += this.Update;
		}

		OnActivatePowerUp();
		if(OnActivatePowerUpEvent != null)
		{
			OnActivatePowerUpEvent(this);
		}
		hasFinished = false;
		return this;
	}
	
	public void Update()
	{
		elapsedTime += Time.deltaTime;
		if(OnUpdatePowerUpEvent != null)
		{
			OnUpdatePowerUpEvent(this);
		}
		// The comparison is strict: with a 0.7 s duration at 60 frames per second, deactivation
		// comes at about the 43rd frame.
		if(elapsedTime > duration)
		{
			hasFinished = true;
			OnDeactivatePowerUp();
			if(OnDeactivatePowerUpEvent != null)
			{
				OnDeactivatePowerUpEvent(this);
			}
			currentCar.OnCarUpdate -= this.Update;
		}
	}

	public bool HasFinished {
		get {
			return hasFinished;
		}
	}

	public float Duration {
		get {
			return this.duration;
		}
	}

	/// <summary>
	/// A zero duration makes this float division yield NaN or infinity rather than throw.
	/// </summary>
	public float GetProgress()
	{
		return elapsedTime / duration;
	}
	
	
	#endregion
}
