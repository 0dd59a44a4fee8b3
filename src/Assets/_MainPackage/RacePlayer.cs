/*
 * Holds one racer's setup and spawns its car from it. The static factories build a player from a
 * dictionary of short keys, read from a bot resource file or the car section of a ghost recording,
 * and flag it as bot or async ghost. InstantiateCar loads the car prefab and scales its stats by
 * penalty and the Overvolt flags. ConsumePowerUp spends a charge from a slot on currentRaceCar,
 * which must be set first.
 */
using UnityEngine;
using System.Collections.Generic;

public class RacePlayer
{
	public int raceId;
	public int carPrefabId;
	public PowerUpSlot[] powerUps = null;
	public const int MaxLuck = 8;

	public event System.Action<PowerUpSlot> OnPowerupSlotActived;

	public struct PowerUpSlot
	{
		public int num;
		public IPowerUp powerup;
	}
	
	public 	Car 		currentRaceCar 	= null;
	//inizialmente solo testing
	public 	bool 		networkPlayer 	= false;
	public 	bool 		isMultiPlayer = false;
	public 	bool 		isAsyncPlayer = false;
	public 	bool 		mustRecordCar = false;
	public 	bool 		isBot = false;
	public 	string		TextureUrl = string.Empty;
	public 	int 		botAggro = 1;
	public 	int			botLuck = 1;
	public 	int 		botDOV = 5;
	public 	float 		penalty = 0;

	public const int 		maxAggroParam = 10;
	public Texture CustomTexture { get; private set; }
	public OvervoltCar Overvolt { get; set;}

	/// <summary>
	/// Leaders keep their base luck, and others gain 2 per place, capped at MaxLuck: with botLuck
	/// 1, third place gives 7, fourth gives 9, which is capped to 8.
	/// </summary>
	public int RuntimeBotLuck 
	{ 
		get
		{
			if(currentRaceCar.Position == 1)
			{
				return botLuck;
			}
			else
			{
				int p = botLuck + (currentRaceCar.Position * 2);
				return p <= MaxLuck ? p : MaxLuck;	
			}
			
		} 
	}

	public GameObject GetCarGO()
	{
		return Resources.Load<GameObject>("Prefabs/Cars/Car" + carPrefabId);
	}
	
	/// Instanzia un macchina con le caratteristiche di questo RacePlayer (= 1 vettura)
	public Car InstantiateCar()
	{
		GameObject carGo = GetCarGO();
		GameObject go = (GameObject) MonoBehaviour.Instantiate(carGo);
		Car c = go.GetComponent<Car>();
		//MALUS
		c.maxSpeed = c.maxSpeed *  (1 - penalty/100);
		c.acceleration = c.acceleration *  (1 - penalty/100);
		//BOOSTERS
		c.maxSpeed += (Overvolt.overvoltSpeed == 1) ? c.maxSpeed * 0.05f : 0;
		c.acceleration += (Overvolt.overvoltAcc == 1) ? c.acceleration * 0.05f : 0;
		c.roadHolding += (Overvolt.overvoltHold == 1) ? c.roadHolding * 0.05f : 0;
		
		return c;
	}
	
	public void InitTextureFromUser()
	{
		CustomTexture = User.getCarCustomTexture(carPrefabId);
	}

	// ritorna l'indice del powerup se il player ha un powerup e può usarlo
	public int GetPowerUpIndexIfEnable(IPowerUp.powerUpType type)
	{
		// The first slot with charges and the requested type wins.
		foreach(PowerUpSlot puSlot in powerUps)
		{
			if(puSlot.num > 0 && puSlot.powerup.Type == type)
			{
				return System.Array.IndexOf<PowerUpSlot>(powerUps, puSlot);
			}
		}
		
		return -1;
	}

	public static RacePlayer GetEnemyRacePlayer(int world, int level, int enemyId = 0)
	{
		// World 2, level 5, enemy 0 tries "Enemies/2_5_0", then falls back to the world-wide
		// "Enemies/2_0".
		TextAsset enemyAsset = Resources.Load<TextAsset>("Enemies/" + world  + "_" + level +"_" + enemyId);
		if(enemyAsset == null)
		{
			enemyAsset = Resources.Load<TextAsset>("Enemies/" + world  +"_" + enemyId);
		}
		string json = enemyAsset.text;
		RacePlayer player = GetRacePlayerFromJson(json);
		player.isBot = true;
		return player;
	}

