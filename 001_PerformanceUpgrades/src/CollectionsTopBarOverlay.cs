/*
 * Runs the two-tab bar at the top of the collections area, one tab for collections and one for
 * trade-up, by opening and closing windows on WindowManager's screen layer. Tab clicks and the
 * "set_tradeup" and "set_collections" broadcast events all go through SetState, which acts only
 * when the requested state differs from _currentState. A "set_tradeup" event can carry a car name
 * in targetCarName. SetState uses that name only when it opens CollectionsScreen fresh, searching
 * the items from GetPerformanceSaleItems for a recipe to open, and it clears the name after every
 * call.
 */
using System.Collections.Generic;
using EB;

public class CollectionsTopBarOverlay : Window
{
	private SelectableTab _collectionsTab;
	private SelectableTab _tradeupTab;
	private ScreenState _currentState;
	/// <summary>
	/// Compared against store item names after CarDB.AddCarNamePrefix is applied to them.
	/// </summary>
	private string targetCarName = string.Empty;
	
	protected override void SetupWindow()
	{
		UnityEngine.GameObject collectionsTabObj = Util.GetObjectExactMatch(gameObject, "CollectionsTab");
		_collectionsTab = Util.FindComponent<SelectableTab>(collectionsTabObj);
		UnityEngine.GameObject collectionsTab = Util.FindComponent<UnityEngine.BoxCollider>(collectionsTabObj).gameObject;
		UIEventListener.Get(collectionsTab).onClick += (UnityEngine.GameObject go) =>
		{
			SetState(ScreenState.COLLECTIONS);
		};
		
		UnityEngine.GameObject tradeupTabObj = Util.GetObjectExactMatch(gameObject, "TradeUpTab");
		_tradeupTab = Util.FindComponent<SelectableTab>(tradeupTabObj);
		UnityEngine.GameObject tradeupTab = Util.FindComponent<UnityEngine.BoxCollider>(tradeupTabObj).gameObject;
		UIEventListener.Get(tradeupTab).onClick += (UnityEngine.GameObject go) =>
		{
			SetState(ScreenState.TRADEUP);
		};
		
		// The enum's default value is COLLECTIONS, so without this starting value the
		// SetState(COLLECTIONS) call below would equal _currentState and do nothing.
		_currentState = ScreenState.NONSELECTED;
		SetState(ScreenState.COLLECTIONS);
		
		base.SetupWindow();
	}
	
