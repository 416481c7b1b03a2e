/*
 * Shows the player's owned cars in a pooled scrolling list, lets them pick one, and makes the pick
 * the profile's active car after a short delay. Setup builds the slot data (owned cars, empty
 * slots up to the maximum, one locked slot), sorts it, and hands it to the scroll view, which
 * calls back to bind each pooled item and fill the item cache. Clicking a car moves focus and
 * broadcasts the new selection, then records a pending assignment that Update commits once its
 * timestamp passes, or at teardown. Committing adds the SpawnCar blocker, which is released when
 * the "GarageRespawnCarComplete" broadcast arrives; that is also when a deferred close finishes.
 * The sort mode and direction are shared by the two comparators, and the info panel's arrows and
 * counts are refreshed after every sort.
 */
using System.Collections;
using System.Collections.Generic;
using EB;
using Time = UnityEngine.Time;
using UnityEngine;

public class CarSelect_Overlay : Window
{
	/// <summary>
	/// Optional init data read in SetupWindow; showOverlay enables the tap-to-close fader and the
	/// back-button override, and carSelectDelay replaces CarSelectionDelay.
	/// </summary>
	public class CarSelectInit
	{
		public bool showOverlay;
		public float carSelectDelay = 1f;
	}

	private enum SortType
	{
		Performance,
		Manufacturer
	}

	/// <summary>
	/// A selection waiting to be made active; carHash is the car's recipe hash, or 0 when the car
	/// is not found, and selectTimestamp is in Time.realtimeSinceStartup seconds.
	/// </summary>
	public class PendingCarAssignment
	{
		public string carId;

		public int carHash;

		public float selectTimestamp;
	}

	/// <summary>
	/// Seconds between a selection and its commit to the profile; each new selection restarts this
	/// wait.
	/// </summary>
	public float CarSelectionDelay = 1f;

	private TweenPosition _panelTransition;

	private string _selectedCarId = string.Empty;

	private string _nextCarId = string.Empty;

	private List<CarSelectItem.ItemData> _carData;

	private CarSelectItem _selectedItem;

	private UISprite _fader;

	/// <summary>
	/// Active car id when the window was set up; it drives the in-use flag on slots and is always
	/// sorted first. It is static because the static comparators read it.
	/// </summary>
	private static string _originalCarId;

	private PendingCarAssignment _pendingCarAssignment;

	/// <summary>
	/// Set by Close while an assignment for a different car is pending, so the window closes only
	/// after the respawn finishes.
	/// </summary>
	private bool _closeWindowAfterCarSpawn;

	private bool _showOverlay;

	/// <summary>
	/// Maps pooled scroll-view objects to their CarSelectItem; only items the scroll view has bound
	/// appear here.
	/// </summary>
	private Dictionary<GameObject, CarSelectItem> _itemCache;

	private DynamicScrollView _dynamicScrollView;

	private UICenterOnInputHandler _centerScrollViewOnInputHandler;

	private SortType _sortType;

	private bool _centeredOnActiveCar;

	private float _oldSpringStrength;

	private SharedComponentButtonInputHandler _tradeupButton;

	/// <summary>
	/// Shared by both comparators: -1 sorts performance and manufacturer keys high to low, 1 low to
	/// high. Clicking the active sort button multiplies it by -1 to flip it.
	/// </summary>
	private static int _sortDirection = -1;

	public event Action<string> OnCarSelected;

