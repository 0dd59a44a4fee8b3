/*
 * Runs the race-result panel: a counter counts up to the race's total score, stars appear as the
 * count passes each threshold, and when counting ends the panel pays credits, shows buttons, or
 * offers an unlocked car. OnEnable resets state, schedules Star1 and starts the counter after a
 * delay. LateUpdate watches the counter's CurrentVal to reveal Star2 and Star3, and forces the end
 * after a deadline. OnEndAnimation is reached from the counter's end event or from that deadline,
 * and does its work once per showing. In multiplayer, mini-stars also fly into a rank chart whose
 * label counts up.
 */
using UnityEngine;
using System.Collections;

public class WinPanelNew : FinderBaseClass
{
    public GameObject bgPanel;
    public GameObject lotteryBtn;

    public GameObject Star1;
    public GameObject Star2;
    public GameObject Star3;
    public GameObject fireworks;

    public UILabel PrizeLabel;
    public GameObject showPrizesButton;

    public GameObject buttons;

    public bool star2Enabled { get; private set; }

    public bool star3Enabled { get; private set; }

    /// <summary>
    /// Seconds the counter takes to reach the total; this value is also part of the fallback
    /// deadline.
    /// </summary>
    private float   animationDuration         = 3f;
    /// <summary>
    /// Minimum spacing in seconds between star reveals, used by EnableStar.
    /// </summary>
    private float   starAnimationMinimumTime  = 1f;
    /// <summary>
    /// Added to a star's reveal delay to time its sound.
    /// </summary>
    public float   starAnimationTime         = 0.6f;

    /// <summary>
    /// Makes AssignCredits pay out only once per showing, whichever path calls it first.
    /// </summary>
    private bool    AlreadyAssignedCredits    = false;

    /// <summary>
    /// The Time.time after which LateUpdate forces OnEndAnimation.
    /// </summary>
    private float   secureCheckShowButtonTime = 0f;
    /// <summary>
    /// The earliest time the next star may appear; 0 means no star has been scheduled yet in this
    /// showing.
    /// </summary>
    private float   nextStarAnimationTime     = 0f;

    private bool    alreadyFinishedAnimation  = false;

    private AnimateCounterLabel currentAnimator;
    private AnimateCounterLabel totalAnimator;

    void OnEnable()
    {
        Reset();

        Star1.SetActive(false);
        Star2.SetActive(false);
        Star3.SetActive(false);
        fireworks.SetActive(false);

        // Enable Star1
        float delay = EnableStar(Star1);
        // The star sound follows the reveal delay plus the animation time: 1 + 0.6 = 1.6 seconds
        // after enabling.
        SoundManager.playDelayedFX(soundFX.fx_stars_1, delay + starAnimationTime);

        // The counter starts 0.8 seconds in, after Star1 has already been scheduled.
        StartCoroutine(delayedEnableTotalAnimator(0.8f, RaceManager.Instance.totalScore));

        // Fallback deadline of 3 seconds of counting plus 1, measured from enabling. Even if the
        // counter never signals its end, the end runs 4 seconds after OnEnable.
        secureCheckShowButtonTime = Time.time + animationDuration + 1f;
    }

