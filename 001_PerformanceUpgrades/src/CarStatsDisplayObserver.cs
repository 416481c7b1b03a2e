/*
 * Drives a car stats panel: it picks a car id, either the profile's active car or one set by a
 * caller, and fetches that car's upgrade state from PerformanceUpgradeManager. It then fills PI,
 * PI delta, story-race PI requirement and stage-upgrade labels. Start must run first. It caches
 * the child widgets and the story requirement, and UpdateData does nothing until that has happened
 * and an upgrade state has arrived. Profile and OwnedCarsManager events trigger a redraw or a new
 * fetch while the component lives, and OnDestroy removes those handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using EB;
using PerformanceUpgrades;

public class CarStatsDisplayObserver : MonoBehaviour
{
	#region Nested Classes
	public enum VehicleInfoType
	{
		ActiveCarId,
		SpecifiedCarId,
	}
	#endregion Nested Classes


	#region Fields
	private const string StringID_NotApplicable = "ID_UI_RESULTS_NOT_APPLICABLE";
	private const string StringID_CarQuality = "ID_UI_CAR_QUALITY_";

	/// <summary>
	/// Serialized so the mode survives in the scene, but hidden in the inspector.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private VehicleInfoType _currentVehicleInfoType;
	string _specifiedCarId;

	UIPanel _mainPanel;
	GameObject _racePerformanceRequirementDisplay;
	GameObject _deltaPIContainer;
	AlignUIElements _piRequirementAlign;
	AlignUIElements _stageUpgradesAlign;
	AlignUIElements _piAlign;

	/// <summary>
	/// Set only by CacheReferences. It guards UpdateData from touching widget fields that are still
	/// null.
	/// </summary>
	bool _referencesCached = false;

	/// <summary>
	/// CacheReferences fills this from the next story races. Zero means no requirement, and the
	/// requirement display is then hidden.
	/// </summary>
	int _storyPIRequirement = 0;
	int _deltaPI = 0;

	/// <summary>
	/// Stays null until OnCarUpgradeState accepts a reply for the observed car. Until then
	/// UpdateData returns without drawing.
	/// </summary>
	CarUpgradeState _carUpgradeState;
	#endregion Fields


	#region Properties
	public VehicleInfoType CurrentVehicleInfoType
	{
		get
		{
			return _currentVehicleInfoType;
		}
		set
		{
			_currentVehicleInfoType = value;
			// Switching to the active-car mode drops any previously specified id. The new fetch
			// then follows the profile.
			if (_currentVehicleInfoType == VehicleInfoType.ActiveCarId)
			{
				_specifiedCarId = string.Empty;
			}
			FetchCarUpgradeState();
		}
	}

	public string ObservedCarId
	{
		get
		{
			// Outside play mode this returns an empty id, so edit-time code never reaches Profile.
			// The default case logs and returns null.
			if (Application.isPlaying)
			{
				switch (CurrentVehicleInfoType)
				{
				case VehicleInfoType.SpecifiedCarId:
					return _specifiedCarId;
					
				case VehicleInfoType.ActiveCarId:
					return Profile.Instance != null ? Profile.Instance.ActiveCarId : string.Empty;
					
				default:
					EB.Debug.LogError("Missing implementation for VehicleInfoType: '{0}'", CurrentVehicleInfoType);
					return null;
				}
			}

			return string.Empty;
		}
		set
		{
			// Setting the mode starts a fetch while the old id is still stored. The second fetch
			// uses the new id, and OnCarUpgradeState drops any reply whose CarId differs from the
			// current id.
			CurrentVehicleInfoType = VehicleInfoType.SpecifiedCarId;
			_specifiedCarId = value;
			FetchCarUpgradeState();
		}
	}

	public int StoryPIRequirement
	{
		get
		{
			return _storyPIRequirement;
		}
		set
		{
			_storyPIRequirement = value;
			UpdateData();
		}
	}

	public bool HasStoryPIRequirement
	{
		get
		{
			return StoryPIRequirement > 0;
		}
	}

	public int ObservedCarPI
	{
		get
		{
			if (Application.isPlaying && OwnedCarsManager.Instance != null)
			{
				OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(ObservedCarId);
				if (carRecord != null)
				{
					// The owned record's PI plus the preview delta. For example, 400 plus a
					// DeltaPI of 25 gives 425.
					return carRecord.pi + DeltaPI;
				}
			}

			return 0;
		}
	}

	public int ObservedCarMaxPI
	{
		get
		{
			PerformanceUpgradeManager.StaticCarData carData = StaticCarData;
			if (carData != null)
			{
				return carData.maxPI;
			}
			return 0;
		}
	}

	public int DeltaPI
	{
		get
		{
			return _deltaPI;
		}

		set
		{
			_deltaPI = value;
			UpdateData();
		}
	}

	public bool HasDeltaPI
	{
		get
		{
			return DeltaPI != 0;
		}
	}

	public bool HasCarUpgradeState
	{
		get
		{
			return _carUpgradeState != null;
		}
	}

	public int CurrentStageUpgrades
	{
		get
		{
			if (_carUpgradeState != null)
			{
				return _carUpgradeState.CurrentUpgradeStages;
			}

			return 0;
		}
	}

	public int MaxStageUpgrades
	{
		get
		{
			PerformanceUpgradeManager.StaticCarData carData = StaticCarData;
			if (carData != null)
			{
				return carData.stageUpgrades;
			}
			// Returns -1, not 0, when no static data is found. The max label then shows -1 through
			// the progress format.
			return -1;
		}
	}

	public PerformanceUpgradeManager.StaticCarData StaticCarData
	{
		get
		{
			PerformanceUpgradeManager upgradeManager = PerformanceUpgradeManager.Instance;
			string carDataName = CarStaticDataName;
			if (upgradeManager != null && !string.IsNullOrEmpty(carDataName))
			{
				return upgradeManager.GetStaticCarData(CarStaticDataName);
			}
			return null;
		}
	}

	public string CarStaticDataName
	{
		get
		{
			// Resolves the name through owned record, then recipe hash, then CarDB metadata, with
			// the prefix trimmed. Any missing step leaves the empty result, and StaticCarData then
			// returns null.
			string result = string.Empty;
			if (Application.isPlaying)
			{
				if (OwnedCarsManager.Instance != null)
				{
					OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(ObservedCarId);
					if (carRecord != null)
					{
						CarDB.CarMetaData carData = CarDB.GetCarMetaData(carRecord.recipe.hash);
						if (carData != null)
						{
							result = CarDB.TrimCarNamePrefix(carData.name);
						}
					}
				}
			}
			else
			{
				return string.Empty;
			}

			return result;
		}
	}
	#endregion Properties


	#region Private Methods
	private void UpdateData()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		// References are cached in Start, so calls from property setters before Start are ignored.
		if (!_referencesCached)
		{
			return;
		}

		if (_carUpgradeState == null)
		{
			return;
		}

		OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(ObservedCarId);
		if (carRecord == null)
		{
			EB.Debug.LogError("{0} > car record missing for car with ID '{1}'", GetType().Name, ObservedCarId);
			ShowInvalidData();
			return;
		}

		CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carRecord.recipe.hash);
		if (carMetaData == null)
		{
			EB.Debug.LogError("{0} > car metadata missing for car with ID '{1}'", GetType().Name, carRecord.carId);
			ShowInvalidData();
			return;
		}

		// Hides the requirement when the car's PI, delta included, already meets it. For example,
		// 425 against a requirement of 450 shows it.
		if (HasStoryPIRequirement)
		{
			if (ObservedCarPI >= StoryPIRequirement)
			{
				_racePerformanceRequirementDisplay.SetActive(false);
			}
			else
			{
				_racePerformanceRequirementDisplay.SetActive(true);

				// Formats the key with "|" as its argument and splits on it. This yields the text
				// before and after the spot where the PI icon and value sit. Any count other than
				// two pieces is logged and leaves the labels unchanged.
				string stringToFormat = Localizer.Format("ID_UI_PERF_STORY_RACE_PI_REQUIREMENT", "|");
				string[] split = stringToFormat.Split('|');
				if (split.Length == 2)
				{
					EB.UIUtils.SetLabelContents(_racePerformanceRequirementDisplay, "BeforeIconLabel", split[0]);
					EB.UIUtils.SetLabelContents(_racePerformanceRequirementDisplay, "AfterIconLabel", split[1]);
					EB.UIUtils.SetLabelContents(_racePerformanceRequirementDisplay, "PIRequirementLabel", _storyPIRequirement.ToString());
					_piRequirementAlign.Reposition();
				}
				else
				{
					EB.Debug.LogError("{0} > String formatting error: '{1}'", GetType().Name, stringToFormat);
				}
			}
		}
		else
		{
			_racePerformanceRequirementDisplay.SetActive(false);
		}

		// With a delta, "+25" is shown and the max label is cleared. Without one, the max label
		// shows the car's max PI.
		if (HasDeltaPI)
		{
			_deltaPIContainer.SetActive(true);
			EB.UIUtils.SetLabelContents(_deltaPIContainer, "PIDeltaLabel", "+" + DeltaPI);
			EB.UIUtils.SetLabelContents(gameObject, "PIMaxLabel", string.Empty);
		}
		else
		{
			_deltaPIContainer.SetActive(false);
			EB.UIUtils.SetLabelContents(gameObject, "PIMaxLabel", Localizer.Format("ID_UI_PERF_UPGRADE_PROGRESS", ObservedCarMaxPI));
		}

		EB.UIUtils.SetLabelContents(gameObject, "PIValueLabel", ObservedCarPI);
		_piAlign.Reposition();

		EB.UIUtils.SetLabelContents(gameObject, "StageUpgradesValueLabel", CurrentStageUpgrades);
		EB.UIUtils.SetLabelContents(gameObject, "StageUpgradesMaxLabel", Localizer.Format("ID_UI_PERF_UPGRADE_PROGRESS", MaxStageUpgrades));
		_stageUpgradesAlign.Reposition();

		// Sets the panel's singleFrameUpdate flag after all labels change. ShowInvalidData sets
		// only this flag and leaves the previous label values in place.
		_mainPanel.singleFrameUpdate = true;
	}

	private int GetStoryPIRequirement()
	{
		// Returns the lowest PIRequirement among the next available story races. For example,
		// races needing 300 and 250 give 250. With no races it returns 0.
		List<string>NextAvailableStoryRaceIDList = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);
		if (NextAvailableStoryRaceIDList.Count > 0)
		{
			int minStoryPI = int.MaxValue;
			foreach (string storyRaceDataId in NextAvailableStoryRaceIDList)
			{
				RaceDB.RaceData raceData = RaceDB.GetRaceData(storyRaceDataId);
				minStoryPI = Mathf.Min(raceData.PIRequirement, minStoryPI);
			}
			return minStoryPI;
		}
		return 0;
	}

	private void ShowInvalidData()
	{
		_mainPanel.singleFrameUpdate = true;
	}

	private void CacheReferences()
	{
		_mainPanel = Util.FindComponentUpwards<UIPanel>(gameObject);

		_racePerformanceRequirementDisplay = Util.GetObjectExactMatch(gameObject, "RacePerformanceRequirementDisplay");
		_piAlign = Util.FindComponentUnder<AlignUIElements>(gameObject, "PIAlign");
		_piRequirementAlign = Util.FindComponentUnder<AlignUIElements>(gameObject, "PIRequirementAlign");
		_deltaPIContainer = Util.GetObjectExactMatch(gameObject, "DeltaPIContainer");
		_stageUpgradesAlign = Util.FindComponentUnder<AlignUIElements>(gameObject, "StageUpgradesAlign");

		// The field is written directly, so this does not trigger UpdateData. The first draw waits
		// for the upgrade-state reply.
		_storyPIRequirement = GetStoryPIRequirement();

		_referencesCached = true;
	}

	private void FetchCarUpgradeState()
	{
		PerformanceUpgradeManager upgradeManager = PerformanceUpgradeManager.Instance;
		if (upgradeManager != null)
		{
			upgradeManager.GetUpgradesForSingleCar(ObservedCarId, SafeAction.Wrap<string, CarUpgradeState>(this, OnCarUpgradeState));
		}
	}

	private void OnCarUpgradeState(string error, CarUpgradeState upgradeState)
	{
		// Discards replies for any car other than the one observed now, including replies from a
		// fetch started before the id changed.
		if (upgradeState != null && upgradeState.CarId == ObservedCarId)
		{
			_carUpgradeState = upgradeState;
			UpdateData();
		}
	}
	#endregion Private Methods


	#region MonoBehaviour Messages
	// Use this for initialization
	void Start()
	{
		// Caching comes before the fetch so that a reply arriving during the fetch call can
		// already draw.
		CacheReferences();
		FetchCarUpgradeState();

		if (Profile.Instance != null)
		{
			Profile.Instance.OnActiveCarIdChanged += OnActiveCarIdChanged;
		}

		if (OwnedCarsManager.Instance != null)
		{
			OwnedCarsManager.Instance.OnCarRecordUpdated += OnCarRecordUpdated;
		}
	}

	void OnDestroy()
	{
		if (Profile.Instance != null)
		{
			Profile.Instance.OnActiveCarIdChanged -= OnActiveCarIdChanged;
		}

		if (OwnedCarsManager.Instance != null)
		{
			OwnedCarsManager.Instance.OnCarRecordUpdated -= OnCarRecordUpdated;
		}
	}
	#endregion MonoBehaviour Messages


	#region Events
	private void OnActiveCarIdChanged(string carId)
	{
		// In active-car mode the observed car has changed, so a new fetch is needed. In specified
		// mode only a match with the new active id redraws, and no fetch is made.
		if (CurrentVehicleInfoType == VehicleInfoType.ActiveCarId || ObservedCarId == carId)
		{
			if (CurrentVehicleInfoType == VehicleInfoType.ActiveCarId)
			{
				FetchCarUpgradeState();
			}
			UpdateData();
		}
	}

	private void OnCarRecordUpdated(OwnedCarsManager.CarRecord carRecord)
	{
		// Redraws only for updates to the observed car's record. Other owned cars are ignored.
		if (carRecord.carId == ObservedCarId)
		{
			UpdateData();
		}
	}
	#endregion Events
}
