/*
 * Prepares the top-contenders scroll view. Init hides the "NoContendersLabel" found under the
 * parent, keeps the onComplete callback, finds the scroll view and starts the
 * GenerateLeaderboardData coroutine. HandleScrollViewDataAssignment passes each pooled row its
 * leaderboard data.
 */
using UnityEngine;
using EB.Sparx;

public partial class RankedRace_ExpandedTopContenders : MonoBehaviour 
{
	private DynamicScrollView _dynamicScrollView;
    private GameObject _statusLabel;
    private EB.Action _onComplete;

    public void Init(EB.Action onComplete=null) 
	{
        _statusLabel = EB.Util.GetObjectExactMatch(transform.parent.gameObject, "NoContendersLabel");
        // The label may be absent from the parent, so it is only hidden when found.
        if (_statusLabel != null)
        {
            _statusLabel.SetActive(false);
        }
        _onComplete = onComplete;
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);
        StartCoroutine(GenerateLeaderboardData());
	}

	private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
        RankedRace_LeaderboardItem listItem = EB.Util.FindComponent<RankedRace_LeaderboardItem>(item.gameObject);
        // The as cast yields null when the item's data is of another type.
        RankedRace_LeaderboardItem.ItemData itemData = item.data as RankedRace_LeaderboardItem.ItemData;
        listItem.SetData(itemData);
	} 
}
