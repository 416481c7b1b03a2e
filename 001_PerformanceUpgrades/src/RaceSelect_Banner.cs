using UnityEngine;

/// <summary>
/// One kind of race on the race select screen (story, challenge, online, crew battle, tag
/// multiplier). Init plays the banner's "In" transition, after which TransitionInComplete runs (a
/// subclass may open its intro popups there) and ends with OnTransitionInComplete. While the
/// banner is shown, the race it selects goes to the screen through RaceSelected; RaceEnabled says
/// whether it can be raced now (its "RaceDisabled" view shows when not).
/// </summary>
public class RaceSelect_Banner : MonoBehaviour
{
    private const string kTransitionIn = "In";

    protected RaceDB.RaceData _selectedRaceData;
    protected UITransition _transitions;
    protected bool _simEnabled;

    private EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> _onRaceSelected;
    private EB.Action _onTransitionInComplete;
    private RaceSelect_CarInfo _carInfo;
    private bool _shown;

    public RaceSelect_Screen.SelectionType SelectionType { get; private set; }

    public bool RaceEnabled { get; set; }

    public virtual void Init(Window parent, EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB,
        RaceSelect_Screen.SelectionType selectionType, EB.Action onTransitionInCompleteCB)
    {
        _onRaceSelected = onRaceSelectedCB;
        _onTransitionInComplete = onTransitionInCompleteCB;
        SelectionType = selectionType;
        RaceEnabled = true;
        _transitions = EB.Util.FindComponent<UITransition>(gameObject);
        _carInfo = EB.Util.FindComponent<RaceSelect_CarInfo>(parent.gameObject);

        _transitions.PlayTransitionByName(kTransitionIn, EB.SafeAction.Wrap(this, TransitionInComplete));
    }

    /// <summary>The banner becomes the one shown; the subclass then reports its race.</summary>
    public virtual void Show()
    {
        _shown = true;
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "RaceDisabled"), !RaceEnabled);
        RefreshCarInfo();
    }

    public void Hide()
    {
        _shown = false;
        NGUITools.SetActive(gameObject, false);
    }

    public virtual void RefreshCarInfo()
    {
        if (_carInfo != null)
        {
            _carInfo.Refresh();
        }
    }

    /// <summary>Races are simulated rather than driven while this is on.</summary>
    public virtual void SetSimState(bool enabled)
    {
        _simEnabled = enabled;
    }

    protected virtual void TransitionInComplete()
    {
        OnTransitionInComplete();
    }

    protected void OnTransitionInComplete()
    {
        if (_onTransitionInComplete != null)
        {
            _onTransitionInComplete();
        }
    }

    /// <summary>The banner's race (null for none); the screen hears of it while the banner is shown.</summary>
    protected void RaceSelected(RaceDB.RaceData raceData, Profile.RaceEventMetadata metadata)
    {
        _selectedRaceData = raceData;
        if (_shown && _onRaceSelected != null)
        {
            _onRaceSelected(raceData, metadata);
        }
    }

    /// <summary>
    /// Shows how hard the race is for the active car: against its PI requirement, more than 10 PI
    /// short is very hard, short at all hard, more than 10 over easy, else normal; never below
    /// minimumValue on the gauge.
    /// </summary>
    protected void SetRaceDifficulty(RaceDB.RaceData raceData, float minimumValue)
    {
        if (raceData == null)
        {
            return;
        }
        OwnedCarsManager.CarRecord car = Profile.Instance.ActiveCarRecord;
        int shortfall = raceData.PIRequirement - (car != null ? car.pi : 0);

        DifficultyGauge.Difficulty difficulty = DifficultyGauge.Difficulty.NORMAL;
        if (shortfall > 10)
        {
            difficulty = DifficultyGauge.Difficulty.VERYHARD;
        }
        else if (shortfall > 0)
        {
            difficulty = DifficultyGauge.Difficulty.HARD;
        }
        else if (shortfall < -10)
        {
            difficulty = DifficultyGauge.Difficulty.EASY;
        }

        DifficultyGauge gauge = EB.Util.FindComponent<DifficultyGauge>(gameObject);
        if (gauge != null)
        {
            gauge.SetDifficulty(difficulty, minimumValue);
        }
    }

    protected void SetRaceDifficulty(DifficultyGauge.Difficulty difficulty)
    {
        DifficultyGauge gauge = EB.Util.FindComponent<DifficultyGauge>(gameObject);
        if (gauge != null)
        {
            gauge.SetDifficulty(difficulty);
        }
    }
}
