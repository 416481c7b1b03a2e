/*
 * Drives a race-select banner for a points event with milestones, a rank leaderboard and top
 * contributors. Init fetches the active event (a non-empty Variant picks the hard-coded one),
 * caches UI references and wires buttons to detail popups. OnEnable after Init, and each timer
 * completion, call RefreshUi, which fetches the event again and redraws the contributor grid,
 * score and rank labels, the four-slot milestone timeline, and the start-date or eligibility text.
 * Show and OnHasName claim outstanding milestone rewards through the events manager, or else
 * through unclaimed prize boxes, and gather the prizes into one reward popup. CurrentEvent, the
 * cached references and the _milestonesToClaim counter are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = EB.Debug;

// <summary>
// This class is responsible for driving the hardcoded multiplier event button functionality.
// </summary>
public class RaceSelect_TagMultiplier : RaceSelect_Event_Banner
{
    // Set on the banner (view): a non-empty variant shows the hard-coded multiplier event.
    public string Variant;

    /// <summary>
    /// Localization key that the base class uses as the timer text once the event time has run out.
    /// </summary>
    protected override string TimerCompleteText
    {
        get { return "ID_UI_RACE_SELECT_TAG_MULTIPLIER_TIMER_OVER"; }
    }

    protected override string TimerPendingText
    {
        // Empty, so no timer text is supplied while the event has not started; RefreshUi shows a
        // separate start-date label in that case.
        get { return string.Empty; }
    }

    /// <summary>
    /// Number of slots in the milestone timeline. UpdateTimeline pads with blank items up to this
    /// count, fills all but one slot with a window of milestones, and uses the last slot for the
    /// final milestone when there are at least this many.
    /// </summary>
    private const int _milestoneTimelineItemsLimit = 4;
    /// <summary>
    /// Written into the points and rank labels when there is no event, and into the rank label when
    /// the reported rank is not positive.
    /// </summary>
    private const string _noRankOrPointsString = "ID_UI_RACE_SELECT_TAG_MULTIPLIER_NOT_PARTICIPANT_INDICATOR";

    UILabel _milestonesPointsLabel;
    UILabel _rankLabel;
    UILabel _endingLabel;
    UILabel _milestoneRewardsLabel;

    /// <summary>
    /// Found under _milestoneTimelineObj in CacheUiReferences. UpdateTimeline,
    /// UpdateMilestoneStatus, SetEventState and the goal button handler all read it.
    /// </summary>
    MilestoneTimeline _milestoneTimeline;
    UnityEngine.GameObject _milestoneTimelineObj;

    UnityEngine.GameObject _eventStartsInObj;
    UILabel _eventStartInLabel;

    UnityEngine.GameObject _timerAndDescObj;

    UnityEngine.GameObject _userIneligible;
    UILabel _userIneligibleLabel;

    UnityEngine.GameObject _milestoneCompleteContainer;
    UnityEngine.GameObject _noEventContainer;
    UnityEngine.GameObject _bottomContainer;

    UnityEngine.GameObject _milestoneIconLabel;

    /// <summary>
    /// Prefab loaded from Resources in CacheUiReferences and cloned once for each row in
    /// PostTopContributors.
    /// </summary>
    UnityEngine.GameObject TopContributorItem;

    UIGrid _grid;
    /// <summary>
    /// Sorted copy of the report's contributions, rebuilt on every PostTopContributors call.
    /// </summary>
    EB.Sparx.EventsEvent.CompetitorContribution[] _contributersArray;

    /// <summary>
    /// -1 means no milestone claim batch is in flight. Otherwise it holds the number of
    /// ClaimMilestone callbacks still expected. DisplaySecondaryRewardFromEventsManager returns
    /// early while it is above -1, so repeated Show or OnHasName calls don't start a second batch.
    /// </summary>
    int _milestonesToClaim = -1;

    /// <summary>
    /// Set only at the end of Init. Until then OnEnable skips RefreshUi, because the event and UI
    /// references are not yet cached.
    /// </summary>
    bool _initialized = false;

    /// <summary>
    /// Fetches the active event again on each call, so Init and every RefreshUi work with the
    /// current event. CurrentEvent may end up null, and most methods below check for that first.
    /// </summary>
    protected override void InitializeEvent()
    {
        CurrentEvent = null;

        Debug.Log("RaceSelect_TagMultiplier.UpdateEvent(): variant: " + Variant);

        bool isHardCodedVariant = !string.IsNullOrEmpty(Variant);
        CurrentEvent = EB.Sparx.TagMultiplierEvent.GetActiveEvent(isHardCodedVariant);

        Debug.Log("RaceSelect_TagMultiplier.UpdateEvent(): event: " + CurrentEvent);
    }

    /// <summary>
    /// Click handler for the rank and crew buttons. It opens the expanded-details popup on its
    /// leaderboard page for the current event, and does nothing when there is no event.
    /// </summary>
    void SpawnLeaderboardPopup(UnityEngine.GameObject go)
    {
        if (null == CurrentEvent)
        {
            return;
        }

        bool showCrewLeaderboard = (CurrentEvent.CompType == EB.Sparx.EventsEvent.CompetitionType.CREW);

        Debug.Log("SpawnLeaderboardPopup: EB.Time.Now: " + EB.Time.Now + " currentEvent.End: " + CurrentEvent.End);
        WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
        TagMultiplier_ExpandedDetails_Popup.InitInfo initInfo =
            new TagMultiplier_ExpandedDetails_Popup.InitInfo(
                showCrewLeaderboard ? TagMultiplier_ExpandedDetails_Popup.LeaderboardStates.LEADERBOARD : TagMultiplier_ExpandedDetails_Popup.LeaderboardStates.LEADERBOARD,
                CurrentEvent);

        windowInitInfo.data = initInfo;
        windowInitInfo.sourceName = "RaceSelect_TagMultiplier";

        WindowManager.Instance.Open(
            FastWindowLayer.Popup,
            "TagMultiplier_ExpandedDetails_Popup",
            windowInitInfo);
    }

    /// <summary>
    /// Opens the ranked-prize popup for the current event's rank ranges.
    /// </summary>
    void SpawnMissionRewardPopup(UnityEngine.GameObject go)
    {
        if (null == CurrentEvent)
        {
            return;
        }

        string myRank = null;
        // The rank line is passed only when a report exists with a score above zero. Otherwise
        // myRank stays null, e.g. a report with score 0 and rank 12 passes no rank.
        if (null != CurrentEvent.Report && ((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Score > 0)
        {
            myRank = EB.Localizer.Format("ID_UI_TAG_MULTIPLIER_CURRENT_RANK",
                                         ((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Rank);
        }

        CrewBattleReward_OverPopup.InitInfo overPopupInfo = new CrewBattleReward_OverPopup.InitInfo(
            CurrentEvent.RankedRanges,
            "ID_UI_TAG_MULTIPLIER_PRIZES",
            myRank);

        WindowManager.Instance.Open(
            FastWindowLayer.OverPopup,
            "CrewBattleReward_OverPopup",
            overPopupInfo);
    }

    /// <summary>
    /// Opens the same expanded-details popup as the leaderboard buttons, but on its milestone page.
    /// </summary>
    void SpawnMilestonesPopup(UnityEngine.GameObject go)
    {
        if (null == CurrentEvent)
        {
            return;
        }

        Debug.Log("SpawnRewardsPopup: EB.Time.Now: " + EB.Time.Now + " currentEvent.End: " + CurrentEvent.End);
        WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
        TagMultiplier_ExpandedDetails_Popup.InitInfo initInfo =
            new TagMultiplier_ExpandedDetails_Popup.InitInfo(
                TagMultiplier_ExpandedDetails_Popup.LeaderboardStates.MILESTONE,
                CurrentEvent);

        windowInitInfo.data = initInfo;
        windowInitInfo.sourceName = "RaceSelect_TagMultiplier";

        WindowManager.Instance.Open(
            FastWindowLayer.Popup,
            "TagMultiplier_ExpandedDetails_Popup",
            windowInitInfo);
    }

    /// <summary>
    /// Finds child objects by exact name, hooks four buttons to popups and caches labels and
    /// containers for RefreshUi and SetEventState. Buttons and most containers are checked for
    /// null, here or where they are used. The points and rank objects are dereferenced at once, so
    /// the hierarchy must contain both.
    /// </summary>
    void CacheUiReferences()
    {
        UnityEngine.GameObject rewardButtonObj = EB.Util.GetObjectExactMatch(gameObject, "MyPointsBG");
        if (null != rewardButtonObj)
        {
            UIEventListener.Get(rewardButtonObj).onClick = SpawnMissionRewardPopup;
        }

        UnityEngine.GameObject leaderboardButtonObj = EB.Util.GetObjectExactMatch(gameObject, "MyRankBG");
        if (null != leaderboardButtonObj)
        {
            UIEventListener.Get(leaderboardButtonObj).onClick = SpawnLeaderboardPopup;
        }

        UnityEngine.GameObject crewButtonObj = EB.Util.GetObjectExactMatch(gameObject, "MyCrewBG");
        if (null != crewButtonObj)
        {
            UIEventListener.Get(crewButtonObj).onClick = SpawnLeaderboardPopup;
        }

        UnityEngine.GameObject goalButtonObj = EB.Util.GetObjectExactMatch(gameObject, "ModeBackground");
        if (null != goalButtonObj)
        {
            // The timeline state is checked at click time, not at hookup. Once the timeline
            // reports complete, the click shows the prize list; before that it shows the milestone
            // page.
            UIEventListener.Get(goalButtonObj).onClick = (go) =>
            {
                if (_milestoneTimeline.IsComplete())
                {
                    SpawnMissionRewardPopup(go);
                }
                else
                {
                    SpawnMilestonesPopup(go);
                }
            };
        }

        UnityEngine.GameObject pointsGO = EB.Util.GetObjectExactMatch(gameObject, "TotalPointsLabel");
        _milestonesPointsLabel = pointsGO.GetComponent<UILabel>();

        UnityEngine.GameObject rankGO = EB.Util.GetObjectExactMatch(gameObject, "RankLabel");
        _rankLabel = rankGO.GetComponent<UILabel>();

        _endingLabel = EB.Util.FindComponent<UILabel>(gameObject, "EndingLabel");

        _milestoneTimelineObj = EB.Util.GetObjectExactMatch(gameObject, "MilestoneTimelineInstance");
        // Searched only inside the timeline instance object, not the whole banner.
        _milestoneTimeline = EB.Util.FindComponent<MilestoneTimeline>(_milestoneTimelineObj);

        _eventStartsInObj = EB.Util.GetObjectExactMatch(gameObject, "EventStartsInLabel");
        _eventStartInLabel = EB.Util.FindComponent<UILabel>(_eventStartsInObj);

        _milestoneRewardsLabel = EB.Util.FindComponent<UILabel>(gameObject, "MilestoneRewardsLabel");

        _userIneligible = EB.Util.GetObjectExactMatch(gameObject, "UserIneligibleLabel");
        if (null != _userIneligible)
        {
            _userIneligibleLabel = _userIneligible.GetComponent<UILabel>();
        }

        _milestoneCompleteContainer = EB.Util.GetObjectExactMatch(gameObject, "MilestoneComplete");
        _noEventContainer = EB.Util.GetObjectExactMatch(gameObject, "NoEventContainer");
        _bottomContainer = EB.Util.GetObjectExactMatch(gameObject, "Bottom");

        _milestoneIconLabel = EB.Util.GetObjectExactMatch(gameObject, "OpenIconLabel");

        _timerAndDescObj = EB.Util.GetObjectExactMatch(gameObject, "TimerAndDesc");

        //top contributors
        TopContributorItem = Resources.Load(
            "UI/Screens/Alliances/TopContributorItem") as UnityEngine.GameObject;
        // The contributor rows are added under this grid, and PostTopContributors does nothing
        // when it is missing.
        _grid = EB.Util.FindComponent<UIGrid>(gameObject, "ContributorGrid");
    }

    /// <summary>
    /// Rebuilds the contributor grid. It removes old rows, sorts the report's contributions by
    /// score and adds up to three rows for the player's current alliance. Without a grid, event,
    /// report or contribution list it returns early and leaves any existing rows in place.
    /// </summary>
    void PostTopContributors()
    {
        if (_grid != null)
        {
            if (CurrentEvent == null || CurrentEvent.Report == null || CurrentEvent.Report.Contributions == null)
            {
                return;
            }

            //First clean any existing listed items in the scroll view
            for (int i = _grid.transform.childCount - 1; i > -1; i--)
            {
                // Children are visited from the last index down to zero, so each index still to
                // visit stays valid even if a destroy removes a child from the transform at once.
                UnityEngine.GameObject child = _grid.transform.GetChild(i).gameObject;
                if (child != null)
                {
                    NGUITools.Destroy(child);
                }
            }

            // Sorted highest score first, e.g. scores 40, 90, 15 become 90, 40, 15, so rows 1 to 3
            // go to the top scorers.
            _contributersArray = CurrentEvent.Report.Contributions.ToArray();
            // descending sorted by score
            System.Array.Sort(_contributersArray, (x, y) => y.score.CompareTo(x.score));

            // Rows are added only when an alliance is loaded. Otherwise the grid stays empty after
            // clearing and is only repositioned.
            if (EB.Sparx.Hub.Instance.AlliancesManager != null && EB.Sparx.Hub.Instance.AlliancesManager.DB != null &&
                EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance != null)
            {
                EB.Sparx.Alliance alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;

                // Rank shown is i + 1 in sorted order; fewer than three rows appear when there are
                // fewer contributions.
                for (int i = 0; i < _contributersArray.Length && i < 3; i++)
                {
                    if (alliance != null)
                    {
                        string name = string.Empty;

                        // Linear search of the alliance members for a uid equal to the
                        // contribution id; the first match supplies the name.
                        foreach (EB.Sparx.AllianceMember member in alliance.members)
                        {
                            if (member.uid == _contributersArray[i].id)
                            {
                                name = member.name;
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            //Either the member doesn't exist or hasn't loaded into the cache yet.
                            name = EB.Localizer.GetString("ID_UI_CREW_MEMBER_WITHDRAWN");
                        }

                        // Each row is a fresh clone of the prefab parented to the grid, and
                        // Reposition below lays the rows out.
                        UnityEngine.GameObject addedObject = NGUITools.AddChild(_grid.gameObject,
                                                                                TopContributorItem);
                        TopContributorItem item = addedObject.GetComponent<TopContributorItem>();
                        item.SetData(i + 1, name, _contributersArray[i].score);
                    }
                }
            }

            _grid.Reposition();
        }
    }

    /// <summary>
    /// Runs the base setup, then fetches the event and caches references in that order. Only then
    /// is _initialized set, which lets later OnEnable calls run RefreshUi.
    /// </summary>
    public override void Init(Window parent, EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB,
                              RaceSelect_Screen.SelectionType selectionType, EB.Action onTransitionInCompleteCB)
    {
        base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInCompleteCB);

        InitializeEvent();
        CacheUiReferences();

        _initialized = true;
    }

    /// <summary>
    /// Builds the item list for the four-slot milestone timeline from the report score. RefreshUi
    /// calls it only when CurrentEvent and its Report are non-null; a missing score still falls
    /// back to 0. The timeline is given UpdateMilestoneStatus as its callback.
    /// </summary>
    void UpdateTimeline()
    {
        if (null == _milestoneTimeline)
        {
            Debug.LogError("UpdateTimeline: no milestoneTimeline found!");
            return;
        }

        int minimum = 0;
        int maximum = 0;
        int milestoneStartIndex = 0;
        int milestoneFullIndex = -1;
        // Report is cast to CompetitorRank to read the score.
        int score = null != CurrentEvent.Report ? ((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Score : 0;

        List<MilestoneTimelineItem.ItemData> items = new List<MilestoneTimelineItem.ItemData>();

        bool thresholdWasMet = false;

        EB.Sparx.EventsEvent.MilestoneInfo mInfo = CurrentEvent.Milestones;
        EB.Sparx.EventsEvent.MilestoneInfo.Milestone[] milestoneArray = mInfo.Milestones.ToArray();
        // Sorted with the milestone type's own comparison. The scan below stops at the first
        // milestone above the score, so it expects ascending points.
        Array.Sort(milestoneArray);

        Debug.Log("MilestoneInfo: group: " + mInfo.Group + " num: " + milestoneArray.Length);

        //need to add padding items if number of milestones is small
        int numExtraItems = _milestoneTimelineItemsLimit - milestoneArray.Length;
        // With fewer than four milestones, blank items come first so the real ones sit at the
        // right end; e.g. two milestones get two blanks. With four or more, numExtraItems is zero
        // or negative and nothing is added.
        for (int i = 0; i < numExtraItems; i++)
        {
            items.Add(new MilestoneTimelineItem.ItemData(0, thresholdWasMet, false, new List<EB.Sparx.RedeemerItem>()));
        }

        for (int i = 0; i < milestoneArray.Length; i++)
        {
            // maximum and milestoneStartIndex end at the highest milestone at or below the score,
            // and milestoneFullIndex at the first one above it. Example: points 100, 250, 500,
            // 1000, 2000 with score 300 give maximum 250, start 1 and full index 2.
            if (milestoneArray[i].Points <= score)
            {
                maximum = milestoneArray[i].Points;
                milestoneStartIndex = i;
            }
            else
            {
                milestoneFullIndex = i;
                break;
            }
        }

        bool scrollToEnd = false;

        // Keeps the window from running past the end. With five milestones and start 3, the start
        // moves to 1 and scrollToEnd is set. With fewer than four milestones the bound is
        // negative, and the Max below brings the start back to 0.
        if (milestoneStartIndex > milestoneArray.Length - _milestoneTimelineItemsLimit)
        {
            milestoneStartIndex = milestoneArray.Length - _milestoneTimelineItemsLimit;
            scrollToEnd = true;
        }

        milestoneStartIndex = Mathf.Max(milestoneStartIndex, 0);

        // Exclusive end of the regular slots, three past the start, which leaves the fourth slot
        // for the final prize. In the five-milestone example with start 1, indices 1 to 3 fill
        // those slots.
        int milestoneEndIndex = milestoneStartIndex + _milestoneTimelineItemsLimit - 1;

        int i1;
        for (i1 = milestoneStartIndex; i1 < milestoneEndIndex && i1 < milestoneArray.Length; i1++)
        {
            Debug.Log("milestoneIndex: " + i1 + " milestoneArray: " + milestoneArray.Length);
            EB.Sparx.EventsEvent.MilestoneInfo.Milestone milestone = milestoneArray[i1];
            MilestoneTimelineItem.ItemData itemData = new MilestoneTimelineItem.ItemData(
                milestone.Points,
                milestone.Points <= score,
                false,
                milestone.Prizes);
            items.Add(itemData);
        }

        //manually add a last prize item
        if (i1 < milestoneArray.Length && milestoneArray.Length > 0)
        {
            EB.Sparx.EventsEvent.MilestoneInfo.Milestone milestone = milestoneArray[milestoneArray.Length - 1];
            MilestoneTimelineItem.ItemData itemData = new MilestoneTimelineItem.ItemData(
                milestone.Points,
                milestone.Points <= score,
                true,
                milestone.Prizes);
            items.Add(itemData);
        }

        // From here the variable holds the points of the first unreached milestone, not an index,
        // and 0 when the score reaches every milestone. In the example above it becomes 500.
        milestoneFullIndex = (milestoneFullIndex >= 0) ? milestoneArray[milestoneFullIndex].Points : 0;

        // The minimum is always 0. The maximum is the points of the highest milestone reached, or
        // 0 when none is reached.
        _milestoneTimeline.SetupTimeline(
            minimum,
            maximum,
            score,
            milestoneFullIndex,
            items,
            scrollToEnd,
            EB.SafeAction.Wrap(this, UpdateMilestoneStatus),
            true);
    }

    /// <summary>
    /// Claims each milestone that is not marked CLAIMED and has a claim URL, and opens one popup
    /// with all their prizes once every claim succeeds. It returns true when claims were started or
    /// a batch is already in flight, and false when there is no event or nothing to claim. On
    /// false, DisplaySecondaryReward falls back to prize boxes.
    /// </summary>
    bool DisplaySecondaryRewardFromEventsManager()
    {
        if (null == CurrentEvent)
        {
            return false;
        }

        //we've already displayed this once, bail
        if (_milestonesToClaim > -1)
        {
            return true;
        }

        EB.Sparx.EventsEvent.MilestoneInfo mInfo = CurrentEvent.Milestones;

        List<EB.Sparx.EventsEvent.MilestoneInfo.Milestone> milestonesThatCanBeClaimed =
            new List<EB.Sparx.EventsEvent.MilestoneInfo.Milestone>();

        foreach (EB.Sparx.EventsEvent.MilestoneInfo.Milestone milestone in mInfo.Milestones)
        {
            Debug.Log("SetupSecondaryReward: Milestone: " + milestone);

            if (EB.Sparx.EventsEvent.MilestoneInfo.Milestone.MilestoneStatus.CLAIMED != milestone.Status &&
                !string.IsNullOrEmpty(milestone.ClaimUrl))
            {
                milestonesThatCanBeClaimed.Add(milestone);
            }
        }

        Debug.Log("milestonesThatCanBeClaimed.Count: " + milestonesThatCanBeClaimed.Count);

        if (0 == milestonesThatCanBeClaimed.Count)
        {
            return false;
        }

        List<EB.Sparx.RedeemerItem> redeemers = new List<EB.Sparx.RedeemerItem>();

        // The counter is set before any call is made, so a callback that runs at once still
        // decrements from the full count.
        _milestonesToClaim = milestonesThatCanBeClaimed.Count;

        int numMilestonesAdded = 0;

        for (int i = 0; i < milestonesThatCanBeClaimed.Count; i++)
        {
            EB.Sparx.EventsEvent.MilestoneInfo.Milestone milestone = milestonesThatCanBeClaimed[i];

            Debug.Log("about to call EventsManager.ClaimMilestone: " + milestone);

            // Each callback decrements _milestonesToClaim whether or not the claim succeeded.
            // Prizes are collected only on success.
            EB.Sparx.Hub.Instance.EventsManager.ClaimMilestone(
                milestone,
                (success) =>
            {
                Debug.Log("EventsManager.ClaimMilestone callback: " + success + " i: " + i + " milestonesThatCanBeClaimed.Count: " + milestonesThatCanBeClaimed.Count);

                _milestonesToClaim--;

                if (success)
                {
                    redeemers.AddRange(milestone.Prizes);
                    numMilestonesAdded++;
                }
                else
                {
                    Debug.LogError("this will prevent the SecondaryReward Popup from appearing");
                }

                // Only successful claims raise this counter, so the popup happens only when every
                // claimable milestone succeeds.
                if (numMilestonesAdded == milestonesThatCanBeClaimed.Count)
                {
                    Debug.Log("last iteration: redeemers.Count: " + redeemers.Count);

                    // The popup opens only when the claimed milestones carried at least one prize.
                    if (redeemers.Count > 0)
                    {
                        List<List<EB.Sparx.RedeemerItem>> rewardsArray = new List<List<EB.Sparx.RedeemerItem>>();
                        rewardsArray.Add(redeemers);

                        WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
                        // Individual competitions use the Mission reward type, and every other
                        // competition type uses CrewMission.
                        SecondaryReward_Popup.RewardType rewardType =
                            (CurrentEvent.CompType == EB.Sparx.EventsEvent.CompetitionType.Individual) ?
                            SecondaryReward_Popup.RewardType.Mission : SecondaryReward_Popup.RewardType.CrewMission;
                        SecondaryReward_Popup.InitInfo mfw =
                            new SecondaryReward_Popup.InitInfo(rewardsArray, rewardType, string.Empty,
                                                               SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);
                        windowInitInfo.data = mfw;

                        Debug.Log("DisplaySecondaryRewardFromEventsManager: spawning SecondaryReward_Popup");

                        WindowManager.Instance.Open(
                            FastWindowLayer.Popup,
                            "SecondaryReward_Popup",
                            windowInitInfo
                        );

                        //Broadcast message to the badge, if open, to refresh.
                        WindowManager.Instance.BroadcastToWindows("togglebadge", CurrentEvent.CompType);
                    }

                    // Resetting to -1 after a fully successful batch lets a later Show or
                    // OnHasName start a new claim pass.
                    _milestonesToClaim = -1;
                }
                else if (0 == _milestonesToClaim)
                {
                    // The last callback of a batch with at least one failure brings the counter to
                    // 0. It is reset here, so no popup opens but a later call can claim again.
                    _milestonesToClaim = -1;
                }
            }
                );
        }

        // True means claims were started; their results arrive in the callbacks, after this
        // return.
        return true;
    }

    /// <summary>
    /// Fallback claim path. It gathers valid, unclaimed prize boxes whose From equals the event
    /// description's name, claims each one, and after the callback count reaches the number of
    /// matching boxes shows one popup with all their items. Unlike the events-manager path, it
    /// keeps no state between calls.
    /// </summary>
    void DisplaySecondaryRewardFromPrizesManager()
    {
        if (null == CurrentEvent)
        {
            return;
        }

        List<EB.Sparx.PrizeBox> boxes = EB.Sparx.Hub.Instance.PrizesManager.UnclaimedBoxes;

        List<EB.Sparx.PrizeBox> matchingBoxes = new List<EB.Sparx.PrizeBox>();

        //search for unclaimed milestone prize boxes
        for (int i = 0; i < boxes.Count; i++)
        {
            EB.Sparx.PrizeBox box = boxes[i];

            // Null or invalid boxes, claimed boxes and boxes from other sources are left out.
            if (null != box && box.IsValid &&
                !box.Claimed &&
                box.From == CurrentEvent.Description.Name)
            {
                Debug.Log("DisplaySecondaryRewardFromPrizesManager: box: " + box);
                matchingBoxes.Add(box);
            }
        }

        int boxCounter = 0;
        List<EB.Sparx.RedeemerItem> items = new List<EB.Sparx.RedeemerItem>();

        //claim each prize box individually
        for (int i = 0; i < matchingBoxes.Count; i++)
        {
            EB.Sparx.PrizeBox box = matchingBoxes[i];

            if (null != box)
            {
                // One ClaimBox request per matching box. Each callback adds to the shared items
                // list and boxCounter.
                EB.Sparx.Hub.Instance.PrizesManager.ClaimBox(
                    box.Id,
                    EB.SafeAction.Wrap(
                        this,
                        (List<EB.Sparx.Prize> p) =>
                        {
                            // The box's own item list is added, not the prizes passed to the
                            // callback.
                            items.AddRange(box.Items);

                            boxCounter++;

                            // The popup opens on the callback that brings boxCounter to the number
                            // of matching boxes, and only when items were gathered. With no
                            // matching boxes, no claims are made and nothing opens.
                            if (boxCounter == matchingBoxes.Count && items.Count > 0)
                            {
                                List<List<EB.Sparx.RedeemerItem>> rewardsArray = new List<List<EB.Sparx.RedeemerItem>>();
                                rewardsArray.Add(items);

                                WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
                                SecondaryReward_Popup.RewardType rewardType =
                                    (CurrentEvent.CompType == EB.Sparx.EventsEvent.CompetitionType.Individual) ?
                                    SecondaryReward_Popup.RewardType.Mission : SecondaryReward_Popup.RewardType.CrewMission;
                                SecondaryReward_Popup.InitInfo mfw =
                                    new SecondaryReward_Popup.InitInfo(rewardsArray, rewardType, string.Empty,
                                                                       SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);
                                windowInitInfo.data = mfw;

                                Debug.Log("DisplaySecondaryRewardFromPrizesManager: spawning SecondaryReward_Popup: boxCounter: " + boxCounter);

                                WindowManager.Instance.Open(
                                    FastWindowLayer.Popup,
                                    "SecondaryReward_Popup",
                                    windowInitInfo
                                );

                                //Broadcast message to the badge, if open, to refresh.
                                WindowManager.Instance.BroadcastToWindows("togglebadge", CurrentEvent.CompType);
                            }
                        }));
            }
        }
    }

    /// <summary>
    /// Prize boxes are tried only when the events-manager path returns false, so both paths never
    /// run in the same call.
    /// </summary>
    void DisplaySecondaryReward()
    {
        if (!DisplaySecondaryRewardFromEventsManager())
        {
            DisplaySecondaryRewardFromPrizesManager();
        }
    }

    /// <summary>
    /// Full redraw of the banner: it fetches the event again, rebuilds contributors, sets the timer
    /// flag, passes the event to RaceSelected, and fills labels, timeline and the start or
    /// eligibility area.
    /// </summary>
    void RefreshUi()
    {
        InitializeEvent();
        PostTopContributors();

        // The timer keeps updating only while the event is not complete.
        _shouldUpdateTimer = !IsCurrentEventComplete();

        // The freshly fetched event, which may be null, is wrapped as race event metadata with no
        // race data.
        RaceSelected(null, new Profile.RaceEventMetadata(CurrentEvent, null, null));

        if (null != _milestoneTimelineObj)
        {
            _milestoneTimelineObj.SetActive(null != CurrentEvent);
        }

        if (null == CurrentEvent)
        {
            // Without an event both labels show the non-participant key, and the timeline object
            // above is hidden.
            _milestonesPointsLabel.text = _noRankOrPointsString;
            _rankLabel.text = _noRankOrPointsString;
        }
        else
        {
            // With a report, the score and rank labels are filled and the timeline is rebuilt.
            // Without one, only the milestone status is refreshed, and it then reads as not
            // reached.
            if (CurrentEvent.Report != null)
            {
                _milestonesPointsLabel.text = EB.Localizer.FormatInteger(((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Score, true);

                // A rank of zero or below shows the non-participant key instead of a number.
                _rankLabel.text = ((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Rank > 0 ? EB.Localizer.FormatInteger(((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Rank, true) : _noRankOrPointsString;

                if (null != _endingLabel)
                {
                    _endingLabel.text = ReturnRankEnding(((EB.Sparx.EventsEvent.CompetitorRank)CurrentEvent.Report).Rank);
                }

                UpdateTimeline();
            }
            else
            {
                UpdateMilestoneStatus();
            }

            bool isPending = IsCurrentEventPending();
            bool isComplete = false;

            if (!isPending)
            {
                // Completion is checked only for events that are not pending.
                isComplete = IsCurrentEventComplete();
            }

            // Defaults for a running event: timer area shown and start label hidden. The pending
            // branch shows the start label again.
            _timerAndDescObj.SetActive(true);
            _eventStartsInObj.SetActive(false);

            if (isPending)
            {
                System.DateTime now = EB.Time.FromPosixTime(EB.Time.Now);
                System.DateTime start = EB.Time.FromPosixTime(CurrentEvent.Start);

                System.TimeSpan ts = start - now;
                // Whole days until start, plus one. Example: a start 30 hours away gives ts.Days
                // 1, days 2 and the plural key.
                int days = ts.Days + 1;

                System.DateTime nowDT = System.DateTime.Now;

                System.DateTime startDT = nowDT + ts;
                string dayString = string.Empty;

                // Example: a start 10 hours away gives ts.Days 0. If it is still the same local
                // calendar day, the 'today' key is used. If local midnight lies in between, days
                // is 1 and the singular key is used.
                if (startDT.Day == nowDT.Day && ts.Days < 1)
                {
                    dayString = "ID_UI_TAG_MULTIPLIER_EVENT_STARTS_TODAY";
                }
                else if (days == 1)
                {
                    dayString = EB.Localizer.Format("ID_UI_TAG_MULTIPLIER_EVENT_STARTS_IN_DAY", days);
                }
                else
                {
                    dayString = EB.Localizer.Format("ID_UI_TAG_MULTIPLIER_EVENT_STARTS_IN_DAYS", days);
                }

                _eventStartInLabel.text = dayString;
                _eventStartsInObj.SetActive(true);
            }
            else if (isComplete)
            {
                _eventStartInLabel.text = string.Empty;
            }
            else
            {
                // Running event: the timer is updated, then eligibility is checked.
                UpdateTimer();

                // Eligibility is checked only when the player has a current alliance and the event
                // is a TagMultiplierEvent.
                if (EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance != null)
                {
                    EB.Sparx.TagMultiplierEvent hardCodedEvent = CurrentEvent as EB.Sparx.TagMultiplierEvent;

                    if (hardCodedEvent != null)
                    {
                        bool isEligible = hardCodedEvent.IsPlayerEligible();

                        if (null != _userIneligible)
                        {
                            // The ineligible label is shown only for ineligible players. It shows
                            // the date by which the player had to have joined, in the current
                            // culture's short date form.
                            _userIneligible.SetActive(!isEligible);

                            if (!isEligible)
                            {
                                System.DateTime jd = EB.Time.FromPosixTime(CurrentEvent.AllianceMembershipJoinedByTime);
                                string jda = jd.ToShortDateString();
                                _userIneligibleLabel.text = EB.Localizer.Format("ID_UI_CREW_INSUFFICIENT_TIME_JOINED_DESCRIPTION", jda);
                            }
                        }
                        else
                        {
                            // With no ineligible label in the hierarchy, an ineligible player is
                            // only logged.
                            if (!isEligible)
                            {
                                Debug.LogError(
                                    "player is not eligible to participate: player joined after required datetime: " +
                                    EB.Time.FromPosixTime(CurrentEvent.AllianceMembershipJoinedByTime));
                            }
                        }
                    }
                }
            }

            // Runs for every non-null event, whether pending, complete or running.
            SetTimerLabel();
        }
    }

    /// <summary>
    /// Returns an empty string for every rank, so RefreshUi leaves the ending label blank.
    /// </summary>
    string ReturnRankEnding(int num)
    {
        return string.Empty;
    }

    /// <summary>
    /// After the base Show, the current event is passed again as the selection. Reward claims are
    /// attempted only once the player no longer has the default user name. The milestone-complete
    /// overlay is hidden on each Show.
    /// </summary>
    public override void Show()
    {
        base.Show();

        RaceSelected(null, new Profile.RaceEventMetadata(CurrentEvent, null, null));

        // With the default name, claims are left to OnHasName below.
        if (!Setup.Instance.IsDefaultUserName)
        {
            DisplaySecondaryReward();
        }

        if (null != _milestoneCompleteContainer)
        {
            NGUITools.SetActive(_milestoneCompleteContainer, false);
        }
    }

    /// <summary>
    /// Runs the claim attempt once a name is set. The _milestonesToClaim guard keeps this from
    /// starting a second batch while one from Show is in flight.
    /// </summary>
    protected override void OnHasName()
    {
        base.OnHasName();
        DisplaySecondaryReward();
    }

    void OnDisable()
    {
        Debug.Log("RaceSelect_TagMultiplier.OnDisable(): Variant: " + Variant + " this.GetInstanceID(): " +
                  this.GetInstanceID());
    }

    /// <summary>
    /// RefreshUi runs on each enable after Init, so returning to the banner redraws it with the
    /// current event.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("RaceSelect_TagMultiplier.OnEnable(): Variant: " + Variant + " this.GetInstanceID(): " +
                  this.GetInstanceID());

        if (!_initialized)
        {
            return;
        }

        RefreshUi();
    }

    /// <summary>
    /// Serves as the timeline's callback and as the no-report path of RefreshUi. It expects
    /// CurrentEvent to be non-null. Milestones count as reached only when the timeline is complete
    /// and a report exists. That flag drives the overlay and the rewards label key.
    /// </summary>
    void UpdateMilestoneStatus()
    {
        if (null == _milestoneTimeline)
        {
            return;
        }

        bool milestoneReached = _milestoneTimeline.IsComplete() && null != CurrentEvent.Report;

        _milestoneTimeline.SetComplete(milestoneReached);

        if (null != _milestoneCompleteContainer)
        {
            NGUITools.SetActive(_milestoneCompleteContainer, milestoneReached);
        }

        if (null != _milestoneRewardsLabel)
        {
            _milestoneRewardsLabel.text = milestoneReached ? "ID_UI_TAG_MULTIPLIER_PRIZES" : "ID_UI_RACE_SELECT_MILESTONE_REWARDS";
        }
    }

    /// <summary>
    /// Visibility here depends only on whether an event exists. The timeline, timer area, start
    /// label, bottom area, rewards label and icon label show with an event, and the no-event
    /// container shows without one.
    /// </summary>
    protected override void SetEventState(EB.Sparx.EventsEvent.EventState state)
    {
        bool isActive = null != CurrentEvent;

        if (null != _milestoneTimeline)
        {
            NGUITools.SetActive(_milestoneTimeline.gameObject, isActive);
        }

        if (null != _timerAndDescObj)
        {
            _timerAndDescObj.SetActive(isActive);
        }

        if (null != _eventStartInLabel)
        {
            _eventStartsInObj.SetActive(isActive);
        }

        if (null != _noEventContainer)
        {
            NGUITools.SetActive(_noEventContainer, !isActive);
        }

        if (null != _bottomContainer)
        {
            NGUITools.SetActive(_bottomContainer, isActive);
        }

        if (null != _milestoneRewardsLabel)
        {
            NGUITools.SetActive(_milestoneRewardsLabel.gameObject, isActive);
        }

        if (null != _milestoneIconLabel)
        {
            NGUITools.SetActive(_milestoneIconLabel, isActive);
        }
    }

    /// <summary>
    /// When the timer ends, the whole banner is redrawn, so a pending event switches to its running
    /// state and a running one to its completed state.
    /// </summary>
    protected override void OnTimerComplete()
    {
        base.OnTimerComplete();
        RefreshUi();
    }
}
