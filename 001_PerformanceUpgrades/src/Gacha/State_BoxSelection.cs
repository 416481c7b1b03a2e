/*
 * Collects gacha boxes from several gacha sets into a pooled horizontal scroll view, tracks one
 * selected box, and keeps the buy button, claim-all button and cost rows matched to that box and
 * the player's token count. SetInitData must come before Initialize, because box collection reads
 * the init data for the default box and the hint balloon. Initialize caches child objects by name,
 * builds the box list, and routes the buy and claim-all clicks to the public callbacks together
 * with the current selection. It also sizes the clip region to the screen and subscribes to token
 * changes, which OnDestroy removes again. Selecting a box, whether by a click or through
 * SetSelectedItem, refreshes the row highlights and ends in UpdatePrices, which chooses among the
 * token, watch-ad and currency displays.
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
	public class State_BoxSelection : State_Base
	{		
		public List<GachaScrollItem.ItemData> allItemsData { get; private set; }
		
		/// <summary>
		/// Fires when an item is clicked
		/// </summary>
		public EB.Action<GachaScrollItem.ItemData> onClickCallback;
		
		/// <summary>
		/// Requests more information on the given item
		/// </summary>
		public EB.Action<GachaScrollItem.ItemData> onRequestInfoCallback;
		
		/// <summary>
		/// Attempts to buy/claim the given item
		/// </summary>
		public EB.Action<GachaScrollItem.ItemData, GameObject, bool> onBuyItemCallback;
		/// <summary>
		/// Receives the selected item, its row object and true, whereas the buy button passes false
		/// in the last argument.
		/// </summary>
		public EB.Action<GachaScrollItem.ItemData, GameObject, bool> onClaimAllCallback;
		
		#region Variables
		// Scroll view variables
		private DynamicScrollView dynamicScrollView;
		private UIPanel           scrollViewPanel;
		/// <summary>
		/// Maps pooled row objects to their GachaScrollItem components; SetSelectedItem walks it to
		/// find the rows that currently show the old and new selection.
		/// </summary>
		private Dictionary<GameObject, GachaScrollItem> itemCache;
		
		// Price variables
		private GameObject hardCurrencyCostContainer;
		private AlignUIElements hardCurrencyAlign;
		private UILabel         hardCurrencyCostLabel;
		
		private GameObject softCurrencyCostContainer;
		private AlignUIElements softCurrencyAlign;
		private UILabel         softCurrencyCostLabel;
		
		private GameObject tokenCostContainer;
		private AlignUIElements tokenAlign;
		private UILabel         tokenCostLabel;
		private UITextureRef    tokenTexture;
		
		private SharedComponentButtonInputHandler buyButtonHandler;
		private SharedComponentButtonInputHandler claimAllButtonHandler;
		
		// Misc variables
		private bool  dataReady = false;
		/// <summary>
		/// The row data currently marked isSelected, paired with the pooled row object that showed
		/// it when it was selected.
		/// </summary>
		private GachaScrollItem.ItemData selectedItem;
		private GameObject _selectedItemObject = null;
		/// <summary>
		/// When false, UpdatePrices leaves the button labels, cost rows and button state as they
		/// are, and only the highlight is still recomputed.
		/// </summary>
		private bool priceUpdateEnabled = true;
		#endregion Variables		
		
		public override void Initialize (EB.Action completeCallback)
		{
			base.Initialize(completeCallback);

			// Set up the prize list
			itemCache = new Dictionary<GameObject, GachaScrollItem>();

			// Cache the treasure box elements
			hardCurrencyCostContainer = EB.Util.GetObjectExactMatch(gameObject, "HardCurrencyCostContainer");
			hardCurrencyCostLabel = EB.Util.FindComponentUnder<UILabel>(hardCurrencyCostContainer, "CostValueLabel");
			hardCurrencyAlign = EB.Util.FindComponentUnder<AlignUIElements>(hardCurrencyCostContainer, "AlignCost");
			
			softCurrencyCostContainer = EB.Util.GetObjectExactMatch(gameObject, "SoftCurrencyCostContainer");
			softCurrencyCostLabel = EB.Util.FindComponentUnder<UILabel>(softCurrencyCostContainer, "CostValueLabel");
			softCurrencyAlign = EB.Util.FindComponentUnder<AlignUIElements>(softCurrencyCostContainer, "AlignCost");

			
			tokenCostContainer = EB.Util.GetObjectExactMatch(gameObject, "TokenCostContainer");
			tokenCostLabel = EB.Util.FindComponentUnder<UILabel>(tokenCostContainer, "CostValueLabel");
			tokenAlign = EB.Util.FindComponentUnder<AlignUIElements>(tokenCostContainer, "AlignCost");
			tokenTexture = EB.Util.FindComponentUnder<UITextureRef>(tokenCostContainer, "TokenTexture");

			GameObject buttonObj = EB.Util.GetObjectExactMatch(gameObject, "ButtonBuy");
			buyButtonHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttonObj);
			
			// claim all button
			GameObject claimAllButtonObj = EB.Util.GetObjectExactMatch(this.gameObject, "ClaimAllButton");
			claimAllButtonHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(claimAllButtonObj);
			// Claim-all starts hidden; UpdatePrices shows it only when more than one token is held
			// for the selected box.
			NGUITools.SetActive(claimAllButtonHandler.gameObject, false);
			
			GameObject scrollViewObject = EB.Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
			dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(scrollViewObject);
			scrollViewPanel = EB.Util.FindComponent<UIPanel>(scrollViewObject);

			// Box data
			allItemsData = GetGachaData ();

			// Hook up the "buy" button
			GameObject buyButtonCollider = EB.Util.FindComponentUnder<BoxCollider>(this.gameObject, "ButtonBuy").gameObject;
			// The handler reads selectedItem when the click happens, not when it is wired, so it
			// passes null if nothing is selected yet.
			UIEventListener.Get(buyButtonCollider).onClick += SafeAction.Wrap(this, (GameObject obj) =>
			{
				if (onBuyItemCallback != null)
				{
					onBuyItemCallback(selectedItem, _selectedItemObject ,false );
				}
			});
			
			// Hook up the "claim all" button
			buyButtonCollider = EB.Util.FindComponentUnder<BoxCollider>(this.gameObject, "ClaimAllButton").gameObject;
			// The collider variable is reused here for the claim-all button.
			UIEventListener.Get(buyButtonCollider).onClick += SafeAction.Wrap(this, (GameObject obj) =>
			{
				if (onClaimAllCallback != null)
				{
					onClaimAllCallback(selectedItem, _selectedItemObject, true);
				}
			});
			
			UIRoot anchor = EB.Util.FindComponentUpwards<UIRoot>(this.gameObject);
			if (anchor != null)
			{
				float aspectRatio = UIResolutionManager.Instance.GetAspectRatio();
				float uiHeight = anchor.activeHeight;
				
				Vector4 region = scrollViewPanel.baseClipRegion;
				// Clip width equals the aspect ratio times the UI root's active height; for
				// example, 16:9 (about 1.78) with a height of 720 gives a width of about 1280.
				// This is skipped when no UIRoot is found above this object.
				region.z = aspectRatio * uiHeight;
				
				scrollViewPanel.baseClipRegion = region;
			}
			
			if (allItemsData.Count > 0)
			{
				// Set up scroll view box display
				dynamicScrollView.itemData = allItemsData;
				dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
				// AdjustPivot runs one frame after the scroll view reports that its setup is done.
				dynamicScrollView.Initialize (SafeAction.Wrap(this, () =>
				                                              {
					EB.Coroutines.NextFrame(SafeAction.Wrap(this, AdjustPivot));
				}));
				
				StartCoroutine(WaitForInitialization());
			}
			else
			{
				// An empty box list shows an error popup, and its button closes Gacha_Screen.
				Generic_Popup.Open("ID_UI_GACHA_SERVER_DATA_ERROR_TITLE",
				                   "ID_UI_GACHA_SERVER_DATA_ERROR_BODY",
				                   true,
				                   new string[]{"ID_UI_COMMON_OK"},
				                   SafeAction.Wrap<int>(this, (int buttonIdx) => 
				                                        {
					WindowManager.Instance.Close(FastWindowLayer.Screen, "Gacha_Screen");
				}));
				EB.Coroutines.NextFrame(SafeAction.Wrap(this,bar));
			}
			
			tokensChangedListener = SafeAction.Wrap<Dictionary<string,int>>(this, delegate(Dictionary<string, int> obj) {
				UpdatePrices ();
			});
			
			// Any change in token counts re-runs UpdatePrices; the listener is stored so OnDestroy
			// can remove exactly this delegate.
			Hub.Instance.GachaManager.TokensChanged += tokensChangedListener;
		}

		private void AdjustPivot()
		{
			GameObject scrollViewObject = EB.Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
			UIScrollView uiScrollView = EB.Util.FindComponent<UIScrollView>(scrollViewObject);
			// For example, an item width of 200 with 5 boxes gives 1000, which fits a 1280-wide
			// panel, so the content is centred. With 8 boxes it gives 1600, so the content is
			// pinned top-left and scrolls.
			int totalWidth = dynamicScrollView.scrollViewAlignmentInfo.itemWidth * allItemsData.Count;
			if (uiScrollView != null) 
			{
				if (totalWidth > scrollViewPanel.width) 
				{
					uiScrollView.contentPivot = UIWidget.Pivot.TopLeft;
				} 
				else 
				{
					uiScrollView.contentPivot = UIWidget.Pivot.Center;
				}
				uiScrollView.ResetPosition();
			}

		}
		
		Gacha_Screen.InitInfo _initInfo;
		public void SetInitData(Gacha_Screen.InitInfo initInfo)
		{
			_initInfo = initInfo;
		}
		
		EB.Action<Dictionary< string, int >> tokensChangedListener;
		
		void OnDestroy ()
		{
			if( tokensChangedListener != null )
			{
				Hub.Instance.GachaManager.TokensChanged -= tokensChangedListener;
			}		
		}
		
		/// <summary>
		/// Returns the first box whose name equals the init data's defaultBoxName, otherwise the
		/// first box in the list, or null when the list is empty.
		/// </summary>
		public GachaScrollItem.ItemData GetDefaultItem()
		{	
			if (_initInfo != null)
			{
				foreach (GachaScrollItem.ItemData item in allItemsData)
				{
					if (item.gachaBox.Name == _initInfo.defaultBoxName)
					{
						return item;
					}
				}
			}
			
			if (allItemsData.Count > 0)
			{
				return allItemsData[0]; ;
			}
			
			return null;
		}
		
		public void SetSelectedItem(GachaScrollItem.ItemData itemData, bool centerOnSelected = false, bool forceRefresh = false )
		{
			// forceRefresh lets a caller repeat the selection of the current item, which the
			// delayed reselect relies on.
			if ( (itemData == selectedItem) && !forceRefresh )
			{
				return;
			}
			
			//unselect old
			if( selectedItem != null)
			{
				selectedItem.isSelected = false;
			}

			// Refreshes any visible row that still shows the old selection, so its highlight is
			// cleared.
			foreach (KeyValuePair<GameObject, GachaScrollItem> kvp in itemCache)
			{
				GachaScrollItem item = kvp.Value;
				if (item .ActiveData == selectedItem)
				{
					item.UpdateSelection();
				}
			}
				
			if (itemData != null)
			{
				//select new
				foreach (KeyValuePair<GameObject, GachaScrollItem> kvp in itemCache)
				{
					GachaScrollItem item = kvp.Value;
					// Rows are matched by parsedBox, so selectedItem becomes the row's own data
					// object. It changes only when some cached row currently shows that box.
					if (item.ActiveData.parsedBox == itemData.parsedBox)
					{ 
						selectedItem = item.ActiveData;
						selectedItem.isSelected = true;
						item.UpdateSelection();
						_selectedItemObject = kvp.Key;
					}
				}

				// center it
				if (centerOnSelected == true)
				{
					// Counts the whole items that fit in the view: a 1280-wide view with items 200
					// wide holds 6, so scrolling happens only when there are more than 6 boxes.
					// The search below compares references, not box names.
					int count = (int)(scrollViewPanel.GetViewSize().x / dynamicScrollView.scrollViewAlignmentInfo.itemWidth);
					if (dynamicScrollView.itemData.Count > count)
					{
						for (int i = 0; i < dynamicScrollView.itemData.Count; i++)
						{
							GachaScrollItem.ItemData item = dynamicScrollView.itemData[i] as GachaScrollItem.ItemData;

							if (item == itemData)
							{
								dynamicScrollView.ScrollToIndex(i);
								// After scrolling, the pooled views hold different data, so
								// selection is re-run after a short delay, using the same item
								// again.
								StartCoroutine(delayedSetSelectItem(0.2f, itemData));
							}
						}
					}
				}
			}
							
			// Runs for every selection that passes the early return, so the button always reflects
			// the newly selected box.
			UpdatePrices ();
		}
		
		IEnumerator delayedSetSelectItem(float sec, GachaScrollItem.ItemData itemData)
		{
			yield return new WaitForSeconds(sec);
			// centerOnSelected is false, so the reselect does not scroll again or schedule another
			// delay, and forceRefresh gets it past the early return.
			SetSelectedItem(itemData, false, true);
		}

		/// <summary>
		/// Waits until the first row has received data, then one frame more.
		/// </summary>
		private IEnumerator WaitForInitialization()
		{
			while(!dataReady)
			{
				yield return null;
			}
			yield return null;

			if (bar != null)
			{
				bar();
			}
		}
		
		public void SelectDefaultItem()
		{	
			if (allItemsData.Count > 0)
			{
				// Centres the default box when the list is long enough to scroll.
				SetSelectedItem(GetDefaultItem(), true);
			}
		}
		
		#region DataManipulation
		private List<GachaScrollItem.ItemData> GetGachaData()
		{
			// Set order fixes the list order, and therefore which box GetDefaultItem falls back
			// to: story rewards, then briefcases, then either the tutorial's own set or the event
			// set followed by the default set.
			List<GachaScrollItem.ItemData> itemsData = new List<GachaScrollItem.ItemData>();
			
			string gachaSet = UITuning.Instance.GachaSetStoryRewards;
			itemsData.AddRange(GetGachaData(gachaSet));
			
			gachaSet = UITuning.Instance.GachaBriefcaseSet;
			itemsData.AddRange(GetGachaData(gachaSet));
			
			//取得當前執行的指導
			TutorialManager.Tutorial tutorial = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
			
			//如果在執行的指導不為空，獲得指導GachaSet
			if(tutorial != null)
			{
				gachaSet = UITuning.Instance.GetGachaSet(tutorial.TutorialName);
				itemsData.AddRange(GetGachaData(gachaSet));
			}
			else    //否則獲得普通的GachaSet
			{
				gachaSet = UITuning.Instance.GachaEventSet;
				itemsData.AddRange(GetGachaData(gachaSet));
				
				gachaSet = UITuning.Instance.GachaSetDefault;
				itemsData.AddRange(GetGachaData(gachaSet));
			}
			
			return itemsData;
		}
		
		private List<GachaScrollItem.ItemData> GetGachaData(string setName)
		{
			Hub hub = Hub.Instance;
			List<GachaScrollItem.ItemData> itemsData = new List<GachaScrollItem.ItemData>();
			GachaSet gachaSet = hub.GachaManager.GetGachaSet(setName);
			if (gachaSet != null) //获得了对应的GachaSet
			{
				// index counts only the boxes kept from this set, so it restarts at 0 for each
				// set: if set A keeps three boxes they get 0, 1 and 2, and set B starts again at
				// 0.
				int index = 0;
				foreach (GachaBox box in gachaSet.Boxes) //for每个GachaBox
				{
					int count = Hub.Instance.GachaManager.GetTokenCount (box.Token);
					bool available = count > 0;
					
					bool isTutorial = false;
					TutorialManager.TutorialGroup groupTutorial = TutorialManager.Instance.GetRunningTutorialGroup(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
					// Tutorial groups with an id of 4 or less count as early tutorial, which hides
					// free-only boxes below.
					if (groupTutorial != null && groupTutorial.GroupId <= 4)
					{
						isTutorial = true;
					}
					
					// A box is kept if the player holds its token, if it is visible even when it
					// cannot be bought, or if it has a free state outside the early tutorial. For
					// example, while group 3 runs, a free box with no token that is not
					// visible-if-can't-buy is left out.
					if (available || box.VisibleIfCantBuy || (box.FreeState != GachaBox.Free.No && !isTutorial) )
					{
						// The hint balloon shows only on the box named as the default, and only
						// when showHint is set.
						bool showBalloon = _initInfo != null && _initInfo.showHint && !string.IsNullOrEmpty(_initInfo.defaultBoxName) && (_initInfo.defaultBoxName == box.Name);

						GachaScrollItem.ItemData itemData = new GachaScrollItem.ItemData(box, showBalloon);
						itemData.index = index++;					
						itemsData.Add (itemData);
					}
				}
			}
			else
			{
				EB.Debug.LogWarning("No set found for " + setName);
			}
			
			return itemsData;
		}
		#endregion DataManipulation
		
		#region Event Handling
		
		//called in infinite scroll view
		private void HandleDataAssignment(GameObjectItemPool.Item item)
		{
			// The scroll view calls this for each pooled row as it receives data; the component
			// lookup is cached per row object.
			GachaScrollItem scrollItem;
			if (itemCache.ContainsKey(item.gameObject))
			{
				
				scrollItem = itemCache[item.gameObject];
			}
			else
			{
				scrollItem = EB.Util.FindComponent<GachaScrollItem>(item.gameObject);
				itemCache[item.gameObject] = scrollItem;
			}
			
			GachaScrollItem.ItemData itemData = item.data as GachaScrollItem.ItemData;
			
			scrollItem.SetData(itemData); 
			// Selection uses the row's ActiveData at click time, while onClickCallback receives
			// the data captured in this call.
			scrollItem.onClickCallback = SafeAction.Wrap(this, () => 
			                                             {
				SetSelectedItem(scrollItem.ActiveData); 
				if (onClickCallback != null) 
				{
					onClickCallback(itemData);
				}
			});
			
			scrollViewPanel.singleFrameUpdate = true;
			
			// Marks the list ready for WaitForInitialization once the first row has data.
			dataReady = true;
		}	
		#endregion Event Handling		
		
		/// <summary>
		/// Calling this with true after DisableBuyButton re-enables the buy button, but only when a
		/// box is selected and it has a token, a watch-ad state or a valid cost.
		/// </summary>
		public void EnablePriceUpdate(bool enable)
		{
			priceUpdateEnabled = enable;
			UpdatePrices();
		}

		public void DisableBuyButton()
		{
			buyButtonHandler.SetEnabled(false);
			priceUpdateEnabled = false;
		}
		
		private void Update()
		{
			// Boxes in the WatchAd free state get their prices refreshed on every frame.
			if(selectedItem != null && selectedItem.gachaBox != null && selectedItem.gachaBox.FreeState == GachaBox.Free.WatchAd)
			{
				UpdatePrices();
			}
		}
		
		/// <summary>
		/// Display precedence runs as follows: a held token wins, then the WatchAd free state, then
		/// a hard currency cost, then a soft currency cost. With no selected box, the buy button is
		/// simply disabled.
		/// </summary>
		private void UpdatePrices()
		{			
			if (selectedItem == null || selectedItem.gachaBox == null)
			{
				buyButtonHandler.SetEnabled(false);
				return;
			}
			
			GameObject buttonObj = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonBuy");
			int hcCost = Util.GetHcCost (selectedItem.gachaBox);
			int scCost = Util.GetScCost (selectedItem.gachaBox);
			
			if (priceUpdateEnabled)
			{
				// Set up the cost button highlight
				int tokenCount = Hub.Instance.GachaManager.GetTokenCount (selectedItem.gachaBox.Token);
				UILabel buyButtonLabel = null;
				UILabel disabledButtonLabel = null;
				if (buttonObj != null)
				{
					GameObject primaryButtonObj = EB.Util.GetObjectExactMatch(buttonObj, "PrimaryButtonLabel");
					if (primaryButtonObj != null)
					{
						buyButtonLabel = EB.Util.FindComponent<UILabel>(primaryButtonObj);
					}
					
					GameObject disabledButtonObj = EB.Util.GetObjectExactMatch(buttonObj, "DisabledButtonLabel");
					if (disabledButtonObj != null)
					{
						disabledButtonLabel = EB.Util.FindComponent<UILabel>(disabledButtonObj);
					}
				}

				// enable buy button
				buyButtonHandler.SetEnabled(true);
				
				// control claim all button
				if (tokenCount > 1)
				{
					claimAllButtonHandler.gameObject.SetActive(true);
					UILabel claimButtonLabel = null;
					GameObject claimPrimaryButtonObj = EB.Util.GetObjectExactMatch(claimAllButtonHandler.gameObject, "PrimaryButtonLabel");
					if (claimPrimaryButtonObj != null)
					{
						claimButtonLabel = EB.Util.FindComponent<UILabel>(claimPrimaryButtonObj);
						if (tokenCount >= 10)
						{
							claimButtonLabel.text = EB.Localizer.Format("ID_UI_GACHA_CLAIMCOUNT", 10);
						}
						else
						{
							claimButtonLabel.text = "ID_UI_GACHA_CLAIMALL";
						}
					}
				}
				else
				{
					claimAllButtonHandler.gameObject.SetActive(false);
				}
				
				if (tokenCount > 0)
				{
					// Use one of the tokens
					string tokenImage = selectedItem.gachaBox.TokenImage;
					
					// Only the token cost row is shown when using a token; the token label and
					// image are filled in.
					tokenCostContainer.SetActive(true);
					hardCurrencyCostContainer.SetActive(false);
					softCurrencyCostContainer.SetActive(false);
					
					// A use always spends a single token, whatever the count.
					tokenCostLabel.text = "1";
					tokenTexture.baseTexturePath = tokenImage;
					tokenTexture.alpha = 1.0f;
					tokenAlign.Reposition();
					
					if (buyButtonLabel != null)
					{
						buyButtonLabel.text = "ID_UI_COMMON_USE";
					}
					if (disabledButtonLabel != null)
					{
						disabledButtonLabel.text = "ID_UI_COMMON_USE";
					}
				}	
				// Control the free is available
				else if (selectedItem.gachaBox.FreeState == GachaBox.Free.WatchAd)
				{
					
					tokenCostContainer.SetActive(false);
					hardCurrencyCostContainer.SetActive(false);
					softCurrencyCostContainer.SetActive(false);
					
					if (buyButtonLabel != null)
					{
						buyButtonLabel.text = "ID_UI_COMMON_CLAIM";
					}
					
					if (disabledButtonLabel != null)
					{
						disabledButtonLabel.text = "ID_UI_COMMON_CLAIM";
					}
				}
				else
				{
					// Purchase one of this item
					tokenCostContainer.SetActive(false); 	// turn this off because we are not using tokens to buy a new one.
					
					// A negative cost means the box has no price in that currency. Hard currency
					// wins whenever it is 0 or more: a hard cost of -1 with a soft cost of 500
					// shows the soft row with 500, and both negative disables the button.
					if (hcCost < 0)
					{
						if (scCost >= 0)
						{
							hardCurrencyCostContainer.SetActive(false);
							softCurrencyCostContainer.SetActive(true);
							
							softCurrencyCostLabel.text = scCost.ToString();
							softCurrencyAlign.Reposition();
						}
						else
						{
							// No valid cost at all - disable the button!
							hardCurrencyCostContainer.SetActive(false);
							softCurrencyCostContainer.SetActive(false);
							buyButtonHandler.SetEnabled(false);
						}
					}
					else
					{
						softCurrencyCostContainer.SetActive(false);
						hardCurrencyCostContainer.SetActive(true);
						
						hardCurrencyCostLabel.text = hcCost.ToString();
						hardCurrencyAlign.Reposition();
					}
					
					// WatchAgain boxes keep their cost row but carry the claim label.
					if(selectedItem.gachaBox.FreeState == GachaBox.Free.WatchAgain )
					{
						if (buyButtonLabel != null)
						{
							buyButtonLabel.text = "ID_UI_COMMON_CLAIM";
						}
						
						if (disabledButtonLabel != null)
						{
							disabledButtonLabel.text = "ID_UI_COMMON_CLAIM";
						}
					}
					else
					{
						if (buyButtonLabel != null)
						{
							buyButtonLabel.text = "ID_UI_COMMON_BUY";
						}
						
						if (disabledButtonLabel != null)
						{
							disabledButtonLabel.text = "ID_UI_COMMON_BUY";
						}
					}
				}
			}
			
			// The highlight ready to purchase - whether it's hardcurrency, softcurrency or token
			GameObject highlightObj = EB.Util.GetObjectExactMatch(buttonObj, "Highlight");
			// Lit for a positive hard or soft cost or for WatchAd; a zero cost or a token-only box
			// gets no highlight. This runs even while price updates are disabled.
			highlightObj.SetActive (hcCost > 0 || scCost > 0 || selectedItem.gachaBox.FreeState == GachaBox.Free.WatchAd);
		}

		/// <summary>
		/// Rebuilds the box list from current token counts and set contents, drops the cached rows,
		/// then reselects and centres the previous selection with forceRefresh.
		/// </summary>
		public void RecreateScrollView()
		{
			itemCache.Clear ();
			dynamicScrollView.itemData = GetGachaData();
			dynamicScrollView.Initialize (null);
			SetSelectedItem(selectedItem, true, true);
		}
	}
}
