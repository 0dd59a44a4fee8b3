/*
 * Adds a second, independent camera preset index for the left camera of a split-screen race,
 * reusing the preset arrays of the base HUD.
 */
using UnityEngine;

public class HUDRaceManagerSplit : HUDRaceManager {
    protected int cameraNumL;

    public int CurrentCameraIndexL {
        get { return cameraNumL; }
    }
    public void ChangeCameraL()
    {
        // Uses the same wrap-around as the base class, but on its own index, so the two cameras
        // can sit on different presets.
        cameraNumL = (cameraNumL+1) % distances.Length;
        RaceManagerSplit.Instance.RaceCameraL.distance = distances[cameraNumL];
        RaceManagerSplit.Instance.RaceCameraL.height = heights[cameraNumL];
        RaceManagerSplit.Instance.RaceCameraL.heightDamping = heightDamping[cameraNumL];
        RaceManagerSplit.Instance.RaceCameraL.rotationDamping = rotationDumping[cameraNumL];
        RaceManagerSplit.Instance.RaceCameraL.TargetAngle = targetAngle[cameraNumL];
    }
}
