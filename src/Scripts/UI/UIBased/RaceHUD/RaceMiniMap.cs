/*
 * Draws a race progress bar for up to two cars. Each bar is the car's race progression divided by
 * a circuit length derived from the lap count and the number of track blocks. Values are set
 * directly when the map is enabled and then eased toward the target on each pause-dependent update
 * from the race manager. Each car's horn event pulses that player's thumbnail.
 */
using UnityEngine;

public class RaceMiniMap : FinderBaseClass 
{	
	private UIProgressBar player1PB;
	private UIProgressBar player2PB;
	
	private Car car1;
	private Car car2;
	
	/// <summary>
	/// For example, 3 laps on a track of 20 race blocks gives 3 * 20 * 100 = 6000, so a progression
	/// of 1500 fills a quarter of the bar.
	/// </summary>
	private float CircuitLength;
	/// <summary>
	/// Marks that Start has cached the bars, because OnEnable and PausedUpdate can run before Start
	/// and call it themselves.
	/// </summary>
	private bool initialized;
	
	void Start()
	{
		player1PB = getGO("bg/player1Thumb").GetComponent<UIProgressBar>();
        player2PB = getGO("bg/player2Thumb").GetComponent<UIProgressBar>();
		
		player1PB.value = 0;
        player2PB.value = 0;
		
		CircuitLength = SceneSingleton<RaceManager>.Instance.TotalLaps * SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count * 100;
		
		initialized = true;
	}
	
	void OnEnable()
	{
		// Recomputed on each enable, since the lap count or track may differ from when Start ran.
		CircuitLength = SceneSingleton<RaceManager>.Instance.TotalLaps * SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count * 100;
		
		car1 = SceneSingleton<RaceManager>.Instance.Cars[0];
		// Removing the handler before adding it keeps repeated enables from stacking horn handlers
		// on the same car.
		car1.OnClacsonEvent -= OnClacson;
		car1.OnClacsonEvent += OnClacson;
        
        // Single-player mode shows a sprite thumbnail; other modes show a quad that gets the
        // player's profile image when it arrives.
        getSprite("bg/player1Thumb/Sprite").gameObject.SetActive(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer);
        getGO("bg/player1Thumb/Quad").gameObject.SetActive(!(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer));
        if (RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)
        {
            AsyncMPRaceManager.GetInstance().CurrentUser.AsyncGetUserProfileImage((Texture2D texture) => {
                // The image request completes later; a null texture leaves the quad's current mask
                // texture.
                if (texture != null)
                    getGO("bg/player1Thumb/Quad").GetComponent<Renderer>().materials[0].SetTexture("_MaskTex", texture);
            });
        }

		// The second bar is tied to a car only when there are at least two cars; otherwise car2
		// stays unset and the second bar is not updated.
		if(SceneSingleton<RaceManager>.Instance.Cars.Count > 1)
		{	
			car2 = SceneSingleton<RaceManager>.Instance.Cars[1];
			car2.OnClacsonEvent -= OnClacson;
			car2.OnClacsonEvent += OnClacson;
            
            getSprite("bg/player2Thumb/Sprite").gameObject.SetActive(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer);
            getGO("bg/player2Thumb/Quad").gameObject.SetActive(!(RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer));

            if (RaceModesManager.mode == RaceModesManager.RaceModes.SinglePlayer)
            {
                // The opponent's thumbnail sprite is chosen by appending the world number to a
                // fixed prefix.
                getSprite("bg/player2Thumb/Sprite").spriteName = "race_map_sp_" + RaceManager.world;
            }
            else
            {
                AsyncMPRaceManager.GetInstance().Opponent.AsyncGetUserProfileImage((Texture2D texture) => {
                    if (texture != null)
                        getGO("bg/player2Thumb/Quad").GetComponent<Renderer>().materials[0].SetTexture("_MaskTex", texture);
                });
            }
		}
		
		if(!initialized)
			Start ();
		
		// Bars jump straight to the current progress on enable, so they do not ease in from stale
		// values.
		if(car1 != null)
			player1PB.value = car1.RaceProgression / CircuitLength;
		if(car2 != null)
			player2PB.value = car2.RaceProgression / CircuitLength;

		SceneSingleton<RaceManager>.Instance.onPauseDipendentUpdate -= PausedUpdate;
		SceneSingleton<RaceManager>.Instance.onPauseDipendentUpdate += PausedUpdate;
	}
	
	void OnDisable()
	{
		if(car1 != null)
			car1.OnClacsonEvent -= OnClacson;
		if(car2 != null)
			car2.OnClacsonEvent -= OnClacson;
		if(SceneSingleton<RaceManager>.IsInstanced())
			SceneSingleton<RaceManager>.Instance.onPauseDipendentUpdate -= PausedUpdate;
	}
	
	private void PausedUpdate()
	{
		if(!initialized)
			Start ();
		
		if(car1 != null)
			player1PB.value = Mathf.Lerp(player1PB.value,car1.RaceProgression / CircuitLength, 0.02f);
		if(car2 != null)
			player2PB.value = Mathf.Lerp(player2PB.value,car2.RaceProgression / CircuitLength, 0.02f);
	}
	
	private void OnClacson(Car c)
	{	
		GameObject tweenableThumb = player1PB.gameObject;	
		
		// A car with playerId 1 pulses the second thumbnail, and every other id pulses the first.
		if(c.playerId == 1)
			tweenableThumb = player2PB.gameObject;
		
		// Scales the thumbnail up to 1.5 in x and y over 0.3 seconds, using a ping-pong curve.
		TweenScale scale = TweenScale.Begin(tweenableThumb,0.3f, new Vector3(1.5f,1.5f,1));
		scale.animationCurve = TweenAnimations.pingpong;
	}
}
