/*
 * Lists the player's owned cars in a pooled dynamic scroll view and switches between two modes:
 * picking one car to drive, or marking several cars for salvage. SetupWindow finds the widgets,
 * wires the buttons and builds the item data through GetCarsData, which sorts by the current sort
 * type. Each pooled item is bound in HandleCarItemDataAssignment and recorded in _carItemList, and
 * WaitForInitialization polls that before finishing WindowReady. The selection in _selectedCars
 * and the mode in _screenState drive every status refresh, and RefreshCars clears the selection
 * and rebuilds the list. Salvage runs from confirmation popup to server call to merged reward
 * popup, with _salvageInProgress blocking a second run; selecting sets the active car and closes
 * the screen once the garage broadcasts that the respawn is complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB;
using EB.Sparx;
using PerformanceUpgrades;

public class SalvageCars_Screen : CustomTransitionWindow
{
	/// <summary>
	/// SELECT keeps at most one car selected; SALVAGE allows many and disables cars that are not
	/// salvagable.
	/// </summary>
	private enum ScreenState
	{
		SELECT = 0,
		SALVAGE = 1
	}

	/// <summary>
	/// The sort menu passes its row index, which OnSortChanged casts straight to this enum, so the
	/// order here must match the label order in InitSortMenu.
	/// </summary>
	private enum SortType
	{
		Performance = 0,
		Manufacturer
	}

	/// <summary>
	/// Set by the first item assignment; WaitForInitialization spins until it is true.
	/// </summary>
	private bool _carScrollViewDataReady = false;
	
	private DynamicScrollView _carsDynamicScrollView;
	private UIScrollView _carsScrollView;
	private UIPanel _carsScrollViewPanel;
	/// <summary>
	/// Pool items that have received data, appended on every assignment and emptied only by
	/// RefreshCars.
	/// </summary>
	private List<CarSelectItem> _carItemList = new List<CarSelectItem>();
	/// <summary>
	/// Select mode keeps at most one entry here, because OnCarClickedSelect clears the list before
	/// adding; salvage mode can hold any number.
	/// </summary>
	private List<CarSelectItem.ItemData> _selectedCars = new List<CarSelectItem.ItemData>();
	/// <summary>
	/// The list handed to the scroll view; OnSortChanged re-sorts this same instance in place.
	/// </summary>
	private List<CarSelectItem.ItemData> _allCarItemsData;

	private UILabel _totalSlotsLabel;
	private UILabel _upgradePointsLabel;
	private UILabel _softCurrencyLabel;

	private GameObject _softCurrencyContainer;
	private GameObject _upgradePointsContainer;
	private GameObject _partsContainer;

	private UITransition _statusBarTransition;

	private SharedComponentButtonInputHandler _salvageBtn;
	/// <summary>
	/// Set by ConfirmSalvage and cleared only when the player declines or the reward popup closes,
	/// so repeated salvage clicks in between do nothing.
	/// </summary>
	private bool _salvageInProgress;
	private SharedComponentButtonInputHandler _selectBtn;
	private UILabel _modeSelectLabel;
	private UIWidget _modeSelectTintable;
	private GameObject _modeSelectHighlight;

	public Color _modeSelectColor;
	public Color _modeSalvageColor;

	private GameObject _selectBtnObj;
	private GameObject _salvageBtnObj;
	private GameObject _fullGarageObj;
	private UIScrollBar _scrollbar;
	private GameObject _scrollToTopBtn;
	private GameObject _scrollToBottomBtn;
	/// <summary>
	/// Thresholds are compared against the scrollbar value (0 at top, 1 at bottom) in Update to
	/// show or hide the jump buttons.
	/// </summary>
	public float _scrollToBottomVisibilityThreshold = 0.9f;
	public float _scrollToTopVisibilityThreshold = 0.1f;

	/// <summary>
	/// Only the y and w components (centre and height) of these ranges are applied, by
	/// AdjustScrollViewHeight.
	/// </summary>
	public Vector4 SalvageStateClipRange;
	public Vector4 SelectStateClipRange;

	private SortType _sortType;

	/// <summary>
	/// Static, so the chosen direction carries over to later openings of the screen. With -1 a
	/// larger PI sorts first: PI 500 against 400 gives res 100, returned as -100.
	/// </summary>
	static private int _sortDirection = -1;

	private ScreenState _screenState;

	private CollectionsTab _collectionsTab;

	private UIWidget _bg;
	public Color _tintSelect;
	public Color _tintSalvage;
	
	/// <summary>
	/// Undoes the mission point listener registration made in SetupWindow.
	/// </summary>
	protected override void TeardownWindow()
	{
		if (MissionPointHelper.Instance != null)
		{
			MissionPointHelper.Instance.SetMissionPointListener(false);
		}
		
		base.TeardownWindow();
	}

	protected override void SetupWindow()
	{
		if (MissionPointHelper.Instance != null)
		{
			MissionPointHelper.Instance.SetMissionPointListener(true);
		}
		
		// Make sure the correct mode is selected (in case we are re-entering the screen)
		_screenState = ScreenState.SELECT;
		
		// Count Labels
		GameObject container;
		container = Util.GetObjectExactMatch(gameObject, "GarageSlotLabel");
		_totalSlotsLabel = Util.FindComponent<UILabel>(container);
		_upgradePointsContainer = Util.GetObjectExactMatch(gameObject, "PointsContainer");
		_upgradePointsLabel = Util.FindComponent<UILabel>(_upgradePointsContainer);
		_softCurrencyContainer = Util.GetObjectExactMatch(gameObject, "SoftCurrencyContainer");
		_softCurrencyLabel = Util.FindComponent<UILabel>(_softCurrencyContainer);
		_partsContainer = Util.GetObjectExactMatch(gameObject, "PartsContainer");

		container = Util.GetObjectExactMatch(gameObject, "StatusContainer");
		_statusBarTransition = Util.FindComponent<UITransition>(container);
		
		_fullGarageObj = Util.GetObjectExactMatch(gameObject, "FullState");

		// Runs after the label and container lookups and before the scroll view is built.
		base.SetupWindow();

		// Builds the list while _screenState is SELECT, so it includes empty and locked slots.
		InitializeCarsScrollView();

		_salvageBtnObj = EB.Util.GetObjectExactMatch(gameObject, "SalvageButton");
		_salvageBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_salvageBtnObj);
		
		// Clicks are taken from the GameObject holding the button's BoxCollider, which acts as the
		// touch region.
		GameObject salvageTouchRegion = EB.Util.FindComponent<BoxCollider>(_salvageBtnObj).gameObject;
		UIEventListener.Get(salvageTouchRegion).onClick += go => {
			ConfirmSalvage();
		};
		
		_selectBtnObj = EB.Util.GetObjectExactMatch(gameObject, "SelectButton");
		_selectBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_selectBtnObj);

		GameObject selectTouchRegion = EB.Util.FindComponent<BoxCollider>(_selectBtnObj).gameObject;
		UIEventListener.Get(selectTouchRegion).onClick += go => {
			DoSelect();
		};

		GameObject selectModeButton = EB.Util.GetObjectExactMatch(gameObject, "ModeSelectButton");
		GameObject modeSelectTouchRegion = EB.Util.FindComponent<BoxCollider>(selectModeButton).gameObject;
		UIEventListener.Get(modeSelectTouchRegion).onClick += go => {
			ToggleMode();
		};

		_scrollToTopBtn = EB.Util.GetObjectExactMatch(gameObject, "ButtonTop");
		GameObject scrollTopTouchRegion = EB.Util.FindComponent<BoxCollider>(_scrollToTopBtn).gameObject;
		UIEventListener.Get(scrollTopTouchRegion).onClick += go => {
			ScrollToTop();
		};

		_scrollToBottomBtn = EB.Util.GetObjectExactMatch(gameObject, "ButtonBottom");
		GameObject scrollBottomTouchRegion = EB.Util.FindComponent<BoxCollider>(_scrollToBottomBtn).gameObject;
		UIEventListener.Get(scrollBottomTouchRegion).onClick += go => {
			ScrollToBottom();
		};
		
		// Display the Garage Slot Purchase pop-up if they hit the plus button
		GameObject purchaseTokensButton = EB.Util.GetObjectExactMatch(gameObject, "AddSlotsButton");
		GameObject addSlotsTouchRegion = EB.Util.FindComponent<BoxCollider>(purchaseTokensButton).gameObject;
		UIEventListener.Get(addSlotsTouchRegion).onClick += go => {
			PurchaseCarSlot();
		};

		UIEventListener sortDirectionButton = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "SortDirectionButton");
		sortDirectionButton.onClick += go => {
			// Flips the shared direction and re-sorts with the current sort type.
			_sortDirection *= -1;
			OnSortChanged((int)_sortType);
		};

		
		_modeSelectLabel = EB.Util.FindComponent<UILabel>(selectModeButton, "PrimaryButtonLabel");
		_modeSelectTintable = EB.Util.FindComponent<UIWidget>(selectModeButton, "ColorBG");
		_modeSelectHighlight = EB.Util.GetObjectExactMatch(selectModeButton, "Highlight");

		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "BG");
		// This widget is tinted per mode by SetState and OnStatusBarTransitionDownComplete.
		_bg = EB.Util.FindComponent<UIWidget>(obj, "BG");
		
		_scrollbar = EB.Util.FindComponent<UIScrollBar>(gameObject);
		
		InitSortMenu();
		
		// Has to come after the mode-select widgets and button objects are found, since
		// UpdateStatus uses _modeSelectLabel and _selectBtn without null checks.
		UpdateStatus();

		// WindowReEntry calls this tab without a null check, while WaitForInitialization checks
		// it.
		_collectionsTab = EB.Util.FindComponent<CollectionsTab>(gameObject);
		
	}

	private void InitSortMenu()
	{
		// Without a menu no sort is chosen here and _sortType keeps its default, Performance.
		ExpandableListMenu menu = EB.Util.FindComponent<ExpandableListMenu>(gameObject);
		if(menu != null)
		{
			List<string> labels = new List<string>();
			labels.Add("ID_UI_CAR_SELECT_SORT_PERFORMANCE");
			labels.Add("ID_UI_CAR_SELECT_SORT_MANUFACTURER");
			int defaultIndex = 0;
			// Index 0 is the performance label, matching SortType.Performance.
			menu.Init(labels, defaultIndex, OnSortChanged);
		}
	}

	private void OnSortChanged(int index)
	{
		// Re-sorts the existing data list in place and reinitializes the view so items rebind in
		// the new order.
		_sortType = (SortType)index;
		DoSort (_allCarItemsData);
		_carsDynamicScrollView.itemData = _allCarItemsData;
		_carsDynamicScrollView.Initialize();
	}

	private void InitializeCarsScrollView()
	{
		GameObject carsScrollView = EB.Util.GetObjectExactMatch(gameObject, "CarsDynamicScrollView");
		_carsDynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(carsScrollView);
		_carsScrollViewPanel = EB.Util.FindComponent<UIPanel>(carsScrollView);
		_carsScrollView = EB.Util.FindComponent<UIScrollView>(carsScrollView);

		// The column count is fixed before data is assigned, so the first layout already uses it.
		AdjustScrollViewForWidth();

		_allCarItemsData = GetCarsData();
		_carsDynamicScrollView.itemData = _allCarItemsData;
		// The scroll view calls this for each pooled item it fills; SafeAction ties the callback
		// to this window.
		_carsDynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleCarItemDataAssignment);
		_carsDynamicScrollView.Initialize();
	}

	private void AdjustScrollViewForWidth()
	{
		// Adjust view width (for extra wide aspect ratios)
		if (_carsScrollViewPanel != null && _carsDynamicScrollView != null)
		{
			// how many pixels are taken up by each scrollview item
			Vector2 nGUISpace = UIResolutionManager.Instance.GetNGUISpaceDimensions();

			DynamicScrollView.AlignmentInfo scrollViewAlignmentInfo = _carsDynamicScrollView.scrollViewAlignmentInfo;

			// Adds at most one column. For example, with itemWidth 300 and 3 per line, a screen
			// wider than 1200 NGUI units gets a fourth column and the clip width grows by 300.
			if ((int)nGUISpace.x > scrollViewAlignmentInfo.itemWidth * (scrollViewAlignmentInfo.maxItemsPerLine + 1))
			{
				++scrollViewAlignmentInfo.maxItemsPerLine;
				_carsDynamicScrollView.scrollViewAlignmentInfo = scrollViewAlignmentInfo;
				
				Vector4 clipRange = _carsScrollViewPanel.baseClipRegion;
				clipRange.z += scrollViewAlignmentInfo.itemWidth;
				_carsScrollViewPanel.baseClipRegion = clipRange;
			}
		}
	}

	private void AdjustScrollViewHeight()
	{
		if (_carsScrollViewPanel != null && _carsDynamicScrollView != null)
		{
			// Only the vertical centre and height change, so the extra width added by
			// AdjustScrollViewForWidth is kept.
			if(_screenState == ScreenState.SALVAGE)
			{
				Vector4 clipRange = _carsScrollViewPanel.baseClipRegion;
				//adjust these properties as necessary.
				clipRange.y = SalvageStateClipRange.y;
				clipRange.w = SalvageStateClipRange.w;
				
				_carsScrollViewPanel.baseClipRegion = clipRange;
			}
			else
			{
				Vector4 clipRange = _carsScrollViewPanel.baseClipRegion;
				//adjust these properties as necessary.
				clipRange.y = SelectStateClipRange.y;
				clipRange.w = SelectStateClipRange.w;
				
				_carsScrollViewPanel.baseClipRegion = clipRange;
			}
		}
	}
	
	protected override void WindowReady()
	{
		// The base WindowReady is held back until the coroutine has seen the items ready.
		EB.Coroutines.Run(WaitForInitialization());
	}

	public override void WindowReEntry()
	{
		base.WindowReEntry();
		
		// Re-entry always drops the current selection and rebuilds from current garage data.
		RefreshCars();

		_collectionsTab.OnReEntry();
	}

	System.Collections.IEnumerator WaitForInitialization()
	{
		// Waits until at least one pooled item has been assigned data.
		while(_carScrollViewDataReady == false)
		{
			yield return null;
		}
		
		// Wait until all pool objects have been created and awakened. (This does not mean their textures are ready.)
		yield return null;
		
		// Wait for all <CarSelectButtons> to setup
		foreach (CarSelectItem carSelectButton in _carItemList)
		{
			// Items are checked in list order. The loop stops at the first item that reports ready
			// and yields one frame for each item that does not, so it waits at most one frame per
			// item.
			bool allReady = true;
			if (carSelectButton.IsItemReady() == false)
				allReady = false;
			if (allReady)
				break;
			yield return null;
		}
		
		// Wait a frame to make sure all pool items are initialized.
		yield return null;

		if (_collectionsTab != null)
		{
			// The collections tab is deactivated before the window is reported ready.
			_collectionsTab.Activate(false);
		}

		base.WindowReady();
	}

	/// <summary>
	/// Builds one entry per owned car. In select mode it pads with empty slots up to MaxOwnedCars
	/// and adds one locked slot: 7 cars with a maximum of 10 give 7 cars, 3 empty slots and 1
	/// locked slot, 11 entries. Salvage mode lists cars only.
	/// </summary>
	private List<CarSelectItem.ItemData> GetCarsData()
	{
		List<CarSelectItem.ItemData> itemDataList = new List<CarSelectItem.ItemData>();

		// Create the item's based off of how many cars we've collected
		for(int i = 0; i < OwnedCarsManager.Instance.OwnedCars.Count; ++i)
		{
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.OwnedCars[i];
			// The car matching the profile's active id is flagged in use, which later blocks
			// salvaging it.
			bool isInUse = (carRecord.carId == Profile.Instance.ActiveCarId);

			// Now, get it's corresponding profile data
			string carName = CarDB.TrimCarNamePrefix(carRecord.recipe.Name);

			GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(carName);

			CarSelectItem.ItemData itemData = new CarSelectItem.ItemData(carRecord, isInUse, false);

			// No salvaging story cars. (or the car you are in)
			itemData.isEnabled = (_screenState == ScreenState.SELECT ? true : carRecord.IsSalvagable);
			// In select mode every car is enabled. In salvage mode IsSalvagable decides, and
			// OnCarClickedSalvage shows a popup for disabled cars.
			itemData.disableInUseItems = false;
			itemData.SetGameStoreData(gameStoreItem);

			itemDataList.Add(itemData);
		}

		// Add remaining slots
		if (_screenState == ScreenState.SELECT)
		{
			// First, add the empty car slots
			while (itemDataList.Count < OwnedCarsManager.Instance.MaxOwnedCars)
			{
				// Empty slots carry no car record; the third argument is true only for the final
				// lockable slot.
				itemDataList.Add(new CarSelectItem.ItemData(null, false, false));
			}
			// Then add the lockable slot
			itemDataList.Add(new CarSelectItem.ItemData(null, false, true));
		}

		// Sorting puts car entries before slots without a car, and unlocked empty slots before the
		// locked one.
		DoSort (itemDataList);

		return itemDataList;
	}

	/// <summary>
	/// Runs again for every rebind after an Initialize or RecreateScrollView, so the same pool
	/// object can be appended to _carItemList more than once.
	/// </summary>
	void HandleCarItemDataAssignment(GameObjectItemPool.Item item)
	{
		CarSelectItem scrollItem = EB.Util.FindComponent<CarSelectItem>(item.gameObject);
		CarSelectItem.ItemData itemData = item.data as CarSelectItem.ItemData;

		scrollItem.SetData(itemData);
		// The closures capture this item and its data, so a later rebind sets new callbacks.
		scrollItem.onClickCallback = SafeAction.Wrap(this, () => OnCarClicked(scrollItem, itemData));
		scrollItem.onFavouriteCallback = SafeAction.Wrap(this, () => OnCarFavourite(scrollItem));

		// Check to see if this item is selected:
		UpdateCarSelectStatus(scrollItem, itemData);


		// Make sure our panel gets updated.
		_carsScrollViewPanel.singleFrameUpdate = true;
		_carScrollViewDataReady = true;
		_carItemList.Add(scrollItem);
	}

	private void OnCarFavourite(CarSelectItem clickedItem)
	{
		if(_screenState == ScreenState.SELECT)
		{
			// Favourite toggles apply only in select mode; in salvage mode the click does nothing.
			if(Profile.Instance.IsFavouriteCar(clickedItem.itemData.carRecord.carId))
			{
				Profile.Instance.RemoveFavouriteCar(clickedItem.itemData.carRecord.carId);
			}
			else
			{
				Profile.Instance.AddFavouriteCar(clickedItem.itemData.carRecord.carId);
			}

			// Re-Sort (favourites need to move to the front)
			OnSortChanged((int)_sortType);
		}
	}

	/// <summary>
	/// Handles only the two menu sort types; the salvage order uses SortForSalvage instead.
	/// </summary>
	private void DoSort(List<CarSelectItem.ItemData> carList)
	{
		switch(_sortType)
		{
		case SortType.Manufacturer:
			SortByManufacturer (carList);
			break;
		case SortType.Performance:
			SortByPerformance (carList);
			break;
		}
	}

	private void SortByPerformance(List<CarSelectItem.ItemData> carList)
	{
		carList.Sort((x,y) => {
			return DoPerformanceSort(x, y);
		});
	}

	/// <summary>
	/// Returns a negative value to place x first. The helpers return -1 when a property holds, so
	/// subtracting them puts holders first: a car (-1) against an empty slot (0) gives -1, and the
	/// car goes first.
	/// </summary>
	private static int DoPerformanceSort(CarSelectItem.ItemData x, CarSelectItem.ItemData y)
	{
		int res;
		
		// Sort by is in use
		res = IsSlotInUse (x) - IsSlotInUse (y);
		if(res != 0) return res;

		// Both slots are empty here, and only locked state orders them. Past this block both
		// entries hold cars, because equal non-zero in-use values mean both are -1, so the
		// carRecord reads below have a record to read.
		if (IsSlotInUse (x) == 0 && IsSlotInUse (y) == 0)
		{
			// Sort by locked
			res = IsSlotLocked (x) - IsSlotLocked (y);
			if (res != 0) return res;

			return 0;
		}

		// Make sure that the currently active car is first.
		res = IsActiveCar (x) - IsActiveCar (y);
		if (res != 0) return res;

		// Sort by favourites
		res = IsFavourite (x.carRecord.carId) - IsFavourite (y.carRecord.carId);
		if(res != 0) return res;
		
		// Sort by PI
		res = GetCarPI (x) - GetCarPI (y);
		// The direction scales only PI and the later keys, so in-use, active and favourite entries
		// stay at the top in either direction.
		if(res != 0) return _sortDirection * res;

		// Finally, sort alphabetically
		string manufacturer1 = GetCarManufacturer (x);
		string manufacturer2 = GetCarManufacturer (y);
		
		// The logo sprite path serves as the manufacturer key; GetCarManufacturer returns an empty
		// string instead of null when metadata is missing.
		if (manufacturer1 != null && manufacturer2 != null)
		{
			res = manufacturer1.CompareTo (manufacturer2);
			
			if (res != 0)
				return _sortDirection * res;
		}
		
		// Car id is the last tiebreak, so two different cars compare unequal unless they share an
		// id.
		return _sortDirection * x.carRecord.carId.CompareTo (y.carRecord.carId);
	}

	private void SortForSalvage(List<CarSelectItem.ItemData> carList)
	{
		carList.Sort((x,y) => {
			return DoSalvageSort(x, y);
		}); 
	}

	/// <summary>
	/// Assumes both entries hold cars, which holds for salvage selections. Order is favourites,
	/// then higher class, quality and PI first, then ascending id; it ignores _sortDirection so
	/// ConfirmSalvage always sends the ids in the same order. Class 3 against class 1 gives 1 - 3 =
	/// -2, so the class 3 car goes first.
	/// </summary>
	private static int DoSalvageSort(CarSelectItem.ItemData x, CarSelectItem.ItemData y)
	{
		int res;
		
		// Sort by favourites
		res = IsFavourite (x.carRecord.carId) - IsFavourite (y.carRecord.carId);
		if(res != 0) return res;
		
		// Sort by car class
		res = GetCarClass (y) - GetCarClass (x);
		if(res != 0) return res;
		
		// Sort by Quality
		res = GetCarQuality (y) - GetCarQuality (x);
		if(res != 0) return res;
		
		// Sort by PI
		res = GetCarPI (y) - GetCarPI (x);
		if(res != 0) return res;
		
		// Finally, sort alphabetically
		return x.carRecord.carId.CompareTo (y.carRecord.carId);
	}

	private void SortByManufacturer(List<CarSelectItem.ItemData> carList)
	{
		carList.Sort((x,y) => {
			return DoManufacturerSort(x, y);
		});
	}

	/// <summary>
	/// Uses the same slot, active and favourite grouping as the performance sort. Because the
	/// manufacturer comparison is reversed (y against x) and then scaled by the default -1, logo
	/// paths sort ascending while the id tiebreak sorts descending.
	/// </summary>
	private static int DoManufacturerSort(CarSelectItem.ItemData x, CarSelectItem.ItemData y)
	{
		int res;
		
		// Sort by is in use
		res = IsSlotInUse (x) - IsSlotInUse (y);
		if(res != 0) return res;
		
		if (IsSlotInUse (x) == 0 && IsSlotInUse (y) == 0)
		{
			// Sort by locked
			res = IsSlotLocked (x) - IsSlotLocked (y);
			if (res != 0) return res;
			
			return 0;
		}
		
		// Make sure that the currently active car is first.
		res = IsActiveCar (x) - IsActiveCar (y);
		if (res != 0) return res;
		
		// Sort by favourites
		res = IsFavourite (x.carRecord.carId) - IsFavourite (y.carRecord.carId);
		if(res != 0) return res;

		// Sort by manufacturer
		res = GetCarManufacturer (y).CompareTo (GetCarManufacturer (x));
		if(res != 0) return _sortDirection * res;
		
		// Finally, sort alphabetically
		return _sortDirection * x.carRecord.carId.CompareTo (y.carRecord.carId);
	}

	/// <summary>
	/// Every Is-helper returns -1 for true and 0 for false, so subtracting two results orders true
	/// before false.
	/// </summary>
	private static int IsFavourite(string carId)
	{
		return Profile.Instance.IsFavouriteCar (carId) ? -1 : 0;
	}

	private static int IsSlotInUse(CarSelectItem.ItemData itemData)
	{
		return (itemData.carRecord != null) ? -1 : 0;
	}
	
	/// <summary>
	/// Unlocked gives -1, so unlocked empty slots sort ahead of the locked one.
	/// </summary>
	private static int IsSlotLocked(CarSelectItem.ItemData itemData)
	{
		return itemData.isLocked ? 0 : -1;
	}
	
	private static int IsActiveCar(CarSelectItem.ItemData itemData)
	{
		return (itemData.carRecord != null && itemData.carRecord.carId == Profile.Instance.ActiveCarId) ? -1 : 0;
	}
	
	/// <summary>
	/// Reads carRecord directly; the sorts call this only after checking that both entries hold
	/// cars.
	/// </summary>
	private static int GetCarPI(CarSelectItem.ItemData itemData)
	{
		return itemData.carRecord.pi;
	}
	
	private static int GetCarClass(CarSelectItem.ItemData itemData)
	{
		return (int)itemData.carRecord.recipe.CarClass;
	}

	private static int GetCarQuality(CarSelectItem.ItemData itemData)
	{
		// Falls back to STOCK when the recipe hash has no metadata; otherwise the carType string
		// is parsed into the enum.
		CarDB.CarMetaData metaData = CarDB.GetCarMetaData (itemData.carRecord.recipe.hash);

		CarDB.CAR_TYPE carQuality = CarDB.CAR_TYPE.STOCK;
		if (metaData != null)
		{
			carQuality = Util.GetEnumValueFromString<CarDB.CAR_TYPE>(metaData.carType);
		}
		
		return (int)carQuality;
	}

	/// <summary>
	/// Returns an empty string for a null item, record or recipe, or when there is no metadata.
	/// </summary>
	private static string GetCarManufacturer(CarSelectItem.ItemData itemData)
	{
		string manufacturer = string.Empty;
		
		if (itemData != null && itemData.carRecord != null && itemData.carRecord.recipe != null)
		{
			int itemHash = itemData.carRecord.recipe.hash;
			CarDB.CarMetaData metaData = CarDB.GetCarMetaData(itemHash);
			if (metaData != null)
			{
				manufacturer = metaData.logoSpritePath;
			}
		}
		return manufacturer;
	}

	private void OnCarClicked(CarSelectItem item, CarSelectItem.ItemData data)
	{
		if(_screenState == ScreenState.SELECT)
		{
			OnCarClickedSelect(item, data);
		}
		else
		{
			OnCarClickedSalvage(item, data);
		}
	}

	private void OnCarClickedSelect(CarSelectItem item, CarSelectItem.ItemData data)
	{
		if (data.carRecord != null)
		{
			// Clicking the selected car deselects it; clicking another car replaces the selection.
			if(_selectedCars.Contains(data))
			{
				_selectedCars.Remove(data);
			}
			else
			{
				
				// reset list & swap out with new one
				_selectedCars.Clear();
				_selectedCars.Add(data);
			}

			UpdateCarSelectStatus(item, data);
			UpdateStatus();
		}
		else if(data.carRecord == null)
		{
			// Show a popup that allows the user to purchase the next car slot
			// option for the garage.
			if(item.itemData.isLocked)
			{
				// The locked slot opens the same slot purchase flow as the add-slots button.
				OnLockedItemClicked(item);
			}
			else
			{
				OnEmptyItemClicked(item);
			}
		}
	}

	private void OnLockedItemClicked(CarSelectItem clickedItem)
	{
		PurchaseCarSlot();
	}

	private void PurchaseCarSlot()
	{
		// After a successful purchase the data is rebuilt so the new empty slot appears, and the
		// scroll view is recreated from it.
		WindowManager.Instance.Open(FastWindowLayer.Popup, "PurchaseCarSlot_Popup", null, SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo info) =>
		{
			if(info != null && info.closingData != null)
			{
				// The popup's closing data is cast to bool, so it has to carry a bool whenever
				// closingData is set.
				bool success = (bool)info.closingData.data;
				if(success)
				{
					// Rebuild the item list
					_allCarItemsData = GetCarsData();
					_carsDynamicScrollView.itemData = _allCarItemsData;
					_carsDynamicScrollView.RecreateScrollView(true);
					UpdateStatus();
				}
			}
		} ), false);
	}

	private void OnEmptyItemClicked(CarSelectItem clickedItem)
	{
		Generic_Popup.Open("ID_UI_CAR_SLOT_GET_CAR_TITLE", "ID_UI_CAR_SLOT_GET_CAR_DESC", false, new []{"ID_UI_YES","ID_UI_NO"}, SafeAction.Wrap<int>(this, (int index) => {
			// Index 0 is the first button label, the yes option.
			if(index == 0)
			{
				// Fades to black over 0.1 seconds, then closes every screen and opens the gacha
				// screen.
				FullScreenBlocker.SetColor(Color.black);
				FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>{
					WindowManager.Instance.CloseAll(FastWindowLayer.Screen, null);
					WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen");
				}));
			}
		}));
	}

	private void OnCarClickedSalvage(CarSelectItem item, CarSelectItem.ItemData data)
	{
		// Disabled entries are the non-salvagable cars flagged in GetCarsData while in salvage
		// mode.
		if (!data.isEnabled)
		{
			Generic_Popup.Open("ID_UI_SALVAGE_STORY_CAR_TITLE", "ID_UI_SALVAGE_STORY_CAR_BODY", true, new[]{"ID_UI_COMMON_OK"});
			return;
		}
		
		// The active car cannot be salvaged, and the popup explains why.
		if(data.isInUse)
		{
			Generic_Popup.Open("ID_UI_SALVAGE_ACTIVE_CAR_TITLE", "ID_UI_SALVAGE_ACTIVE_CAR_BODY", true, new[]{"ID_UI_COMMON_OK"});
			return;
		}

		// Salvage mode toggles each car independently, so the selection can grow past one.
		if(_selectedCars.Contains(data))
		{
			_selectedCars.Remove(data);
		}
		else
		{
			_selectedCars.Add(data);
		}

		UpdateCarSelectStatus(item, data);
		UpdateStatus();
	}

	/// <summary>
	/// Recomputes the highlight of every bound item from _selectedCars, matching on car id rather
	/// than on the data instance; items without a car are never highlighted.
	/// </summary>
	private void UpdateCarSelectStatus(CarSelectItem item, CarSelectItem.ItemData data)
	{
		foreach(CarSelectItem carItem in _carItemList)
		{
			bool selected = false;
			foreach(CarSelectItem.ItemData dataItem in _selectedCars)
			{
				if(carItem.itemData.carRecord != null && dataItem.carRecord.carId == carItem.itemData.carRecord.carId)
				{
					selected = true;
					break;
				}
			}

			if(_screenState == ScreenState.SALVAGE)
			{
				carItem.SetSelectedForSalvage(selected);
				// The count label is rewritten inside the loop, once per bound item, each time
				// with the same value.
				UIUtils.SetLabelContents(gameObject, "CountLabel", Localizer.Format("ID_UI_SALVAGE_CAR_COUNT", _selectedCars.Count));
			}
			else
			{
				carItem.SetSelected (selected);
			}
		}
	}
	
	private void UpdateStatus()
	{
		if(_screenState == ScreenState.SALVAGE)
		{
			_modeSelectLabel.text = "ID_UI_CAR_SELECT_MODE_SALVAGE";
			if(_modeSelectTintable != null)
			{
				_modeSelectTintable.color = _modeSalvageColor;
			}
			if(_modeSelectHighlight != null)
			{
				_modeSelectHighlight.SetActive(true);
			}
		}
		else
		{
			_modeSelectLabel.text = "ID_UI_CAR_SELECT_MODE_SELECT";
			if(_modeSelectTintable != null)
			{
				_modeSelectTintable.color = _modeSelectColor;
			}
			if(_modeSelectHighlight != null)
			{
				_modeSelectHighlight.SetActive(false);
			}
		}

		if(_totalSlotsLabel != null)
		{
			string slotsLabel = string.Empty;

			// Shows owned against maximum, for example the arguments 7 and 10.
			slotsLabel = Localizer.Format("ID_UI_CAR_SLOT_COUNT", OwnedCarsManager.Instance.OwnedCars.Count,OwnedCarsManager.Instance.MaxOwnedCars);
			_totalSlotsLabel.text = slotsLabel;
		}

		// The full-garage marker shows once owned cars reach or exceed the maximum.
		NGUITools.SetActive (_fullGarageObj, OwnedCarsManager.Instance.OwnedCars.Count >= OwnedCarsManager.Instance.MaxOwnedCars);

		if(_screenState == ScreenState.SELECT)
		{
			UpdateStatusSelect();
		}
		else
		{
			UpdateStatusSalvage();
		}
	}

	private void UpdateStatusSelect()
	{
		NGUITools.SetActive (_selectBtnObj, true);
		NGUITools.SetActive (_salvageBtnObj, false);
		// Select is clickable only while a car is selected.
		_selectBtn.SetEnabled(_selectedCars.Count > 0);
		
		NGUITools.SetActive (_softCurrencyContainer, false);
		NGUITools.SetActive (_upgradePointsContainer, false);
		NGUITools.SetActive (_partsContainer, false);
	}

	private void UpdateStatusSalvage()
	{
		NGUITools.SetActive (_selectBtnObj, false);
		NGUITools.SetActive (_salvageBtnObj, true);

		// The reward range scales linearly with selection size: a tuning range of 2 to 5 with 3
		// cars gives 6 to 15, and with nothing selected the maximum is 0 and the label shows "-".
		int minPartsReward = Tuning.Instance.CarSalvagePartsRewardsMin * _selectedCars.Count;
		int maxPartsReward = Tuning.Instance.CarSalvagePartsRewardsMax * _selectedCars.Count;

		NGUITools.SetActive(_softCurrencyContainer, false);
		NGUITools.SetActive(_upgradePointsContainer, false);
		NGUITools.SetActive(_partsContainer, true);

		string partsReward = "-";
		if (maxPartsReward > 0)
		{
			partsReward = Localizer.Format("ID_UI_SALVAGE_PARTS_MIN_MAX", minPartsReward, maxPartsReward);
		}
		UIUtils.SetLabelContents(_partsContainer, "PointsLabel", partsReward);
		_salvageBtn.SetEnabled(_selectedCars.Count > 0);
	}

	/// <summary>
	/// Does nothing when the state is unchanged. Entering salvage refreshes at once and then slides
	/// the status bar up; leaving it slides the bar down first and refreshes in
	/// OnStatusBarTransitionDownComplete.
	/// </summary>
	private void SetState(ScreenState newState)
	{
		if(_screenState != newState)
		{
			_screenState = newState;

			if(_screenState == ScreenState.SALVAGE)
			{
				// The top-left pivot makes the rebuilt salvage list start at the top.
				_carsScrollView.contentPivot = UIWidget.Pivot.TopLeft;
				_bg.color = _tintSalvage;
				RefreshCars();
				UpdateStatus();
				UIUtils.SetLabelContents(gameObject, "CountLabel", Localizer.Format("ID_UI_SALVAGE_CAR_COUNT", _selectedCars.Count));

				_statusBarTransition.PlayTransitionByName("SlideUp", BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, OnStatusBarTransitionUpComplete));
			}
			else
			{
				_statusBarTransition.PlayTransitionByName("SlideDown", BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, OnStatusBarTransitionDownComplete));
			}

			// The clip height is switched immediately, without waiting for the status bar
			// animation.
			AdjustScrollViewHeight();
		}
	}

	private void OnStatusBarTransitionUpComplete()
	{
		//do nothing
	}

	private void OnStatusBarTransitionDownComplete()
	{
		// The select tint, the rebuild without salvage flags and the status refresh wait until the
		// bar has slid down.
		_bg.color = _tintSelect;
		RefreshCars();
		UpdateStatus();
		UIUtils.SetLabelContents(gameObject, "CountLabel", Localizer.Format("ID_UI_SALVAGE_CAR_COUNT", _selectedCars.Count));
	}

	private void ConfirmSalvage()
	{
		// Ignored while a salvage is running or when nothing is selected.
		if (!_salvageInProgress && _selectedCars.Count > 0)
		{
			_salvageInProgress = true;

			List<string> carIds = new List<string>();
			// Sorted to ensure consistent currency tables during server salvage process
			SortForSalvage (_selectedCars);
			foreach(CarSelectItem.ItemData item in _selectedCars)
			{
				carIds.Add (item.carRecord.carId);
			}

			// now, open the popup
			SalvageConfirm_Popup.InitInfo initInfo = new SalvageConfirm_Popup.InitInfo();
			initInfo.carIds = carIds;

			SalvageConfirm_Popup.Open(initInfo, SafeAction.Wrap<Hashtable>(this, (salvageData) => {
				// A missing "salvage" key counts as a cancel and clears the in-progress flag.
				bool salvage = EB.Dot.Bool("salvage", salvageData, false);
				
				if (salvage)
				{
					DoSalvage();
				}
				else
				{
					_salvageInProgress = false;
				}
			}));
		}
	}

	/// <summary>
	/// Rebuilds the id list from _selectedCars, which ConfirmSalvage has already sorted.
	/// </summary>
	private void DoSalvage()
	{
		List<string> carIdsToSalvage = new List<string>();
		foreach(CarSelectItem.ItemData item in _selectedCars)
		{
			carIdsToSalvage.Add (item.carRecord.carId);
		}

		// The result callback is wrapped with the server transaction blocker flag.
		PerformanceUpgradeManager.Instance.SalvageCars(carIdsToSalvage.ToArray(),
		                                               BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, 
		                           (string err, List<RedeemerItem> redeemers) => OnCarsSalvage(err, redeemers))
		                                               );
	}

	private void OnCarsSalvage(string err, List<RedeemerItem> redeemers)
	{
		// On error, the error window's close callback closes the screen, and the reward popup
		// below is not opened.
		if(!string.IsNullOrEmpty(err))
		{
			WindowManager.Instance.ShowError(err, SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) => {
				CloseWindow();
			}));
			return;
		}

		// Merging depends on RedeemerItem's equality: two equal entries with quantities 3 and 4
		// end up as one key mapped to 7.
		Dictionary<RedeemerItem, int> salvageRedeemers = new Dictionary<RedeemerItem, int>();
		// Merge duplicate redeemers
		for (int i = 0; i < redeemers.Count; ++i)
		{
			RedeemerItem redeemer = redeemers[i];
			if (salvageRedeemers.ContainsKey(redeemer))
			{
				salvageRedeemers[redeemer] += redeemer.Quantity;
			}
			else
			{
				salvageRedeemers.Add(redeemer, redeemer.Quantity);
			}
		}
		
		List<RedeemerItem> out_redeemers = new List<RedeemerItem>();
		List<RedeemerItem> temp_list = new List<RedeemerItem>(salvageRedeemers.Keys);
		for (int i = 0; i < temp_list.Count; ++i)
		{
			RedeemerItem redeemer = temp_list[i];
			// Each merged entry is rebuilt with the summed quantity, keeping the Type and Data of
			// the first matching item.
			out_redeemers.Add(new RedeemerItem(redeemer.Type, redeemer.Data, salvageRedeemers[redeemer]));
		}

		// Rewards are listed in order of their Data value.
		out_redeemers.Sort((x,y) => x.Data.CompareTo(y.Data));

		WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();

		List<List<RedeemerItem>> groups = new List<List<RedeemerItem>>();
		groups.Add(out_redeemers);
		// All rewards go into a single group for the reward popup.
		SecondaryReward_Popup.InitInfo popInitInfo = new SecondaryReward_Popup.InitInfo(groups, SecondaryReward_Popup.RewardType.SalvageCar, string.Empty);
		initInfo.data = popInitInfo;

		// When the reward popup closes, the list is rebuilt from the garage and salvage becomes
		// available again.
		WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", initInfo, SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) => {
			RefreshCars();
			_salvageInProgress = false;
		} ), false);
	}

	/// <summary>
	/// Clears every highlight and the selection, then rebuilds the data for the current mode.
	/// RecreateScrollView triggers the assignment callbacks again, which refill _carItemList.
	/// </summary>
	private void RefreshCars()
	{
		foreach(CarSelectItem item in _carItemList)
		{
			item.SetSelectedForSalvage(false);
			item.SetSelected(false);
		}
		_selectedCars.Clear();

		// Emptied before recreating so the list holds only items bound by the new data.
		_carItemList.Clear();

		// Rebuild the item list
		_allCarItemsData = GetCarsData();
		_carsDynamicScrollView.itemData = _allCarItemsData;
		_carsDynamicScrollView.RecreateScrollView(true);
		
		UpdateStatus();
	}

	private void ToggleMode()
	{
		if(_screenState == ScreenState.SALVAGE)
		{
			SetState(ScreenState.SELECT);
		}
		else if(_screenState == ScreenState.SELECT)
		{
			SetState(ScreenState.SALVAGE);
		}
	}

	private void DoSelect()
	{
		// Only a car other than the active one triggers a change. The SpawnCar blocker added here
		// is removed when the garage broadcasts that the respawn is complete.
		if(_selectedCars.Count > 0 && _selectedCars[0].carRecord.carId != Profile.Instance.ActiveCarId)
		{
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.SpawnCar);
			Profile.Instance.SetActiveCarId(_selectedCars[0].carRecord.carId, false);
		}
	}
	
	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		// Every broadcast event name is logged as a warning.
		UnityEngine.Debug.LogWarning(eventName);
		
		base.HandleBroadcastEvent(eventName, parameter);
		// The new car is in!
		if(eventName == "GarageRespawnCarComplete")
		{
			// Removes the blocker added in DoSelect, plays the switch sound and closes the screen.
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.SpawnCar);
			UIAudioManager.Instance.PlayAudio("ff7_ui_car_switch", AudioEmitter.PlayMode.Restart);
			CloseWindow();
		}
	}

	public override void OnBackClicked()
	{
		// Finds this window in its layer's stack and takes the entry just below it. The loop stops
		// before index 0, so a window at the bottom of the stack leaves lastInfo null.
		EB.Collections.Stack<WindowManager.WindowInfo> stack = WindowManager.Instance.GetStack(windowInfo.layer);
		WindowManager.WindowInfo lastInfo = null;
		for(int i = stack.Count - 1; i > 0; --i)
		{
			//find our node index in the stack
			if(stack[i] == windowInfo)
			{
				//look backwards as we backing out
				lastInfo = stack[i-1];
				break;
			}
		}

		if(lastInfo != null && lastInfo.name == "RaceSelect_Screen")
		{
			//this logic exists because we play the garage_in transition going to this screen from RaceSelect_Screen
			//but if we don't play the garage_out transition when going back to this screen when exiting, it'll blend from the main menu..
			//the transition should only play if we aren't going back to RaceSelect_Screen trough this back event.
			SetNextTransitionName(TransitionDirection.Out, FSB_Show);
		}

		// Make sure our tooltips are closed.
		if(WindowManager.Instance.IsInStack (FastWindowLayer.Tooltip, "ExpandableListToolTip"))
		{
			WindowManager.Instance.Close(FastWindowLayer.Tooltip, "ExpandableListToolTip");
		}
		else
		{
			base.OnBackClicked ();
		}
	}

	private void ScrollToTop()
	{
		if(_carsScrollView != null)
		{
			// Setting the pivot before ResetPosition makes the reset jump to that edge of the
			// content.
			_carsScrollView.contentPivot = UIWidget.Pivot.TopLeft;
			_carsScrollView.ResetPosition();
		}
	}

	private void ScrollToBottom()
	{
		if(_carsScrollView != null)
		{
			_carsScrollView.contentPivot = UIWidget.Pivot.BottomLeft;
			_carsScrollView.ResetPosition();
		}
	}

	/// <summary>
	/// True when the items exceed two rows: with 4 per line, that means more than 8 entries.
	/// </summary>
	private bool CanScroll()
	{
		int maxItemsPerLine = 2;
		return (_carsDynamicScrollView.itemData.Count > maxItemsPerLine * _carsDynamicScrollView.scrollViewAlignmentInfo.maxItemsPerLine);
	}

	void Update()
	{
		if(_scrollbar != null && _scrollToBottomBtn != null && _scrollToTopBtn != null)
		{
			// && binds tighter than ||, so the bottom button hides when it is shown and the value
			// passes 0.9 by default, or whenever the list cannot scroll.
			if(_scrollToBottomBtn.activeSelf && _scrollbar.value > _scrollToBottomVisibilityThreshold || !CanScroll())
			{
				_scrollToBottomBtn.SetActive(false);
			}
			else if(!_scrollToBottomBtn.activeSelf && _scrollbar.value <= _scrollToBottomVisibilityThreshold)
			{
				_scrollToBottomBtn.SetActive(true);
			}
			
			// The top button hides once the value drops below the top threshold, 0.1 by default,
			// and reappears at or above it.
			if(_scrollToTopBtn.activeSelf && _scrollbar.value < _scrollToTopVisibilityThreshold)
			{
				_scrollToTopBtn.SetActive(false);
			}
			else if(!_scrollToTopBtn.activeSelf && _scrollbar.value >= _scrollToTopVisibilityThreshold)
			{
				_scrollToTopBtn.SetActive(true);
			}
		}
	}
}
