/*
 * Runs the menu's shop scene. It loads the car and power-up catalog once from a JSON text asset
 * into static lists, and lays out a 3D shelf with one display box per item. The player steps
 * through the cars and power-ups by index and can buy with in-game money, with a store purchase,
 * or sell power-ups from slots. Slot and ownership changes are written back through User at once.
 * _carsG and _powersG are index-aligned with _cars and _powers, so anything that rebuilds one list
 * must rebuild the other the same way. Init must load the data and build the shelf before it
 * creates the item graphics.
 */
using UnityEngine;
using System.Collections;
using IP;
using System.Collections.Generic;
using System;
using System.Linq;

public class ShopManager : SceneSingleton<ShopManager> {

	/// <summary>
	/// Init turns this into _origRot, a Y rotation that every car box rests at and that all flag
	/// and rotation maths is measured from.
	/// </summary>
	public const int ROTATION_POSE = -120;

	public enum ShopState {NOTHING, CARS, POWERS, EDIT}
	public enum ItemShopState {BUYABLE, NO_MONEY, OWNED, NO_SLOTS, PURCHASED, MAX_POW, CANCELED, NOTHING, ERROR, NOT_VERIFIED}

	/// <summary>
	/// Slot is a struct kept in an array, so code such as _slots[i].powCount++ changes the stored
	/// element in place; a copy taken into a local would not write back.
	/// </summary>
	public struct Slot {
		public IPowerUp.powerUpType powType;
		public int powCount;
		public bool locked;

		public Slot(IPowerUp.powerUpType t, int c, bool l = true) {
			powType = t;
			powCount = c;
			locked = l;
		}
	}

	public static Slot slotEmpty = new Slot(IPowerUp.powerUpType.none, 0, false);

	private const float MAX_TIME_ANIM = 2;

	private bool _updated = false;
	
	/// <summary>
	/// Holds one box per entry of _cars, hidden-but-owned cars included, so _carsG[i] always shows
	/// _cars[i].
	/// </summary>
	public List<GameObject> _carsG = new List<GameObject>();
	private List<GameObject> _powersG = new List<GameObject>();
	
	private GameObject _piedistalloPrefab;
	private GameObject _scatolaPrefab;
	
	private static string _shopData;
	
	/// <summary>
	/// These catalog lists are static, so they outlive scene reloads; dataLoaded guards against
	/// parsing the catalog again.
	/// </summary>
	private static List<CarShop> _cars = new List<CarShop>();
	private static List<CarShop> _hiddenCars = new List<CarShop>();
	/// <summary>
	/// Maps each codeIndex to a car id, keeping the first car read for each codeIndex; the sorted
	/// dictionary keeps the keys in ascending order.
	/// </summary>
	public static SortedDictionary<int, int> CodeCars = new SortedDictionary<int, int>();
	private static List<PowerShop> _powers = new List<PowerShop>();
	
	private static Slot[] __slots = null;
	private static int _currentSlotActive = 0;
	
	private int _currentCarIndex, _currentPowerIndex;
	/// <summary>
	/// The larger of the car and power counts, which sets how many shelf columns _makeShelf builds.
	/// </summary>
	private static int _maxItem = 0;
	
	private ShopState _state;

	public int numSlot;

	private float _padTime;

	private int _animCarIndex = -1;
	
	/// <summary>
	/// Loads the catalog on first access. If dataLoaded is already set and the list is empty,
	/// _LoadShopData does nothing and the list stays empty.
	/// </summary>
	public static List<CarShop> Cars {
		get {
			if(_cars.Count == 0) {
				_LoadShopData();
			}
			return _cars;
		}
	}
	
	public static List<CarShop> HiddenCars {
		get {
			return _hiddenCars;
		}
	}
	
	public static List<PowerShop> PowerUps {
		get {
			return _powers;
		}
	}
	
	public GameObject PiedistalloPrefab {
		get {
			if(_piedistalloPrefab==null) {
				_piedistalloPrefab = Resources.Load<GameObject>("Prefabs/Shop/Piedistallo");
			}
			return _piedistalloPrefab;
		}
	}
	
	public GameObject ScatolaPrefab {			
		get {
			if(_scatolaPrefab==null) {
				_scatolaPrefab = Resources.Load<GameObject>("Prefabs/Shop/Scatola");
			}
			return _scatolaPrefab;
		}
	}
	
	/// <summary>
	/// Creates the slots on first read. InitSlots assigns through this setter before it reads
	/// Length, so the getter finds __slots set and does not recurse.
	/// </summary>
	private static Slot[] _slots {
		get {
			if(__slots==null) {
				InitSlots();
			}
			return __slots;
		} set {
			__slots = value;
		}
	}
	
	public static Slot[] Slots {
		get {
			return _slots;
		}
	}

	private static bool dataLoaded = false;

	public ShopState State {
		get { return _state; }
		set {
			if (_state != value) {
				_state = value;
			}
		}
	}
	
	/// <summary>
	/// The per-slot cap on stacked power-ups, taken from SlotManager; buyPowerup ignores it when
	/// SlotManager reports unlimited slots.
	/// </summary>
	public static int MAX_POW_COUNT {
		get {
			return SlotManager.getSlotLimit();
		}
	}

	
	/// <summary>
	/// Outside the menu scene the object destroys itself before base.Awake, Init or the store setup
	/// run.
	/// </summary>
	protected override void Awake() {
		if (ScenesManager.Instance.getCurrentScene () != ScenesManager.Scene.menu) {
			Debug.LogError("Transition Menu Must be initialized only in menu!");
			Destroy(gameObject);
			return;
		}
		
		base.Awake();
		
		Init();

		ShopPurchase.InitStore ();
	}

	/// <summary>
	/// The shop starts hidden; Activate turns it and its camera on when it is needed.
	/// </summary>
	private void Start() {
		gameObject.SetActive (false);
	}

	public void Activate() {
		gameObject.SetActive (true);
		transform.FindChild("Main Camera").gameObject.SetActive(true);
	}

	public void Deactivate() {
		gameObject.SetActive (false);
		transform.FindChild("Main Camera").gameObject.SetActive(false);
	}

	public void Reset() {
		_currentCarIndex = 0;
		_currentPowerIndex = 0;
		_state = ShopState.CARS;
	}