	public PendingCarAssignment PendingAssignment => _pendingCarAssignment;

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		base.HandleBroadcastEvent(eventName, parameter);
		// The SpawnCar blocker added by CheckForPendingCarAssignment is released here. A close
		// that Close deferred also completes here.
		if (eventName == "GarageRespawnCarComplete")
		{
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.SpawnCar);
			UIAudioManager.Instance.PlayAudio("ff7_ui_car_switch");
			if (_closeWindowAfterCarSpawn)
			{
				Close(null);
			}
		}
	}

	protected override void SetupWindow()
	{
		_sortDirection = -1;
		_selectedItem = null;
		_selectedCarId = Profile.Instance.ActiveCarId;
		_originalCarId = Profile.Instance.ActiveCarId;
		// The cast assumes the init data is a CarSelectInit; without init data the field defaults
		// and no overlay are kept.
		if (windowInfo.initData != null && windowInfo.initData.data != null)
		{
			CarSelectInit carSelectInit = (CarSelectInit)windowInfo.initData.data;
			if (carSelectInit != null)
			{
				CarSelectionDelay = carSelectInit.carSelectDelay;
				_showOverlay = carSelectInit.showOverlay;
			}
		}
		GameObject objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "TransitionHolder");
		_panelTransition = Util.FindComponent<TweenPosition>(objectExactMatch);
		UIEventListener uIEventListener = Util.FindComponentUnder<UIEventListener>(base.gameObject, "SortByManufacturer");
		uIEventListener.onClick += (Action<GameObject>)delegate
		{
			if (_sortType == SortType.Manufacturer)
			{
				_sortDirection *= -1;
			}
			_sortType = SortType.Manufacturer;
			SortByManufacturer();
		};
		uIEventListener = Util.FindComponentUnder<UIEventListener>(base.gameObject, "SortByPerformance");
		uIEventListener.onClick += (Action<GameObject>)delegate
		{
			if (_sortType == SortType.Performance)
			{
				_sortDirection *= -1;
			}
			_sortType = SortType.Performance;
			SortByPerformance();
		};
		GameObject objectExactMatch2 = Util.GetObjectExactMatch(base.gameObject, "DynamicScrollView");
		_centerScrollViewOnInputHandler = Util.FindComponent<UICenterOnInputHandler>(objectExactMatch2);
		// With a controller, a very stiff spring makes the first recenter snap almost at once.
		// CenterOnSelectedItemComplete restores the old strength and unsubscribes itself after
		// that first finish.
		if (FocusManager.Instance.ControllerEnabled)
		{
			_oldSpringStrength = _centerScrollViewOnInputHandler.springStrength;
			_centerScrollViewOnInputHandler.springStrength = 999f;
			UICenterOnChild centerScrollViewOnInputHandler = _centerScrollViewOnInputHandler;
			centerScrollViewOnInputHandler.onFinished = (SpringPanel.OnFinished)System.Delegate.Combine(centerScrollViewOnInputHandler.onFinished, new SpringPanel.OnFinished(CenterOnSelectedItemComplete));
			_centerScrollViewOnInputHandler.Recenter();
		}
		_dynamicScrollView = Util.FindComponent<DynamicScrollView>(objectExactMatch2);
		GameObject objectExactMatch3 = Util.GetObjectExactMatch(base.gameObject, "Fader");
		if (objectExactMatch3 != null)
		{
			_fader = Util.FindComponent<UISprite>(objectExactMatch3);
			if (_fader != null)
			{
				SetupFader();
			}
		}
		// Order matters: the clip width is set before items are laid out, and
		// InitializeCarElements must create _itemCache before GenerateCarData clears it.
		MatchScrollViewToScreenWidth();
		InitializeCarElements();
		UpdateCarCount();
	}

	protected override void WindowReady()
	{
		Coroutines.Run(CompleteWindowInitialization());
	}

	/// <summary>
	/// Waits at least one frame, then until the scroll view has bound an item so SelectActiveCar
	/// has something to focus. With a controller it also waits for the first recenter to finish
	/// before reporting the window ready.
	/// </summary>
	private IEnumerator CompleteWindowInitialization()
	{
		yield return 1;
		while (_itemCache == null || _itemCache.Count < 1)
		{
			yield return 1;
		}
		SelectActiveCar();
		while (!_centeredOnActiveCar && FocusManager.Instance.ControllerEnabled)
		{
			yield return 1;
		}
		base.WindowReady();
	}

	public override void WindowReEntry()
	{
		if (!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay"))
		{
			WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
		}
		// The index is taken before the list is rebuilt, to learn whether the selected car is
		// still owned. If it is not, the first entry is chosen; that entry is in OwnedCars order
		// because DoSort has not run yet.
		int carIndex = OwnedCarsManager.Instance.OwnedCars.FindIndex((OwnedCarsManager.CarRecord item) => item.carId == _selectedCarId);
		GenerateCarData();
		if (carIndex == -1 && _carData.Count > 0)
		{
			_selectedCarId = _carData[0].carRecord.carId;
			WindowManager.Instance.BroadcastToWindows("CarSelect_NewSelection", _selectedCarId);
			SetPendingCarAssignment(_selectedCarId);
		}
		_dynamicScrollView.Initialize();
		DoSort();
		SetupInfo();
		SelectActiveCar();
		base.WindowReEntry();
	}

	protected override void OnIntroTransitionComplete()
	{
		if (_showOverlay)
		{
			OverrideBackButton(false);
		}
		base.OnIntroTransitionComplete();
	}

	/// <summary>
	/// Focuses the selected car only when its data is bound to a cached item. If it is scrolled out
	/// of the pool or not owned, nothing changes.
	/// </summary>
	private void SelectActiveCar()
	{
		int itemIndex = _carData.FindIndex((CarSelectItem.ItemData item) => item.carRecord != null && item.carRecord.carId == _selectedCarId);
		if (itemIndex == -1)
		{
			return;
		}
		foreach (KeyValuePair<GameObject, CarSelectItem> item in _itemCache)
		{
			if (item.Value.itemData == _carData[itemIndex])
			{
				SetSelectedItem(item.Value.itemData.carRecord.carId);
			}
		}
	}

	/// <summary>
	/// If a spawn is still in progress, its blocker is released here so it does not outlive the
	/// window. A pending assignment is committed first, without waiting for the delay.
	/// </summary>
	protected override void TeardownWindow()
	{
		CheckForPendingCarAssignment(ignoreDelay: true);
		if (BusyBlockerManager.Instance.CheckBlocker(FastBlockerFlag.SpawnCar))
		{
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.SpawnCar);
			_pendingCarAssignment = null;
		}
		if (_showOverlay)
		{
			OverrideBackButton(true);
		}
		base.TeardownWindow();
	}

	/// <summary>
	/// After the rebuild and sort, the first sorted entry is selected: the originally active car if
	/// still owned, otherwise the top favourite or best-ranked car.
	/// </summary>
	public void RefreshCarList()
	{
		GenerateCarData();
		_dynamicScrollView.Initialize();
		DoSort();
		SetupInfo();
		_selectedCarId = _carData[0].carRecord.carId;
		WindowManager.Instance.BroadcastToWindows("CarSelect_NewSelection", _selectedCarId);
		SetPendingCarAssignment(_selectedCarId);
		SelectActiveCar();
	}

	private void OverrideBackButton(bool enabled)
	{
		WindowManager.WindowInfo window = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "TopBar_Overlay");
		if (window != null)
		{
			TopBar_Overlay topBar_Overlay = window.window as TopBar_Overlay;
			if (topBar_Overlay != null)
			{
				topBar_Overlay.ToggleEnableBackButton(enabled);
			}
		}
	}

	private void SetupFader()
	{
		if (_fader != null)
		{
			if (!_showOverlay)
			{
				_fader.gameObject.SetActive(value: false);
			}
			else
			{
				// With the overlay shown, tapping the dimmed background closes the window through
				// Close, which may defer until a spawn completes.
				UIEventListener.Get(_fader.gameObject).onClick = Close;
			}
		}
	}

	/// <summary>
	/// A deferred close happens only when the overlay is shown and the pending car differs from the
	/// active one. The assignment still commits through Update, and the respawn broadcast then
	/// closes the window.
	/// </summary>
	private void Close(GameObject obj)
	{
		if (_showOverlay && _pendingCarAssignment != null && Profile.Instance.ActiveCarId != _pendingCarAssignment.carId)
		{
			_closeWindowAfterCarSpawn = true;
		}
		else
		{
			CloseWindow();
		}
	}

	/// <summary>
	/// Pooled objects are reused for different slots, so the click and favourite callbacks are
	/// wired only the first time an object is seen. Those callbacks read the item's current data at
	/// click time, so they stay right after rebinding. Focus is recomputed on every bind from
	/// _selectedCarId.
	/// </summary>
	private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CarSelectItem carSelectItem;
		if (_itemCache.ContainsKey(item.gameObject))
		{
			carSelectItem = _itemCache[item.gameObject];
		}
		else
		{
			carSelectItem = Util.FindComponent<CarSelectItem>(item.gameObject);
			carSelectItem.onClickCallback = SafeAction.Wrap(this, delegate
			{
				OnCarClick(carSelectItem);
			});
			carSelectItem.onFavouriteCallback = SafeAction.Wrap(this, delegate
			{
				OnCarFavourite(carSelectItem);
			});
			_itemCache[item.gameObject] = carSelectItem;
		}
		CarSelectItem.ItemData itemData = item.data as CarSelectItem.ItemData;
		if (itemData != null)
		{
			if (itemData.carRecord != null)
			{
				itemData.isFocused = itemData.carRecord.carId == _selectedCarId;
			}
			else
			{
				itemData.isFocused = false;
			}
		}
		carSelectItem.SetData(itemData);
	}

	private void MatchScrollViewToScreenWidth()
	{
		UIPanel component = _dynamicScrollView.gameObject.GetComponent<UIPanel>();
		GameObject objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "ScrollerBackground");
		UIWidget uIWidget = Util.FindComponent<UIWidget>(objectExactMatch);
		Vector4 baseClipRegion = component.baseClipRegion;
		baseClipRegion.z = uIWidget.width;
		component.baseClipRegion = baseClipRegion;
	}

	/// <summary>
	/// onScrollViewReady is passed through to the scroll view and is null from SetupWindow.
	/// </summary>
	private void InitializeCarElements(Action onScrollViewReady = null)
	{
		_itemCache = new Dictionary<GameObject, CarSelectItem>();
		GenerateCarData();
		_dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
		_dynamicScrollView.Initialize(onScrollViewReady);
		DoSort();
	}

	/// <summary>
	/// Builds one entry per owned car, pads with empty slots up to MaxOwnedCars, then adds one
	/// locked slot. For example, 3 owned cars and a maximum of 5 give 3 cars, 2 empty slots and 1
	/// locked slot, 6 in all. The cache is cleared because the scroll view rebinds its items to the
	/// new list.
	/// </summary>
	private void GenerateCarData()
	{
		_itemCache.Clear();
		_carData = new List<CarSelectItem.ItemData>();
		foreach (OwnedCarsManager.CarRecord ownedCar in OwnedCarsManager.Instance.OwnedCars)
		{
			_carData.Add(new CarSelectItem.ItemData(ownedCar, ownedCar.carId == _originalCarId));
		}
		while (_carData.Count < OwnedCarsManager.Instance.MaxOwnedCars)
		{
			_carData.Add(new CarSelectItem.ItemData());
		}
		_carData.Add(new CarSelectItem.ItemData(null, isInUse: false, isLocked: true));
		_dynamicScrollView.itemData = _carData;
	}

	/// <summary>
	/// Cars with an id are selected. A slot with no car record opens the slot-purchase flow when
	/// locked or the get-a-car prompt when empty; a record with an empty id does nothing.
	/// </summary>
	private void OnCarClick(CarSelectItem clickedItem)
	{
		if (!(clickedItem != null))
		{
			return;
		}
		if (clickedItem.itemData.carRecord != null && !string.IsNullOrEmpty(clickedItem.itemData.carRecord.carId))
		{
			SetSelectedItem(clickedItem.itemData.carRecord.carId);
		}
		else if (clickedItem.itemData.carRecord == null)
		{
			if (clickedItem.itemData.isLocked)
			{
				OnLockedItemClicked(clickedItem);
			}
			else
			{
				OnEmptyItemClicked(clickedItem);
			}
		}
	}

	private void OnCarFavourite(CarSelectItem clickedItem)
	{
		ToggleFavouriteCar(clickedItem);
	}

	private bool IsValidCarSelected()
	{
		if (_selectedItem != null && _selectedItem.itemData != null)
		{
			return _selectedItem.itemData.carRecord != null;
		}
		return false;
	}

	private CarSelectItem FindCarSelectItemInCache(string carId)
	{
		foreach (KeyValuePair<GameObject, CarSelectItem> item in _itemCache)
		{
			CarSelectItem.ItemData itemData = item.Value.itemData;
			if (itemData.carRecord != null && itemData.carRecord.carId == carId)
			{
				return item.Value;
			}
		}
		return null;
	}

	private CarSelectItem.ItemData FindCarSelectItemData(string carId)
	{
		return _carData.Find((CarSelectItem.ItemData item) => item.carRecord != null && item.carRecord.carId == carId);
	}

	/// <summary>
	/// Both the old and new entries are updated in _carData, and also on screen when their items
	/// are cached. The scroll view centers only on a visible new item. An empty id broadcasts a
	/// cleared selection and leaves the pending assignment as it was.
	/// </summary>
	private void SetSelectedItem(string clickedCarId)
	{
		int num = _carData.FindIndex((CarSelectItem.ItemData item) => item.carRecord != null && item.carRecord.carId == _selectedCarId);
		if (num != -1)
		{
			_carData[num].isFocused = false;
			CarSelectItem carSelectItem = FindCarSelectItemInCache(_selectedCarId);
			if (carSelectItem != null)
			{
				carSelectItem.SetData(_carData[num]);
			}
		}
		CarSelectItem carSelectItem2 = null;
		num = _carData.FindIndex((CarSelectItem.ItemData item) => item.carRecord != null && item.carRecord.carId == clickedCarId);
		if (num != -1)
		{
			_carData[num].isFocused = true;
			CarSelectItem carSelectItem3 = FindCarSelectItemInCache(clickedCarId);
			carSelectItem2 = carSelectItem3;
			if (carSelectItem3 != null)
			{
				carSelectItem3.SetData(_carData[num]);
			}
		}
		_selectedCarId = clickedCarId;
		if (carSelectItem2 != null)
		{
			_centerScrollViewOnInputHandler.CenterOn(carSelectItem2.transform);
		}
		if (!string.IsNullOrEmpty(clickedCarId))
		{
			WindowManager.Instance.BroadcastToWindows("CarSelect_NewSelection", clickedCarId);
			SetPendingCarAssignment(clickedCarId);
		}
		else
		{
			WindowManager.Instance.BroadcastToWindows("CarSelect_ClearSelection");
		}
	}

	/// <summary>
	/// Ignored while an assignment is pending. After the purchase popup returns, the list is
	/// rebuilt and re-sorted, which picks up any new slot count.
	/// </summary>
	private void OnLockedItemClicked(CarSelectItem clickedItem)
	{
		if (_pendingCarAssignment == null)
		{
			WindowManager.Instance.Open(FastWindowLayer.Popup, "PurchaseCarSlot_Popup", null, SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo info)
			{
				GenerateCarData();
				_dynamicScrollView.Initialize();
				DoSort();
				SetupInfo();
			}));
		}
	}

	private void OnEmptyItemClicked(CarSelectItem clickedItem)
	{
		if (_pendingCarAssignment == null)
		{
			// Choosing the first button (index 0) closes every screen, popup and overlay window,
			// moves the garage camera, and opens the screen only once the camera callback fires.
			Generic_Popup.Open("ID_UI_CAR_SLOT_GET_CAR_TITLE", "ID_UI_CAR_SLOT_GET_CAR_DESC", false, new string[2]
			{
				"ID_UI_YES",
				"ID_UI_NO"
			}, SafeAction.Wrap(this, delegate(int index)
			{
				if (index == 0)
				{
					WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
					WindowManager.Instance.CloseAll(FastWindowLayer.Popup);
					WindowManager.Instance.CloseAll(FastWindowLayer.Overlay);
					GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.GARAGE_MAIN, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT, SafeAction.Wrap(this, delegate
					{
						WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen");
					}));
				}
			}));
		}
	}

	private void CenterOnSelectedItemComplete()
	{
		_centeredOnActiveCar = true;
		_centerScrollViewOnInputHandler.springStrength = _oldSpringStrength;
		UICenterOnChild centerScrollViewOnInputHandler = _centerScrollViewOnInputHandler;
		centerScrollViewOnInputHandler.onFinished = (SpringPanel.OnFinished)System.Delegate.Remove(centerScrollViewOnInputHandler.onFinished, new SpringPanel.OnFinished(CenterOnSelectedItemComplete));
	}

	/// <summary>
	/// Selecting the car that is already active cancels any pending assignment instead of queuing a
	/// respawn of the same car. Otherwise the one pending object is reused, so quick re-selections
	/// keep only the latest car. For example, a selection at 10.0 s with a 1 s delay commits on the
	/// first Update at or after 11.0 s.
	/// </summary>
	private void SetPendingCarAssignment(string carId)
	{
		if (carId == Profile.Instance.ActiveCarId)
		{
			_pendingCarAssignment = null;
			return;
		}
		if (_pendingCarAssignment == null)
		{
			_pendingCarAssignment = new PendingCarAssignment();
		}
		_pendingCarAssignment.carId = carId;
		OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(carId);
		_pendingCarAssignment.carHash = ((car != null) ? car.recipe.hash : 0);
		_pendingCarAssignment.selectTimestamp = Time.realtimeSinceStartup + CarSelectionDelay;
	}

	/// <summary>
	/// Favourite status is a sort key, so the list is recreated and re-sorted to move the car into
	/// its new place.
	/// </summary>
	private void ToggleFavouriteCar(CarSelectItem item)
	{
		if (Profile.Instance.IsFavouriteCar(item.itemData.carRecord.carId))
		{
			Profile.Instance.RemoveFavouriteCar(item.itemData.carRecord.carId);
		}
		else
		{
			Profile.Instance.AddFavouriteCar(item.itemData.carRecord.carId);
		}
		_dynamicScrollView.RecreateScrollView(focusOnActiveCarAfter: false);
		DoSort();
	}

	/// <summary>
	/// Refreshes the arrows for the current sort: only the active mode's arrow is shown, unflipped
	/// when sorting high to low. It also refreshes the slot counts and the garage-full banner.
	/// </summary>
	private void SetupInfo()
	{
		GameObject objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "InfoAlignment");
		GameObject objectExactMatch2 = Util.GetObjectExactMatch(objectExactMatch, "SortArrowManufacturer");
		UISprite uISprite = Util.FindComponent<UISprite>(objectExactMatch2);
		objectExactMatch2.SetActive(_sortType == SortType.Manufacturer);
		uISprite.flip = ((_sortDirection < 0) ? UISprite.Flip.Nothing : UISprite.Flip.Horizontally);
		objectExactMatch2 = Util.GetObjectExactMatch(objectExactMatch, "SortArrowPerformance");
		uISprite = Util.FindComponent<UISprite>(objectExactMatch2);
		uISprite.flip = ((_sortDirection < 0) ? UISprite.Flip.Nothing : UISprite.Flip.Horizontally);
		objectExactMatch2.SetActive(_sortType == SortType.Performance);
		UIUtils.SetLabelContents(objectExactMatch, "LabelCarCount", Localizer.Format("ID_UI_CAR_SLOT_COUNT", OwnedCarsManager.Instance.OwnedCars.Count, OwnedCarsManager.Instance.MaxOwnedCars));
		GameObject objectExactMatch3 = Util.GetObjectExactMatch(base.gameObject, "Tab");
		UIUtils.SetLabelContents(objectExactMatch3, "CarCountLabel", Localizer.Format("ID_UI_CAR_SLOT_COUNT", OwnedCarsManager.Instance.OwnedCars.Count, OwnedCarsManager.Instance.MaxOwnedCars));
		bool isFull = OwnedCarsManager.Instance.IsFull();
		GameObject objectExactMatch4 = Util.GetObjectExactMatch(base.gameObject, "GarageFullContainer");
		objectExactMatch4.SetActive(isFull);
		// Blocks UI input until CompleteInfoSetup has waited one frame and asked the panel to
		// redraw once.
		BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
		Coroutines.Run(CompleteInfoSetup());
		UpdateCarCount();
	}

	private IEnumerator CompleteInfoSetup()
	{
		GameObject infoContainer = Util.GetObjectExactMatch(base.gameObject, "InfoAlignment");
		UIPanel infoPanel = Util.FindComponentUpwards<UIPanel>(infoContainer);
		yield return 1;
		if (infoPanel != null)
		{
			infoPanel.singleFrameUpdate = true;
		}
		BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
	}

	/// <summary>
	/// The following helpers return -1 for the case that should sort first and 0 otherwise, so
	/// subtracting two results gives -1, 0 or 1.
	/// </summary>
	private static int IsOriginallySelectedCar(string carId)
	{
		if (!(_originalCarId == carId))
		{
			return 0;
		}
		return -1;
	}

	private static int GetCarPI(CarSelectItem.ItemData itemData)
	{
		return itemData.carRecord.pi;
	}

	private static string GetCarManufacturer(CarSelectItem.ItemData itemData)
	{
		string result = string.Empty;
		if (itemData != null && itemData.carRecord != null && itemData.carRecord.recipe != null)
		{
			int carConfigHash = itemData.carRecord.recipe.hash;
			CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carConfigHash);
			if (carMetaData != null)
			{
				result = carMetaData.logoSpritePath;
			}
		}
		return result;
	}

	private static int IsFavourite(string carId)
	{
		return Profile.Instance.IsFavouriteCar(carId) ? (-1) : 0;
	}

	private static int IsSlotInUse(CarSelectItem.ItemData itemData)
	{
		return (itemData.carRecord != null) ? (-1) : 0;
	}

	private static int IsSlotLocked(CarSelectItem.ItemData itemData)
	{
		// Unlocked returns -1 so that empty, unlocked slots sort ahead of the locked slot.
		return itemData.isLocked ? 0 : (-1);
	}

	/// <summary>
	/// Order of keys: occupied slots before empty ones, then unlocked before locked among empty
	/// slots, the original car first, and favourites next. Direction applies only to the last two
	/// keys: logo sprite path, then car id.
	/// </summary>
	private static int DoManufacturerSort(CarSelectItem.ItemData x, CarSelectItem.ItemData y)
	{
		int num = IsSlotInUse(x) - IsSlotInUse(y);
		if (num != 0)
		{
			return num;
		}
		if (IsSlotInUse(x) == 0 && IsSlotInUse(y) == 0)
		{
			num = IsSlotLocked(x) - IsSlotLocked(y);
			if (num != 0)
			{
				return num;
			}
			return 0;
		}
		num = IsOriginallySelectedCar(x.carRecord.carId) - IsOriginallySelectedCar(y.carRecord.carId);
		if (num != 0)
		{
			return num;
		}
		num = IsFavourite(x.carRecord.carId) - IsFavourite(y.carRecord.carId);
		if (num != 0)
		{
			return num;
		}
		num = GetCarManufacturer(x).CompareTo(GetCarManufacturer(y));
		if (num != 0)
		{
			return _sortDirection * num;
		}
		return _sortDirection * x.carRecord.carId.CompareTo(y.carRecord.carId);
	}

	/// <summary>
	/// Same leading keys as DoManufacturerSort, then performance index, logo sprite path and car
	/// id, each scaled by _sortDirection. For example, with direction -1, a car with pi 500 against
	/// one with pi 400 gives 100 * -1 = -100, so the 500 car comes first.
	/// </summary>
	private static int DoPerformanceSort(CarSelectItem.ItemData x, CarSelectItem.ItemData y)
	{
		int num = IsSlotInUse(x) - IsSlotInUse(y);
		if (num != 0)
		{
			return num;
		}
		if (IsSlotInUse(x) == 0 && IsSlotInUse(y) == 0)
		{
			num = IsSlotLocked(x) - IsSlotLocked(y);
			if (num != 0)
			{
				return num;
			}
			return 0;
		}
		num = IsOriginallySelectedCar(x.carRecord.carId) - IsOriginallySelectedCar(y.carRecord.carId);
		if (num != 0)
		{
			return num;
		}
		num = IsFavourite(x.carRecord.carId) - IsFavourite(y.carRecord.carId);
		if (num != 0)
		{
			return num;
		}
		num = GetCarPI(x) - GetCarPI(y);
		if (num != 0)
		{
			return _sortDirection * num;
		}
		string carManufacturer = GetCarManufacturer(x);
		string carManufacturer2 = GetCarManufacturer(y);
		if (carManufacturer != null && carManufacturer2 != null)
		{
			num = carManufacturer.CompareTo(carManufacturer2);
			if (num != 0)
			{
				return _sortDirection * num;
			}
		}
		return _sortDirection * x.carRecord.carId.CompareTo(y.carRecord.carId);
	}

	/// <summary>
	/// The scroll view is recreated only once it is initialized; during the first setup the sorted
	/// list is picked up by the Initialize call that follows.
	/// </summary>
	private void SortByPerformance()
	{
		_carData.Sort((CarSelectItem.ItemData x, CarSelectItem.ItemData y) => DoPerformanceSort(x, y));
		if (_dynamicScrollView.isInitialized)
		{
			_dynamicScrollView.RecreateScrollView(focusOnActiveCarAfter: false);
		}
		SetupInfo();
	}

	private void SortByManufacturer()
	{
		_carData.Sort((CarSelectItem.ItemData x, CarSelectItem.ItemData y) => DoManufacturerSort(x, y));
		if (_dynamicScrollView.isInitialized)
		{
			_dynamicScrollView.RecreateScrollView(focusOnActiveCarAfter: false);
		}
		SetupInfo();
	}

	private void DoSort()
	{
		switch (_sortType)
		{
		case SortType.Manufacturer:
			SortByManufacturer();
			break;
		case SortType.Performance:
			SortByPerformance();
			break;
		}
	}

	private void Update()
	{
		CheckForPendingCarAssignment();
	}

	/// <summary>
	/// With ignoreDelay the assignment commits at once, as teardown requires; otherwise it waits
	/// for the timestamp. Clearing the pending object means each selection commits only once.
	/// </summary>
	private void CheckForPendingCarAssignment(bool ignoreDelay = false)
	{
		if (Profile.Instance != null && _pendingCarAssignment != null && (ignoreDelay || _pendingCarAssignment.selectTimestamp <= Time.realtimeSinceStartup))
		{
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.SpawnCar);
			Profile.Instance.SetActiveCarId(_pendingCarAssignment.carId, skipSequenceActivate: false);
			_pendingCarAssignment = null;
		}
	}

	/// <summary>
	/// Counts zero cars when the owned list is null, so the label still shows "0 of max" rather
	/// than failing.
	/// </summary>
	private void UpdateCarCount()
	{
		int num = ((OwnedCarsManager.Instance.OwnedCars != null) ? OwnedCarsManager.Instance.OwnedCars.Count : 0);
		int maxOwnedCars = OwnedCarsManager.Instance.MaxOwnedCars;
		string txt = Localizer.Format("ID_UI_CAR_SELECT_COUNT", num, maxOwnedCars);
		UIUtils.SetLabelContents(base.gameObject, "CarCountLabel", txt);
	}
}
