/*
 * Shows the possible prizes of one gacha box in a pooled scroll list, with a preview texture and
 * vehicle details for whichever prize row is clicked. Start caches child components by their exact
 * names, and Initialize depends on those references. Initialize builds one row per prize, shows
 * the box cost, binds the sort headers and arrow buttons, and starts a coroutine. That coroutine
 * waits until HandleDataAssignment has filled a row, then restacks the purchase button panels and
 * invokes the completion callback. The arrows raise onDataChange with -1 or +1, and Shutdown
 * removes the arrow subscriptions that Initialize added.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;
using Vector4 = UnityEngine.Vector4;


namespace Gacha
{
	/// <summary>
	/// Top part of the Gacha Panel.
	/// State_Boxinfo displays the car info and list of visible cars for the gacha box specified.
	/// </summary>
	public class State_BoxInfo : State_Base
	{
		/// <summary>
		/// The name of the gacha box we're handling
		/// </summary>
		[NonSerialized]
		public string gachaGroup;
		
		/// <summary>
		/// The name of the group of boxes the gacha box we're handling belongs to.
		/// </summary>
		[NonSerialized]
		public string gachaSet;
		
		/// <summary>
		/// The actual box we're handling
		/// </summary>
		[NonSerialized]
		public GachaBox gachaBox;

		/// <summary>
		/// The currently selected item to display on the right
		/// </summary>
		[NonSerialized]
		public GachaScrollItem.ItemData selectedItemData;
		
		/// <summary>
		/// Fired when the close button is pressed
		/// </summary>
		[NonSerialized]
		public EB.Action onClickCallback;
		
		/// <summary>
		/// Fired when the previous/next box is requested
		/// </summary>
		[NonSerialized]
		public EB.Action<int> onDataChange;
		
		private DynamicScrollView dynamicScrollView;
		private UIPanel           scrollViewPanel;
		/// <summary>
		/// Maps each pooled row object to its GachaInfoScrollItem, so the component search runs
		/// once per pooled object rather than on every reuse; Initialize replaces it with an empty
		/// dictionary.
		/// </summary>
		private Dictionary<GameObject, GachaInfoScrollItem> itemCache;
		
		private UITextureRef selectedItemPreview;
		
		private List<GachaInfoScrollItem.ItemData> allItemsData;

		/// <summary>
		/// Set to true by HandleDataAssignment when the first row receives data;
		/// WaitForInitialization polls it every frame.
		/// </summary>
		private bool dataReady = false;
		
		/// <summary>
		/// Holds the same callback given to base.Initialize; it is invoked only at the end of
		/// WaitForInitialization.
		/// </summary>
		private EB.Action OnInitializedCallback;
		private GachaScrollItem selectedBox;
		
		private AlignUIElements hardCurrencyCostAlign;
		private UILabel         hardCostLabel;
		
		private PerformanceUpgrades.VehicleInfo vehicleInfo;
		private UILabel         titleLabel;
		
		/// <summary>
		/// Remembers the last header used for sorting, so its selected look can be cleared when a
		/// different header sorts.
		/// </summary>
		private GachaInfoHeaderInputHandler previousSortHeader;
		private SharedComponentButtonInputHandler leftArrowBtn;
		private SharedComponentButtonInputHandler rightArrowBtn;

		private void Start()
		{
			GameObject containerObj = EB.Util.GetObjectExactMatch(gameObject, "DynamicScrollView");	
			dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(containerObj);
			dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
			
			scrollViewPanel = EB.Util.FindComponent<UIPanel>(containerObj);
			// Cache reference to scroll item
			selectedBox = EB.Util.FindComponentUnder<GachaScrollItem>(this.gameObject, "SelectedBox");
			// Cache align element
			hardCurrencyCostAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "HardCostAlign");
			// Cache label
			hardCostLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "HardCostLabel");
			// Cache preview texture
			selectedItemPreview = EB.Util.FindComponentUnder<UITextureRef>(this.gameObject, "SelectedItemPreview");
			
			// Display the vehicle information box
			vehicleInfo = EB.Util.FindComponentUnder<PerformanceUpgrades.VehicleInfo>(this.gameObject, "VehicleInfoContainer");
			
			leftArrowBtn = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(this.gameObject, "ArrowLeft");
			rightArrowBtn = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(this.gameObject, "ArrowRight");
		}

		
		/// <summary>
		/// Needs the references Start cached, so Start must already have run on this object.
		/// </summary>
		public override void Initialize (EB.Action completeCallback)
		{			
			base.Initialize(completeCallback);

			// Set up the prize list
			itemCache = new Dictionary<GameObject, GachaInfoScrollItem>();
			// The same list object is handed to the scroll view, so sorting allItemsData in place
			// also reorders what the scroll view shows. No completion callback is passed;
			// readiness is detected through dataReady instead.
			allItemsData = GetGachaData ();
			dynamicScrollView.itemData = allItemsData;
			dynamicScrollView.Initialize(null);
			
			// Set the selected item
			selectedBox.SetData(selectedItemData);
			
			// Set up the preview
			selectedItemPreview.baseTexturePath = "Bundles/UITextures/Gacha/UI_car_silhouette_texture";
			
			// Set up the cost
			hardCostLabel.text = gachaBox.HardCurrency.Cost.ToString();
			// Reposition runs after the text is set, so the alignment uses the new cost string.
			hardCurrencyCostAlign.Reposition();
			
			// Display the first vehicle
			vehicleInfo.SetBaseCarData(null);
			
			GameObject menuHolder = EB.Util.GetObjectExactMatch(gameObject, "SelectedItemContainer");
			titleLabel = EB.Util.FindComponentUnder<UILabel>(menuHolder, "TitleLabel");
			// The title stays visible until the first prize click, when HandleScrollItemClick
			// stops rendering it.
			titleLabel.isRendering = true;
			
			// Bind header events
			GameObject headerContainer = EB.Util.GetObjectExactMatch(gameObject, "GachaInfoTitle");
			GachaInfoHeaderInputHandler[] headers = EB.Util.FindAllComponents<GachaInfoHeaderInputHandler>(headerContainer);
			foreach (GachaInfoHeaderInputHandler header in headers)
			{
				// Every header found under GachaInfoTitle routes its sort requests to
				// SortOnHeader.
				header.sortOnHeader = SortOnHeader;
			}
			
			// Each Initialize call adds another subscription, so each call should be paired with
			// Shutdown, or one click raises onDataChange more than once.
			leftArrowBtn.onClick += OnLeftArrowClick;
			rightArrowBtn.onClick += OnRightArrowClick;
			
			this.OnInitializedCallback = completeCallback;
			Coroutines.Run(WaitForInitialization());
		}

		public void Shutdown()
		{
			SharedComponentButtonInputHandler purchaseButtonHandler = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "PurchaseButton");
			
			leftArrowBtn.onClick -= OnLeftArrowClick;
			rightArrowBtn.onClick -= OnRightArrowClick;
			
		}
		
		private void OnLeftArrowClick(GameObject go)
		{
			if (onDataChange != null) 
			{
				// -1 requests the previous box and +1 the next; with no listener the click does
				// nothing.
				onDataChange(-1);
			}
		}
		
		private void OnRightArrowClick(GameObject go)
		{
			if (onDataChange != null) 
			{
				onDataChange(1);
			}
		}
		
		/// <summary>
		/// Sorting the same header twice in a row leaves its selected state alone; only a change of
		/// header deselects the old one.
		/// </summary>
		private void SortOnHeader(GachaInfoHeaderInputHandler header, GachaInfoHeaderInputHandler.SortDirection direction)
		{
			// Choose which delegates to deactivate
			if (previousSortHeader != null && previousSortHeader != header) 
			{
				previousSortHeader.SetSelected(false);
			}
			
			// Sort the data first
			allItemsData.Sort((x, y) =>
			                  {
				return x.CompareTo(y, header.headerType, direction);
			});
			
			// Rebuilds the rows from allItemsData, which is already in its new order.
			dynamicScrollView.RecreateScrollView(false);
			
			previousSortHeader = header;
		}
		
		/// <summary>
		/// After dataReady turns true, waits one further frame before touching the purchase button
		/// panels.
		/// </summary>
		private IEnumerator WaitForInitialization()
		{
			while(!dataReady)
			{
				yield return null;
			}
			yield return null;
			
			// Sort the buttons for later!
			GameObject purchaseButton = EB.Util.GetObjectExactMatch(this.gameObject, "PurchaseButton");
			UIPanel[] panels = EB.Util.FindAllComponents<UIPanel>(purchaseButton);
			List<UIPanel> buttonPanels = ArrayUtils.ToList<UIPanel>(panels);
			buttonPanels.Sort ((x, y) => 
			                   {
				return x.depth.CompareTo(y.depth);
			});
			
			// Renumbers the button panels consecutively just above this panel while keeping their
			// relative order: with a base depth of 10 and panel depths 5, 3 and 8, the sorted
			// order 3, 5, 8 becomes 11, 12, 13.
			int baseDepth = this.gameObject.GetComponent<UIPanel>().depth;
			int offset = 1;
			foreach (UIPanel panel in buttonPanels)
			{
				panel.depth = baseDepth + offset;
				offset += 1;
			}
			
			if (OnInitializedCallback != null)
			{
				OnInitializedCallback();
			}
		}
		
		#region DataManipulation
		/// <summary>
		/// Produces one row per possible prize, in the order the box lists them; a box with no
		/// prizes gives an empty list.
		/// </summary>
		private List<GachaInfoScrollItem.ItemData> GetGachaData()
		{
			List<GachaInfoScrollItem.ItemData> itemsData = new List<GachaInfoScrollItem.ItemData>();
			
			List<RedeemerItem> prizes= gachaBox.PossiblePrizes;
			foreach (RedeemerItem prize in prizes)
			{
				GachaInfoScrollItem.ItemData itemData = new GachaInfoScrollItem.ItemData(prize.Data);
				itemsData.Add (itemData);
			}
			
			return itemsData;
		}
		#endregion DataManipulation
		
		#region Event Handling
		/// <summary>
		/// The scroll view calls this for each pooled row that receives data, including rows reused
		/// for different prizes while scrolling.
		/// </summary>
		private void HandleDataAssignment(GameObjectItemPool.Item item)
		{
			GachaInfoScrollItem scrollItem;
			if (itemCache.ContainsKey(item.gameObject))
			{
				
				scrollItem = itemCache[item.gameObject];
			}
			else
			{
				scrollItem = EB.Util.FindComponent<GachaInfoScrollItem>(item.gameObject);
				itemCache[item.gameObject] = scrollItem;
			}
			
			GachaInfoScrollItem.ItemData itemData = item.data as GachaInfoScrollItem.ItemData;
			
			GachaInfoScrollItem.ItemData closureItemData = itemData;
			
			scrollItem.SetData(itemData); 
			// The click handler captures the data assigned in this call; when the row is reused,
			// the next assignment replaces the handler.
			scrollItem.onClickCallback = SafeAction.Wrap(this, () => HandleScrollItemClick(closureItemData));
			scrollViewPanel.singleFrameUpdate = true;
			
			dataReady = true;
		}
		
		private void HandleScrollItemClick(GachaInfoScrollItem.ItemData clickedItemData)
		{
			// The alpha is reset only when the path changes, so clicking the prize already shown
			// keeps the current preview.
			if (selectedItemPreview.baseTexturePath != clickedItemData.thumbPath)
			{
				selectedItemPreview.baseTexturePath = clickedItemData.thumbPath;
				selectedItemPreview.alpha = 0.0f; // Hidden until texture fades in
			}
			
			// Display the vehicle preview
			vehicleInfo.SetBaseCarData(clickedItemData.carId);

			if (titleLabel != null)
			{
				titleLabel.isRendering = false;
			}
		}
		#endregion Event Handling
		
		
		
		
		
		#region ServerResponse
		private void ShowServerError(string error)
		{
			WindowManager.Instance.ShowError(error); 
		}
		#endregion ServerResponse
		
		#region Popups
		private void HandleInsufficientHardCurrency()
		{
			Generic_Popup.InitInfo initInfo = new Generic_Popup.InitInfo();
			initInfo.title = "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE";
			initInfo.body = "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY";
			initInfo.closeButton = true;
			initInfo.buttonData = new List<Generic_Popup.InitInfo.ButtonData>();
			Generic_Popup.InitInfo.ButtonData button = new Generic_Popup.InitInfo.ButtonData();
			button.buttonLabel = "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_GO_TO_STORE";
			initInfo.buttonData.Add(button);
			
			WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
			info.sourceName = "Gacha_Screen.State_BoxInfo";
			info.data = initInfo;
			// The popup has one extra button, so index 0 is the store button; pressing it only
			// writes a log line.
			WindowManager.Instance.Open(FastWindowLayer.Popup, "Generic_Popup", info, (WindowManager.WindowInfo result) =>
			                            {
				int btnIdx = Generic_Popup.GetPressedButtonIndex(result);
				if (btnIdx == 0)
				{
					EB.Debug.Log("Need to go to store here");
				}
			});		
		}
		#endregion Popups
	}
}
