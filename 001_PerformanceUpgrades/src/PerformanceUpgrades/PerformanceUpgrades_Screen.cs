/*
 * Drives the performance upgrade screen for the active car: one UpgradePart per upgrade category,
 * a persistent base overlay showing the PI change, and one category-specific overlay or popup at a
 * time. InitializeEndPointCalls loads carUpgradeState first, SetupWindow maps the cached parts to
 * categories and subscribes to manager events, and WindowReady waits until every part can display
 * before selecting a recommended category. Selecting a part runs through the selectedPart setter
 * and PartClicked, which choose an overlay from the part's progress, stage and mechanic state.
 * Manager callbacks refetch the car's state and re-feed the parts, the action bar and the base
 * overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PerformanceUpgrades
{
  public class PerformanceUpgrades_Screen : LevelCheckWindow
	{
		#region Data
		/// <summary>
		/// Index i of the sorted UpgradePart children is given category i, and the recommendation
		/// scan walks this same order. If NOS and WEIGHT can both stage up, NOS wins because it
		/// comes first.
		/// </summary>
		public static readonly List<PerformanceUpgradeManager.UPGRADE_CATEGORY> CategoryUIOrder = new List<PerformanceUpgradeManager.UPGRADE_CATEGORY>() {
			PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED,
	        PerformanceUpgradeManager.UPGRADE_CATEGORY.NOS,
	        PerformanceUpgradeManager.UPGRADE_CATEGORY.BALANCE,
	        PerformanceUpgradeManager.UPGRADE_CATEGORY.CONTROL,
	        PerformanceUpgradeManager.UPGRADE_CATEGORY.SHIFTING,
	        PerformanceUpgradeManager.UPGRADE_CATEGORY.WEIGHT
		};
		#endregion

		#region Private Properties
		/// <summary>
		/// Backing field for the selection; null means no part is selected.
		/// </summary>
		private UpgradePart _selectedPart;
		/// <summary>
		/// Steps: deselect the old part, store the new one, sync the action bar's category, mark
		/// the new part selected, play the IN or OUT transition, then push the new PI delta to the
		/// base overlay. Assigning the current value again does nothing, except on the very first
		/// call. That way the initial null assignment still plays OUT and clears the action bar.
		/// </summary>
		private UpgradePart selectedPart
		{
			get
			{
				return _selectedPart;
			}
			set
			{
				if (_selectedPart == value && !_firstSelectPartSetterCall)
				{
					return;
				}
				_firstSelectPartSetterCall = false;
				if (_selectedPart != null)
				{
					_selectedPart.SetSelected(false);
				}
				_selectedPart = value;
				if (actionBar != null)
				{
					if (_selectedPart == null || _selectedPart.displayedData == null)
					{
						actionBar.ClearSelectedCategory();
					}
					else
					{
						actionBar.SetSelectedCategory(_selectedPart.displayedData.Category);
					}
				}
				if (_selectedPart != null)
				{
					_selectedPart.SetSelected(true);
				}
				// Both transitions are paused first so that a half-played IN or OUT does not run
				// against the new one when the selection changes quickly.
				_partSelectionTransition.In.Pause();
				_partSelectionTransition.Out.Pause();
				// Widgets are made non-static so the panel redraws them while they animate. The
				// old flag is restored in the completion callback, which checks that the panel
				// still exists.
				bool widgetsWereStatic = _partSelectionPanel.widgetsAreStatic;
				_partSelectionPanel.widgetsAreStatic = false;
				_partSelectionTransition.PlayTransitionByName(
					(_selectedPart != null ? "IN" : "OUT"),
					EB.SafeAction.Wrap(this, () => {
							if (_partSelectionPanel != null)
							{
								_partSelectionPanel.widgetsAreStatic = widgetsWereStatic;
							}
					}),
					false
					);
				UpdatePIDelta();
			}
		}
		/// <summary>
		/// Snapshot of the active car's upgrade state, replaced whole on every fetch. Every init
		/// info, refresh and recommendation reads from it.
		/// </summary>
		private CarUpgradeState carUpgradeState;
		private PerformanceUpgradesActionBar actionBar;
		/// <summary>
		/// Parallel to upgradePartContainers: CacheUpgradeParts adds to both lists together, so the
		/// same index refers to the same part in each.
		/// </summary>
		private List<UpgradePart> upgradeParts = new List<UpgradePart>();
		private List<GameObject> upgradePartContainers = new List<GameObject>();
		private UITransition _partSelectionTransition;
		private UIPanel _partSelectionPanel;
		/// <summary>
		/// A single part shared by every UpgradePart through SetSwapPart. It is drawn 5 depth
		/// levels higher and kept inactive after setup.
		/// </summary>
		private UpgradePart _swapPart;
		/// <summary>
		/// Lets the first selectedPart assignment pass the equality check even when both values are
		/// null.
		/// </summary>
		private bool _firstSelectPartSetterCall = true;
		// Helper for recommended category calcs
		private class RecommendedCategoryInfo
		{
			public bool HasRecommendedCategory;
			public PerformanceUpgradeManager.UPGRADE_CATEGORY Category;
		}
		/// <summary>
		/// Remembers the last recommendation so the highlight can be moved off the old part when
		/// the recommended category changes.
		/// </summary>
		private RecommendedCategoryInfo _recommendedCategoryInfo = new RecommendedCategoryInfo();
		private bool _installClicked;
		/// <summary>
		/// Passed to MissionPointHelper.SetParams in SetupWindow, together with
		/// MissionPointPosition.
		/// </summary>
		public float MissionPointDelay = 0.0f;
		public Vector3 MissionPointPosition = new Vector3(0.0f, -10.0f, 0.0f);
		/// <summary>
		/// Opened in SetupWindow and on re-entry, closed at outro; UpdatePIDelta pushes data into
		/// it.
		/// </summary>
		private WindowManager.WindowInfo _baseOverlay;
		/// <summary>
		/// The category-specific overlay or popup currently shown. It is set when opened and
		/// cleared in its close callback; PartClicked uses it to decide between closing and
		/// opening.
		/// </summary>
		private WindowManager.WindowInfo _activeOverlay;
		#endregion


		/// <summary>
		/// On "SelectedCarRecipeChange" the screen refetches the active car's state and re-feeds
		/// the parts. Errors are shown, and the selection and action bar are left as they are.
		/// </summary>
		public override void HandleBroadcastEvent(string eventName, object parameter)
		{
			base.HandleBroadcastEvent(eventName, parameter);

			if (eventName == "SelectedCarRecipeChange")
			{
				string activeCarId = Profile.Instance.ActiveCarId;
				PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(activeCarId, EB.SafeAction.Wrap<string, CarUpgradeState>(this, (string err, CarUpgradeState state) =>
				{
					if (!string.IsNullOrEmpty(err))
					{
						WindowManager.Instance.ShowError(err);
					}
					else
					{
						carUpgradeState = state;
						RefreshUpgradePartsData();
					}
				}));
			}
		}
		
		#region Window Live Cycle
		/// <summary>
		/// Components are looked up before anything uses them. Parts are cached before
		/// SetupUpgradeParts, which indexes the cached lists and reads the carUpgradeState already
		/// loaded by InitializeEndPointCalls. The three manager subscriptions made here are removed
		/// in TeardownWindow.
		/// </summary>
		protected override void SetupWindow()
		{
			base.SetupWindow();

			actionBar = EB.Util.FindComponentUnder<PerformanceUpgradesActionBar>(gameObject, "ActionBar");
			_partSelectionTransition = EB.Util.FindComponentUnder<UITransition>(gameObject, "UpgradeInfoContainer");
			_partSelectionPanel = EB.Util.FindComponentUnder<UIPanel>(gameObject, "UpgradeInfoContainer");

			actionBar.ActionButtonCallback += OnActionClicked;

			// The action bar follows the car id active at setup time.
			actionBar.ObservedCarId = Profile.Instance.ActiveCarId;
			CacheUpgradeParts();
			SetupUpgradeParts();

			// Setup click handling for part deselection
			var background = EB.Util.FindComponentUnder<BasicInputHandler>(gameObject, "BackgroundInputHandler");
			// A click on the background deselects: PartClicked(null) clears the selection and
			// closes any active overlay.
			background.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, (GameObject btnContainer) =>
			{
				PartClicked(null);
			});

			OpenBaseOverlay();

			PerformanceUpgradeManager.Instance.OnUpgradeTransactionComplete += OnUpgradeTransactionComplete;
			PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate += OnUpgradeStateUpdate;
			OwnedCarsManager.Instance.OnCarRecordUpdated += OnCarRecordUpdated;

		
			var mps = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EB.Sparx.TagMultiplierEvent>();
			MissionPointHelper.Instance.SetParams(MissionPointPosition, MissionPointDelay, gameObject);
			MissionPointHelper.Instance.SetMissionPointListener(true);
		}

		/// <summary>
		/// The base overlay was closed at outro, so it is reopened. Replaying the current selection
		/// then reopens the overlay that matches that part.
		/// </summary>
		public override void WindowReEntry()
		{
			base.WindowReEntry();

			OpenBaseOverlay();
			PartClicked(_selectedPart);
		}

		/// <summary>
		/// base.WindowReady is deferred until the coroutine has confirmed that every part can
		/// display.
		/// </summary>
		protected override void WindowReady()
		{
			StartCoroutine(WaitForDisplayedData());
		}

		protected override void OnIntroTransitionBegin()
		{
			base.OnIntroTransitionBegin();

			// Broadcast that this screen is introing
			WindowManager.Instance.BroadcastToWindows("PerformanceUpgrades_Screen_Intro");
		}

		/// <summary>
		/// The active overlay is closed before the base overlay, and both references are cleared so
		/// later UpdatePIDelta or PartClicked calls stop using them.
		/// </summary>
		protected override void OnOutroTransitionBegin()
		{
			base.OnOutroTransitionBegin();

			// Broadcast that this screen is outroing
			WindowManager.Instance.BroadcastToWindows("PerformanceUpgrades_Screen_Outro");

			// Close any active (not base) overlay that might be opened
			if (_activeOverlay != null)
			{
				WindowManager.Instance.Close(FastWindowLayer.Overlay, _activeOverlay.name);
				_activeOverlay = null;
			}

			// Close the base overlay before we start the Outro transition for this
			if (_baseOverlay != null)
			{
				WindowManager.Instance.Close(FastWindowLayer.Overlay, _baseOverlay.name);
				_baseOverlay = null;
			}
		}

		/// <summary>
		/// Handlers are removed before base teardown so that manager callbacks no longer reach this
		/// window.
		/// </summary>
		protected override void TeardownWindow()
		{
			PerformanceUpgradeManager.Instance.OnUpgradeTransactionComplete -= OnUpgradeTransactionComplete;
			PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate -= OnUpgradeStateUpdate;
			OwnedCarsManager.Instance.OnCarRecordUpdated -= OnCarRecordUpdated;
			var mps = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EB.Sparx.TagMultiplierEvent>();
			MissionPointHelper.Instance.SetMissionPointListener(false);

			base.TeardownWindow();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// If no part has the category, Find returns null and the call acts as a deselect.
		/// </summary>
		public void SelectUpgradePartByCategory(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			PartClicked(upgradeParts.Find((UpgradePart part) => part.displayedData.Category == category));
		}


		#endregion

		#region Event Delegates
		/// <summary>
		/// Polls once per frame until every part reports isDisplayReady. With zero parts it passes
		/// on the first check. It then selects the recommended category, waits a frame, updates the
		/// PI delta, disables each part's widget container, waits one more frame and finally
		/// signals the window as ready.
		/// </summary>
		private IEnumerator WaitForDisplayedData()
		{
			// loop until the displayedData is set
			bool displayReady = false;
			while (!displayReady)
			{
				bool allUpgradePartsDisplaying = true;
				for (int i = 0; i < upgradeParts.Count; i++)
				{
					var part = upgradeParts[i];
					if (!part.isDisplayReady)
					{
						allUpgradePartsDisplaying = false;
					}
				}

				if (allUpgradePartsDisplaying)
				{
					displayReady = true;
				}
				// The yield also runs on the frame where all parts are ready, so at least one
				// frame always passes before the recommendation.
				yield return null;
			}

			SelectRecommendedCategory();


			// wait to get the recommended category
			yield return 0;
			UpdatePIDelta();

			//wait to show selected upgrade
			for (int i = 0; i < upgradeParts.Count; i++)
			{
				var part = upgradeParts[i];
				// Searches from the part's object upward for the container and disables it; the
				// code expects one to be found.
				EBGWidgetContainer widgetContainer = EB.Util.FindComponentUpwards<EBGWidgetContainer>(part.gameObject);
				widgetContainer.enabled = false;
			}
			yield return 0;

			base.WindowReady();
		}

		/// <summary>
		/// The base overlay opens with no part data and the car state as it is at that moment.
		/// Later changes reach it through UpdatePIDelta.
		/// </summary>
		private void OpenBaseOverlay()
		{
			WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
			var data = new PerformanceUpgradeBase_Overlay.InitInfo();
			initInfo.data = data;
			initInfo.sourceName = windowInfo.name;
			data.CarUpgradeState = carUpgradeState;
			data.UpgradePartData = null;

			_baseOverlay = WindowManager.Instance.Open(FastWindowLayer.Overlay, "PerformanceUpgradeBase_Overlay", initInfo);
		}

		/// <summary>
		/// Only completed transactions trigger a refetch.
		/// </summary>
		private void OnUpgradeTransactionComplete(CarUpgradeTransaction transaction)
		{
			if (transaction.TransactionComplete)
			{
				RefreshAfterDataChange();
			}
		}

		/// <summary>
		/// Compares against carUpgradeState.CarId, so carUpgradeState must already be loaded.
		/// </summary>
		private void OnCarRecordUpdated(OwnedCarsManager.CarRecord updatedCarRecord)
		{
			if (updatedCarRecord.carId == carUpgradeState.CarId)
			{
				RefreshAfterDataChange();
			}
		}

		/// <summary>
		/// Each entry matching this car calls RefreshAfterDataChange, so a list that contains the
		/// car twice starts two fetches.
		/// </summary>
		private void OnUpgradeStateUpdate(List<CarUpgradeState> carUpgradeStates)
		{
			foreach (var upgrade in carUpgradeStates)
			{
				if (upgrade.CarId == carUpgradeState.CarId)
				{
					RefreshAfterDataChange();
				}
			}
		}

		/// <summary>
		/// Refetches using Profile's active car id, then updates the parts, the action bar and the
		/// PI delta. GetRecommendedCategory is called only for its side effect of moving the
		/// recommended highlight; its outputs are discarded. A fetch error leaves everything
		/// unchanged.
		/// </summary>
		private void RefreshAfterDataChange()
		{
			PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(Profile.Instance.ActiveCarId, EB.SafeAction.Wrap<string, CarUpgradeState>(this, (string err, CarUpgradeState newCarState) =>
			{
				if (string.IsNullOrEmpty(err))
				{
					carUpgradeState = newCarState;
					RefreshUpgradePartsData();
					actionBar.UpdateObservedCarData();
					UpdatePIDelta();

					bool recommendedCategory;
					PerformanceUpgradeManager.UPGRADE_CATEGORY recommendedCategoryType;
					GetRecommendedCategory(out recommendedCategory, out recommendedCategoryType);
				}
			}));
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// A busy blocker is held until the single state fetch finishes. Success requires a
		/// non-null state; a null state goes to the error path with a fixed message. That path
		/// removes the blocker, closes the window and shows the error.
		/// </summary>
		protected override void InitializeEndPointCalls()
		{
			int pendingEndPointCalls = 1;
			// Add a busy blocker to wait for EndPoint calls for initialization
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerCommunication, null);

			EB.Action handleEndPointResult = EB.SafeAction.Wrap(this, () =>
			{
				// Counts finished calls down from the initial value. With 1 pending, the first
				// success reaches 0, removes the blocker and calls OnEndPointCallsReady. Any
				// further call would need a higher starting count.
				pendingEndPointCalls--;
				if (pendingEndPointCalls < 1)
				{
					BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication);
					OnEndPointCallsReady();
				}

			});

			EB.Action<string> handleEndPointError = EB.SafeAction.Wrap<string>(this, (string error) =>
			{
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication);
				CloseWindow();
				WindowManager.Instance.ShowError(error);
			});

			PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(Profile.Instance.ActiveCarId, EB.SafeAction.Wrap<string, CarUpgradeState>(this, (string err, CarUpgradeState state) =>
			{
				if (!string.IsNullOrEmpty(err))
				{
					handleEndPointError(err);
				}
				else if (state != null) 
				{
					carUpgradeState = state;
					handleEndPointResult();
				}
				else
				{
					handleEndPointError("[No upgrades for car]");
				}
			}));
		}
		/// <summary>
		/// Takes the sorted "UpgradePart" children and adds each one that has an UpgradePart
		/// component to both lists at the same index. A child without the component is logged and
		/// skipped, which shifts every later part down one category slot.
		/// </summary>
		private void CacheUpgradeParts()
		{
			GameObject upgradePartsContainter = EB.Util.GetObjectExactMatch(gameObject, "UpgradePartsContainer");
			List<GameObject> upgradePartsContainerChildren = EB.Util.GetSortedChildren(upgradePartsContainter, "UpgradePart");
			upgradeParts.Clear();
			foreach (GameObject container in upgradePartsContainerChildren)
			{
				UpgradePart upgradePart = EB.Util.FindComponent<UpgradePart>(container);
				if (upgradePart != null)
				{
					upgradePartContainers.Add(container);
					upgradeParts.Add(upgradePart);
				}
				else
				{
					EB.Debug.LogError("PerformanceUpgrades_Screen.CacheUpgradeParts(): missing upgrade part on object:\n{0}", EB.UIUtils.GetFullName(container));
				}
			}
		}

		/// <summary>
		/// Both checks only log and carry on. Parts past CategoryUIOrder's length get no data and
		/// no click handler. Each mapped container is renamed after its category, for example index
		/// 1 becomes "UpgradePart_NOS".
		/// </summary>
		private void SetupUpgradeParts()
		{
			var categories = EB.Util.GetEnumValues<PerformanceUpgradeManager.UPGRADE_CATEGORY>();
			if (categories.Length != upgradeParts.Count)
			{
				EB.Debug.LogError("PerformanceUpgrades_Screen.SetupUpgradeParts(): Non-matching data sizes!");
			}

			if (carUpgradeState == null)
			{
				EB.Debug.LogError("PerformanceUpgrades_Screen.SetupUpgradeParts(): carUpgradeState missing!");
			}

			_swapPart = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePart_Swap");
			// Raises the swap part 5 depth levels so that it draws above the regular parts.
			_swapPart.AlterPanelDepth(5);

			for (int upgradePartIndex = 0; upgradePartIndex < upgradeParts.Count; upgradePartIndex++)
			{
				UpgradePart upgradePart = upgradeParts[upgradePartIndex];
				GameObject container = upgradePartContainers[upgradePartIndex];

				if (upgradePartIndex < CategoryUIOrder.Count)
				{
					PerformanceUpgradeManager.UPGRADE_CATEGORY category = CategoryUIOrder[upgradePartIndex];
					container.name = "UpgradePart_" + category;
					UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(category);

					if (upgradePart != null)
					{
						upgradePart.SetSwapPart(_swapPart);
						upgradePart.SetData(carUpgradeState, upgradePartData, UpgradePart.UpgradePartState.DefaultWithInventoryCheck);
						// While tutorials are unfinished, a click first fires a sequence event
						// named "On" plus the category, such as "OnNOS", and then selects the
						// part.
						upgradePart.partClicked = EB.SafeAction.Wrap(this, () =>
						{
							if (TutorialManager.Instance != null && !TutorialManager.Instance.AllTutorialsCompleted)
							{
								EB.Sequence.Component.Activate(this.gameObject, "On" + upgradePart.displayedData.Category, typeof(SequenceEvent_GameEvent));
							}

							PartClicked(upgradePart);
						});
					}
					else
					{
						EB.Debug.LogError("PerformanceUpgrades_Screen.SetupUpgradeParts(): upgradePart[{0}] is null!", upgradePartIndex);
					}
				}
			}

			// Hidden only after every part has been given its reference.
			_swapPart.gameObject.SetActive(false);
		}

		/// <summary>
		/// Uses the same index-to-category mapping as SetupUpgradeParts, but only updates data;
		/// names and click handlers stay as they are.
		/// </summary>
		private void RefreshUpgradePartsData()
		{
			for (int upgradePartIndex = 0; upgradePartIndex < upgradeParts.Count; upgradePartIndex++)
			{
				UpgradePart upgradePart = upgradeParts[upgradePartIndex];
				if (upgradePartIndex < CategoryUIOrder.Count)
				{
					PerformanceUpgradeManager.UPGRADE_CATEGORY category = CategoryUIOrder[upgradePartIndex];
					UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(category);
					if (upgradePart != null)
					{
						upgradePart.SetData(carUpgradeState, upgradePartData, UpgradePart.UpgradePartState.DefaultWithInventoryCheck);
					}
				}
			}
		}

		/// <summary>
		/// With a recommendation, PartClicked both selects the part and opens its overlay. Without
		/// one, the setter is called directly, which plays OUT and opens nothing.
		/// </summary>
		private void SelectRecommendedCategory()
		{
			PerformanceUpgradeManager.UPGRADE_CATEGORY recommendedCategoryType;
			bool hasRecommendedCategory;
			GetRecommendedCategory(out hasRecommendedCategory, out recommendedCategoryType);
			if (hasRecommendedCategory)
			{
				PartClicked(upgradeParts.Find((UpgradePart part) => part.displayedData.Category == recommendedCategoryType));
			}
			else
			{
				this.selectedPart = null;
			}
		}

		


		/// <summary>
		/// Uses the first mechanic from the sorted list, or null when the list is empty. The
		/// popup's close only refreshes the action bar and is not stored in _activeOverlay.
		/// </summary>
		private void ShowMechanicsBusyPopup(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			var initInfo = new PerformanceUpgradePart_Popup.InitInfo();
			initInfo.UpgradeCategory = category;
			initInfo.CarUpgradeState = carUpgradeState;
			initInfo.UpgradePartData = carUpgradeState.GetUpgradeData(category);
			List<MechanicsManager.MechanicInfo> sortedMechanics = PerformanceUpgradeManager.Instance.MechanicsManager.GetSortedMechanics();
			MechanicsManager.MechanicInfo mechanic = null;
			if (sortedMechanics.Count > 0)
			{
				mechanic = sortedMechanics[0];
			}
			initInfo.Mechanic = mechanic;

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			windowInitInfo.sourceName = GetType().Name;
			windowInitInfo.data = initInfo;

			WindowManager.Instance.Open(FastWindowLayer.Popup, "PerformanceUpgradeMechanicsBusy_Popup", windowInitInfo,
				EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
				{
					actionBar.UpdateObservedCarData();
				}));
		}

		/// <summary>
		/// The mechanic passed in is the one working on this category for the active car. Closing
		/// refreshes the action bar.
		/// </summary>
		private void ShowHurryPartPopup(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			var initInfo = new PerformanceUpgradePart_Popup.InitInfo();
			initInfo.UpgradeCategory = category;
			initInfo.CarUpgradeState = carUpgradeState;
			initInfo.UpgradePartData = carUpgradeState.GetUpgradeData(category);
			initInfo.Mechanic = PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn(
				Profile.Instance.ActiveCarId, MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE, category);

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			windowInitInfo.sourceName = windowInfo.name;
			windowInitInfo.data = initInfo;

			WindowManager.Instance.Open(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup", windowInitInfo,
				EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
				{
					// Update the action bar to check for new state
					actionBar.UpdateObservedCarData();
				}));

		}

		/// <summary>
		/// Stored as _activeOverlay. When it closes with RefreshData, the action bar is refreshed
		/// and the current selection is replayed so that the overlay matching the new state opens.
		/// </summary>
		private void ShowInProgressOverlay(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			var overlayInitInfo = new PerformanceUpgradeBase_Overlay.InitInfo();
			overlayInitInfo.UpgradeCategory = category;
			overlayInitInfo.CarUpgradeState = carUpgradeState;
			overlayInitInfo.UpgradePartData = carUpgradeState.GetUpgradeData(category);
			overlayInitInfo.Mechanic = PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn(
				carUpgradeState.CarId, MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE, category);

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			windowInitInfo.sourceName = windowInfo.name;
			windowInitInfo.data = overlayInitInfo;

			_activeOverlay = WindowManager.Instance.Open(FastWindowLayer.Overlay, "PerformanceUpgrade_InProgress_Overlay", windowInitInfo,
				EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
				{
					// Clear my reference to the overlay as it has closed
					_activeOverlay = null;

					var closeType = PerformanceUpgradeBase_Overlay.GetCloseType(wi);
					if (closeType == PerformanceUpgradeBase_Overlay.CloseType.RefreshData)
					{
						// Update our displayed data after the instantUpgrade overlay is closed
						actionBar.UpdateObservedCarData();
						PartClicked(selectedPart);
					}
				}));
		}

		/// <summary>
		/// Same open and close flow as the in-progress overlay, but without a mechanic in the init
		/// info.
		/// </summary>
		private void ShowPurchasePartOverlay(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			var overlayInitInfo = new PerformanceUpgradeBase_Overlay.InitInfo();
			overlayInitInfo.UpgradeCategory = category;
			overlayInitInfo.CarUpgradeState = carUpgradeState;
			overlayInitInfo.UpgradePartData = carUpgradeState.GetUpgradeData(category);

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			windowInitInfo.sourceName = windowInfo.name;
			windowInitInfo.data = overlayInitInfo;
			
			_activeOverlay = WindowManager.Instance.Open(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay", windowInitInfo,
				EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
				{
					// Clear my reference to the overlay as it has closed
					_activeOverlay = null;

					var closeType = PerformanceUpgradeBase_Overlay.GetCloseType(wi);
					if (closeType == PerformanceUpgradeBase_Overlay.CloseType.RefreshData)
					{
						// Update our displayed data after the instantUpgrade overlay is closed
						actionBar.UpdateObservedCarData();
						PartClicked(selectedPart);
					}
				}));
		}

		/// <summary>
		/// Builds the init data used for Overlay-layer stage windows.
		/// </summary>
		private PerformanceUpgradeBase_Overlay.InitInfo GetOverlayInitInfo(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			return new PerformanceUpgradeBase_Overlay.InitInfo
			{
				UpgradeCategory = category,
				CarUpgradeState = carUpgradeState,
				UpgradePartData = carUpgradeState.GetUpgradeData(category)
			};
		}

		/// <summary>
		/// Builds the init data used for Popup-layer stage windows.
		/// </summary>
		private PerformanceUpgradePart_Popup.InitInfo GetPopupInitInfo(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			var initInfo = new PerformanceUpgradePart_Popup.InitInfo();
			initInfo.UpgradeCategory = category;
			initInfo.CarUpgradeState = carUpgradeState;
			UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(category);
			initInfo.UpgradePartData = upgradePartData;

			return initInfo;
		}

		/// <summary>
		/// The first matching case decides: a player level below NextStageLevelNeeded gives the
		/// popup, then max stage, then a missing inventory item, then ready to upgrade. Example: at
		/// level 10 with 12 needed, the too-low popup opens even if the part is also at max stage.
		/// </summary>
		private void ShowStageItemsPopup(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(category);

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			windowInitInfo.sourceName = windowInfo.name;

			// start out assuming on the Popup layer... we will over-ride this path and window layer value below if needed
			string overlayPath = string.Empty;
			WindowManager.WindowLayer windowLayer = FastWindowLayer.Popup;

			if (Profile.Instance.Level < (int)upgradePartData.NextStageLevelNeeded)
			{
				overlayPath = "PerformanceUpgradeStage_TooLowLevel_Popup";
			}
			else if (upgradePartData.CurrentStage >= upgradePartData.MaxStage)
			{
				overlayPath = "PerformanceUpgradeStage_MaxStage_Overlay";
				windowLayer = FastWindowLayer.Overlay;
			}
			else if (!upgradePartData.HasInventoryItemForNextStage)
			{
				overlayPath = "PerformanceUpgradeStage_InsufficientPrevStageItems_Overlay";
				windowLayer = FastWindowLayer.Overlay;
			}
			else
			{
				overlayPath = "PerformanceUpgradeStage_ReadyToUpgrade_Overlay";
				windowLayer = FastWindowLayer.Overlay;
			}

			// The selection is captured now, so a RefreshData close replays this part rather than
			// whatever is selected when the window closes.
			var prevSelectedPart = selectedPart;
			if (!string.IsNullOrEmpty(overlayPath))
			{
				if (windowLayer == FastWindowLayer.Overlay)
				{
					windowInitInfo.data = GetOverlayInitInfo(category);
				}
				else
				{
					windowInitInfo.data = GetPopupInitInfo(category);
				}

				// The popup-layer window is also stored as _activeOverlay, so PartClicked and
				// OnActionClicked treat it like the other overlays.
				_activeOverlay = WindowManager.Instance.Open(windowLayer, overlayPath, windowInitInfo,
					EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
					{
						// Clear my reference to the overlay as it has closed
						_activeOverlay = null;

						var closeType = PerformanceUpgradeBase_Overlay.GetCloseType(wi);
						if (closeType == PerformanceUpgradeBase_Overlay.CloseType.RefreshData)
						{
							// Update our displayed data after the instantUpgrade overlay is closed
							actionBar.UpdateObservedCarData();
							PartClicked(prevSelectedPart);
						}
					}));
			}
		}

		/// <summary>
		/// Updates the selection first. If an overlay is active, it is closed when deselecting or
		/// switching category, and PartClicked then runs again. If no overlay is active, an overlay
		/// is chosen from the part's state.
		/// </summary>
		private void PartClicked(UpgradePart part)
		{
			selectedPart = part;
			actionBar.UpdateObservedCarData();

			if (_activeOverlay != null)
			{
				var initInfo = _activeOverlay.initData;
				var overlay = initInfo.data as PerformanceUpgradeBase_Overlay.InitInfo;
				// The overlay is kept when the category is unchanged. If the init data is not the
				// overlay type, only a null part closes it.
				if (part == null || (overlay != null && overlay.UpgradePartData != null && overlay.UpgradeCategory != part.displayedData.Category))
				{
					var justOpened = false;
					// Need to wait until the window has opened before closing it
					if (_activeOverlay.state != WindowManager.WindowInfo.State.Open)
					{
						// Listen for next time it is open after it has boot strapped up
						_activeOverlay.AddListenerOnce(WindowManager.WindowInfo.Event.Opened, EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
						{
							PartClicked(part);
						}));
					}
					else
					{
						justOpened = true;
					}

					// Close the overlay that is active
					WindowManager.Instance.Close(FastWindowLayer.Overlay, _activeOverlay.name);

					// An overlay that was already open is closed immediately, its reference is
					// cleared, and PartClicked runs again straight away to take the opening branch
					// for the new part.
					if (justOpened)
					{
						// There will be no close event, so just force another click
						_activeOverlay = null;
						PartClicked(part);
					}

					// The new part overlay will open when the previous part overlay has completed it's close
				}
				// The same part overlay is already opened, do nothing
			}
			else
			{
				if (selectedPart == null)
				{
					return;
				}

				var mechanicsManager = PerformanceUpgradeManager.Instance.MechanicsManager;
				// Checks run in order: a mechanic at work gives the in-progress overlay, progress
				// at max gives stage items, and no upgrade time or progress below max gives the
				// purchase overlay. Progress is compared as ints, so 4.9 against 5 counts as 4
				// below 5.
				if (mechanicsManager.IsMechanicUpgrading(Profile.Instance.ActiveCarId, selectedPart.displayedData.Category))
				{
					// Show the item is install overlay
					ShowInProgressOverlay(selectedPart.displayedData.Category);
				}
				else if ((int)selectedPart.displayedData.CurrentProgress == (int)selectedPart.displayedData.MaxProgress)
				{
					// The part has reached the max progress, should transition into enhance stage
					ShowStageItemsPopup(selectedPart.displayedData.Category);
				}
				else if (selectedPart.displayedData.UpgradeTime < 1)// There is no active activity in progress
				{
					// Show the purchase menu from here
					ShowPurchasePartOverlay(selectedPart.displayedData.Category);
				}
				else if ((int)selectedPart.displayedData.CurrentProgress < (int)selectedPart.displayedData.MaxProgress)// The part is upgradeable
				{
					// Show the purchase menu from here
					ShowPurchasePartOverlay(selectedPart.displayedData.Category);
				}

			}
		}

		/// <summary>
		/// Forwards the action button to the active overlay if it implements
		/// IPerformanceUpgradeOverlay. With no such overlay the click does nothing.
		/// </summary>
		private void OnActionClicked()
		{
			if (_activeOverlay != null)
			{
				var overlay = _activeOverlay.window as IPerformanceUpgradeOverlay;
				if (overlay != null)
				{
					if (!_installClicked) _installClicked = true;

					overlay.HandleActionClick();	
				}
			}
		}

		/// <summary>
		/// Selects the first cached part without opening an overlay. An empty or null list is
		/// logged and left alone.
		/// </summary>
		private void SelectDefaultCategory()
		{
			if (upgradeParts == null || upgradeParts.Count < 1)
			{
				EB.Debug.LogError("{0} > upgradeParts undefined or empty!", this.GetType().Name);
				return;
			}

			
			this.selectedPart = upgradeParts[0];
		}

		/// <summary>
		/// If the base overlay's window has not loaded yet, a one-shot Loaded listener retries this
		/// method. Once loaded, the window gets the selected category's data, or null part data,
		/// plus the current car state. With no base overlay, nothing happens.
		/// </summary>
		private void UpdatePIDelta()
		{
			if (_baseOverlay != null)
			{
				if (_baseOverlay.window != null)
				{
					var baseOverlay = _baseOverlay.window as PerformanceUpgradeBase_Overlay;
					if (baseOverlay != null)
					{
						var updateOverlayInit = new PerformanceUpgradeBase_Overlay.InitInfo();

						if (selectedPart != null)
						{
							updateOverlayInit.UpgradeCategory = selectedPart.displayedData.Category;
							updateOverlayInit.UpgradePartData = carUpgradeState.GetUpgradeData(updateOverlayInit.UpgradeCategory);
						}
						else
						{
							updateOverlayInit.UpgradePartData = null;
						}
						updateOverlayInit.CarUpgradeState = carUpgradeState;
						baseOverlay.UpdateData(updateOverlayInit);
					}
				}
				else
				{
					_baseOverlay.AddListenerOnce(WindowManager.WindowInfo.Event.Loaded, EB.SafeAction.Wrap(this, (WindowManager.WindowInfo wi) =>
					{
						UpdatePIDelta();
					}));
				}
			}
		}

	
		#endregion

		#region Recommendation Methods
		/// <summary>
		/// Recommends only when sequential tutorials are done, none is running, or the running
		/// group id is above 6. Otherwise the outputs stay false and BALANCE, but the highlight
		/// sync below still runs. The first pass takes the first category in UI order that can
		/// stage up within budget. Example: 8 current stages plus a cost delta of 3 exceeds a max
		/// of 10, so that category is skipped. The second pass takes the highest-scoring part below
		/// max progress; ties keep the earlier category because the comparison is strict.
		/// </summary>
		private void GetRecommendedCategory(out bool hasRecommendedCategory, out PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			hasRecommendedCategory = false;
			category = PerformanceUpgradeManager.UPGRADE_CATEGORY.BALANCE;

			TutorialManager.TutorialGroup runningTutorialGroup = TutorialManager.Instance.GetRunningTutorialGroup(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);

			if (TutorialManager.Instance.AllSequentialTutorialsCompleted || runningTutorialGroup == null || runningTutorialGroup.GroupId > 6)
			{
				#region Check For Recommendation
				List<PerformanceUpgradeManager.UPGRADE_CATEGORY> categoryOrder = CategoryUIOrder;
				float maxScore = 0;

				for (int i = 0; i < categoryOrder.Count; i++)
				{
					var upgradeCategory = categoryOrder[i];
					UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(upgradeCategory);

					// Calculate the performance cost delta between the current stage and the next stage
					int performanceCostDelta = (int)(upgradePartData.NextPerformanceCost - upgradePartData.PerformanceCost);
					bool isWithinPerformanceBudget = ((int)carUpgradeState.CurrentUpgradeStages + performanceCostDelta) <= (int)carUpgradeState.MaxUpgradeStages;

					// Don't set a recommendedCategory if this would bring us over our performance budget
					if (isWithinPerformanceBudget && upgradePartData.CanProgressToNextStage)
					{
						hasRecommendedCategory = true;
						category = upgradeCategory;
						EB.Debug.Log("Recommending stage up > " + category);
						break;
					}
				}


				if (!hasRecommendedCategory)
				{
					maxScore = 0;
					for (int i = 0; i < categoryOrder.Count; i++)
					{
						var upgradeCategory = categoryOrder[i];
						UpgradePartData upgradePartData = carUpgradeState.GetUpgradeData(upgradeCategory);

						if ((int)upgradePartData.CurrentProgress < (int)upgradePartData.MaxProgress)
						{
							float score;
							if (GetRecommendationScore(upgradePartData, out score))
							{
								if (!hasRecommendedCategory || maxScore < score)
								{
									maxScore = score;
									hasRecommendedCategory = true;
									category = upgradeCategory;
									EB.Debug.Log("Recommending part upgrade > " + category);
								}
							}
						}
					}
				}

				#endregion
			}

			#region Figure out if we need to add or remove the ParticleEmitter for RecommendedCategory
			// The highlight is removed from the previously recommended part only when the category
			// differs. The new part is then highlighted, even if it is the same part as before.
			if (_recommendedCategoryInfo.HasRecommendedCategory && _recommendedCategoryInfo.Category != category)
			{
				for (int i = 0; i < upgradeParts.Count; i++)
				{
					var upgradePart = upgradeParts[i];
					PerformanceUpgradeManager.UPGRADE_CATEGORY upgradePartCategory = upgradePart.displayedData.Category;
					if (upgradePartCategory == _recommendedCategoryInfo.Category)
					{
						upgradePart.SetRecommended(false);
						break;
					}
				}
			}

			if (hasRecommendedCategory)
			{
				for (int i = 0; i < upgradeParts.Count; i++)
				{
					var upgradePart = upgradeParts[i];
					PerformanceUpgradeManager.UPGRADE_CATEGORY upgradePartCategory = upgradePart.displayedData.Category;
					if (upgradePartCategory == category)
					{
						upgradePart.SetRecommended(true);
						break;
					}
				}
			}
			#endregion

			// Saved for the next call's comparison.
			_recommendedCategoryInfo.HasRecommendedCategory = hasRecommendedCategory;
			_recommendedCategoryInfo.Category = category;
		}

		/// <summary>
		/// Score is PIIncrease divided by SoftCurrencyCost plus the tuning factor times
		/// UpgradePointCost. Example: PI 12, cost 400, factor 20 and 10 points give 12 / 600 =
		/// 0.02. A part at max progress, or a divisor of 0 or less, returns false with score 0,
		/// which also avoids dividing by zero.
		/// </summary>
		private bool GetRecommendationScore(UpgradePartData ud, out float score)
		{
			var canUse = false;
			score = 0;

			if ((int)ud.CurrentProgress < (int)ud.MaxProgress)
			{
				float t = ud.SoftCurrencyCost + Tuning.Instance.PU_UPToSCForRecommendedCat * ud.UpgradePointCost;
				if (t > 0)
				{
					score = ud.PIIncrease / t;
					canUse = true;
				}
			}
			return canUse;
		}



		#endregion
	}
}
