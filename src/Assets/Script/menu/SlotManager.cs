using System;

// The power-up slots' capacity levels, kept as User's slot level: the power-ups of one type a slot holds at each
// level, then no limit past the last one.
public static class SlotManager
{
	private static readonly int[] limits = { 5, 10 };
	// credits to go from each level to the next
	private static readonly int[] costs = { 1000, 3000 };

	public static event Action onPurchase;

	public static int getSlotLimit()
	{
		return limits[Math.Min(User.getSlotLevel(), limits.Length - 1)];
	}

	public static bool isSlotUnlimited()
	{
		return User.getSlotLevel() >= limits.Length;
	}

	public static bool nextLevelUnlimited()
	{
		return User.getSlotLevel() + 1 >= limits.Length;
	}

	public static int nextLevelLimit()
	{
		return limits[Math.Min(User.getSlotLevel() + 1, limits.Length - 1)];
	}

	public static int nextLevelCost()
	{
		return costs[Math.Min(User.getSlotLevel(), costs.Length - 1)];
	}

	public static void buyNextLevel()
	{
		if (isSlotUnlimited())
			return;

		if (User.getUserMoney() < nextLevelCost())
		{
			ModalPanel.Instance.onClickOk += delegate {
				FlurryEvents.Instance.askToBuy(FlurryEvents.whyBuy.lowCredits);
				PurchasePanel.Instance.Show();
			};
			ModalPanel.Instance.ShowModal("shop.buy.noCredits", "!");
			return;
		}

		User.addUserMoney(-nextLevelCost());
		assignNextLevel();
	}

	public static void assignNextLevel()
	{
		if (isSlotUnlimited())
			return;

		User.setSlotLevel(User.getSlotLevel() + 1);

		if (onPurchase != null)
			onPurchase();
	}
}
