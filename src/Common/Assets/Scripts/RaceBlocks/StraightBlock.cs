/*
 * A straight track block that pins each car to the straight line through its lane start along
 * transform.forward, moves it ahead by its speed each frame, never limits its speed and never
 * makes it drift.
 */
using UnityEngine;

public class StraightBlock : IRaceBlock {

	public override void Init () {
		y = transform.position.y;
		// Lane 0 sits 3.9 units to the left of the pivot, along -transform.right, and lane 1 sits
		// 3.9 units to the right.
		lineStart[0] = transform.position + lines[0] * transform.right;
		lineStart[1] = transform.position + lines[1] * transform.right;
	}

	public override Vector3 GetDirection (Car car) {
		return transform.forward;
	}

	public override Vector3 GetPosition (Car car) {
		// Projecting onto the lane line cancels any sideways offset before the car is advanced by
		// currentSpeed * deltaTime along its own forward.
		Vector3 pp = ProjectPointOnLine (lineStart[car.lineNumber], transform.forward, car.transform.position);
		return pp + car.transform.forward * car.currentSpeed * Time.deltaTime;
	}

	/// <summary>
	/// Because this always returns true, the base IsInMaxSpeedFloat always gives 0 on a straight.
	/// </summary>
	public override bool IsInMaxSpeed (Car car, bool futureCheck = true) {
		return true;
	}

	public override blockType GetBlockType () {
		return blockType.straight;
	}

	public override float GetDriftAmount (Car car) {
		return 0;
	}

	public override Vector3[] GetLinesStart () {
		return lineStart;
	}
}
