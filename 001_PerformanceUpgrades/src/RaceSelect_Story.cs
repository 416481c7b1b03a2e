/*
 * Drives the story-mode race selection banner. It works out the previous and current story
 * chapters from RaceDB, then fills in the chapter banner, the next race's details and the allowed
 * car classes. When the screen finishes transitioning in, it plays a chain of timeline, prize and
 * chapter transitions. Init gathers chapter data and builds the UI before the base class is
 * initialised. TransitionInComplete starts the animation chain, which may pass through an intro
 * popup, a gacha-token reward popup and a gacha prompt before reaching OnTransitionInComplete. A
 * Transitions blocker is held across the chain, and Profile flags record which one-time
 * transitions have already played.
 */
using System;
using System.Collections.Generic;
using EB;

using UnityEngine;

public class RaceSelect_Story : RaceSelect_Banner
{
    /// <summary>
    /// Transition names played through _transitions: chapter out and in swap the displayed chapter,
    /// and details-in reveals the race details panel.
    /// </summary>
    private const string kTransitionIn = "ChapterTransition-In";
    private const string kTransitionOut = "ChapterTransition-Out";
    private const string kDetailsIn = "RaceDetails-In";
    /// <summary>
    /// Difficulty offset passed to SetRaceDifficulty while sim mode is enabled; 0 is passed
    /// otherwise.
    /// </summary>
    private const float kSimValue = 0.3f;
    private const string kClassSpritePrefix = "Class";

    public GameObject RaceTimeLineContainter;
    public GameObject RaceTimelinePrefab;

    /// <summary>
    /// _chapterItem is looked up in InitChapter and _raceDataContainer in Init, before SetupChapter
    /// and InitActive read them.
    /// </summary>
    private GameObject _chapterItem = null;
    private GameObject _raceDataContainer = null;
    /// <summary>
    /// Spawned from RaceTimelinePrefab under RaceTimeLineContainter in InitChapter; each
    /// InitChapter call adds another child.
    /// </summary>
    private StoryRaceTimeline _storyTimeline = null;

    /// <summary>
    /// Set by GetChapterData: _currentChapter is the last ACTIVE chapter and _previousChapter the
    /// last COMPLETE one that has races; either stays null when no chapter matches.
    /// </summary>
    private RaceDB.ChapterData _currentChapter = null;
    private RaceDB.ChapterData _previousChapter = null;

    /// <summary>
    /// Tracks whether this banner currently holds the Transitions blocker, so AddBlocker and
    /// RemoveBlocker each act at most once per hold.
    /// </summary>
    private bool _blockerUp = false;

    /// <summary>
    /// True when the chapter is ACTIVE but its next race is disabled; this hides the class
    /// requirements and chapter info and shows the coming-soon panel.
    /// </summary>
    private bool _chapterDisabled = false;

    /// <summary>
    /// Next story race shown in the details panel, chosen by InitActive; null when no story race
    /// was found.
    /// </summary>
    private RaceDB.RaceData _raceData = null;

    private GameObject _classRequirementContainer;
    private AlignUIElements _classRequirementAlign;
    private EBGWidgetContainer _classRequirementWidgetContainer;
    private MatchWidgetSize _classRequirementBackgroundSize;
    /// <summary>
    /// PI requirement of the displayed race, compared with the active car's PI to toggle the
    /// PIContainer children.
    /// </summary>
    private int _requiredPI = 0;

    public int TimelineIndex { get; private set; }
    public int ChapterIndex { get; private set; }

    /// <summary>
    /// Tuning for locked chapters: brightness is added to each widget's grayscale value, and alpha
    /// applies to white widgets and the mission texture.
    /// </summary>
    public float _desaturateBrightness = 0.3f;
    public float _desaturateAlpha = 0.5f;

    /// <summary>
    /// Builds the chapter UI before calling base.Init. The order matters because InitChapter sets
    /// _raceData and _chapterDisabled, which SetupRace then reads.
    /// </summary>
    public override void Init(Window parent, EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB, RaceSelect_Screen.SelectionType selectionType, EB.Action onTransitionInCompleteCB)
    {
        var raceIDList = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);

