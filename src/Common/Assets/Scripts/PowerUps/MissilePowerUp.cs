/*
 * Launches a FollowMissile from the activating car and keeps a static list of live missiles, so
 * other code can ask whether a car is targeted. Prefabs load once into static fields.
 * FollowMissile uses explosionPrefab and calls removeMissile when it is destroyed. The 2-second
 * duration and empty deactivation leave the missile's lifetime to the missile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissilePowerUp : IPowerUp {
    public static GameObject missilePrefab;
    public static GameObject explosionPrefab;

    public static event Action<Car> OnMissileInstantiated;
    public static event Action<Car> OnMissileDestroyed;

    private static List<FollowMissile> missiles = new List<FollowMissile> ();

    public MissilePowerUp () {

    }

    protected override void InitPowerUp () {
        type = powerUpType.rocket;
        duration = 2f;
        if (missilePrefab == null) {
            missilePrefab = Resources.Load<GameObject> ("Prefabs/OtherRacePrefabs/FollowMissile");
        }
        
        if ( explosionPrefab == null )
            explosionPrefab = Resources.Load<GameObject> ("Prefabs/RaceEffects/explosion");
    }

    protected override void OnActivatePowerUp () {
        Vector3 position = currentCar.transform.position;

        GameObject g = (GameObject) GameObject.Instantiate (missilePrefab, position, currentCar.transform.rotation);
        FollowMissile followMissile = g.GetComponent<FollowMissile> ();
        followMissile.currentCar = currentCar;
        // A car with maxSpeed 40 launches a missile at 60, capped at 80.
        followMissile.currentSpeed = currentCar.maxSpeed * 1.5f;
        followMissile.maxSpeed = currentCar.maxSpeed * 2f;
        followMissile.currentBlock = currentCar.currentBlock;
        if (OnMissileInstantiated != null) {
            OnMissileInstantiated (currentCar);
        }

        // The missile already sits at the car's position, so the block's GetPosition and
        // GetDirection, which read the missile's own transform, place it on the track.
        g.transform.position = currentCar.currentBlock.GetPosition (followMissile);
        g.transform.forward = currentCar.currentBlock.GetDirection (followMissile);
        missiles.Add (followMissile);
    }

    protected override void OnUpdatePowerUp () {

    }

    protected override void OnDeactivatePowerUp () {

    }

    public static void removeMissile (FollowMissile m) {
        if (OnMissileDestroyed != null) {
            OnMissileDestroyed (m.currentCar);
        }
        
        missiles.Remove (m);
    }
    
    /// <summary>
    /// Missiles that have not yet found a target still hold carTargetId -1.
    /// </summary>
    public static bool AmIAimed(int carid) {
        foreach (FollowMissile m in missiles)
            if (m.carTargetId == carid)
                return true;
        return false;
    }

}
