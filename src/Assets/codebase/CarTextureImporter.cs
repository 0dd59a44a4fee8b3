/*
 * Walks a queue of PNG files from a "toProcess" folder under the persistent data path, previewing
 * each one and letting the user pair it with a numbered car prefab and a texture name before
 * filing it away. Awake looks up the UI widgets, points CarCamera at a 512x512 render texture and
 * fills the queue, and Start shows the first file. ApplyTexture spawns two copies of the car, one
 * under carWrapper and one in front of the camera, both wearing the loaded texture. SaveTexture
 * moves the source PNG into a per-car folder, writes a thumbnail read back from the render
 * texture, then advances. The shared tween tp and its onFinished callbacks decide which buttons
 * appear after each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CarTextureImporter : FinderBaseClass {

    private GameObject car;
    public GameObject carWrapper;
    public Camera CarCamera;

    private GameObject carRender;
    private RenderTexture rTexture;
    private Texture2D newTexture;
    private Texture2D thumbTexture;
    private UISprite ButtonPhoto;
    private UISprite ButtonConfirm;
    private UISprite ButtonBack;
    private UISprite ButtonSkip;

    private UILabel LabelTexture;
    private UILabel LabelCar;
    private UILabel LabelToDo;
    private UILabel LabelFileName;
    private GameObject Labels;

    private GameObject ToProcess;
    private UITexture TexturePreview;
    private UIInput CarName;
    private UIInput TextureName;
    Texture2D tmpTexture;

    private TweenPosition tp;

    /// <summary>
    /// Full paths of pending PNGs, filled by LoadFilesToProcess and drained one per
    /// ShowNextTextureToProcess call.
    /// </summary>
    private Queue<String> toProcess = new Queue<String>();
    private String currentFile;
    /// <summary>
    /// Car number from the last successful spawnCar; SaveToFile builds the folder from it, so 3
    /// gives ".../newTextures/car3".
    /// </summary>
    private int currentCarName;

    private static string toProcessPath;
    private static string newTexturesPath;

    void Awake() {
        toProcessPath = Application.persistentDataPath + Utils.separator + "toProcess";
        newTexturesPath = Application.persistentDataPath + Utils.separator + "newTextures";
        ButtonPhoto = getSprite("Panel/Buttons/ButtonPhoto");
        ButtonConfirm = getSprite("Panel/Buttons/ButtonConfirm");
        ButtonBack = getSprite("Panel/Buttons/ButtonBack");
        ButtonSkip = getSprite("Panel/Buttons/ButtonSkip");

        LabelTexture = getLabel("Panel/Labels/LabelTexture");
        LabelCar = getLabel("Panel/Labels/LabelCar");
        LabelToDo = getLabel("Panel/LabelToDo");
        LabelFileName = getLabel("Panel/LabelFileName");
        Labels = getGO("Panel/Labels");

        ToProcess = getGO("Panel/ToProcess");
        TexturePreview = getTexture("Panel/ToProcess/ToProcessTexture");
        TextureName = get<UIInput>("Panel/ToProcess/ToProcessTexture/TextureName");
        CarName = get<UIInput>("Panel/ToProcess/ToProcessTexture/CarName");

        // Sized to match the 512x512 pixelRect below; SaveToFile reads this texture back to make
        // the thumbnail.
        rTexture = new RenderTexture(512, 512, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        CarCamera.targetTexture = rTexture;
        CarCamera.pixelRect = new Rect(0, 0, 512, 512);


        // The panel starts off screen at y=750, and the tween in ShowNextTextureToProcess slides
        // it to the origin.
        ToProcess.transform.localPosition = new Vector3(0, 750, 0);
        TexturePreview.mainTexture = null;
        resetButtons();
        resetLabels();

        // One texture object is reused for every file: LoadImage replaces its pixels and size, and
        // the preview and both car materials all reference it.
        tmpTexture = new Texture2D(512, 512);

        LoadFilesToProcess();
    }

    void Start() {
        ShowNextTextureToProcess();
    }

    // Update is called once per frame
    void Update() {

    }

    void resetButtons() {
        ButtonPhoto.gameObject.SetActive(false);
        ButtonSkip.gameObject.SetActive(false);
        ButtonConfirm.gameObject.SetActive(false);
        ButtonBack.gameObject.SetActive(false);
    }

    void resetLabels() {
        Labels.gameObject.SetActive(false);
    }

    void LoadFilesToProcess() {
        // Cleared first so that calling this again does not queue the same file twice.
        toProcess.Clear();
        if (!Directory.Exists(toProcessPath)) {
            Directory.CreateDirectory(toProcessPath);
        }
        List<string> listPath = new List<string>(Directory.GetFiles(toProcessPath, "*.png"));
        foreach (String file in listPath) {
            toProcess.Enqueue(file);
        }
        LabelToDo.text = toProcess.Count + " to go";
    }

    public void ShowNextTextureToProcess() {
        resetButtons();
        resetLabels();
        // With an empty queue the modal is shown and every button stays hidden, so the flow stops
        // here.
        if (toProcess.Count <= 0) {
            ModalPanel.Instance.ShowModal("No more texture to process! Yuppi!", "!");
            return;
        }

        // The file leaves the queue now, so calling this again moves past it; it stays on disk in
        // toProcess but is only queued again when LoadFilesToProcess runs.
        currentFile = toProcess.Dequeue();

        if (string.IsNullOrEmpty(currentFile)) {
            ModalPanel.Instance.ShowModal("Can't get next texture filename! (" + toProcess.Count + " still to be processed!)", "!");
            return;
        }
        LabelToDo.text = toProcess.Count + " to go";
        // Strips the folder prefix for display, so ".../toProcess/red.png" shows as "red.png".
        LabelFileName.text = currentFile.Replace(toProcessPath + Utils.separator, string.Empty);
        StartCoroutine(LoadTexture());
        CarName.value = "Car Name";
        TextureName.value = "Texture Name";

        // The first call creates the slide from 750 to the origin; later calls replay it forward,
        // because ApplyTexture plays it in reverse.
        if (tp == null) {
            tp = TweenPosition.Begin(ToProcess, 1.5f, Vector3.zero);
            tp.animationCurve = TweenAnimations.rebound;
        } else {
            tp.PlayForward();
        }

        // Earlier callbacks are cleared so that only Photo and Skip come back when the slide ends.
        tp.onFinished.Clear();
        tp.onFinished.Add(new EventDelegate(delegate () {
            ButtonPhoto.gameObject.SetActive(true);
            ButtonSkip.gameObject.SetActive(true);
        }));
    }

    IEnumerator LoadTexture() {
        // Reading the file and assigning the preview each wait for the end of a frame.
        yield return new WaitForEndOfFrame();
        tmpTexture.LoadImage(Utils.ReadAllBytes(currentFile));
        yield return new WaitForEndOfFrame();
        TexturePreview.mainTexture = tmpTexture;
    }

    public void ApplyTexture() {
        resetButtons();
        try {
            // The default "Car Name" text fails parsing here with a FormatException, and the catch
            // shows "Invalid Car Name: Car Name".
            int carToSpawn = int.Parse(CarName.value);
            if (spawnCar(carToSpawn, tmpTexture)) {
                tp.onFinished.Clear();
                tp.onFinished.Add(new EventDelegate(delegate () {
                    ButtonConfirm.gameObject.SetActive(true);
                    ButtonBack.gameObject.SetActive(true);
                }));
                // Reverse slides the panel back to 750 to reveal the spawned car, and Confirm and
                // Back appear once it has finished.
                tp.PlayReverse();
                Labels.SetActive(true);
                LabelCar.text = CarName.value;
                LabelTexture.text = TextureName.value;
            }
        }
        catch (Exception ex) {
            // Also catches exceptions from spawnCar after instantiation, such as a prefab without
            // RaceSpecificAssets; Photo and Skip are restored so the user can retry.
            ModalPanel.Instance.ShowModal(ex is FormatException || ex is OverflowException ? "Invalid Car Name: " + CarName.value : ex.Message, "!");
            ButtonPhoto.gameObject.SetActive(true);
            ButtonSkip.gameObject.SetActive(true);
        }
    }

    public void GoBack() {
        resetButtons();
        resetLabels();
        // Slides the panel back in without destroying the spawned cars; the next spawnCar call
        // replaces them.
        tp.onFinished.Clear();
        tp.PlayForward();
        tp.onFinished.Add(new EventDelegate(delegate () {
            ButtonSkip.gameObject.SetActive(true);
            ButtonPhoto.gameObject.SetActive(true);
        }));
    }

    public void SaveTexture() {
        resetButtons();
        // The save coroutine starts only once the wait panel reports that it is showing.
        WaitPanel.Instance.onShowModal += () => {
            WaitPanel.Instance.stopTimer();
            StartCoroutine(SaveToFile());
        };
        WaitPanel.Instance.ShowModal("label.loading", false);
    }

    IEnumerator SaveToFile() {
        yield return new WaitForEndOfFrame();
        // With car 3 and texture name "Red Stripe", the files become
        // newTextures/car3/red_stripe_texture.png and red_stripe_thumb.png.
        string texturePath = newTexturesPath + Utils.separator + "car" + currentCarName;
        string textureName = texturePath + Utils.separator + TextureName.value.ToLower().Replace(" ", "_");
        if (!Directory.Exists(texturePath)) {
            Directory.CreateDirectory(texturePath);
        }
        yield return new WaitForEndOfFrame();
        // File.Move throws if the destination exists, so an earlier file with the same name is
        // deleted first; File.Delete does nothing when the file is missing.
        File.Delete(textureName + "_texture.png");
        File.Move(currentFile, textureName + "_texture.png");
        yield return new WaitForEndOfFrame();
        // The render texture holds the camera's view of carRender, which becomes the thumbnail.
        Texture2D tmp2D = Utils.renderTextureTo2D(Utils.Compression.none, rTexture, TextureFormat.ARGB32, true, false);
        yield return new WaitForEndOfFrame();
        byte[] data = tmp2D.EncodeToPNG();
        yield return new WaitForEndOfFrame();
        Utils.WriteAllBytes(textureName + "_thumb.png", data);
        Destroy(tmp2D);
        yield return new WaitForEndOfFrame();
        // Only the carWrapper copy is removed here; carRender under the camera stays until the
        // next spawnCar.
        Utils.DestroyImmediateAllChildren(carWrapper.transform);
        yield return new WaitForEndOfFrame();
        ShowNextTextureToProcess();
        WaitPanel.Instance.CloseModal();
    }

    bool spawnCar(int carToSpawn, Texture texture) {
        // Both copies from any earlier spawn are removed before new ones are made.
        Utils.DestroyImmediateAllChildren(CarCamera.transform);
        Utils.DestroyImmediateAllChildren(carWrapper.transform);
        try {
            // Resources.Load returns null for a missing prefab number and Instantiate(null)
            // throws, so the catch reports it and returns false.
            car = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Cars/Car" + carToSpawn));
            carRender = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Cars/Car" + carToSpawn));
        }
        catch (Exception ex) {
            ModalPanel.Instance.ShowModal("Car " + CarName.value + " Found: " + ex.Message, "!");
            ButtonPhoto.gameObject.SetActive(true);
            ButtonSkip.gameObject.SetActive(true);
            return false;
        }
        // Set only after both instances exist, so a failed spawn keeps the previous number.
        currentCarName = carToSpawn;
        car.name = "car";
        car.transform.parent = carWrapper.transform;
        car.transform.localPosition = Vector3.zero;
        car.transform.localEulerAngles = Vector3.zero;
        car.transform.localScale = new Vector3(1f, 1f, 1f);

        carRender.name = "carRender";
        carRender.transform.parent = CarCamera.transform;
        // Fixed pose in front of the camera that frames the thumbnail shot.
        carRender.transform.localPosition = new Vector3(0.17f, -2f, 18f);
        carRender.transform.localEulerAngles = new Vector3(4.5f, -130f, 11f);
        carRender.transform.localScale = new Vector3(1f, 1f, 1f);
        Utils.SetLayerRecursively(carRender.gameObject, "CarParent");

        RaceSpecificAssets assets = car.GetComponent<RaceSpecificAssets>();
        assets.setDefaultTexture();
        // After the defaults are restored, the imported texture replaces _MainTex on the material
        // at customizableMeshIndex of the first customizable mesh.
        assets.customizableMesh[0].renderer.materials[assets.customizableMeshIndex].SetTexture("_MainTex", texture);

        assets = carRender.GetComponent<RaceSpecificAssets>();
        assets.setDefaultTexture();
        assets.customizableMesh[0].renderer.materials[assets.customizableMeshIndex].SetTexture("_MainTex", texture);

        return true;
    }
}