	/// <summary>
	/// When the id is 0 or is not found, this returns the first car's position and leaves
	/// _currentCarIndex unchanged; a match moves the index to that car.
	/// </summary>
	public Vector3 GetCarPositionId(int id) {
		if (id != 0) {
			for (int i = 0; i < _cars.Count; i++) {
				if(_cars[i].id == id){
					_currentCarIndex = i;
					return _carsG[i].transform.localPosition;
				}
			}
		}
		return _carsG[0].transform.localPosition;
	}


	public Vector3 GetNextCarPosition() {
		// Wraps forward: with 5 cars, index 4 becomes (4+1)%5 = 0.
		_currentCarIndex = (_currentCarIndex + 1) % _cars.Count;
		return _carsG[_currentCarIndex].transform.localPosition;
	}

	public Vector3 GetPrevCarPosition() {
		_currentCarIndex--;
		// Wraps backward: index 0 becomes -1 and is replaced by Count-1.
		_currentCarIndex = _currentCarIndex < 0 ? _cars.Count - 1 : _currentCarIndex;
		return _carsG[_currentCarIndex].transform.localPosition;
	}

	/// <summary>
	/// Works like GetCarPositionId, but matches by type, and a type that is not found leaves
	/// _currentPowerIndex unchanged.
	/// </summary>
	public Vector3 GetPowPositionType(IPowerUp.powerUpType t) {
		for (int i = 0; i < _powers.Count; i++) {
			if(_powers[i].type == t) {
				_currentPowerIndex = i;
				return _powersG[i].transform.localPosition;
			}
		}
		return _powersG[0].transform.localPosition;
	}

	public Vector3 GetNextPowPosition() {
		_currentPowerIndex = (_currentPowerIndex + 1) % _powers.Count;
		return _powersG[_currentPowerIndex].transform.localPosition;
	}

	
	public Vector3 GetPrevPowPosition() {
		_currentPowerIndex--;
		_currentPowerIndex = _currentPowerIndex < 0 ? _powers.Count - 1 : _currentPowerIndex;
		return _powersG[_currentPowerIndex].transform.localPosition;
	}

	/// <summary>
	/// This getter and the ones below read the entry at _currentCarIndex or _currentPowerIndex as
	/// set by the navigation methods.
	/// </summary>
	public CarShop GetCurrentCar() {
		return _cars [_currentCarIndex];
	}

	public int GetCurrentCarId() {
		return _cars [_currentCarIndex].id;
	}

	public float GetCurrentCarAcceleration() {
		return _cars [_currentCarIndex].acceleration;
	}

	public float GetCurrentCarSpeed() {
		return _cars [_currentCarIndex].maxSpeed;
	}

	public float GetCurrentCarHold() {
		return _cars [_currentCarIndex].roadHolding;
	}

	public bool IsCurrentCarOwned() {
		return _cars [_currentCarIndex].isOwned;
	}

	public bool IsCurrentCarSelected() {
		return _cars [_currentCarIndex].isCurrent;
	}
	
	public bool IsCurrentCarLocked() {
		return _cars [_currentCarIndex].isLocked;
	}
	
	public bool IsCurrentPowerLocked() {
		return _powers [_currentPowerIndex].isLocked;
	}

	public string GetCurrentCarName() {
		return _cars [_currentCarIndex].name;
	}
	
	public string GetCurrentCarCategory() {
		return _cars [_currentCarIndex].category;
	}

	public string GetCurrentCarPrice() {
		return _cars [_currentCarIndex].FormattedPrice;
	}
	
	public string GetCurrentPowPrice() {
		return _powers [_currentPowerIndex].FormattedPrice;
	}

	public static void SetCarFormattedPrice(int index, string f) {
		// Only MONEY cars take the formatted price from outside; cars of other buy types keep
		// their own.
		if (_cars [index].typeBuy == CarShop.CarBuyType.MONEY)
			_cars [index].FormattedPrice = f;
	}
	
	public int GetCurrentCarIndex() {
		return _currentCarIndex;
	}
	
	/// <summary>
	/// Looks in _hiddenCars when hidden is true, otherwise in _cars, and returns -1 when no car has
	/// the id.
	/// </summary>
	public static int GetCarIndexFromId(int id, bool hidden = false) {
		List<CarShop> c = hidden? _hiddenCars : _cars;
		for (int i = 0; i < c.Count; i++) 
			if (c [i].id == id) return i;

		return -1;
	}
	
	public int GetCurrentPowIndex() {
		return _currentPowerIndex;
	}

	public int GetCurrentItemIndex() {
		// EDIT browses cars, so it shares the car index.
		if (_state == ShopState.CARS || _state == ShopState.EDIT)
			return GetCurrentCarIndex ();
		else
			return GetCurrentPowIndex();
	}

	public string GetCurrentPowerName() {
		return _powers[_currentPowerIndex].name;
	}

	public int GetCurrentCarWorld() {
		return _cars [_currentCarIndex].world;
	}
	
	public CarShop.CarBuyType GetCurrentCarBuyType() {
		return _cars [_currentCarIndex].typeBuy;
	}
	
	public int GetTotalCars() {
		return _cars.Count;
	}
	
	public int GetTotalPowers() {
		return _powers.Count;
	}

	public IPowerUp.powerUpType GetSlotType(int index) {
		return _slots[index].powType;
	}

	public Slot GetSlotInfo(int index) {
		return _slots[index];
	}

	public static int GetCurrentSlotActive() {
		return _currentSlotActive;
	}

	public bool SetCurrentCarSelected() {
		// Must run before isCurrent is set: _ToggleCurrentCar only hides the pole and flag of cars
		// still marked current, which removes them from the previous choice.
		_ResetSelectedCar ();
		_cars [_currentCarIndex].isCurrent = true;
		AnimateSelection();
		User.setCurrentCar (_cars [_currentCarIndex].id);
		return true;
	}

	private void _ResetSelectedCar() {
		for (int i = 0; i < _cars.Count; i++) {
			_ToggleCurrentCar(i, false);
			_cars[i].isCurrent = false;
		}
	}
	
