/*
 * Takes a snapshot of a given object through a camera instantiated from a prefab and shows it on
 * this object's UITexture. Init must run before TakeTexture: it rebuilds the camera and a 512x512
 * render texture and parents the object under that camera. TakeTexture points the camera at the
 * texture and copies it into a Texture2D after the frame ends. OnDisable and each Init destroy the
 * camera and render texture they made.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UITexture))]
public class RenderToTexture : MonoBehaviour {

    public GameObject cameraToTexturePrefabs;
    public Vector3 cameraPosition;
    public string layerName;

    private RenderTexture _renderT;
    private GameObject _rend;

    private Camera _renderCamera;
    private GameObject _instanceCamera;

    void Awake() {

    }

    void Start() {
        
    }

    // Update is called once per frame
    void Update() {


    }

    void OnDisable() {
        // Destroying the camera also destroys the object that Init parented under it.
        Destroy(_instanceCamera);
        Destroy(_renderT);
    }

    IEnumerator _GetRenderTexture() {
        yield return new WaitForEndOfFrame();
        _renderCamera.targetTexture = _renderT;
        _renderCamera.pixelRect = new Rect(0, 0, 512, 512);
        // Waits another frame so that the camera has drawn into the new target before the
        // read-back.
        yield return new WaitForEndOfFrame();
        GetComponent<UITexture>().mainTexture = Utils.renderTextureTo2D(Utils.Compression.none, _renderT, TextureFormat.ARGB32, true, false);
    }
    public void Init(GameObject toRender, Vector3 pos, Vector3 scale, Vector3 rot) {
        Destroy(_instanceCamera);
        Destroy(_renderT);
        _IstantiateCamera();
        _rend = toRender;
        _rend.transform.parent = _instanceCamera.transform;
        _rend.transform.localPosition = pos;
        _rend.transform.localRotation = Quaternion.Euler(rot);
        _rend.transform.localScale = scale;
        Utils.SetLayerRecursively(_rend, layerName);
        _renderT = new RenderTexture(512, 512, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
    }

    public void TakeTexture() {
        StartCoroutine(_GetRenderTexture());
    }

    private void _IstantiateCamera() {
        _instanceCamera = (GameObject)GameObject.Instantiate(cameraToTexturePrefabs);
        _instanceCamera.transform.localPosition = cameraPosition;

        _renderCamera = _instanceCamera.transform.Find("CameraRender").GetComponent<Camera>();
        // Restricts the camera to the one layer; layer 8, for example, gives mask 1 << 8 = 256.
        _renderCamera.cullingMask = 1 << LayerMask.NameToLayer(layerName);
        Utils.SetLayerRecursively(_instanceCamera, layerName);
    }
}
