/*
 * Displays one ranking prize tier. Awake caches the stamp, effect, reward and label widgets under
 * RankPrize and hides the object. Init stores an MRanksPrize and calls refresh, which tints the
 * widgets by medal, picks either the money texture or the power-ups group, fills in the quantity
 * and position range, and then shows the object. OnEnable repeats refresh only once a prize has
 * been stored, so the object stays hidden until Init has run.
 */
using UnityEngine;

public class RankingPrize : FinderBaseClass
{
	private UISprite stamp;
	private UISprite label;
	private UISprite effect1;
	private UISprite effect2;

	private UITexture reward;
	private UILabel quantity;
	private UILabel fromTo;
	private GameObject powerups;

	public Texture2D highMoney;
	public Texture2D mediumMoney;
	public Texture2D lowMoney;
		
	/// <summary>
	/// Prize data set by Init; refresh reads it on every call, so refresh must not run before Init.
	/// </summary>
	private MRanksPrize rp;

	void Awake()
	{
		effect1 = getSprite("RankPrize/Effect1");
		effect2 = getSprite("RankPrize/Effect2");
		stamp = getSprite("RankPrize/SpriteStamp");
		label = getSprite("RankPrize/SpriteStamp/SpriteLabel");
		fromTo = getLabel("RankPrize/SpriteStamp/SpriteLabel/Label");

		reward = getTexture("RankPrize/SpriteStamp/SpriteReward");
		powerups = getGO("RankPrize/SpriteStamp/Powerups");
		quantity = getLabel("RankPrize/SpriteStamp/Quantity");

		// Hidden until Init supplies data; OnEnable skips refresh while rp is still null.
		this.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		if(rp != null)
		{
			refresh();
		}
	}

	public void Init(MRanksPrize rp)
	{
		this.rp = rp;
		refresh();
	}

	public void refresh()
	{
		// The medal picks the tint and the money texture, and only GOLD turns the two effect
		// sprites on. A medal outside these three cases leaves the previous colors, texture and
		// effect visibility in place.
		switch(rp.Medal)
		{
		case RanksPrize.GOLD:
			effect1.gameObject.SetActive(true);
			effect2.gameObject.SetActive(true);

			effect1.color = Palette.RANKING_GOLD;
			effect2.color = Palette.RANKING_GOLD;
			stamp.color = Palette.RANKING_GOLD;
			label.color = Palette.RANKING_GOLD;
			reward.mainTexture = highMoney;
			break;
		case RanksPrize.SILVER:
			effect1.gameObject.SetActive(false);
			effect2.gameObject.SetActive(false);

			effect1.color = Palette.RANKING_SILVER;
			effect2.color = Palette.RANKING_SILVER;
			stamp.color = Palette.RANKING_SILVER;
			label.color = Palette.RANKING_SILVER;
			reward.mainTexture = mediumMoney;
			break;
		case RanksPrize.BRONZE:
			effect1.gameObject.SetActive(false);
			effect2.gameObject.SetActive(false);

			effect1.color = Palette.RANKING_BRONZE;
			effect2.color = Palette.RANKING_BRONZE;
			stamp.color = Palette.RANKING_BRONZE;
			label.color = Palette.RANKING_BRONZE;
			reward.mainTexture = lowMoney;
			break;
		}

		// Power-up prizes show the powerups group instead of the money texture; every other type
		// shows the texture chosen above.
		if(rp.Type == PrizeType.POWERUPS)
		{
			reward.gameObject.SetActive(false);
			powerups.SetActive(true);
		}
		else
		{
			reward.gameObject.SetActive(true);
			powerups.SetActive(false);
		}

		quantity.text = Utils.formatCurrency(rp.Value, 0, false);
		// Position range, e.g. From 4 and To 10 gives "4° - 10°".
		fromTo.text = rp.From + "° - " + rp.To + "°";

		// When the parents are active, activating here fires OnEnable, which runs refresh once
		// more with the same data; that second pass finds activeSelf true and stops.
		if(!this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
		}
	}
}
