/*
 * Buys the credits pack held in Pkg: it shows a blocking wait panel and starts the store purchase.
 * When the store reports back, it grants credits and reports delivery or shows a modal, then
 * closes the wait panel.
 */
using UnityEngine;

public class CreditsInAppManager : MonoBehaviour
{
	public CreditsPkg Pkg { get; set; }

	public void Buy ()
	{
		// Nothing happens when the pack has no ID.
		if (!string.IsNullOrEmpty (Pkg.Id))
		{
			// parte la modale bloccante
			WaitPanel.Instance.ShowModal ("label.loading", false);

			// lancio acquisto
			ShopPurchase.PurchaseCredits (Pkg.Id, delegate(ShopManager.ItemShopState st) {

				D.L ("PurchaseCredits OnComplete " + st, LogType.Log);

				switch (st) {
				// nuovo acquisto
				case ShopManager.ItemShopState.PURCHASED:
						User.addUserMoney(Pkg.Qnt);
						ShopPurchase.ReportCreditsDelivery(Pkg.Id);
						break;

				// acquisto inevaso 
				case ShopManager.ItemShopState.OWNED:

						// Credits are granted as for a new purchase, then the fulfillment modal is
						// shown.
						User.addUserMoney(Pkg.Qnt);
						ShopPurchase.ReportCreditsDelivery(Pkg.Id);

						// The modal is deferred 0.01 s, so it opens after the wait panel below has
						// closed.
						Utils.CallDelayCoroutine (delegate {
							ModalPanel.Instance.ShowModal ("shop.buy.credits.fulfillment", "!");
						}, 0.01f, this);
						break;

				// utente ha annullato l'operazione
				case ShopManager.ItemShopState.CANCELED:
						// A cancelled purchase grants nothing and shows no modal.
						break;

				// problema sconosciuto
				case ShopManager.ItemShopState.NOTHING:
				case ShopManager.ItemShopState.ERROR:
				case ShopManager.ItemShopState.NOT_VERIFIED:
				default:
						// mostra modale if
						Utils.CallDelayCoroutine(delegate {
							ModalPanel.Instance.ShowModal("shop.buy.credits.fulfillment", "!");
						}, 0.01f, this);
						break;
				}

				// chiudo la modale 
				WaitPanel.Instance.CloseModal ();
			}, true);
		}
	}
}
