using System.Collections.Generic;
using System;
using UnityEngine;
using EB;
using EB.Sparx;


/// <summary>
/// Window that displays a list of prize boxes.
/// This window also allows you to claim all boxes from the
/// same view.
/// </summary>
public class StashPopup : Window
{
    /// <summary>
    /// The view panel. This panel displays
    /// the elements that can be viewed by the
    /// scroll view.
    /// </summary>
    private UIPanel _scrollViewPanel;

    /// <summary>
    /// The dynamic scrollview that displays
    /// the boxes.
    /// </summary>
    private DynamicScrollView _dynamicScrollView;

    /// <summary>
    /// GameObject representing the state of the stash being empty.
    /// </summary>
    private GameObject _emptyStashObject;

    #region - Setup and init  - 
    /// <summary>
    /// Sets up all UI.
    /// </summary>
    protected override void SetupWindow()
    {
        // Get the close button and attach a few event handlers
        // to its behaviour
        GameObject closeButton = Util.GetObjectExactMatch(this.gameObject, "CloseButton");
        // The click listener goes on the collider's object, because NGUI only raises clicks on
        // objects with a collider.
        GameObject button = Util.FindComponent<BoxCollider>(closeButton).gameObject;
        UIEventListener.Get(button).onClick += delegate(GameObject go)
        {
            // Flagged before closing so the toaster overlay rebuilds from the stash contents as
            // they are after this window.
            Toaster_Overlay.NeedsRefresh = true;

            // close this window
            CloseWindow();
        };
        
        // Prep the 'Claim All' button click behaviour
        // and disable it if there are no boxes to claim
        GameObject claimAllBtn = Util.GetObjectExactMatch(this.gameObject, "ClaimAllBtn");
        button = Util.FindComponent<BoxCollider>(claimAllBtn).gameObject;
        UIEventListener.Get(button ).onClick += delegate(GameObject go)
        {
            ClaimAll();
        };

        SharedComponentButtonInputHandler claimButton = Util.FindComponent<SharedComponentButtonInputHandler>(claimAllBtn, "ClaimAllBtn");
		
		if (claimButton != null)
		{
        	// The Claim All button is enabled only from the box count at setup. Later refreshes do
        	// not re-evaluate it, so it stays enabled after a claim empties the stash.
        	claimButton.SetEnabled(Hub.Instance.PrizesManager.UnclaimedBoxes.Count > 0);
		}    

        GameObject scrollViewRoot = Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
        _dynamicScrollView = Util.FindComponent<DynamicScrollView>(scrollViewRoot);
        _scrollViewPanel = Util.FindComponent<UIPanel>(scrollViewRoot);

        // Cache the empty stash object
        _emptyStashObject = Util.GetObjectExactMatch(this.gameObject, "EmptyStashLabel");
       
        // Register for box claimed notifications
        Hub.Instance.PrizesManager.BoxesClaimed += OnBoxClaimed;
		
        // Refresh the UI content
        RefreshBoxes();
    }

    /// <summary>
    /// Remove box claim event handler.
    /// </summary>
    protected override void TeardownWindow()
    {
        // Must mirror the subscription in SetupWindow. Otherwise the manager keeps a delegate to a
        // torn-down window and would refresh a dead scroll view on the next claim.
        Hub.Instance.PrizesManager.BoxesClaimed -= OnBoxClaimed;
    }
    
    #endregion
    
    #region - Transition -
    /// <summary>
    /// OnIntroTransitionComplete - Optimization
    /// </summary>
    protected override void OnIntroTransitionComplete ()
    {
        // On slow devices the scrim stops rendering and the popup layer is turned off once the
        // intro finishes. This saves draw cost while the window sits open.
        if(PerformanceManager.Instance.SlowDevice == true)
        {
            UIWidget scrim = Util.FindComponent<UIWidget>(this.gameObject, "Scrim");
            if(scrim != null)
            {
                scrim.isRendering = false;
            }
            WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, false, windowInfo.name);
        }
        
