using UnityEngine;

// ===========================================================================
//
// CUSTOMIZATION PANEL
//
// ===========================================================================
// This class shows the way to use the
// Car Customization within the web
// ===========================================================================
public class CustomizationPanel : MonoBehaviour {

    #region VAR
    
    public UILabel code;

    #endregion

    #region PUBLIC METHODS

    void OnEnable () {
        code.text = User.getWebSiteHashCode();
        // The counter grows on each enable. The suggestion appears only on exactly the third time,
        // and never for premium users.
        SuggestionPanel.IncreaseShowCustom();
        if (SuggestionPanel.GetShowCustom() == 3 && !User.isPremium()) {
            Utils.CallDelayCoroutine(delegate () {
                SuggestionPanel.Instance.Show(SuggestionPanel.SuggestionType.CUSTOMIZE, delegate () {
                    PurchasePanel.Instance.Show();
                }, null);
            }, .5f);
        }
    }

    void OnApplicationPause (bool pause) {
        // On resume, the waiting modal from GoToWebsite is closed if the customization panel is
        // still current.
        if (!pause) {
            Utils.CallDelayCoroutine(delegate () {                
                if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu &&
                    WaitPanel.Instance.isVisible && SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelCustomization) {
                    WaitPanel.Instance.CloseModal();
                }
            }, .5f);
        }
    }
    
    /// <summary>
    /// Opens a external link of the web site within native OS browser
    /// then track with flurry web opened and finally shows a waiting panel
    /// </summary>
    public void GoToWebsite () {
        // The link opens only once the modal is shown, so the waiting panel is up before the app
        // leaves.
        WaitPanel.Instance.onShowModal += delegate () {
            string url = "http://cars-customizer.example/customize/" + code.text + "?game=1";
            FlurryEvents.Instance.Web(FlurryEvents.WebCalls.carCustomization, url);
            Application.OpenURL(url);
        };
        WaitPanel.Instance.ShowModal("label.loading", false);
    }

    /// <summary>
    /// Goes to store call shows the shop panel
    /// </summary>
    public void GoToStore () {
        SceneSingleton<MenuButtons>.Instance.moveToShop();
    }

    #endregion
}