	/// <summary>
	/// Returns the first slot that is both empty (none) and unlocked, or -1 when there is none.
	/// </summary>
	public static int GetFirtsEmptySlot() {
		for (int i = 0; i < _slots.Length; i++) {
			if(_slots[i].powType == IPowerUp.powerUpType.none && !_slots[i].locked) {
				return i;	
			}
		}
		return -1;
	}
	
	/// <summary>
	/// The loop does not stop at a match, so this returns the last slot holding the type, or -1.
	/// </summary>
	public static int SearchSlotType(IPowerUp.powerUpType type) {
		int found = -1;
		for (int i = 0; i < _slots.Length; i++) {
			if(_slots[i].powType == type) {
				found = i;
			}
		}
		return found;
	}
	
	/// <summary>
	/// Sends cars to the money or virtual path by their buy type and powers to buyPowerup; EDIT and
	/// NOTHING report NOTHING to the callback.
	/// </summary>
	public void BuyCurrentElement(Action<ItemShopState> callback) {
		switch (_state) {
		case ShopState.CARS:
			var car = _cars [_currentCarIndex];
			if (car.typeBuy == CarShop.CarBuyType.MONEY) {
				_BuyCarWithMoney( car, callback);
			} else {
				_BuyCarWithVirtual( car, callback);
			}
			break;
		case ShopState.POWERS:
			var pow = _powers [_currentPowerIndex];
			buyPowerup (pow, callback);
			break;
		default:
			D.E("DEFAULT BUY NOTHING ");
			callback (ItemShopState.NOTHING);
			break;
		}
	}

	/// <summary>
	/// Each failure reports through the callback and returns before anything changes; money is
	/// taken only after a slot was updated. Example: price 100, money 250, a slot already holding 2
	/// of the type: the count becomes 3 and money 150.
	/// </summary>
	public static void buyPowerup(PowerShop p, Action<ItemShopState> callback) {
		if (User.getUserMoney () < p.price) {
			callback (ItemShopState.NO_MONEY);
			return;
		}
		
		int isSlotFreeContainer = SearchSlotType (p.type);

		if (isSlotFreeContainer != -1) {
			// Stacks onto the slot that already holds this type, unless it has reached
			// MAX_POW_COUNT and slots are not unlimited.
			if(_slots[isSlotFreeContainer].powCount >= MAX_POW_COUNT  && !SlotManager.isSlotUnlimited()) {
				callback (ItemShopState.MAX_POW);
				return;
			}
			_slots[isSlotFreeContainer].powCount++;
			User.setPowerUpCount(isSlotFreeContainer, _slots[isSlotFreeContainer].powCount);
			_currentSlotActive = isSlotFreeContainer;
		} else {
			int ind = GetFirtsEmptySlot();
			if (ind == -1) {
				callback (ItemShopState.NO_SLOTS);
				return;
			}
			_slots[ind].powType = p.type;
			// Emptied slots are set to count 0 by sellSlot and InitSlots, so the increment gives
			// 1, matching the value persisted below.
			_slots[ind].powCount++;
			User.setPowerUpType(ind, p.type);
			User.setPowerUpCount(ind, 1);
			_currentSlotActive = ind;
		}

		FlurryEvents.Instance.PowerUpBought (p.type);
		// The float price is cast to int, so a fractional price is cut down, for example 99.9
		// charges 99.
		User.setUserMoney (User.getUserMoney() - (int)p.price);
		callback (ItemShopState.PURCHASED);
	}
	
	/// <summary>
	/// Shows a wait modal and hands the purchase to ShopPurchase. When the result arrives, the
	/// modal is closed and the result is passed to callback whatever it is. An exception raised
	/// inside the try closes the modal and reports ERROR.
	/// </summary>
	private void _BuyCarWithMoney( CarShop c, Action<ItemShopState> callback) {
		try {
			WaitPanel.Instance.ShowModal ("label.loading", false);
			ShopPurchase.PurchaseCar ( c.id, (s) => {
				WaitPanel.Instance.CloseModal ();
				switch(s) {
					// OWNED and PURCHASED both grant and unwrap the car, but only a new purchase
					// is recorded as a bought event. The work runs after a 0.01 s delay through
					// CallDelayCoroutine.
					case ItemShopState.OWNED:
					case ItemShopState.PURCHASED:
						Utils.CallDelayCoroutine (() => {
							if (s == ItemShopState.PURCHASED) {
								FlurryEvents.Instance.CarBought (c.id);
							}
							User.setCarOwned (c.id, true, true);
							// Marks the entry at _currentCarIndex as read when the delayed action
							// runs, not through c.
							_cars [_currentCarIndex].isOwned = true;
							_UnwrapCurrentCar (true);
						}, 0.01f, this);
						break;
					case ItemShopState.ERROR:
						Utils.CallDelayCoroutine (() => {
							ModalPanel.Instance.ShowModal ("shop.buy.credits.fulfillment", "!");
						}, 0.01f, this);
						break;
				}
				callback (s);
			}, true );
		} catch (Exception) {
			WaitPanel.Instance.CloseModal ();
			callback (ItemShopState.ERROR);
		}
	}

	private void _BuyCarWithVirtual( CarShop c, Action<ItemShopState> callback ) {
		// The comparison uses the float price, but the deduction below truncates it to int.
		if (User.getUserMoney () < c.price) {
			callback (ItemShopState.NO_MONEY);
			return;
		}

		User.setUserMoney (User.getUserMoney() - (int)c.price);
		FlurryEvents.Instance.CarBought (c.id);
		User.setCarOwned (c.id, true, true);
		_cars [_currentCarIndex].isOwned = true;
		_UnwrapCurrentCar();
		callback (ItemShopState.PURCHASED);
	}
	
	/// <summary>
	/// Switches between the car and power shelves and keeps the place on each. Lowering the index
	/// and then calling GetNext returns the same item: power index 2 goes to 1, then Next gives 2.
	/// Index 0 goes to -1, and (−1+1)%n gives 0.
	/// </summary>
	public Vector3 GetNextStateShopPosition() {
		switch (_state) {
			case ShopState.CARS:
			case ShopState.EDIT:
				State = ShopState.POWERS;
				_currentPowerIndex--;
				return GetNextPowPosition();
			case ShopState.POWERS:
				State = ShopState.CARS;
				_currentCarIndex--;
				return GetNextCarPosition();
			default:
				return Vector3.zero;
		}
	}
	
