/*
 * Tracks the player's mechanics and the timed tasks they are working on, built from server
 * payloads given to Refresh, which keeps only entries whose task has not yet ended. Each entry is
 * a MechanicInfo parsed from a hashtable. The queries scan the Mechanics list, while the number of
 * owned mechanics is read from the "maxmechanics" resource in the Sparx resources manager.
 * SetupListeners is meant to run once the hub is connected, so that changes to that resource raise
 * OnMechanicsUpdated; Refresh and NeedsDataRefresh raise the same event when they change the list.
 * ShowHurryPopup fetches a car's upgrade state and then opens a speed-up popup for one mechanic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using UnityEngine;
using EB.Sparx;

namespace PerformanceUpgrades {

/**
* Manages the mechanics and their states.
*/
public class MechanicsManager {

	//======================================================================
	// CONSTANTS
	//======================================================================

	public const string ResourceName = "maxmechanics";

	//======================================================================
	// INNER CLASSES
	//======================================================================

	/**
	 * Contains the information relevant to a mechanic.
	 */
	public class MechanicInfo {

		/// <summary>
		/// NONE is the value used when the raw "ut" string is missing or not in TaskTypeMap, and
		/// the IsFree property treats such an entry as free.
		/// </summary>
		public enum TASK_TYPE {
			NONE = 0,
			MAINTENANCE,
			UPGRADE
		};

		/// <summary>
		/// Maps the server's raw "ut" string to a task type; both "level" and "stage" collapse to
		/// UPGRADE, so the enum alone cannot tell them apart.
		/// </summary>
		static public readonly Hashtable TaskTypeMap = new Hashtable() {
			{"level", TASK_TYPE.UPGRADE},
			{"stage", TASK_TYPE.UPGRADE},
			{"repair", TASK_TYPE.MAINTENANCE}
		};

		public string CarId;
		/// <summary>
		/// End of the task on the same clock as EB.Time.Now; it is 0 when "ts" is missing, and
		/// NeedsDataRefresh skips entries whose timestamp is 0 or less.
		/// </summary>
		public int TaskEndTimestamp;
		public TASK_TYPE TaskType = TASK_TYPE.NONE;
		/// <summary>
		/// Keeps its default enum value when "uc" matches none of the category tags.
		/// </summary>
		public PerformanceUpgradeManager.UPGRADE_CATEGORY UpgradeCategory;
		public string TaskId;
		public bool Helped = false;

		// NOTE: this field is used when sending help-request to the server.
		private string originalTaskType;
	
		/// <summary>
		/// Every field is read with a default, so missing keys produce empty or zero values rather
		/// than exceptions.
		/// </summary>
		public MechanicInfo(Hashtable data) {
			this.CarId = Dot.String("carId", data, string.Empty);
			this.TaskEndTimestamp = Dot.Integer("ts", data, 0);
			this.originalTaskType = Dot.String("ut", data, string.Empty);
			this.TaskId = Dot.String("tid", data, string.Empty);
			this.Helped = Dot.Bool("helped", data, false);

			// The ContainsKey check is needed because unboxing the null returned for an unknown
			// key into the enum would throw.
			TASK_TYPE taskType = (TaskTypeMap.ContainsKey(this.originalTaskType) ? ((TASK_TYPE)TaskTypeMap[this.originalTaskType]) : TASK_TYPE.NONE);
			this.TaskType = taskType;

			string taskCategory = Dot.String("uc", data, string.Empty);
			// Linear search over the tag values; the first tag equal to "uc" wins, and if none
			// matches the category is left unchanged.
			foreach (KeyValuePair<PerformanceUpgradeManager.UPGRADE_CATEGORY, string> categoryTag in PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS) {
				if (taskCategory.Equals(categoryTag.Value)) {
					this.UpgradeCategory = categoryTag.Key;
					break;
				}
			}
		}