        // Keeps the last non-null race in the list as the race preselected on Show; if none
        // resolve, _selectedRaceData keeps its earlier value.
        foreach (var id in raceIDList)
        {
            var data = RaceDB.GetRaceData(id);
            if (data != null)
                _selectedRaceData = data;
        }

        _raceDataContainer = EB.Util.GetObjectExactMatch(gameObject, "RaceData");

        InitChapter();

        SetupRace();

        base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInCompleteCB);
    }

    public override void Show()
    {
        base.Show();
        // Selects the preselected race after the base show, passing no event metadata.
        RaceSelected(_selectedRaceData, null);
    }

    private void OnDestroy()
    {
        // Releases the blocker if the banner is destroyed partway through the chain, so the
        // Transitions flag is not left set.
        RemoveBlocker();
    }

    private void AddBlocker()
    {
        // The _blockerUp guard keeps adds and removes balanced, even though the chain calls
        // RemoveBlocker from several branches.
        if (!_blockerUp)
        {
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.Transitions);
            _blockerUp = true;
        }
    }

    private void RemoveBlocker()
    {
        if (_blockerUp)
        {
            BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.Transitions);
            _blockerUp = false;
        }
    }

    protected override void TransitionInComplete()
    {
        // On the first visit, the intro popup is shown and the timeline transitions start only
        // from its callback, after the story race is marked as accessed.
        if (!Profile.Instance.AccessedStoryRace)
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "StoryRaceIntro_Popup", null, SafeAction.Wrap<WindowManager.WindowInfo>(this, x =>
            {
                Profile.Instance.AccessedStoryRace = true;
                PlayerStoryTimelineTransitions();
            }));
        }
        else
        {
            PlayerStoryTimelineTransitions();
        }
    }

    private void PlayerStoryTimelineTransitions()
    {
        // The blocker is taken only while the timeline transition has not yet played; the later
        // RemoveBlocker calls do nothing when nothing was added.
        if (!Profile.Instance.PlayedStoryTimelineTransition)
        {
            AddBlocker();
        }

        // Computed before the asynchronous chain starts, so flag changes made during the chain do
        // not change which branch runs. A chapter transition needs a completed previous chapter,
        // an unplayed chapter transition, and a next race without the SkipChapterTransition
        // parameter; this is close to the test in InitChapter but uses _raceData.
        bool needsChapterTransition = _previousChapter != null && !Profile.Instance.PlayedChapterTransition && _raceData != null && !_raceData.RaceParameters.HasRaceParam("SkipChapterTransition");

        _storyTimeline.PlayRaceTransitions(SafeAction.Wrap(this, () =>
        {
            if (needsChapterTransition)
            {
                // After the prize animation, the completed chapter's gacha reward is granted
                // before the banner swaps to the current chapter.
                _storyTimeline.PlayPrizeTransition(SafeAction.Wrap(this, () =>
                {
                    string gachaRewardType = _previousChapter.ChapterGachaReward;
                    if (!string.IsNullOrEmpty(gachaRewardType))
                    {
                        int tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(gachaRewardType);
                        if (tokenCount > 0)
                        {
                            // The token count is wrapped as one reward group holding one item, the
                            // nested list shape that SecondaryReward_Popup.InitInfo takes.
                            var token = new EB.Sparx.RedeemerItem("gs", gachaRewardType, tokenCount);
                            var tokenArr = new List<EB.Sparx.RedeemerItem>();
                            tokenArr.Add(token);
                            var allTokens = new List<List<EB.Sparx.RedeemerItem>>();
                            allTokens.Add(tokenArr);

                            var initInfo = new SecondaryReward_Popup.InitInfo(allTokens, SecondaryReward_Popup.RewardType.StoryRaceReward,
                                                                              "ID_UI_REWARDS_REASON_STORY", SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);
                            var initData = new WindowManager.WindowInitInfo();
                            initData.data = initInfo;

                            // The blocker is released while the reward popup is open. It is taken
                            // again just after the chapter transition is started from the popup
                            // callback.
                            RemoveBlocker();

                            WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", initData, SafeAction.Wrap<WindowManager.WindowInfo>(this, obj =>
                            {
                                PlayChapterTransition(SafeAction.Wrap(this, () =>
                                {
                                    // HasNewGachaToken is cleared before the prompt so the prompt
                                    // appears once. Button 0 closes all screens and opens the
                                    // gacha screen without calling OnTransitionInComplete.
                                    if (Profile.Instance.HasNewGachaToken)
                                    {
                                        Profile.Instance.HasNewGachaToken = false;
                                        Generic_Popup.Open(
                                            "ID_UI_REWARDS_GACHA_POPUP_TITLE",
                                            "ID_UI_REWARDS_GACHA_POPUP_DESCRIPTION",
                                            false,
                                            new string[] { "ID_UI_YES", "ID_UI_NO" },
                                            SafeAction.Wrap<int>(this, buttonVal =>
                                            {
                                                if (buttonVal == 0)
                                                {
                                                    WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
                                                    WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen");
                                                }
                                                else
                                                {
                                                    OnTransitionInComplete();
                                                }
                                            }));
                                    }
                                    else
                                    {
                                        OnTransitionInComplete();
                                    }
                                }));
                                // Runs right after PlayChapterTransition starts its asynchronous
                                // out-transition, so the blocker is held until that transition's
                                // completion removes it.
                                AddBlocker();
                            }));
                        }
                        else
                        {
                            // With no tokens to grant, the chapter transition plays straight away.
                            PlayChapterTransition(SafeAction.Wrap(this, () =>
                            {
                                OnTransitionInComplete();
                            }));
                        }
                    }
                    else
                    {
                        // A chapter with no gacha reward type also goes straight to the chapter
                        // transition.
                        PlayChapterTransition(SafeAction.Wrap(this, () =>
                        {
                            OnTransitionInComplete();
                        }));
                    }
                }));
            }
            else if (_raceData != null && !_raceData.IsDisabled)
            {
                _transitions.PlayTransitionByName(kDetailsIn, SafeAction.Wrap(this, () =>
                {
                    _storyTimeline.PlayPrizeTransition(SafeAction.Wrap(this, () =>
                    {
                        RemoveBlocker();
                        // The StoryRaceTransitionComplete sequence event fires on every finishing
                        // path, just before OnTransitionInComplete.
                        EB.Sequence.Component.Activate(gameObject, "StoryRaceTransitionComplete", typeof(SequenceEvent_GameEvent));
                        OnTransitionInComplete();
                    }));
                }), false);
            }
            else
            {
                RemoveBlocker();
                EB.Sequence.Component.Activate(gameObject, "StoryRaceTransitionComplete", typeof(SequenceEvent_GameEvent));
                OnTransitionInComplete();
            }
        }));
    }

    public override void RefreshCarInfo()
    {
        base.RefreshCarInfo();

        // Reapplies difficulty after the base refresh, using 0.3 while sim is enabled and 0
        // otherwise.
        SetRaceDifficulty(_raceData, _simEnabled ? kSimValue : 0);
    }

    private void PlayChapterTransition(EB.Action callback = null)
    {
        // Set before the animation starts, so a later InitChapter shows the current chapter
        // directly instead of starting on the previous one.
        Profile.Instance.PlayedChapterTransition = true;

        _transitions.PlayTransitionByName(kTransitionOut, SafeAction.Wrap(this, () =>
        {
            // The chapter content is swapped between the out and in animations, so the change from
            // previous to current chapter happens while hidden. PlayedStoryTimelineTransition is
            // reset to false here.
            Profile.Instance.PlayedStoryTimelineTransition = false;

            SetupChapter(_currentChapter);
            SetupRace();

            _transitions.PlayTransitionByName(kTransitionIn, SafeAction.Wrap(this, () =>
            {
                _storyTimeline.PlayRaceTransitions(SafeAction.Wrap(this, () =>
                {
                    // Same ending as PlayerStoryTimelineTransitions: details-in plays only for an
                    // enabled race, then the blocker is released, the sequence event fires and the
                    // optional callback runs.
                    if (_raceData != null && !_raceData.IsDisabled)
                    {
                        _transitions.PlayTransitionByName(kDetailsIn, SafeAction.Wrap(this, () =>
                        {
                            RemoveBlocker();
                            EB.Sequence.Component.Activate(gameObject, "StoryRaceTransitionComplete", typeof(SequenceEvent_GameEvent));

                            if (callback != null)
                                callback();
                        }));
                    }
                    else
                    {
                        RemoveBlocker();
                        EB.Sequence.Component.Activate(gameObject, "StoryRaceTransitionComplete", typeof(SequenceEvent_GameEvent));

                        if (callback != null)
                            callback();
                    }
                }));
            }));
        }));
    }

    /// <summary>
    /// Set true by InitActive and false by InitLocked.
    /// </summary>
    public bool IsActive { get; private set; }

    public void InitChapter()
    {
        GetChapterData();
        // With no completed chapter yet, the chapter-transition flag is cleared so the transition
        // can play once the first chapter is completed.
        if (_previousChapter == null)
        {
            Profile.Instance.PlayedChapterTransition = false;
        }

        _chapterItem = EB.Util.GetObjectExactMatch(gameObject, "ChapterItem");

        _classRequirementContainer = EB.Util.GetObjectExactMatch(gameObject, "ClassRequirement");
        _classRequirementAlign = EB.Util.FindComponentUnder<AlignUIElements>(_classRequirementContainer, "ClassInfo");
        _classRequirementWidgetContainer = EB.Util.FindComponentUnder<EBGWidgetContainer>(_classRequirementContainer, "ClassInfo");
        _classRequirementBackgroundSize = EB.Util.FindComponentUnder<MatchWidgetSize>(_classRequirementContainer, "InnerPanel");

        // The timeline must exist before SetupChapter below, which calls Init on it.
        _storyTimeline = NGUITools.AddChild(RaceTimeLineContainter, RaceTimelinePrefab).GetComponent<StoryRaceTimeline>();

        RaceDB.RaceData lastRaceForCurrentChapter = null;

        // Only the first story race ID in the list is checked for the SkipChapterTransition
        // parameter.
        var currentChapterRaces = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);
        if (currentChapterRaces.Count > 0)
        {
            lastRaceForCurrentChapter = RaceDB.GetRaceData(currentChapterRaces[0]);
        }

        // Shows the previous chapter first while its transition is still pending, so
        // PlayChapterTransition can later animate to _currentChapter; otherwise the current
        // chapter is shown directly.
        if (_previousChapter != null && !Profile.Instance.PlayedChapterTransition
            && lastRaceForCurrentChapter != null && !lastRaceForCurrentChapter.RaceParameters.HasRaceParam("SkipChapterTransition"))
        {
            SetupChapter(_previousChapter);
        }
        else
        {
            SetupChapter(_currentChapter);
        }
    }

    private void SetupClassRequirements(int min, int max)
    {
        // Classes are compared as enum integer values; a range of 1 to 6 or wider means no
        // restriction, and the panel is hidden.
        bool allClasses = (min <= 1 && max >= 6);

        if (allClasses)
        {
            _classRequirementContainer.SetActive(false);
        }
        else if (!_chapterDisabled)
        {
            _classRequirementContainer.SetActive(true);

            var classes = EB.Util.GetEnumValues<CarDB.CAR_CLASS>();
            // Shows each ClassIcon<name> child whose class value lies within min..max inclusive;
            // for min 2 and max 4, values 2, 3 and 4 are shown and the rest hidden. Icons that are
            // not found are skipped.
            for (int i = 0; i < classes.Length; ++i)
            {
                int id = (int)classes[i];
                string name = CarDB.GetCarClassName(id);
                string spriteName = string.Format("ClassIcon{0}", name);
                GameObject obj = EB.Util.GetObjectExactMatch(_classRequirementContainer, spriteName);
                if (obj != null)
                {
                    obj.SetActive((id >= min) && (id <= max));
                }
            }

            _classRequirementAlign.Reposition();

            // Due to panel updateing on Reposition on a subsequent frame,
            //  we need to offset the resize call by a frame later.
            EB.Coroutines.NextFrame(SafeAction.Wrap(this, () =>
            {
                _classRequirementWidgetContainer.ForceFullUpdate();
                _classRequirementBackgroundSize.Resize();
            }));
        }
    }

    private void SetupRace()
    {
        if (_raceData != null)
        {
            SetupClassRequirements(_raceData.ClassRequirement, _raceData.ClassMax);
        }
        else
        {
            // With no race, the full 1 to 6 range is passed, which hides the requirement panel.
            SetupClassRequirements(1, 6);
        }
    }

    private void SetupChapter(RaceDB.ChapterData chapter)
    {
        // A null chapter leaves the banner unchanged.
        if (chapter != null)
        {
            EB.UIUtils.SetLabelContents(_chapterItem, "TitleLabel", EB.Localizer.Format("ID_UI_RACE_SELECT_CHAPTER_TITLE", chapter.ChapterTitleNumber));
            EB.UIUtils.SetLabelContents(_chapterItem, "CityLabel", chapter.ChapterCityLabel);

            var backgroundObj = EB.Util.GetObjectExactMatch(gameObject, "ModeBackground");

            if (backgroundObj != null)
            {
                var bannerBackground = EB.Util.FindComponent<UISprite>(backgroundObj);
                if (bannerBackground != null)
                {
                    if (UITuning.Instance.ChapterBannerBGColors != null)
                    {
                        var colors = UITuning.Instance.ChapterBannerBGColors;
                        // The background tint is indexed by ChapterNum and applied only when that
                        // index falls inside the tuned colour array.
                        if (colors.Length > 0 && chapter.ChapterNum >= 0 && chapter.ChapterNum < colors.Length)
                        {
                            bannerBackground.color = UITuning.Instance.ChapterBannerBGColors[chapter.ChapterNum];
                        }
                    }
                }
            }

            var bannerTex = EB.Util.GetObjectExactMatch(_chapterItem, "MissionTex");
            if (bannerTex != null)
            {
                var texture = EB.Util.FindComponent<UITextureRef>(bannerTex);
                if (texture != null)
                {
                    texture.baseTexturePath = "Bundles/UITextures/RaceSelect/" + chapter.ChapterBannerPath;
                }
            }

            var cityTex = EB.Util.GetObjectExactMatch(_chapterItem, "CityTex");
            if (cityTex != null)
            {
                EB.UIUtils.SetTextureRef(cityTex, chapter.ChapterCityTexturePath);
            }

            // COMPLETE and ACTIVE chapters both get the active layout and LOCKED ones are greyed
            // out; any other status leaves the widgets as they were.
            switch (chapter.ChapterStatus)
            {
                case RaceDB.CHAPTER_STATUS.COMPLETE:
                case RaceDB.CHAPTER_STATUS.ACTIVE:
                    InitActive();
                    break;
                case RaceDB.CHAPTER_STATUS.LOCKED:
                    InitLocked();
                    break;
            }

            // _chapterDisabled is recalculated only when a race exists; otherwise it keeps its
            // previous value.
            if (_raceData != null)
            {
                _chapterDisabled = (_raceData.IsDisabled && chapter.ChapterStatus == RaceDB.CHAPTER_STATUS.ACTIVE);
                // The timeline is told whether a previous chapter exists and whether this chapter
                // is disabled.
                _storyTimeline.Init(chapter, _previousChapter != null, _chapterDisabled);

                var comingSoonContainer = EB.Util.GetObjectExactMatch(_chapterItem, "ComingSoon");
                if (comingSoonContainer != null)
                {
                    NGUITools.SetActive(comingSoonContainer, _chapterDisabled);
                    EB.UIUtils.SetLabelContents(comingSoonContainer, "ChapterLabel", EB.Localizer.Format("ID_UI_RACE_SELECT_CHAPTER_TITLE", chapter.ChapterNum));
                }

                var chapterInfo = EB.Util.GetObjectExactMatch(_chapterItem, "ChapterInfo");
                if (chapterInfo != null)
                {
                    NGUITools.SetActive(chapterInfo, !_chapterDisabled);
                }

                var classRequirement = EB.Util.GetObjectExactMatch(gameObject, "ClassRequirement");
                if (classRequirement != null)
                {
                    NGUITools.SetActive(classRequirement, !_chapterDisabled);
                }

                var alignObj = EB.Util.GetObjectExactMatch(_chapterItem, "Align");
                if (alignObj != null)
                {
                    NGUITools.SetActive(alignObj, !_chapterDisabled);
                }
            }
        }
    }

    private void InitComplete()
    {
        IsActive = false;

        GameObject raceInfoObj = EB.Util.GetObjectExactMatch(_chapterItem, "Recommended");
        NGUITools.SetActive(raceInfoObj, false);

        GameObject infoObj = EB.Util.GetObjectExactMatch(_chapterItem, "InfoIcon");
        NGUITools.SetActive(infoObj, false);

        GameObject detailsObj = EB.Util.GetObjectExactMatch(_chapterItem, "DetailsAlign");
        NGUITools.SetActive(detailsObj, false);

        EB.UIUtils.SetLabelContents(gameObject, "SubtitleLabel", string.Empty);
    }

    /// <summary>
    /// Hides the race info, clears the subtitle, and greys out the chapter widgets and the mission
    /// texture.
    /// </summary>
    private void InitLocked()
    {
        IsActive = false;

        GameObject raceInfoObj = EB.Util.GetObjectExactMatch(_chapterItem, "Recommended");
        NGUITools.SetActive(raceInfoObj, false);

        GameObject infoObj = EB.Util.GetObjectExactMatch(_chapterItem, "InfoIcon");
        NGUITools.SetActive(infoObj, false);

        GameObject detailsObj = EB.Util.GetObjectExactMatch(_chapterItem, "DetailsAlign");
        NGUITools.SetActive(detailsObj, false);

        EB.UIUtils.SetLabelContents(_chapterItem, "SubtitleLabel", string.Empty);

        // Each widget's current colour is read first, so its grey level is derived from its
        // original tint.
        DesaturateWidget("ModeBackground", GetWidgetColor(_chapterItem, "ModeBackground"));
        DesaturateWidget("TitleLabel", GetWidgetColor(_chapterItem, "TitleLabel"));
        DesaturateWidget("SubtitleLabel", GetWidgetColor(_chapterItem, "SubtitleLabel"));
        DesaturateWidget("CityLabel", GetWidgetColor(_chapterItem, "CityLabel"));

        GameObject cityTexObj = EB.Util.GetObjectExactMatch(_chapterItem, "MissionTex");

        if (cityTexObj != null)
        {
            // Each call creates a new desaturating material with saturation 0 and the configured
            // alpha, then assigns it to the MissionTex texture.
            Material mat = new Material(Shader.Find("EBG/UI/BlendDesaturate"));
            if (mat != null)
            {
                float sat = 0f;
                mat.SetFloat("_Saturation", sat);

                Color blendColor = new Color(1.0f, 1.0f, 1.0f, _desaturateAlpha);
                mat.SetColor("_Color", blendColor);

                UITextureRef textureRef = EB.Util.FindComponent<UITextureRef>(cityTexObj);
                if (textureRef != null)
                {
                    textureRef.material = mat;
                }
            }
        }
    }

    private void InitActive()
    {
        IsActive = true;

        GameObject raceInfoObj = EB.Util.GetObjectExactMatch(_chapterItem, "Recommended");
        NGUITools.SetActive(raceInfoObj, true);

        // PI stays 0 when there is no profile or active car, which counts as below any positive
        // requirement.
        int pi = 0;

        if (Profile.Instance != null)
        {
            OwnedCarsManager.CarRecord carRecord = Profile.Instance.ActiveCarRecord;
            if (carRecord != null)
            {
                pi = carRecord.pi;
            }
        }

        // Scans every next available race, not only story ones, and keeps the last STORY race. A
        // disabled story race hides the details container and stops the scan, leaving that race as
        // _raceData.
        var nextRaceIDs = RaceDB.GetNextAvailableRaceIDList();
        foreach (var id in nextRaceIDs)
        {
            var data = RaceDB.GetRaceData(id);
            if (data != null && data.RaceCategory == RaceDB.RACE_CATEGORY.STORY)
            {
                _raceData = data;

                if (data.IsDisabled)
                {
                    NGUITools.SetActive(_raceDataContainer, false);
                    break;
                }

                _requiredPI = data.PIRequirement;

                EB.UIUtils.SetLabelContents(_raceDataContainer, "PI_Label", data.PIRequirement);
                EB.UIUtils.SetLabelContents(_raceDataContainer, "SubtitleLabel", data.RaceDescription);
                EB.UIUtils.SetLabelContents(_raceDataContainer, "GameModeLabel", data.RaceTypeLabel);
                EB.UIUtils.SetLabelContents(_raceDataContainer, "DescriptionLabel", data.Description);

                var piContainer = EB.Util.GetObjectExactMatch(_raceDataContainer, "PIContainer");
                if (piContainer != null)
                {
                    // Children are shown only when the active car's PI is below the requirement:
                    // PI 450 against 500 shows them, while 500 or more hides them.
                    NGUITools.SetActiveChildren(piContainer, (pi < _requiredPI));
                }

                GameObject raceModeIconObj = EB.Util.GetObjectExactMatch(_raceDataContainer, "GameModeIcon");

                UISprite icon = EB.Util.FindComponent<UISprite>(raceModeIconObj);
                if (icon != null)
                {
                    icon.spriteName = RaceSelect_Screen.GetRaceModeSprite(data.RaceType);
                }

                SetRaceDifficulty(data, _simEnabled ? kSimValue : 0);
            }
        }
    }

    public override void SetSimState(bool enabled)
    {
        base.SetSimState(enabled);
        // Difficulty is reapplied only once a race has been chosen.
        if (_raceData != null)
        {
            SetRaceDifficulty(_raceData, _simEnabled ? kSimValue : 0);
        }
    }

    /// <summary>
    /// Falls back to white when the child or its UIWidget is missing, so DesaturateWidget then
    /// treats it as a white widget.
    /// </summary>
    private Color GetWidgetColor(GameObject container, string widgetName)
    {
        var child = EB.Util.GetObjectExactMatch(container, widgetName);
        if (child != null)
        {
            UIWidget widget = child.GetComponent<UIWidget>();
            if (widget != null)
            {
                return widget.color;
            }
        }
        return Color.white;
    }

    private void DesaturateWidget(string widgetName, Color originalColor)
    {
        // Only exactly white widgets get the reduced alpha. Each channel becomes the grayscale
        // value plus _desaturateBrightness. With default tuning, pure white gives 1.0 + 0.3 = 1.3
        // with alpha 0.5, and pure red gives 0.299 + 0.3 = 0.599 with alpha 1.
        float alpha = (originalColor == Color.white) ? _desaturateAlpha : 1.0f;
        Color inactiveColor = new Color(originalColor.grayscale + _desaturateBrightness, originalColor.grayscale + _desaturateBrightness, originalColor.grayscale + _desaturateBrightness, alpha);

        // The widget is looked up under the banner root and tinted by name through ApplyTints.
        GameObject obj = EB.Util.GetObjectExactMatch(gameObject, widgetName);
        if (obj != null)
        {
            EB.UIUtils.ApplyTints(obj, widgetName, inactiveColor);
        }
    }

    private void GetChapterData()
    {
        var chapters = RaceDB.GetChapterData();
        // Later matches overwrite earlier ones, so the result depends on the order in which RaceDB
        // returns chapters. A completed chapter without race infos is never taken as the previous
        // chapter.
        foreach (var chapter in chapters)
        {
            if (chapter.ChapterStatus == RaceDB.CHAPTER_STATUS.COMPLETE && chapter.ChapterRaceInfos.Count > 0)
            {
                _previousChapter = chapter;
            }
            else if (chapter.ChapterStatus == RaceDB.CHAPTER_STATUS.ACTIVE)
            {
                _currentChapter = chapter;
            }
        }
    }
}
