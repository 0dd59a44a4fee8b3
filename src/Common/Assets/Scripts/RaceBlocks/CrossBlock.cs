/*
 * A two-lane block where a car can cross to the other lane. Entering with switchLineInput set
 * turns on isChangingLine, so position and direction follow a diagonal. Leaving the block then
 * flips lineNumber and raises OnExitBlockCar.
 */
using UnityEngine;

public class CrossBlock : StraightBlock {

    private Vector3[] blockChange = new Vector3[2];
    private Vector3[] directions = new Vector3[2];
    private float length = 18f;
    public static event System.Action<Car> OnExitBlockCar;

    public override void Init () {
        y = transform.position.y;
        Vector3 pos = transform.position;
        lineStart[0] = pos + lines[0] * transform.right;
        lineStart[1] = pos + lines[1] * transform.right;

        // Each lane's end point lies 18 units ahead of the other lane's start, so directions[0]
        // runs diagonally from lane 0 toward lane 1 and directions[1] runs back. With lanes 4
        // units apart, the diagonal is about 12.5 degrees off forward.
        blockChange[0] = lineStart[1] + transform.forward * length;
        blockChange[1] = lineStart[0] + transform.forward * length;

        directions[0] = (blockChange[0] - lineStart[0]).normalized;
        directions[1] = (blockChange[1] - lineStart[1]).normalized;
    }

    public override Vector3 GetDirection (Car car) {
        if (car.isChangingLine) {
            return directions[car.lineNumber];
        } else {
            return transform.forward;
        }
    }

    public override Vector3 GetPosition (Car car) {
        int line = car.lineNumber;
        Vector3 dir = car.isChangingLine ? directions[line] : transform.forward;
        Vector3 point = lineStart[line] + dir * 10;
        // The car is projected onto its lane's current line, which removes sideways drift, then
        // advanced along its own forward by one frame of travel.
        Vector3 pp = ProjectPointOnLine (lineStart[line], dir, car.transform.position);
        return pp + car.transform.forward * car.currentSpeed * Time.deltaTime;
    }

    public override bool IsInMaxSpeed (Car car, bool futureCheck = true) {
        return true;
    }

    public override float GetDriftAmount (Car car) {
        return 0;
    }

    public override void OnEnteredInBlock (Car car) {
        //should change line?
        if (car.switchLineInput) {
            car.isChangingLine = true;
        }
    }

    public override void OnExitBlock (Car car) {
        if (car.isChangingLine) {
            car.isChangingLine = false;
            car.lineNumber = car.lineNumber == 0 ? 1 : 0;
            if (OnExitBlockCar != null) {
                OnExitBlockCar (car);
            }

        }
    }

    public override blockType GetBlockType () {
        return blockType.cross;
    }

    #region implemented abstract members of IRaceBlock
    public override Vector3[] GetLinesStart ()
    {
        return lineStart;
    }
    #endregion
}
