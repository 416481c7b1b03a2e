/*
 * Drives the garage menu screen: SetupWindow finds each button by child name and hooks its
 * collider, then broadcast events and window lifecycle callbacks from the LevelCheckWindow base
 * keep the screen in step. InitializeEndPointCalls requests the active car's upgrade state from
 * PerformanceUpgradeManager and holds a server-communication blocker until the reply arrives. The
 * _transitioning flag is shared by the click handlers: DoOutroTransition sets it, and
 * InitializeEndPointCalls, WindowReEntry and TeardownWindow clear it. Button labels and badges are
 * rebuilt from OwnedCarsManager, Profile and Gacha counts during setup and on re-entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EB.Sparx;




public class Garage_Screen : LevelCheckWindow
{
	/// <summary>
	/// Dispatches on the event name after the base class has handled it. Car changes re-request
	/// upgrade data, and "SelectedCarRecipeChange" also refreshes the visual-upgrade tooltip. The
	/// remaining names either navigate back or place the garage camera, and unmatched names reach
	/// only the base.
	/// </summary>
	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		base.HandleBroadcastEvent(eventName, parameter);
		if (eventName == "SelectedCarRecipeChange")
		{
			string carId = Profile.Instance.ActiveCarId;
			
			// A missing car is only logged; the upgrade request below still runs with the same id.
			if (OwnedCarsManager.Instance.GetCar(carId) == null)
			{
				EB.Debug.LogError("Trying to spawn car which does not exist!");
			}

			// The returned state is ignored here; only a non-empty error string has any effect,
			// and it is shown as an error.
			PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(carId, EB.SafeAction.Wrap<string, PerformanceUpgrades.CarUpgradeState>(this, (string err, PerformanceUpgrades.CarUpgradeState state) =>
			{
				if (!string.IsNullOrEmpty(err))
				{
					WindowManager.Instance.ShowError(err, null);
				}
			}));

		
		// Re-evaluated after the car changes because isVisualUpgradeButtonEnabled reads the active
		// car record and also updates _canVisualUpgrade, which OnClickedVisualUpgrades checks.
		NoUpgradeTooltip = SetTooltip(buttonVisual, "ID_UI_GARAGE_NOUPGRADE_TITLE", "ID_UI_GARAGE_NOUPGRADE_BODY", isVisualUpgradeButtonEnabled());
		}

		else if (eventName == "CarSelect_NewSelection")
		{
			// The parameter is expected to be the new car id string; a value of any other type
			// throws at this cast.
			string newCarId = (string)parameter;
			PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(newCarId, EB.SafeAction.Wrap<string, PerformanceUpgrades.CarUpgradeState>(this, (string err, PerformanceUpgrades.CarUpgradeState state) =>
			{
				if (!string.IsNullOrEmpty(err))
				{
					WindowManager.Instance.ShowError(err, null);
					return;
				}
			}));
		}
		else if (eventName == "OnGarageToHomeComplete")
		{
			OnBackClicked();
		}
		else if (eventName == "CameraInGarage")
		{
			// The camera is placed on the main garage view before the "LoadingScene" loading
			// screen is hidden.
			GarageCamera.Instance.SetUpCamera(false);
			GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.GARAGE_MAIN, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);
			LoadingScreenManager.Instance.HideLoadingScreen("LoadingScene");
		}
	}

	/// <summary>
	/// Closes the top bar overlay that LoadTopBar opens and sets the slide directions for this
	/// window and the previous one before calling the base back handling.
	/// </summary>
	public override void OnBackClicked()
	{
		WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");
		SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToRight");
		SetNextTransitionNameForPreviousWindow(CustomTransitionWindow.TransitionDirection.In, "InFromLeft");
		base.OnBackClicked();
	}

	/// <summary>
	/// Returns true when the active car has at least one customizable visual category, meaning its
	/// non-customizable list is shorter or longer than the number of VISUAL_UPGRADE_CATEGORY names.
	/// For example, if the enum had 8 names, a list of 8 gives false and a list of 3 gives true.
	/// With no active car record or a null list it returns false and leaves _canVisualUpgrade
	/// unchanged.
	/// </summary>
	bool isVisualUpgradeButtonEnabled()
	{
		if (Profile.Instance.ActiveCarRecord != null)
		{
			CarDB.CarMetaData activeCarMetaData = CarDB.GetCarMetaData(Profile.Instance.ActiveCarRecord.recipe.hash);
			int totalVUpgradeCatCount = Enum.GetNames(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)).Length;
			
				if (activeCarMetaData.nonCustomizableVUpgradeList != null)
				{
					int nonCustomizableVListCount = activeCarMetaData.nonCustomizableVUpgradeList.Count;
					_canVisualUpgrade = nonCustomizableVListCount != totalVUpgradeCatCount;
					return _canVisualUpgrade;
				}

				
		}
		return false;
	}

	protected override void InitializeEndPointCalls()
	{
		_transitioning = false;

		// Counts outstanding requests. Only one request is issued below, so the first successful
		// reply brings it to zero; a further request would need this count raised.
		int pendingEndPointCalls = 1;

		// Removed by the result handler when the count reaches zero, or by the error handler.
		BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerCommunication);

		EB.Action handleEndPointResult = EB.SafeAction.Wrap(this, () =>
		{
			pendingEndPointCalls--;

			if (pendingEndPointCalls < 1)
			{
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication);
				OnEndPointCallsReady();
			}
		});

		// On failure the blocker is released, the window closes and the error is shown, so
		// OnEndPointCallsReady is not reached.
		EB.Action<string> handleEndPointError = (error) =>
		{
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication);
			CloseWindow();
			WindowManager.Instance.ShowError(error);
		};
		handleEndPointError = EB.SafeAction.Wrap(this, handleEndPointError);

		// Three outcomes: an error string, a non-null state counted as a result, or a null state
		// without an error, which is routed to the error handler with a fixed message.
		PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(Profile.Instance.ActiveCarId, EB.SafeAction.Wrap(this, (string err, PerformanceUpgrades.CarUpgradeState state) => {
			if (!string.IsNullOrEmpty(err))
			{
				handleEndPointError(err);
			}
			else if (state != null)
			{
				handleEndPointResult();
			}
			else
			{
				handleEndPointError("[No upgrades for car]");
			}
			}));
	}

	/// <summary>
	/// Clearing _transitioning lets the guarded buttons respond again after a DoOutroTransition.
	/// Labels and badges are recomputed from the current counts.
	/// </summary>
	public override void WindowReEntry()
	{
		GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.GARAGE_MAIN, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);
		FastUtils.ActivateGameCamera(true);
		_transitioning = false;

		UpdateCarSelectButtonText();
		UpdateInventoryButtonText();
		UpdateBadges();
		base.WindowReEntry();
	}

	/// <summary>
	/// Runs completionCallback once "TopBar_Overlay" is usable: immediately if it is already open,
	/// otherwise once after its WINDOW_READY event. A null callback still opens the overlay.
	/// </summary>
	void LoadTopBar(EB.Action completionCallback)
	{
		WindowManager.WindowInfo w = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "TopBar_Overlay");
		if (null == w)
		{
			// Not loaded yet, begin loading
			WindowManager.WindowInfo newWindow = WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
			if (completionCallback != null)
			{
				newWindow.AddListenerOnce(WindowManager.WindowInfo.Event.WINDOW_READY, (obj) => { completionCallback(); });
			}
		}
		else
		{
			// Already loaded
			if (completionCallback != null)
			{
				completionCallback();
			}
		}
	}

	/// <summary>
	/// Each handler except the race button checks _transitioning, so clicks made during an outro
	/// are dropped.
	/// </summary>
	protected override void SetupWindow()
	{
		base.SetupWindow();

		GameObject buttonPerformance = EB.Util.GetObjectExactMatch(gameObject, "ButtonPerformance");
		GameObject buttonPerformanceCollider = EB.Util.FindComponent<BoxCollider>(buttonPerformance).gameObject;
		UIEventListener.Get(buttonPerformanceCollider).onClick += delegate(GameObject go) {
			if (!_transitioning)
			{
				OnClickedPerformance();
			}
		};

		GameObject buttonSelectCar = EB.Util.GetObjectExactMatch(gameObject, "ButtonSelectCar");
		GameObject buttonSelectCarCollider = EB.Util.FindComponent<BoxCollider>(buttonSelectCar).gameObject;
		UIEventListener.Get (buttonSelectCarCollider).onClick += delegate(GameObject go) {
			if (!_transitioning)
			{
				OnClickedSelectCar();
			}
		};

		// _buttonCars must be assigned here, before SetupSelectCarText and
		// UpdateCarSelectButtonText use it.
		_buttonCars = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttonSelectCar);
		SetupSelectCarText(_buttonCars);
		
		GameObject buttonInventory = EB.Util.GetObjectExactMatch(gameObject, "ButtonInventory");
		_buttonInventory = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttonInventory);
		GameObject buttonInventoryCollider = EB.Util.FindComponent<BoxCollider>(buttonInventory).gameObject;
		UIEventListener.Get(buttonInventoryCollider).onClick += delegate(GameObject go) {
			if (!_transitioning)
			{
				OnClickedInventory();
			}
		};

		//Enable the Inventory button all the time
		_buttonInventory.SetEnabled(true);

		buttonVisual = EB.Util.GetObjectExactMatch(gameObject, "ButtonVisual");
		GameObject buttonVisualCollider = EB.Util.FindComponent<BoxCollider>(buttonVisual).gameObject;
		if (buttonVisual != null)
		{
			 // SetTooltip stores the inverse of the flag, so the no-upgrade tooltip is active only
			 // when the car has no customizable visual category.
			 NoUpgradeTooltip = SetTooltip(buttonVisual, "ID_UI_GARAGE_NOUPGRADE_TITLE", "ID_UI_GARAGE_NOUPGRADE_BODY", isVisualUpgradeButtonEnabled());

		}
		// When the debug setting is off, the visual button gets no click handler, only a "coming
		// soon" tooltip.
		if (DebugSettings.EnableVisualUpgrades)
		{
			UIEventListener.Get(buttonVisualCollider).onClick += delegate(GameObject go) {
				if (!_transitioning)
				{
					OnClickedVisualUpgrades();
				}
			};
		}
		else
		{
			ToolTip_Widget toolTip = buttonVisualCollider.GetComponent<ToolTip_Widget>();
			if (toolTip == null)
			{
				toolTip = buttonVisualCollider.AddComponent<ToolTip_Widget>();
			}
			toolTip._titleText = "ID_UI_COMING_SOON_TITLE";
			toolTip._descriptionText = "ID_UI_COMING_SOON_VISUAL_UPGRADES";
		}

		GameObject buttonRace = EB.Util.GetObjectExactMatch(gameObject, "ButtonRace");
		GameObject buttonRaceCollider = EB.Util.FindComponent<BoxCollider>(buttonRace).gameObject;
		UIEventListener.Get(buttonRaceCollider).onClick += delegate(GameObject iface) {
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToLeft");
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromLeft");
			OnClickedRace();
		};

		GameObject buttonGacha = EB.Util.GetObjectExactMatch(gameObject, "ButtonCars");
		GameObject buttonGachaCollider = EB.Util.FindComponent<BoxCollider>(buttonGacha).gameObject;
		UIEventListener.Get(buttonGachaCollider).onClick += delegate(GameObject go) {
			if (!_transitioning)
			{
				OnClickedGacha();
			}
		};

		GameObject buttonViewCar = EB.Util.GetObjectExactMatch(gameObject, "ViewCarButton");
        GameObject buttonViewCarCollider = EB.Util.FindComponent<BoxCollider>(buttonViewCar).gameObject;

		UIEventListener.Get(buttonViewCarCollider).onClick += (obj) =>
		{
			if (!_transitioning)
			{
				GarageCamera.Instance.EnableInput(true);
				DoOutroTransition(BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
				{
					WindowManager.Instance.Open(FastWindowLayer.Screen, "ViewCar_Screen");
				}));
			}
		};

		// A drag starting on the view-car area has the same effect as a click: after the outro,
		// ViewCar_Screen opens with garage camera input enabled.
		UIEventListener.Get(buttonViewCarCollider).onDragStart += (obj) =>
		{
			if (!_transitioning)
			{
				GarageCamera.Instance.EnableInput(true);
				DoOutroTransition(BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
				{
					WindowManager.Instance.Open(FastWindowLayer.Screen, "ViewCar_Screen");
				}));
			}
		};

		if (buttonGacha != null)
		{
			_gachaBtnHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttonGacha);
		}

		// Disable Widget anchors, they will be aligned and re-enabled after we transition in
		GameObject buttonBarObj = EB.Util.GetObjectExactMatch(gameObject, "ButtonBar");
		// Only EBGWidgetContainer components under the button bar are disabled here, while
		// OnIntroTransitionComplete re-enables UIAnchor components across the whole window.
		List<EBGWidgetContainer> widgetContainers = EB.Util.FindNestedComponents<EBGWidgetContainer>(buttonBarObj);
		for (int i = 0; i < widgetContainers.Count; i++)
		{
			widgetContainers[i].enabled = false;
		}

		UpdateBadges();

		// Replaces the normal label set by SetupSelectCarText with the localized owned/max text;
		// the disabled label keeps the earlier format.
		UpdateCarSelectButtonText();
		UpdateInventoryButtonText();

		RateMyAppPopup.Show();

        EB.Sequence.Component.Activate(this.gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));
	}

	/// <summary>
	/// Opens the toaster overlay only if it is not already stacked. base.WindowReady is deferred
	/// until the top bar is ready, after which at most one "Garage" offer is shown: the first with
	/// DisplayOffer set.
	/// </summary>
	protected override void WindowReady()
	{
		FastUtils.ActivateGameCamera(true);
        EB.Sequence.Component.Activate(this.gameObject, "OnGarageOpened", typeof(SequenceEvent_GameEvent));

        if (!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "Toaster_Overlay"))
        {
            WindowManager.Instance.Open(FastWindowLayer.Overlay, "Toaster_Overlay");
        }

		LoadTopBar(EB.SafeAction.Wrap(this, () =>
		{
            FullScreenBlocker.Hide(0.15f);
            base.WindowReady();

			List<EB.Sparx.Offer> offers = EB.Sparx.Hub.Instance.OffersManager.GetOffers("Garage");
			foreach (Offer offer in offers)
			{
				if (offer.DisplayOffer)
				{
					Offers_Popup.Show(offer);
					break;
				}
			}
		}));

	}

	protected override void TeardownWindow()
	{
		_transitioning = false;
		base.TeardownWindow();
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete();

		// Re-enable widget anchors now that we are in final position
		UIAnchor[] anchors = EB.Util.FindAllComponents<UIAnchor>(gameObject);
		for (int i = 0; i < anchors.Length; i++)
		{
			anchors[i].enabled = true;
		}

        // The toaster is shown unless the user has collapsed it.
        if (!Toaster_Overlay.UserCollapsed) Toaster_Overlay.Show(true);

		// DoAlign is sent to this object and all its children; DontRequireReceiver avoids errors
		// for objects without that method.
		gameObject.BroadcastMessage("DoAlign", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Builds the label from the owned and maximum car counts, for example 12 owned and 30 max
	/// gives 12, then the markup-wrapped "/30".
	/// </summary>
	void SetupSelectCarText(SharedComponentButtonInputHandler btn)
	{
		string format = "{0}[11363f]/{1}[-]";
		int ownedCars = OwnedCarsManager.Instance.OwnedCars.Count;
		int maxCars = OwnedCarsManager.Instance.MaxOwnedCars;
		
		string labelText = string.Format(format, ownedCars, maxCars);

		btn.SetLabelContents(labelText);
		btn.SetDisabledLabelContents(labelText);
		btn.SetEnabled(true);

		// Reposition any align ui elements after setting the text
		AlignUIElements[] aligners = EB.Util.FindAllComponents<AlignUIElements>(btn.gameObject);
		foreach (var align in aligners)
		{
			align.Reposition();
		}

		// set badges
		_buttonCars.SetBadge(Profile.Instance.NewCarCount());
	}

	protected override void OnOutroTransitionBegin()
	{
		// Builds a thumbnail for the active car only if none exists, using the object tagged
		// "Player" as the source.
		if (Profile.Instance != null && !CarThumbnailManager.Instance.HasThumbnail(Profile.Instance.ActiveCarId))
		{
			CarThumbnailGenerator gen = gameObject.AddComponent<CarThumbnailGenerator>();
			GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
			gen.BuildCustomCarThumbnailForActiveCar(Profile.Instance.ActiveCarId, playerObject);
		}

		base.OnOutroTransitionBegin();
	}

	/// <summary>
	/// Sets _transitioning before anything else so guarded buttons ignore further clicks. Without a
	/// UITransition component the callback runs at once.
	/// </summary>
	void DoOutroTransition(EB.Action onOutroComplete)
	{
		_transitioning = true;

		UITransition transition = EB.Util.FindComponent<UITransition>(gameObject);
		if (transition != null)
		{
			transition.PlayTransitionByName("Outro", EB.SafeAction.Wrap(this, () =>
			{
				if (onOutroComplete != null)
				{
					onOutroComplete();
				}
			}));
		}
		else if (onOutroComplete != null)
		{
			onOutroComplete();
		}
	}

	void OnClickedPerformance()
	{
        // The camera moves to the performance view first; the screen opens in its completion
        // callback, wrapped with a Transitions blocker.
        GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.PERFORMANCE_UPGRADES, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT, BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
		{
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToBottom");
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromBottom");
			WindowManager.Instance.Open(FastWindowLayer.Screen, "PerformanceUpgrades_Screen");
		}));
	}

	void OnClickedSelectCar()
	{
		// The badge is cleared on click; OnCarSelectClosed later recomputes it from NewCarCount
		// through SetupSelectCarText.
		_buttonCars.SetBadge(0);
		SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToBottom");
		SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromBottom");
		WindowManager.Instance.Open(FastWindowLayer.Screen, "SalvageCars_Screen", EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, OnCarSelectClosed));
	}

	/// <summary>
	/// Switches the active car only when the closing data is a CarSelectItem.ItemData for a
	/// different car id; the label and badge are refreshed in every case.
	/// </summary>
	void OnCarSelectClosed(WindowManager.WindowInfo carSelectInfo)
	{
		if (carSelectInfo != null && carSelectInfo.closingData != null && carSelectInfo.closingData.data != null)
		{
			if (carSelectInfo.closingData.data is CarSelectItem.ItemData)
			{
				CarSelectItem.ItemData cardata = carSelectInfo.closingData.data as CarSelectItem.ItemData;
				if (cardata != null && Profile.Instance.ActiveCarId != cardata.carRecord.carId)
				{
					Profile.Instance.SetActiveCarId(cardata.carRecord.carId);
				}
			}
		}
		SetupSelectCarText(_buttonCars);
	}

	void OnClickedRace()
	{
		// A full garage is checked before full parts storage, and either case shows a popup and
		// stays here. Otherwise RaceSelect_Screen is preloaded, then opened with its incoming
		// transition set.
		if (OwnedCarsManager.Instance.IsOverfull())
		{
			Generic_Popup.Open("ID_UI_MAINMENU_GARAGEFULL_TITLE", "ID_UI_MAINMENU_GARAGEFULL_DESC", true, new string[] { "ID_UI_OK" });
		}
		else if (OwnedCarsManager.Instance.IsPartsOverfull())
		{
			Generic_Popup.Open("ID_UI_MAINMENU_PARTSFULL_TITLE", "ID_UI_MAINMENU_PARTSFULL_DESC", true, new string[] { "ID_UI_OK" });
		}
		else
		{
			WindowManager.Instance.PreloadWindow(FastWindowLayer.Screen, "RaceSelect_Screen", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
			{
				WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "RaceSelect_Screen");

				CustomTransitionWindow custom = windowInfo.window as CustomTransitionWindow;
				if (custom != null)
				{
					custom.SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromRight");
				}
				else
				{
					EB.Debug.LogError("Couldn't get CustomTransitionWindow for RaceSelect_Screen window.");
				}
			}));
		}
	}

	void OnClickedInventory()
	{
		SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToBottom");
		SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromBottom");
		WindowManager.Instance.Open(FastWindowLayer.Screen, "Inventory_Screen");
	}

	void OnClickedVisualUpgrades()
	{
		// Reflects the last isVisualUpgradeButtonEnabled result, or true if that has not yet
		// assigned it.
		if (!_canVisualUpgrade)
		{
			return;
		}

		UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.Once);

		if (DebugSettings.EnableVisualUpgrades)
		{
			GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT, BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
			{
				SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToBottom");
				SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromBottom");
				WindowManager.Instance.Open(FastWindowLayer.Screen, "VisualUpgrades_Screen");
			}));
		}
	}

	void OnClickedGacha()
	{
        // The screen fades to black over 0.10 seconds before every screen-layer window is closed
        // and Gacha_Screen opens.
        FullScreenBlocker.SetColor(Color.black);
		FullScreenBlocker.Show(0.10f, EB.SafeAction.Wrap(this, () =>
		{
			WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
			WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen");
		}));
	}

	void UpdateBadges()
	{
		if (_gachaBtnHandler != null)
		{
			// Sums held tokens and free claimable ones, for example 2 tokens and 1 free claim give
			// a badge of 3.
			long totalTokens = Gacha.Util.GetGachaTokenCount() + Gacha.Util.GetFreeClaimableCount();
			_gachaBtnHandler.SetBadge(totalTokens);
		}
	}

	void UpdateCarSelectButtonText()
	{
		int ownedNumber = OwnedCarsManager.Instance.OwnedCars.Count;
		string formatedOwned = EB.Localizer.Format("ID_UI_CAR_SELECT_OWNED", ownedNumber);
		int maxNumber = OwnedCarsManager.Instance.MaxOwnedCars;
		string formatedMax = EB.Localizer.Format("ID_UI_CAR_SELECT_MAX", maxNumber);
		string buttonLabelText = EB.Localizer.Format("ID_UI_COMMON_PROGRESS", formatedOwned, formatedMax);
		_buttonCars.SetLabelContents(buttonLabelText);
	}

	void UpdateInventoryButtonText()
	{
		int ownedNumber = OwnedCarsManager.Instance.NumOwnedParts;
		int maxNumber = OwnedCarsManager.Instance.MaxOwnedParts;
		// A maximum of zero or less shows only the owned count, for example 5 parts shows just 5
		// formatted by the localizer.
		if (maxNumber > 0)
		{
			string formatedOwned = EB.Localizer.Format("ID_UI_CAR_SELECT_OWNED", ownedNumber);
			string formatedMax = EB.Localizer.Format("ID_UI_CAR_SELECT_MAX", maxNumber);
			string buttonLabelText = EB.Localizer.Format("ID_UI_COMMON_PROGRESS", formatedOwned, formatedMax);
			_buttonInventory.SetLabelContents(buttonLabelText);
		}
		else
		{
			string buttonLabelText = EB.Localizer.FormatInteger(ownedNumber);
			_buttonInventory.SetLabelContents(buttonLabelText);
		}
	}

	/// <summary>
	/// Hides the base SetTooltip. It reuses an existing ToolTip_Widget or adds one, and it
	/// activates the tooltip only when enable is false. A null object returns null without changes.
	/// </summary>
	new public ToolTip_Widget SetTooltip(GameObject interactive, string title, string description, bool enable)
	{
		if (interactive == null)
		{
			return null;
		}

		ToolTip_Widget toolTip = interactive.GetComponent<ToolTip_Widget>();
		if (toolTip == null)
		{
			toolTip = interactive.AddComponent<ToolTip_Widget>();
		}
		toolTip._titleText = title;
		toolTip._descriptionText = description;
		toolTip.CloseMethod = ToolTip.CloseMethod.SCREEN_CLICK;
		toolTip._enabled = !enable;
		return toolTip;
	}
	
	SharedComponentButtonInputHandler _buttonInventory;
	SharedComponentButtonInputHandler _buttonCars;
	SharedComponentButtonInputHandler _gachaBtnHandler;
	/// <summary>
	/// Set by DoOutroTransition and cleared on setup, re-entry and teardown; the button handlers
	/// read it.
	/// </summary>
	bool _transitioning;
	ToolTip_Widget NoUpgradeTooltip = null;
	/// <summary>
	/// Starts true, so visual upgrades are allowed until isVisualUpgradeButtonEnabled assigns a
	/// value.
	/// </summary>
	bool _canVisualUpgrade = true;
	GameObject buttonVisual;
	
}
