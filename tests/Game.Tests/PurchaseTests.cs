using Xunit;

// In-app purchases through ShopPurchase and the game's billing listener: the store answers unpaid unless
// this test pays, and a paid purchase is delivered only when the game server verifies it.
public class PurchaseTests : GameTest
{
	[Fact]
	public void ACreditsPackIsDeliveredOnlyWhenPaidAndVerifiedByTheServer()
	{
		bool registered = false, connected = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { registered = true; });
		http.TestConnection(delegate(bool c) { connected = c; });
		// Both the registration and the connection test must finish before the billing listener
		// starts, because the purchases below go through the game server.
		RunUntil(() => registered && connected);
		ShopPurchase.Init();

		// The store has no answer set yet, so the purchase comes back canceled and nothing is
		// delivered.
		Assert.Equal(ShopManager.ItemShopState.CANCELED, Buy("virtual1"));

		GoogleIAB.testPurchaseAnswer = Paid("virtual1");
		// The store pays, but the server does not verify, so the pack stays undelivered.
		Assert.Equal(ShopManager.ItemShopState.NOT_VERIFIED, Buy("virtual1"));

		server.VerifyPurchases = true;
		try
		{
			GoogleIAB.testPurchaseAnswer = Paid("virtual2");
			Assert.Equal(ShopManager.ItemShopState.PURCHASED, Buy("virtual2"));
		}
		finally
		{
			// Turned off even when an assert fails, so later tests find verification off.
			server.VerifyPurchases = false;
		}
	}

	static GooglePurchase Paid(string sku)
	{
		return new GooglePurchase { productId = sku, orderId = "order-" + sku, purchaseToken = "token-" + sku, signature = "signature", originalJson = "{}" };
	}

	static ShopManager.ItemShopState Buy(string pack)
	{
		// Nullable so the wait can tell "no answer yet" from any state the callback brings.
		ShopManager.ItemShopState? state = null;
		ShopPurchase.PurchaseCredits(pack, delegate(ShopManager.ItemShopState s) { state = s; });
		RunUntil(() => state != null);
		return state.Value;
	}
}
