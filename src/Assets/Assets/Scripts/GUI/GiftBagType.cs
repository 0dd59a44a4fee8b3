/// <summary>
/// Three kinds, Powerup, Car and Credits, numbered 0, 1 and 2 by default.
/// </summary>
public enum GiftBagType
{
	Powerup,
	Car,
	Credits
}