		/// <summary>
		/// Example: a "repair" task whose end timestamp is 5 before now has TimeRemaining 0 and so
		/// counts as free.
		/// </summary>
		public bool IsFree {
			get { return (TaskType == TASK_TYPE.NONE || TimeRemaining <= 0); }
		}

		/**
		 * Remaning time to complete the task.
		 */
		public int TimeRemaining {
			// Clamped at zero: with an end of 1000, a Now of 940 gives 60 and a Now of 1010 gives
			// 0.
			get { return Mathf.Max(TaskEndTimestamp - EB.Time.Now, 0); }
		}

		/// <summary>
		/// Sends back the original "ut" string instead of TaskType, because the mapped enum no
		/// longer tells "level" and "stage" apart.
		/// </summary>
		public Hashtable GetHelpRequestData() {
			Hashtable helpData = new Hashtable {
				{ "tid", TaskId },
				{ "carId", CarId },
				{ "ut", originalTaskType }
			};

			if (TaskType == TASK_TYPE.UPGRADE) {
				// The category is added only for upgrades, and it is looked up in
				// UPGRADE_INVENTORY_ITEM_TAGS, which is a different table from the
				// UPGRADE_CATEGORY_TAGS used when parsing.
				helpData.Add("uc", PerformanceUpgradeManager.UPGRADE_INVENTORY_ITEM_TAGS[UpgradeCategory]);
			}

			return helpData;
		}

		public override string ToString() {
			return string.Format("[MechanicInfo: IsFree={0}, TimeRemaining={1} TaskType={2}]", IsFree, TimeRemaining, TaskType);
		}

	}

	//======================================================================
	// DATA MEMBERS
	//======================================================================

	private bool _listeningToRecourceChange = false;

	/// <summary>
	/// Holds only mechanics that had a running task at the last Refresh; owned mechanics without an
	/// entry are inferred by comparing OwnedMechanics with Count.
	/// </summary>
	public List<MechanicInfo> Mechanics = new List<MechanicInfo>();

	/// <summary>
	/// Raised after every Refresh of a list payload, after NeedsDataRefresh drops entries, and when
	/// the mechanics resource changes.
	/// </summary>
	public EB.Action OnMechanicsUpdated;

	//======================================================================
	// CLASS METHODS
	//======================================================================

	public MechanicsManager() { }

	/// <summary>
	/// The flag makes repeated calls subscribe only once; Reset neither clears the flag nor
	/// unsubscribes.
	/// </summary>
	public void SetupListeners() {
		// These listeners are setup here instead of the constructor as those should
		// only be created when the engine has successfully connected and everything
		// is initialized.
		if (!_listeningToRecourceChange) {
			_listeningToRecourceChange = true;
			EB.Sparx.ResourcesManager resourcesManager = EB.Sparx.Hub.Instance.ResourcesManager;
			resourcesManager.OnResourceChange += OnResourceChange;
		}
	}

	/// <summary>
	/// Clears the tracked tasks without raising OnMechanicsUpdated.
	/// </summary>
	public void Reset() {
		Mechanics.Clear();
	}

	//======================================================================
	// METHODS
	//======================================================================

	public int OwnedMechanics {
		// The resource amount is read on every access and cast to int.
		get { return (int) EB.Sparx.Hub.Instance.ResourcesManager.GetAmount(ResourceName); }
	}

	public bool HasFreeMechanic {
		get {
			// True when some owned mechanic has no entry at all. For example, 3 owned and 2
			// tracked gives true even if both tracked tasks are still running.
			bool workingMechanicCount = (OwnedMechanics > Mechanics.Count);
			// Failing that, a tracked entry whose task has ended or has no recognised type also
			// counts as a free mechanic.
			MechanicInfo freeMechanic = Mechanics.Find(delegate(MechanicInfo item) {
				return item.IsFree;
			});

			return (workingMechanicCount || (freeMechanic != null));
		}
	}