	/// <summary>
	/// Parses the catalog only while dataLoaded is false, so it runs once unless RefreshShop(true)
	/// clears the flag. Cars are rebuilt from scratch each time. _powers is not cleared here, so a
	/// forced reload keeps the existing power entries.
	/// </summary>
	public static void _LoadShopData() {
		if (!dataLoaded) {
			dataLoaded = true;
			_cars.Clear ();
			_hiddenCars.Clear ();
			CodeCars.Clear ();
			_shopData = Resources.Load<TextAsset> ("Shop/shopCP").text;
			
			Dictionary<string,object> tmp = (Dictionary<string,object>)Json.Deserialize (_shopData);
			
			// Always true here, because _cars was cleared just above.
			if (_cars.Count == 0) {
				List<object> d = (List<object>)tmp ["cars"];
				
				int carCount = 0;
				
				for (int i = 0; i < d.Count; i++) {
					
					Dictionary<string,object> v = (Dictionary<string,object>)d [i];
					CarShop c = new CarShop (int.Parse (v ["id"].ToString ()),
                        Utils.GetFloat(v["price"]),
                        int.Parse (v ["level"].ToString ()),
                        int.Parse (v ["world"].ToString ()),
                        v ["name"].ToString (),
                        v ["cat"].ToString (),
                        int.Parse (v ["type"].ToString ()),
                        int.Parse (v ["prize"].ToString ()),
                        int.Parse (v ["carLevel"].ToString ()),
                        int.Parse (v ["codeIndex"].ToString()),
                        int.Parse (v ["overvoltPrice"].ToString())
                    );
					
					// Must run before the split below, because isOwned decides whether a HIDDEN
					// car is shown or kept back.
					_CheckUserCarsProperty (c);
					
					if (c.typeBuy == CarShop.CarBuyType.HIDDEN && c.isOwned == false) {
						_hiddenCars.Add (c);
					} else {
						// Prize cars that are shown are switched to VIRTUAL, so they are bought
						// with in-game money.
						if (c.isPrize)
							c.typeBuy = CarShop.CarBuyType.VIRTUAL;
						_cars.Add (c);
					}

					if (!CodeCars.ContainsKey (c.codeIndex)) {
						CodeCars.Add (c.codeIndex, c.id);
					}
					// A non-prize car with price 0 is granted to the user the first time the
					// catalog is read.
					if (c.isPrize == false && c.price == 0.0f && !User.isCarOwned(c.id)) {
						User.setCarOwned(c.id, true, false);
					}
					
					// Counts only non-prize cars whose buy type is not HIDDEN, so owned hidden
					// cars shown in _cars are left out of BuyableCars.
					if (!c.isPrize && c.typeBuy != CarShop.CarBuyType.HIDDEN)
						carCount++;
				}
				Client.BuyableCars = carCount;
				D.L("BUYABLECARS " + Client.BuyableCars, LogType.Log);
			}
			
			// Skipped when _powers already has entries, such as on a forced reload.
			if (_powers.Count == 0) {
				List<object> d = (List<object>)tmp ["powers"];
				
				for (int i = 0; i < d.Count; i++) {
					
					Dictionary<string,object> v = (Dictionary<string,object>)d [i];
					PowerShop p = new PowerShop (int.Parse (v ["id"].ToString ()),
                        Utils.GetFloat(v["price"]),
                        v ["model"].ToString (),
                        int.Parse (v ["type"].ToString ()),
                        int.Parse (v ["level"].ToString ()),
                        int.Parse (v ["world"].ToString ()),
                        v ["name"].ToString ()
                    );
					// Copies the stored slot contents for this type and may lock the power, so
					// slots are synced while the catalog loads.
					_CheckUserPowerupProperty (p);
					_powers.Add (p);
				}
			}
			
			_maxItem = Math.Max (_cars.Count, _powers.Count);
		}
	}
	
	private void _LoadCarsShopGraphics() {
		for (int a = 0; a < _cars.Count; a++) {
			if(_cars[a].typeBuy != CarShop.CarBuyType.HIDDEN) {
				_carsG.Add (InstantiateCarShopItemAtPosition(a));
			}
			else {
				// a hidden car in this list is owned: it keeps its place, as _carsG goes by the cars' index
				_carsG.Add (InstantiateCarShopItemAtPosition(a));
			}
		}
	}
	
	/// <summary>
	/// Builds one display box as a child of the shop. A car that is neither owned nor current sits
	/// in a Scatola at scale 0.6. Otherwise it stands on a Piedistallo at scale 0.8, with pole and
	/// flag shown when it is current. The box sits at x = _itemsPadding * i, so _makeShelf must
	/// have run first. The car's stats are copied into _cars[i] before its Car component is
	/// removed.
	/// </summary>
	public GameObject InstantiateCarShopItemAtPosition(int i) {
		GameObject box = new GameObject();
		GameObject carG = Resources.Load<GameObject>("Prefabs/Cars/"+_cars[i].model);
		
		Vector3 toAdj = _scaleCarShop;
		
		box.transform.parent = transform;
		box.name = "Box"+carG.name;
		
		if(!_cars[i].isOwned && !_cars[i].isCurrent) {
			// scaffale chiuso
			GameObject scatola = (GameObject)Instantiate(ScatolaPrefab);
			scatola.GetComponent<BoxManager>().ChangeTexture(_cars[i].name);
			scatola.transform.parent = box.transform;
			scatola.name = "Scatola";
			toAdj = _minScaleCarShop;
			
		} else {
			// scaffale aperto
			GameObject piedistallo = (GameObject)Instantiate(PiedistalloPrefab);
			piedistallo.transform.parent = box.transform;
			piedistallo.transform.localPosition += Vector3.up * 0.6f;
			piedistallo.name = "Piedistallo";
			if(_cars[i].isCurrent) {
				piedistallo.transform.FindChild("_g/Asta").gameObject.SetActive(true);
				piedistallo.transform.FindChild("_g/Bandiera").gameObject.SetActive(true);
				piedistallo.transform.localRotation = Quaternion.identity;
			}
		}
		
		carG = (GameObject)Instantiate(carG);
		carG.transform.parent = box.transform;
		carG.name = "Car";
		
		// A new GameObject starts at the world origin and parenting does not move it, so the box's
		// world x becomes _itemsPadding * i.
		box.transform.position += Vector3.right * _itemsPadding * i;
		carG.transform.localPosition += Vector3.up * 1.5f;
		carG.transform.localScale = toAdj;
		box.transform.localRotation = _origRot;
		
		_cars[i].acceleration = carG.GetComponent<Car>().acceleration;
		_cars[i].maxSpeed = carG.GetComponent<Car>().maxSpeed;
		_cars[i].roadHolding = carG.GetComponent<Car>().roadHolding;
		
		// Reads PrefabId before the Car component is destroyed below.
		carG.GetComponent<RaceSpecificAssets>().CarName = carG.GetComponent<Car>().PrefabId;
		
		Destroy(carG.GetComponent<Car>());
		
		return box;
	}

