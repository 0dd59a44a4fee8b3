/*
 * Handles contacts on a FollowMissile's trigger and collider; FollowMissile.Awake adds this
 * component to both and sets parent. Contacts with the launcher's own car or shield are ignored.
 */
using UnityEngine;

public class MissileTrigger : MonoBehaviour {
    private const int OtherCarColliderLayer = 16;
    private const int WallLayer = 17;
    private const int OtherCarShieldColliderLayer = 20;
    private const int PowerUpRampLayer = 22;

    public FollowMissile parent;

    private void OnTriggerEnter (Collider other) {
        {
            // A hit on another car's collider strikes that car and scores the launcher. It also
            // counts an achievement when the launcher is the current user's car, and destroys the
            // missile.
            if (other.gameObject.layer == OtherCarColliderLayer) {
                CarExternalObjectCollider cbol = other.gameObject.GetComponent<CarExternalObjectCollider> ();
                if (cbol.car.playerId != parent.currentCar.playerId) {
                    cbol.car.CollidedByMissile (this.gameObject);
                    parent.currentCar.AddScoreEnemyBlocked ();
                    if (parent.currentCar.IsCurrentUserCar ())
                        AchievementManager.MissileStrikes ();
                    parent.DestroyMissile ();
                }
            } else if (other.gameObject.layer == OtherCarShieldColliderLayer) {
                Shield s = other.gameObject.GetComponent<Shield> ();
                if (s.currentCar.playerId != parent.currentCar.playerId) {
                    s.TriggerExplosion (transform);
                    parent.DestroyMissile ();
                }
            } else if (other.gameObject.layer == WallLayer || other.gameObject.layer == PowerUpRampLayer) {
                parent.DestroyMissile ();
            }
        }

    }

    /// <summary>
    /// Walls and ramps also end the missile on physical collisions, not only on trigger contacts.
    /// </summary>
    private void OnCollisionEnter (Collision collision) {
        Debug.Log (collision.gameObject);
        if (collision.gameObject.layer == WallLayer || collision.gameObject.layer == PowerUpRampLayer) {
            parent.DestroyMissile ();
        }
    }
}
