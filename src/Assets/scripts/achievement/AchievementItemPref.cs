/*
 * Shows one achievement in a selectable list whose selection passes through
 * AchievementPanelPref.Instance. A click on an item reports its achievement with
 * NotifyClickAchievement. Each enabled item listens to onClickAchievement, compares the reported
 * key with its own, and switches between the selected and unselected look. refresh fills the
 * title, description and image, masking locked secret achievements, and refreshActive shows the
 * padlock or the check mark by unlock state.
 */
using UnityEngine;

public class AchievementItemPref : FinderBaseClass {

    private UILabel _description = null;
    private UILabel _title = null;
    private UITexture _image = null;
    private GameObject _padlock = null;
    private GameObject _check = null;
    private GameObject _bg = null;
    private GameObject _bgSelected = null;

    private IP.Achievement _achievement;
    /// <summary>
    /// Tracks whether the selected look is currently shown.
    /// </summary>
    private bool _selected;

    public IP.Achievement Achiev { get { return _achievement; } set { _achievement = value; } }

    void Awake()
    {
        _description = getLabel("Description");
        _title = getLabel("Title");
        _image = getTexture("Image");
        _padlock = getGO("Padlock");
        _check = getGO("Check");
        _bg = getGO("Background");
        _bgSelected = getGO("BackgroundSelected");

        // The lookups must precede refresh, which writes to these widgets.
        refresh();
    }

    void OnDisable()
    {
        // Unsubscribing here pairs with subscribing in OnEnable, so hidden items ignore clicks and
        // a re-enabled item holds one handler, not two.
        AchievementPanelPref.Instance.onClickAchievement -= _AchievementClick;
    }

    public void OnEnable()
    {
        AchievementPanelPref.Instance.onClickAchievement += _AchievementClick;
        refresh();
    }

    private void OnClick()
    {
        AchievementPanelPref.Instance.NotifyClickAchievement(_achievement);
    }

    void _AchievementClick(IP.Achievement a)
    {
        if (a != null)
        {
            // Matching is by Key, so a different instance of the same achievement still selects
            // this item.
            if (a.Key == _achievement.Key)
            {
                _ShowAchievementSelected();
            }
            else
            {
                _ShowAchievementUnselected();
            }
        }
    }

    /// <summary>
    /// With selected true, the item reports its own achievement to the panel after redrawing, just
    /// as a click would; for example, refresh(a, true) marks a as the chosen one.
    /// </summary>
    public void refresh(IP.Achievement newA = null, bool selected = false)
    {
        if(newA != null)
        {
            _achievement = newA;
        }
        if (_achievement != null)
        {
            if (_achievement.Secret && !AchievementManager.isAchievementUnlocked(_achievement.Key))
            {
                _title.text = Translate.l("label.secretAchievementTitle");
                _description.text = Translate.l("label.secretAchievementDescription");
                _image.mainTexture = Resources.Load<Texture2D>("Textures/Achievements/secret");
            }
            else
            {
                _title.text = Translate.l(_achievement.Title);
                _description.text = Translate.l(_achievement.Description);
                _image.mainTexture = Resources.Load<Texture2D>("Textures/Achievements/" + _achievement.Image);
            }
        }
        refreshActive();
		if(selected)
		{
			AchievementPanelPref.Instance.NotifyClickAchievement(_achievement);
		}
    }

    public void refreshActive()
    {
        if (_achievement == null)
            return;

        if (AchievementManager.isAchievementUnlocked(_achievement.Key))
        {
            _ShowAchievementUnlocked();
        }
        else
        {
            _ShowAchievementLocked();
        }
    }

    void _ShowAchievementLocked()
    {
        _padlock.SetActive(true);
        _check.SetActive(false);
    }

    void _ShowAchievementSelected()
    {
        _selected = true;
        _bg.SetActive(false);
        _bgSelected.SetActive(true);
        // Selected text turns black on the selected background; _ShowAchievementUnselected
        // restores an orange title and white description.
        _title.color = Color.black;
        _description.color = Color.black;
    }

    void _ShowAchievementUnselected()
    {
        _selected = false;
        _bg.SetActive(true);
        _bgSelected.SetActive(false);
        _title.color = Palette.ORANGE;
        _description.color = Color.white;
    }

    void _ShowAchievementUnlocked()
    {
        _padlock.SetActive(false);
        _check.SetActive(true);
    }
}
