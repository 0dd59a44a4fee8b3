/*
 * Keeps cars on a circle of fixed radius 12.6 around center, with its axis along world Z. It uses
 * CurveBlock's pull-in rule, but with no per-lane radii and no height clamp.
 */
using UnityEngine;

public class DeathBlock : IRaceBlock {
    public Vector3 center = new Vector3 (7.8f, 12.6f, 17.5f);
    public float baseRadius = 12.6f;
    public Vector3 direction = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// GetPosition uses this constant for both lanes, not baseRadius.
    /// </summary>
    float radius { get { return 12.6f; } }
    Vector3 tangent = new Vector3 (0, 0, 1);
    public bool dx = true;
    public float driftAnglePerFrame = 3;
    public float maxSpeedAmountPerDrift = 0.7f;

    public override void Init () {
        this.y = transform.position.y;
        center = transform.rotation * center;
        // normalized applies to the vector before rotation, so direction is a unit vector in the
        // block's orientation.
        direction = transform.rotation * new Vector3(15.6f, 79.1681f, 0f).normalized;
        lineStart[0] = transform.position+ lines[0]*transform.right;
        lineStart[1] = transform.position+ lines[1]*transform.right;
    }

    public override Vector3 GetDirection (Car car) {
        Vector3 dirA = car.transform.position - transform.position;

        return Vector3.Cross ((center - dirA).normalized, tangent);
    }

    public override Vector3 GetPosition (Car car) {
        Transform cTransform = car.transform;

        Vector3 dirA = cTransform.position - transform.position;
        Vector3 x = center - dirA;
        Vector3 to = cTransform.position;
        Debug.DrawLine(to,to+x, Color.blue);
        if (x.magnitude > radius) {
            Vector3 pos = to + x.normalized * (x.magnitude - radius);
            Debug.DrawLine(pos,to, Color.red);
            to = pos + cTransform.forward*car.currentSpeed*Time.deltaTime; ;
        } else {
            to += cTransform.forward*car.currentSpeed*Time.deltaTime; ;
        }
        return to;
    }

    public override bool IsInMaxSpeed (Car car, bool futureCheck = true) {
        // Unlike CurveBlock, the limit adds no 100 and is inclusive: roadHolding 80 and maxSpeed
        // 50 allow speeds up to 40.
        return car.currentSpeed <= car.roadHolding*this.maxSpeed/100f;
    }

    public override float GetDriftAmount (Car car) {
        float maxS = car.roadHolding * this.maxSpeed / 100f * maxSpeedAmountPerDrift;
        if (car.currentSpeed > maxS) {
            // The angle is returned per call with no Time.deltaTime factor.
            return (dx ? 1 : -1) * driftAnglePerFrame;
        }
        return 0;
    }

    #region implemented abstract members of IRaceBlock

    public override Vector3[] GetLinesStart () {
        return lineStart;
    }

    public override void OnEnteredInBlock (Car car) {
    }

    public override blockType GetBlockType () {
        return blockType.death;
    }

    #endregion


}
