using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Thumbnail list for the current car: first a default thumb rendered from the car prefab, then one
/// thumb for each saved cloud customization.
/// </summary>
public class CarEditor : FinderBaseClass
{
	// grid delle thumbs
	private GameObject _thumbsGrid = null;
	private UIGrid _grid = null;

	// prefab della thumb
	private GameObject _prefabThumb = null;

	private bool _startLoad = false;

	// macchina di riferimento
	public Camera rCamera;
	RenderTexture rTexture;

	private ThumbManager defaultThumb = null;

	// tutti i carName cloud presenti (metto alert quando ne aggiungo di nuovi)
	private List<CloudCar> carShowed = new List<CloudCar>();
	
	// contatore per le thumbs
	private int thumbCounter = 0;

	// variabile di locking (true: ho giŕ richiamato il ShowNextThumb())
	private bool showingNextThumb = false;

	// positons 
	public Transform backButtonPosition;
	public Vector3 backButtonOriginalPosition;

	// back button
	public GameObject backButton;

	private UIScrollView _thumbsScrollView;
	private static CarEditor _instance = null;

	public static CarEditor Instance {
		get {
			return _instance;
		}
	}
	
	// inizializzazioni
	void Awake ()
	{
		_instance = this;

		// creo riferimenti agli oggetti grafici
		_thumbsScrollView = getScrollView("ThumbScroll");
		_thumbsGrid = getGO ("ThumbScroll/Grid");
		_grid = _thumbsGrid.GetComponent<UIGrid> ();
		_grid.onReposition = RepositionThumbsDel;
		_prefabThumb = getGO ("ThumbScroll/Grid/Thumb");

		// render texture
		rTexture = new RenderTexture (512, 512, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		// The render camera draws into this 512x512 texture, which LoadThumbsAsync copies into the
		// default thumb.
		rCamera.targetTexture = rTexture;
		rCamera.pixelRect = new Rect(0f, 0f, 512, 512);
	}

	void OnEnable ()
	{
		// Everything hooked up here is removed in OnDisable.
		Cloud.Instance.onGetCloudFiles += OnGetCloudFiles;

		// scroll-timer delle thumbs
		_thumbsScrollView.onStoppedMoving = delegate() {
			StartCoroutine(onStoppedMoving());
		};

		// ricarico al sync le nuove macchine
		Cloud.Instance.refreshCars (false, SceneSingleton<ShopManager>.Instance.GetCurrentCarId());

		// carico le thumbs
		StartCoroutine (LoadThumbsAsync ());
	}

	// controlla i visibility e lo fa solo se ci si trova sulla thumb che non va ancora caricata
	private IEnumerator onStoppedMoving ()
	{
		// The short delay lets the scroll settle before visibility is checked again.
		yield return new WaitForSeconds(0.15f);

		ThumbManager tm = null;
		foreach(Transform t in _grid.GetChildList())
		{
			// Every grid child, including the template, must have a "bgWhiteTexture" child.
			tm = t.Find("bgWhiteTexture").GetComponent<ThumbManager>();

			// se ho modificato la visibilitŕ attuale
			if(tm != null && t.gameObject.activeSelf)
			{
				tm.changedVisibility();
			}
		}

		Utils.UnloadUnusedAssets ();
	}

	void OnDisable ()
	{
		// The load queue is cleared and the coroutines are stopped before the thumbs are
		// destroyed, so no load keeps running on a destroyed thumb. Destroy is deferred to the end
		// of the frame, so assets are unloaded 0.1s later.
		Cloud.Instance.onGetCloudFiles -= OnGetCloudFiles;

		_thumbsScrollView.onStoppedMoving = null;

		// toglie le texture da caricare nella coda
		ThumbManager.textureLoadingQueue.Clear();

		// killo le coroutines
		StopAllCoroutines ();

		// distruggo le thumbs
		_DestroyThumbs ();

		// libero la memoria in seguito alla distruzione delle thumbs
		Utils.CallDelayCoroutine (delegate {
			Utils.UnloadUnusedAssets ();
		}, 0.1f);
	}

	//##################################################### CALLBACK CARICAMENTI ESTERNI

	/// <summary> Metodo richiamato quando l'elenco dei file auto nel cloud e aggiornato. </summary>
	private void OnGetCloudFiles ()
	{
		// If a scan is already running, this call is skipped through showingNextThumb.
		StartCoroutine(ShowNextThumb ());
	}

	//##################################################### CARICAMENTI ASINCRONI E VISIBILITA'
	private void _UpdateThumbsAsync (GameObject thumb, bool animate)
	{
		// riordino la griglia in caso ci siano nuovi elementi
		_grid.Reposition ();

		// richiamo il precaricamento delle thumb
		if (animate)
			thumb.transform.GetChild (0).GetComponent<ThumbManager> ().AnimateLoad ();
		else
			thumb.transform.GetChild (0).GetComponent<ThumbManager> ().SimpleLoad ();
	}

	private void resetThumbsData ()
	{
		// inizializzo i dati per la ricerca
		carShowed.Clear ();
		// Starts at -1, so the default thumb gets suffix and key "-1". The first cloud thumb gets
		// 0, and cloud thumbs 0 to 4 are animated while the rest load simply.
		thumbCounter = -1;
		showingNextThumb = false;
	}

	private IEnumerator LoadThumbsAsync ()
	{
		if (enabled)
        {
            resetThumbsData();

            // aspetto un frame finch<E9> il menu<FC> non č attivo
            yield return new WaitForEndOfFrame();

            // setup macchina
            int carName = SceneSingleton<ShopManager>.Instance.GetCurrentCarId();
            
            // istanzio prefab di riferimento della auto
            GameObject carRender = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Cars/Car" + carName));

            // setto la texture jugem di default
            carRender.GetComponent<RaceSpecificAssets>().setDefaultTexture();

            // elimino script dell'auto (attivit<E0> di rete nel thumb)
            Destroy(carRender.GetComponent<Car>());
            Utils.SetLayerRecursively(carRender, "CarParent");
            carRender.transform.parent = rCamera.transform;
            // Fixed pose in front of the render camera.
            carRender.transform.localPosition = new Vector3(0.17f, -2f, 18f);
            carRender.transform.localEulerAngles = new Vector3(4.5f, -130f, 11f);

            // aspetto un frame per permettere alla macchina di disegnarsi
            yield return new WaitForEndOfFrame();

            // creo thumb di default
            GameObject thumbGo = (GameObject)Instantiate(_prefabThumb);
            thumbGo.name += thumbCounter;
            thumbGo.SetActive(true);
            thumbGo.transform.parent = _thumbsGrid.transform;
            thumbGo.transform.localScale = Vector3.one;
            // Thumbs start fully transparent before their load call.
            thumbGo.GetComponent<UIWidget>().alpha = 0f;

            // ottengo manager thumb
            ThumbManager tManager = thumbGo.GetComponentInChildren<ThumbManager>();

            tManager.isDefault = true;
            tManager.Init(thumbCounter.ToString(), null);

            // imposto la texture image della thumb -> scattando la foto alla scena 3d del render
            tManager.getTexture("bgBlackTexture/PolaroidTexture").mainTexture = Utils.renderTextureTo2D(Utils.Compression.low, rTexture, TextureFormat.ARGB32, true);

            // distruggo game objects all'interno di camera render
            Utils.DestroyImmediateAllChildren(rCamera.transform);

            defaultThumb = tManager;

            thumbCounter++;

            // aggiorno la thumb async
            if (string.IsNullOrEmpty (User.getCarCustomization (carName)))
            {
                tManager.clicked = true;
            }

            // aggiorno la thumb
            _UpdateThumbsAsync(thumbGo, true);

            // aspetto un frame e inizio il caricamento asincrono delle thumbs
            yield return new WaitForEndOfFrame();

            StartCoroutine(ShowNextThumb());
        }
	}

	/// <summary>
	/// Adds one thumb per frame for each cloud car not shown yet. After a car that is online but
	/// not synched is added, the scan stops; the next OnGetCloudFiles continues it.
	/// </summary>
	public IEnumerator ShowNextThumb ()
	{
		// se ho tutto inizializzato e non sto giŕ disegnando una thumb (per evitare una race condition a cascata)
		if (enabled && showingNextThumb == false)
		{
			showingNextThumb = true;

			int carName = SceneSingleton<ShopManager>.Instance.GetCurrentCarId();
			OrderedDictionary cars = Cloud.Instance.getCars(carName);

			// controllo che ci siano macchine disponibili per il carName appena istanziato
			if (cars != null)
            {
				bool synchingFound = false;

				// controllo chiave per chiave
				foreach (DictionaryEntry car in cars)
                {
					// se ho giŕ trovato una macchina in synch interrompo il foreach
					if (synchingFound)
                        break;

					// controllo che la macchina indicate non sia giŕ stata mostrata
					if (!carShowed.Contains((CloudCar)car.Value))
                    {
						// se la macchina non č online la considero sync
						synchingFound = ((CloudCar)car.Value).isOnline () && !((CloudCar)car.Value).isSynched();

						carShowed.Add ((CloudCar)car.Value);

						// istanzio la nuova thumbs
						GameObject thumbGo = (GameObject)Instantiate(_prefabThumb);
						thumbGo.name += thumbCounter;
						thumbGo.SetActive(true);
						thumbGo.transform.parent = _thumbsGrid.transform;
						thumbGo.transform.localScale = Vector3.one;
						thumbGo.GetComponent<UIWidget>().alpha = 0f;

						// inizializzo la sua thumbs
						ThumbManager tManager = thumbGo.GetComponentInChildren<ThumbManager>();
						tManager.Init(car.Key.ToString(), (CloudCar)car.Value);

						// thumb cliccata
						if (User.getCarCustomization (carName) == ((CloudCar)car.Value).FileName)
                            tManager.clicked = true;
						
						// aggiorno la thumb
						_UpdateThumbsAsync(thumbGo, (thumbCounter < 5));

						thumbCounter++;
					}

					// Yields once per entry, including entries skipped because they were already
					// shown.
					yield return new WaitForEndOfFrame();
				}
			}

			// sblocco nuova chiamata a lavoro finito
			showingNextThumb = false;
		}
	}

	private void _DestroyThumbs ()
	{
		// The "Thumb" template is kept. Destroy is deferred, so childCount does not change during
		// the loop.
		for (int a = 0; a < _thumbsGrid.transform.childCount; a++)
		{
			if (_thumbsGrid.transform.GetChild (a).gameObject.name != "Thumb")
				Destroy (_thumbsGrid.transform.GetChild (a).gameObject);
		}
	}
	
	public static void RepositionThumbsDel ()
	{ RepositionThumbs(false); }
	/// <summary> Riposiziona tutte le thumbs in caso ci siano delle animazioni in corso. </summary>
	public static void RepositionThumbs(bool reset = false)
	{
		if (_instance != null)
        {
			// Every grid child, including the inactive template, must have a ThumbManager on its
			// first child.
			for (int a = 0; a < _instance._thumbsGrid.transform.childCount; a++)
				_instance._thumbsGrid.transform.GetChild(a).GetChild(0).GetComponent<ThumbManager>().Reposition(reset);
        }
	}

	/// <summary> Distrugge la thumb indicata in modo istantaneo. </summary>
	/// <param name="t">Thumb da distruggere.</param>
	public static void DeleteThumb(GameObject t)
	{
		// Immediate destroy, so Reposition already sees the grid without it. The default thumb is
		// then selected.
		DestroyImmediate(t);
		_instance._grid.Reposition();
		_instance.defaultThumb.OnClick();
	}

}
