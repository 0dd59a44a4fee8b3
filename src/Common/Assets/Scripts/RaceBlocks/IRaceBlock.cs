using UnityEngine;

// Base of the track blocks: each block drives the cars that are on it along its two lanes.
public abstract class IRaceBlock : MonoBehaviour {
	public enum blockType { straight, curve, rampup, rampdown, undefined, group, cross, death }

	// lateral offsets of the two lanes from the block pivot (lane 0 on the left)
	public float[] lines = new float[] { -3.9f, 3.9f };
	public Vector3[] lineStart = new Vector3[2];
	public float maxSpeed = 200f;
	protected float y;

	public int IndexBlock { get; set; }

	public virtual void Init () {
		y = transform.position.y;
	}

	public abstract Vector3 GetDirection (Car car);

	// the car's next position on its lane this frame
	public abstract Vector3 GetPosition (Car car);

	public abstract bool IsInMaxSpeed (Car car, bool futureCheck = true);

	public abstract blockType GetBlockType ();

	public abstract float GetDriftAmount (Car car);

	public abstract Vector3[] GetLinesStart ();

	// speed over the block's limit: 1 or more means the car is too fast
	public virtual float IsInMaxSpeedFloat (Car car, bool futureCheck = false) {
		return IsInMaxSpeed (car, futureCheck) ? 0f : 1f;
	}

	public virtual void OnEnteredInBlock (Car car) {
	}

	public virtual void OnExitBlock (Car car) {
	}

	public virtual void OffTheRoad (Car car) {
	}

	public virtual float GetAccModifier (Car car) {
		return 1f;
	}

	// the block where a car that leaves this one lands
	public virtual IRaceBlock GetExitBlock () {
		return this;
	}

	public virtual Vector3 GetRespawnPoint (Car car) {
		return GetLinesStart ()[car.lineNumber];
	}

	public Vector3 ProjectPointOnLine (Vector3 linePoint, Vector3 lineDir, Vector3 point) {
		return linePoint + lineDir * Vector3.Dot (point - linePoint, lineDir);
	}
}
