/*
 * Sends a purchase-page analytics event, then opens the purchase panel when clicked.
 */
using UnityEngine;

public class UserMoneyManager : MonoBehaviour
{
    public void OnClick()
    {
        FlurryEvents.Instance.PurchasePage();
        PurchasePanel.Instance.Show();
    }
}
