// A car's three Overvolt skills (acceleration, speed, holding), 0 or 1 each, kept as a 3-character string ("000").
public class OvervoltCar
{
	public int overvoltAcc = 0;
	public int overvoltSpeed = 0;
	public int overvoltHold = 0;

	public void FillOvervoltFromString(string s)
	{
		overvoltAcc = s[0] == '1' ? 1 : 0;
		overvoltSpeed = s[1] == '1' ? 1 : 0;
		overvoltHold = s[2] == '1' ? 1 : 0;
	}

	public string GetOvervoltStringFormat()
	{
		return string.Empty + overvoltAcc + overvoltSpeed + overvoltHold;
	}

	public void SetOvervoltSkill(CarShop.SkillType type)
	{
		switch (type)
		{
		case CarShop.SkillType.ACCELERATION:
			overvoltAcc = 1;
			break;
		case CarShop.SkillType.SPEED:
			overvoltSpeed = 1;
			break;
		case CarShop.SkillType.HOLDING:
			overvoltHold = 1;
			break;
		}
	}
}
