using UnityEngine;
// ===========================================================================
//
// ANIM LIGHT
//
// ===========================================================================
// This class animate the lights behind Cars Mesh in
// the garage
// ===========================================================================
public class AnimateLight : MonoBehaviour {

    #region VAR

    private Quaternion _origRot;

    public float vel = 30f;

    #endregion

    #region PUBLIC METHODS
    #endregion
    
    #region PRIVATE METHODS

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        _Rotate();
	}

    /// <summary>
    /// Rotate the assigned gameObject at the defined velocity (vel)
    /// </summary>
    private void _Rotate () {
        // Multiplied on the right, so the turn is about the local Z axis. vel is in degrees per
        // second, e.g. 30 gives a full turn in 12 s.
        transform.localRotation = transform.localRotation * Quaternion.Euler(Vector3.forward * vel * Time.deltaTime);
    }

    #endregion
}
