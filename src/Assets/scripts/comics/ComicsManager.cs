/*
 * Plays one comic panel and then changes scene. setComic stores the world, number and target scene
 * in static fields before this scene runs. Awake indexes the child ComicPanels by name with the
 * manager's own name removed, and OnEnable picks the panel keyed "world_number". Update starts
 * that panel on the first frame and leaves when the comic is finished. Escape either advances the
 * current step or leaves early.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComicsManager : SceneSingleton<ComicsManager>
{
	private bool skipped = false;
	private bool comicIsFinished = false;
	
	private ComicPanel currentPanel;
	private Dictionary<string, ComicPanel> panels = new Dictionary<string, ComicPanel>();
	private bool playing = false;
	
	/// <summary>
	/// Static fields keep these values across scene loads; the defaults (menu, 1, 1) apply if
	/// setComic is never called.
	/// </summary>
	private static ScenesManager.Scene scene = ScenesManager.Scene.menu;
	private static int world = 1;
	private static int number = 1;

	public static void setComic( int w, int n, ScenesManager.Scene sceneToLoad )
	{
		world = w;
		number = n;
		scene = sceneToLoad;
	}
	
	protected override void Awake()
	{
		base.Awake();
		Utils.DiscardNativeBackButton();
		PrefabSingleton<SoundManager>.Instance.playMusic(soundTrack.soundtrack_comics);
		
		foreach(var p in gameObject.transform.GetComponentsInChildren<ComicPanel>(true))
		{
			// For example, a manager named Comics with a child named Comics1_1 gives the key
			// "1_1"; two children yielding the same key make Add throw.
			panels.Add(p.gameObject.name.Replace (gameObject.name,string.Empty), p);
		}
	}
	
	void OnEnable()
	{
		InstantiatedSingleton<KeyListener>.Instance.onEscapePress += skipAnimation;
		// A world and number with no matching child panel makes this lookup throw.
		currentPanel = panels[world + "_" + number];
	}
	
	void OnDisable()
	{
		InstantiatedSingleton<KeyListener>.Instance.onEscapePress -= skipAnimation;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Utils.InitNativeBackButton();
	}
	
	void Update()
	{
		// The playing flag ensures the panel is activated and started only once.
		if(!playing)
		{
			playing = true;
			currentPanel.gameObject.SetActive(true);
			currentPanel.play ();
		}
		else if(comicIsFinished)
		{
			ScenesManager.Instance.smoothChangingSceneTo(scene, null);
		}
	}
	
	public void skipAnimation()
	{
		// Escape during a step only advances that step; once nothing is playing, the first escape
		// changes scene, and skipped stops later presses from requesting it again.
		if(currentPanel.isPlaying)
		{
			currentPanel.skipStep();
		}
		else if(!skipped)
		{
			skipped = true;
			ScenesManager.Instance.smoothChangingSceneTo(scene, null);
		}
	}
}
