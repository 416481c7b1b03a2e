/*
 * Shows a car upgrade while a mechanic works on it. Setup reads the opener's init info, resolves
 * the owned car, points a timestamp display at the mechanic task's end time, and subscribes to
 * mechanics updates until teardown. Each update either resets the timer from the mechanic still
 * working on this car and category or, when none is found, closes with a refresh request. Update
 * also closes the window, with a refresh, once under one second remains while it is active. The
 * action click opens the speed-up popup.
 */
using UnityEngine;

namespace PerformanceUpgrades
{
	public class PerformanceUpgrade_InProgress_Overlay : Window, IPerformanceUpgradeOverlay
	{
		public PerformanceUpgradeBase_Overlay.InitInfo initInfo;
		public OwnedCarsManager.CarRecord CarRecord;
		public CarDB.CarMetaData CarMetaData;
		public UpgradeAttributeData UpgradeAttributeData;

		TimestampDisplay _timeRemaining;

		int _lastCheckedTimeRemaining = -1;

		// IPerformanceUpgradeOverlay
		public void HandleActionClick()
		{
			ShowHurryPartPopup();
		}

		protected override void SetupWindow()
		{
			base.SetupWindow();

			if( windowInfo.initData != null && windowInfo.initData.data != null )
				initInfo = windowInfo.initData.data as PerformanceUpgradeBase_Overlay.InitInfo;

			if( initInfo == null )
			{
				EB.Debug.LogError( "{0} > No valid data passed in to open this popup! Closing ...", this.GetType().Name );
				CloseWindow();
				return;
			}

			CarRecord = OwnedCarsManager.Instance.GetCar( initInfo.CarUpgradeState.CarId );
			CarMetaData = CarDB.GetCarMetaData( CarRecord.recipe.hash );
			UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

			CacheReferences();

			// initInfo.Mechanic must be set by the opener, because its end timestamp seeds the
			// countdown before any update arrives.
			_timeRemaining.Timestamp = initInfo.Mechanic.TaskEndTimestamp;

			// register for mechanics update!
			PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += OnMechanicsUpdated;
		}

		/// <summary>
		/// Removes the handler added in SetupWindow, so mechanics updates stop reaching this window
		/// once it is torn down.
		/// </summary>
		protected override void TeardownWindow()
		{
			PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= OnMechanicsUpdated;
			base.TeardownWindow();
		}

		void CloseAndRefreshParent()
		{
			WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
			initInfo.sourceName = this.windowInfo.name;

			PerformanceUpgradeBase_Overlay.CloseInfo closeInfo = new PerformanceUpgradeBase_Overlay.CloseInfo();
			closeInfo.CloseType = PerformanceUpgradeBase_Overlay.CloseType.RefreshData;
			initInfo.data = closeInfo;

			CloseWindow( initInfo );
		}

		void ShowHurryPartPopup()
		{
			// If any piece of init data is missing, the window closes with a refresh instead of
			// opening the popup.
			if( initInfo == null || initInfo.UpgradePartData == null || initInfo.CarUpgradeState == null )
			{
				EB.Debug.LogError( "{0} > ShowHurryPartPopup > Invalid data. Close and refresh ..." );
				CloseAndRefreshParent();
				return;
			}

			PerformanceUpgradePart_Popup.InitInfo popUpInitInfo = new PerformanceUpgradePart_Popup.InitInfo();
			popUpInitInfo.UpgradeCategory = initInfo.UpgradeCategory;
			popUpInitInfo.CarUpgradeState = initInfo.CarUpgradeState;
			popUpInitInfo.UpgradePartData = initInfo.UpgradePartData;
			// The mechanic is looked up by the car id in the upgrade state, as GetActiveMechanic
			// does.
			popUpInitInfo.Mechanic = PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn( initInfo.CarUpgradeState.CarId, MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE, initInfo.UpgradeCategory );

			WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
			info.sourceName = this.windowInfo.name;
			info.data = popUpInitInfo;
			WindowManager.Instance.Open( FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup", info, null, false );
		}

		void CacheReferences()
		{
			_timeRemaining = EB.Util.FindComponentUnder<TimestampDisplay>( gameObject, "TimestampDisplay" );
		}

		MechanicsManager.MechanicInfo GetActiveMechanic()
		{
			return PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn( initInfo.CarUpgradeState.CarId, MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE, initInfo.UpgradeCategory );
		}

		void OnMechanicsUpdated()
		{
			string carId = CarRecord.carId;
			PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory = initInfo.UpgradeCategory;

			// A null result means no mechanic is on an upgrade of this car in this category any
			// more, which is treated as the task having finished.
			MechanicsManager.MechanicInfo mechInfo = GetActiveMechanic();
			if( mechInfo != null )
			{
				// refresh the timer
				MechanicsManager.MechanicInfo.TASK_TYPE taskType = mechInfo.TaskType;
				// The second lookup uses the found mechanic's own task type and CarRecord's id;
				// its end timestamp resets the countdown.
				mechInfo = PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn( carId, taskType, upgradeCategory );
				_timeRemaining.Timestamp = mechInfo.TaskEndTimestamp;
			}
			else
			{
				// we're done.  close the view.
				WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
				initInfo.sourceName = this.windowInfo.name;

				PerformanceUpgradeBase_Overlay.CloseInfo closeInfo = new PerformanceUpgradeBase_Overlay.CloseInfo();
				closeInfo.CloseType = PerformanceUpgradeBase_Overlay.CloseType.RefreshData;
				initInfo.data = closeInfo;

				CloseWindow( initInfo );
			}
		}

		void Update()
		{
			//closes when window is up and timer hits 0
			if( state == State.Active )
			{
				// TimeRemaining below 1, meaning zero or negative, counts as finished; this is
				// checked each frame only while the window is Active.
				if( _timeRemaining.TimeRemaining < 1 )
				{
					CloseAndRefreshParent();
				}
			}
		}
	}
}
