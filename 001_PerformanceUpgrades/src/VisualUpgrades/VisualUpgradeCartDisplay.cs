/*
 * Shows the contents of a visual upgrade cart in a dynamic scroll view and runs the purchase of
 * those contents. Assigning `cart` subscribes `OnCartChanged`, which updates whether the buy
 * button should show, starts its show or hide transition, and flags a rebuild. `Update` performs
 * that rebuild only after `Awake` has waited for the UI dependencies. Rebuilding makes one row per
 * cart entry, folds matching front and rear rim, rim material and tire pairs into one combined
 * row, and sorts by category. The buy button opens a confirmation popup; on confirm, funds are
 * checked and `BuyCartContents` buys priced items and uses token or unlocked items through the
 * game store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using EB.Sparx;

namespace VisualUpgrades
{
	public class VisualUpgradeCartDisplay : MonoBehaviour
	{
		// Publics
		public EB.Action<String> CartPurchaseComplete;
		public UITransition buyButtonTransition
		{
			get
			{
				return _buyButtonTransition;
			}
			// The assigned value must be non-null, since `GetTransition` is called on it right
			// away; the show transition is snapped back to its start.
			set
			{
				_buyButtonTransition = value;
				UITransition.Transition showBuyButtonTrans = _buyButtonTransition.GetTransition( "SHOW_BUY_BUTTON" );
				if (null != showBuyButtonTrans)
				{
					showBuyButtonTrans.JumpToStart();
				}
			}
		}
		/// <summary>
		/// True when the cart was non-empty at the last `OnCartChanged`; `Awake` sets it false.
		/// </summary>
		public bool IsBuyButtonAvailable
		{
			get;
			private set;
		}
		public VisualUpgradeCarHelper VisualUpgradeCarHelper;

		/// <summary>
		/// sets the cart whose contents will be displayed in the cart screen and bought when the player purchases the cart contents
		/// </summary>
		/// <value>The cart.</value>
		public VisualUpgradeCart cart
		{
			get
			{
				return _cart;
			}
			// Unsubscribes from the previous cart before subscribing to the new one, so a replaced
			// cart no longer triggers rebuilds; `OnDestroy` assigns null to detach.
			set
			{
				if( _cart != null )
				{
					_cart.OnContentsChanged -= OnCartChanged;
				}
				_cart = value;
				if(_cart != null)
				{
					_cart.OnContentsChanged += OnCartChanged;
				}
			}
		}

		/// <summary>
		/// called when the cart changes
		/// </summary>
		public void OnCartChanged()
		{
			bool oldBuyButtonAvailable = IsBuyButtonAvailable;
			IsBuyButtonAvailable = !_cart.IsEmpty();
			// A transition is scheduled only when availability flips; adding a second item to a
			// non-empty cart leaves it true and schedules nothing.
			if (oldBuyButtonAvailable != IsBuyButtonAvailable)
			{
				ScheduleBuyButtonTransition();
			}
			// The rebuild is deferred to `Update`, so several changes in one frame cause a single
			// rebuild, and none happens before dependencies are ready.
			_mustRefreshCart = true;
		}

		// helper structs
		/// <summary>
		/// support class to house the many data types used by the various ScrollView plugins that are used by this screen
		/// </summary>
		/// <typeparam name="DATA">The 1st type parameter.</typeparam>
		/// <typeparam name="INFO">The 2nd type parameter.</typeparam>
		private class ScrollViewInfo<DATA, INFO>
		{
			/// <summary>
			/// The same list instance is handed to `DynamicScrollView.itemData`, so it is cleared
			/// and refilled in place rather than replaced.
			/// </summary>
			public List<INFO> ItemData;
			/// <summary>
			/// Maps pooled row objects to their `CartItem` component, so the component lookup and
			/// callback wiring happen once per pooled object until the next `Reset`.
			/// </summary>
			public Dictionary<GameObject, DATA> ItemCache;
			public DynamicScrollView DynamicScrollView;
			public UICenterOnInputHandler CenterScrollViewOnInputHandler;
			public GameObject Container;
			public UIPanel MainPanel;
			private bool _scrollViewInitialized;

			public ScrollViewInfo(GameObject dynamicViewContainer)
			{
				Container = dynamicViewContainer;
				CenterScrollViewOnInputHandler = EB.Util.FindComponent<UICenterOnInputHandler>(dynamicViewContainer);
				DynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(dynamicViewContainer);
				MainPanel = EB.Util.FindComponent<UIPanel>(Container);
				ItemCache = new Dictionary<GameObject, DATA>();
				ItemData = new List<INFO>();				
				DynamicScrollView.itemData = ItemData;
			}

			/// <summary>
			/// Clearing `ItemCache` means the next assignment to each pooled row looks up its
			/// `CartItem` again and wraps new callbacks.
			/// </summary>
			public void Reset()
			{
				ItemData.Clear();
				ItemCache.Clear();
			}

			/// <summary>
			/// refreshes the scroll view
			/// </summary>
			public void RefreshScrollView() 
			{
				// The first call initializes the scroll view; every later call recreates it from
				// the current `ItemData`.
				if(_scrollViewInitialized)
				{
					DynamicScrollView.RecreateScrollView ();
				}
				else
				{
					DynamicScrollView.Initialize();
					_scrollViewInitialized = true;
				}
				MainPanel.singleFrameUpdate = true;
			}
		}
		
		// Privates
		private ScrollViewInfo<CartItem, CartItem.ItemData> _cartScrollView;
		private bool _dependenciesReady;
		private UITransition _buyButtonTransition;
		private SharedComponentButtonInputHandler _buyButton;
		private VisualUpgradeCart _cart;
		/// <summary>
		/// Starts as `Uninitialized` (0) and is only changed by `ScheduleBuyButtonTransition` and
		/// its completion callback.
		/// </summary>
		private BuyButtonTransitionState _buyButtonTransitionState; 
		private bool _mustRefreshCart;

		private enum BuyButtonTransitionState
		{
			Uninitialized = 0,
			ShowInProgress,
			ShowComplete,
			HideInProgress,
			HideComplete
		};
		
		/// <summary>
		/// Maps the current state to its transition and to a progress on a shared scale where 0 is
		/// hidden and 1 is shown. Hide progress is inverted, e.g. `HideInProgress` at
		/// `CurrentProgress` 0.25 gives 0.75. Returns a null transition when `buyButtonTransition`
		/// is unset.
		/// </summary>
		private void GetActiveTransitionInfo(out UITransition.Transition transition, out float progress)
		{
			transition = null;
			progress = 0f;
			if (null != buyButtonTransition) 
			{
				switch (_buyButtonTransitionState) 
				{
					case BuyButtonTransitionState.ShowInProgress:
						transition = buyButtonTransition.GetTransition("SHOW_BUY_BUTTON");
						progress = transition.CurrentProgress; 
						break;
					case BuyButtonTransitionState.ShowComplete:
						transition = buyButtonTransition.GetTransition("SHOW_BUY_BUTTON");
						progress = 1f; // full progress
						break;
					case BuyButtonTransitionState.HideInProgress:
						transition = buyButtonTransition.GetTransition("HIDE_BUY_BUTTON");
						progress = 1f - transition.CurrentProgress; 
						break;
					case BuyButtonTransitionState.HideComplete:
						transition = buyButtonTransition.GetTransition("HIDE_BUY_BUTTON");
						progress = 0f;
						break;
					// `Uninitialized` lands here and is treated as a show at 0, i.e. hidden.
					default:
						transition = buyButtonTransition.GetTransition("SHOW_BUY_BUTTON");
						progress = 0f;
						break;
				};
				progress = Mathf.Clamp(progress, 0f, 1f);
			}
		}

		private void ScheduleBuyButtonTransition()
		{
			BuyButtonTransitionState endState;
			UITransition.Transition activeTransition;
			float activeProgress;
			// `activeTransition` is dereferenced below, so `buyButtonTransition` must be assigned
			// before the cart first changes.
			GetActiveTransitionInfo(out activeTransition, out activeProgress);

			if (activeTransition.IsPlaying)
			{
				// Bring to end.
				activeTransition.JumpToEnd();
			}

			// Activate new transition
			string newTransition;
			float newProgress;
			// The new transition resumes from how visible the button is. Example: reversing a hide
			// at shared progress 0.3 starts SHOW at 0.3, and hiding a fully shown button (1)
			// starts HIDE at 0.
			if (IsBuyButtonAvailable)
			{
				newTransition = "SHOW_BUY_BUTTON";
				endState = BuyButtonTransitionState.ShowComplete;
				_buyButtonTransitionState = BuyButtonTransitionState.ShowInProgress;
				newProgress = activeProgress;
			}
			else
			{
				newTransition = "HIDE_BUY_BUTTON";
				endState = BuyButtonTransitionState.HideComplete;
				_buyButtonTransitionState = BuyButtonTransitionState.HideInProgress;
				newProgress = 1f - activeProgress;
			}

			UITransition.Transition transition = buyButtonTransition.GetTransition(newTransition);
			// `endState` is captured by the completion delegate, which records the finished state;
			// the action is wrapped with the `UiAnimation` blocker flag.
			transition.JumpToProgressSafe(newProgress, true, BlockingUiAction.Wrap(this, 
                FastBlockerFlag.UiAnimation, delegate()
					{
						this._buyButtonTransitionState = endState;
			}));
		}

		/// <summary>
		/// Called by the scroll view each time a pooled row object receives an entry from
		/// `ItemData`.
		/// </summary>
		private void HandleItemDataAssignment(GameObjectItemPool.Item item)
		{
			CartItem cartItem;
			if (_cartScrollView.ItemCache.ContainsKey(item.gameObject))
			{
				cartItem = _cartScrollView.ItemCache[item.gameObject];
			}
			else
			{
				cartItem = EB.Util.FindComponent<CartItem>(item.gameObject);
				// Both callbacks capture this row's `cartItem`, which stays valid because the pair
				// is cached per pooled object.
				cartItem.onRemoveFromCartCallback = EB.SafeAction.Wrap(this, delegate() { OnRemoveFromCart(cartItem); });
				cartItem.onEnterRemovalState = EB.SafeAction.Wrap(this, delegate() { ResetRemovalStateForAllOthers(cartItem); });
				_cartScrollView.ItemCache[item.gameObject] = cartItem;
			}
			// `as` yields null when the pooled data is not a `CartItem.ItemData`.
			CartItem.ItemData data = item.data as CartItem.ItemData;
			cartItem.SetData(data);
		}

		private void RepopulateScrollView () 	
		{
			// The assignment callback is set on every rebuild, before the list is reset and
			// refilled.
			_cartScrollView.DynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
			_cartScrollView.Reset();

			List<EB.Collections.Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>> items = cart.GetItemsInCategories();

			for(int i=0; i < items.Count; i++)
			{
				EB.Collections.Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> item = items[i];
				CarDB.VISUAL_UPGRADE_CATEGORY category = item.Item1;
				CarDB.VisualUpgradeMetaData vuMetaData = item.Item2;
				CartItem.ItemData itemData = new CartItem.ItemData();
				itemData.VUMetaData = vuMetaData;
				// The CarDB category is mapped to a screen category, which later drives merging,
				// sorting and the icon path.
				itemData.Category = ScreenVUCategory.ToScreenCategory(category);
				itemData.ItemName = vuMetaData.visualUpgradeName;
				itemData.TexturePath = Utils.GetCategoryIconPath( itemData.Category );
				VisualUpgradeCart.GetPrice(vuMetaData.visualUpgradeName, out itemData.softCurrencyPrice, out itemData.hardCurrencyPrice, out itemData.tokenName);
				_cartScrollView.ItemData.Add(itemData);
			}

			CartItem.ItemData frontItemData;
			CartItem.ItemData rearItemData;
			// A matched pair becomes one row: the rear entry is removed, and the front entry takes
			// the combined category and summed prices. Example: front 100 soft plus rear 100 soft
			// gives one `RIM_COMBINED` row at 200. The three checks run in order, each on the list
			// left by the previous one.
			if (HasMatchingRimTypes( _cartScrollView.ItemData, out frontItemData, out rearItemData ))
			{
				_cartScrollView.ItemData.Remove (rearItemData);
				frontItemData.Category = ScreenVUCategory.SCREEN_CATEGORY.RIM_COMBINED;
				frontItemData.hardCurrencyPrice += rearItemData.hardCurrencyPrice;
				frontItemData.softCurrencyPrice += rearItemData.softCurrencyPrice;
				frontItemData.tokenCost += rearItemData.tokenCost;
			}

			if (HasMatchingRimMaterials( _cartScrollView.ItemData, out frontItemData, out rearItemData ))
			{
				_cartScrollView.ItemData.Remove (rearItemData);
				frontItemData.Category = ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_COMBINED;
				frontItemData.hardCurrencyPrice += rearItemData.hardCurrencyPrice;
				frontItemData.softCurrencyPrice += rearItemData.softCurrencyPrice;
				frontItemData.tokenCost += rearItemData.tokenCost;
			}

			if (HasMatchingTireTypes( _cartScrollView.ItemData, out frontItemData, out rearItemData ))
			{
				_cartScrollView.ItemData.Remove (rearItemData);
				frontItemData.Category = ScreenVUCategory.SCREEN_CATEGORY.TIRE_COMBINED;
				frontItemData.hardCurrencyPrice += rearItemData.hardCurrencyPrice;
				frontItemData.softCurrencyPrice += rearItemData.softCurrencyPrice;
				frontItemData.tokenCost += rearItemData.tokenCost;
			}

			// Sorts ascending by category enum value; the comparison subtracts the two values.
			_cartScrollView.ItemData.Sort((CartItem.ItemData x, CartItem.ItemData y) => { return x.Category - y.Category; });

			// Must run after sorting, since the scroll view reads `ItemData` directly.
			_cartScrollView.RefreshScrollView();
		}

		/// <summary>
		/// If several entries share a front or rear category, the last one scanned is used. The
		/// pair matches when both item names give the same tire prefix from the helper.
		/// </summary>
		private bool HasMatchingTireTypes(List<CartItem.ItemData> itemData, out CartItem.ItemData frontItem, out CartItem.ItemData rearItem)
		{
			bool hasMatchingItems = false;
			frontItem = null;
			rearItem = null;
			for (int i = 0; i < itemData.Count; i++)
			{
				CartItem.ItemData item = itemData[i];
				switch (item.Category) 
				{
					case ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT:
						frontItem = item;
					break;
					case ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR:
						rearItem = item;
					break;
				}
			}

			if (frontItem != null && rearItem != null)
			{
				string tirePrefix0 = VisualUpgradeCarHelper.GetTirePrefixFromName(frontItem.ItemName);
				string tirePrefix1 = VisualUpgradeCarHelper.GetTirePrefixFromName(rearItem.ItemName);
				if (tirePrefix0 == tirePrefix1)
				{
					hasMatchingItems = true;
				}
			}
			
			return hasMatchingItems;
		}

		private bool HasMatchingRimMaterials(List<CartItem.ItemData> itemData, out CartItem.ItemData frontItem, out CartItem.ItemData rearItem)
		{
			bool hasMatchingItems = false;
			frontItem = null;
			rearItem = null;
			for (int i = 0; i < itemData.Count; i++)
			{
				CartItem.ItemData item = itemData[i];
				switch (item.Category) 
				{
					case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
						frontItem = item;
					break;
					case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
						rearItem = item;
					break;
				}
			}

			// Rim materials match only on identical item names, not on a prefix.
			if (frontItem != null && rearItem != null)
			{
				if (frontItem.ItemName == rearItem.ItemName)
				{
					hasMatchingItems = true;
				}
			}
			
			return hasMatchingItems;
		}

		// When the list holds front and rear rims of the same type,
		// return true, and return a reference to the item to keep as the VU rim type
		// and to the one that will be deleted.
		private bool HasMatchingRimTypes(List<CartItem.ItemData> itemData, out CartItem.ItemData frontItem, out CartItem.ItemData rearItem)
		{
			bool hasMatchingItems = false;
			frontItem = null;
			rearItem = null;
			for (int i = 0; i < itemData.Count; i++)
			{
				CartItem.ItemData item = itemData[i];
				switch (item.Category) 
				{
				case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT:
					frontItem = item;
					break;
				case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR:
					rearItem = item;
					break;
				}
			}
			if (frontItem != null && rearItem != null)
			{
				// Compared by rim prefix, so different full names with the same prefix still merge
				// into one combined row.
				string rimNamePrefix0 = VisualUpgradeCarHelper.GetRimPrefixFromName(frontItem.ItemName);
				string rimNamePrefix1 = VisualUpgradeCarHelper.GetRimPrefixFromName(rearItem.ItemName);
				if (rimNamePrefix0 == rimNamePrefix1)
				{
					hasMatchingItems = true;
				}
			}
			
			return hasMatchingItems;
		}

		private void OnRemoveFromCart(CartItem item)
		{
			// The screen category is converted back to the CarDB category the cart uses; the
			// cart's change event then drives the rebuild.
			_cart.Remove(ScreenVUCategory.ToCarDBCategory(item.itemData.Category), item.itemData.VUMetaData);
		}

		/// <summary>
		/// Clears the delete icon flag on the data of rows whose name differs, and turns removal
		/// state off on every other cached component. Both are updated because pooled rows are
		/// rebound from the data.
		/// </summary>
		private void ResetRemovalStateForAllOthers(CartItem removalItem)
		{
			_cartScrollView.ItemData.ForEach((CartItem.ItemData itemData) =>
			{
				if (!itemData.ItemName.Equals(removalItem.itemData.ItemName))
				{
					itemData.showDeleteItemIcon = false;
				}
			});
			foreach(KeyValuePair<GameObject, CartItem> kvp in _cartScrollView.ItemCache)
			{
				if (kvp.Value != removalItem)
				{
					kvp.Value.SetRemovalState(false);
				}
			}
		}

		/// <summary>
		/// Coroutine that builds store requests from the cart and re-checks funds against the store
		/// prices. It sends buy orders first and use-item requests only if buying succeeded, then
		/// reports the outcome through `CartPurchaseComplete`.
		/// </summary>
		private IEnumerator BuyCartContents()
		{
			EB.Debug.Log("VUCartDisplay > BuyCartContents");

            int spentHC = 0;
            int spentSC = 0;

			// The server transaction blocker is removed on both exits: the failed funds check and
			// the end of the coroutine.
			BusyBlockerManager.Instance.AddBlocker( FastBlockerFlag.ServerTransaction );
			
			List<string> cartItemIDs = new List<string>();
			List<CarDB.VisualUpgradeMetaData> cartItems = cart.GetItems();
			for(int i=0; i < cartItems.Count; ++i)
			{
				CarDB.VisualUpgradeMetaData cartItem = cartItems[i];
				// Null cart entries are skipped and never reach the store.
				if (cartItem != null)
				{
					cartItemIDs.Add( cartItem.visualUpgradeName );
				}
			}

			EB.Debug.Log("VUCartDisplay > BuyCartContents > Items in cart:" + cartItemIDs.Count);

			// build order data to buy cart items
			Hashtable context = new Hashtable();
			// The same context, carrying the active car id, goes with every buy order and with
			// `UseItems`.
			context["carId"] = Profile.Instance.ActiveCarId;

			// buy cart contents
			List<GameStoreBuyOrder> buyOrders = new List<GameStoreBuyOrder>();
			List<GameStoreItem> useItems = new List<GameStoreItem>();
			StringBuilder errors = new StringBuilder();
			foreach(string itemID in cartItemIDs)
			{
				// if it is unlocked for all cars or we have a token for it, "purchase" it with zero cost
				// do not pass hc/sc totals as the player has already paid to put the item in the cart
				// it is simply being exchanged for an inventory item at this point
				if (FastUtils.GetVUIsUnlockedForAllCars(itemID) || FastUtils.GetVUTokenCount(itemID) > 0)
				{
					// The usable inventory item is looked up under the upgrade name with the
					// `_item` suffix.
					GameStoreItem useTokenGSItem = Hub.Instance.GameStoreManager.GetItem(itemID + "_item");
					if (null != useTokenGSItem)
					{
						useItems.Add(useTokenGSItem);
					}
					else
					{
						errors.AppendFormat("Cart Item '{0}' is not in the GameStore (token).\n", itemID);
					}
				}
				else
				{
					GameStoreItem purchaseGSItem = Hub.Instance.GameStoreManager.GetItem(itemID);
					if (null != purchaseGSItem)
					{
						int cost;
						// The cheapest soft currency pricing is tried first, and its cost is added
						// to `spentSC` before the null check.
						GameStorePricing pricing = FastUtils.GetCheapestGameStorePricing(purchaseGSItem, "sc", out cost);
                        spentSC += cost;
						if(pricing == null)
						{
							// Falls back to hard currency pricing when no soft currency pricing
							// exists.
							pricing = FastUtils.GetCheapestGameStorePricing(purchaseGSItem, "hc", out cost);
                            spentHC += cost;
						}

						if (null != pricing)
						{							
							buyOrders.Add(new GameStoreBuyOrder(pricing, 1, context));
						}
						else
						{
							errors.AppendFormat("Cart Item '{0}' has a GameStore entry but no Pricing.\n", itemID);
						}
					}
					else
					{
						errors.AppendFormat("Cart Item '{0}' is not in the GameStore (currency).\n", itemID);
					}
				}

			}

			// Item errors are logged together, but the purchase continues with the items that did
			// resolve.
			if (errors.Length > 0)
			{
				errors.Insert(0, "BuyCartContents Errors:\n");
				EB.Debug.LogError(errors);
			}

		    CurrencyUIUtils.SufficientFundsCheckResults checkResults =
		        CurrencyUIUtils.SufficientFundsCheckResults.FAILED;
		    bool checkComplete = false;
            // The callback may arrive later, so the loop below yields each frame until
            // `checkComplete` is set.
            CurrencyUIUtils.RunSufficientFundsChecks(
                spentHC, 
                spentSC, 
                0, 
                delegate(CurrencyUIUtils.SufficientFundsCheckResults results)
                {
                    checkResults = results;
                    checkComplete = true;
                });

		    while (!checkComplete)
		    {
		        yield return null;
		    }

		    // `SENT_TO_STORE` opens the store and then still continues to the purchase; only
		    // `FAILED` stops here.
		    if (checkResults == CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE)
            {
                this.HandleGotoStore();
            }
            else if (checkResults == CurrencyUIUtils.SufficientFundsCheckResults.FAILED)
            {
                BusyBlockerManager.Instance.RemoveBlocker( FastBlockerFlag.ServerTransaction );
                yield break;
            }

			EB.Debug.Log(string.Format("VUCartDisplay > BuyCartContents > trying to buy {0} items ...", buyOrders.Count));
			string criticalError = null;
			// When there are no buy orders and no items to use, no store call is made, and the run
			// counts as success.
			if (buyOrders.Count > 0 || useItems.Count > 0)
			{
				bool purchaseComplete = false;
				if (buyOrders.Count > 0)
				{
					Hub.Instance.GameStoreManager.BuyItems(
						buyOrders.ToArray(), 
						EB.SafeAction.Wrap<string, List<RedeemerItem>>(this, 
							delegate(string err, List<RedeemerItem> result)
							{
								if (false == string.IsNullOrEmpty(err))
								{							
									EB.Debug.LogError(err);
									criticalError = err;
								}
								else
								{
									purchaseComplete = true;
								}
							}
						), 
						true);
				}
				else
				{
					purchaseComplete = true;
				}

				// Waits until `BuyItems` reports success or an error sets `criticalError`.
				while (!purchaseComplete && string.IsNullOrEmpty(criticalError))
				{
					yield return 0;
				}

				if (string.IsNullOrEmpty(criticalError))
				{
					bool useItemsComplete = false;
					if (useItems.Count > 0)
					{
						Hub.Instance.GameStoreManager.UseItems(
							useItems.ToArray(), 
							context,
							EB.SafeAction.Wrap<string, List<RedeemerItem>>(this, delegate(string err, List<RedeemerItem> result) 
							{ 
								if (false == string.IsNullOrEmpty(err))
								{							
									EB.Debug.LogError(err);
									criticalError = err;
								}
								else
								{
									useItemsComplete = true;
								}	
							})
						);
					}
					else
					{
						useItemsComplete = true;
					}

					// Waits the same way for `UseItems`, which is only called when buying raised
					// no error.
					while (!useItemsComplete && string.IsNullOrEmpty(criticalError))
					{
						yield return 0;
					}
				}

		
				if (false == string.IsNullOrEmpty(criticalError))
				{
					EB.Debug.LogError ("VUCartDisplay > BuyCartContents > critical error:\n" + criticalError);
				}
				else
				{
					EB.Debug.Log("VUCartDisplay > BuyCartContents > items bought");
				}
			}


			BusyBlockerManager.Instance.RemoveBlocker( FastBlockerFlag.ServerTransaction );

			// Succeeded?
			if(string.IsNullOrEmpty(criticalError))
			{
				cart.Reset();

				// Play purchase sound
				if(spentHC > 0)
				{
				    UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency");
				}
				else if(spentSC > 0)
				{
				    UIAudioManager.Instance.PlayAudio("ff7_ui_buy_soft_currency");
				}
			}


			if (null != CartPurchaseComplete)
			{
				CartPurchaseComplete(criticalError);
			}

			yield break;
		}

		private void HandleGotoStore()
		{
			WindowManager.Instance.Open(
				FastWindowLayer.Popup, 
				"CurrencyStore_Screen", 				
				null,
				null);
		}

		private void OnBuyClick()
		{
			// get the cart total & submit to GameStore
			VisualUpgradesPurchaseConfirmation_Popup.InitInfo initInfo = new VisualUpgradesPurchaseConfirmation_Popup.InitInfo();
			// The popup receives the item count and the cart's own totals for soft currency, hard
			// currency and tokens.
			initInfo.cartItemCount = cart.GetNumItems();
			cart.GetTotalPrice(out initInfo.softCurrencyCost, out initInfo.hardCurrencyCost, out initInfo.vuTokens);
			WindowManager.WindowInitInfo initData = new WindowManager.WindowInitInfo();
			initData.data = initInfo;
			initData.sourceName = gameObject.name;
			WindowManager.Instance.Open(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup", initData, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo result)
				{
					if (result.closingData != null && (int) result.closingData.data == 0) // index of "purchase" option
					{
						this.OnPurchaseConfirmed();
					}
			}));
		}

		/// <summary>
		/// Does nothing on an empty cart. Checks funds against the cart's totals, starts
		/// `BuyCartContents` only on `SUFFICIENT`, and opens the store on `SENT_TO_STORE`.
		/// </summary>
		private void OnPurchaseConfirmed()
		{
			if (false == cart.IsEmpty())
			{
				int hardCurrencyCost, softCurrencyCost;
				List<string> vuTokens;
				cart.GetTotalPrice(out softCurrencyCost, out hardCurrencyCost, out vuTokens);

			    CurrencyUIUtils.RunSufficientFundsChecks(
			        hardCurrencyCost, 
                    softCurrencyCost, 
                    0,
			        EB.SafeAction.Wrap(this, 
			        delegate(CurrencyUIUtils.SufficientFundsCheckResults result)
			        {
			            if (result == CurrencyUIUtils.SufficientFundsCheckResults.SUFFICIENT)
			            {
			                StartCoroutine(BuyCartContents());
			            }
			            else if (result == CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE)
			            {
                            HandleGotoStore();
			            }
			        }));
			}
		}

		private void OnUIDependenciesReady()
		{
			// The scroll view components are found from this object, and the buy button is taken
			// from under `PurchaseButton`.
			_cartScrollView = new ScrollViewInfo<CartItem, CartItem.ItemData>(gameObject);
			_buyButton = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "PurchaseButton");
			_buyButton.onClick += delegate(GameObject go)
			{
				this.OnBuyClick();
			};

			// Enables the deferred rebuild in `Update`; cart changes before this only leave
			// `_mustRefreshCart` set.
			_dependenciesReady = true;
		}

		private void Awake()
		{
			IsBuyButtonAvailable = false;
			List<UIDependency> uiDependencies = EB.UIUtils.GetUIDependencies(this);
			// `OnUIDependenciesReady` runs only after the dependencies listed for this component
			// are ready.
			EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnUIDependenciesReady), uiDependencies);
		}

		private void Update()
		{
			if (_mustRefreshCart && _dependenciesReady)
			{
				_mustRefreshCart = false;
				// The flag is cleared first, so a change raised during the rebuild schedules
				// another one for a later frame.
				RepopulateScrollView();
			}
		}

		private void OnDestroy()
		{
			cart = null;
		}
	}
}