	private void SetState(ScreenState state)
	{
		// If either tab is missing, the call logs and returns before targetCarName is cleared.
		if(_collectionsTab == null || _tradeupTab == null)
		{
			Debug.LogError("Something is null...");
			return;
		}
		
		if(state != _currentState)
		{
			switch(state)
			{
			case ScreenState.COLLECTIONS:
				_collectionsTab.SetSelected(true);
				_tradeupTab.SetSelected(false);
				
				// close the tradeup screen
				// this is for cases where the player presses the trade up window twice.
				// On PE's the player can move to the trade up window directly.
				EB.Collections.Stack<WindowManager.WindowInfo> windowStack = WindowManager.Instance.GetStack(FastWindowLayer.Screen);
				// The open screens are copied into a separate stack, reversed, and the copy is
				// walked, so the Close calls below do not change the collection being enumerated.
				EB.Collections.Stack<WindowManager.WindowInfo> tempStack =
					new EB.Collections.Stack<WindowManager.WindowInfo>();

				foreach(WindowManager.WindowInfo info in windowStack)
				{
					tempStack.Add(info);
				}
				tempStack.Reverse();

				foreach(WindowManager.WindowInfo info in tempStack)
				{
					string currSScreenName = info.name.ToLower();
					// The match ignores case: every screen whose name contains "collections" is
					// closed, including CollectionsScreen and CollectionsRecipeScreen, except the
					// reveal screen.
					if(currSScreenName.Contains("collections") && currSScreenName != "collectionsrevealscreen")
					{
						WindowManager.Instance.Close(FastWindowLayer.Screen, info.name);
					}
				}

				WindowManager.WindowInfo stickerWindow = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "StickerScreen");
				if(stickerWindow == null)
				{					
					WindowManager.Instance.Open(FastWindowLayer.Screen, "StickerScreen");
				}			

				// close the car select overlay
				bool isShowingOverlay = WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay");
				if (isShowingOverlay)
					WindowManager.Instance.BroadcastToWindows("CloseCarSelectOverlay", null);
				break;
			case ScreenState.TRADEUP:
				
				
				WindowManager.Instance.Close(FastWindowLayer.Screen, "StickerScreen");
				
				// Trying to open the CollectionsScreen if its not already open.
				WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "CollectionsScreen");
				// The target-car lookup is nested here, so a car name is followed only when
				// CollectionsScreen was not already open; otherwise the name is dropped at the end
				// of SetState.
				if (windowInfo == null)
				{
					WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsScreen");
				
					if(!string.IsNullOrEmpty(targetCarName))
					{
						// Find the actual double diamond car and bring up that especific recipe
						// Get the list of exclusions
						string[] listOfManufacturer = Tuning.Instance.ExcludeManufacturers.Split(',');
					
						// get the car brand
						CarDB.CarMetaData carMetadata = CarDB.GetCarMetaData(targetCarName);
					
						bool goodToGo = true;
						foreach(string manufacturer in listOfManufacturer)
						{
							// Each comma-separated entry is tested as a substring of the
							// lowercased car name. Empty entries, such as one left by a trailing
							// comma, are skipped because every string contains the empty string.
							if(carMetadata.name.ToLower().Contains(manufacturer) && !string.IsNullOrEmpty(manufacturer))
							{
								goodToGo = false;
							}
						}
					
						if(goodToGo)
						{
							// Get the list of Performance and Sale Items
							List<EB.Sparx.GameStoreItem> listOfItems = GetPerformanceSaleItems(carMetadata.manufacturer);

							CollectionsItem.ItemData targetGSItem = null;
							// The loop does not stop at the first hit, so if several items map to
							// the same prefixed name, the last one is used.
							foreach(EB.Sparx.GameStoreItem item in listOfItems)
							{
								if(CarDB.AddCarNamePrefix(item.Name) == targetCarName)
								{
									targetGSItem = new CollectionsItem.ItemData(){ gsItem = item };
								}
							}

						
							if(targetGSItem != null)
							{
								WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
								initInfo.data = targetGSItem;
								initInfo.sourceName = "CollectionsTopBarOverlay";
								WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsRecipeScreen", initInfo);
							}
						}
					}
				}
				
				_collectionsTab.SetSelected(false);
				_tradeupTab.SetSelected(true);
				break;
			}
			
			_currentState = state;
		}
		// Runs whether or not the state changed, so a car name from a broadcast never carries over
		// to a later tab click.
		targetCarName = string.Empty;
	}
	
	/// <summary>
	/// Keeps enabled items from the store's "cars" category whose name contains _brand and that
	/// have car metadata under "car_attribute_" plus the item name. An item is added once for every
	/// "collected_car" entry across all its pricings' Buy lists, so it can appear more than once.
	/// </summary>
	public List<EB.Sparx.GameStoreItem> GetPerformanceSaleItems(string _brand)
	{
		List<EB.Sparx.GameStoreItem> gsItems = EB.Sparx.Hub.Instance.GameStoreManager.GetItemsForCategory("cars");
		
		List<EB.Sparx.GameStoreItem> collectedCarItems = new List<EB.Sparx.GameStoreItem>();
		
		foreach (EB.Sparx.GameStoreItem gsItem in gsItems)
		{
			CarDB.CarMetaData metaData = CarDB.GetCarMetaData("car_attribute_" + gsItem.Name);

			if(!gsItem.Enabled || !gsItem.Name.Contains(_brand) || metaData == null)
				continue;
			
			foreach(EB.Sparx.GameStorePricing gsPricing in gsItem.Pricings)
			{
				foreach(EB.Sparx.RedeemerItem rItem in gsPricing.Buy)
				{
					if(rItem.Type == "collected_car")
					{
						collectedCarItems.Add(gsItem);
					}
				}
			}
		}
		
		return collectedCarItems;
	}
	
	
	
	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		if(eventName == "set_tradeup")
		{
			// Only a string parameter sets the target car; a null or other parameter still
			// switches to trade-up. The name is set before SetState because SetState clears it.
			if(parameter != null && parameter.GetType() == typeof(string))
			{
				targetCarName = parameter.ToString();
			}
			SetState(ScreenState.TRADEUP);
		}
		
		if(eventName == "set_collections")
		{
			SetState(ScreenState.COLLECTIONS);
		}
	}

	private enum ScreenState
	{
		COLLECTIONS,
		TRADEUP,
		NONSELECTED,
	}
}
