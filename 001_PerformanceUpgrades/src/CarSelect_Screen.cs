/*
 * Drives the car selection screen: it opens the CarSelect overlay, reacts to selection and spawn
 * broadcasts, and runs two side flows. Salvage goes through a confirm popup, a server call and
 * then a reward popup, with _salvageInProgress held true from confirmation until the end so the
 * flow cannot be re-entered and back cannot close the window. Trade-up maps the active car to a
 * game store item and replaces the overlays with the collections recipe screen for that item.
 * Closing can be deferred: if a different car is still pending assignment, the window closes only
 * after the GarageRespawnCarComplete broadcast arrives.
 */
using EB.Sparx;
using PerformanceUpgrades;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CarSelect_Screen : Window
{
	private TweenPosition _panelTransition;

	private CarSelect_Overlay _carSelect;

	/// <summary>
	/// OnBackClicked sets this while a car spawn is still pending. The spawn-complete handler then
	/// performs the close.
	/// </summary>
	private bool _closeWindowAfterCarSpawn;

	private bool _salvageInProgress;

	private GameObject _salvageDisabled;

	private SharedComponentButtonInputHandler _tradeupButton;

	private bool _tradeUpEnabled = true;

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		base.HandleBroadcastEvent(eventName, parameter);
		if (eventName == "GarageRespawnCarComplete")
		{
			// When the spawn finishes, the SpawnCar blocker is lifted and any close deferred by
			// OnBackClicked happens now.
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.SpawnCar);
			UIAudioManager.Instance.PlayAudio("ff7_ui_car_switch", AudioEmitter.PlayMode.Checked);
			if (_closeWindowAfterCarSpawn)
			{
				Close();
			}
			_tradeUpEnabled = true;
		}
		else if (eventName == "CarSelect_NewSelection")
		{
			string currentCarId = (string)parameter;
			// An unknown id or missing metadata leaves trade-up disabled.
			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(currentCarId);
			bool isSalvagable = car != null && car.IsSalvagable;
			CarDB.CarMetaData carMetaData = (car != null) ? CarDB.GetCarMetaData(car.recipe.hash) : null;
			// Trade-up is enabled only for a salvageable car that has metadata and whose
			// lowercased type is not "performance". For example, type "Stock" enables the button
			// and "Performance" disables it.
			_tradeupButton.SetEnabled(isSalvagable && carMetaData != null && carMetaData.carType.ToLower() != "performance");
			// The salvage Disabled marker is updated only for a known car. An unknown id leaves
			// the marker in its previous state.
			if (car != null)
			{
				if (car.IsSalvagable)
				{
					_salvageDisabled.SetActive(value: false);
				}
				else
				{
					_salvageDisabled.SetActive(value: true);
				}
			}
		}
	}

	protected override void SetupWindow()
	{
		GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "TransitionHolder");
		_panelTransition = EB.Util.FindComponent<TweenPosition>(objectExactMatch);
		GameObject objectExactMatch2 = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonSalvage");
		if (objectExactMatch2 != null)
		{
			_salvageDisabled = EB.Util.GetObjectExactMatch(objectExactMatch2, "Disabled");
			GameObject gameObject = EB.Util.FindComponent<BoxCollider>(objectExactMatch2).gameObject;
			UIEventListener.Get(gameObject).onClick += delegate
			{
				OnClickedSalvage();
			};
		}
		GameObject objectExactMatch3 = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonCollections");
		if (objectExactMatch3 != null)
		{
			_tradeupButton = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(base.gameObject, "ButtonCollections");
			if (_tradeupButton != null)
			{
				_tradeupButton.SetEnabled(isEnabled: true);
			}
			GameObject gameObject2 = EB.Util.FindComponent<BoxCollider>(objectExactMatch3).gameObject;
			// The click handler works on the profile's active car, not on the last selection
			// broadcast. If no enabled store item matches that car, the click does nothing.
			UIEventListener.Get(gameObject2).onClick = EB.SafeAction.Wrap<GameObject>(this, delegate
			{
				if (_tradeUpEnabled)
				{
					OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
					if (car != null)
					{
						EB.Debug.Log("current selected item " + car.recipe.Name);
						GameStoreItem performanceItem = GetPerformanceItem(car);
						if (performanceItem != null)
						{
							EB.Debug.Log("gsItem grabbed =  " + performanceItem.Name);
							WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");
							WindowManager.Instance.Close(FastWindowLayer.Overlay, "CarSelect_Overlay");
							WindowManager.Instance.Open(FastWindowLayer.Background, "CollectionsBackground");
							WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
							CollectionsItem.ItemData data = new CollectionsItem.ItemData
							{
								gsItem = performanceItem
							};
							initInfo.data = data;
							WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsRecipeScreen", initInfo);
						}
					}
				}
			});
		}
	}

	protected override void OnIntroTransitionBegin()
	{
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Overlay, "CarSelect_Overlay");
		// _carSelect is assigned only after the overlay reports INITIALIZED, not at the moment it
		// is opened.
		windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.INITIALIZED, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo windowInfo2)
		{
			_carSelect = EB.Util.FindComponent<CarSelect_Overlay>(windowInfo2.screenObject);
		}));
		base.OnIntroTransitionBegin();
	}

	public override void WindowReEntry()
	{
		if (!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay"))
		{
			WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
		}
		base.WindowReEntry();
	}

	public override void OnBackClicked()
	{
		if (Profile.Instance != null)
		{
			Profile.Instance.ClearNewCars();
			// If a different car is still pending assignment, closing waits for the respawn
			// broadcast. Otherwise the window closes now, unless a salvage is running, in which
			// case back does nothing.
			if (_carSelect != null && _carSelect.PendingAssignment != null && Profile.Instance.ActiveCarId != _carSelect.PendingAssignment.carId)
			{
				_closeWindowAfterCarSpawn = true;
			}
			else if (!_salvageInProgress)
			{
				Close();
			}
		}
	}

	private void Close()
	{
		WindowManager.Instance.Close(FastWindowLayer.Overlay, "CarSelect_Overlay");
		CloseWindow();
	}

	private void OnClickedSalvage()
	{
		// Salvage is offered only while no car assignment is pending and the active car is
		// salvageable.
		if (_carSelect.PendingAssignment == null)
		{
			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if (car != null && car.IsSalvagable)
			{
				ConfirmSalvage();
			}
		}
	}

	private void ConfirmSalvage()
	{
		// Setting the guard before the popup opens blocks a second confirm. Only a negative
		// answer, an error, or the closing of the reward popup clears it.
		if (!_salvageInProgress && !string.IsNullOrEmpty(Profile.Instance.ActiveCarId))
		{
			_salvageInProgress = true;
			SalvageConfirm_Popup.InitInfo initData = new SalvageConfirm_Popup.InitInfo
			{
				carIds = new List<string>
				{
					Profile.Instance.ActiveCarId
				},
				itemType = SalvageConfirm_Popup.SalvageItemType.CAR
			};
			SalvageConfirm_Popup.Open(initData, EB.SafeAction.Wrap<Hashtable>(this, delegate(Hashtable salvageData)
			{
				// The popup result's "salvage" key decides the outcome; if the key is absent it
				// defaults to false, which just clears the guard.
				bool flag = EB.Dot.Bool("salvage", salvageData, defaultVal: false);
				if (flag)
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

	private void DoSalvage()
	{
		List<string> list = new List<string>();
		list.Add(Profile.Instance.ActiveCarId);
		// The server callback is wrapped in BlockingUiAction with the ServerCommunication flag,
		// and inside a SafeAction bound to this window.
		PerformanceUpgradeManager.Instance.SalvageCars(list.ToArray(), BlockingUiAction.Wrap(this, FastBlockerFlag.ServerCommunication, EB.SafeAction.Wrap<string, List<RedeemerItem>>(this, OnCarsSalvage)));
	}

	private void OnCarsSalvage(string err, List<RedeemerItem> redeemers)
	{
		if (!string.IsNullOrEmpty(err))
		{
			// On error the flag is reset only after the error window closes, and the reward popup
			// below is not opened.
			WindowManager.Instance.ShowError(err, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate
			{
				_salvageInProgress = false;
			}));
			return;
		}
		WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
		// The rewards are passed as a single set. Refreshing the car list and clearing the guard
		// both wait until the reward popup is closed.
		List<List<RedeemerItem>> rewardsSets = new List<List<RedeemerItem>>
		{
			redeemers
		};
		SecondaryReward_Popup.InitInfo data = new SecondaryReward_Popup.InitInfo(rewardsSets, SecondaryReward_Popup.RewardType.SalvageCar, string.Empty, SecondaryReward_Popup.BackgroundType.Texture);
		windowInitInfo.data = data;
		WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", windowInitInfo, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate
		{
			_carSelect.RefreshCarList();
			_salvageInProgress = false;
		}));
	}

	public GameStoreItem GetPerformanceItem(OwnedCarsManager.CarRecord itemData)
	{
		if (itemData != null && itemData.recipe != null)
		{
			// The store key is built from the recipe name with "car_attribute_" removed, plus a
			// suffix taken from the car type. For example, "car_attribute_gt" with type "Stock"
			// gives "gt_performance", and with type "Performance" gives "gt_hero". Any other type
			// appends its lowercased name directly, with no underscore.
			string text = itemData.recipe.Name.Replace("car_attribute_", string.Empty);
			CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(itemData.recipe.hash);
			if (carMetaData != null)
			{
				string text2 = carMetaData.carType.ToLower();
				if (text2 == "stock")
				{
					text2 = "_performance";
				}
				else if (text2 == "performance")
				{
					text2 = "_hero";
				}
				string text3 = text + text2;
				// Returns the first enabled item in the "cars" category whose name contains the
				// key, so when several names contain it, the store order decides which one is
				// returned.
				List<GameStoreItem> itemsForCategory = Hub.Instance.GameStoreManager.GetItemsForCategory("cars");
				foreach (GameStoreItem item in itemsForCategory)
				{
					EB.Debug.Log("GameStoreItem name = " + item.Name);
					if (item.Enabled && item.Name.Contains(text3))
					{
						return item;
					}
				}
			}
		}
		return null;
	}
}
