/*
 * Lists every owned upgrade part as its own selectable card, totals the salvage rewards of the
 * current selection and sells that selection to the game store. SetupWindow caches the labels,
 * builds the card data with GetPartsData and hands it to a DynamicScrollView, whose assignment
 * callback fills _partItemList as cards are assigned. WindowReady is deferred to a coroutine that
 * waits for those cards before calling the base. Clicks toggle entries in _selectedParts, and
 * UpdateStatus recomputes the labels and the button state. After a successful sale, RefreshParts
 * clears the selection and rebuilds the data from inventory.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Inventory;
using UnityEngine;
using EB;
using EB.Sparx;

public class SalvageParts_Screen : Window
{
	/// <summary>
	/// Set when a card gets its data, and polled by WaitForInitialization.
	/// </summary>
	private bool _partScrollViewDataReady; 					// All data objects assigned to DynamicScrollView
	private DynamicScrollView _partsDynamicScrollView;		// For scrolling through all owned salvageable parts
	private UIPanel _partsScrollViewPanel;
	private List<CardItem> _partItemList = new List<CardItem>();
	/// <summary>
	/// Holds the ItemData objects of the selected cards; membership is tested with Contains, so
	/// each card needs its own ItemData.
	/// </summary>
	private List<CardItem.ItemData> _selectedParts = new List<CardItem.ItemData>();

	private List<CardItem.ItemData> _allPartItemsData;
	private UILabel _totalSalvagedLabel;
	private UILabel _upgradePointsLabel;
	private UILabel _upgradePartsLabel;
	private UITransition _transition;
	private SharedComponentButtonInputHandler _salvageBtn;
	/// <summary>
	/// Set in ConfirmSalvage when something is selected, and cleared after the reward popup's
	/// callback runs.
	/// </summary>
	private bool _salvageInProgress;

	protected override void SetupWindow()
	{
		// Num Salvage Label
		var arrowSprite = EB.Util.GetObjectExactMatch(gameObject, "TotalLabel");
		_totalSalvagedLabel = arrowSprite.FindComponent<UILabel>();
		
		// Upgrade points Label
		var ptsCont = EB.Util.GetObjectExactMatch(gameObject, "PointsContainer");
		_upgradePointsLabel = ptsCont.FindComponent<UILabel>();
		
		// Upgrade parts Label 
		var partCont = EB.Util.GetObjectExactMatch(gameObject, "PartsContainer");
		_upgradePartsLabel = partCont.FindComponent<UILabel>();
	
	
		_transition = GetComponent<UITransition>();
		
		base.SetupWindow();
	
		InitializePartsScrollView();
	
	
	
		// salvage to gallery screen
		var salvageBtn = EB.Util.GetObjectExactMatch(gameObject, "SalvageButton");	
		_salvageBtn = salvageBtn.FindComponent<SharedComponentButtonInputHandler>();
		BoxCollider upgradeColl = salvageBtn.FindComponent<BoxCollider>();
		UIEventListener.Get(upgradeColl.gameObject).onClick += delegate(GameObject go)
		{
			ConfirmSalvage();	
		};
		
		// Must run after _salvageBtn is assigned, because UpdateStatus calls SetEnabled on it
		// without a null check.
		UpdateStatus();
	}
	
	private void InitializePartsScrollView()
	{
		var partsScrollView = EB.Util.GetObjectExactMatch(gameObject,"PartsDynamicScrollView");
		_partsDynamicScrollView = partsScrollView.FindComponent<DynamicScrollView>();
		_partsScrollViewPanel = partsScrollView.FindComponent<UIPanel>();
		
		_allPartItemsData = GetPartsData();
		
		_partsDynamicScrollView.itemData = _allPartItemsData;
		_partsDynamicScrollView.assignItemData =  SafeAction.Wrap<GameObjectItemPool.Item>(this, HandlePartItemDataAssignment);
		_partsDynamicScrollView.Initialize();
	}
	
	protected override void WindowReady()
	{
		// wait for data to be assigned before applying RankDecoration component
		Coroutines.Run(WaitForInitialization());
	}
	
	private IEnumerator WaitForInitialization()
	{
		// Loops only while no card has been assigned and the data list is non-empty; with zero
		// owned parts it falls straight through.
		while(!_partScrollViewDataReady && _partsDynamicScrollView.itemData.Count > 0)
		{
			yield return null;
		}
			
		// wait for one extra frame to ensure that the data has been assigned
		yield return null;
		
		// wait for tooltip creation
		foreach(CardItem item in _partItemList)
		{
			bool allReady = true;
			if (!item.IsItemReady())
			{
				allReady = false;
			}

			if (allReady)
			{
				break;
			}
			
			yield return null;
		}

		// wait for one extra frame to ensure the window is ready and the mark with problem in items inventory has been created
		yield return null;
		
		// Call callback function after the rank decorations have been assigned to car items
		// First update needs to be performed by the class base to initiate the graphics animations
		base.WindowReady();

	}

	private List<CardItem.ItemData> GetPartsData()
	{
		List<CardItem.ItemData> partItemData = new List<CardItem.ItemData>();
		
		foreach( CarDB.CAR_CLASS carClass in EB.Util.GetEnumValues<CarDB.CAR_CLASS>() )
		{
			for( int rank = 1; rank < 4; ++rank)
			{
				foreach( PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeType in EB.Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>() )
				{
					string partName = FastUtils.GetUpgradePartInventoryName( carClass, rank, upgradeType );
					
					// Creates one ItemData per owned unit, each with Count 1; owning 3 of one part
					// gives three separate cards that can be selected and sold one by one.
					for( int partCount = 0; partCount < EB.Sparx.Hub.Instance.InventoryManager.GetCount( partName ); ++partCount )
					{	
						CardItem.ItemData partData = new CardItem.ItemData();
						partData.Category = upgradeType;
						partData.Count = 1;
						partData.Rank = rank;
						partData.CarClass = carClass;
						
						// Store data is looked up by the part's inventory name; when none is
						// found, the card is still added, only without store data.
						GameStoreItem gsItem = EB.Sparx.Hub.Instance.GameStoreManager.GetItem( partData.GetInventoryPartName() );
						if( gsItem != null)
						{
							partData.SetGameStoreData( gsItem );
						}
						else
						{
							EB.Debug.LogWarning("No gamestore data for " + partData.GetInventoryPartName());
						}
						partItemData.Add( partData );
					}
				}
			}
		}
		return partItemData;
	}
	
	private void HandlePartItemDataAssignment(GameObjectItemPool.Item item)
	{
		CardItem scrollItem = item.gameObject.FindComponent<CardItem>();
		CardItem.ItemData itemData = item.data as CardItem.ItemData;
		scrollItem.SetData(itemData);
		
		scrollItem.OnClickCallback = SafeAction.Wrap(this, delegate(){ OnPartClicked( scrollItem, itemData ); });
	
		// trigger the scrollview update so that all cards update their clipping
		_partsScrollViewPanel.singleFrameUpdate = true;
	
		// Records each assigned card so RefreshParts can deselect it later.
		_partScrollViewDataReady = true;
		_partItemList.Add(scrollItem);
	}
	
	private void OnPartClicked( CardItem item, CardItem.ItemData data )
	{
		// A second click on the same card removes its data and deselects it.
		if( _selectedParts.Contains( data ) )
		{
			_selectedParts.Remove( data );
			item.SetSelected( false );
		}
		else
		{
			_selectedParts.Add( data );
			item.SetSelected( true );			
		}
		
		UpdateStatus();
	}
	private void UpdateStatus()
	{
		if( _totalSalvagedLabel != null )
		{
			string labelText = string.Empty;
			labelText = EB.Localizer.Format("ID_UI_SALVAGE_TOTAL_COUNT", _selectedParts.Count, 50  );
			_totalSalvagedLabel.text = labelText;
		}
		
		// Calculate Upgrade Points from selected parts
		int upgradePoints = 0;
		int upgradeParts = 0;
		foreach( CardItem.ItemData data in _selectedParts )
		{	
			upgradePoints += data.salvageUpgradePoints;
			upgradeParts += data.salvageUpgradeParts;
		}
		
		if( _upgradePartsLabel != null )
			_upgradePartsLabel.text = ( upgradeParts > 0 ) ? upgradeParts.ToString() : "-";
		
		if( _upgradePointsLabel != null )
			_upgradePointsLabel.text = ( upgradePoints > 0 ) ? upgradePoints.ToString() : "-";

		// The salvage button is enabled only while at least one part is selected.
		_salvageBtn.SetEnabled( _selectedParts.Count > 0  );
	}
	
	private void ConfirmSalvage()
	{		
		if( !_salvageInProgress && _selectedParts.Count > 0 )
		{
			_salvageInProgress = true;
		}

	}
	
	// sell the selected parts to the game store
	private void DoSalvage()
	{
		List<GameStoreSellOrder> orders = new List<GameStoreSellOrder>();
		foreach( CardItem.ItemData data in _selectedParts )
		{
			// One sell order per selected card at quantity 1, matching the one-card-per-unit data.
			orders.Add( new GameStoreSellOrder( data.Pricing, 1 ) );
		}
			
		Hub.Instance.GameStoreManager.SellItems( orders.ToArray(), OnPartSalvage );
	}
	
	private void OnPartSalvage(string err, List<RedeemerItem> redeemers )
	{
		if (string.IsNullOrEmpty(err)) //success oo
		{
			if( redeemers != null )
			{
				// Show reward window with redeemers
				WindowManager.WindowInitInfo popupInitData = new WindowManager.WindowInitInfo();
				var redeemerData = new List<List<RedeemerItem>>();
				redeemerData.Add( redeemers );
				SecondaryReward_Popup.InitInfo popupNews = new SecondaryReward_Popup.InitInfo( redeemerData, SecondaryReward_Popup.RewardType.SalvageParts, string.Empty, SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);
				popupInitData.data = popupNews;
				// The parts list is rebuilt and the in-progress flag cleared only inside this
				// popup callback.
				WindowManager.Instance.Open( FastWindowLayer.Popup, "SecondaryReward_Popup", popupInitData, SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) => {RefreshParts();_salvageInProgress = false; }), false);
			}
			else
			{
				EB.Debug.LogError("Redeemers list is null!");
			}
		}
		else //fail :o
		{
			// On a store error, the window closes from the error dialog's callback.
			WindowManager.Instance.ShowError(err, SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) => {CloseWindow();}));
		}
	}	
	
	private void RefreshParts()
	{
		foreach( var item in _partItemList )
		{
			item.SetSelected( false );
		}
		// The selection and card list are emptied before the scroll view is recreated, so old
		// cards and stale data aren't counted; the assignment callback then refills _partItemList.
		_selectedParts.Clear();
		
		_partItemList.Clear();
		
		_allPartItemsData = GetPartsData();
		_partsDynamicScrollView.itemData = _allPartItemsData;
		_partsDynamicScrollView.RecreateScrollView(false);

		UpdateStatus();
	}
	
	private void OnInventoryUpdated()
	{
		RefreshParts();
	}
}
