/*
 * A split-screen version of the missile aim marker: the joystick field selects whether the marker
 * follows the current user's car or the other player's car. The marker appears only for missiles
 * fired from the car it does not follow.
 */
using UnityEngine;

public class MissileAimSplit : MonoBehaviour 
{
	private TweenRotation rot;
	private UISprite sprite;
    public int joystick = 0; // 0 izq, 1 der
	
	private void Awake()
	{	
		// Removing each handler before adding it prevents a double subscription to the static
		// events.
		MissilePowerUp.OnMissileInstantiated -= MissileInstantiated;
		MissilePowerUp.OnMissileInstantiated += MissileInstantiated;
		
		MissilePowerUp.OnMissileDestroyed -= MissileDestroied;
		MissilePowerUp.OnMissileDestroyed += MissileDestroied;
	}
	
	private void OnDestroy()
	{
		MissilePowerUp.OnMissileInstantiated -= MissileInstantiated;
		MissilePowerUp.OnMissileDestroyed -= MissileDestroied;
	}
	
	private void Start () 
	{	
		rot = GetComponent<TweenRotation>();
		sprite = GetComponent<UISprite>();
	}
	
	void OnEnable()
	{
		// On first activation, OnEnable comes before Start, so the tween and sprite are looked up
		// here if they are missing.
		if(rot == null)
			Start ();
		
        // Joystick 0 follows the current user's car, and any other value follows the opponent's
        // car.
        if(joystick == 0)
		    GetComponent<UIFollowTarget>().target = RaceManagerSplit.Instance.GetCurrentUserCar().transform;
        else
            GetComponent<UIFollowTarget>().target = RaceManagerSplit.Instance.GetOtherUserCar().transform;
		
		rot.enabled = false;
		sprite.enabled = false;
	}
	
	public void MissileInstantiated(Car c)
	{	
		// Skips missiles from the followed car: joystick 0 ignores the current user's car, and
		// joystick 1 ignores the other car. Any other joystick value shows the marker for every
		// missile.
		if((c.IsCurrentUserCar() && joystick == 0) || (!c.IsCurrentUserCar() && joystick == 1)) return;
		
		rot.enabled = true;	
		sprite.enabled = true;
		
		// Plays the same 0.3-second fade from 0.5 and shrink from double size as the single-player
		// marker.
		TweenAlpha a = TweenAlpha.Begin(gameObject,0.3f,1);
		a.from = 0.5f;
		TweenScale scale = TweenScale.Begin(gameObject, 0.3f, Vector3.one);
		scale.from = 2.0f * Vector3.one;
	}
	
	public void MissileDestroied(Car c)
	{	
		if((c.IsCurrentUserCar() && joystick == 0) || (!c.IsCurrentUserCar() && joystick == 1)) return;
		
		rot.enabled = false;
		sprite.enabled = false;
	}
}
