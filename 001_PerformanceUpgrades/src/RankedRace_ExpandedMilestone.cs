/*
 * Fills a DynamicScrollView with ranked-race milestone rows and binds each pooled row to its data.
 * Init records the highest completed level and builds the item list before initializing the view,
 * then calls the optional onComplete once the view's initialize callback runs. The list always
 * starts with one elite entry, followed by one entry per distinct level among the eligible "rp"
 * milestones, with redeemers that share a level merged into one entry. Each row's state and
 * completed flag come from comparing its level with the stored highest completed level.
 */
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class RankedRace_ExpandedMilestone : MonoBehaviour
{
    private DynamicScrollView _dynamicScrollView;
    /// <summary>
    /// Highest completed level passed to Init. GenerateMilestoneData uses it to pick each row's
    /// state.
    /// </summary>
    private int _maxCompletedLevel;

    public void Init(int maxCompletedLevel, EB.Action onComplete = null)
    {
        _maxCompletedLevel = maxCompletedLevel;

        // default states
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);

        // generate item data
        GenerateMilestoneData();

        // setup data for scroll view
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        // The item data and the assignment callback are both set before Initialize, which needs
        // them to populate rows.
        _dynamicScrollView.Initialize(EB.SafeAction.Wrap(this, () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }));
    }

    private void GenerateMilestoneData()
    {
        List<RankedRace_MilestoneItem.ItemData> milestonesData = new List<RankedRace_MilestoneItem.ItemData>();

        LevelMilestoneStatus milestoneStatus = Hub.Instance.LevelRewardsManager.MilestoneStatus;
        List<LevelMilestone> milestones = milestoneStatus.milestones;

        // insert Elite icon first
        bool isElite = RankedRacesManager.Instance.IsElite();
        // The elite entry has level 0, count 0 and no redeemer, so its redeemer list is empty. Its
        // completed flag is whether the player is elite.
        RankedRace_MilestoneItem.ItemData eliteData = new RankedRace_MilestoneItem.ItemData(0, 0, isElite, RankedRace_MilestoneItem.MilestoneState.ELITE, null, 0);
        milestonesData.Add(eliteData);

        Dictionary<int, RankedRace_MilestoneItem.ItemData> tmp = new Dictionary<int, RankedRace_MilestoneItem.ItemData>();
        // Walking backwards means the first milestone seen for a level creates that level's entry
        // with index i, the highest index for that level. Later ones with the same level only add
        // their redeemer.
        for (int i = milestones.Count - 1; i >= 0; i--)
        {
            var milestone = milestones[i];
            // Only "rp" milestones that have a redeemer whose Data does not contain "title" become
            // rows.
            if (milestone.category == "rp" && milestone.redeemer != null && !milestone.redeemer.Data.Contains("title"))
            {
                //set state
                RankedRace_MilestoneItem.MilestoneState state;
                // With _maxCompletedLevel 5, level 5 is CURRENT, level 3 is COMPLETE and level 7
                // is UPCOMING.
                if (milestone.level == _maxCompletedLevel)
                {
                    state = RankedRace_MilestoneItem.MilestoneState.CURRENT;
                }
                else if (milestone.level < _maxCompletedLevel)
                {
                    state = RankedRace_MilestoneItem.MilestoneState.COMPLETE;
                }
                else
                {
                    state = RankedRace_MilestoneItem.MilestoneState.UPCOMING;
                }


                if (tmp.ContainsKey(milestone.level))
                {
                    tmp[milestone.level].redeemers.Add(milestone.redeemer);
                }
                else
                {
                    // Set complete to true if player is elite
                    bool complete = isElite || milestone.level < _maxCompletedLevel;

                    // The count is the quantity of the first redeemer seen for the level, and it
                    // is not summed when redeemers are merged.
                    RankedRace_MilestoneItem.ItemData data = new RankedRace_MilestoneItem.ItemData(milestone.level, (int)milestone.redeemer.Quantity, complete, state, milestone.redeemer, i);
                    tmp[milestone.level] = data;
                }
            }
        }
        // Each distinct level adds one entry after the elite entry.
        foreach (KeyValuePair<int, RankedRace_MilestoneItem.ItemData> kv in tmp)
        {
            milestonesData.Add(kv.Value);
        }

        _dynamicScrollView.itemData = milestonesData;
    }

    private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
    {
        RankedRace_MilestoneItem listItem = EB.Util.FindComponent<RankedRace_MilestoneItem>(item.gameObject);
        RankedRace_MilestoneItem.ItemData itemData = item.data as RankedRace_MilestoneItem.ItemData;
        listItem.SetData(itemData);
    }
}
