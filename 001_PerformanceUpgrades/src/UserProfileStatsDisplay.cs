/*
 * Shows a profile's race statistics in two sections, an overview and a detail view, and switches
 * between them when the banner is tapped. SetData reads the stats into labels and win-ratio
 * widgets, builds the rows for a dynamic scroll view and hooks the banner click. The scroll view
 * then calls HandleDataAssignment for each pooled row object, which finds the row's UserStatItem
 * through a cache that is rebuilt on every SetData. StatsBannerClickHandler flips _statsExpanded
 * and animates between the sections, while _transitioning makes it ignore taps.
 */
using EB;
using EB.Sparx;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserProfileStatsDisplay : MonoBehaviour
{
    /// <summary>
    /// Persists across SetData calls. SetData reapplies it to the detail section's visibility after
    /// filling the labels.
    /// </summary>
    private bool _statsExpanded;
    private UserProfile _profile;
    private UnityEngine.GameObject _statsContainerOverview;
    private UnityEngine.GameObject _statsContainerDetail;
    private UnityEngine.GameObject _statsBannerExpand;
    private UnityEngine.GameObject _statsBannerShrink;
    private UITransition _transition;
    /// <summary>
    /// True while a show or hide transition runs, so banner taps are ignored. SetData clears it.
    /// </summary>
    private bool _transitioning;
    private UIPanel _statsDynamicScrollViewPanel;
    private DynamicScrollView _statsDynamicScrollView;
    /// <summary>
    /// Maps pooled row objects to their UserStatItem, so the component search runs once per object.
    /// </summary>
    private Dictionary<UnityEngine.GameObject, UserStatItem> _cache;
    private const string kStatsExpandTransition = "DetailStats-Show";
    private const string kStatsHideTransition = "DetailStats-Hide";

    /// <summary>
    /// The scroll view and its UIPanel are both found on the StatsDetailDynamicScrollView object
    /// inside the detail section.
    /// </summary>
    private void Awake()
    {
        this._statsContainerOverview = EB.Util.GetObjectExactMatch(base.gameObject, "StatsOverviewSection");
        this._statsContainerDetail = EB.Util.GetObjectExactMatch(base.gameObject, "StatsDetailSection");
        this._statsBannerExpand = EB.Util.GetObjectExactMatch(base.gameObject, "StatsExpandContainer");
        this._statsBannerShrink = EB.Util.GetObjectExactMatch(base.gameObject, "StatsShrinkContainer");
        UnityEngine.GameObject gameObject = EB.Util.GetObjectExactMatch(this._statsContainerDetail, "StatsDetailDynamicScrollView");
        this._statsDynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);
        this._statsDynamicScrollViewPanel = EB.Util.FindComponent<UIPanel>(gameObject);
        this._transition = EB.Util.FindComponent<UITransition>(base.gameObject);
    }

    /// <summary>
    /// A null or invalid profile logs an error and deactivates the whole display.
    /// </summary>
    public void SetData(UserProfile profile)
    {
        if ((profile != null) && profile.IsValid())
        {
            this._transitioning = false;
            // Both sections are active while they are filled; the detail section is set back to
            // match _statsExpanded later in this method.
            NGUITools.SetActive(this._statsContainerDetail, true);
            NGUITools.SetActive(this._statsContainerOverview, true);
            this._profile = profile;
            float sixtyFootTime = profile.GetFloatStat("dst", 0f);
            float reactionTime = profile.GetFloatStat("lrt", 0f);
            float imperialSprintTime = profile.GetFloatStat("sti", 0f);
            float metricSprintTime = profile.GetFloatStat("stm", 0f);
            int rankedLosses = profile.GetIntStat("rls", 0);
            int rankedWins = profile.GetIntStat("rwn", 0);
            // Totals are the sum of wins and losses. Example: 7 ranked wins and 3 ranked losses
            // give a ranked total of 10, shown through the max-value format beside the 7.
            int rankedTotal = rankedLosses + rankedWins;
            int totalWins = profile.GetIntStat("twn", 0);
            int totalLosses = profile.GetIntStat("tls", 0);
            int totalRaces = totalWins + totalLosses;
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "LaunchReactionTimeLabel", EB.Localizer.FormatMilliSecondsTime(reactionTime, true), true);
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "60ftTimeLabel", EB.Localizer.FormatMilliSecondsTime(sixtyFootTime, true), true);
            // The sprint row follows the unit option: imperial uses the "sti" stat with the
            // zero-sixty text key, and metric uses the "stm" stat with the zero-hundred key.
            if (EB.Options.UseImperial)
            {
                EB.UIUtils.SetLabelContents(this._statsContainerOverview, "060TextLabel", "ID_UI_PROFILE_ZERO_SIXTY", true);
                EB.UIUtils.SetLabelContents(this._statsContainerOverview, "060TimeLabel", EB.Localizer.FormatMilliSecondsTime(imperialSprintTime, true), true);
            }
            else
            {
                EB.UIUtils.SetLabelContents(this._statsContainerOverview, "060TextLabel", "ID_UI_PROFILE_ZERO_HUNDRED", true);
                EB.UIUtils.SetLabelContents(this._statsContainerOverview, "060TimeLabel", EB.Localizer.FormatMilliSecondsTime(metricSprintTime, true), true);
            }
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "TotalRaceWinLabel", totalWins, true);
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "TotalRaceTotalLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", new object[] { totalRaces }), true);
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "RankedRaceWinLabel", rankedWins, true);
            EB.UIUtils.SetLabelContents(this._statsContainerOverview, "RankedRaceTotalLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", new object[] { rankedTotal }), true);
            // One variable holds each of the three win-ratio widgets in turn. The overview and
            // TotalWinRatio widgets get all races, and RankedWinRatio gets only ranked races, for
            // example (7, 10) with the numbers above.
            WinRatioWidget widget = EB.Util.FindComponent<WinRatioWidget>(this._statsContainerOverview);
            widget.SetData(totalWins, totalRaces);
            GameObject target = EB.Util.GetObjectExactMatch(this._statsContainerDetail, "TotalWinRatio");
            widget = EB.Util.FindComponent<WinRatioWidget>(target);
            widget.SetData(totalWins, totalRaces);
            target = EB.Util.GetObjectExactMatch(this._statsContainerDetail, "RankedWinRatio");
            widget = EB.Util.FindComponent<WinRatioWidget>(target);
            widget.SetData(rankedWins, rankedTotal);
            // The level comes from levelRewards for "rp", or is 1 when the profile has no level
            // rewards.
            int level = (profile.levelRewards != null) ? profile.levelRewards.GetLevel("rp") : 1;
            EB.UIUtils.SetLabelContents(this._statsContainerDetail, "NormalRankLabel", level, true);
            EB.UIUtils.SetLabelContents(this._statsContainerDetail, "OwnedCountLabel", profile.GetIntStat("car", 0), true);
            EB.UIUtils.SetLabelContents(this._statsContainerDetail, "OwnedMaxLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", new object[] { profile.resources.GetAmount("maxcars") }), true);
            EB.UIUtils.SetLabelContents(this._statsContainerDetail, "SalvagedAmountLabel", profile.GetIntStat("sal", 0), true);
            NGUITools.SetActive(this._statsContainerDetail, !this._statsExpanded ? false : true);
            // A new cache on every SetData drops the row lookups from earlier fills before the
            // scroll view is initialized with the new rows and callback.
            this._cache = new Dictionary<UnityEngine.GameObject, UserStatItem>();
            this._statsDynamicScrollView.itemData = this.GetItemData();
            this._statsDynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, new EB.Action<GameObjectItemPool.Item>(this.HandleDataAssignment));
            this._statsDynamicScrollView.Initialize(null);
            UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "StatsBannerInputHandler");
            BoxCollider collider = EB.Util.FindComponent<BoxCollider>(objectExactMatch);
            UnityEngine.GameObject gameObject = collider.gameObject;
            // A banner tap plays the transition sound with RESTART mode, then toggles the
            // sections.
            UIEventListener.Get(gameObject).onClick += delegate (UnityEngine.GameObject go) {
                UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.RESTART);
                this.StatsBannerClickHandler();
            };
        }
        else
        {
            EB.Debug.LogError("No profile passed in!", new object[0]);
            NGUITools.SetActive(base.gameObject, false);
        }
    }

    /// <summary>
    /// Builds two rows, races played (wins plus losses) and races won, with values as strings.
    /// Example: "twn" 4 and "tls" 6 give the values "10" and "4".
    /// </summary>
    private List<UserStatItem.ItemData> GetItemData()
    {
        List<UserStatItem.ItemData> list = new List<UserStatItem.ItemData>();
        int totalWins = this._profile.GetIntStat("twn", 0);
        int totalLosses = this._profile.GetIntStat("tls", 0);
        int totalRaces = totalWins + totalLosses;
        list.Add(new UserStatItem.ItemData("ID_UI_STATS_RACES_PLAYED", totalRaces.ToString()));
        list.Add(new UserStatItem.ItemData("ID_UI_STATS_RACES_WON", totalWins.ToString()));
        return list;
    }

    /// <summary>
    /// The scroll view calls this for each pooled row it fills. A row object seen before reuses its
    /// cached UserStatItem. The as-cast passes null to SetData when the row data is not a
    /// UserStatItem.ItemData.
    /// </summary>
    private void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        UserStatItem statItem = null;
        if (this._cache.ContainsKey(item.gameObject))
        {
            statItem = this._cache[item.gameObject];
        }
        else
        {
            statItem = EB.Util.FindComponent<UserStatItem>(item.gameObject);
            this._cache[item.gameObject] = statItem;
        }
        UserStatItem.ItemData data = item.data as UserStatItem.ItemData;
        statItem.SetData(data);
        // After each row's labels change, the scroll view's panel is flagged for a single-frame
        // update.
        this._statsDynamicScrollViewPanel.singleFrameUpdate = true;
    }

    /// <summary>
    /// Example: when collapsed and idle, a tap marks the view expanded, shows the shrink banner and
    /// plays DetailStats-Show with both sections active. When the transition finishes, only the
    /// detail section stays active and taps are accepted again.
    /// </summary>
    private void StatsBannerClickHandler()
    {
        if (!this._transitioning)
        {
            this._transitioning = true;
            this._statsExpanded = !this._statsExpanded;
            NGUITools.SetActive(this._statsBannerExpand, !this._statsExpanded);
            NGUITools.SetActive(this._statsBannerShrink, this._statsExpanded);
            NGUITools.SetActive(this._statsContainerDetail, true);
            NGUITools.SetActive(this._statsContainerOverview, true);
            string transitionName = !this._statsExpanded ? "DetailStats-Hide" : "DetailStats-Show";
            this._transition.PlayTransitionByName(transitionName, EB.SafeAction.Wrap(this, () => {
                NGUITools.SetActive(this._statsContainerDetail, this._statsExpanded);
                NGUITools.SetActive(this._statsContainerOverview, !this._statsExpanded);
                this._transitioning = false;
            }), false);
        }
    }
}
