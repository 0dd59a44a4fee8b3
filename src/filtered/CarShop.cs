using System;

[Serializable]
public class CarShop : AShopItem
{
	public float acceleration;
	public float maxSpeed;
	public float roadHolding;
	public string category;

    public int carLevel = 1;
    public int codeIndex = 0;
	/// <summary> Il tipo di acquisto dell'auto indicata. </summary>
	public CarBuyType typeBuy;
	/// <summary> Indica se l'auto Ž stata sbloccata da un premio (TRUE) oppure comprata nello shop (FALSE) - valido solo per quelle VIRTUAL. </summary>
	public bool isPrize;
	public int overvoltPrice;
	public OvervoltCar Overvolt { get; set; }

	/// <summary>
	/// Model is "Car"+id, e.g. id 7 gives "Car7". Any non-zero prize marks a prize car. type is
	/// cast without a range check, so it must be 0, 1 or -1.
	/// </summary>
	public CarShop (int id, float price, int level, int world, string name, string category, int type, int prize, int cl = 1, int ci = 0, int op = 0)
    : base(id, price, level, world, "Car" + id.ToString(), name)
    {
		acceleration = 0;
		maxSpeed = 0;
		roadHolding = 0;
		this.category = category;

		this.typeBuy = (CarBuyType)type;

		if (prize == 0)
			this.isPrize = false;
		else
			this.isPrize = true;

		// A prize car that is not HIDDEN is always forced to VIRTUAL.
		if (isPrize && typeBuy != CarBuyType.HIDDEN)
			this.typeBuy = CarBuyType.VIRTUAL;

		// Formatted after typeBuy is final, so the € suffix goes only on cars that end up as
		// MONEY.
		this.FormattedPrice = Utils.formatCurrency (price);

		if (this.typeBuy == CarBuyType.MONEY)
			this.FormattedPrice += " " + '€';

        carLevel = cl;
        codeIndex = ci;
		overvoltPrice = op;

		Overvolt = new OvervoltCar();
    }
	
	public override string ToString ()
	{
		return string.Format ("[CarShop] {0} {1} {2} {3} {4}", id, acceleration, maxSpeed, roadHolding, model);
	}

	/// <summary> Tipo di acquisto disponibile nello shop per una focale auto. </summary>
	public enum CarBuyType
	{
		MONEY = 0,		// pagate in valuta reale.
		VIRTUAL = 1,	// Pagate in valuta virtuali (aka, inaccessibili nelle prime fasi).
		HIDDEN = -1		// Auto non visibile nello shop.
    };

    public enum SkillType
    {
        NONE = 0,
        ACCELERATION = 1,
        SPEED = 2,
        HOLDING = 3
    }
}
