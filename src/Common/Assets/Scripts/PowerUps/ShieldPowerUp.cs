/*
 * For 5 seconds spawns a Shield 2.5 units above the car, links it to the car and sets hasShield;
 * deactivation clears the flag and destroys the shield.
 */
using UnityEngine;

public class ShieldPowerUp : IPowerUp {

    private static GameObject shieldPrefab;

    private GameObject shield;

    public ShieldPowerUp () {

    }

    protected override void InitPowerUp () {
        type = powerUpType.shield;
        duration = 5f;
        if (shieldPrefab == null) {
            shieldPrefab = Resources.Load<GameObject> ("Prefabs/OtherRacePrefabs/Shield");
        }
    }

    protected override void OnActivatePowerUp () {
        Vector3 position = currentCar.transform.position;
        position.y += 2.5f;

        shield = (GameObject) GameObject.Instantiate (shieldPrefab, position, currentCar.transform.rotation);
        shield.GetComponent<Shield> ().currentCar = currentCar;
        currentCar.hasShield = true;
    }

    protected override void OnUpdatePowerUp () {

    }

    protected override void OnDeactivatePowerUp () {
        currentCar.hasShield = false;
        // The shield may already have destroyed itself on impact or after its car was gone; it
        // then compares equal to null and is skipped.
        if ( shield != null ) { 
            GameObject.Destroy (shield);
        }
    }
}