        base.OnIntroTransitionComplete();
    }

    /// <summary>
    /// OnOutroTransitionBegin - Optimization
    /// </summary>
    protected override void OnOutroTransitionBegin()
    {
        // This undoes the intro optimisation before the outro plays. The scrim and layer are
        // visible again for the closing transition.
        if(PerformanceManager.Instance.SlowDevice == true)
        {
            UIWidget scrim = Util.FindComponent<UIWidget>(this.gameObject, "Scrim");
            if(scrim != null)
            {
                scrim.isRendering = true;
            }
            WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, true, windowInfo.name);
        }
        base.OnOutroTransitionBegin();
    }
    #endregion
    
    #region - Content -

    /// <summary>
    /// Refreshes the UI, renders all the boxes
    /// and shows the empty stash label if the
    /// stash is empty.
    /// </summary>
    private void RefreshBoxes()
    {
        // Initialize the scrollview with
        // the gathered item data
        _dynamicScrollView.itemData = GetItemData();
        // Wrapped with this window as owner so that item callbacks from the scroll view go through
        // SafeAction rather than calling HandleDataAssignment directly.
        _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
        // Initialize runs after both itemData and assignItemData are set, since it consumes them
        // to build the visible items.
        _dynamicScrollView.Initialize();

        if (_dynamicScrollView.itemData != null && _emptyStashObject != null)
        {
            // The empty label is shown for a count of zero and hidden otherwise. It stays in its
            // previous state if the label was not found.
            NGUITools.SetActive(_emptyStashObject, _dynamicScrollView.itemData.Count <= 0);
        }
    }
    
    /// <summary>
    /// Gathers the item data for the prize boxes
    /// that populate the item pool.
    /// </summary>
    /// <returns>
    /// A <see cref="List`1"/>
    /// </returns>
    private List<StashItem.ItemData> GetItemData()
    {
        // A fresh list is built on every refresh, one wrapper per unclaimed box, in the manager's
        // order. An empty stash yields an empty list, not null.
        List<StashItem.ItemData> itemData = new List<StashItem.ItemData>();
        List<PrizeBox> unclaimedBoxes = Hub.Instance.PrizesManager.UnclaimedBoxes;
        foreach (PrizeBox box in unclaimedBoxes)
        {
            StashItem.ItemData item = new StashItem.ItemData();
            item.PrizeBox = box;
            itemData.Add(item);
        }
        return itemData;
    }

    /// <summary>
    /// Handles the individual scrollview item data assignment
    /// </summary>
    /// <param name="item">
    /// Scrollview item object instance. Behaviour is read out from this object
    /// and data assigned to the representing stash item.
    /// </param>
    private void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        StashItem stashItem = Util.FindComponent<StashItem>(item.gameObject);
        // Item data that is not a StashItem.ItemData becomes null here, and that null is passed
        // straight to SetData.
        StashItem.ItemData data = item.data as StashItem.ItemData; 
        stashItem.SetData(data);
    }
    #endregion

    #region - Claiming functions -

    /// <summary>
    /// Handles all prize box claims.
    /// </summary>
    /// <param name="prizesClaimed">A list of the claimed prize boxes.</param>
    private void OnBoxClaimed(List<PrizeClaimUpdate> prizesClaimed)
	{
        // The claim payload is ignored. The whole list is rebuilt from the manager's current
        // unclaimed boxes.
        RefreshBoxes();
	}
	
    /// <summary>
    /// Claim button clicked
    /// </summary>
    private void ClaimAll()
	{
        // The blocking wrapper raises the server-transaction blocker while the claim is in flight.
        // The callback's count is unused; the view is simply rebuilt.
        Hub.Instance.PrizesManager.ClaimAll(BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, 
            delegate(int count)
        {
            RefreshBoxes();
        }));		
	}

    #endregion
}