	/// <summary>
	/// Replaces the entry and rebuilds its box in the same index, which keeps _carsG aligned with
	/// _cars.
	/// </summary>
	public void RefreshCarShopItemAtPosition(CarShop car, int position)
	{
		Cars[position] = car;
		Destroy(_carsG[position]);
		_carsG[position] = InstantiateCarShopItemAtPosition(position);
	}
	
	private void _LoadPowersShopGraphics() {
		for (int a = 0; a < _powers.Count; a++) {			
			// Each power uses the prefab named Scatola plus its model. It is placed at column a
			// and shifted down by _downPosition, less half its own height, onto the lower shelf
			// row.
			GameObject powG = Resources.Load<GameObject>("Prefabs/Shop/Scatola"+_powers[a].model);
			powG = (GameObject)Instantiate(powG);
			powG.transform.parent = transform;
			powG.transform.position += Vector3.right * _itemsPadding * a + Vector3.down * (_downPosition - powG.transform.localScale.y / 2);
			_powersG.Add(powG);
		}
	}
	
	private static Vector3 _minScaleCarShop = new Vector3(0.6f, 0.6f, 0.6f);
	private static Vector3 _scaleCarShop = new Vector3(0.8f, 0.8f, 0.8f);
	
	private float _downPosition, _itemsPadding;
	
	/// <summary>
	/// Reads the spacing from the Scaffale prefab's _g child: scale z is the row drop and scale y
	/// is the column step. It then builds _maxItem columns of 2 shelves each, so 5 items give 10
	/// shelves: row 0 for cars, row 1 for powers.
	/// </summary>
	private void _makeShelf() {
		
		GameObject scaffale = Resources.Load<GameObject>("Prefabs/Shop/Scaffale");
		
		_downPosition = scaffale.transform.FindChild("_g").transform.localScale.z;
		_itemsPadding = scaffale.transform.FindChild("_g").transform.localScale.y;
		
		for (int a = 0; a < _maxItem; a++) {
			for (int j = 0; j < 2; j++) {
				GameObject newShelf = (GameObject)Instantiate(scaffale);
				newShelf.transform.parent = transform;
				newShelf.transform.position += Vector3.right * _itemsPadding * a;
				newShelf.transform.position += Vector3.down * _downPosition * j;
			}
		}
	}
	
	/// <summary>
	/// The user's current car is always marked owned. A car is locked when its world is locked or
	/// the user's level in that world is below the car's level. Overvolt data is reloaded from the
	/// string User keeps.
	/// </summary>
	private static void _CheckUserCarsProperty(CarShop car) {
		if (car.id == User.getCurrentCar()) {
			car.isCurrent = true;
			car.isOwned = true;
		} else {
			car.isOwned = User.isCarOwned(car.id);
		}
	
		car.isLocked = false;
		if(User.isWorldUnlocked(car.world)==false || User.getCurrentLevel(car.world)<car.level) {
			car.isLocked = true;
		}

		car.Overvolt.FillOvervoltFromString (User.GetCarOvervolt(car.id));
	}
	
	/// <summary>
	/// Re-reads ownership and locks for every car, and unpacks the box of owned MONEY cars. During
	/// Init it runs before the car graphics exist, so _carsG is empty and only the data is
	/// refreshed.
	/// </summary>
	public void RefreshCarsProperty() {
		if (_cars != null) {
			for (int i = 0; i < _cars.Count; i++) {
				_CheckUserCarsProperty(_cars[i]);
				if(_cars[i].isOwned && _cars[i].typeBuy == CarShop.CarBuyType.MONEY) {
					if( _carsG.Count>0 ) {
						_UnpackCarGraphics(_carsG[i]);
					}
				}
			}
			
		}
	}
	
	/// <summary>
	/// Swaps the box for a pedestal at once, with no animation; a box without a Scatola child is
	/// left unchanged.
	/// </summary>
	private void _UnpackCarGraphics(GameObject car) {
		// unwrap
		Transform scatolaT = car.transform.Find("Scatola");
		
		if(scatolaT!=null) {
			Destroy(scatolaT.gameObject);
			GameObject piedistallo = (GameObject)Instantiate(PiedistalloPrefab);
			piedistallo.transform.parent = car.transform;
			piedistallo.transform.localPosition = Vector3.zero;
			piedistallo.transform.localPosition += Vector3.up * 0.6f;
			piedistallo.transform.localRotation = Quaternion.identity;
			piedistallo.name = "Piedistallo";
			car.transform.Find("Car").localScale = _scaleCarShop;
		}
	}
	
	/// <summary>
	/// Reloads the type and count of every slot from User; the locked flags are not touched.
	/// </summary>
	public static void CheckUserPowerup() {
		for (int a = 0; a < _slots.Length; a++) {
			_slots[a].powType = User.getPowerUpType(a);
			_slots[a].powCount = User.getPowerUpCount(a);
		}
	}
	
	/// <summary>
	/// Only slots whose stored type equals p.type are updated. isLocked is only ever set to true
	/// here, never cleared.
	/// </summary>
	private static void _CheckUserPowerupProperty( PowerShop p) {
		for (int a = 0; a < _slots.Length; a++) {
			if(User.getPowerUpType(a) == p.type) {
				_slots[a].powType = User.getPowerUpType(a);
				_slots[a].powCount = User.getPowerUpCount(a);
			}
		}
		
		if(User.isWorldUnlocked(p.world)==false || User.getCurrentLevel(p.world)<p.level) {
			p.isLocked = true;
		}
	}
	
