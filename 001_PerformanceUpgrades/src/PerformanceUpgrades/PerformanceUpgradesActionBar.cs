/*
 * Action bar for one observed car and one selected upgrade category. Setting ObservedCarId
 * requests that car's upgrade state asynchronously, and when the reply arrives RefreshData updates
 * the price tag and the buttons. Button references are resolved only in DependenciesReady, after
 * the UI dependencies load, so UpdateActionButton does nothing until both the buttons and the car
 * state exist. Selecting a category shows its labels and either the upgrade or the speedup button,
 * depending on whether a mechanic is working on that car and category; both buttons forward to
 * ActionButtonCallback. Upgrade-state and mechanics events from the manager trigger a fresh fetch.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EB;

namespace PerformanceUpgrades
{
	/// <summary>
	/// Script on the upgrade action bar - shows the selected category, its price tag and the upgrade / speedup buttons.
	/// </summary>
	public class PerformanceUpgradesActionBar : MonoBehaviour 
	{
		#region Public Members
		
		/// <summary>
		/// The 'action button' callback
		/// </summary>
		public EB.Action 			ActionButtonCallback;
		
		#endregion
		
		/// <summary>
		/// Backing field; assigning through ObservedCarId also starts a fetch, even when the value
		/// is the same.
		/// </summary>
		private string 				_observedCarId;

		#region Properties

		public string ObservedCarId
		{ 
			get
			{
				return _observedCarId;
			}
			
			set
			{
				_observedCarId = value;
				UpdateObservedCarData();
			}
		}

		#endregion

		#region Private Members

		// Cached references
		private UIPanel 			_panel;
		private UILabel 			_categoryNameLabel;
		private UILabel 			_categoryDescriptionLabel;

		private GameObject 			_speedupButtonContainer;
		private GameObject 			_upgradeButtonContainer;
		private SharedComponentButtonInputHandler	_upgradeButtonInputHandler;
		private SharedComponentButtonInputHandler	_speedupButtonInputHandler;
		
		/// <summary>
		/// Name and description labels, shown on selection and hidden on clearing.
		/// </summary>
		private UIWidget[] 			_activeWidgets;
		private UIWidget 			_border;
		private GameObject 			_upgradePriceTag;


		/// <summary>
		/// Keeps its last value after ClearSelectedCategory; _hasSelectedCategory decides whether
		/// it is in effect.
		/// </summary>
		private PerformanceUpgradeManager.UPGRADE_CATEGORY 		_upgradeCategory;
		private bool 											_hasSelectedCategory;

		//Car state
		private CarUpgradeState _observedCarUpgradeState; 

		#endregion

		#region Public Methods

		/// <summary>
		/// UpdateActionButton and UpdatePriceTag run before the labels are set, and again through
		/// RefreshData. Both hide or skip work while the car state has not arrived.
		/// </summary>
		public void SetSelectedCategory(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			_hasSelectedCategory = true;
			_upgradeCategory = category;

			foreach(UIWidget w in _activeWidgets)
			{
				w.gameObject.SetActive(true);
			}

			UpdateActionButton();
			UpdatePriceTag();

			// Set the text

			// Category Names and Descriptions are represented in the filenames
            string categoryName = category.ToString().ToUpper();

            // For a category value named X, the keys become ID_UI_UPGRADE_CATEGORY_X and
            // ID_UI_UPGRADE_CATEGORY_X_DESC.
            _categoryNameLabel.text = string.Format("ID_UI_UPGRADE_CATEGORY_{0}", categoryName);
            _categoryDescriptionLabel.text = string.Format("ID_UI_UPGRADE_CATEGORY_{0}_DESC", categoryName);	

			RefreshData();
		}

		/// <summary>
		/// With the flag false, UpdateActionButton hides both buttons once references and car state
		/// exist. The price tag is not touched here.
		/// </summary>
		public void ClearSelectedCategory()
		{
			_hasSelectedCategory = false;

			foreach(UIWidget w in _activeWidgets)
			{
				w.gameObject.SetActive(false);
			}

			UpdateActionButton();

			// Asks the NGUI panel to rebuild once for the changed widgets.
			_panel.singleFrameUpdate = true;
		}

        /// <summary>
        /// Returns the last category set, even after the selection is cleared.
        /// </summary>
        public PerformanceUpgradeManager.UPGRADE_CATEGORY GetSelectedCategory()
        {
            return _upgradeCategory;
        }

		/// <summary>
		/// Drops the cached state and requests it again for ObservedCarId. A reply for a different
		/// car, for example after the id changed mid-request, is ignored. An error reply clears the
		/// selection.
		/// </summary>
		public void UpdateObservedCarData()
		{
			// If yer doing tutorials, this is UNLIKELY to changed the data
			if (!TutorialManager.Instance.AllSequentialTutorialsCompleted)
			{
				TutorialManager.Tutorial currentTutorial = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
				// While the running sequential tutorial has group id 8, the refresh is skipped and
				// the current cached state is kept.
				if (currentTutorial != null && currentTutorial.TutorialGroupId == 8)
				{
					EB.Debug.LogWarning("Ignoring data change during tutorial.");
					return;
				}
			}


			// Nulling first makes the price tag and buttons treat the car as unknown until the
			// reply arrives.
			_observedCarUpgradeState = null;
			PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(ObservedCarId, SafeAction.Wrap<string, CarUpgradeState>(this, delegate(string error, CarUpgradeState upgradeState) {
				// Error really means no car state (which would be an error)
				if (!string.IsNullOrEmpty(error))
				{
					ClearSelectedCategory();
					return;
				}
				
				if (!string.IsNullOrEmpty(ObservedCarId) && upgradeState.CarId == ObservedCarId)
				{
					_observedCarUpgradeState = upgradeState;
					
					RefreshData();
				}
			}));
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// The price tag updates first because UpdatePriceTag hides itself when there is no state
		/// or selection; the button update needs both.
		/// </summary>
		private void RefreshData()
		{
			UpdatePriceTag();

			if (_observedCarUpgradeState == null)
				return;

			if (!_hasSelectedCategory)
				return;

			UpdateActionButton();

			_panel.singleFrameUpdate = true;
		}

		#endregion

		#region MonoBehaviour overrides

		/// <summary>
		/// CacheReferences must precede ClearSelectedCategory, which uses _activeWidgets and
		/// _panel. Button wiring waits for DependenciesReady.
		/// </summary>
		private void Awake() 
		{
			CacheReferences();
			List<UIDependency> callbacks = UIUtils.GetUIDependencies(this);		
			UIUtils.WaitForUIDependencies(SafeAction.Wrap(this, DependenciesReady), callbacks);

			// Event listeners
			if(PerformanceUpgradeManager.Instance != null)
			{
				PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate += OnUpgradeStateUpdate;
				PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += OnMechanicsUpdated;
			}

			ClearSelectedCategory();
		}
			
		private void Start()
		{
			// Deferred one frame so the border's anchors are updated after layout; SafeAction.Wrap
			// ties the callback to this component.
			EB.Coroutines.NextFrame(SafeAction.Wrap(this, delegate() {
				if (_border != null && _border.gameObject != null) {
					_border.UpdateAnchors();
					_panel.singleFrameUpdate = true;
				}
			}));
		}

		void OnDestroy()
		{
			if(PerformanceUpgradeManager.Instance != null)
			{
				PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate -= OnUpgradeStateUpdate;
				PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= OnMechanicsUpdated;
			}
		}


		#endregion

		#region Upgrade Actions

		/// <summary>
		/// Both buttons call the same OnActionClicked, so the receiver of ActionButtonCallback must
		/// tell upgrade and speedup apart itself.
		/// </summary>
		private void DependenciesReady()
		{
			_upgradeButtonContainer = EB.Util.GetObjectExactMatch(gameObject, "UpgradeButton");
			_upgradeButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_upgradeButtonContainer);
			_upgradeButtonInputHandler.onClick += SafeAction.Wrap<GameObject>(this, delegate(GameObject button) {
				OnActionClicked();
			});
			
			
			_speedupButtonContainer = EB.Util.GetObjectExactMatch(gameObject, "SpeedupButton");
			_speedupButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_speedupButtonContainer);
			_speedupButtonInputHandler.onClick += SafeAction.Wrap<GameObject>(this, delegate(GameObject button) {
				OnActionClicked();
			});

			UpdateActionButton();
		}

		/// <summary>
		/// True while a mechanic is upgrading the observed car's selected category; false for a
		/// null car id.
		/// </summary>
		bool ButtonIsSpeedUp()
		{
			if (this.ObservedCarId == null) return false;

			return PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(this.ObservedCarId, _upgradeCategory);
		}

		/// <summary>
		/// Worked case: at progress 10 of 10 the buttons stay visible only if stages remain, so
		/// stage 2 of max 3 keeps them and stage 3 of 3 hides them. Below max progress, the
		/// selection flag alone decides.
		/// </summary>
		private void UpdateActionButton()
		{
			if (_speedupButtonContainer == null || _upgradeButtonContainer == null || _observedCarUpgradeState == null)
				return;


			// By default, the upgrade button is shown
			bool showUpgradeButtons = _hasSelectedCategory;


			
			// But if not, and this category has been maxed out, show the max state
			if (_hasSelectedCategory && _observedCarUpgradeState != null)
			{
				UpgradePartData upgradePartData = _observedCarUpgradeState.GetUpgradeData(_upgradeCategory);
				if (upgradePartData.CurrentProgress >= upgradePartData.MaxProgress)
				{
					showUpgradeButtons &= upgradePartData.MaxStage > upgradePartData.CurrentStage;
				}
			}


			// Buttons are enabled / disabled by name
			if (!showUpgradeButtons)
			{
				_speedupButtonContainer.SetActive(false);
				_upgradeButtonContainer.SetActive(false);
			}
			else if (ButtonIsSpeedUp())
			{
				_upgradeButtonContainer.SetActive(false);
				_speedupButtonContainer.SetActive(true);
			}
			else
			{
				_upgradeButtonContainer.SetActive(true);
				_speedupButtonContainer.SetActive(false);
			}

			UpgradePartData upgradeData = _observedCarUpgradeState.GetUpgradeData(_upgradeCategory);

			// When the next stage is reached, the buttons are enabled only if the needed inventory
			// item is owned.
			if (upgradeData.AtNextStage)
			{
				_upgradeButtonInputHandler.SetEnabled(upgradeData.HasInventoryItemForNextStage && showUpgradeButtons);
				_speedupButtonInputHandler.SetEnabled(upgradeData.HasInventoryItemForNextStage && showUpgradeButtons);
			}
			else
			{
				_upgradeButtonInputHandler.SetEnabled(showUpgradeButtons);
				_speedupButtonInputHandler.SetEnabled(showUpgradeButtons);
			}

			_panel.singleFrameUpdate = true;
		}
		
		/// <summary>
		/// An amount of zero or less hides both the label and the icon. Missing children are
		/// skipped, and the label text is set only when the entry is shown.
		/// </summary>
		private void SetupLabelAndIcon(string labelName, string iconName, int amount)
		{
			GameObject labelGo = EB.Util.GetObjectExactMatch(_upgradePriceTag, labelName);
			GameObject iconGo = EB.Util.GetObjectExactMatch(_upgradePriceTag, iconName);
			
			if (amount > 0)
			{
				if (labelGo != null)
				{
					labelGo.SetActive(true);
				}
				
				if (iconGo != null)
				{
					iconGo.SetActive(true);
				}
				
				UIUtils.SetLabelContents(_upgradePriceTag, labelName, amount);
			}
			else
			{
				if (labelGo != null)
				{
					labelGo.SetActive(false);
				}
				
				if (iconGo != null)
				{
					iconGo.SetActive(false);
				}
			}
		}

		private void UpdatePriceTag()
		{
			// Hidden while no category is selected, while the car state is unknown, or while the
			// speedup button applies.
			if (!_hasSelectedCategory || _observedCarUpgradeState == null || ButtonIsSpeedUp())
			{
				_upgradePriceTag.SetActive(false);
				return;
			}

			UpgradePartData upgradeData = _observedCarUpgradeState.GetUpgradeData(_upgradeCategory);

			if (upgradeData == null)
			{
				_upgradePriceTag.SetActive(false);
				return;
			}

			// State OK - start changing items
			_upgradePriceTag.SetActive(true);

			// #1 : Soft Currency
			SetupLabelAndIcon("SoftCurrencyLabel", "SoftCurrencyIcon", (int)upgradeData.SoftCurrencyCost);

			// #2 : Upgrade Parts
			SetupLabelAndIcon("UpgradePartsLabel", "UpgradePartsIcon", (int)upgradeData.UpgradePointCost);

			// #3 : New Parts
			bool hasInventoryItem = upgradeData.AtNextStage;
			// One part is needed exactly when the next stage is reached.
			int itemPartCost = hasInventoryItem ? 1 : 0;
			SetupLabelAndIcon("ItemPartsLabel", "ItemPartsIcon", itemPartCost);

			// #4 (with divider) : Time
			GameObject timeLabelGo = EB.Util.GetObjectExactMatch(_upgradePriceTag, "TimeLabel");
			GameObject timeIconGo = EB.Util.GetObjectExactMatch(_upgradePriceTag, "TimeIcon");
			GameObject dividerGo = EB.Util.GetObjectExactMatch(_upgradePriceTag, "Divider");

			if (upgradeData.UpgradeTime > 0)
			{
				timeLabelGo.SetActive(true);
				timeIconGo.SetActive(true);
				dividerGo.SetActive(true);

			    UIUtils.SetLabelContents(timeLabelGo, "TimeLabel", EB.Localizer.FormatTime(upgradeData.UpgradeTime, true, true));
			}
			else
			{
				timeLabelGo.SetActive(false);
				timeIconGo.SetActive(false);
				dividerGo.SetActive(false);
			}


			// The button reads as an install action when a part is needed, and as a plain upgrade
			// otherwise.
			string actionButtonText = (itemPartCost > 0) ? "ID_UI_PERF_UPGRADE_INSTALL_ACTION" : "ID_UI_COMMON_UPGRADE";

			_upgradeButtonInputHandler.SetDisabledLabelContents(actionButtonText);
			_upgradeButtonInputHandler.SetLabelContents(actionButtonText);

			// Reposition everything
			AlignUIElements priceTagAligner = EB.Util.FindComponent<AlignUIElements>(_upgradePriceTag);
			priceTagAligner.Reposition();

			EBGWidgetContainer priceTagContainer = EB.Util.FindComponentUnder<EBGWidgetContainer>(_upgradePriceTag, "Align");
			priceTagContainer.ForceFullUpdate();

			MatchWidgetSize priceTagBackgroundSizer = EB.Util.FindComponentUnder<MatchWidgetSize>(_upgradePriceTag, "Background");
			priceTagBackgroundSizer.Resize();

			_panel.singleFrameUpdate = true;

			// Finally, hide the pricetag if it's empty
			bool priceTagIsEmpty =
				   (int)upgradeData.SoftCurrencyCost <= 0 
				&& (int)upgradeData.UpgradePointCost <= 0 
				&& itemPartCost <= 0 
				&& (int)upgradeData.UpgradeTime <= 0;

			if (priceTagIsEmpty)
			{
				_upgradePriceTag.SetActive(false);
			}
		}

		private void OnActionClicked()
		{
			// Clicks with no callback or no selection are ignored.
			if(ActionButtonCallback != null && _hasSelectedCategory)
			{
				ActionButtonCallback();
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Refetches the observed car's state rather than searching the list passed in.
		/// </summary>
		private void OnUpgradeStateUpdate(List<CarUpgradeState> carUpgradeStates)
        {
            MissionPointHelper.Instance.PlayMissionPoints();
			UpdateObservedCarData();
		}

		private void OnMechanicsUpdated()
		{
			UpdateObservedCarData();
		}


		private void CacheReferences()
		{
			// The panel is searched upward from this object; the labels, border and price tag are
			// searched by name beneath it.
			_panel = EB.Util.FindComponentUpwards<UIPanel>(gameObject);
			_categoryNameLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "CategoryNameLabel");
			_categoryDescriptionLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "CategoryDescriptionLabel");

			_border = EB.Util.FindComponentUnder<UIWidget>(gameObject, "Border");
			_upgradePriceTag = EB.Util.GetObjectExactMatch(gameObject, "UpgradePriceTag");

			_activeWidgets = new UIWidget[] {
				_categoryNameLabel,
				_categoryDescriptionLabel,
			};
		}
		#endregion
	}
}
