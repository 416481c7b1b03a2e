/*
 * Builds the milestone list for a tag multiplier event and hands it to a DynamicScrollView. Init
 * stores the event, fills the view's itemData through GenerateMilestoneData and registers
 * HandleScrollViewDataAssignment, then initializes the view, which binds each pooled item to one
 * milestone entry.
 */
using System;
using System.Collections.Generic;

using EB.Sparx;


using UnityEngine;

public class TagMultiplier_ExpandedMilestone : MonoBehaviour
{
	#region Private Attributes

	private DynamicScrollView _dynamicScrollView;
    private int _maxCompletedLevel = 0;
    private EventsEvent _tagMultiplierEvent = null;

    #endregion // Private Attributes

    #region Public Methods

    public void Init(int maxCompletedLevel, EventsEvent tagMultiplierEvent)
    {
		_tagMultiplierEvent = tagMultiplierEvent;
        _maxCompletedLevel = maxCompletedLevel;
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);

        GenerateMilestoneData();

        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize(null);
    }

	#endregion // Public Methods

	#region Private Methods

    /// <summary>
    /// Returns without setting itemData when no event was given.
    /// </summary>
    private void GenerateMilestoneData()
    {
		if(_tagMultiplierEvent == null)
			return;

        List<RankedRace_MilestoneItem.ItemData> milestoneData = new List<RankedRace_MilestoneItem.ItemData>();
        Dictionary<int, RankedRace_MilestoneItem.ItemData> tmpDict = new Dictionary<int, RankedRace_MilestoneItem.ItemData>();
        bool complete = false;
        RankedRace_MilestoneItem.MilestoneState milestoneState = RankedRace_MilestoneItem.MilestoneState.UPCOMING;

        EventsEvent.MilestoneInfo milestoneInfo = _tagMultiplierEvent.Milestones;
		// Copied to an array, sorted by the Milestone type's own comparison and then reversed; the
		// i + 1 used below is the position in this reversed order.
		EventsEvent.MilestoneInfo.Milestone[] sortedMilestones = milestoneInfo.Milestones.ToArray();
        Array.Sort(sortedMilestones);
        Array.Reverse(sortedMilestones);

        EB.Debug.Log("MilestoneInfo: group: " + milestoneInfo.Group + " num: " + sortedMilestones.Length);
        for (int i = 0; i < sortedMilestones.Length; ++i)
        {
			EventsEvent.MilestoneInfo.Milestone m = sortedMilestones[i];
            // Example with a score of 150: a 100-point milestone is COMPLETE, a 150-point one is
            // CURRENT and a 200-point one is UPCOMING. With no report neither variable changes, so
            // every entry keeps complete = false and UPCOMING.
            if (_tagMultiplierEvent.Report != null)
            {
                if (_tagMultiplierEvent.Report.Score >= m.Points)
                {
                    complete = true;
                    if (_tagMultiplierEvent.Report.Score > m.Points)
                    {
                        milestoneState = RankedRace_MilestoneItem.MilestoneState.COMPLETE;
                    }
                    else
                    {
                        milestoneState = RankedRace_MilestoneItem.MilestoneState.CURRENT;
                    }
                }
                else
                {
                    complete = false;
                    milestoneState = RankedRace_MilestoneItem.MilestoneState.UPCOMING;
                }
            }

            EB.Debug.Log("milestone: " + m + " complete: " + complete + " state: " + milestoneState);
            /// due to how the server backend multiplies the number of actual prizes depending on the current cycle,
            /// multiple events can exist per level. don't show duplicates. just extend the list of redeemers.
            if (tmpDict.ContainsKey(m.Points))
            {
                tmpDict[m.Points].redeemers.AddRange(m.Prizes);
            }
            else
            {
                // The first milestone seen for a Points value sets the level number and prize
                // count; later ones with the same Points only append prizes.
                RankedRace_MilestoneItem.ItemData data = new RankedRace_MilestoneItem.ItemData(m.Points, m.Prizes.Count, complete, milestoneState, null, i + 1);
                data.redeemers.AddRange(m.Prizes);
                tmpDict[m.Points] = data;
            }
        }
        foreach (var data in tmpDict)
        {
            milestoneData.Add(data.Value);
        }

        _dynamicScrollView.itemData = milestoneData;
    }
    /// <summary>
    /// Called for each pooled item. It binds the entry to the shared RankedRace milestone view,
    /// then hides IconRank and shows IconPoints, touching each only if it exists.
    /// </summary>
    private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
    {
        RankedRace_MilestoneItem milestone = EB.Util.FindComponent<RankedRace_MilestoneItem>(item.gameObject);
        RankedRace_MilestoneItem.ItemData data = item.data as RankedRace_MilestoneItem.ItemData;
        EB.Debug.Log("HandleScrollViewDataAssignment: data: " + data.level + " redeemer: " + data.redeemers[0]);
        milestone.SetData(data);
        GameObject go = EB.Util.GetObjectExactMatch(item.gameObject, "IconRank");
        if (go != null)
        {
            NGUITools.SetActive(go, false);
        }
        go = EB.Util.GetObjectExactMatch(item.gameObject, "IconPoints");
        if (go != null)
        {
            NGUITools.SetActive(go, true);
        }
    }

    #endregion // Private Methods
}
