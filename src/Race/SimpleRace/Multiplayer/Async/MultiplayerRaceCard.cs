/*
 * Shows one difficulty card. On enable it records its layout position and moves off screen for
 * PanelMPCards to animate it back. It then shows the difficulty's multiplier and tints itself in
 * that difficulty's colour, and a click asks the direct-game panel to create a random game at this
 * difficulty.
 */
using UnityEngine;

public class MultiplayerRaceCard : FinderBaseClass {

	public MultiplayerDifficulty difficulty;

	private UISprite bgStar;
	private UISprite bg;
	private UILabel points;
	private UILabel title;

	public Vector3 initialPosition;

	// Use this for initialization
	void Awake () {

		// Child sprites and labels are looked up once by hierarchy path, so renaming those objects
		// breaks this lookup.
		this.get<UIEventTrigger>("MPRaceCard").onClick.Add(new EventDelegate(OnClick));

		bgStar = getSprite("MPRaceCard/Texture/Thumb/Bg/BgStar");
		bg = getSprite("MPRaceCard/Texture/Thumb/Bg");
		points = getLabel("MPRaceCard/Texture/Thumb/Bg/BgStar/Star/Points");
		title = getLabel("MPRaceCard/Texture/Title/Label");
	}

	void OnEnable () {
		initialPosition = transform.localPosition;
		// The y is moved to 1.5 screen heights below the origin; for a 1080-pixel screen that is
		// -1620. PanelMPCards tweens the card back to initialPosition.
		transform.localPosition = new Vector3(initialPosition.x,-Screen.height * 1.5f,initialPosition.z);

		points.text = "x"+User.getDifficultyMultiplier(difficulty);

		switch(difficulty){
			case MultiplayerDifficulty.Easy:
			// Any difficulty not listed falls into the Easy styling.
			default:
				bg.color = Palette.MP_EASY;
				bgStar.color = Palette.MP_EASY;
				title.color = Palette.MP_EASY;
				title.text = Translate.l("label.easy", false);
				break;
			case MultiplayerDifficulty.Medium:
				bg.color = Palette.MP_MEDIUM;
				bgStar.color = Palette.MP_MEDIUM;
				title.color = Palette.MP_MEDIUM;
				title.text = Translate.l("label.medium", false);
				break;
			case MultiplayerDifficulty.Hard:
				bg.color = Palette.MP_HARD;
				bgStar.color = Palette.MP_HARD;
				title.color = Palette.MP_HARD;
				title.text = Translate.l("label.hard", false);
				break;

		}
	}

	void OnClick(){
		SceneSingleton<PanelMPMainDirect>.Instance.CreateRandomDirectGame(difficulty);
	}

}
