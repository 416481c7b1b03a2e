/*
 * Draws one row of up to four reward slots in the crew battle rewards list. ItemRow holds a
 * bracket title, a title flag, a divider flag and up to four ItemData entries, each wrapping a
 * RedeemerItem. Assigning Value stores the row and redraws it. InitializeUI caches the child
 * objects once and registers each PackageDetail's widget container with the AlignUIElements
 * component. UpdateUI shows one slot per valid redeemer, hides the rest and repositions the slots.
 */
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;
using Debug = EB.Debug;

public class CrewBattleReward_Item : MonoBehaviour
{
    #region Public classes
	public class ItemData
	{
		public RedeemerItem Redeemer;

		public ItemData(RedeemerItem redeemer)
		{
			Redeemer = redeemer;
		}
	}

	public class ItemRow
	{
		/// <summary>
		/// Row capacity; Full and AddItem both compare against it.
		/// </summary>
		public const int _numRewardsPerRow = 4;

		public string _title;
		public bool _removeDivider;
		public bool _removeTitle = true;
		public List<ItemData> _items = new List<ItemData>();

		public ItemRow(string title, int totalRewards, bool removeTitle = true)
		{
			_title = title;
			_removeTitle = removeTitle;
			// The divider is hidden while more than four rewards remain. For 6 prizes, the first
			// row gets 6 and no divider, and the next row gets 3 and shows one, so the divider
			// falls under the bracket's last row.
			_removeDivider = (totalRewards > _numRewardsPerRow ? true : false);
		}

		public bool Full
		{
			get
			{
				return (_items.Count == _numRewardsPerRow) ? true : false;
			}
		}

		public int Count
		{
			get
			{
				return _items.Count;
			}
		}

		/// <summary>
		/// Returns false and drops the item when the row already holds four.
		/// </summary>
		public bool AddItem(ItemData itemData)
		{
			bool itemAdded = false;

			if (_items.Count < _numRewardsPerRow)
			{
				_items.Add(itemData);
				itemAdded = true;
			}

			return itemAdded;
		}
	}

	#endregion

	#region Private variables

	private GameObject     _dividerObj;
	private GameObject     _titleLabelObj;
	private UILabel        _titleLabel;
	
	private const int _numRewards = 4;
	private UILabel[]  _amountLabel = new UILabel[_numRewards];
	private UILabel[]  _descriptionLabel = new UILabel[_numRewards];
	private UISprite[] _uiSprite = new UISprite[_numRewards];
	private PackageDetail[] _rewardObjects;
	private AlignUIElements _align;
	private ItemRow _itemRow;
	private bool _initialized = false;
	
	#endregion

	#region Getter/Setter methods
	/// <summary>
	/// Ignores null with an error log; any other assignment redraws at once.
	/// </summary>
	public ItemRow Value
	{
		get
		{
			return _itemRow;
		}
		set
		{
			if (value == null)
			{
				Debug.LogError("CrewBattleReward_Item.Value: invalid ItemData - ignoring");
				return;
			}

			_itemRow = value;
			UpdateUI();
		}
	}

	#endregion

	#region Helper methods
	/// <summary>
	/// Awake calls this before any Value is set, and it returns early then. The real lookup happens
	/// on the first UpdateUI, and the _initialized flag keeps aligned objects from being added
	/// twice.
	/// </summary>
	private void InitializeUI()
	{
		if (Value == null)
		{
			return;
		}

		if (_initialized)
		{
			return;
		}

		_initialized = true;

		_dividerObj = EB.Util.GetObjectExactMatch(gameObject, "Divider");
		_titleLabelObj = EB.Util.GetObjectExactMatch(gameObject, "TitleLabel");
		_titleLabel    = _titleLabelObj.GetComponent<UILabel>();
		_align = EB.Util.FindComponent<AlignUIElements>(gameObject, "Align");

		_rewardObjects = EB.Util.FindAllComponents<PackageDetail>(gameObject);
		if (_rewardObjects != null)
		{
			for (int i = 0; i < _rewardObjects.Length; i++)
			{
				EBGWidgetContainer ebgWidgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(_rewardObjects[i].gameObject);
				
				if (ebgWidgetContainer != null)
				{
					AlignUIElements.AlignedObject tempAlignedObject = new AlignUIElements.AlignedObject();
					tempAlignedObject.widgetHolder = ebgWidgetContainer;
					_align.alignedObjects.Add(tempAlignedObject);
				}
			}
		}
	}

	private void UpdateUI()
	{
		if (Value == null)
		{
			return;
		}

		InitializeUI();

		if (_titleLabelObj != null)
		{
			NGUITools.SetActive(_titleLabelObj, !Value._removeTitle);

			if (!Value._removeTitle && _titleLabel != null)
			{
				_titleLabel.text = Value._title;
			}
		}

		NGUITools.SetActive(_dividerObj.gameObject, !Value._removeDivider);

		// The index is shared with the next loop, which hides every slot past the row's item
		// count.
		int rewardsIndex;
		for (rewardsIndex = 0; rewardsIndex < _itemRow._items.Count; rewardsIndex++)
		{
			if (_rewardObjects[rewardsIndex] != null)
			{
				ItemData itemData = _itemRow._items[rewardsIndex];
				// A slot is hidden when its entry or redeemer is null or the redeemer fails
				// verification.
				if (itemData != null 
					&& itemData.Redeemer != null 
					&& PackageDetail.VerifyRedeemer(itemData.Redeemer))
				{
					NGUITools.SetActive(_rewardObjects[rewardsIndex].gameObject, true);
					PackageDetail.ItemData packageData = new PackageDetail.ItemData(itemData.Redeemer);
					_rewardObjects[rewardsIndex].SetData(packageData);
				}
				else
				{
					NGUITools.SetActive(_rewardObjects[rewardsIndex].gameObject, false);
				}
			}
		}

		// Indexes up to _numRewards, so the prefab needs at least four PackageDetail children.
		for (; rewardsIndex < _numRewards; rewardsIndex++)
		{
			if (_rewardObjects[rewardsIndex] != null)
			{
				NGUITools.SetActive(_rewardObjects[rewardsIndex].gameObject, false);
			}
		}
		
		if (_align != null)
		{
			_align.Reposition();
		}
	}
	#endregion

	private void Awake()
	{
		InitializeUI();
	}
}
