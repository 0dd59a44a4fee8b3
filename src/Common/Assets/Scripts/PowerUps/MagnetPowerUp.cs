/*
 * For 3 seconds multiplies the car's roadHolding by 10 and attaches a magnet animation;
 * deactivation restores roadHolding and destroys the animation. The animation's prefab is loaded
 * once and cached in a static field.
 */
using UnityEngine;

public class MagnetPowerUp : IPowerUp
{
	private static GameObject magnetPrefab;
	
	private GameObject magnet;
	
	private float roadHoldingBonus = 10f;
	private float oldRoadHolding = 1f;
	
	public MagnetPowerUp()
	{
		
	}
	
	protected override void InitPowerUp()
	{
		type = powerUpType.magnet;
		duration = 3f;
		if(magnetPrefab == null) {
			magnetPrefab = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/MagnetAnimation");
		}
	}
	
	protected override void OnActivatePowerUp()
	{
		magnet = (GameObject)GameObject.Instantiate(magnetPrefab, currentCar.transform.position, currentCar.transform.rotation); //no sai do carro e sim dentro dele
		// Parenting to the car keeps the animation moving with it until OnDeactivatePowerUp
		// destroys it.
		magnet.transform.parent = currentCar.transform;
		magnet.SetActive(true);
		
		
		oldRoadHolding = currentCar.roadHolding;
		currentCar.roadHolding = oldRoadHolding * roadHoldingBonus;
	}
	
	protected override void OnUpdatePowerUp()
	{
		
	}
	
	protected override void OnDeactivatePowerUp()
	{
		currentCar.roadHolding = oldRoadHolding;
		
		GameObject.Destroy(magnet);
		
	}
}
