using System;
using UnityEngine;

// The start line: the grid is on it, and a car leaving it has done a lap.
public class StartBlock : StraightBlock {
	const float gridOffset = 2f;

	public Vector3[] GridStartPoint = new Vector3[2];

	public event Action<Car> onLapCheck;

	public override void Init () {
		base.Init ();
		GridStartPoint = new Vector3[] {
			lineStart[0] + transform.forward * gridOffset,
			lineStart[1] + transform.forward * gridOffset
		};
	}

	public override void OnExitBlock (Car car) {
		if (car.IsCameraCar) {
			return;
		}
		car.NumLaps++;
		if (onLapCheck != null) {
			onLapCheck (car);
		}
	}
}
