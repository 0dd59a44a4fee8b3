/*
 * Fixed RGB colours for the interface, each built once as a static readonly field because Color is
 * a struct and cannot be const; the three-argument constructor leaves alpha at 1.
 */
using UnityEngine;

// The colours of the interface.
public static class Palette
{
	/// <summary>
	/// GREEN, RED and ORANGE are repeated by value in later fields, so editing one of them does not
	/// change its twins.
	/// </summary>
	public static readonly Color GREEN = new Color(0.45f, 0.75f, 0.15f);
	public static readonly Color ORANGE = new Color(1f, 0.55f, 0.1f);
	public static readonly Color RED = new Color(0.85f, 0.15f, 0.15f);
	public static readonly Color FINAL_LEVEL_COLOR = new Color(0.6f, 0.2f, 0.75f);

	/// <summary>
	/// MP_EASY and MP_HARD equal GREEN and RED, while MP_MEDIUM has more green (0.7) than ORANGE
	/// (0.55).
	/// </summary>
	public static readonly Color MP_EASY = new Color(0.45f, 0.75f, 0.15f);
	public static readonly Color MP_MEDIUM = new Color(1f, 0.7f, 0.1f);
	public static readonly Color MP_HARD = new Color(0.85f, 0.15f, 0.15f);

	/// <summary>
	/// POWUP_BOOST, POWUP_MAGNET and POWUP_ROCKET repeat ORANGE, RED and GREEN.
	/// </summary>
	public static readonly Color POWUP_BG_COUNTER = new Color(0.2f, 0.45f, 0.7f);
	public static readonly Color POWUP_BOOST = new Color(1f, 0.55f, 0.1f);
	public static readonly Color POWUP_MAGNET = new Color(0.85f, 0.15f, 0.15f);
	public static readonly Color POWUP_ROCKET = new Color(0.45f, 0.75f, 0.15f);
	public static readonly Color POWUP_SHIELD = new Color(0.2f, 0.6f, 0.95f);

	public static readonly Color RANKING_GOLD = new Color(1f, 0.8f, 0.2f);
	public static readonly Color RANKING_SILVER = new Color(0.75f, 0.75f, 0.8f);
	public static readonly Color RANKING_BRONZE = new Color(0.8f, 0.5f, 0.25f);
}