	/// <summary>
	/// Builds 3 empty slots. Slot a stays locked until world a+1 is unlocked, so slot 0 needs world
	/// 1 and slot 2 needs world 3.
	/// </summary>
	public static void InitSlots() {
		int slotCount = 3;
		
		_slots = new Slot[slotCount];
		for (int a = 0; a < _slots.Length; a++) {
			_slots[a].powType = IPowerUp.powerUpType.none;
			_slots[a].powCount = 0;
			if(User.isWorldUnlocked(a+1) == false) {
				_slots[a].locked = true;
			}
			else {
				_slots[a].locked = false;
			}
		}
	}
	
	/// <summary>
	/// Swaps the slots in memory, then persists type and count for both indices so User matches the
	/// new order.
	/// </summary>
	public static void swapSlot(int i, int j) {
		Slot tmp = _slots[i];
		_slots[i] = _slots[j];
		_slots[j] = tmp;
		
		User.setPowerUpType(i, _slots[i].powType);
		User.setPowerUpType(j, _slots[j].powType);
		User.setPowerUpCount(i, _slots[i].powCount);
		User.setPowerUpCount(j, _slots[j].powCount);
	}
	
	/// <summary>
	/// Refunds 75% of the shop price, truncated: 100 gives 75 and 10.5 gives 7. The method returns
	/// false without change when no power in the list has the slot's type, or when the refund
	/// rounds to 0 (price 1 gives 0.75, so 0). sellAll refunds and clears the whole stack;
	/// otherwise one unit is sold and the slot is cleared when it reaches 0. One sold event is
	/// recorded per unit.
	/// </summary>
	public static bool sellSlot(int slotPos, bool sellAll = false) {
		int price = 0;
		
		foreach (PowerShop p in _powers) {
			if(p.type == _slots[slotPos].powType) {
				price = (int)(p.price * 0.75);
				break;
			}
		}
		
		if(price == 0) {
			return false;
		}

		int toSell = 1;
		
		if(sellAll) {
			toSell = _slots[slotPos].powCount;
			User.addUserMoney(price * _slots[slotPos].powCount);
		}
		else {
			toSell = 1;
			User.addUserMoney(price * 1);
		}

		for (int i = 0; i < toSell; i++) {
			FlurryEvents.Instance.PowerUpSold(_slots[slotPos].powType);
		}


		if(sellAll) {
			_slots[slotPos].powType = IPowerUp.powerUpType.none;
			_slots[slotPos].powCount = 0;
			User.setPowerUpType(slotPos, IPowerUp.powerUpType.none);
			User.setPowerUpCount(slotPos, 0);
		} else {
			_slots[slotPos].powCount--;
			User.setPowerUpCount(slotPos, _slots[slotPos].powCount);
			if(_slots[slotPos].powCount == 0) {
				_slots[slotPos].powType = IPowerUp.powerUpType.none;
				User.setPowerUpType(slotPos, IPowerUp.powerUpType.none);
			}
		}
		return true;
	}
	
	/// <summary>
	/// An ind of -1 means the item at the current index of the active shelf.
	/// </summary>
	public void RotateItem(float qnt, int ind = -1) {
		switch (_state) {
			case ShopState.CARS:
			case ShopState.EDIT:
				_RotateCar(qnt, ind);
				break;
			case ShopState.POWERS:
				_RotatePower(qnt, ind);
				break;
		}
	}
	
	private void _RotateCar(float qnt, int ind = -1) {
		if(ind < 0) ind = _currentCarIndex;
		_carsG[ind].transform.Rotate(Vector3.up, qnt);
		if (_cars [ind].isCurrent) {
			// eulerAngles gives 0..360, so _origRot reads 240. Turning by 30 gives 270 and f = 30.
			// _RotateFlag then sets the flag's local Y to −30, which cancels the box's turn.
			float f = _carsG[ind].transform.localRotation.eulerAngles.y - _origRot.eulerAngles.y;
			_RotateFlag(f, ind);
		}
	}
	
	private void _RotatePower(float qnt, int ind = -1) {
		if(ind < 0) ind = _currentPowerIndex;
		_powersG[ind].transform.Rotate(Vector3.up, qnt);
	}
	
	private Quaternion _origRot;
	
	public void ResetRotationsItems() {
		ResetRotationCar();
		ResetRotationPower();
		
	}
	
	public void ResetRotationCar() {
		for (int a = 0; a < _carsG.Count; a++) {
			_carsG[a].transform.localRotation = _origRot;
			if(_cars [a].isCurrent) {
				float f = _carsG[a].transform.localRotation.eulerAngles.y - _origRot.eulerAngles.y;
				_RotateFlag(f, a);
			}
		}
	}
	
