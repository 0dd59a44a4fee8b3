/*
 * Drives one level button on the world map. When enabled, it reads the user's progress in the
 * current world to set the stars, colours, gift icon and locked or unlocked look. Update then
 * either plays the unlock animation for the newly reached level or animates any later change of
 * isEnabled. Clicks go through a static event that every instance hears, and only the instance
 * whose level matches opens the race. animateOn waits before calling enableLevel, so an animated
 * level keeps its earlier look for about a second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuLevel : FinderBaseClass {
	protected int world;
	public int level;
	private int carToUnlock;

	public bool isEnabled;
	protected bool wasEnabled;
	protected int stars;

	protected UITexture image;
	protected UISprite levelLabelContainer;
	protected UISprite container;
	protected UISprite gift;
	protected UILabel levelLabel;
	protected GameObject padlock;
	protected GameObject lockLow;
	protected GameObject lockUp;
	protected GameObject effects;
	protected GameObject starsContainer;
	protected List<UISprite> starSprites = new List<UISprite> ();

	protected int animationCounter;
	protected float alphaDuration = 1f;
	protected List<Vector3> animationList = new List<Vector3>();
    protected float colorFactor = 4f;

	/// <summary>
	/// Static, so one click reaches every subscribed MenuLevel, and each one compares the passed
	/// level with its own.
	/// </summary>
	public static event Action<int> OnLevelClicked;

	private void Awake() {
		effects = getGO("MenuLevel/LevelImage/Effects");
		effects.SetActive (false);

		lockLow = getGO ("MenuLevel/LevelImage/Padlock/LockLow");
		lockUp = getGO ("MenuLevel/LevelImage/Padlock/LockUp");
		padlock = getGO ("MenuLevel/LevelImage/Padlock");
		gift = getSprite ("MenuLevel/Gift");
		starsContainer = getGO("MenuLevel/LevelImage/StarsContainer");
		starSprites.Add(getSprite("MenuLevel/LevelImage/StarsContainer/Star1"));
		starSprites.Add(getSprite("MenuLevel/LevelImage/StarsContainer/Star2"));
		starSprites.Add(getSprite("MenuLevel/LevelImage/StarsContainer/Star3"));
		image = getTexture ("MenuLevel/LevelImage");
		levelLabelContainer = getSprite("MenuLevel/LevelsContainer");
		levelLabel = getLabel("MenuLevel/LevelsContainer/LevelsLabel");
		container = getSprite ("MenuLevel");

        starsContainer.SetActive(false);
		// Removing before adding keeps this instance subscribed at most once.
		OnLevelClicked -= MenuLevel_OnLevelClicked;
		OnLevelClicked += MenuLevel_OnLevelClicked;
	}

	private void MenuLevel_OnLevelClicked (int lvl) {
		if (lvl == this.level) {
			SceneSingleton<MenuButtons>.Instance.goToRaceScene (world, level);
		}
	}

	private void _SelectLevel () {
		TransitionMenu.CurrentLevel = level;
		container.color = Palette.GREEN;
		levelLabelContainer.color = Palette.GREEN;
	}

	private void _DeselectLevel () {
		container.color = Palette.ORANGE;
		levelLabelContainer.color = Palette.ORANGE;
		// Level 10 keeps its own final-level colour even when deselected.
		if (level == 10) {
		container.color = Palette.FINAL_LEVEL_COLOR;
		levelLabelContainer.color = Palette.FINAL_LEVEL_COLOR;
	}
	}

	private void OnEnable() {
		world = TransitionMenu.CurrentWorld;

        stars = User.getLevelStars(world, level);
		// Example: if the user's current level in this world is 4, levels 1 to 4 are enabled and
		// levels 5 to 10 are locked.
		isEnabled = level <= User.getCurrentLevel (world);
		wasEnabled = isEnabled;

		// World numbers start at 1 here, so levelImages is indexed by world - 1; at world 0 the
		// image keeps whatever texture it already had.
		if (world > 0) {
			image.mainTexture = SceneSingleton<TransitionMenu>.Instance.levelImages [world - 1];
		}

        if (this.level == 10) {
			levelLabel.text = level.ToString ();
			container.color = Palette.FINAL_LEVEL_COLOR;
			levelLabelContainer.color = Palette.FINAL_LEVEL_COLOR;
		} else {
			levelLabel.text = level.ToString ();
			container.color = Palette.ORANGE;
			levelLabelContainer.color = Palette.ORANGE;
		}

        // A gift shows only when unlockCarsLevel maps this world and level to a car. It is drawn
        // at full alpha once that car is owned and at half alpha before.
        if (Client.unlockCarsLevel.ContainsKey(this.world) &&
            Client.unlockCarsLevel[this.world].ContainsKey(this.level))
        {
            this.carToUnlock = Client.unlockCarsLevel[this.world][this.level];
            this.gift.gameObject.SetActive(true);
            if (User.isCarOwned(this.carToUnlock))
            {
                this.gift.alpha = 1f;
            }
            else
            {
                this.gift.alpha = 0.5f;
            }
        } else
        {
            this.gift.gameObject.SetActive(false);
        }

		// State is applied here for every level except the one equal to the user's current level
		// while AnimateUnlockedLevel is set; that one keeps its prefab look until Update animates
		// it. Example: with current level 4 and the flag set, level 4 is left untouched here.
		if (!TransitionMenu.AnimateUnlockedLevel || User.getCurrentLevel(world) != level || User.getCurrentLevel(world) > 10 && level == 10) {
			if (isEnabled) {
				enableLevel ();
			} else {
				disableLevel ();
			}
		} 
	}

	private void Update () {
		// Clearing the shared flag right away means only the first matching instance animates, and
		// only once.
		if (TransitionMenu.AnimateUnlockedLevel && User.getCurrentLevel (world) == level) {
			TransitionMenu.AnimateUnlockedLevel = false;
			animate (true);
		} else if (wasEnabled != isEnabled) {
			wasEnabled = isEnabled;
			animate (isEnabled);
		}
	}

	public void OnClick() {
		if (isEnabled && OnLevelClicked != null) {
			OnLevelClicked.Invoke (level);
		}
	}

	protected void animate(bool isEnabled) {
		if (isEnabled) {
			animateOn();
		} else {
			animateOff();
		}
	}

	protected void animateOn () {
		// The effects appear after 0.25 s, and 0.8 s later the padlock is removed and the level
		// enabled, about 1.05 s in all. Both delays run on this component.
		Utils.CallDelayCoroutine (() => {
			effects.SetActive(true);
			Utils.CallDelayCoroutine (() => {
				animationEnd();
			}, 0.8f, this);
		}, 0.25f, this);
	}
	protected void animationEnd() {
		padlock.SetActive(false);
		enableLevel();
	}

	protected void animateOff () {
		disableLevel();
	}

	protected void enableLevel() {
		loadStars();
        image.color = Utils.brightenColor(Utils.fullColor, colorFactor);
		container.GetComponent<UIButtonScale>().enabled = true;
		container.GetComponent<PlaySoundFx> ().Effect = soundFX.fx_blip;
			padlock.SetActive(false);
	}

	protected void disableLevel() {
		starsContainer.SetActive(false);
		// colorFactor darkens locked images and brightens unlocked ones by the same factor of 4.
		image.color = Utils.darkenColor(Utils.fullColor, colorFactor);
		container.GetComponent<UIButtonScale>().enabled = false;
		// Both lock halves are set back to full alpha, so the padlock shows at full opacity
		// whenever the level is locked.
		lockUp.GetComponent<UISprite>().alpha = 1;
		lockLow.GetComponent<UISprite>().alpha = 1;
		padlock.SetActive(true);
		container.GetComponent<PlaySoundFx> ().Effect = soundFX.btn_failure;
	}

	protected void loadStars() {
		// Any count other than 1, 2 or 3, including 0, empties all three stars and hides the row.
		// Otherwise the first n stars are filled, so 2 gives star, star, star-empty.
		switch (this.stars) {
		case 0:
		default:
			foreach(UISprite s in starSprites)
				s.spriteName = "star-empty";
			starsContainer.SetActive(false);
			break;
		case 1:
			starSprites[0].spriteName = "star";
			starSprites[1].spriteName = "star-empty";
			starSprites[2].spriteName = "star-empty";
				starsContainer.SetActive(true);
				break;
		case 2:
			starSprites[0].spriteName = "star";
			starSprites[1].spriteName = "star";
			starSprites[2].spriteName = "star-empty";
				starsContainer.SetActive(true);
				break;
		case 3:
			starSprites[0].spriteName = "star";
			starSprites[1].spriteName = "star";
			starSprites[2].spriteName = "star";
				starsContainer.SetActive(true);
				break;
		}
	}

	public override string ToString() {
		return "MenuLevel world:" + world + " level:" + level + " isEnabled:" + isEnabled + " wasEnabled:" + wasEnabled;
	}

}
