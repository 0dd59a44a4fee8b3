/*
 * Drives the menu scene's panel navigation. Panels are filed by order in three sorted
 * dictionaries, one per alignment group (center, top, bottom). Moving between panels slides the
 * old and new panel by one view size while two background textures cross-fade. moveTo records the
 * target and calls animate, which resolves the panel through actualizePanel, places it off-screen
 * in initAnimation and tweens both panels in runAnimation; isMoving blocks new moves until the
 * incoming panel's tween finishes. Static fields outlive each instance, so setPanel can request a
 * panel that Awake and Start later show at once without sliding. TransitionMenuPanel starts each
 * panel fully transparent until it is snapped or faded in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (UIPanel))]
public class TransitionMenuPanel : MonoBehaviour
{
    /// <summary>
    /// Key into the dictionary for this panel's group. Two panels with the same order in one group
    /// make Awake's Add throw an ArgumentException.
    /// </summary>
    public int order;
    public TransitionMenu.align alignment;
    /// <summary>
    /// Guards disableAnchorsOnChildren so the anchor stripping runs at most once per panel
    /// instance.
    /// </summary>
    private bool disabledAnchors;

    private void Awake()
    {
        // Panels begin invisible. refresh or the position tweens raise alpha to 1 when a panel
        // becomes current.
        GetComponent<UIPanel>().alpha = 0.0f;
    }

    /// <summary>
    /// Clears the NGUI anchor of every anchored descendant rect by passing a null target, so those
    /// rects keep their current layout. GetComponentsInChildren also returns this object's own
    /// rect, which is excluded so the panel root keeps its anchor. Without includeInactive, rects
    /// under inactive children are skipped and keep their anchors.
    /// </summary>
    public void disableAnchorsOnChildren()
    {
        if (disabledAnchors)
            return;
        disabledAnchors = true;
        foreach (UIRect rect in gameObject.transform.GetComponentsInChildren<UIRect>())
        {
            if (rect.gameObject != gameObject && rect.isAnchored)
                rect.SetAnchor(null, 0, 0, 0, 0);
        }
    }

    public override string ToString()
    {
        return "TransitionMenuPanel order:" + order + " alignment:" + alignment;
    }
}

public class TransitionMenu : SceneSingleton<TransitionMenu>
{
    /// <summary>
    /// Static, so the push-notification prompt in Update is queued at most once per app session
    /// rather than once per menu load.
    /// </summary>
    private static bool firstUpdate = true;
    /// <summary>
    /// fullColor leaves the background untinted. darkColor halves each RGB channel and is the tint
    /// backgrounds settle to once a panel has appeared.
    /// </summary>
    public static Color fullColor = new Color(1f, 1f, 1f);
    public static Color darkColor = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Static navigation target written by setPanel. It outlives this instance, so a menu loaded
    /// later can open directly on the requested panel instead of the default.
    /// </summary>
    private static int futureScene = 0;
    private static TransitionMenu.align futureAlignment = TransitionMenu.align.center;
    private static bool fromOtherScene = false;
    /// <summary>
    /// World chosen by the player. getCurrentBackgroundTexture maps it to the level and loading
    /// backgrounds.
    /// </summary>
    private static int currentWorld = 0;
    private static int currentLevel = 0;
    /// <summary>
    /// actualizePanel looks up currentScene in the dictionary that matches currentAlignment. An
    /// order missing from that dictionary throws KeyNotFoundException.
    /// </summary>
    private SortedDictionary<int, TransitionMenuPanel> top = new SortedDictionary<int, TransitionMenuPanel>();
    private SortedDictionary<int, TransitionMenuPanel> center = new SortedDictionary<int, TransitionMenuPanel>();
    private SortedDictionary<int, TransitionMenuPanel> bottom = new SortedDictionary<int, TransitionMenuPanel>();
    /// <summary>
    /// Tween durations in seconds: the panel slide, the panel fade and the background cross-fade.
    /// </summary>
    public float moveDuration = 0.5f;
    public float alphaDuration = 0.1f;
    public float alphaBackgroundDuration = 0.5f;
    public TransitionMenuPanel PanelSplash;
    public TransitionMenuPanel PanelWorld;
    public TransitionMenuPanel PanelLevel;
    public TransitionMenuPanel PanelShop;
    public TransitionMenuPanel PanelLoading;
    public TransitionMenuPanel PanelCredits;
    public TransitionMenuPanel PanelCustomization;
    public TransitionMenuPanel PanelOptions;
    public TransitionMenuPanel PanelMPMain;
    public TransitionMenuPanel PanelMPStats;
    public TransitionMenuPanel PanelMPRanking;
    public TransitionMenuPanel PanelFBFriends;
    public UITexture externalLogo;
    public GameObject splashUserMoney;
    /// <summary>
    /// getCurrentBackgroundTexture reads indices 0 to 5, so this list needs at least six entries.
    /// </summary>
    public List<Texture2D> backgrounds;
    public List<Texture2D> levelImages;
    public List<Texture2D> bossImages;
    /// <summary>
    /// Set by initAnimation and read by runAnimation. The two switches place and then move the new
    /// panel in opposite directions.
    /// </summary>
    private TransitionMenu.transition currentScroll;
    private UITexture currentBackground;
    private TransitionMenuPanel currentPanel;
    private int currentScene;
    private TransitionMenu.align currentAlignment;
    private UITexture previousBackground;
    private TransitionMenuPanel previousPanel;
    /// <summary>
    /// Target recorded by moveTo. actualizePanel copies it into currentScene and currentAlignment
    /// unless the static future target is requested.
    /// </summary>
    private int nextScene;
    private TransitionMenu.align nextAlignment;
    /// <summary>
    /// True from moveTo until onCurrentPanelAnimationFinished. While it is set, moveTo ignores
    /// further requests.
    /// </summary>
    private bool isMoving;
    /// <summary>
    /// Makes Awake and Start use the static future panel and skip the fade-in. Start clears it,
    /// together with fromOtherScene, after one use.
    /// </summary>
    private static bool nextFromFuture = false;
    private static bool animateUnlockedLevel = false;
    private static int animateUnlockedWorld = -1;

    /// <summary>
    /// Raised by runAnimation with the new panel as soon as the slide tweens start, not when they
    /// end.
    /// </summary>
    public static event System.Action<TransitionMenuPanel> onChangePanel;

    /// <summary>
    /// Raised by onCurrentPanelAnimationFinished once the incoming panel's slide completes.
    /// </summary>
    public event System.Action animationFinishedCallback;

    public static int CurrentWorld
    {
        get
        {
            return currentWorld;
        }

        set
        {
            currentWorld = value;
        }
    }

    public static int CurrentLevel
    {
        get
        {
            return currentLevel;
        }

        set
        {
            currentLevel = value;
        }
    }

    public static bool AnimateUnlockedLevel
    {
        get
        {
            return animateUnlockedLevel;
        }

        set
        {
            animateUnlockedLevel = value;
        }
    }

    public static int AnimateUnlockedWorld
    {
        get
        {
            return animateUnlockedWorld;
        }

        set
        {
            animateUnlockedWorld = value;
        }
    }

    /// <summary>
    /// Stores the requested panel statically so the next menu to load opens on it. If a menu
    /// instance already exists, it switches at once by resolving the future target and running
    /// refresh(true), so no slide plays. fromOtherScene makes the next Start skip registering the
    /// exit handler for the back button.
    /// </summary>
    public static void setPanel(int order, TransitionMenu.align alignment)
    {
        futureScene = order;
        futureAlignment = alignment;
        fromOtherScene = true;
        nextFromFuture = true;
        if (SceneSingleton<TransitionMenu>.IsInstanced())
        {
            TransitionMenu instance = SceneSingleton<TransitionMenu>.Instance;
            instance.actualizePanel(true);
            instance.StartCoroutine(instance.refresh(true));
            return;
        }
    }

    public static bool isNextFromFuture()
    {
        return nextFromFuture;
    }

    /// <summary>
    /// Ignores the request while a slide is running or when p is already current. Otherwise it
    /// records p's order and alignment as the target and starts the slide. It returns the singleton
    /// instance.
    /// </summary>
    public TransitionMenu moveTo(TransitionMenuPanel p)
    {
        if (!isMoving && p != currentPanel)
        {
            isMoving = true;
            nextScene = p.order;
            nextAlignment = p.alignment;
            if (SceneSingleton<TransitionMenu>.Instance != null)
                this.animate(false);
        }
        return SceneSingleton<TransitionMenu>.Instance;
    }

    protected override void Awake()
    {
        // Outside the menu scene the object destroys itself, and base.Awake and all the
        // registration below never run.
        if (ScenesManager.Instance.getCurrentScene() != ScenesManager.Scene.menu)
        {
            Debug.LogError("Transition Menu Must be initialized only in menu!");
            Destroy(gameObject);
        }
        else
        {
            base.Awake();
            PrefabSingleton<SoundManager>.Instance.playMusic(soundTrack.soundtrack_int);
            externalLogo.gameObject.SetActive(true);
            // moveTo looks a panel up in the dictionary named by its own alignment field. Each
            // panel's alignment must therefore match the group it is added to here.
            center.Add(PanelCustomization.order, PanelCustomization);
            center.Add(PanelSplash.order, PanelSplash);
            center.Add(PanelWorld.order, PanelWorld);
            center.Add(PanelLevel.order, PanelLevel);
            center.Add(PanelLoading.order, PanelLoading);
            top.Add(PanelOptions.order, PanelOptions);
            top.Add(PanelCredits.order, PanelCredits);
            bottom.Add(PanelShop.order, PanelShop);
            bottom.Add(PanelMPMain.order, PanelMPMain);
            bottom.Add(PanelMPStats.order, PanelMPStats);
            bottom.Add(PanelMPRanking.order, PanelMPRanking);
            bottom.Add(PanelFBFriends.order, PanelFBFriends);
            // The default first panel is order 1 in the center group. It is used when no future
            // panel was requested.
            this.nextScene = 1;
            this.nextAlignment = TransitionMenu.align.center;
            // currentPanel must be resolved before getCurrentBackgroundTexture is called below,
            // because that method picks the texture from it.
            actualizePanel(nextFromFuture);
            // FindChild searches only direct children, so both background objects must sit
            // directly under this object with these exact names. A missing one yields null, and
            // the GetComponent call then throws.
            this.previousBackground = gameObject.transform.FindChild("BackgroundPrevious").GetComponent<UITexture>();
            this.previousBackground.gameObject.SetActive(false);
            this.currentBackground = gameObject.transform.FindChild("BackgroundCurrent").GetComponent<UITexture>();
            this.currentBackground.mainTexture = getCurrentBackgroundTexture();
            this.currentBackground.gameObject.SetActive(true);
            this.currentBackground.color = fullColor;
            NotificationsManager.InitNotification();
        }
    }

    private void Start()
    {
        // The shop panel starts hidden. refresh reactivates currentPanel, so the shop still
        // appears when it is the requested future panel.
        this.PanelShop.gameObject.SetActive(false);
        // Snaps the current panel in when arriving with a future panel; otherwise it fades the
        // panel in.
        StartCoroutine(this.refresh(nextFromFuture));
        // The exit handler for the native back button is registered only when the menu was not
        // opened through setPanel.
        if (!fromOtherScene)
        {
            Utils.InitNativeBackButton();
            Utils.AddNativeBackButtonOp(SceneSingleton<MenuButtons>.Instance.Exit, false);
        }
        // The future-panel flags are one-shot. Later animations in this scene use nextScene and
        // nextAlignment.
        TransitionMenu.fromOtherScene = false;
        TransitionMenu.nextFromFuture = false;
    }

    private void Update()
    {
        // Runs only while the static flag is still set and only on the client's first run.
        if (!TransitionMenu.firstUpdate || !Client.firstRun)
            return;
        TransitionMenu.firstUpdate = false;
        Utils.CallDelayCoroutine(() =>
        {
            // Half a second later this queues a push-notification modal and consumes the queue.
            // The modal's second callback disables notifications; the first does nothing.
            new QueueModalPanel("modal.enablePushNotification", () => {}, () => NotificationsManager.DisableNotifications(null), true, false);
            QueueModalPanel.ConsumeQueue();
        }, 0.5f, this);
    }

    /// <summary>
    /// Moves the current panel into previousPanel, then resolves the new one from either the static
    /// future target or nextScene and nextAlignment. For example, nextScene 2 with align.top picks
    /// top[2]. An alignment value outside the three cases leaves currentPanel unchanged.
    /// </summary>
    private void actualizePanel(bool fromFuture = false)
    {
        if (fromFuture)
        {
            this.currentScene = TransitionMenu.futureScene;
            this.currentAlignment = TransitionMenu.futureAlignment;
        }
        else
        {
            this.currentScene = this.nextScene;
            this.currentAlignment = this.nextAlignment;
        }
        this.previousPanel = this.currentPanel;
        switch (this.currentAlignment)
        {
            case TransitionMenu.align.center:
                this.currentPanel = this.center[this.currentScene];
                break;
            case TransitionMenu.align.top:
                this.currentPanel = this.top[this.currentScene];
                break;
            case TransitionMenu.align.bottom:
                this.currentPanel = this.bottom[this.currentScene];
                break;
        }
    }

    /// <summary>
    /// Shows currentPanel at the origin without sliding. It first hides the previous panel and
    /// background. With fromFuture it snaps to full alpha, darkens the background and removes the
    /// logo. Otherwise it waits 0.25 s, then tweens the background to darkColor and the panel from
    /// 0 to full alpha over twice alphaDuration, removing the logo when the panel fade ends.
    /// </summary>
    public IEnumerator refresh(bool fromFuture = false)
    {
        if (this.previousBackground != null)
            this.previousBackground.gameObject.SetActive(false);
        if (this.previousPanel != null)
            this.previousPanel.gameObject.SetActive(false);
        this.setCurrentPanelPosition(0.0f, 0.0f, 0.0f);
        this.currentPanel.gameObject.SetActive(true);
        if (fromFuture)
        {
            this.currentPanel.GetComponent<UIPanel>().alpha = 1f;
            this.setBackgroundHalfColor();
            destroyExternalLogo();
            // The yield makes the shop activation run on a later frame, not inside the call that
            // started this coroutine.
            yield return new WaitForSeconds(0.0f);
            if (this.currentPanel == PanelShop)
            {
                SceneSingleton<ShopManager>.Instance.Activate();
                // getPreviousPanel reports the level panel while the shop is open, even though the
                // shop was opened directly.
                this.previousPanel = PanelLevel;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.25f);
            TweenColor tweenColor = TweenColor.Begin(currentBackground.gameObject, this.alphaDuration * 2f, darkColor);
            // Once the color tween ends, darkColor is written to both background layers.
            tweenColor.onFinished.Add(new EventDelegate(new EventDelegate.Callback(this.setBackgroundHalfColor)));
            this.currentPanel.GetComponent<UIPanel>().alpha = 0.0f;
            TweenAlpha tweenAlpha = TweenAlpha.Begin(currentPanel.gameObject, this.alphaDuration * 2f, 1f);
            tweenAlpha.onFinished.Add(new EventDelegate(new EventDelegate.Callback(this.destroyExternalLogo)));
        }
    }

    /// <summary>
    /// The logo is shown in Awake and removed the first time a panel finishes appearing. Destroyed
    /// Unity objects compare equal to null, so later calls do nothing.
    /// </summary>
    private void destroyExternalLogo()
    {
        if (this.externalLogo != null)
            GameObject.Destroy(externalLogo.gameObject);
    }

    private void setBackgroundHalfColor()
    {
        this.previousBackground.color = darkColor;
        this.currentBackground.color = darkColor;
    }

    /// <summary>
    /// Runs the full slide: Utils.DiscardNativeBackButton, then resolving the new panel, placing it
    /// off-screen and starting the tweens. onCurrentPanelAnimationFinished calls
    /// InitNativeBackButton again unless a wait panel is visible.
    /// </summary>
    public void animate(bool fromFuture = false)
    {
        Utils.DiscardNativeBackButton();
        this.actualizePanel(fromFuture);
        this.initAnimation();
        this.runAnimation();
    }

    /// <summary>
    /// Chooses the scroll direction from the previous and current alignments. Within one group, an
    /// equal or higher order scrolls forward and a lower one scrolls backward. Center to top
    /// scrolls up and center to bottom scrolls down. Top to any other group scrolls down, and
    /// bottom to any other group scrolls up. previousPanel must be non-null here, which holds once
    /// actualizePanel has run at least twice.
    /// </summary>
    private void initAnimation()
    {
        this.initBackgroundAnimation();
        if (this.previousPanel.alignment == TransitionMenu.align.center)
        {
            if (this.currentPanel.alignment == TransitionMenu.align.center)
            {
                if (this.previousPanel.order <= this.currentPanel.order)
                    this.currentScroll = TransitionMenu.transition.scrollForward;
                else
                    this.currentScroll = TransitionMenu.transition.scrollBackward;
            }
            else if (this.currentPanel.alignment == TransitionMenu.align.top)
                this.currentScroll = TransitionMenu.transition.scrollUp;
            else if (this.currentPanel.alignment == TransitionMenu.align.bottom)
                this.currentScroll = TransitionMenu.transition.scrollDown;
        }
        else if (this.previousPanel.alignment == TransitionMenu.align.top)
        {
            if (this.currentPanel.alignment == TransitionMenu.align.center)
                this.currentScroll = TransitionMenu.transition.scrollDown;
            else if (this.currentPanel.alignment == TransitionMenu.align.top)
            {
                if (this.previousPanel.order <= this.currentPanel.order)
                    this.currentScroll = TransitionMenu.transition.scrollForward;
                else
                    this.currentScroll = TransitionMenu.transition.scrollBackward;
            }
            else if (this.currentPanel.alignment == TransitionMenu.align.bottom)
                this.currentScroll = TransitionMenu.transition.scrollDown;
        }
        else if (this.previousPanel.alignment == TransitionMenu.align.bottom)
        {
            if (this.currentPanel.alignment == TransitionMenu.align.center)
                this.currentScroll = TransitionMenu.transition.scrollUp;
            else if (this.currentPanel.alignment == TransitionMenu.align.top)
                this.currentScroll = TransitionMenu.transition.scrollUp;
            else if (this.currentPanel.alignment == TransitionMenu.align.bottom)
            {
                if (this.previousPanel.order <= this.currentPanel.order)
                    this.currentScroll = TransitionMenu.transition.scrollForward;
                else
                    this.currentScroll = TransitionMenu.transition.scrollBackward;
            }
        }
        this.currentPanel.gameObject.SetActive(true);
        this.setPreviousPanelPosition(0.0f, 0.0f, 0.0f);
        Vector2 viewSize = this.currentPanel.GetComponent<UIPanel>().GetViewSize();
        // For example, with scrollForward on a view 1280 wide, the new panel starts at x = 1280.
        // runAnimation then moves it by -1280 to 0 while the old panel goes from 0 to -1280.
        switch (this.currentScroll)
        {
            case TransitionMenu.transition.scrollBackward:
                this.setCurrentPanelPosition(-viewSize.x, 0.0f, 0.0f);
                break;
            case TransitionMenu.transition.scrollForward:
                this.setCurrentPanelPosition(viewSize.x, 0.0f, 0.0f);
                break;
            case TransitionMenu.transition.scrollUp:
                this.setCurrentPanelPosition(0.0f, viewSize.y, 0.0f);
                break;
            case TransitionMenu.transition.scrollDown:
                this.setCurrentPanelPosition(0.0f, -viewSize.y, 0.0f);
                break;
        }
    }

    /// <summary>
    /// The outgoing texture is copied to the previous layer at full alpha, and the incoming one
    /// goes on the current layer at zero alpha, ready for the cross-fade. For the shop the incoming
    /// texture is null.
    /// </summary>
    private void initBackgroundAnimation()
    {
        this.previousBackground.mainTexture = this.currentBackground.mainTexture;
        this.previousBackground.alpha = 1f;
        this.previousBackground.gameObject.SetActive(true);
        this.currentBackground.mainTexture = getCurrentBackgroundTexture();
        this.currentBackground.alpha = 0f;
    }

    /// <summary>
    /// Moves both panels one view size in the chosen direction, starting from their current local
    /// positions. The new panel lands at the origin because the same view size is used to place it
    /// and to move it. onChangePanel is then raised immediately.
    /// </summary>
    private void runAnimation()
    {
        this.runBackgroundAnimation();
        SoundManager.playFX(soundFX.fx_woosh, 1f);
        Vector3 previousViewSize = this.previousPanel.GetComponent<UIPanel>().GetViewSize();
        Vector3 currentViewSize = this.currentPanel.GetComponent<UIPanel>().GetViewSize();
        Vector3 previousPosition = this.previousPanel.gameObject.transform.localPosition;
        Vector3 currentPosition = this.currentPanel.gameObject.transform.localPosition;
        switch (this.currentScroll)
        {
            case TransitionMenu.transition.scrollForward:
                this.tweenPositionPreviousPanel(previousPosition.x - previousViewSize.x, previousPosition.y, previousPosition.z);
                this.tweenPositionCurrentPanel(currentPosition.x - currentViewSize.x, currentPosition.y, currentPosition.z);
                break;
            case TransitionMenu.transition.scrollBackward:
                this.tweenPositionPreviousPanel(previousPosition.x + previousViewSize.x, previousPosition.y, previousPosition.z);
                this.tweenPositionCurrentPanel(currentPosition.x + currentViewSize.x, currentPosition.y, currentPosition.z);
                break;
            case TransitionMenu.transition.scrollUp:
                this.tweenPositionPreviousPanel(previousPosition.x, previousPosition.y - previousViewSize.y, previousPosition.z);
                this.tweenPositionCurrentPanel(currentPosition.x, currentPosition.y - currentViewSize.y, currentPosition.z);
                break;
            case TransitionMenu.transition.scrollDown:
                this.tweenPositionPreviousPanel(previousPosition.x, previousPosition.y + previousViewSize.y, previousPosition.z);
                this.tweenPositionCurrentPanel(currentPosition.x, currentPosition.y + currentViewSize.y, currentPosition.z);
                break;
        }
        if (TransitionMenu.onChangePanel == null)
            return;
        TransitionMenu.onChangePanel(currentPanel);
    }

    /// <summary>
    /// Cross-fades the old background to 0 and the new one to 1 over alphaBackgroundDuration, while
    /// the panels slide.
    /// </summary>
    private void runBackgroundAnimation()
    {
        TweenAlpha.Begin(previousBackground.gameObject, this.alphaBackgroundDuration, 0.0f);
        TweenAlpha.Begin(currentBackground.gameObject, this.alphaBackgroundDuration, 1f);
    }

    private void setCurrentPanelPosition(float x, float y, float z)
    {
        this.currentPanel.transform.localPosition = new Vector3(x, y, z);
    }

    private void setPreviousPanelPosition(float x, float y, float z)
    {
        this.previousPanel.transform.localPosition = new Vector3(x, y, z);
    }

    /// <summary>
    /// The old panel jumps to full alpha, fades out over alphaDuration and slides for moveDuration
    /// on the rebound curve. onFinished is cleared first, so that if Begin returns a tween already
    /// on the object, handlers from earlier slides do not fire again.
    /// </summary>
    private void tweenPositionPreviousPanel(float x, float y, float z)
    {
        previousPanel.GetComponent<UIPanel>().alpha = 1f;
        TweenAlpha.Begin(previousPanel.gameObject, this.alphaDuration, 0.0f);
        TweenPosition tweenPosition = TweenPosition.Begin(previousPanel.gameObject, this.moveDuration, new Vector3(x, y, z));
        tweenPosition.animationCurve = TweenAnimations.rebound;
        tweenPosition.onFinished.Clear();
        tweenPosition.onFinished.Add(new EventDelegate(new EventDelegate.Callback(this.onPreviousPanelAnimationFinished)));
    }

    /// <summary>
    /// Mirrors the previous-panel tween but fades to full alpha, so the incoming panel stays
    /// opaque. Its finish handler ends the move.
    /// </summary>
    private void tweenPositionCurrentPanel(float x, float y, float z)
    {
        currentPanel.GetComponent<UIPanel>().alpha = 1f;
        TweenAlpha.Begin(currentPanel.gameObject, this.alphaDuration, 1f);
        TweenPosition tweenPosition = TweenPosition.Begin(currentPanel.gameObject, this.moveDuration, new Vector3(x, y, z));
        tweenPosition.animationCurve = TweenAnimations.rebound;
        tweenPosition.onFinished.Clear();
        tweenPosition.onFinished.Add(new EventDelegate(new EventDelegate.Callback(this.onCurrentPanelAnimationFinished)));
    }

    /// <summary>
    /// Hides the old panel and background layer after the slide. With the default values, the 0.5 s
    /// background fade ends together with the 0.5 s slide.
    /// </summary>
    private void onPreviousPanelAnimationFinished()
    {
        this.previousPanel.gameObject.SetActive(false);
        this.previousBackground.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears isMoving so moveTo accepts the next request. Back-button handling is restored only
    /// while no wait panel is showing.
    /// </summary>
    private void onCurrentPanelAnimationFinished()
    {
        this.isMoving = false;
        if (!WaitPanel.Instance.isVisible)
            Utils.InitNativeBackButton();
        if (this.animationFinishedCallback == null)
            return;
        this.animationFinishedCallback();
    }

    public TransitionMenuPanel getCurrentPanel()
    {
        return this.currentPanel;
    }

    public TransitionMenuPanel getPreviousPanel()
    {
        return this.previousPanel;
    }

    /// <summary>
    /// Maps currentPanel to a background: splash 0, world 1, the three multiplayer panels 5, shop
    /// none, and any other panel 0. Level and loading depend on the world: world 2 uses 3, world 3
    /// uses 4, and world 1 or any other world uses 2. For example, CurrentWorld 0, its initial
    /// static value, falls to the default and uses index 2.
    /// </summary>
    private Texture2D getCurrentBackgroundTexture()
    {
        if (this.currentPanel == PanelSplash)
            return this.backgrounds[0];
        if (this.currentPanel == PanelWorld)
            return this.backgrounds[1];
        if (this.currentPanel == PanelMPMain || this.currentPanel == PanelMPStats || this.currentPanel == PanelMPRanking)
            return this.backgrounds[5];
        if (this.currentPanel == PanelShop)
            return null;
        if (this.currentPanel == PanelLevel || this.currentPanel == PanelLoading)
        {
            switch (TransitionMenu.CurrentWorld)
            {
                case 1:
                default:
                    return this.backgrounds[2];
                case 2:
                    return this.backgrounds[3];
                case 3:
                    return this.backgrounds[4];
            }
        }
        else
            return this.backgrounds[0];
    }

    public enum align
    {
        center = 0,
        top = 1,
        bottom = -1,
    }

    /// <summary>
    /// scrollNone is the default value of currentScroll. initAnimation never assigns it, and
    /// neither position switch has a case for it.
    /// </summary>
    public enum transition
    {
        scrollNone,
        scrollUp,
        scrollDown,
        scrollBackward,
        scrollForward,
    }
}