	/// <summary>
	/// Power boxes rest at identity, not at _origRot like the cars.
	/// </summary>
	public void ResetRotationPower() {
		for (int a = 0; a < _powersG.Count; a++) {
			_powersG[a].transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// Slides the box's gelatina left and its cartone forward by 28 over 0.7 s; when the cartone
	/// tween ends it calls _DestroyBoxCar by name. A new pedestal starts 25 units forward and
	/// slides into place at y 0.6 after a 0.5 s delay, overshooting to 1.2 at 80% of the tween. The
	/// car hops up to 6 and back down over 1.5 s. The rate prompt opens after 1.3 s.
	/// </summary>
	private void _UnwrapCurrentCar(bool money = false) {
		SoundManager.playFX(soundFX.fx_magic_whoosh, 1);
		
		const float timeWait = 1.5f;
		
		GameObject car = _carsG[_currentCarIndex].transform.FindChild("Car").gameObject;
		
		TweenPosition otp = TweenPosition.Begin(_carsG[_currentCarIndex].transform.FindChild("Scatola/gelatina").gameObject, 0.7f, Vector3.left * 28);
		TweenPosition t = TweenPosition.Begin(_carsG[_currentCarIndex].transform.FindChild("Scatola/cartone").gameObject, 0.7f, Vector3.forward * 28);
		t.eventReceiver = gameObject;
		t.callWhenFinished = "_DestroyBoxCar";
		
		GameObject piedistallo = (GameObject)Instantiate(PiedistalloPrefab);
		piedistallo.transform.parent = car.transform.parent;
		piedistallo.transform.localPosition = Vector3.up * 0.6f + Vector3.forward * 25.0f;
		piedistallo.transform.localRotation = Quaternion.identity;
		piedistallo.name = "Piedistallo";
		TweenPosition carT = TweenPosition.Begin(piedistallo.gameObject, 0.5f, piedistallo.transform.localPosition - Vector3.forward * 25.0f);
		carT.delay = timeWait - 1;
		SoundManager.playDelayedFX(soundFX.fx_woosh, carT.delay);
		carT.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f), 
			new Keyframe(0.8f, 1.2f), 
			new Keyframe(1.0f, 1.0f)
		);
		
		TweenPosition carS = TweenPosition.Begin(car, timeWait, Vector3.up * 6);
		carS.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f), 
			new Keyframe(0.4f, 1.0f), 
			new Keyframe(0.6f, 0.7f), 
			new Keyframe(0.8f, 1.0f), 
			new Keyframe(1.0f, 0.0f)
		);
		
		GameObject flame = Resources.Load<GameObject>("Prefabs/Shop/UnwrapEffect_flame");
		flame = (GameObject)Instantiate(flame);
		flame.transform.parent = transform;
		flame.transform.localPosition = _carsG[_currentCarIndex].transform.localPosition + Vector3.up * 1.0f + Vector3.forward * 0.0f;
		
		Utils.CallDelayCoroutine(() => {
			InstantiatedSingleton<FeedbackCheck>.Instance.PromptRateDialog(money, true);
		}, 1.3f, this);
	}

	public void FlashAnimCar(float delay = 0) {
		SoundManager.playDelayedFX(soundFX.fx_blip, delay);

		GameObject box = Resources.Load<GameObject>("Prefabs/Shop/UnwrapEffect_flash");
		// startDelay is set on the loaded prefab before it is instantiated, so the new copy starts
		// its particles after delay.
		box.GetComponent<ParticleSystem>().startDelay = delay;
		box = (GameObject)Instantiate(box);
		box.transform.parent = transform;
		box.transform.position = _carsG[_currentCarIndex].transform.position + Vector3.up * 4.0f + Vector3.forward * -3.0f;
	}

	/// <summary>
	/// Lays out a timeline from delay. With delay 0, the car pulses from scale 0.6 to 0.8 from 0 to
	/// 0.7 s. The pole grows along z from 0 to 1 from 0.7 to 1.0 s. The flag drops in from y 2 to
	/// its own height from 0.8 to 1.1 s. The flash fires at 1.1 s. The current car must already
	/// stand on a Piedistallo that has _g/Asta and _g/Bandiera children.
	/// </summary>
	public void AnimateSelection(float delay = 0) {
		var asta = _carsG [_currentCarIndex].transform.FindChild("Piedistallo/_g/Asta").gameObject;
		var flag = _carsG [_currentCarIndex].transform.FindChild("Piedistallo/_g/Bandiera").gameObject;
		var car = _carsG [_currentCarIndex].transform.FindChild("Car").gameObject;

		const float timeCar = 0.7f;
		const float timeHaste = 0.3f;

		car.transform.localScale = _minScaleCarShop;
		var carS = TweenScale.Begin (car, timeCar, _scaleCarShop);
		carS.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f), 
			new Keyframe(0.2f, 1.0f), 
			new Keyframe(0.4f, 0.0f), 
			new Keyframe(0.6f, 1.3f), 
			new Keyframe(0.9f, 0.7f), 
			new Keyframe(1.0f, 1.0f)
			);
		carS.delay = delay;

		asta.SetActive(true);
		asta.transform.localScale = new Vector3(asta.transform.localScale.x, asta.transform.localScale.y, 0);
		var stick = TweenScale.Begin(asta, timeHaste, asta.transform.localScale + Vector3.forward);
		stick.delay = delay + timeCar;
		SoundManager.playDelayedFX(soundFX.fx_whistleup_stick, stick.delay);

		Utils.CallDelayCoroutine (() => {
			flag.SetActive(true);
			// Keeps the flag's starting y as the target, because it is moved to y 2 on the next
			// line.
			var destScale = flag.transform.localPosition.y;
			flag.transform.localPosition = new Vector3(flag.transform.localPosition.x, 2f, flag.transform.localPosition.z);
			var flagT = TweenPosition.Begin (flag, timeHaste, flag.transform.localPosition + Vector3.up*(destScale - 2));
			flagT.delay = 0.1f;
		}, delay + timeCar, this);

		FlashAnimCar (delay + timeCar + timeHaste + 0.1f);
	}
	
	/// <summary>
	/// Called by the cartone tween in _UnwrapCurrentCar. DestroyImmediate removes the Scatola at
	/// once, and it looks it up from _currentCarIndex at that moment.
	/// </summary>
	private void _DestroyBoxCar() {
		DestroyImmediate(_carsG[_currentCarIndex].transform.FindChild("Scatola").gameObject);
	}
	
	private void _ToggleCurrentCar(int i, bool active) {
		// Only the current car has a pole and flag to toggle; the call does nothing for other
		// cars.
		if (_cars [i].isCurrent) {
			_carsG[i].transform.FindChild("Piedistallo/_g/Asta").gameObject.SetActive(active);
			_carsG[i].transform.FindChild("Piedistallo/_g/Bandiera").gameObject.SetActive(active);
		}
	}
	
	private void _RotateFlag(float angle, int index = -1) {
		if(index == -1) index = _currentCarIndex;
		Transform flagT = _carsG[index].transform.FindChild("Piedistallo/_g/Bandiera");
		flagT.localRotation = Quaternion.Euler(flagT.localEulerAngles.x, -angle, flagT.localEulerAngles.z);
	}
	
	/// <summary>
	/// _origRot must be set, and _makeShelf must fill the spacing fields, before the graphics
	/// builders run. The new lists drop the references to boxes that _DestroyShop has already
	/// destroyed.
	/// </summary>
	public void Init() {
		_origRot = Quaternion.Euler(Vector3.up * ROTATION_POSE);
		transform.Find("Main Camera").gameObject.SetActive(false);
		_carsG = new List<GameObject>();
		_powersG = new List<GameObject>();
		
		State = ShopState.CARS;
		_updated = false;
		_LoadShopData();
		RefreshCarsProperty();
		
		_makeShelf();
		_LoadCarsShopGraphics();
		_LoadPowersShopGraphics();
	}

	/// <summary>
	/// Works only in the menu scene. forced makes the next _LoadShopData reparse the cars. The
	/// object is activated first because Unity cannot start a coroutine on an inactive GameObject.
	/// </summary>
	public void RefreshShop(bool forced = false) {
		if (ScenesManager.Instance.getCurrentScene () == ScenesManager.Scene.menu) {
			if (forced)
				dataLoaded = false;
			gameObject.SetActive (true);
			StartCoroutine (_DestroyShop (() => {
				Init ();
			}));
		}
	}

	/// <summary>
	/// The camera is detached so the loop does not destroy it. Destroy takes effect only at the end
	/// of a frame, so without the yield childCount would never drop and the loop would never end.
	/// After the loop the camera is parented back and callback runs, which is Init when called from
	/// RefreshShop.
	/// </summary>
	private IEnumerator _DestroyShop(System.Action callback) {
		GameObject camera = transform.Find("Main Camera").gameObject;
		camera.transform.parent = null;
		
		while (transform.childCount > 0) {
			Destroy (transform.GetChild (0).gameObject);
			yield return new WaitForSeconds(0.0001f);
		}
		
		camera.transform.parent = transform;
		
		callback ();
	}

	public float GetShelfDelta() {
		return _itemsPadding;
	}

	/// <summary>
	/// Goes through Cars, so it may load the catalog, and returns null when no car has the id.
	/// </summary>
	public static CarShop GetCarById(int id) {
		if (Cars != null)
			for (int i = 0; i < Cars.Count; i++) 
				if (Cars [i].id == id)
					return Cars [i];
		return null;
	}

	/// <summary>
	/// Returns null when no power-up has the type.
	/// </summary>
	public static PowerShop GetPowerByType(IPowerUp.powerUpType t) {
		for (int i = 0; i < PowerUps.Count; i++) 
			if (PowerUps[ i ].type == t)
				return PowerUps[ i ];
		return null;
	}

	/// <summary>
	/// Serialized by Unity, so the curve comes from the inspector; it maps normalized time to a
	/// share of the total spin.
	/// </summary>
	public AnimationCurve curveOvervoltAnim;
	private float _timeAnimOvervolt = 0.0f;
	private const float _animOvervoltDuration = 2.0f;
	private Quaternion _startPositionOvervoltAnim;
	private bool _animateOvervolt = false;
	private Action _OnFinishAnimOvervolt;
	
	/// <summary>
	/// Records the car's current rotation as the base and starts the spin that Update runs, then
	/// spawns the electric and bolt effects near the car. cb runs once when the spin ends.
	/// </summary>
	public void StartAnimOvervoltCar(Action cb=null) {
		_timeAnimOvervolt = 0.0f;
		_startPositionOvervoltAnim = _carsG[_currentCarIndex].transform.localRotation;
		_animateOvervolt = true;
		_OnFinishAnimOvervolt = cb;

		GameObject elec = Resources.Load<GameObject>("Prefabs/Shop/FX_ELECTRIC_OVERVOLT");
		elec.GetComponent<ParticleSystem>().startDelay = 0.5f;
		elec = (GameObject)Instantiate(elec);
		elec.transform.parent = transform;
		elec.transform.position = _carsG[_currentCarIndex].transform.position + Vector3.up * 2.0f + Vector3.forward * -2.0f;
		
		GameObject bolt = Resources.Load<GameObject>("Prefabs/Shop/FX_BOLT_2");
		bolt = (GameObject)Instantiate(bolt);
		bolt.transform.parent = transform;
		bolt.transform.position = _carsG[_currentCarIndex].transform.position + Vector3.up * 4.0f + Vector3.forward * -4.0f;
	}

	private void _animOverCar() {
		if(_animateOvervolt) {
			_timeAnimOvervolt += Time.deltaTime;
			if(_timeAnimOvervolt <= _animOvervoltDuration) {
				Vector3 euler = _origRot.eulerAngles;
				// 1440 degrees is four full turns when the curve reaches 1. At 1 s into the 2 s
				// spin the curve is read at 0.5. The turn is applied on top of the recorded start
				// rotation.
				float yy = 1440 * curveOvervoltAnim.Evaluate( _timeAnimOvervolt / _animOvervoltDuration );
				_carsG[_currentCarIndex].transform.localRotation = Quaternion.Euler(Vector3.up * yy) * _startPositionOvervoltAnim;
			}
			else {
				// After 2 s the car keeps the rotation set on the last frame, and the finish
				// callback runs once.
				_animateOvervolt = false;
				if(_OnFinishAnimOvervolt!=null) {
					_OnFinishAnimOvervolt();
				}
			}
		}
	}
	
	void Update() {
		_animOverCar ();
	}

	/// <summary>
	/// Per ogni mondo suggerisce l'auto non di prizemoney più economica non ancora posseduta
	/// </summary>
	/// <param name="world">Il mondo corrente</param>
	/// <returns>Oggetto della classe carshop</returns>
	public static CarShop GetCarToSuggest(int world) {
		// Takes this world's VIRTUAL, non-prize cars the user does not own. Aggregate keeps the
		// cheapest, and the strict < keeps the earlier car on a tie. With no candidates the user's
		// current car is returned.
		List<CarShop> carOfWorld = new List<CarShop> ();
		foreach(var t in Cars) 
			if (t.world == world && t.typeBuy == CarShop.CarBuyType.VIRTUAL && !t.isPrize && !User.isCarOwned(t.id))
				carOfWorld.Add (t);
		if (carOfWorld.Count > 0) {
			return carOfWorld.Aggregate ((CarShop cmin, CarShop x) => cmin == null || x.price < cmin.price ? x : cmin);
		}
		return GetCarById(User.getCurrentCar());
	}

}
