/*
 * Drives one mechanic slot in a UI list. On Start it caches its child widgets, maps each State
 * value to the child object of the same name, and shows the state that fits the mechanic at
 * mechanicIndex in the manager's sorted list. The slot is re-evaluated whenever the mechanics
 * manager raises its update event. The car thumbnail is refreshed when the thumbnail manager
 * reports the slot's car, and the countdown label ticks every frame while the slot is active.
 * Clicks open the hurry popup through the mechanics manager for an active slot, or the purchase
 * popup for a locked one. Listeners are removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using EB;

namespace PerformanceUpgrades
{
	/// <summary>
	/// Component intended to be on each mechanic item prefab
	/// </summary>
	public class MechanicStateItem : MonoBehaviour 
	{
		#region Consts
		
		/// <summary>
		/// Each value name must match a child object name exactly, because Start looks the objects
		/// up with ToString().
		/// </summary>
		public enum State
		{
			State_Active,
			State_Inactive,
			State_Locked
		};
		
		#endregion
		
		#region Public Members
		
		/// <summary>
		/// Written only by SetState; NonSerialized keeps Unity from storing it on the prefab.
		/// </summary>
		[NonSerialized]
		public State state;
		
		/// <summary>
		/// Index into the manager's sorted mechanics list; when it is past the list end, it is
		/// compared against the owned count to choose Inactive or Locked.
		/// </summary>
		public int 					mechanicIndex;
		
		#endregion
		
		#region Private Members
		
		private Dictionary<State, GameObject>										_stateObjects = new Dictionary<State, GameObject>();
		private EBGWidgetContainer 													_stateContainer;
		private BasicInputHandler 													_inputHandler;
		
		private UIScalingTextureRef													_carTexture;
		
		private UILabel 															_timerLabel;
		
		private UILabel																_titleLabel;
		
		private MechanicsManager.MechanicInfo										_currentMechanic;
		/// <summary>
		/// Time of the last countdown write; UpdateData resets it to 0 so the next UpdateCountdown
		/// call rewrites the label.
		/// </summary>
		private int																	_lastTimerUpdate;
		#endregion
		
		#region MonoBehaviour overrides
		
		/// <summary>
		/// CacheReferences must run before UpdateData, because SetState uses _stateContainer and
		/// UpdateData writes the labels and the car texture.
		/// </summary>
		private void Start() 
		{
			CacheReferences();

			// Cache the states
			_stateObjects.Clear();
			foreach(State s in EB.Util.GetEnumValues<State>())
			{
				_stateObjects[s] = EB.Util.GetObjectExactMatch(gameObject, s.ToString());
			}

			UpdateData();

			// Event listeners
			if(PerformanceUpgradeManager.Instance != null)
			{
				PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += UpdateData;
			}

			if (CarThumbnailManager.Instance != null)
			{
				CarThumbnailManager.Instance.OnThumbnailUpdated += UpdateThumbnail;
			}
			
			_inputHandler.EventListener.onClick += SafeAction.Wrap<GameObject>(this, OnClicked);
		}
		
		private void OnDestroy() 
		{
			if(PerformanceUpgradeManager.Instance != null)
			{
				PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= UpdateData;
			}
			if (CarThumbnailManager.Instance != null)
			{
				CarThumbnailManager.Instance.OnThumbnailUpdated -= UpdateThumbnail;
			}
		}
		
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Needs the dictionary filled by Start; otherwise the indexer throws KeyNotFoundException.
		/// All other state objects are switched off first, then the target is switched on.
		/// </summary>
		public void SetState(State nextState)
		{
			foreach(KeyValuePair<State, GameObject> kv in _stateObjects)
			{
				State thisState = kv.Key;
				
				if (thisState != nextState)
				{
					_stateObjects[thisState].SetActive(false);
				}
			}

			_stateObjects[nextState].SetActive(true);
			state = nextState;
			
			// Makes the widget container re-evaluate its children after objects have been
			// activated or deactivated.
			_stateContainer.ForceFullUpdate();

		}
		
		#endregion
		
		#region Private Methods
		
		/// <summary>
		/// Thumbnail events for other cars, or arriving before any mechanic is assigned, are
		/// ignored.
		/// </summary>
		void UpdateThumbnail(string carId)
		{
			if (_currentMechanic != null 
			    && _carTexture != null 
			    && _currentMechanic.CarId == carId)
			{
				CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carTexture, carId);
			}
		}

		/// <summary>
		/// Worked case: with 3 busy mechanics in the sorted list and 4 owned, indices 0 to 2 take
		/// their data from the list, index 3 shows Inactive (owned but idle), and index 4 or above
		/// shows Locked.
		/// </summary>
		private void UpdateData()
		{
			if(PerformanceUpgradeManager.Instance == null)
				return;

			_lastTimerUpdate = 0;

			List<MechanicsManager.MechanicInfo> sortedMechanics = PerformanceUpgradeManager.Instance.MechanicsManager.GetSortedMechanics();
			
			if(mechanicIndex < sortedMechanics.Count)
			{
				MechanicsManager.MechanicInfo mi = sortedMechanics[mechanicIndex];

				_currentMechanic = mi;

				// A free mechanic shows Inactive without a thumbnail, timer or title.
				if (mi.IsFree)
				{
					SetState(State.State_Inactive);
				}
				else
				{
					SetState(State.State_Active);

					string carId = mi.CarId;
					CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carTexture, carId);
					// Called after SetState, so state is already Active and the freshly zeroed
					// _lastTimerUpdate lets the label fill straight away.
					UpdateCountdown();
					_titleLabel.text = "ID_UI_PERF_MECHANIC_" + mi.TaskType;
				}
			}
			else if(mechanicIndex < PerformanceUpgradeManager.Instance.MechanicsManager.OwnedMechanics)
			{
				SetState(State.State_Inactive);
			}
			else
			{
				SetState(State.State_Locked);
			}
		}

		/// <summary>
		/// The click sound plays in every state, including Inactive, which does nothing else.
		/// </summary>
		private void OnClicked(GameObject caller)
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Immediate);

			switch(state)
			{
			case State.State_Active:
				if(_currentMechanic != null)
				{
					// Show popup
					PerformanceUpgradeManager.Instance.MechanicsManager.ShowHurryPopup(_currentMechanic, this);
				}
				break;
				
			case State.State_Inactive:
				break;
				
			case State.State_Locked:
				ShowPurchaseMechanicPopup();
				break;
				
			default:
				EB.Debug.LogError("MechanicStateItem > Unhandled OnClick for state '{0}'", state.ToString());
				break;
			}
		}
		
		/// <summary>
		/// Coroutine: blocks input while it fetches the car's upgrade state, yielding each frame
		/// until the callback clears the flag. On an error CarUpgradeState stays null,
		/// UpgradePartData is left unset, and the popup still opens. The blocker is removed after
		/// Open.
		/// </summary>
		private IEnumerator ShowHurryPopup(MechanicsManager.MechanicInfo.TASK_TYPE taskType)
		{
			// Block until up-to-date
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerCommunication);

			string myCarId = _currentMechanic.CarId;
			PerformanceUpgradeManager.UPGRADE_CATEGORY myCategory = _currentMechanic.UpgradeCategory;
			PerformanceUpgradePart_Popup.InitInfo initInfo = new PerformanceUpgradePart_Popup.InitInfo();
			initInfo.UpgradeCategory = _currentMechanic.UpgradeCategory;

			bool waitingForUpgradeState = true;
			PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(myCarId, SafeAction.Wrap<string, CarUpgradeState>(this, delegate(string error, CarUpgradeState carUpgradeState) {
				if (string.IsNullOrEmpty(error))
				{
					initInfo.CarUpgradeState = carUpgradeState;
				}

				waitingForUpgradeState = false;
			}));

			while (waitingForUpgradeState)
				yield return null;

			// Find the category of upgrade corresponding to parts
			if (initInfo.CarUpgradeState != null)
			{
				initInfo.UpgradePartData = initInfo.CarUpgradeState.GetUpgradeData(myCategory);
			}

			initInfo.Mechanic = _currentMechanic;

			WindowManager.WindowInitInfo initData = new WindowManager.WindowInitInfo();
			initData.sourceName = this.GetType().Name;
			initData.data = initInfo;

			WindowManager.Instance.Open(FastWindowLayer.Popup,
			                            "PerformanceUpgradeSpeedup_Popup",
			                            initData);
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication);
		}
	
		private void ShowPurchaseMechanicPopup()
		{
			WindowManager.Instance.Open(FastWindowLayer.Popup,
			                            "PurchaseMechanic_Popup");
		}

		/// <summary>
		/// Writes the label at most once per distinct EB.Time.Now value, so per-frame calls from
		/// Update only change the text when the time has moved on.
		/// </summary>
		private void UpdateCountdown()
		{
			if(state == State.State_Active && _lastTimerUpdate != EB.Time.Now && _currentMechanic != null)
			{
				_timerLabel.text = EB.Localizer.FormatTime(_currentMechanic.TimeRemaining, true, true);
				_lastTimerUpdate = EB.Time.Now;
			}
		}

		private void Update()
		{
			UpdateCountdown();
		}

		/// <summary>
		/// All lookups are by child name under this object; the input handler is looked up on the
		/// object itself.
		/// </summary>
		private void CacheReferences()
		{
			_carTexture = EB.Util.FindComponentUnder<UIScalingTextureRef>(gameObject, "CarTexture");
			_timerLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "TimerLabel");
			_titleLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "TitleLabel");
			_inputHandler = EB.Util.FindComponent<BasicInputHandler>(gameObject);
			_stateContainer = EB.Util.FindComponentUnder<EBGWidgetContainer>(gameObject, "StateContainer");
		}

		#endregion
	}
}
