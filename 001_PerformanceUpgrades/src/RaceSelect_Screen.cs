using System;
using UnityEngine;

/// <summary>
/// The race select screen, opened from the garage's race button. It holds one banner per kind of
/// race (the RaceSelect_Banner objects under it, each named after its SelectionType) with a tab
/// each ("Tab" + the name); a banner is set up the first time its tab is chosen, the first one
/// at once. The shown banner's race is raced with "ButtonRace": with the car in condition for it,
/// the race is made the current one and either simulated ("SimToggle" on: SimRace_Screen) or
/// activated with the MatchManager and loaded once the screen has closed.
/// </summary>
public class RaceSelect_Screen : CustomTransitionWindow
{
    public enum SelectionType
    {
        Story,
        Challenge,
        Online,
        CrewBattle,
        TagMultiplier,
    }

    public class InitData
    {
        // Start with races simulated (back from a simulated race).
        public bool SimRace;
        // Fade out the full-screen blocker the opener put up once the screen is in.
        public bool TurnOffFullScrBlocker;
    }

    private RaceSelect_Banner[] _banners = new RaceSelect_Banner[0];
    private bool[] _initialized = new bool[0];
    private RaceSelect_Banner _shownBanner;
    private RaceDB.RaceData _selectedRace;
    private SharedComponentButtonInputHandler _raceButton;
    private GameObject _simToggle;
    private bool _simEnabled;
    private InitData _initData;

    public static string GetRaceModeSprite(RaceDB.RACE_TYPE raceType)
    {
        return "Icon_RaceType_" + raceType.ToString().ToLower();
    }

    protected override void SetupWindow()
    {
        _initData = windowInfo.initData != null ? windowInfo.initData.data as InitData : null;
        _simEnabled = _initData != null && _initData.SimRace;

        _raceButton = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "ButtonRace");
        _raceButton.onClick += go => OnRace();

        _simToggle = EB.Util.GetObjectExactMatch(gameObject, "SimToggle");
        if (_simToggle != null)
        {
            UIEventListener.Get(EB.Util.FindComponent<BoxCollider>(_simToggle).gameObject).onClick += go => SetSimEnabled(!_simEnabled);
        }

        _banners = EB.Util.FindAllComponents<RaceSelect_Banner>(gameObject);
        _initialized = new bool[_banners.Length];
        for (int i = 0; i < _banners.Length; ++i)
        {
            int index = i;
            SharedComponentButtonInputHandler tab = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "Tab" + _banners[i].name);
            if (tab != null)
            {
                tab.onClick += go => ShowBanner(index);
            }
            NGUITools.SetActive(_banners[i].gameObject, false);
        }

        SetSimEnabled(_simEnabled);
        if (_banners.Length > 0)
        {
            ShowBanner(0);
        }

        base.SetupWindow();
    }

    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();

        if (_initData != null && _initData.TurnOffFullScrBlocker)
        {
            FullScreenBlocker.Hide();
        }
    }

    private void ShowBanner(int index)
    {
        RaceSelect_Banner banner = _banners[index];
        if (banner == _shownBanner)
        {
            return;
        }
        if (_shownBanner != null)
        {
            _shownBanner.Hide();
        }
        _shownBanner = banner;
        _selectedRace = null;
        RefreshRaceButton();

        // A banner is initialised before it first shows, so that its OnEnable finds it ready.
        if (!_initialized[index])
        {
            _initialized[index] = true;
            banner.Init(this, EB.SafeAction.Wrap<RaceDB.RaceData, Profile.RaceEventMetadata>(this, OnRaceSelected),
                (SelectionType)Enum.Parse(typeof(SelectionType), banner.name), EB.SafeAction.Wrap(this, RefreshRaceButton));
            banner.SetSimState(_simEnabled);
        }
        NGUITools.SetActive(banner.gameObject, true);
        banner.Show();
    }

    private void OnRaceSelected(RaceDB.RaceData raceData, Profile.RaceEventMetadata metadata)
    {
        _selectedRace = raceData;
        RefreshRaceButton();
    }

    private void RefreshRaceButton()
    {
        _raceButton.SetEnabled(_selectedRace != null && !_selectedRace.IsDisabled && _shownBanner != null && _shownBanner.RaceEnabled);
    }

    private void SetSimEnabled(bool enabled)
    {
        _simEnabled = enabled;
        if (_simToggle != null)
        {
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(_simToggle, "On"), enabled);
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(_simToggle, "Off"), !enabled);
        }
        for (int i = 0; i < _banners.Length; ++i)
        {
            if (_initialized[i])
            {
                _banners[i].SetSimState(enabled);
            }
        }
    }

    private void OnRace()
    {
        RaceDB.RaceData raceData = _selectedRace;
        if (raceData == null)
        {
            return;
        }
        if (!OwnedCarsManager.Instance.CheckCurrentCarCondition(raceData.BaseRaceDamage))
        {
            Generic_Popup.Open("ID_UI_RACE_SELECT_CAR_CONDITION_TITLE", "ID_UI_RACE_SELECT_CAR_CONDITION_BODY", false, new string[] { "ID_UI_COMMON_OK" });
            return;
        }

        Profile.Instance.CurrentRaceId = raceData.RaceID;
        if (_simEnabled)
        {
            WindowManager.Instance.Open(FastWindowLayer.Screen, "SimRace_Screen", null, null, false);
            return;
        }

        MatchManager.Instance.ActivateMatch(raceData, BlockingUiAction.Wrap<bool>(this, FastBlockerFlag.ServerCommunication, success =>
        {
            if (!success)
            {
                WindowManager.Instance.ShowError("ID_UI_ERROR_UNKNOWN");
                return;
            }
            // The race loads once this screen has closed, with the screens below it kept to come back to.
            WindowManager.Instance.StoreScreensAsDeferred(false);
            windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSE, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, w =>
            {
                WindowManager.Instance.CloseAll();
                RaceManager.Instance.LoadRace();
            }));
            CloseWindow();
        }));
    }
}
