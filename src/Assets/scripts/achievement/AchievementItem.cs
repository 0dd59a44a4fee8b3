/*
 * Shows one achievement as a row in a list. Awake looks up the child widgets by path. refresh
 * fills them from the stored IP.Achievement, either with a masked secret face or with the real
 * title, description, image and points. The unlock state is read from AchievementManager on each
 * call, and it decides which reward icons, padlock and image alpha are shown. refresh can take a
 * new achievement, which replaces the stored one, and it always ends with refreshActive. Clicking
 * an unlocked row opens its Url; in debug builds, clicking a locked row enough times unlocks it.
 */
using UnityEngine;
using System;

public class AchievementItem : FinderBaseClass {

    private UILabel description = null;
    private UILabel title = null;
    private UILabel points = null;
    private UITexture image = null;
    private GameObject padlock = null;
    private GameObject rewardCont = null;
    private GameObject unlockedBg = null;
    private GameObject giftCommon = null;

    /// <summary>
    /// The achievement shown here; while it is null, refresh and refreshActive leave every widget
    /// untouched.
    /// </summary>
    private IP.Achievement a;
    /// <summary>
    /// Counts clicks on a locked row while Client.debug is set; nothing here resets it.
    /// </summary>
    private int debugClick = 0;

    public IP.Achievement Achiev { get { return a; } set { a = value; } }

    void Awake()
    {
        description = getLabel("Description");
        title = getLabel("Title");
        points = getLabel("Reward/Points");
        giftCommon = getGO("Reward/giftCommon");

        image = getTexture("Image");
        padlock = getGO("Padlock");
        rewardCont = getGO("Reward");
        unlockedBg = getGO("Reward/unlockedBg");
        // The widget lookups above must come first because refresh dereferences them; at this
        // point no achievement is normally assigned yet, so the call changes nothing.
        refresh();
    }

    public void OnEnable()
    {
        // Redrawing on enable picks up unlocks that happened while the row was hidden.
        refresh();
    }

    private void OnClick()
    {
        if (a != null)
        {
            if (AchievementManager.isAchievementUnlocked(a.Key))
            {
                // The visit is logged through FlurryEvents before the achievement's Url is opened.
                FlurryEvents.Instance.Web(FlurryEvents.WebCalls.achievement, a.Url);
                Application.OpenURL(a.Url);
            }
            else if (Client.debug)
            {
                debugClick++;
                // Because debugClick keeps rising, the tenth click unlocks and every later click
                // calls setAchievementUnlocked again; clicks one to nine only count.
                if (debugClick > 9)
                {
                    AchievementManager.setAchievementUnlocked(a.Key, true, false);
                }
            }
        }
    }

    public void refresh(IP.Achievement newA = null)
    {
        // A null argument keeps the current achievement, so refresh() with no argument just
        // redraws it.
        if(newA != null)
        {
            a = newA;
        }
        if (a != null)
        {
            // A secret achievement stays masked with generic translated text and the secret
            // texture until it is unlocked, and the whole reward area is hidden.
            if (a.Secret && !AchievementManager.isAchievementUnlocked(a.Key))
            {
                title.text = Translate.l("label.secretAchievementTitle");
                description.text = Translate.l("label.secretAchievementDescription");
                image.mainTexture = Resources.Load<Texture2D>("Textures/Achievements/secret");
                rewardCont.SetActive(false);
            }
            else
            {
                title.text = Translate.l(a.Title);
                rewardCont.SetActive(true);
                // For example, Points 50 gives "50 " followed by the translated label.pt text.
                points.text = a.Points + " " + Translate.l("label.pt");
                description.text = Translate.l(a.Description);
                image.mainTexture = Resources.Load<Texture2D>("Textures/Achievements/" + a.Image);

                if (AchievementManager.isAchievementUnlocked(a.Key))
                {
                    _ShowAchievementUnlocked(a);
                }
                else
                {
                    _ShowAchievementLocked(a);
                }
            }
        }
        // Runs even for a null or masked secret achievement, so a locked secret row still gets the
        // padlock and alpha 0.2.
        refreshActive();
    }

    public void refreshActive()
    {
        if (a != null)
        {
            if (AchievementManager.isAchievementUnlocked(a.Key))
            {
                image.alpha = 1f;
                padlock.SetActive(false);
                unlockedBg.SetActive(true);
            }
            else
            {
                image.alpha = .2f;
                padlock.SetActive(true);
                unlockedBg.SetActive(false);
            }
        }
    }

    /// <summary>
    /// For a locked achievement, all three concrete reward icons are hidden, and only the common
    /// gift icon with its Plus label hints at a reward; POINT shows neither. A type outside the
    /// four cases leaves Plus and giftCommon as they were.
    /// </summary>
    void _ShowAchievementLocked(IP.Achievement a)
    {
        getGO("Reward/car").SetActive(false);
        getGO("Reward/money").SetActive(false);
        getGO("Reward/powerups").SetActive(false);

        switch (a.Type)
        {
            case IP.Achievement.AchievementType.POINT:
                getLabel("Reward/Plus").gameObject.SetActive(false);
                giftCommon.SetActive(false);
                break;
            case IP.Achievement.AchievementType.CREDITS:
                getLabel("Reward/Plus").gameObject.SetActive(true);
                giftCommon.SetActive(true);
                break;
            case IP.Achievement.AchievementType.POWERUP:
                getLabel("Reward/Plus").gameObject.SetActive(true);
                giftCommon.SetActive(true);
                break;
            case IP.Achievement.AchievementType.CAR:
                getLabel("Reward/Plus").gameObject.SetActive(true);
                giftCommon.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// For an unlocked achievement, the gift icon is always hidden and replaced by the real reward:
    /// money with its Credits count, powerups, or the car. POINT shows only the points, and an
    /// unknown type leaves the three icons unchanged.
    /// </summary>
    void _ShowAchievementUnlocked(IP.Achievement a)
    {
        giftCommon.SetActive(false);

        switch (a.Type)
        {
            case IP.Achievement.AchievementType.POINT:
                getLabel("Reward/Plus").gameObject.SetActive(false);

                getGO("Reward/car").SetActive(false);
                getGO("Reward/money").SetActive(false);
                getGO("Reward/powerups").SetActive(false);
                break;
            case IP.Achievement.AchievementType.CREDITS:
                getLabel("Reward/money/Label").text = a.Credits.ToString();
                getLabel("Reward/Plus").gameObject.SetActive(true);

                getGO("Reward/car").SetActive(false);
                getGO("Reward/money").SetActive(true);
                getGO("Reward/powerups").SetActive(false);
                break;
            case IP.Achievement.AchievementType.POWERUP:
                getLabel("Reward/Plus").gameObject.SetActive(true);

                getGO("Reward/car").SetActive(false);
                getGO("Reward/money").SetActive(false);
                getGO("Reward/powerups").SetActive(true);
                break;
            case IP.Achievement.AchievementType.CAR:
                getLabel("Reward/Plus").gameObject.SetActive(true);

                getGO("Reward/car").SetActive(true);
                getGO("Reward/money").SetActive(false);
                getGO("Reward/powerups").SetActive(false);
                break;
        }
    }
}
