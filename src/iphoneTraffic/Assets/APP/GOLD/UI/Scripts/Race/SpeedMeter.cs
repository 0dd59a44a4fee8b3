using UnityEngine;

/// <summary>
/// Clase que visualiza la velocidad actual del coche del usuario con respecto de su velocidad maxima
/// </summary>
public class SpeedMeter : FinderBaseClass 
{

	private Car currentCar;
	private UISprite fground;
	private float currentValue;

	void Awake()
	{
		fground = getSprite("fg");
	}

    void OnEnable()
    {
		currentCar = RaceManager.Instance.GetCurrentUserCar();
    }

    void LateUpdate()
    {
		// Fraction of max speed: 30 out of 60 fills half. LateUpdate reads the speed after every
		// Update of this frame.
		currentValue = currentCar.currentSpeed / currentCar.maxSpeed;
		fground.fillAmount = currentValue;
    }
}