    /// <summary>
    /// Restores per-showing state; OnEnable calls it, so the panel can be shown again.
    /// </summary>
    void Reset()
    {
        AlreadyAssignedCredits = false;
        nextStarAnimationTime = 0f;

        showPrizesButton.SetActive(false);
        buttons.SetActive(false);

        // Replaces the counter component, so the OnEndAnimation subscription below sits on a fresh
        // counter instead of piling onto an old one.
        if (totalAnimator != null) Destroy(totalAnimator);
        totalAnimator                                         = getLabel("BgPanel/Counters/TotalValue").gameObject.AddComponent<AnimateCounterLabel>();
        getLabel("BgPanel/Counters/TotalValue").gameObject.SetActive(true);
        totalAnimator.OnEndAnimation                         += OnEndAnimation;
        getLabel("BgPanel/Counters/TotalValue").text = "0";

        star2Enabled = false;
        star3Enabled = false;
        alreadyFinishedAnimation = false;

        PrizeLabel.transform.parent.gameObject.SetActive(false);

        // Chart setup only happens outside single-player; in single-player the container is left
        // as it is.
        if (RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)
        {
            if (RaceManager.Instance.PlayerCanTakeChartScoreFromRace())
            {
                AsyncDirectMPRaceManager async = (AsyncDirectMPRaceManager)RaceManager.Instance;
                // Shows the rank score from before this race's points, so the mini-star animation
                // can count it back up.
                currentRankPoints = User.getUserRankScore() - async.AssignedPoint;
                getLabel("BgPanel/MultiPlayerChartCont/stars").text = currentRankPoints.ToString();

                // The colour follows how close the multiplier is to the Hard one: equal or above
                // is hard, one below is medium, and anything lower is easy.
                int multiplier     = AsyncDirectMPRaceManager.CurrentGame.CalculateUserMultiplier(User.CurrentUser);
                int maxMultiplier  = User.getDifficultyMultiplier(MultiplayerDifficulty.Hard);

                getLabel("BgPanel/MultiPlayerChartCont/Multiplier/MLabel").text = "x" + multiplier;

                if (multiplier >= maxMultiplier)
                {
                    getLabel("BgPanel/MultiPlayerChartCont/Multiplier/MLabel").color = Palette.MP_HARD;
                    getSprite("BgPanel/MultiPlayerChartCont/Multiplier/Circle").color = Palette.MP_HARD;
                }
                else if (multiplier >= maxMultiplier - 1)
                {
                    getLabel("BgPanel/MultiPlayerChartCont/Multiplier/MLabel").color = Palette.MP_MEDIUM;
                    getSprite("BgPanel/MultiPlayerChartCont/Multiplier/Circle").color = Palette.MP_MEDIUM;
                }
                else
                {
                    getLabel("BgPanel/MultiPlayerChartCont/Multiplier/MLabel").color = Palette.MP_EASY;
                    getSprite("BgPanel/MultiPlayerChartCont/Multiplier/Circle").color = Palette.MP_EASY;
                }
            }
            else
            {
                // A multiplayer race that gives no chart score removes the chart container
                // outright.
                Destroy(getGO("BgPanel/MultiPlayerChartCont"));
            }
        }
    }

    /// <summary>
    /// A tap while the counter runs skips the count: the counter is ended and the earned stars are
    /// shown at once, without waiting for the LateUpdate thresholds.
    /// </summary>
    void OnClick()
    {
        if (totalAnimator != null && totalAnimator.HasStarted && !alreadyFinishedAnimation)
        {
            totalAnimator.EndAnimation();
            if (RaceManager.Instance.starsAssigned > 1)
            {
                StartCoroutine(delayedEnableStar(0f, Star2));
                // Setting the flag here stops LateUpdate from scheduling the same star and sound a
                // second time.
                star2Enabled = true;
                SoundManager.playFX(soundFX.fx_stars_2, 1f);
            }
            if (RaceManager.Instance.starsAssigned > 2)
            {
                StartCoroutine(delayedEnableStar(0f, Star3));
                star3Enabled = true;
                SoundManager.playDelayedFX(soundFX.fx_stars_3, 0.1f);
                SoundManager.playDelayedFX(soundFX.fx_congratulations, 0.1f);
            }
        }
    }


    /// <summary>
    /// Schedule the enabling of the specified star. This will guarantee a minimum time between stars.
    /// </summary>
    /// <param name="star">Star.</param>
    private float EnableStar(GameObject star)
    {
        float delay = 0f;
        
        // Returns the delay it used. Trace from a fresh Reset: Star1 at t=0 gets delay 1 and sets
        // next to 2. Star2 at t=1.5 gets 2 - 1.5 = 0.5 and sets next to 3. Star3 at t=4 finds the
        // slot already passed, shows at once with delay 0, and sets next to 4.
        if (nextStarAnimationTime == 0f)
        {
            delay = starAnimationMinimumTime;
            StartCoroutine(delayedEnableStar(delay, star));
            nextStarAnimationTime = Time.time + 2f*starAnimationMinimumTime;
        }
        else if (nextStarAnimationTime < Time.time)
        {
            StartCoroutine(delayedEnableStar(0f, star));
            // When the slot has passed, the returned delay stays 0 and the next slot advances from
            // the old slot, not from the current time.
            nextStarAnimationTime += starAnimationMinimumTime;
        }
        else
        {
            delay = nextStarAnimationTime - Time.time;
            StartCoroutine(delayedEnableStar(delay, star));
            nextStarAnimationTime += starAnimationMinimumTime;
        }

        return delay;
    }
    
