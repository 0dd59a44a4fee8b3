/*
 * Keeps cars on a circular arc around center and scores how close they run to the block's speed
 * limit. Each non-camera car's samples reset on entry and are gathered by IsInMaxSpeed or
 * IsInMaxSpeedFloat when futureCheck is false. On exit they go to AddScorePerfectBlock, with
 * arrays indexed by playerId.
 */
using UnityEngine;

public class CurveBlock : IRaceBlock {
    public Vector3 center = new Vector3 (7.8f, 0, -7.8f);
    public float[] radius = new float[] { 17.5f, 9.7f, 17.5f };
    private Vector3 tangent = new Vector3 (0, 1, 0);
    public bool dx = true;
    public float driftAnglePerSecond = 2;
    public float maxSpeedAmountPerDrift = 0.7f;
    float[] maxScores;
    float[] scores;

    public override void Init () {
        this.y = transform.position.y;
        // Init rotates center and may flip tangent in place, so it must run only once per block.
        center = transform.rotation * center;

        tangent = (dx ? 1 : -1) * tangent;
        lineStart[0] = transform.position + center - (dx ? 1 : -1) * GetRealRadius (0) * transform.right;
        lineStart[1] = transform.position + center - (dx ? 1 : -1) * GetRealRadius (1) * transform.right;
    }

    public override Vector3 GetDirection (Car car) {
        Vector3 dirA = car.transform.position - transform.position;

        // Crossing the unit vector from the car toward the curve's center with the vertical
        // tangent gives the travel direction; a dx of false reverses it.
        return Vector3.Cross ((center - dirA).normalized, tangent);
    }

    float RoadHolding (int carId) {
        return 100 + 15 * (carId / 100 - 1);
    }

    public override Vector3 GetPosition (Car car) {
        Transform cTransform = car.transform;

        float carRadius = GetRealRadius (car.lineNumber);
        Vector3 dirA = cTransform.position - transform.position;
        Vector3 x = center - dirA;
        Vector3 to = cTransform.position;
        Debug.DrawLine(to,to+x, Color.blue);
        // Cars outside the lane radius are pulled in by the excess, while cars inside move freely.
        // With radius 17.5, a car 18.5 from the center moves 1 unit inward, then advances one
        // frame.
        if (x.magnitude > carRadius) {
            Vector3 pos = to + x.normalized * (x.magnitude - carRadius);
            Debug.DrawLine(pos,to, Color.red);
            to = pos + cTransform.forward * car.currentSpeed * Time.deltaTime;
        } else {
            to += cTransform.forward * car.currentSpeed * Time.deltaTime;
        }

        to.y = transform.position.y+0.2f;
        return to;
    }
    /// <summary>
    /// With dx true, lane 0 uses 17.5 and lane 1 uses 9.7; otherwise lane 0 uses 9.7 and lane 1
    /// uses 17.5.
    /// </summary>
    public float GetRealRadius(int lineNumber) {
        return radius[lineNumber + (dx ? 0 : 1)];
    }

    public override bool IsInMaxSpeed (Car car, bool futureCheck = true) {
        if ( car.IsCameraCar ) {
            return true;
        }
        if ( !futureCheck ) {
            maxScores[car.playerId]++;
        }
        // Block maxSpeed 50 with roadHolding 20 gives a limit of 60; MagnetPowerUp's tenfold
        // roadHolding of 200 raises it to 150.
        float maxSpeed = (100f + car.roadHolding) * this.maxSpeed / 100f;
        if ( !futureCheck ) {
            scores[car.playerId] += car.currentSpeed / maxSpeed;
        }
        if ( car.currentSpeed < maxSpeed ) {
           return true;
        }
        return false;

    }

    public override float IsInMaxSpeedFloat(Car car, bool futureCheck = true) {
        if ( car.IsCameraCar ) {
            return 0f;
        }
        if ( !futureCheck ) {
            maxScores[car.playerId]++;
        }
        float maxSpeed = (100f + car.roadHolding) * this.maxSpeed / 100f;
        if ( !futureCheck ) {
            scores[car.playerId] += car.currentSpeed / maxSpeed;
        }
        return car.currentSpeed / maxSpeed;
        
    }
    
    public override blockType GetBlockType () {
        return blockType.curve;
    }

    public override float GetDriftAmount (Car car) {
        // Unlike IsInMaxSpeed, the drift threshold adds no 100 to roadHolding: roadHolding 100 and
        // maxSpeed 50 give 35.
        float maxS = car.roadHolding * this.maxSpeed / 100f * maxSpeedAmountPerDrift;

        if (car.currentSpeed > maxS) {
            return (dx ? 1 : -1) * driftAnglePerSecond * Time.deltaTime;
        }
        return 0;
    }

    #region implemented abstract members of IRaceBlock

    public override Vector3[] GetLinesStart () {
        return lineStart;
    }

    public override void OnEnteredInBlock (Car car) {
        base.OnEnteredInBlock (car);
        if ( car.IsCameraCar ) {
            return;
        }
        // Arrays are allocated on the first non-camera entry and sized to the race's car count, so
        // every playerId must be below that count.
        if ( maxScores == null || scores == null ) {
            maxScores = new float[SceneSingleton<RaceManager>.Instance.Cars.Count];
            scores = new float[SceneSingleton<RaceManager>.Instance.Cars.Count];
        }
        maxScores[car.playerId] = 0;
        scores[car.playerId] = 0;
    }
        
    public override void OnExitBlock(Car car) {
        if ( car.IsCameraCar ) {
            return;
        }
        car.AddScorePerfectBlock(scores[car.playerId], maxScores[car.playerId]);
    }
        
    /// <summary>
    /// This has no camera-car check and needs the arrays already allocated. The 10000 goes into the
    /// count passed as AddScorePerfectBlock's second argument.
    /// </summary>
    public override void OffTheRoad(Car car) {
        maxScores[car.playerId]+= 10000;
    }

    #endregion


}
