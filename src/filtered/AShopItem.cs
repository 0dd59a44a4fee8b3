using System;

/// <summary>
/// Base for shop entries. isOwned and isCurrent start false, isLocked keeps its default false, and
/// FormattedPrice starts null.
/// </summary>
[Serializable]
public abstract class AShopItem
{
	public int id;
	public bool isOwned;
	public bool isCurrent;
	public float price;
	public int level;
	public string model;
	public string name;
	public int world;
	public bool isLocked;
	/// <summary> Cache del prezzo formattato rispetto alla valuta. Č compito del controllo che lo usa reggere l'icona. </summary>
	private string _formattedPrice;

	public AShopItem (int id, float price, int level, int world, string model, string name = "Default")
	{
		this.id = id;
		this.price = price;
		this.level = level;
		this.model = model;
		this.isOwned = false;
		this.isCurrent = false;
		this.name = name;
		this.world = world;
	}

	/// <summary>
	/// Plain cache that subclasses such as CarShop fill in; no formatting happens here.
	/// </summary>
	public string FormattedPrice {
		get { return _formattedPrice; } 
		set { _formattedPrice = value; }
	}

}
