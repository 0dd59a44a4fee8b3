/*
 * Drives a car-customization screen that paints a live webcam image onto a car. Two copies of the
 * same car prefab are spawned: one sits under carWrapper, and the other sits under CarCamera,
 * which renders into a 512x512 render texture. The webcam goes into the "_ReplaceTex" slot of the
 * car body, plane and TextureWebcam materials, and TextureCamera renders into a second render
 * texture. Taking a picture, or loading a QR code from the webcam or from the stored URL, reads
 * that output back as the car's new texture and shows it on a polaroid. Saving writes thumbnail
 * and texture PNGs and registers a CloudCar, with an optional share step. Each step is chained to
 * the next through tween callbacks named by string and through WaitPanel or ModalPanel events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using IP;

/// <summary>
/// The getPanel, getGO, getLabel and getTexture calls that OnEnable uses to look up UI objects by
/// path come from FinderBaseClass.
/// </summary>
public class TextureManager : FinderBaseClass
{

    /// <summary>
    /// Parent of the displayed car copy; spawnCar destroys all its children before adding a new
    /// car.
    /// </summary>
    public GameObject carWrapper;

    /// <summary>
    /// Renders the carRender child into rTexture; that texture becomes both the polaroid image and
    /// the saved thumbnail.
    /// </summary>
    public Camera CarCamera;
    /// <summary>
    /// Renders into rTextureWebcam, which newCombineTextures reads back as the car's new texture.
    /// </summary>
    public Camera TextureCamera;
    public GameObject TextureWebcam;

    /// <summary>
    /// Off-screen Y for the polaroid. Start and pictureSaved park it at +720 and the save tween
    /// sends it to -720, so it enters from one side and leaves by the other.
    /// </summary>
    public const float initialPolaroidY = 720f;
    /// <summary>
    /// TexWidth and TexHeight size both render textures, the requested webcam resolution and
    /// carUvMap.
    /// </summary>
    public const int TexWidth = 512;
    public const int TexHeight = 512;
    /// <summary>
    /// Fallback car id, used only when the static carToSpawn is still 0.
    /// </summary>
    public int carToSpawnLocal = 100;

    /// <summary>
    /// True while a QR load started from urlQrCode is in progress; StartWebcam then leaves the wait
    /// panel open, and pictureSaved clears the flag.
    /// </summary>
    private bool comingFromWWW = false;

    public Texture CustomTexture
    {
        get { return customTexture; }
        // The setter pushes the texture into every material that exists and then marks the plane
        // dirty; TextureWebcam itself is not null-checked.
        set
        {
            customTexture = value;
            if (carBodyMaterial != null)
            {
                carBodyMaterial.SetTexture("_ReplaceTex", customTexture);
            }
            if (planeMaterial != null)
            {
                planeMaterial.SetTexture("_ReplaceTex", customTexture);
            }
            if (TextureWebcam.renderer.material != null)
            {
                TextureWebcam.renderer.material.SetTexture("_ReplaceTex", customTexture);
            }

            // Update of the Plane
            if (plane != null)
            {
                plane.SetDirty();
            }
        }
    }
    /// <summary>
    /// Static, so it keeps its value across scene loads; it builds the prefab path
    /// "Prefabs/Cars/Car" + id, e.g. 7 gives "Prefabs/Cars/Car7".
    /// </summary>
    public static int carToSpawn;

    /// <summary>
    /// Backing field of CustomTexture; writing it directly skips the material updates in the
    /// setter.
    /// </summary>
    public Texture customTexture;
    GameObject car;
    GameObject carRender;
    MeshRenderer carBody;
    /// <summary>
    /// Shared material loaded from "Materials/CustomCar"; setDefaultTexture puts it into the car's
    /// customizable material slot.
    /// </summary>
    Material carBodyMaterial;
    Material planeMaterial;
    UITexture plane;

    private RenderTexture rTexture;
    public RenderTexture rTextureWebcam;
    public RenderTexture rTextureWebcamCrop;
    /// <summary>
    /// Writable copy of the car's default _MainTex; resetAnimation puts it back on car after a
    /// photo.
    /// </summary>
    private Texture2D carUvMap;
    private WebCamTexture webcamTexture;

    private UIPanel PanelCamera;
    private UIPanel PanelPhoto;
    private GameObject Polaroid;
    private UITexture PolaroidTexture;
    private TweenPosition polaroidTween;
    private GameObject PolaroidLoading;
    private GameObject Buttons;

    /// <summary>
    /// Texture shown on carRender and saved as the "_texture.png" file; it is destroyed before each
    /// replacement.
    /// </summary>
    private Texture2D newTexture;
    /// <summary>
    /// Snapshot of rTexture taken at save time and written as the "_thumb.png" file.
    /// </summary>
    private Texture2D thumbTexture;

    /// <summary>
    /// Rotation of this object at Start; Update rotates the plane from it by the webcam's
    /// videoRotationAngle.
    /// </summary>
    private Quaternion baseRotation;

    /// <summary>
    /// Set in Awake from the stored user URL and consumed by the first Update that sees it
    /// non-empty.
    /// </summary>
    public static string urlQrCode = "";
    private ScreenOrientation lastOrientation;

    private UILabel SceneTitle;
    private UITexture CamTexture;
    /// <summary>
    /// Stops loadQRCode from running twice at once, and tells SavePictureToDisk to name files from
    /// qrCarName and qrFileName.
    /// </summary>
    private bool qrCodeScanned = false;
    /// <summary>
    /// Out target of int.TryParse in elaborateQRCode, so a failed parse leaves it at 0.
    /// </summary>
    private int qrCarName = 100;
    private string qrFileName = "";

    /// <summary>
    /// Amount deducted on save for non-premium users and inserted into the confirmation text.
    /// </summary>
    private int moneyCost = 100;

    void Awake()
    {
        scanning = false;
        Cloud.Instance.StopConsuming();

        // Reads and then clears the stored URL so it is handled only once; UnescapeDataString
        // decodes its percent-escapes.
        urlQrCode = Uri.UnescapeDataString(User.getUrlQRCode());
        User.setUrlQRCode("");

        // These three back operations are added only when no back operation is registered yet.
        if (Utils.isBackButtonEmpty())
        {
            Utils.AddNativeBackButtonOp(SceneSingleton<MenuButtons>.Instance.Exit, false);
            Utils.AddNativeBackButtonOp(() =>
            {
                SceneSingleton<TransitionMenu>.Instance.moveTo(SceneSingleton<TransitionMenu>.Instance.PanelSplash);
            }, false);
            Utils.AddNativeBackButtonOp(() =>
            {
                SceneSingleton<TransitionMenu>.Instance.moveTo(SceneSingleton<TransitionMenu>.Instance.PanelWorld);
            }, false);
        }

        // A value of 0 means no car was chosen, so the inspector fallback is used.
        if (carToSpawn == 0)
        {
            carToSpawn = carToSpawnLocal;
        }

        //* Spawn the car
        spawnCar();

        //* SectionRenderTexture
        rTexture = new RenderTexture(TexWidth, TexHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        // Both cameras render into 512x512 render textures with a 24-bit depth buffer, and their
        // pixelRect covers the whole target.
        CarCamera.targetTexture = rTexture;
        CarCamera.pixelRect = new Rect(0, 0, TextureManager.TexWidth, TextureManager.TexHeight);

        rTextureWebcam = new RenderTexture(TexWidth, TexHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        TextureCamera.targetTexture = rTextureWebcam;
        TextureCamera.pixelRect = new Rect(0, 0, TextureManager.TexWidth, TextureManager.TexHeight);
    }

    void OnEnable()
    {
        // Created again on each enable with the requested 512x512 size; the device may deliver a
        // different size, which QRCodePanelReady reads back.
        webcamTexture = new WebCamTexture(TextureManager.TexWidth, TextureManager.TexHeight);

        //Recupero i riferimenti che mi servono
        PanelCamera = getPanel("PanelCamera");
        PanelPhoto = getPanel("PanelPhoto");
        Buttons = getGO("PanelPhoto/Buttons");
        SceneTitle = getLabel("MenuTitle/Label");
        plane = getTexture("PanelCamera/MaskWrapper/Webcam");

        CamTexture = getTexture("PanelCamera/CamTexture");
        // Hidden until scanQRCode shows the raw webcam feed.
        CamTexture.gameObject.SetActive(false);

        Polaroid = getGO("PanelPhoto/Polaroid");
        PolaroidTexture = getTexture("PanelPhoto/Polaroid/bgWhiteTexture/bgBlackTexture/PolaroidTexture");
        PolaroidLoading = getGO("PanelPhoto/Polaroid/bgWhiteTexture/LoadingCar");
    }

    // Use this for initialization
    void Start()
    {
        Utils.AddNativeBackButtonOp(BackToMenu, false);
        // StartWebcam closes this panel 1.5 s after the webcam starts, unless a URL-driven QR load
        // is running.
        WaitPanel.Instance.ShowOpened("label.loading");
        Buttons.SetActive(false);
        PanelPhoto.gameObject.SetActive(false);
        PanelCamera.gameObject.SetActive(true);

        //Posiziono la polaroid fuori dallo schermo
        Vector3 pos = Polaroid.transform.localPosition;
        // Parks the polaroid above the screen so that showPolaroid can drop it to the origin.
        Polaroid.transform.localPosition = new Vector3(pos.x, TextureManager.initialPolaroidY, pos.z);
        this.baseRotation = this.transform.rotation;

        // Must run before the plane setup below, because it creates carUvMap.
        setDefaultTexture();

        // Without a plane material, the current customTexture value becomes the plane's
        // mainTexture; otherwise the material is kept and given carUvMap.
        if (plane.material == null)
        {
            plane.mainTexture = CustomTexture;
        }
        else
        {
            planeMaterial = plane.material;
            planeMaterial.SetTexture("_MainTex", carUvMap);
        }

        // Runs after planeMaterial is assigned, so the setter can also push the webcam into the
        // plane's _ReplaceTex.
        CustomTexture = webcamTexture;

        StartCoroutine(this.StartWebcam());
    }

    /// <summary>
    /// Replaces both car copies with the prefab for carToSpawn; elaborateQRCode calls it again
    /// after changing carToSpawn.
    /// </summary>
    void spawnCar()
    {
        Utils.DestroyImmediateAllChildren(CarCamera.transform);
        Utils.DestroyImmediateAllChildren(carWrapper.transform);

        // * Car load
        car = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Cars/Car" + TextureManager.carToSpawn));
        car.name = "car";
        car.transform.parent = carWrapper.transform;
        car.transform.localPosition = Vector3.zero;
        car.transform.localEulerAngles = Vector3.zero;
        car.transform.localScale = new Vector3(1, 1, 1);

        // The second copy is a child of CarCamera, fixed in front of it at a set offset and angle,
        // so rTexture always frames it the same way.
        carRender = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Cars/Car" + TextureManager.carToSpawn));
        carRender.name = "carRender";
        carRender.transform.parent = CarCamera.transform;
        carRender.transform.localPosition = new Vector3(0.17f, -2f, 18f);
        carRender.transform.localEulerAngles = new Vector3(4.5f, -130, 11);
        carRender.transform.localScale = new Vector3(1, 1, 1);

        // Sets the layer on carRender and all its children.
        Utils.SetLayerRecursively(carRender.gameObject, "CarParent");
    }

    void setDefaultTexture()
    {
        //* Replacing texture part
        RaceSpecificAssets raceSpecific = car.GetComponent<RaceSpecificAssets>();
        raceSpecific.setDefaultTexture();
        // Only the first customizable mesh is retextured.
        carBody = raceSpecific.customizableMesh[0];
        carBodyMaterial = Resources.Load<Material>("Materials/CustomCar");

        Material[] materials = carBody.renderer.materials;
        // GetPixels32 copies the default texture into a 512x512 ARGB32 texture with mipmaps;
        // SetPixels32 needs the source pixel count to match the 512x512 target.
        Texture2D texture = materials[raceSpecific.customizableMeshIndex].GetTexture("_MainTex") as Texture2D;
        carUvMap = new Texture2D(TextureManager.TexWidth, TextureManager.TexHeight, TextureFormat.ARGB32, true);
        carUvMap.SetPixels32(texture.GetPixels32());
        carUvMap.Apply();

        // Renderer.materials returns a copy of the array, so the edited array is assigned back to
        // take effect.
        materials[raceSpecific.customizableMeshIndex] = carBodyMaterial;
        carBody.renderer.materials = materials;

        // carBodyMaterial is the loaded shared asset, so this texture is set on that asset.
        carBodyMaterial.SetTexture("_MainTex", carUvMap);

        TextureWebcam.renderer.material.SetTexture("_MainTex", carUvMap);

        // The render copy is only reset to its default texture; it does not get carBodyMaterial.
        raceSpecific = carRender.GetComponent<RaceSpecificAssets>();
        raceSpecific.setDefaultTexture();
    }

    IEnumerator StartWebcam()
    {
        // Play, Pause and Stop each run only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        webcamTexture.Play();
        yield return new WaitForSeconds(1.5f);
        // The 1.5 s delay gives the camera time to start before the loading panel goes away.
        if (WaitPanel.Instance.isVisible && !comingFromWWW)
        {
            WaitPanel.Instance.CloseModal();
        }
    }

    IEnumerator PauseWebcam()
    {
        yield return new WaitForEndOfFrame();
        webcamTexture.Pause();
    }

    IEnumerator StopWebcam()
    {
        yield return new WaitForEndOfFrame();
        webcamTexture.Stop();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // The webcam is paused while the app is in the background and restarted on resume.
        if (pauseStatus)
        {
            StartCoroutine(PauseWebcam());
        }
        else
        {
            StartCoroutine(StartWebcam());
        }
    }

    void Update()
    {
        if (!String.IsNullOrEmpty(urlQrCode))
        {
            // The URL is copied and cleared before the coroutine starts, so later frames do not
            // start it again.
            string str = urlQrCode;
            urlQrCode = "";
            StartCoroutine(loadQRCode(str, true));
        }

        // A change is skipped while the wait panel is showing; lastOrientation stays old, so the
        // change is applied on the first frame after the panel closes.
        if (Screen.orientation != lastOrientation && !WaitPanel.Instance.isVisible)
        {
            lastOrientation = Screen.orientation;
            // LandscapeLeft uses the UVs unchanged; orientations other than the two landscape ones
            // leave every setting as it was.
            if (lastOrientation == ScreenOrientation.LandscapeLeft)
            {
                if (plane.material != null)
                {
                    D.L(lastOrientation + " 1 1 0 0");
                    planeMaterial.SetTextureScale("_ReplaceTex", new Vector2(1, 1));
                    planeMaterial.SetTextureOffset("_ReplaceTex", new Vector2(0, 0));
                    plane.gameObject.SetActive(false);
                    plane.gameObject.SetActive(true);
                }
                carBodyMaterial.SetTextureScale("_ReplaceTex", new Vector2(1, 1));
                carBodyMaterial.SetTextureOffset("_ReplaceTex", new Vector2(0, 0));
                TextureWebcam.renderer.material.SetTextureScale("_ReplaceTex", new Vector2(1, 1));
                TextureWebcam.renderer.material.SetTextureOffset("_ReplaceTex", new Vector2(0, 0));

                CamTexture.uvRect = new Rect(0f, 0f, 1f, 1f);
            }
            else if (lastOrientation == ScreenOrientation.LandscapeRight)
            {
                if (plane.material != null)
                {
                    D.L(lastOrientation + " -1 -1 1 1");
                    // Scale (-1,-1) with offset (1,1) maps uv to 1-uv on both axes, turning the
                    // image 180 degrees: (0.25, 0.1) becomes (0.75, 0.9).
                    planeMaterial.SetTextureScale("_ReplaceTex", new Vector2(-1, -1));
                    planeMaterial.SetTextureOffset("_ReplaceTex", new Vector2(1, 1));
                    plane.gameObject.SetActive(false);
                    plane.gameObject.SetActive(true);
                }
                carBodyMaterial.SetTextureScale("_ReplaceTex", new Vector2(-1, -1));
                carBodyMaterial.SetTextureOffset("_ReplaceTex", new Vector2(1, 1));
                TextureWebcam.renderer.material.SetTextureScale("_ReplaceTex", new Vector2(-1, -1));
                TextureWebcam.renderer.material.SetTextureOffset("_ReplaceTex", new Vector2(1, 1));

                // Width and height of -1 from corner (1,1) apply the same 180-degree flip to the
                // scan preview.
                CamTexture.uvRect = new Rect(1f, 1f, -1f, -1f);
            }
        }

        // Runs every frame so the plane follows the rotation the webcam reports.
        plane.transform.rotation = baseRotation * Quaternion.AngleAxis(webcamTexture.videoRotationAngle, Vector3.up);
    }

    public void TakePicture()
    {
        // Makes the back button discard the photo; SavePictureToDisk removes this operation again.
        Utils.AddNativeBackButtonOp(DeletePicture, false);
        // Clearing this makes a later save use a timestamp file name and carToSpawn rather than QR
        // data.
        qrCodeScanned = false;
        StartCoroutine(PauseWebcam());
        PanelCamera.gameObject.SetActive(false);
        PanelPhoto.gameObject.SetActive(true);

        PolaroidLoading.SetActive(true);
        PolaroidTexture.alpha = 0f;
        SoundManager.playFX(soundFX.fx_cameraShutter);

        // Its tween's finish callback, newCombineTextures, captures the image only after the
        // polaroid has landed.
        showPolaroid();
    }

    public void SavePicture()
    {
        if (User.isPremium())
        {
            // Handlers are added with +=, so the chosen action runs only when the user confirms.
            ModalPanel.Instance.onClickOk += () =>
            {
                SavePictureToDisk();
            };
            ModalPanel.Instance.ShowModalCancel("modal.savePolaroidPremium", "?");
        }
        else
        {
            // Non-premium users need at least moneyCost; with 80 coins against a cost of 100 they
            // are offered the purchase panel.
            if (User.getUserMoney() < moneyCost)
            {
                ModalPanel.Instance.onClickOk += () =>
                {
                    FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.lowCredits);
                    PurchasePanel.Instance.Show();
                };
                ModalPanel.Instance.ShowModal("shop.buy.noCredits", "!");
            }
            else
            {
                ModalPanel.Instance.onClickOk += () =>
                {
                    // Money is deducted only when the user confirms, just before saving.
                    User.addUserMoney(-moneyCost);
                    SavePictureToDisk();
                };
                ModalPanel.Instance.ShowModalCancel(Translate.l("modal.savePolaroid", new Dictionary<string, string> { { "0", moneyCost.ToString() } }), "?");
            }
        }
    }

    public void SharePicture()
    {
        // Sharing needs a platform login and a social login; each missing login gets its own login
        // prompt, and no save happens on those paths.
        if (User.isPlatformLogged())
        {
            if (SocialManager.isLogged())
            {
                ModalPanel.Instance.onClickOk += () =>
                {
                    SavePictureToDisk(true);
                };
                string msg = Translate.l("facebook.sharing", new Dictionary<string, string> { { "0", SocialManager.getPlatformName() } });
                if (!User.isPremium())
                {
                    // Non-premium users see the "modal.sharePolaroid" key rather than the
                    // translated sharing text.
                    msg = "modal.sharePolaroid";
                }
                ModalPanel.Instance.ShowModalCancel(msg, "?");
            }
            else
            {
                ModalPanel.Instance.onClickOk += () =>
                {
                    WaitPanel.Instance.ShowModal();
                    WaitPanel.Instance.stopTimer();
                    SocialManager.login(delegate(SocialUser res)
                    {
                        WaitPanel.Instance.CloseModal();
                    }, delegate(Exception loginExc)
                    {
                        D.L("Exception on login: " + loginExc.Message);
                        WaitPanel.Instance.CloseModal();
                        ModalPanel.Instance.ShowModal("error.tryLater", "!");
                    }, delegate(string graphError)
                    {
                        WaitPanel.Instance.CloseModal();
                        ModalPanel.Instance.ShowModal("error.tryLater", "!");
                    });
                };
                string txt = "login.mustBeLogged";
                // The 250 reward is mentioned only if the user has not already received the login
                // bonus.
                if (User.hasGotExtraMoney(User.WhichExtraMoney.facebookLogin))
                {
                    txt = "login.mustBeLoggedNoPrize";
                }
                ModalPanel.Instance.ShowModalCancel(Translate.l(txt, new Dictionary<string, string> { { "0", "Facebook" }, { "1", 250.ToString() } }), "?");
            }
        }
        else
        {
            ModalPanel.Instance.onClickOk += () =>
            {
                // Cancelling the wait panel cancels pending Cloud operations.
                WaitPanel.Instance.onClickCancel += () =>
                {
                    Cloud.Instance.cancelOperations();
                };
                WaitPanel.Instance.ShowModal();
                WaitPanel.Instance.stopTimer();
                User.Login(() =>
                {
                    WaitPanel.Instance.CloseModal();
                    // A successful login is dispatched to PanelOptions, but the share is not
                    // retried; the user presses share again.
                    PanelOptions._DispatchUserLogin();
                }, () =>
                {
                    WaitPanel.Instance.CloseModal();
                    ModalPanel.Instance.ShowModal("error.tryLater", "!");
                });
            };
            string txt = "login.mustBeLogged";
            if (User.hasGotExtraMoney(User.WhichExtraMoney.platformLogin))
            {
                txt = "login.mustBeLoggedNoPrize";
            }
            ModalPanel.Instance.ShowModalCancel(Translate.l(txt, new Dictionary<string, string> { { "0", "Google Play" }, { "1", 250.ToString() } }), "?");
        }
    }

    /// <summary>
    /// Called by name when the polaroid tween ends. It reads the TextureCamera output back as the
    /// car texture, then fades the polaroid image in.
    /// </summary>
    private void newCombineTextures()
    {
        Destroy(newTexture);
        // Read uncompressed as RGB24; this is the texture later saved as the car's texture file.
        newTexture = Utils.renderTextureTo2D(Utils.Compression.none, rTextureWebcam, TextureFormat.RGB24);
        carRender.GetComponent<RaceSpecificAssets>().MainTexture = newTexture;

        //La texture del riquadro grigio richiede alcuni secondi in più per l'aggiornamento
        Utils.CallDelayCoroutine(delegate()
        {
            Destroy(PolaroidTexture.mainTexture);
            PolaroidTexture.mainTexture = Utils.renderTextureTo2D(Utils.Compression.low, rTexture);
        }, 0.01f);

        // Fades alpha from the 0 set in TakePicture up to 1 over 1 s, then calls pictureShowed.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(PolaroidTexture.gameObject, 1f, 1f);
        tweenAlpha.eventReceiver = this.gameObject;
        tweenAlpha.callWhenFinished = "pictureShowed";
    }

    private void showPolaroid()
    {
        // The tween is kept in polaroidTween so DeletePicture can play it in reverse.
        polaroidTween = TweenPosition.Begin(Polaroid.gameObject, 1f, Vector3.zero);
        polaroidTween.animationCurve = TweenAnimations.rebound;
        polaroidTween.eventReceiver = this.gameObject;
        polaroidTween.callWhenFinished = "newCombineTextures";
    }

    private void SavePictureToDisk(bool share = false)
    {
        // Removes the DeletePicture back operation added when the photo appeared.
        Utils.RemoveLastNativeBackButtonOp();
        Buttons.SetActive(false);
        //Salvo l'immagine e la aggiungo alla lista del cloud

        string fileName;
        string thumbFile;
        string textureFile;

        // QR saves reuse the code's file name and car id; otherwise the name is timestamp + "i" +
        // user id, e.g. car 7 gives "7_<timestamp>i<user id>_thumb.png" under Cloud.carsPath.
        if (qrCodeScanned)
        {
            fileName = qrFileName;
            thumbFile = Cloud.carsPath + Utils.separator + qrCarName + "_" + fileName + "_thumb.png";
            textureFile = Cloud.carsPath + Utils.separator + qrCarName + "_" + fileName + "_texture.png";
            FlurryEvents.Instance.CarCustomizations(qrCarName, share);
        }
        else
        {
            fileName = Utils.getTimestamp() + "i" + User.getUserId();
            thumbFile = Cloud.carsPath + Utils.separator + carToSpawn + "_" + fileName + "_thumb.png";
            textureFile = Cloud.carsPath + Utils.separator + carToSpawn + "_" + fileName + "_texture.png";
            FlurryEvents.Instance.CarCustomizations(carToSpawn, share);
        }

        Destroy(thumbTexture);
        thumbTexture = Utils.renderTextureTo2D(Utils.Compression.none, rTexture);
        // File writing waits until the wait panel is actually showing.
        WaitPanel.Instance.onShowModal += () =>
        {
            Utils.StartCoroutine(finalizeSave(thumbFile, textureFile, fileName, share));
        };
        WaitPanel.Instance.ShowModal();
    }

    /// <summary>
    /// Writes both PNGs, registers the car with Cloud, then animates the polaroid off the screen,
    /// either directly or after the share sequence.
    /// </summary>
    IEnumerator finalizeSave(string thumbFile, string textureFile, string fileName, bool share)
    {
        //Do in ogni caso
        yield return new WaitForSeconds(0.05f);
        Utils.WriteAllBytes(thumbFile, thumbTexture.EncodeToPNG());
        Utils.WriteAllBytes(textureFile, newTexture.EncodeToPNG());
        // carToSpawn also holds the QR car id here, because elaborateQRCode sets it before a QR
        // save.
        CloudCar car = new CloudCar(carToSpawn, fileName, thumbFile, textureFile);
        car.IsNew = true;
        Cloud.Instance.addCar(car, true, !share);



        // Without sharing, the panel's close handler tweens the polaroid to -720 and then calls
        // pictureSaved.
        if (!share)
        {
            WaitPanel.Instance.onCloseModal += () =>
                {
                    //Animo la polaroid verso l'alto fuori schermo
                    Vector3 pos = Polaroid.transform.localPosition;
                    TweenPosition polaroidTween = TweenPosition.Begin(Polaroid.gameObject, 1f, new Vector3(pos.x, -TextureManager.initialPolaroidY, pos.z));
                    polaroidTween.eventReceiver = this.gameObject;
                    polaroidTween.callWhenFinished = "pictureSaved";
                };
            WaitPanel.Instance.CloseModal();
        }
        else
        {
            WaitPanel.Instance.CloseModal();
            // Share timeline: the sharing panel opens at 0.5 s and its show event calls shareCar;
            // it closes about 3 s later, and on close the polaroid leaves, the toast appears 0.5 s
            // after and the achievement 1 s after that.
            Utils.CallDelayCoroutine(delegate()
            {
                WaitPanel.Instance.onShowModal += () =>
                {
                    Cloud.Instance.shareCar(car);
                };
                WaitPanel.Instance.ShowModal("facebook.sharingCar");
                Utils.CallDelayCoroutine(delegate()
                {
                    WaitPanel.Instance.onCloseModal += () =>
                    {
                        //Animo la polaroid verso l'alto fuori schermo
                        Vector3 pos = Polaroid.transform.localPosition;
                        TweenPosition polaroidTween = TweenPosition.Begin(Polaroid.gameObject, 1f, new Vector3(pos.x, -TextureManager.initialPolaroidY, pos.z));
                        polaroidTween.eventReceiver = this.gameObject;
                        polaroidTween.callWhenFinished = "pictureSaved";
                        Utils.CallDelayCoroutine(delegate()
                        {
                            NotificationPanel.Instance.ShowToast("facebook.sharing.done", 1f);
                            Utils.CallDelayCoroutine(delegate()
                            {
                                AchievementManager.ShareCar();
                            }, 1f);
                        }, 0.5f);


                    };
                    WaitPanel.Instance.CloseModal();
                }, 3f);

            }, 0.5f);
        }
    }

    /// <summary>
    /// End of the save animation: it grants the achievement after 0.5 s, puts the polaroid back at
    /// +720 and returns to the camera panel.
    /// </summary>
    private void pictureSaved()
    {
        Utils.CallDelayCoroutine(delegate()
        {
            AchievementManager.CustomCarSaved();
        }, .5f);

        if (comingFromWWW)
        {
            comingFromWWW = false;
        }

        //Riposiziono la polaroid fuori dallo schermo
        Vector3 pos = Polaroid.transform.localPosition;
        Polaroid.transform.localPosition = new Vector3(pos.x, TextureManager.initialPolaroidY, pos.z);
        resetAnimation();
    }

    /// <summary>
    /// Shared end point for saving and for DeletePicture. The displayed car gets carUvMap back,
    /// while carRender keeps its last texture.
    /// </summary>
    private void resetAnimation()
    {
        PanelCamera.gameObject.SetActive(true);
        PanelPhoto.gameObject.SetActive(false);

        car.GetComponent<RaceSpecificAssets>().MainTexture = carUvMap;
        StartCoroutine(StartWebcam());
    }

    private void DeletePicture()
    {
        Buttons.SetActive(false);
        // Playing the stored drop tween in reverse lifts the polaroid back to its starting
        // position before the reset runs.
        polaroidTween.PlayReverse();
        polaroidTween.eventReceiver = this.gameObject;
        polaroidTween.callWhenFinished = "resetAnimation";
    }

    /// <summary>
    /// The photo buttons become usable only after the fade-in ends. A visible wait panel, as in the
    /// QR path, is closed 0.5 s later.
    /// </summary>
    private void pictureShowed()
    {
        Buttons.SetActive(true);
        PolaroidLoading.SetActive(false);
        if (WaitPanel.Instance.isVisible)
        {
            Utils.CallDelayCoroutine(delegate()
            {
                WaitPanel.Instance.CloseModal();
            }, .5f);
        }
    }

    /// <summary>
    /// Shows the raw webcam on CamTexture, growing it from zero to full size over 0.5 s, and turns
    /// both cameras off while scanning runs.
    /// </summary>
    public void scanQRCode()
    {
        // The back button cancels scanning; a successful read removes this operation in scanCheck.
        Utils.AddNativeBackButtonOp(() =>
        {
            StopScanning();
        }, false);
        SceneTitle.text = Translate.l("label.captureQRCode");
        qrCodeScanned = false;
        CamTexture.gameObject.SetActive(true);
        CamTexture.mainTexture = webcamTexture;
        CamTexture.transform.localScale = Vector3.zero;

        CarCamera.gameObject.SetActive(false);
        TextureCamera.gameObject.SetActive(false);

        TweenScale t = TweenScale.Begin(CamTexture.gameObject, 0.5f, new Vector3(1, 1, 1));
        t.eventReceiver = this.gameObject;
        t.callWhenFinished = "QRCodePanelReady";
    }

    /// <summary>
    /// Static flag read by the scanCheck failure callback to decide whether to try again.
    /// </summary>
    static bool scanning = false;

    private void QRCodePanelReady()
    {
        scanning = true;
        // The buffer is allocated once and sized from the webcam's actual resolution at that
        // moment, e.g. 640x480 gives 307200 pixels.
        if (image == null)
            image = new Color32[webcamTexture.width * webcamTexture.height];
        scanRoutine = StartCoroutine(scanCheck());
    }

    /// <summary>
    /// Stops the pending scan, pauses the webcam, and beeps if a code was found.
    /// resetPreQRCodeStatus then turns the cameras back on and restarts the webcam.
    /// </summary>
    private void StopScanning(bool found = false)
    {
        StopCoroutine(scanRoutine);
        StartCoroutine(PauseWebcam());
        if (found)
        {
            SoundManager.playFX(soundFX.fx_scannerBeep);
        }

        scanning = false;
        SceneTitle.text = Translate.l("label.captureTexture");
        resetPreQRCodeStatus();
        StartCoroutine(disableCamTexture(found));
    }

    Color32[] image;
    Coroutine scanRoutine;

    IEnumerator scanCheck()
    {
        yield return new WaitForEndOfFrame();
        // Takes one frame of pixels into the shared buffer and passes it to the decoder.
        webcamTexture.GetPixels32(image);
        IP.QRCodeWrapper.read(delegate(string data, string format)
        {
            // On success it removes the StopScanning back operation, stops scanning, and loads the
            // decoded text.
            Utils.RemoveLastNativeBackButtonOp();
            StopScanning(true);
            StartCoroutine(loadQRCode(data));
        }, delegate()
        {
            // On failure it queues another scan only while scanning is still true, so StopScanning
            // ends the loop.
            if (TextureManager.scanning)
            {
                scanRoutine = StartCoroutine(scanCheck());
            }
        }, image, webcamTexture.width, webcamTexture.height, TextureFormat.ARGB32);
    }

    IEnumerator loadQRCode(string str, bool fromWWW = false)
    {
        // WaitForSeconds(0) yields before checking, which puts off the work until a later frame.
        comingFromWWW = fromWWW;
        yield return new WaitForSeconds(0);
        // qrCodeScanned blocks a second load while one is running; every failure path resets it.
        if (!qrCodeScanned)
        {
            qrCodeScanned = true;
            WaitPanel.Instance.onClickCancel += () =>
            {
                resetPreQRCodeStatus();
            };
            WaitPanel.Instance.ShowModal();
            http.TestConnection(delegate(bool internet)
            {
                if (!internet)
                {
                    resetPreQRCodeStatus();
                    WaitPanel.Instance.CloseModal();
                    ModalPanel.Instance.ShowModal("modal.internetIsRequired", "!");
                }
                else
                {
                    // Three kinds of input are accepted: a code starting with "^OverVolt}" is
                    // parsed directly, a Cloud.wwwUrl link is first turned into its code by the
                    // server, and anything else is rejected.
                    if (str.StartsWith("^OverVolt}"))
                    {
                        elaborateQRCode(str);
                    }
                    else if (str.StartsWith(Cloud.wwwUrl))
                    {
                        // The short id is the URL with the Cloud.wwwUrl prefix removed; the code
                        // is read from the "qrcode" entry of the response content.
                        Server.revertShortUrl(str.Replace(Cloud.wwwUrl, ""), delegate(object response, string json, ResponsePackage resp)
                        {
                            if (resp.Error)
                            {
                                resetPreQRCodeStatus();
                                WaitPanel.Instance.CloseModal();
                                ModalPanel.Instance.ShowModal("qrcode.invalid", "!");
                            }
                            else
                            {
                                Dictionary<string, object> dict = (Dictionary<string, object>)resp.Content;
                                elaborateQRCode(dict["qrcode"].ToString());
                            }
                        }, delegate(WWW www, ResponsePackage response)
                        {
                            resetPreQRCodeStatus();
                            WaitPanel.Instance.CloseModal();
                            ModalPanel.Instance.ShowModal("qrcode.invalid", "!");
                        });
                    }
                    else
                    {
                        resetPreQRCodeStatus();
                        WaitPanel.Instance.CloseModal();
                        ModalPanel.Instance.ShowModal("qrcode.invalid", "!");
                    }
                }
            });
        }
    }

    private void resetPreQRCodeStatus()
    {
        CarCamera.gameObject.SetActive(true);
        TextureCamera.gameObject.SetActive(true);
        qrCodeScanned = false;
        StartCoroutine(StartWebcam());
    }

    private void elaborateQRCode(string qrcode)
    {
        // Splitting "^OverVolt}12}myCar}<url>" on '}' gives four parts: a prefix, car id 12, file
        // name "myCar" and the image URL. A URL that itself contains '}' gives more than four
        // parts and is rejected.
        string[] vars = qrcode.ToString().Split(new char[] { '}' });
        if (String.IsNullOrEmpty(qrcode) || vars.Length != 4 || !int.TryParse(vars[1], out qrCarName) || !isPlainFileName(vars[2]))
        {
            qrCodeScanned = false;
            WaitPanel.Instance.CloseModal();
            ModalPanel.Instance.ShowModal("qrcode.invalid", "!");
        }
        else
        {
            FlurryEvents.Instance.CameraEditorPage(qrCarName, true);
            qrFileName = vars[2];
            string url = vars[3];
            // The car in the code must be owned before anything is downloaded.
            if (!User.isCarOwned(qrCarName))
            {
                qrCodeScanned = false;
                WaitPanel.Instance.CloseModal();
                ModalPanel.Instance.ShowModal("qrcode.carNotOwned", "!");
            }
            else
            {
                StartCoroutine(Utils.fetchImageFromUrl(url, delegate(Texture2D texture)
                {
                    if (texture != null)
                    {
                        // After a successful download the scene switches to the QR car, both
                        // copies get default textures again, and the downloaded image becomes
                        // newTexture on carRender.
                        TextureManager.carToSpawn = qrCarName;
                        spawnCar();
                        setDefaultTexture();

                        Destroy(newTexture);
                        newTexture = texture;
                        carRender.GetComponent<RaceSpecificAssets>().MainTexture = texture;

                        StartCoroutine(processQRCode());
                    }
                    else
                    {
                        WaitPanel.Instance.CloseModal();
                        // A null texture means the download failed, which is reported as a code
                        // that is no longer valid.
                        ModalPanel.Instance.ShowModal("qrcode.noMoreValid", "!");
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Rejects characters the platform forbids in file names, and both slash kinds explicitly, so
    /// the QR file name cannot leave Cloud.carsPath when file paths are built.
    /// </summary>
    private static bool isPlainFileName(string name)
    {
        return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name.IndexOfAny(new char[] { '/', '\\' }) < 0;
    }

    /// <summary>
    /// QR version of the photo flow: the texture already exists, so the polaroid snapshot is taken
    /// straight from rTexture instead of waiting for a tween.
    /// </summary>
    private IEnumerator processQRCode()
    {
        Utils.AddNativeBackButtonOp(DeletePicture, false);
        PanelCamera.gameObject.SetActive(false);
        PanelPhoto.gameObject.SetActive(true);
        // Waits one end of frame so CarCamera renders the respawned carRender with its downloaded
        // texture before rTexture is read.
        yield return new WaitForEndOfFrame();
        Destroy(PolaroidTexture.mainTexture);
        PolaroidTexture.mainTexture = Utils.renderTextureTo2D(Utils.Compression.low, rTexture);
        PolaroidTexture.alpha = 0f;
        yield return new WaitForEndOfFrame();
        polaroidTween = TweenPosition.Begin(Polaroid.gameObject, 1f, Vector3.zero);
        polaroidTween.animationCurve = TweenAnimations.rebound;
        TweenAlpha tweenAlpha = TweenAlpha.Begin(PolaroidTexture.gameObject, 1f, 1f);
        tweenAlpha.eventReceiver = this.gameObject;
        tweenAlpha.callWhenFinished = "pictureShowed";

        // The wait panel is closed here; pictureShowed closes it again after 0.5 s only if it is
        // still visible.
        WaitPanel.Instance.CloseModal();
    }

    private IEnumerator disableCamTexture(bool codeScanned)
    {
        // Shrinks the preview over 0.5 s, then clears and hides it once the shrink has finished.
        float wait = 0.5f;
        TweenScale.Begin(CamTexture.gameObject, wait, Vector3.zero);
        yield return new WaitForSeconds(wait);
        CamTexture.mainTexture = null;
        CamTexture.gameObject.SetActive(false);
        Destroy(rTextureWebcamCrop);
    }

    private void BackToMenu()
    {
        FlurryEvents.Instance.askToBuyRejected();
        WaitPanel.Instance.ShowModal();
        // Stops the webcam and tells the shop menu to open the current car in edit mode, then
        // changes scene.
        StartCoroutine(StopWebcam());

        PanelShopManager.startCarId = TextureManager.carToSpawn;
        PanelShopManager.loadInEditMode = true;
        TransitionMenu.setPanel(3, TransitionMenu.align.bottom);
        ScenesManager.Instance.smoothChangingSceneTo(ScenesManager.Scene.menu);
    }

    /// <summary>
    /// Sends the on-screen back button through the same Utils handler as the device back button.
    /// </summary>
    public void BackButton()
    {
        Utils.onNativeBackButton();
    }
}
