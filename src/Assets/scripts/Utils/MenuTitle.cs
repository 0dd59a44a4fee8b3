/*
 * Sets the header label from a translation key each time the object is enabled. The key is chosen
 * by the current scene and, in the menu scene, by which TransitionMenu panel is showing.
 */
using UnityEngine;

public class MenuTitle : FinderBaseClass {

	void OnEnable()
	{
		// The camera editor scene gets its own title and skips the panel checks.
		if(ScenesManager.Instance.getCurrentScene () == ScenesManager.Scene.camera_editor){
			getLabel("Label").text=Translate.l("label.captureTexture");
			return;
		}

		// In any other scene the label text is left unchanged.
		if (ScenesManager.Instance.getCurrentScene ()==ScenesManager.Scene.menu){
			if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelWorld) {
				getLabel("Label").text=Translate.l("label.selectWorld");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelLevel) {
				// The key embeds the current world number, so world 3 reads "label.3world.title".
				getLabel("Label").text=Translate.l("label." + TransitionMenu.CurrentWorld + "world.title");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelShop) {
				getLabel("Label").text=Translate.l("label.shop");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelMPMain) {
				// All three multiplayer panels share one title.
				getLabel("Label").text=Translate.l("label.multiplayer");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelMPStats) {
				getLabel("Label").text=Translate.l("label.multiplayer");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelMPRanking) {
				getLabel("Label").text=Translate.l("label.multiplayer");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelFBFriends) {
				getLabel("Label").text=Translate.l("label.friends.button");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelFBFriends) {
				getLabel("Label").text=Translate.l("label.friends.button");
			} else if (SceneSingleton<TransitionMenu>.Instance.getCurrentPanel() == SceneSingleton<TransitionMenu>.Instance.PanelOptions) {
				getLabel("Label").text=Translate.l("label.options");
			}
		}
	}
}
