using UnityEngine;

public class FollowMissile : Car {
    public Car currentCar;
    public int carTargetId = -1;
    private Transform target;
    public GameObject _trigger;
    public GameObject _collider;

    private Transform _myTransform;
    /// <summary>
    /// _trigger and _collider must be assigned in the prefab, since both get a MissileTrigger
    /// pointing back here.
    /// </summary>
    public override void Awake () {
        base.Awake ();
        isCameraCar = true;
        MissileTrigger mt = _trigger.AddComponent<MissileTrigger> ();
        mt.parent = this;
        MissileTrigger mt2 = _collider.AddComponent<MissileTrigger> ();
        mt2.parent = this;
        _myTransform = transform;
    }

    // Use this for initialization
    private void Start () {
        AccInput = true;
    }

    // Update is called once per frame
    protected override void Update () {
        base.Update ();
        // Searches every frame until locked. A destroyed target compares equal to null, so
        // searching resumes.
        if (target == null)
            SearchTarget ();
    }
    
    protected override void SimulateDrift (float angle) {
        
    }
    
    /// <summary>
    /// Locks onto a car other than the shooter within sqrt(500), about 22.4 units. If several are
    /// in range, the last one in Cars wins. The missile takes that car's lane.
    /// </summary>
    private void SearchTarget () {
        foreach (Car c in SceneSingleton<RaceManager>.Instance.Cars) {
            if ((c.playerId != currentCar.playerId)  ) {
                if ( (_myTransform.position - c.transform.position).sqrMagnitude  < 500 )
                {
                    target = c.transform;
                    carTargetId = c.playerId;
                    lineNumber = c.lineNumber;
                }
            }
        }
    }

    //Destroy and remove the in MissilePowerUp missiles list
    public void DestroyMissile () {
        // Removed from the shared list first, so AmIAimed stops reporting this missile.
        MissilePowerUp.removeMissile (this);
        TriggerExplosion ();
        Destroy (this.gameObject);
    }

    //Create an explosion at missile collision
    public void TriggerExplosion () {
        Vector3 pos = transform.position;
        // The explosion spawns 2 units above the missile.
        pos.y += 2;
        Instantiate (MissilePowerUp.explosionPrefab, pos, Quaternion.identity);
    }

    //Missile can't use Car.ReleasePhysics, because overrides speed limit, releasing the missile.
    //So it need an override, but empty, as Missile is able to be always hooked in the road.
    public override void ReleasePhysics (IRaceBlock RestoreBlock, Vector3 RestorePosition, Vector3 ForceToApply, Vector3 PositionToApply, float timeToRestore = 0.5f) {
        Debug.LogError ("Release Physics " + RestoreBlock + RestorePosition);
    }
    
    
}
