/*
 * Switches scenes by Scene member name, either at once or in the background. A background load can
 * be held, loaded but inactive, in prepared until ActivatePreparedLevel opens it. Coroutines on
 * this object call the given callbacks once a load is done.
 */
using System;
using System.Collections;
using UnityEngine;

// Loads the game's scenes (Scenes/<Scene member name>); kept across scene loads.
public class ScenesManager : Singleton<ScenesManager>
{
	public enum Scene
	{
		none = -1,
		splash,
		dialogLogoffensive,
		dialogQrcode,
		menu,
		mp_menu,
		comics,
		race_scene,
		camera_editor,
	}

	private Scene preparedScene = Scene.none;
	private AsyncOperation prepared;

	public Scene getCurrentScene()
	{
		Scene scene;
		// TryParse also accepts numeric strings, so IsDefined rejects those that match no member;
		// anything else gives none.
		if (Enum.TryParse(Application.loadedLevelName, out scene) && Enum.IsDefined(typeof(Scene), scene))
			return scene;
		return Scene.none;
	}

	public bool isRaceScene()
	{
		return getCurrentScene() == Scene.race_scene;
	}

	public void changingSceneTo(Scene scene, Action onDone = null)
	{
		Application.LoadLevel(scene.ToString());
		if (onDone != null)
			StartCoroutine(AfterLoad(onDone));
	}

	private IEnumerator AfterLoad(Action onDone)
	{
		// the load is carried out at the end of this frame
		yield return null;
		onDone();
	}

	// loads in the background, then opens the scene
	public void smoothChangingSceneTo(Scene scene, Action onDone = null)
	{
		StartCoroutine(LoadAsync(Application.LoadLevelAsync(scene.ToString()), onDone));
	}

	private IEnumerator LoadAsync(AsyncOperation operation, Action onDone)
	{
		yield return operation;
		if (onDone != null)
			onDone();
	}

	// activate false: the scene waits, loaded, for ActivatePreparedLevel; onReady when it is loaded (and opened if activate)
	public void PrepareLoadAsync(Scene scene, bool activate, Action onReady = null, ThreadPriority priority = ThreadPriority.Normal)
	{
		AsyncOperation operation = Application.LoadLevelAsync(scene.ToString());
		operation.priority = (int)priority;
		// With allowSceneActivation false, Unity halts the load at 0.9 progress and leaves isDone
		// false until activation is allowed.
		operation.allowSceneActivation = activate;
		if (!activate)
		{
			preparedScene = scene;
			// Only one held scene is kept; a second held prepare replaces it here.
			prepared = operation;
		}
		StartCoroutine(WaitPrepared(operation, onReady));
	}

	private IEnumerator WaitPrepared(AsyncOperation operation, Action onReady)
	{
		// Waits for isDone when activating, but only up to 0.9 progress when held, since a held
		// load never finishes.
		while (!operation.isDone && (operation.allowSceneActivation || operation.progress < 0.9f))
			yield return null;
		if (onReady != null)
			onReady();
	}

	public void ActivatePreparedLevel(Scene scene, Action onDone = null)
	{
		// Without a matching held load, the scene is loaded at once instead.
		if (prepared == null || preparedScene != scene)
		{
			changingSceneTo(scene, onDone);
			return;
		}
		AsyncOperation operation = prepared;
		// Cleared before activation so the same operation cannot be activated twice.
		prepared = null;
		preparedScene = Scene.none;
		operation.allowSceneActivation = true;
		StartCoroutine(LoadAsync(operation, onDone));
	}

	public IEnumerator PrepareAdditiveAsync(string sceneName, Action<AsyncOperation> onLoaded)
	{
		AsyncOperation operation = Application.LoadLevelAdditiveAsync(sceneName);
		yield return operation;
		if (onLoaded != null)
			onLoaded(operation);
	}
}
