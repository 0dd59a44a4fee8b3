/*
 * A Shield spawned by ShieldPowerUp follows its car's position while spinning and orbiting its
 * electric balls. A trigger contact with another car's collider strikes that car and scores the
 * owner. TriggerExplosion, also called by MissileTrigger, replaces the shield with a flash
 * explosion.
 */
using UnityEngine;

public class Shield : MonoBehaviour {
    private const int OtherCarColliderLayer = 16;

    public Car currentCar;
    private Transform myTransform;
    private Transform target;
    public Transform[] electricBalls;
    public Transform sphere;
    private Vector3[] rotations = new Vector3[] { Vector3.up, Vector3.forward } ;

    public float rotationSpeed = 10f;

    public Vector3 rotationVector = new Vector3 (0, 1, 0);

    // Use this for initialization
    void Start () {
        myTransform = transform;
        // This scaling is applied once, so the default (0, 1, 0) at speed 10 spins the shield 10
        // degrees per second.
        rotationVector *= rotationSpeed;
        target = currentCar.transform;
    }

    // Update is called once per frame
    void Update () {
        // The shield removes itself once its car's transform is gone.
        if ( target == null ) {
            Destroy(gameObject);
            return;
        }
        myTransform.position = target.position;
        myTransform.Rotate (rotationVector * Time.deltaTime);
        int count = 0;
        // Each ball orbits on the axis at its own index in rotations, so electricBalls may hold at
        // most two entries. The orbit runs at ten times rotationSpeed, 100 degrees per second by
        // default.
        foreach (Transform ball in electricBalls) {
            ball.RotateAround (transform.position, rotations[count], rotationSpeed*10f* Time.deltaTime);
            count++;
        }
    }

    private void OnTriggerEnter (Collider other) {
        if (other.gameObject.layer == OtherCarColliderLayer) {
            CarExternalObjectCollider cbol = other.gameObject.GetComponent<CarExternalObjectCollider> ();
            if (cbol.car.playerId != currentCar.playerId) {
                cbol.car.CollidedByMissile (this.gameObject);
                currentCar.AddScoreEnemyBlocked ();
                TriggerExplosion(other.transform);
            }
        }

    }
    
    public void TriggerExplosion(Transform tra) {
        GameObject g = Resources.Load<GameObject> ("Prefabs/OtherRacePrefabs/flashExplosion");
        Instantiate (g, tra.position, tra.rotation);
        Destroy (this.gameObject);
    }
}
