using UnityEngine;

// Trigger around a car (front or rear): tells its car what it touches.
public class CarExternalObjectCollider : MonoBehaviour {
	public Car car;
	public bool frontCollider;

	void OnTriggerEnter (Collider other) {
		car.ExternalCollisionDetected (frontCollider, other.gameObject);
	}

	void OnTriggerExit (Collider other) {
		car.ExternalCollisionExit (frontCollider, other.gameObject);
	}
}