	public static RacePlayer GetAsyncGhostRacePlayer(string json)
	{
		Dictionary<string, object> outerJson = IP.Json.Deserialize(json) as Dictionary<string, object>;
		// Only the car section describes the player; InitCars passes the whole recording to
		// CarPositionPlayer.
		RacePlayer player = GetRacePlayerFromDictionary(outerJson["car"] as Dictionary<string, object>);
		player.isAsyncPlayer = true;
		return player;
	}
	
	public static RacePlayer GetRacePlayerFromJson(string json)
	{
		Dictionary<string, object> enemy = IP.Json.Deserialize(json) as Dictionary<string, object>;
		return GetRacePlayerFromDictionary(enemy);
	}

	public static RacePlayer GetRacePlayerFromDictionary(Dictionary<string, object> enemy)
	{
		// Always three slots: a missing "puc" key leaves a slot with zero charges and no powerup,
		// and the "put" type id is read only when the count is positive.
		PowerUpSlot[] powerups = new PowerUpSlot[3];
		for(int i = 0; i < 3; i++)
		{
			powerups[i] = new PowerUpSlot();
			if(enemy.ContainsKey("puc" + i))
			{
				powerups[i].num = int.Parse(enemy["puc" + i].ToString());
				if(powerups[i].num > 0)
				{
					powerups[i].powerup = IPowerUp.GetPowerUpById(int.Parse(enemy["put" + i].ToString()));
				}
				else
				{
					powerups[i].powerup = null;
				}
			}
		}
		RacePlayer racep = new RacePlayer();
		racep.Overvolt = new OvervoltCar();
		// cid is the only required key; botAggro, botLuck, botDOV and penalty keep 1, 1, 5 and 0
		// when absent.
		racep.carPrefabId = int.Parse(enemy["cid"].ToString());
		if(enemy.ContainsKey("cT") && !string.IsNullOrEmpty((string)enemy["cT"]))
		{
			racep.TextureUrl = (string)enemy["cT"];
		}

		if(enemy.ContainsKey("botAggro"))
		{
			racep.botAggro = int.Parse(enemy["botAggro"].ToString());
		}  

		if(enemy.ContainsKey("botLuck"))
		{
			racep.botLuck = int.Parse(enemy["botLuck"].ToString());
		}

		if(enemy.ContainsKey("botDOV"))
		{
			racep.botDOV = int.Parse(enemy["botDOV"].ToString());
		}

		if(enemy.ContainsKey("penalty"))
		{
			racep.penalty = int.Parse(enemy["penalty"].ToString());
		}
		
		racep.powerUps = powerups;
		if(enemy.ContainsKey("ov")){
			racep.Overvolt.FillOvervoltFromString(enemy["ov"].ToString());
		}
		
		return racep;
	}
	
	public IPowerUp ConsumePowerUp(int index)
	{
		if(powerUps.Length > index && powerUps[index].num > 0)
		{
			// A powerup still running can't be fired again, so the call returns null.
			if(powerUps[index].powerup.HasFinished)
			{
				// PowerUpSlot is a struct, so the copy is changed and then written back into the
				// array.
				PowerUpSlot slot =  powerUps[index];
				slot.num--;
				slot.powerup.ActivatePowerup(currentRaceCar);
				powerUps[index] = slot;
				currentRaceCar.AddScoreUsedPowerup();

				// For human players the stored inventory mirrors the slot; at zero the type is
				// also reset to none.
				if(!isBot)
				{
					// Only the car of the scene's user reports usage.
					if(SceneSingleton<RaceManager>.Instance != null && SceneSingleton<RaceManager>.Instance.UserId == currentRaceCar.playerId)
					{
						FlurryEvents.Instance.PowerUpUse(slot.powerup.Type);
					}


					if(slot.num == 0)
					{
						User.setPowerUpType(index, IPowerUp.powerUpType.none);
						User.setPowerUpCount(index, 0);
					}
					else
					{
						User.setPowerUpCount(index, slot.num);
					}
				}
				if(OnPowerupSlotActived != null) OnPowerupSlotActived(slot);
				return powerUps[index].powerup;
			}
			return null;
		}
		return null;
	}
	
	
}
