/*
 * Drives a single shared achievement panel. Show is given either one achievement or none, in which
 * case it uses the second category. It fills the left side with that achievement's reward and the
 * right side with a grid of rows for every achievement of the same category, unlocked ones first.
 * The arrow handlers cycle through AchievementManager's category list, fading the content out,
 * rebuilding it and fading it back in. Show pushes a native back-button operation that calls
 * Close. Close fades the panel out, then deactivates it, fires OnClose and destroys it; OnDestroy
 * clears the static instance so the next access loads a fresh prefab.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using IP;
using System.Linq;

// ===========================================================================
//
// ACHIEVEMENT PANEL
//
// ===========================================================================
// This class control the flow of data for the UI & logic
// at the right hand of the UI
// ===========================================================================

[RequireComponent (typeof(UIPanel))]
public class AchievementPanelPref : FinderBaseClass {

	#region VAR
    #region CONSTANTS

	/// <summary>
	/// Duration in seconds of every fade in this class.
	/// </summary>
	private const float _time = .3f;
    
	#endregion

	#region STATIC

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; while null, the Instance getter loads and parents a
	/// new panel.
	/// </summary>
	private static AchievementPanelPref _instance = null;
    
	#endregion
    
    public GameObject rowPrefab;
    public Action OnClose;
    public RenderToTexture renderManager;
    
    /// <summary>
    /// Subscribers are dropped in OnDisable, so listeners must subscribe again after each time the
    /// panel is shown.
    /// </summary>
    public event Action<Achievement> onClickAchievement;

    /// <summary>
    /// Assigned in Start and handed back to callers by Show.
    /// </summary>
    protected GameObject container;
    
	private bool _initialized = false;
	/// <summary>
	/// Index into AchievementManager.AchievementsCats, or -1 when a category name is not found.
	/// From -1 the right arrow gives (−1+1) % Count = 0, and the left arrow gives −2, which wraps
	/// to Count−1.
	/// </summary>
	private int _currentCatIndex = -1;

    private UIGrid _grid;
    private UIScrollView _scroll;

	#endregion
    
    #region PUBLIC METHODS

	/// <summary>
	/// Loads the panel prefab from Resources, parents it under the first UICamera found and resets
	/// its local position and scale.
	/// </summary>
	public static AchievementPanelPref Instance {
		get {
			if (_instance == null) {
				UICamera cam = FindObjectOfType<UICamera>();
				GameObject go = Instantiate(Resources.Load("Prefabs/GUI/AchievementPanel")) as GameObject;
                go.transform.parent = cam.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
				_instance = go.GetComponent<AchievementPanelPref>();
			}
			
			return _instance;
		}
	}

    /// <summary>
    /// Reads the field rather than Instance, so asking whether the panel is open never creates one.
    /// </summary>
    public static bool isOpened () {
        if (_instance == null) {
            return false;
        }
        return Instance.gameObject.activeSelf;
    }
    
    /// <summary>
    /// Prepares the panel to show a specific Achievement data or the data of the second category
    /// </summary>
    /// <param name="a">the achievemenet to show data, if null will show
    /// the last unlocked (or first locked) achievement of the second category</param>
    /// <returns>returns container where the panel is loaded, used for downloadable content</returns>
    public virtual GameObject Show (Achievement a = null) {
        // In the race scene the native back button is initialised here; the pushed closure
        // discards it again after closing.
        if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene) {
            Utils.InitNativeBackButton();
        }
        // Over the shop or splash menu panels, global animation is switched off while this panel
        // is open, and the back-button closure switches it back on.
        if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu) {
            if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelShop
                    || SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelSplash) {
                Client.GlobalActiveAnim = false;
            }
        }
        Utils.AddNativeBackButtonOp(delegate () {
            Close();
            if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu) {
                if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelShop
                        || SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelSplash) {
                    Client.GlobalActiveAnim = true;
                }
            }
            if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene) {
                Utils.DiscardNativeBackButton();
            }
            
        }, false);

		// Show can run before Unity calls Start, for example right after Instance creates the
		// object, so Start is called by hand; its own guard stops a second initialisation.
		if (!_initialized) {
			Start();
		}

		SoundManager.playFX(soundFX.fx_woosh, 1);
        gameObject.SetActive(true);

        // With no achievement, index 1 is used and _Refresh picks the achievement to display.
        if (a == null) {
            _currentCatIndex = 1;
            _Refresh();
        } else  {
            // This path skips _Refresh, so the grid is cleared here. Storing the index lets the
            // arrows continue from this achievement's category.
            _currentCatIndex = _GetCategoryIndex(a.Category);
            Utils.DestroyImmediateAllChildren(_grid.transform);
            _ShowAchievementData(a);
            _ShowAchievementsNext(a);
        }

		TweenAlpha.Begin(gameObject, _time, 1.0f);
		
		return container;
	}
    
	public void Close () {
		// Teardown is deferred to _Deactivate through NGUI's string callback, so that method name
		// must stay unchanged.
		TweenAlpha t = TweenAlpha.Begin(gameObject, _time, 0.0f);
		t.eventReceiver = gameObject;
		t.callWhenFinished = "_Deactivate";
	}

	/// <summary>
	/// Deactivating first runs OnDisable, which drops click subscribers, before OnClose fires.
	/// Destroy then leads to OnDestroy, which nulls the instance.
	/// </summary>
	private void _Deactivate () {
		gameObject.SetActive(false);

        if (OnClose != null) {
            OnClose();
        }

        Destroy(gameObject);
	}
    
    /// <summary>
    /// Fades the reward block and the scroll view to 0. When the scroll fade ends, onDisappear runs
    /// while the content is invisible, then both fade back to 1 and onComplete runs when the scroll
    /// fade-in ends. Only the scroll tween carries callbacks. Its onFinished list is cleared before
    /// reuse so the fade-out delegate is not kept on the restarted tween.
    /// </summary>
    private void _AnimateChange (Action onDisappear = null, Action onComplete = null) {
        TweenAlpha t1 = TweenAlpha.Begin(get<GameObject>("Container/LeftContent/Reward"), _time, 0f);
        TweenAlpha t3 = TweenAlpha.Begin(_scroll.gameObject, _time, 0);

        EventDelegate e1 = new EventDelegate(delegate() {
            if (onDisappear != null) {
                onDisappear();
            }
            t3.onFinished.Clear();

            t1 = TweenAlpha.Begin(get<GameObject>("Container/LeftContent/Reward"), _time, 1f);
            t3 = TweenAlpha.Begin(_scroll.gameObject, _time, 1f);
            EventDelegate e3 = new EventDelegate(delegate() {
                if (onComplete != null) {
                    onComplete();
                }
            });
            e3.oneShot = true;
            t3.AddOnFinished(e3);
        });
        e1.oneShot = true;
        t3.AddOnFinished(e1);
    }

	#endregion

    #region PRIVATE METHODS
    
    private void Awake () {
		_instance = this;
    }

	private void Start () {
        if (!_initialized) {
            container = getGO("Container");
            _grid = get<UIGrid>("Container/RightContent/Nexts/ScrollView/Grid");
            _scroll = get<UIScrollView>("Container/RightContent/Nexts/ScrollView");
            _initialized = true;
        }
	}

    private void AchievementItem_onClickAchievement (Achievement ach) {
        _ShowAchievementData(ach);
    }
    
    /// <summary>
    /// Every reward widget is hidden first, so only the one matching a.Type becomes visible. The
    /// default case leaves only the title and the lock tag updated.
    /// </summary>
    private void _ShowAchievementData (Achievement a) {
        #region Clean content
        get<UILabel>("Container/LeftContent/Reward/Type/Points").gameObject.SetActive(false);

        get<GameObject>("Container/LeftContent/Reward/Type/PowerUp").gameObject.SetActive(false);
		get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").gameObject.SetActive(false);
		
		get<GameObject>("Container/LeftContent/Reward/Type/Car").gameObject.SetActive(false);
		
		get<GameObject>("Container/LeftContent/Reward/Type/Credits").gameObject.SetActive(false);
        #endregion

        // The friends category title is translated with placeholder "0" filled by the social
        // platform's name.
        if (a.Category.Equals("friends")) {
			Dictionary<string, string> d = new Dictionary<string, string>();
			d.Add("0", SocialManager.getPlatformName());
			UILabel label = get<UILabel>("Container/RightContent/TitleWrapper/Label");
			string key = "label.achievement.cat." + a.Category;
			label.text = Translate.l(key, d);
		} else {
			get<UILabel>("Container/RightContent/TitleWrapper/Label").text =
				Translate.l("label.achievement.cat." + a.Category);
		}

        if (a.Unlocked) {
            get<UILabel>("Container/LeftContent/Tag/Label").text = Translate.l("label.achievement.unlocked");
        } else {
            get<UILabel>("Container/LeftContent/Tag/Label").text = Translate.l("label.achievement.locked");
        }

        // Point labels show a.Points followed by the translated suffix, for example 50 followed by
        // the text of label.pt.
        switch (a.Type) {
            case Achievement.AchievementType.POINT :
                get<UILabel>("Container/LeftContent/Reward/Type/Points").text = a.Points + Translate.l("label.pt");
                get<UILabel>("Container/LeftContent/Reward/Type/Points").gameObject.SetActive(true);
                break;
            case Achievement.AchievementType.CREDITS :
                get<UILabel>("Container/LeftContent/Reward/Type/Credits/Money").text = a.Credits.ToString();
                get<GameObject>("Container/LeftContent/Reward/Type/Credits").gameObject.SetActive(true);                
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").text = a.Points + Translate.l("label.pt");
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").gameObject.SetActive(true);
                break;
            case Achievement.AchievementType.POWERUP :
                // An unlocked power-up shows a sprite named "powerup" plus the enum's integer, so
                // type value 2 gives "powerup2". A locked one hides that button and shows the
                // Powerups object instead.
                if (a.Unlocked) {
                    get<UISprite>("Container/LeftContent/Reward/Type/PowerUp/BackgroundButton/Icon").spriteName = "powerup" + (int)a.PowerupType;
                    get<UISprite>("Container/LeftContent/Reward/Type/PowerUp/BackgroundButton").gameObject.SetActive(true);
					get<GameObject>("Container/LeftContent/Reward/Type/PowerUp/Powerups").SetActive(false);
                }
                else {
                    get<UISprite>("Container/LeftContent/Reward/Type/PowerUp/BackgroundButton/Icon").spriteName = string.Empty;
                    get<UISprite>("Container/LeftContent/Reward/Type/PowerUp/BackgroundButton").gameObject.SetActive(false);
					get<GameObject>("Container/LeftContent/Reward/Type/PowerUp/Powerups").SetActive(true);
                }
                
                get<UILabel>("Container/LeftContent/Reward/Type/PowerUp/BackgroundNumber/Number").text = a.Powerup.ToString();
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").text = a.Points + Translate.l("label.pt");

                get<GameObject>("Container/LeftContent/Reward/Type/PowerUp").gameObject.SetActive(true);
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").gameObject.SetActive(true);
                break;
            case Achievement.AchievementType.CAR :
				get<GameObject>("Container/LeftContent/Reward/Type/Car").gameObject.SetActive(true);
                _ShowCarForRender(a.Car);
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").text = a.Points + Translate.l("label.pt");
                get<UILabel>("Container/LeftContent/Reward/Type/UpPoints").gameObject.SetActive(true);
                break;
            default :
                break;
        }
    }
    
    /// <summary>
    /// Appends one row per achievement of a's category: unlocked rows first, then pending ones,
    /// each group in the manager's order. The row whose Key equals a.Key is passed true. Callers
    /// must clear the grid beforehand, or rows accumulate.
    /// </summary>
    private void _ShowAchievementsNext (Achievement a) {
        List<Achievement> achs = AchievementManager.GetAchievementsByCat(a.Category);
        
        IEnumerable<Achievement> achUnlocks = achs.Where(x => x.Unlocked == true);
        IEnumerable<Achievement> achPending = achs.Where(x => x.Unlocked == false);

        foreach (Achievement ach in achUnlocks) {
            GameObject g = Instantiate(rowPrefab) as GameObject;
            g.transform.parent = _grid.transform;
            g.transform.localScale = Vector3.one;
            g.GetComponent<AchievementItemPref>().refresh(ach, ach.Key == a.Key);
        }

        foreach (Achievement ach in achPending) {
            GameObject g = Instantiate(rowPrefab) as GameObject;
            g.transform.parent = _grid.transform;
            g.transform.localScale = Vector3.one;
            g.GetComponent<AchievementItemPref>().refresh(ach, ach.Key == a.Key);
        }

        _grid.Reposition();
        // The scroll reset is deferred by one frame through Utils.
        Utils.CallWaitFrameCoroutine(() => _scroll.ResetPosition(), 1);
    }
    
    /// <summary>
    /// Builds the resource path from the id, so carId 3 loads "Prefabs/Cars/Car3". The instance is
    /// handed to the render manager, which then takes its texture.
    /// </summary>
    private void _ShowCarForRender (int carId) {
		GameObject carMesh = Resources.Load<GameObject>("Prefabs/Cars/Car" + carId);
		GameObject go = Instantiate(carMesh) as GameObject;
		renderManager.Init(go, Vector3.zero, Vector3.one, Vector3.up * -58.0f);
		renderManager.TakeTexture();
    }
    
    #endregion
    
    #region CLICK EVENTS

    /// <summary>
    /// Routes through the native back-button handler rather than Close, so the closure pushed in
    /// Show also restores animation and the race-scene back button.
    /// </summary>
    public void OkButtonClick () {
        Utils.onNativeBackButton();
    }
	
	public void OnLeftArrow () {
        // Wraps below zero to the last category; with 5 categories, 0 becomes 4.
        _currentCatIndex--;
        _currentCatIndex = _currentCatIndex < 0 ? AchievementManager.AchievementsCats.Count - 1 : _currentCatIndex;

        _AnimateChange(() => {
            _Refresh();
        });
	}
	
	public void OnRightArrow () {
        // Wraps past the end; with 5 categories, 4 becomes 0.
        _currentCatIndex = (_currentCatIndex + 1) % AchievementManager.AchievementsCats.Count;

        _AnimateChange(() => {
            _Refresh();
        });
	}

    #endregion

    #region HELPER METHODS

    /// <summary>
    /// Linear search over the category list; returns -1 when no name matches.
    /// </summary>
    private int _GetCategoryIndex (string catName) {
        for (int i = 0; i < AchievementManager.AchievementsCats.Count; i++) {
            if (AchievementManager.AchievementsCats[i] == catName) {
                return i;
            }
        }

        return -1;
    }

    private string _GetCategoryName (int index) {
        return AchievementManager.AchievementsCats[index];
    }

    /// <summary>
    /// Rebuilds everything for _currentCatIndex. The chosen achievement is the last unlocked one if
    /// any exist, otherwise the first locked one. The category must hold at least one achievement,
    /// since First throws on an empty sequence.
    /// </summary>
    private void _Refresh () {
        Utils.DestroyImmediateAllChildren(_grid.transform);
        List<Achievement> achs = AchievementManager.GetAchievementsByCat(_GetCategoryName(_currentCatIndex));
        // if there's at least one unlocked, get the last one unlocked
        // else get the first achievement not unlocked
        Achievement ach = achs.Where(x => x.Unlocked == true).Count() > 0 ?
                            achs.Where(x => x.Unlocked == true).Last() : achs.Where(x => x.Unlocked == false).First();
        _ShowAchievementData(ach);
        _ShowAchievementsNext(ach);
    }

    /// <summary>
    /// Runs on every hide, including the one in _Deactivate.
    /// </summary>
    private void OnDisable () {
        resetHash();
        onClickAchievement = null;
    }

    /// <summary>
    /// Notifies subscribers, then redraws only the left side. Unlike the arrows, there is no fade
    /// and the grid is not rebuilt.
    /// </summary>
    public void NotifyClickAchievement (Achievement a) {
        if (onClickAchievement != null) {
            onClickAchievement(a);
        }
        _ShowAchievementData(a);
    }

    #endregion

    /// <summary>
    /// Clearing the field lets Instance and isOpened notice that the panel is gone.
    /// </summary>
    private void OnDestroy () {
		_instance = null;
    }
}
