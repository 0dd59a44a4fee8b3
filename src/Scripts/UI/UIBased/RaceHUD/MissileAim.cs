/*
 * Shows a spinning aim marker over the user's car while a missile from another car is alive. It
 * listens to the static missile created and destroyed events, and it follows the user's car once
 * it is enabled.
 */
using UnityEngine;

public class MissileAim : SceneSingleton<MissileAim> 
{
	private TweenRotation rot;
	private UISprite sprite;
	
	private void Awake()
	{	
		// Removing before adding keeps the static event from holding the handler twice if Awake
		// runs again.
		MissilePowerUp.OnMissileInstantiated -= MissileInstantiated;
		MissilePowerUp.OnMissileInstantiated += MissileInstantiated;
			
		MissilePowerUp.OnMissileDestroyed -= MissileDestroied;
		MissilePowerUp.OnMissileDestroyed += MissileDestroied;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The events are static, so they are unsubscribed here to stop them from calling into a
		// destroyed object.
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
		// OnEnable runs before Start on first activation, so the components are fetched here when
		// they are still null.
		if(rot == null)
			Start ();
		
		GetComponent<UIFollowTarget>().target = SceneSingleton<RaceManager>.Instance.GetCurrentUserCar().transform;
		
		rot.enabled = false;
		sprite.enabled = false;
	}
	
	public void MissileInstantiated(Car c)
	{	
		// Missiles fired from the user's own car are ignored.
		if(c.playerId == SceneSingleton<RaceManager>.Instance.UserId) return;
		
		rot.enabled = true;	
		sprite.enabled = true;
		
		// Over 0.3 seconds, the marker fades from 0.5 to full alpha and shrinks from double size
		// to normal size.
		TweenAlpha a = TweenAlpha.Begin(gameObject,0.3f,1);
		a.from = 0.5f;
		TweenScale scale = TweenScale.Begin(gameObject, 0.3f, Vector3.one);
		scale.from = 2.0f * Vector3.one;
	}
	
	public void MissileDestroied(Car c)
	{	
		if(c.playerId == SceneSingleton<RaceManager>.Instance.UserId) return;
		
		rot.enabled = false;
		sprite.enabled = false;
	}
}