    private IEnumerator delayedEnableStar(float t, GameObject star)
    {
        // A star that is already active when the coroutine starts is left alone.
        if (star.activeSelf == true)
        {
            yield break;
        }

        if (t == 0)
        {
            // A zero delay still waits until the end of the frame before activating.
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSeconds(t);
        }

        star.SetActive(true);
        
        // Clears particles right after activation, so each reveal's effects start empty.
        var pss = star.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            ps.Clear();
        }
    }

    private IEnumerator delayedEnableTotalAnimator(float t, int totalscore)
    {
        if (t == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSeconds(t);
        }

        // If the panel has already finished through a tap or the deadline, the counter is not
        // restarted.
        if(!alreadyFinishedAnimation)
            totalAnimator.init(0, totalscore, animationDuration, string.Empty, false);
    }
    
    void LateUpdate()
    {
        // Enable second star?
        if (totalAnimator.CurrentVal >= RaceManager.Instance.secondStarScore && star2Enabled == false)
        {
            // The flag is set before scheduling, so each threshold triggers only once per showing.
            star2Enabled = true;
            float delay = EnableStar(Star2);
            SoundManager.playDelayedFX(soundFX.fx_stars_2, delay + starAnimationTime);
        }
        // Enable third star?
        if (totalAnimator.CurrentVal >= RaceManager.Instance.thirdStarScore && star3Enabled == false)
        {
            star3Enabled = true;
            float delay = EnableStar(Star3);
            SoundManager.playDelayedFX(soundFX.fx_stars_3, delay + starAnimationTime);
            // The congratulations sound comes half an animation time after the third star's own
            // sound.
            SoundManager.playDelayedFX(soundFX.fx_congratulations, delay + starAnimationTime * 1.5f);

            fireworks.SetActive(true);
            var pss = fireworks.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in pss)
            {
                ps.Clear();
                // Starts one repeating sound coroutine per fireworks particle system, using that
                // system's start delay and duration.
                StartCoroutine(FireworksSound(ps.startDelay, ps.duration));
            }
        }

        // Fallback end if the counter's end event has not arrived by the deadline.
        if (Time.time > secureCheckShowButtonTime && !alreadyFinishedAnimation)
        {
            D.L("Secure Check", LogType.Log);
            OnEndAnimation();
        }
    }
    
    /// <summary>
    /// Plays a firework sound after delay, then again every duration seconds while this component
    /// stays enabled.
    /// </summary>
    private IEnumerator FireworksSound(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);

        SoundManager.playFX(soundFX.fx_firework, 1f);

        while(enabled)
        {
            yield return new WaitForSeconds(duration);
            SoundManager.playFX(soundFX.fx_firework, 1f);
        }
    }

    /// <summary>
    /// Opens the prize modal for the car unlocked at the current world and level, and fades the
    /// panel's background out while the modal is open.
    /// </summary>
    public void ShowPrizes()
    {
        string temp = "Prefabs/Cars/Car" + Client.unlockCarsLevel[RaceManager.world][RaceManager.level];

        PrizeModalPanel panel = PrizeModalPanel.Instance.ShowModal(Translate.l("race.prize.newcar"),
                                                                   temp,
                                                                   new Vector3(50, 50, 50),
                                                                   new Vector3(0, -130, -80),
                                                                   true,
                                                                   true);

        TweenAlpha.Begin(bgPanel, 0.8f, 0);
        lotteryBtn.SetActive(false);

        // OK fades the panel back in, then shows the buttons and pays credits with the prize label
        // visible.
        panel.onClickOk += () =>
            {
                PanelShopManager.startCarId = 0;
                TweenAlpha.Begin(bgPanel, 1f, 1f);
                lotteryBtn.SetActive(true);
                showPrizesButton.SetActive(false);

                EnableButtons();
                AssignCredits();
            };

        // Store sets the shop's start car and gift flag, and pays credits without showing the
        // label.
        panel.onClickStore += () =>
            {
                PanelShopManager.startCarId = RaceManager.Instance.unlockedCarId;
                PanelShopManager.startAnimGift = true;

                AssignCredits(false);
            };
    }

    /// <summary>
    /// Does its work once per showing. When a car has been unlocked, credits and buttons are left
    /// to the prize modal's callbacks.
    /// </summary>
    void OnEndAnimation()
    {
        if (alreadyFinishedAnimation)
        {
            return;
        }

        alreadyFinishedAnimation = true;

        if (RaceManager.Instance.unlockedCarId != -1)
        {
            showPrizesButton.SetActive(true);
        }
        else
        {
            if (RaceManager.Instance.PlayerCanTakeMoneyFromRace())
            {
                AssignCredits();
            }

            EnableButtons();

            if (RaceManager.Instance.PlayerCanTakeChartScoreFromRace())
            {
                AnimateMPAllStars();
            }
        }
    }

    /// <summary>
    /// Pays the world's base credits (entry 1) plus one entry per newly earned star, where star i
    /// adds entry i + 2. For example, previousStars 1 and starsAssigned 3 add entries 3 and 4; a
    /// race with no new star pays only the base.
    /// </summary>
    private void AssignCredits(bool showLabel = true)
    {
        if (!AlreadyAssignedCredits)
        {
            AlreadyAssignedCredits = true;

            int currentCredits = Client.StarsCredits[RaceManager.world][1];
            for (int i = RaceManager.Instance.previousStars; i < RaceManager.Instance.starsAssigned; i++)
            {
                currentCredits += Client.StarsCredits[RaceManager.world][i+2];
            }

            User.addUserMoney(currentCredits);

            if (showLabel)
            {
                PrizeLabel.text = (currentCredits).ToString();
                PrizeLabel.transform.parent.gameObject.SetActive(true);
            }

            // Feedback promotion 
            if (RaceManager.Instance.starsAssigned == 3 && RaceManager.Instance.previousStars < 3)
            {
                // Asks for a rating only when this race is the first to complete all three stars.
                InstantiatedSingleton<FeedbackCheck>.Instance.PromptRateDialog(false, false);
            }
        }
    }

    private void EnableButtons()
    {
        buttons.SetActive(true);

        // Restarts the music and fades it to half volume once the buttons appear.
        PrefabSingleton<SoundManager>.Instance.restartMusic();
        PrefabSingleton<SoundManager>.Instance.FadeMusicVolTo(0.5f);
    }

    private GameObject animatedStarPrefab;

    /// <summary>
    /// One burst per assigned star, staggered by 0.2 seconds; Star1 always bursts.
    /// </summary>
    private void AnimateMPAllStars()
    {
        StartCoroutine(AnimateMPStar(0.5f, Star1));
        if (RaceManager.Instance.starsAssigned > 1)
        {
            StartCoroutine(AnimateMPStar(0.7f, Star2));
        }
        if (RaceManager.Instance.starsAssigned > 2)
        {
            StartCoroutine(AnimateMPStar(0.9f, Star3));
        }
    }

    /// <summary>
    /// Rank score shown in the chart label; Reset seeds it and each landed mini-star adds one.
    /// </summary>
    private int currentRankPoints;

    private IEnumerator AnimateMPStar(float delay, GameObject star)
    {
        // The prefab is loaded once and then reused.
        if (animatedStarPrefab == null)
        {
            animatedStarPrefab = Resources.Load("Prefabs/OtherRacePrefabs/MPStarPrefab") as GameObject;
        }

        yield return new WaitForSeconds(delay);

        
        GameObject mpChartCont = getGO("BgPanel/MultiPlayerChartCont");
        UILabel mpChartLabel = getLabel("BgPanel/MultiPlayerChartCont/stars");

        Vector3 toPos = mpChartCont.transform.localPosition;

        // Spawns one mini-star per multiplier point, one per frame, each flying from the star's
        // position toward the chart container. With multiplier 2 and three stars, that makes six
        // mini-stars and raises the label by six.
        for (int j = 0; j < AsyncDirectMPRaceManager.CurrentGame.CalculateUserMultiplier(User.CurrentUser); j++)
        {
            GameObject ministar = Instantiate(animatedStarPrefab) as GameObject;
            ministar.transform.parent = getGO("BgPanel").transform;
            ministar.transform.localScale = Vector3.one;
            ministar.transform.position = star.transform.position;
            
            AnimatePositionAndRotationWithRandomSeed anim = ministar.GetComponent<AnimatePositionAndRotationWithRandomSeed>();
            anim.toPosition = toPos;
            anim.duration = Random.Range(0.4f, 0.7f);
            // Each landing adds a point, refreshes the label and destroys the mini-star.
            anim.OnComplete += delegate(Transform animt) {
                currentRankPoints++;
                getLabel("BgPanel/MultiPlayerChartCont/stars").text = currentRankPoints.ToString();
                Destroy(animt.gameObject);
            };

            yield return new WaitForEndOfFrame();
        }
    }
}
