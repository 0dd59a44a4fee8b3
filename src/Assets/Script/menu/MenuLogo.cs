/*
 * Shows the menu logo, replays its particle effect every five seconds and answers taps with a horn
 * sound and an achievement. On load it destroys itself unless keepInScene is set, or the splash
 * panel is current and TransitionMenu.isNextFromFuture is false.
 */
using UnityEngine;

public class MenuLogo : MonoBehaviour {
    public bool keepInScene;
    private GameObject particleEffect;
    private float lastTime;
    private float deltaTime = 5f;
    private int count;

    private void Awake() {
        particleEffect = this.gameObject.transform.FindChild("effect").gameObject;
        particleEffect.layer = LayerMask.NameToLayer("2DLayerParticle");
        if (!keepInScene) {
            if (TransitionMenu.isNextFromFuture() || SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() != SceneSingleton<TransitionMenu>.Instance.PanelSplash) {
                Destroy(gameObject);
            }
        }
    }

    private void Start() {
        this.lastTime = Time.time;
    }

    private void Update() {
        // Each five-second reactivation also resets the debug tap count.
        if ((Time.time - this.lastTime > this.deltaTime) && Client.GlobalActiveAnim) {
            this.lastTime = Time.time;
            particleEffect.SetActive(true);
            this.count = 0;
        }
    }

    // --------------------------------- GAMEOBJECT EVENTS
    private void OnClick() {
        if (Client.debug) { User.deleteLocalData(); }
        SoundManager.playFX(soundFX.clacson_car_10);
        AchievementManager.setAchievementUnlocked("sound1", true, false);
        
        // When Client.debug is set, more than 10 taps, so the 11th, inside one five-second window
        // grant premium and set worlds 1 to 3 to level 10. Every debug tap has already deleted
        // local data above.
        if (Client.debug) {
            this.count += 1;
            if (this.count > 10) {
                this.count = 0;
                User.AssignPremium(true);
                for (int i = 0; i < 3; i++) {
                    User.setWorldUnlocked(i + 1, true);
                    User.setCurrentLevel(i + 1, 10);
                }
                NotificationPanel.Instance.ShowToast("World Unlocked!", 3);
            }
        }
    }
}
