/*
 * Drives one world tile in the world-selection menu. Awake registers the tile in a static map
 * keyed by its world number and caches its child widgets. OnEnable and refresh read the unlock
 * state from User and apply the locked or unlocked look. Update turns a change of that state, or a
 * pending unlock request from TransitionMenu, into an animation: effects appear, then the padlock
 * is hidden and enableWorld runs. Clicks open level selection for an unlocked world and show a
 * notice otherwise, and setSelected tints an unlocked tile green or orange.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuWorld : FinderBaseClass {

	public int world = 0;
	public bool isEnabled = false;

	/// <summary>
	/// Shared by all tiles and keyed by world number, so two tiles with the same world make
	/// Dictionary.Add in Awake throw.
	/// </summary>
	protected static Dictionary<int,MenuWorld> instances = new Dictionary<int, MenuWorld>();
	public static Dictionary<int,MenuWorld> Instances{ get {return instances;} }

	/// <summary>
	/// Value of isEnabled last seen by Update; refresh keeps it in step so that only changes made
	/// elsewhere trigger an animation.
	/// </summary>
	protected bool wasEnabled = false;
	protected bool wasPremium = false;

	protected GameObject padlock = null;
	protected UITexture image = null;
	protected UITexture boss = null;
	protected UILabel titleLabel = null;
	protected UILabel levelLabel = null;
	protected UISprite container = null;

	protected GameObject lockLow;
	protected GameObject lockUp;
	protected GameObject effects;
	protected UISprite levelContainer = null;
	
	protected bool selected = false;
	protected int animationCounter = 0;
	protected List<Vector3> animationList = new List<Vector3>();
	protected float colorFactor = 4f;

	void Awake(){
		// world must be set before Awake and be at least 1, since it indexes the image arrays at
		// world-1 (world 1 uses entry 0).
		instances.Add(world, this);

		effects = getGO("MenuWorld/WorldImage/Effects");
		effects.SetActive(false);
		lockLow = getGO("MenuWorld/WorldImage/Padlock/LockG/LockLow");
		lockUp = getGO("MenuWorld/WorldImage/Padlock/LockG/LockUp");
		padlock = getGO("MenuWorld/WorldImage/Padlock");
		image = getTexture("MenuWorld/WorldImage");
		boss = getTexture("MenuWorld/WorldImage/Boss");
		titleLabel = getLabel("MenuWorld/TitleBackground/TitleLabel");
		levelContainer = getSprite ("MenuWorld/LevelsContainer");
		levelLabel = getLabel("MenuWorld/LevelsContainer/LevelsLabel");
		container = getSprite("MenuWorld");
		titleLabel.text = ""; 
		
		image.mainTexture = SceneSingleton<TransitionMenu>.Instance.levelImages[world-1];
		boss.mainTexture = SceneSingleton<TransitionMenu>.Instance.bossImages[world-1];
		image.color = Utils.darkenColor (Utils.fullColor, colorFactor);
		boss.color = Utils.darkenColor (Utils.fullColor, colorFactor);
		
		container.transform.localScale = new Vector3(1f, 1f, 1f);
	}

	void OnDestroy(){
		instances.Remove(world);
	}

	void OnEnable(){
		container.color = Palette.ORANGE;
		refresh();
	}

	void Update(){
		// The pending unlock request is cleared first so the animation plays once; world 1 gets
		// the locked look instead of the animation.
		if (TransitionMenu.AnimateUnlockedWorld == world) {				
			TransitionMenu.AnimateUnlockedWorld = -1;
			if (world > 1)
				animate(true);
			else
				disableWorld();
		} else if (wasEnabled != isEnabled) {
			// Any other change of isEnabled since the last frame plays the matching on or off
			// animation.
			wasEnabled = isEnabled;
			if (world > 1)
				animate(isEnabled);
			else {
				animate(isEnabled);
			}
		}
	}

	public void OnClick(){
		if (isEnabled) {
			SceneSingleton<MenuButtons>.Instance.moveToLevelSelectionWithWorld(world);
		} else {
			ModalPanel.Instance.ShowModal("label.youMustComplete", "!");
		}
	}

	protected void animate(bool isEnabled){
		if (isEnabled)
			animateOn ();
		else
			animateOff ();
	}

	public void refresh(){
		// World 1 counts as unlocked whatever User reports.
		isEnabled = User.isWorldUnlocked(world) || world == 1;
		wasEnabled = isEnabled;
		// While this world waits for its unlock animation, the look is left as it is so that
		// Update can animate it.
		if (TransitionMenu.AnimateUnlockedWorld != world) {
			if (isEnabled)
				enableWorld();
			else {
				disableWorld();
			}
		}
	}	

	protected void animateOn(){
		// Effects appear 0.25 s after the call, and the world is shown unlocked 1.1 s after that,
		// about 1.35 s in all.
		Utils.CallDelayCoroutine(delegate() {
			effects.SetActive(true);
			Utils.CallDelayCoroutine(delegate() {
				animationEnd ();
			}, 1.1f, this);
		}, 0.25f, this);
	}

	protected void animationEnd(){
		padlock.SetActive (false);		
		enableWorld ();
	}

	protected void animateOff(){
		disableWorld ();
	}

	protected void enableWorld(){
		levelContainer.spriteName = "bg-orange";
		levelContainer.color = Palette.ORANGE;
		titleLabel.gradientTop = Color.white;
		titleLabel.gradientBottom = Color.white;
		titleLabel.text = Translate.l("label." + world + "world");
		// Progress is capped at 10, so a stored level of 12 reads "10/10".
		int current = User.getCurrentLevel (world);
		if (current > 10)
			current = 10;
		levelLabel.text = current + "/10";
		levelLabel.color = Color.black;
		image.color = Utils.brightenColor (Utils.fullColor, colorFactor);
		boss.color = Utils.brightenColor (Utils.fullColor, colorFactor);
		// Unlocked tiles click with a blip; disableWorld sets a failure sound for locked ones.
		container.GetComponent<PlaySoundFx>().Effect=soundFX.fx_blip;
		
		padlock.SetActive(false);
	}

	protected void disableWorld(){
		levelContainer.spriteName = "bg-orange";
		levelContainer.color = Palette.ORANGE;
		titleLabel.text = Translate.l("label." + world + "world");
		titleLabel.applyGradient = false;
		titleLabel.gradientTop = Color.white;
		titleLabel.gradientBottom = Color.white;
		padlock.SetActive(true);
		levelLabel.text = "...";
		levelLabel.color = Color.black;
		levelLabel.effectStyle = UILabel.Effect.None;
		image.color = Utils.darkenColor (Utils.fullColor, colorFactor);
		boss.color = Utils.darkenColor (Utils.fullColor, colorFactor);
		container.GetComponent<PlaySoundFx>().Effect=soundFX.btn_failure;
		lockUp.GetComponent<UISprite>().alpha = 1f;
		lockLow.GetComponent<UISprite>().alpha = 1f;
	}

	protected void selectedWorld(){
		// Locked tiles keep their look and do not change the current world.
		if (isEnabled) {
			TransitionMenu.CurrentWorld = world;
			container.color = Palette.GREEN;
			levelContainer.color = Palette.GREEN;
		}
	}

	protected void deselectedWorld(){
		if (isEnabled) {
			container.color = Palette.ORANGE;
			levelContainer.color = Palette.ORANGE;
		}
	}

	public void setSelected (bool selected){
		this.selected = selected;
		if(selected) selectedWorld();
		else deselectedWorld();
	}

	public override string ToString ()
	{
		return string.Format ("MenuWorld world:"+world+" isEnabled:"+isEnabled+" wasEnabled:"+wasEnabled);
	}

}
