/*
 * Builds the achievement list once per panel lifetime. On the first enable it clears old rows,
 * clones a template row into a UIGrid for each entry in AchievementManager.Achievements, and
 * schedules scroll view resets. Later enables only refresh the total and reset the achievement
 * notification. Update polls AchievementManager.points and redraws the total when it changes.
 */
using UnityEngine;
using IP;
using System.Collections.Generic;

public class AchievementPanel : FinderBaseClass
{
    private UIGrid grid;
    private GameObject prefabAchievement;
    private bool initialized = false;
    private UILabel totalPoints;
    private int oldPoints = 0;

    void Awake()
    {
        initialized = false;
        totalPoints = getLabel("Wrapper/totalPoints");
        grid = getGO("Wrapper/BgPanel/ScrollView/Grid").GetComponent<UIGrid>();
        // The template row is itself a grid child; destroyAchievements keeps it by its exact name
        // "Achievement".
        prefabAchievement = getGO("Wrapper/BgPanel/ScrollView/Grid/Achievement");
    }

    void OnEnable()
    {
        if (!initialized)
        {
            destroyAchievements();
            // The scroll position is reset one frame later and again two frames later, after the
            // grid has been flagged to reposition.
            Utils.CallWaitFrameCoroutine( () => {
                getGO("Wrapper/BgPanel/ScrollView/").GetComponent<UIScrollView>().ResetPosition();
            }, 1);
            foreach (KeyValuePair<string, Achievement> a in AchievementManager.Achievements)
            {
                GameObject o = (GameObject)(Instantiate(prefabAchievement));
                // The key is appended to the clone's name, which already differs from
                // "Achievement", so destroyAchievements removes clones but never the template.
                o.name += a.Key;
                o.SetActive(true);
                o.transform.parent = grid.transform;
                // Setting transform.parent keeps the world transform, so the local scale is reset
                // to one under the grid.
                o.transform.localScale = Vector3.one;
                AchievementItem ai = o.GetComponent<AchievementItem>();
                ai.refresh(a.Value);

            }
            grid.repositionNow = true;
            Utils.CallWaitFrameCoroutine(() => {
                getGO("Wrapper/BgPanel/ScrollView/").GetComponent<UIScrollView>().ResetPosition();
            }, 2);
        }
        refreshPoints();
        User.resetAchievementNotification();
        // Set only after the first build, so later enables skip the rebuild and just refresh the
        // points.
        initialized = true;
    }

    void Update()
    {
        // Polling each frame keeps the total current while the panel is open, without any event
        // from AchievementManager.
        if(oldPoints != AchievementManager.points)
        {
            oldPoints = AchievementManager.points;
            refreshPoints();
        }
    }

    private void destroyAchievements()
    {
        initialized = false;
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            if (grid.transform.GetChild(i).gameObject.name != "Achievement")
            {
                Destroy(grid.transform.GetChild(i).gameObject);
            }
        }
    }

    void refreshPoints()
    {
        if (totalPoints != null)
        {
            totalPoints.text = AchievementManager.points + "/" + AchievementManager.totalPoints + " " + Translate.l("label.pt");
        }
    }
}
