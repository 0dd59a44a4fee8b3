/*
 * Waiting-room panel: StartRace hides the label and hands off to RaceManager, and
 * ChangeWaitingCamera cycles the shared camera mover through three presets held in parallel
 * arrays.
 */
using UnityEngine;


public class WaitingPanelManager : MonoBehaviour
{
    public GameObject label;

    private Vector3   cameraStartPosition;

    private int       cameraNum;
    /// <summary>
    /// The four arrays are indexed together by cameraNum, one preset per index.
    /// </summary>
    private float[]   distances        = new [] { 150f,  20f, 70f};
    private float[]   heights          = new [] {  50f,  10f, 15f};
    private float[]   rotationDumping  = new [] { 0.1f,  3f, 0.5f};
    private bool[]    canMove          = new [] {  false,  true, true};

    void OnEnable()
	{
        label.SetActive(true);
        // Remembered so the fixed preset can put the camera back where it stood on enable.
        cameraStartPosition = WaitingStatusManager.Instance.cameraMover.transform.position;
	}

    public void StartRace()
    {
        label.SetActive(false);
        RaceManager.Instance.NextToWaiting();
    }

    public void ChangeWaitingCamera()
    {
        // Cycles 0, 1, 2, 0; starting from 0, the first call picks preset 1.
        cameraNum = (cameraNum + 1) % canMove.Length;

        // Preset 0 cannot move, so the camera is returned to its start position before the
        // settings are applied.
        if (!canMove[cameraNum])
        {
            WaitingStatusManager.Instance.cameraMover.transform.position = cameraStartPosition;
        }

        WaitingStatusManager.Instance.cameraMover.CanMove         = canMove[cameraNum];
        WaitingStatusManager.Instance.cameraMover.distance        = distances[cameraNum];
        WaitingStatusManager.Instance.cameraMover.height          = heights[cameraNum];
        WaitingStatusManager.Instance.cameraMover.rotationDamping = rotationDumping[cameraNum];
    }
}
