/*
 * Shows a popup listing reward prizes for each rank bracket of a crew battle event. SetupWindow
 * wires the close button and fills the title and description from InitInfo. It then splits each
 * bracket's filtered prizes into rows of four and hands the rows to a DynamicScrollView.
 * HandleScrollViewDataAssignment passes each pooled item its row, or shows the no-rewards label
 * when the item has no reward component.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using EB;
using EB.Sparx;
using FF7;
using Debug = EB.Debug;

public class CrewBattleReward_OverPopup : Window
{
	#region Constants
	private const int _maxNumCrewsInEvent = 20;
	private const int _numRewardsPerRow = 4;

	#endregion

	#region Public classes
    /// <summary>
    /// Carries the ranked ranges and localization keys chosen by the leaderboard popup. A null or
    /// empty description leaves the description label untouched.
    /// </summary>
    public class InitInfo : WindowManager.WindowInitInfo
	{
    	public string Title;
		public string Description;
		public EventsEvent.RankedRangesInfo RankedRangesInfo;

		public InitInfo(EventsEvent.RankedRangesInfo rankedRanges, string title, string description = null)
        {
            RankedRangesInfo = rankedRanges;
			Title = title;
			Description = description;
		}
    }

	#endregion

	#region Private variables
	private InitInfo                        _initInfo;

	private GameObject                      _dynamicScrollViewObj;
	#endregion
	
	protected override void SetupWindow()
	{
		GameObject closeButton   = Util.GetObjectExactMatch(gameObject, "CloseButton");
		GameObject inputHandler  = Util.GetObjectExactMatch(closeButton, "InputHandler");
		
		// Assigns with "=", replacing any click handler already on the input handler.
		UIEventListener.Get(inputHandler).onClick = (go) =>
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
			CloseWindow();
		};
		
		_initInfo = windowInfo.initData as InitInfo;
		
		UILabel titleLabel = Util.FindComponent<UILabel>(gameObject, "LabelTitle");
		if (titleLabel != null)
		{
			titleLabel.text = _initInfo.Title;
		}
		Debug.Log("_initInfo.Description: " + _initInfo.Description);
		if (!string.IsNullOrEmpty(_initInfo.Description))
		{
			UILabel descriptionLabel = Util.FindComponent<UILabel>(gameObject, "LabelDescription");
			Debug.Log("descriptionLabel: " + descriptionLabel);
			if (descriptionLabel != null)
			{
				descriptionLabel.text = _initInfo.Description;
			}
		}

		List<CrewBattleReward_Item.ItemRow> rowItems = new List<CrewBattleReward_Item.ItemRow>();

		// Get prize info for this CrewBattleCity
		int bracketIndex = 0;
		// With no ranked ranges, the scroll view receives an empty row list.
		if (_initInfo.RankedRangesInfo != null && _initInfo.RankedRangesInfo.RankedRanges != null)
		{
			Debug.Log("rankedRanges: " + _initInfo.RankedRangesInfo.Group + " and " + (_initInfo.RankedRangesInfo.RankedRanges != null ? _initInfo.RankedRangesInfo.RankedRanges.Count : -1));

			foreach (EventsEvent.RankedRangesInfo.RankedRange group in _initInfo.RankedRangesInfo.RankedRanges)
			{
				Debug.Log("rankedRange: " + group);
				List<RedeemerItem> prizes = new List<RedeemerItem>();
				prizes = group.Prizes;

				// A single-rank bracket shows the number alone, such as "1". A range uses the
				// localized format with Min and Max, for example 4 and 10.
				string bracketText = (group.Min == group.Max) ? group.Max.ToString()
					: Localizer.Format("ID_UI_COMMON_RANK_RANGE_SPACES", group.Min, group.Max).ToString();

				CrewBattleReward_Item.ItemRow rowItem = null;
				// Rows are built only from the filtered prizes. A bracket whose prizes are all
				// filtered out produces no row.
				prizes = PackageDetail.FilterRedeemers(prizes);
				if (prizes.Count > 0)
				{
					rowItem = new CrewBattleReward_Item.ItemRow(bracketText, prizes.Count, false);
				}

				for (int i = 0; i < prizes.Count; i++)
				{
					RedeemerItem prize = prizes[i];
					if (prize != null)
					{
						CrewBattleReward_Item.ItemData itemData = new CrewBattleReward_Item.ItemData(prize);

						bool added = rowItem.AddItem(itemData);
						if (!added)
						{
							Debug.LogError("CrewBattleReward_Popup: even after generating a new CrewBattleReward_Item.ItemRow - wasn't able to add a prize to it");
						}
					
						// A full row is stored and a new untitled row starts, sized by
						// prizes.Count - i. With 9 prizes, the row started at i=3 gets 6 and hides
						// its divider, and the row started at i=7 gets 2 and shows one.
						if (rowItem.Full)
						{
							rowItems.Add(rowItem);
							rowItem = new CrewBattleReward_Item.ItemRow(string.Empty, prizes.Count - i, true);
						}
					}
				}
				// Skips the empty row left behind when the prize count is a multiple of four.
				if (rowItem != null && rowItem.Count > 0)
				{
					rowItems.Add(rowItem);
				}
			}
		}
		
		_dynamicScrollViewObj = Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
		DynamicScrollView ds = Util.FindComponent<DynamicScrollView>(_dynamicScrollViewObj);
		ds.itemData = rowItems;
		ds.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
		ds.Initialize();
	}

	/// <summary>
	/// A pooled item without a CrewBattleReward_Item is taken as no rewards. The scroll view is
	/// hidden and NoRewardsLabel is shown instead.
	/// </summary>
	private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CrewBattleReward_Item cbr = Util.FindComponent<CrewBattleReward_Item>(item.gameObject);
		if (cbr == null)
		{
			Debug.Log("Couldn't find CrewBattleReward_Item in GameObjectItemPool.Item");
			
			GameObject dynamicScrollView_Obj = Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
			dynamicScrollView_Obj.SetActive(false);
			
			GameObject noRewardsLabelObj = Util.GetObjectExactMatch(gameObject, "NoRewardsLabel");
			noRewardsLabelObj.SetActive(true);
		}
		else
		{
			CrewBattleReward_Item.ItemRow itemData = item.data as CrewBattleReward_Item.ItemRow;
			cbr.Value = itemData;
		}
	}
}