	/// <summary>
	/// Matches any UPGRADE entry for the car, whatever its category and even if its time has
	/// already run out.
	/// </summary>
	public bool IsMechanicUpgrading(string carId) {
		foreach (MechanicsManager.MechanicInfo mechanic in Mechanics) {
			if (mechanic.TaskType == MechanicInfo.TASK_TYPE.UPGRADE) {
				if (mechanic.CarId.Equals(carId)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same scan as the single-argument overload, narrowed to one upgrade category.
	/// </summary>
	public bool IsMechanicUpgrading(string carId, PerformanceUpgradeManager.UPGRADE_CATEGORY category) {
		foreach (MechanicsManager.MechanicInfo mechanic in Mechanics) {
			if (mechanic.TaskType == MechanicInfo.TASK_TYPE.UPGRADE) {
				if (mechanic.CarId.Equals(carId)) {
					if (mechanic.UpgradeCategory == category) {
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Matches MAINTENANCE entries for the car, again without checking the remaining time.
	/// </summary>
	public bool IsMechanicRepairing(string carId) {
		foreach (MechanicInfo mechanic in Mechanics) {
			if (mechanic.TaskType == MechanicInfo.TASK_TYPE.MAINTENANCE) {
				if (mechanic.CarId.Equals(carId)) {
					return true;
				}
			}
		}
		return false;
	}

	/**
	 * Verifies if the mechanic data should be reloaded from server by updating the time of
	 * expired mechanics.
	 *
	 * @returns True if any mechanic was tagged to be refreshed from server, False otherwise.
	 */
	public bool NeedsDataRefresh() {
		// Without tuning data there is no overrun threshold, so nothing is dropped and no event is
		// raised.
		if (UITuning.Instance == null) {
			return false;
		}

		bool mechanicUpdated = false;

		int refreshTime = UITuning.Instance.MechanicsOverrunRefreshTime;
		for (int i = 0; i < Mechanics.Count; i++) {
			MechanicsManager.MechanicInfo currentMechanic = Mechanics[i];
			int timestamp = currentMechanic.TaskEndTimestamp;

			// Example: with a refreshTime of 30 and an end of 1000, a Now of 1035 gives 35, which
			// is at least 30, so the entry is removed.
			if (timestamp > 0 && (EB.Time.Now - timestamp) >= refreshTime) {
				// Enough time has passed, discard this mechanic data as the server
				// should deem this mechanic as free and communication with the
				// server is required.
				Mechanics.RemoveAt(i);
				// Steps back so that the element shifted into slot i is checked on the next pass.
				i--;
				mechanicUpdated = true;
			}
		}

		if (mechanicUpdated && this.OnMechanicsUpdated != null) {
			this.OnMechanicsUpdated();
		}

		return mechanicUpdated;
	}

	/// <summary>
	/// The category only takes part in matching for UPGRADE; the method returns the first match, or
	/// null when nothing matches.
	/// </summary>
	public MechanicInfo GetMechanicWorkingOn(string carId, MechanicInfo.TASK_TYPE taskType, PerformanceUpgradeManager.UPGRADE_CATEGORY category) {
		
		MechanicInfo mechanic;
		if (taskType == MechanicInfo.TASK_TYPE.UPGRADE) {
			mechanic = Mechanics.Find(delegate(MechanicInfo m) {
				return (m.TaskType == taskType && m.UpgradeCategory == category && m.CarId == carId);
			});
		} else {
			mechanic = Mechanics.Find(delegate(MechanicInfo m) {
				return (m.TaskType == taskType && m.CarId == carId);
			});
		}

		return mechanic;
	}

	/**
	 * Get sorted copy of Mechanics list.
	 *
	 * @returns Sorted mechanic list.
	 */
	public List<MechanicInfo> GetSortedMechanics() {

		List<MechanicInfo> mechanicsSorted = new List<MechanicInfo>();
		mechanicsSorted.AddRange(Mechanics);

		// The result ends as +1 when only x is free and -1 when only y is free, which puts busy
		// mechanics before free ones. Otherwise the earlier end comes first; for example, ends of
		// 100 and 160 give -60, so x goes first.
		mechanicsSorted.Sort( delegate(MechanicInfo x, MechanicInfo y) {
			int result = 0;

			if (x.IsFree) {
				result++;
			}
			if (y.IsFree) {
				result--;
			}

			if (result == 0) {
				// Both are occupied - sort by remaining time.
				result = x.TaskEndTimestamp - y.TaskEndTimestamp;
			}

			return result;
		});

		return mechanicsSorted;
	}

	/// <summary>
	/// Returns right after logging if the mechanic is null. The car fetch runs through
	/// BlockingUiAction bound to owner with the ServerCommunication flag, and the popup opens only
	/// when the error string is empty.
	/// </summary>
	public void ShowHurryPopup(MechanicInfo mechanic, MonoBehaviour owner) {
		if (mechanic == null) {
			EB.Debug.LogError("MechanicsManager > ShowHurryPopup > Missing parameter 'mechanic'!");
			return;
		}

		string carId = mechanic.CarId;
		// Captured before the asynchronous call so the callback uses this mechanic's category.
		PerformanceUpgradeManager.UPGRADE_CATEGORY category = mechanic.UpgradeCategory;

		PerformanceUpgradePart_Popup.InitInfo windowInitInfo = new PerformanceUpgradePart_Popup.InitInfo();
		windowInitInfo.UpgradeCategory = mechanic.UpgradeCategory;

		PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(carId, BlockingUiAction.Wrap<string, CarUpgradeState>(owner, FastBlockerFlag.ServerCommunication, (error, carUpgradeState) => {
			if (string.IsNullOrEmpty(error)) {
				windowInitInfo.CarUpgradeState = carUpgradeState;
				// UpgradePartData is filled only when a state came back, but the popup is opened
				// either way.
				if (windowInitInfo.CarUpgradeState != null) {
					windowInitInfo.UpgradePartData = windowInitInfo.CarUpgradeState.GetUpgradeData(category);
				}
				windowInitInfo.Mechanic = mechanic;

				WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
				initInfo.sourceName = this.GetType().Name;
				initInfo.data = windowInitInfo;

				WindowManager.Instance.Open(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup", initInfo);
			}
		}));
	}

	//======================================================================
	// PRIVATE METHODS
	//======================================================================

	public void Refresh(object payload) {
		// A payload that is not an ArrayList, null included, leaves the list untouched and raises
		// no event; items that are not hashtables are skipped.
		ArrayList mechanics = (payload as ArrayList);
		if (mechanics != null) {
			// Track the mechanics based on the ones that are currently working.
			Mechanics.Clear();
			foreach (object mechanic in mechanics) {
				Hashtable hmechanic = (mechanic as Hashtable);
				if (hmechanic != null) {
					MechanicInfo mechanicInfo = new MechanicInfo(hmechanic);
					// The comparison is strict, so a task ending exactly now is dropped; for
					// example, ts 1000 at Now 1000 is not kept.
					if (mechanicInfo.TaskEndTimestamp > EB.Time.Now) {
						Mechanics.Add(mechanicInfo);
					}
				}
			}

			if (this.OnMechanicsUpdated != null) {
				this.OnMechanicsUpdated();
			}
		}
	}

	//======================================================================
	// EVENT LISTENERS
	//======================================================================

	/**
	 * Event that notifies changes in the available resources. Is used here to track the max
	 * number of mechanics available/registered by the user.
	 */
	private void OnResourceChange(EB.Sparx.ResourcesStatus status) {
		// Only the mechanics resource matters here, and the break raises the event at most once
		// per change; listeners re-read OwnedMechanics themselves.
		foreach (EB.Sparx.ResourcesType type in status.Types) {
			if (type.Name == ResourceName) {
				if (this.OnMechanicsUpdated != null) {
					this.OnMechanicsUpdated();
				}
				break;
			}
		}
	}

}
}
