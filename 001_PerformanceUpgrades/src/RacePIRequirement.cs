/*
 * Shows a story-race PI warning when the observed car's PI is below the lowest PI requirement
 * among the next available, non-disabled story races. The requirement is computed once in Awake
 * and can be overwritten through StoryPIRequirement. The car is either the profile's active car or
 * a specified id. UpdateData deactivates the whole GameObject when there is no requirement or the
 * car meets it, and otherwise fills the label. Changing the car or its source requests its upgrade
 * state and re-runs UpdateData when the reply matches.
 */
using UnityEngine;
using System.Collections.Generic;

using EB;
using PerformanceUpgrades;

public class RacePIRequirement : MonoBehaviour
{
  public enum VehicleInfoType
  {
    ActiveCarId,
    SpecifiedCarId,
  }

  /// <summary>
  /// Serialized for the scene but hidden in the Inspector; reached through CurrentVehicleInfoType.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  VehicleInfoType _currentVehicleInfoType;
  public VehicleInfoType CurrentVehicleInfoType
  {
    get { return _currentVehicleInfoType; }
    // Switching to ActiveCarId wipes any specified id; every assignment starts a new fetch.
    set
    {
      _currentVehicleInfoType = value;
      if (_currentVehicleInfoType == VehicleInfoType.ActiveCarId)
      {
        // no specified id
        _specifiedCarId = string.Empty;
      }

      FetchCarUpgradeState();
    }
  }

  private string _specifiedCarId;
  private int _storyPIRequirement;
  private CarUpgradeState _carUpgradeState;

  private AlignUIElements _piRequirementAlign;

  /// <summary>
  /// A requirement of zero or less means none, so the warning stays hidden.
  /// </summary>
  public bool HasStoryPIRequirement
  {
    get { return StoryPIRequirement > 0; }
  }

  public int StoryPIRequirement
  {
    get { return _storyPIRequirement; }
    set {
      _storyPIRequirement = value;
      UpdateData();
    }
  }

  /// <summary>
  /// 0 outside play mode, without the manager, or when the car is not owned. With a positive
  /// requirement, 0 makes the warning show.
  /// </summary>
  public int ObservedCarPI
  {
    get
    {
      if (Application.isPlaying && OwnedCarsManager.Instance != null)
      {
        OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(ObservedCarId);

        if (car != null)
        {
          return car.pi;
        }
      }

      return 0;
    }
  }

  /// <summary>
  /// Empty outside play mode, or in ActiveCarId mode without a Profile instance.
  /// </summary>
  public string ObservedCarId
  {
    get {
      if (Application.isPlaying)
      {
        switch (CurrentVehicleInfoType) {
          case VehicleInfoType.SpecifiedCarId:
            return _specifiedCarId;

          case VehicleInfoType.ActiveCarId:
            return Profile.Instance != null ?
              Profile.Instance.ActiveCarId :
              string.Empty;

          default:
            EB.Debug.LogError("Missing implementation for VehicleInfoType: '{0}'", CurrentVehicleInfoType);
            return null;
        }
      }
      else
      {
        return string.Empty;
      }
    }

    // Assigning the type fetches with the previous id before _specifiedCarId changes; the second
    // FetchCarUpgradeState requests the new id.
    set {
      CurrentVehicleInfoType = VehicleInfoType.SpecifiedCarId;
      _specifiedCarId = value;

      FetchCarUpgradeState();
    }
  }

  void Awake()
  {
    _piRequirementAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "PIRequirementAlign");

    _storyPIRequirement = GetStoryPIRequirement();

    UpdateData();
  }

  private void FetchCarUpgradeState()
  {
    PerformanceUpgradeManager performanceUpgradeManager = PerformanceUpgradeManager.Instance;
    if (performanceUpgradeManager != null)
    {
      performanceUpgradeManager.GetUpgradesForSingleCar(ObservedCarId, SafeAction.Wrap<string, CarUpgradeState>(this, OnCarUpgradeState));
    }
  }

  /// <summary>
  /// Worked case: requirement 300 and car PI 250 shows the warning; PI 300 or above hides the
  /// object.
  /// </summary>
  void UpdateData()
  {
    EB.Debug.Log("{0} > UpdateData: carPI:'{1}' req:'{2}'",
      this.GetType().Name,
      ObservedCarPI,
      StoryPIRequirement);
    
    // First, update the visuals
    if (HasStoryPIRequirement && ObservedCarPI < StoryPIRequirement)
    {
      gameObject.SetActive(true);
      
      // The localized text is formatted with "|" as its argument, then split into the text before
      // and after it; exactly two halves are required.
      string locaString = EB.Localizer.Format("ID_UI_PERF_STORY_RACE_PI_REQUIREMENT", "|");
      string[] split = locaString.Split('|');
      if (split.Length == 2)
      {
        // The requirement number and an icon glyph are placed between the two halves inside inline
        // colour markup.
        string pieceText = split[0] + " [D7E300]\uE107" + _storyPIRequirement + "[-] " + split[1];

        UIUtils.SetLabelContents(gameObject, "BeforeIconLabel", pieceText);
        _piRequirementAlign.Reposition();
      }
      else
      {
        EB.Debug.LogError("{0} > String formatting error: '{1}'", this.GetType().Name, locaString);
      }
    }
    else
    {
      gameObject.SetActive(false);    
    }
  }

  /// <summary>
  /// Replies without a state or for another car are ignored; the error string is not checked.
  /// </summary>
  private void OnCarUpgradeState(string error, CarUpgradeState upgradeState)
  {
    if (upgradeState != null && upgradeState.CarId == ObservedCarId)
    {
      _carUpgradeState = upgradeState;

      UpdateData();
    }
  }

  /// <summary>
  /// Worked case: next races needing 400 (disabled), 350 and 300 give 300. If every race is
  /// disabled, or the list is empty, the result is 0, which means no requirement.
  /// </summary>
  private int GetStoryPIRequirement()
  {
    List<string> myRaces = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);

    // the first not disabled race will determine how hard to race against
    int newPIRequirement;
    bool raceFound = false;
    if (myRaces.Count > 0)
    {
      int pi = int.MaxValue;
      foreach (string raceId in myRaces)
      {
        RaceDB.RaceData race = RaceDB.GetRaceData(raceId);
        if (!race.IsDisabled)
        {
          pi = Mathf.Min(race.PIRequirement, pi);
          raceFound = true;
        }
      }

      newPIRequirement = pi;
    }
    else
    {
      // set as disabled
      newPIRequirement = 0;
    }

    if (!raceFound)
    {
      // force disabled!
      newPIRequirement = 0;
    }

    return newPIRequirement;
  }
}
