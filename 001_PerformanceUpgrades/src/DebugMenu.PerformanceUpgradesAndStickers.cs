/*
 * Draws two debug panels with Unity's immediate-mode GUILayout: performance-upgrade tools and
 * sticker-set tools. Each collapsible section stays open through a DebugMenu field that
 * ShowUiDebugBool toggles, and its buttons post requests to Hub.Instance.ApiEndPoint or act on
 * local managers. The _puData hashtable holds a counter of pending add-part requests. Each
 * add-part request from the class "+ ALL" and per-part "+" buttons raises it, and that request's
 * callback lowers it. While the counter is above zero, the "+ ALL" buttons are hidden. Every
 * Begin* layout call is matched by an End* in the same pass, so the layout stays balanced.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EB;
using Debug = EB.Debug;
using EB.Sparx;

public partial class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Builds the performance-upgrade panel on every GUI pass; all state that must survive between
	/// passes lives in DebugMenu fields such as _puData, _classOpen and the
	/// _performanceUpgradesDisplayed* hashtables.
	/// </summary>
	private void Draw_PerformanceUpgrades()
	{
		// The label shows the negation of DoNotLoadCarTuning, so "Enabled: True" means tuning is
		// loaded; clicking flips the flag.
		if (GUILayout.Button("Toggle Sparx CarTuning - Enabled: " + !DebugSettings.DoNotLoadCarTuning))
		{
			DebugSettings.DoNotLoadCarTuning = !DebugSettings.DoNotLoadCarTuning;
		}
		
		// Widths follow the screen; for example, with Screen.width 1920, w is 960, partButtonWidth
		// is 192 and attrWidth is 720.
		float w = Screen.width * 0.5f;
		float partButtonWidth = w / 5f;
		float attrWidth = w * 3f/4f;
		GUILayoutOption[] partButtonWidthLayoutParams = new GUILayoutOption[]{GUILayout.Width(partButtonWidth)};
		GUILayoutOption[] attrWidthLayoutParams = new GUILayoutOption[]{GUILayout.Width(attrWidth)};
		GUIStyle buttonConsoleStyle = new GUIStyle();
		// The 1x1 translucent black texture is made once and cached in a field, so it is not
		// allocated again on each GUI pass.
		if (_uiBlackBgTexture == null) _uiBlackBgTexture = MakeTex(1, 1, new Color(0, 0, 0, 0.8f));
		buttonConsoleStyle.normal.background = _uiBlackBgTexture;
		// Opens the vertical group that the EndVertical at the end of the method closes; an early
		// return between them would leave the layout unbalanced.
		GUILayout.BeginVertical(buttonConsoleStyle);
				
		ShowUiDebugBool("Add Parts To Inventory", ref _addPerfUpgradePartsOpen, "SHOW", "HIDE", 0f);
		// Seeding the counter with 0 is needed because the (int) casts below would throw on the
		// null that a Hashtable returns for a missing key.
		if (_puData == null)
		{
			_puData = new Hashtable();
			_puData["inventoryAdditionRequests"] = 0;
		}
		if (_addPerfUpgradePartsOpen)
		{
			GUILayoutOption[] threeButtonType = new GUILayoutOption[]{GUILayout.Width(partButtonWidth)};
			EndPoint endPoint = Hub.Instance.ApiEndPoint;		
			CarDB.CAR_CLASS[] carClasses = Util.GetEnumValues<CarDB.CAR_CLASS>();
			foreach (CarDB.CAR_CLASS carClass in carClasses)
			{
				// A Hashtable yields null for an unseen class, so the entry is set to false before
				// the (bool) cast on the next line.
				if (_classOpen[carClass] == null) _classOpen[carClass] = false;
				string carClassName = CarDB.GetCarClassName(carClass);
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				_classOpen[carClass] = GUILayout.Toggle((bool)_classOpen[carClass], string.Format("Class '{0}'", carClassName.ToString()));
				GUI.color = Color.green;
				// While any add-part request is pending, every class row shows the remaining count
				// instead of "+ ALL". The per-part "+" buttons further down are not gated by this
				// check.
				int inventoryAdditionRequests = (int)_puData["inventoryAdditionRequests"];
				if (inventoryAdditionRequests > 0)
				{
					GUILayout.Label("server requests remaining: " + inventoryAdditionRequests);
				}
				else if (GUILayout.Button("+ ALL", threeButtonType))
				{
					// Queues one request per category for variants 1 to 3, so with N categories
					// one click sends 3N requests and raises the counter by 3N in the same pass.
					foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY category in Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>())
					{
						// Variants run from 1 to 3; the same range builds the per-part rows below,
						// so "+ ALL" covers exactly the rows listed.
						for (int i = 1; i < 4; ++i)
						{
							Request request = endPoint.Post("/performance_upgrades/unittest-addpart");
							request.AddData("api", 1);
							string upgradePartName = FastUtils.GetUpgradePartInventoryName(carClass, i, category);
							request.AddData("upgradePart", upgradePartName);
							request.AddData("nonce", EB.Sparx.Nonce.Generate());
							// Each request is sent without retries.
							request.numRetries = 0;
							_puData["inventoryAdditionRequests"] = (int)_puData["inventoryAdditionRequests"] + 1;
							// The decrement ignores the result, so a failed request lowers the
							// counter just as a successful one does. BlockingUiAction.Wrap ties
							// the callback to this component under the ServerTransaction blocker
							// flag.
							endPoint.Service(request, BlockingUiAction.Wrap<Response>(this, FastBlockerFlag.ServerTransaction, (result) => {
								_puData["inventoryAdditionRequests"] = (int)_puData["inventoryAdditionRequests"] - 1;
							}));
						}
					}
				}
				GUI.color = Color.white;
				GUILayout.EndHorizontal();
				if ((bool)_classOpen[carClass])
				{
					foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY category in Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>())
					{
						for (int variant = 1; variant < 4; ++variant)
						{
							GUI.color = Color.white;
							string upgradePartName = FastUtils.GetUpgradePartInventoryName(carClass, variant, category);
							// The count is read from the local inventory on each pass, so it
							// changes only when the InventoryManager's data changes.
							int count = Hub.Instance.InventoryManager.GetCount(upgradePartName);
							GUILayout.BeginHorizontal();
							GUILayout.Label(upgradePartName, partButtonWidthLayoutParams);
							GUILayout.Label("x" + count, partButtonWidthLayoutParams);
							GUI.color = Color.green;
							// Adds one unit of this exact part and uses the same counter
							// bookkeeping as "+ ALL".
							if (GUILayout.Button("+", partButtonWidthLayoutParams))
							{
								Request request = endPoint.Post("/performance_upgrades/unittest-addpart");
								request.AddData("api", 1);
								request.AddData("upgradePart", upgradePartName);
								request.AddData("nonce", EB.Sparx.Nonce.Generate());
								request.numRetries = 0;
								_puData["inventoryAdditionRequests"] = (int)_puData["inventoryAdditionRequests"] + 1;
								endPoint.Service(request, BlockingUiAction.Wrap<Response>(this, FastBlockerFlag.ServerTransaction, (result) => {
									_puData["inventoryAdditionRequests"] = (int)_puData["inventoryAdditionRequests"] - 1;
								}));
							}
							GUI.color = Color.yellow;
							if (GUILayout.Button("Combine", partButtonWidthLayoutParams))
							{
								// "Combine" posts purchasePart with the part name as partId. It
								// does not touch the pending counter, and its callback does
								// nothing with the response.
								Request request = endPoint.Post("/performance_upgrades/purchasePart");
								request.AddData("api", 1);
								request.AddData("partId", upgradePartName);
								request.AddData("nonce", EB.Sparx.Nonce.Generate());
								request.numRetries = 0;
								endPoint.Service(request, BlockingUiAction.Wrap<Response>(this, FastBlockerFlag.ServerTransaction, (result) => {
									
								}));
							}
							GUI.color = Color.white;
							GUILayout.EndHorizontal();
						}
						GUILayout.Space(10f);
					}
				}
			}
		}
		
		// Lists owned cars. Only cars that have an entry in the upgrade cache get a clickable row
		// with per-category editors.
		ShowUiDebugBool("Show Owned Cars", ref _showOwnedCars, "SHOW", "HIDE", 0f);
		if (_showOwnedCars)
		{
			GUILayout.Label(string.Format("Owned Car Count: {0}", OwnedCarsManager.Instance.OwnedCars.Count));
			Dictionary<string, PerformanceUpgrades.CarUpgradeState> upgradeCache = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesCache();
			
			foreach (OwnedCarsManager.CarRecord carRecord in OwnedCarsManager.Instance.OwnedCars)
			{
				string carId = carRecord.carId;
				CarDB.Recipe recipe = carRecord.recipe;
				CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(recipe.Name);
				Color textColor;
				// The colour rules are: white if the car is available, red if not, and green for
				// the active car, which overrides both.
				if (carRecord.IsAvailable)
				{
					textColor = Color.white;
				}
				else
				{
					textColor = Color.red;
				}
				if(carId == Profile.Instance.ActiveCarId)
				{
					textColor = Color.green;
				}
				
				// The first time a car is seen, its expand flag is seeded to false so that the
				// (bool) cast below cannot hit null.
				if (_performanceUpgradesDisplayedCars[carId] == null)
				{
					_performanceUpgradesDisplayedCars[carId] = false;
					_performanceUpgradesDisplayedPUValues[carId] = 0;
				}
				
				// Cars without a cache entry draw nothing. After a successful UPDATE the car is
				// removed from the cache, so its row disappears until the cache holds it again.
				if (upgradeCache.ContainsKey(carId))
				{
					PerformanceUpgrades.CarUpgradeState carState = upgradeCache[carId];
					
					bool displaying = (bool)_performanceUpgradesDisplayedCars[carId];
					
					GUI.color = textColor;
					// The button shows the recipe name and the car's pi value, and clicking it
					// toggles the per-category details.
					if (GUILayout.Button(string.Format("{0} ({1})", recipe.Name, carRecord.pi)))
					{
						displaying = !displaying;
						_performanceUpgradesDisplayedCars[carId] = displaying;
					}
					GUI.color = Color.white;
					if (displaying)
					{
						PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY[] categories = Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>();
						foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY category in categories)
						{
							GUILayout.BeginHorizontal();
							PerformanceUpgrades.UpgradePartData upgradeData = carState.GetUpgradeData(category);
							
							GUILayout.Label(string.Format("{0}: {1}", category.ToString(), upgradeData.CurrentProgress.Value));
							
							// Editor values are stored per car and category; for example, car
							// "abc" and category X give the key "abc_X".
							string storeKey = carId + "_" + category.ToString();
							// The field is seeded from the server progress only once. After that
							// it keeps the user's edits and does not follow later changes to
							// CurrentProgress.
							if (_performanceUpgradesDisplayedPUValues[storeKey] == null)
							{
								_performanceUpgradesDisplayedPUValues[storeKey] = upgradeData.CurrentProgress.Value;
							}
							int puField = (int)_performanceUpgradesDisplayedPUValues[storeKey];
							int newPuField = IntField(puField, GUILayout.Width(w * 0.3f));
							if (newPuField != puField)
							{
								_performanceUpgradesDisplayedPUValues[storeKey] = newPuField;
							}
							// Sends the value currently in the field as quantity. The category
							// goes as its tag from UPGRADE_CATEGORY_TAGS rather than the enum
							// name.
							if (GUILayout.Button("UPDATE", GUILayout.Width(partButtonWidth)))
							{
								EndPoint endPoint = Hub.Instance.ApiEndPoint;	
								Request request = endPoint.Post("/performance_upgrades/unittest-upgradecar");
								request.numRetries = 0;
								request.AddData("carId", carId);
								request.AddData("quantity", newPuField);
								request.AddData("category", PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[category]);
								request.AddData("nonce", EB.Sparx.Nonce.Generate());
								// This callback is not wrapped in BlockingUiAction. On success it
								// drops the car from the cache and asks the manager to fetch that
								// one car again with no completion callback.
								endPoint.Service(request, (result) => {
									if (result.sucessful)
									{
										upgradeCache.Remove(carId);
										PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(carId, null);
									}
									Debug.Log("result.sucessful:" + result.sucessful);
								});
							}
							GUI.color = Color.white;
							GUILayout.EndHorizontal();
							GUILayout.Label("UpgradeAttributes (" + category.ToString() + ")");
							GUILayout.BeginHorizontal();
							// Lists each display stat's change from the car's current total to the
							// value it has with this category's upgrade stats.
							List<PerformanceUpgrades.UpgradePartData.DisplayStatDelta> diff = PerformanceUpgrades.UpgradePartData.DisplayStat.CompareToExisting(carMetaData, carState.UpgradeAttributeDataTotal, upgradeData.DisplayStats);
							foreach (PerformanceUpgrades.UpgradePartData.DisplayStatDelta delta in diff)
							{
								GUILayout.Label(string.Format("{0}: {1:0.00} -> {2:0.00}", delta.Name, delta.StartValue, delta.EndValue));
							}
							GUILayout.EndHorizontal();
						}
					}
				}
				
			}
		}
		
		ShowUiDebugBool("Show Performance Upgrades Cache contents", ref _showPerfUpgradesCacheOpen, "SHOW", "HIDE", 0f);
		if (_showPerfUpgradesCacheOpen)
		{
			// Dumps every cached car state: the active car is shown in green with white details,
			// and other cars in red with grey details.
			Dictionary<string, PerformanceUpgrades.CarUpgradeState> upgradeDetails = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesCache();
			foreach (var kvp in upgradeDetails)
			{
				PerformanceUpgrades.CarUpgradeState upgradeCarState = kvp.Value;
				bool isActiveCar = (upgradeCarState.CarId == Profile.Instance.ActiveCarId);
				GUI.color = (isActiveCar) ? Color.green : Color.red;
				OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(upgradeCarState.CarId);
				string carIsActiveAppend = (isActiveCar) ? "(active)" : string.Empty;
				string carClass = CarDB.GetCarClassName(car.recipe.CarClass);
				GUILayout.Label(string.Format("(CL: {0}) {1} {2}", carClass, car.recipe.Name, carIsActiveAppend));
				GUI.color = (isActiveCar) ? Color.white : new Color(0.7f, 0.7f, 0.7f);
				GUILayout.Label(upgradeCarState.ToString());
			}
		}
		
		// Prints each static car data entry using its key and its ToString output.
		ShowUiDebugBool("Show Static Car Data", ref _showPerfUpgradesStaticDataOpen, "SHOW", "HIDE", 0f);
		if (_showPerfUpgradesStaticDataOpen)
		{
			Dictionary<string, PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData> upgradeStaticDetails = PerformanceUpgrades.PerformanceUpgradeManager.Instance.staticCarData;
			
			foreach (var kvp in upgradeStaticDetails)
			{
				GUILayout.Label(string.Format("{0}: {1}", kvp.Key, kvp.Value.ToString()));
			}
		}
		
		ShowUiDebugBool("Show Mechanics Data", ref _showPerfUpgradesMechanicsDataOpen, "SHOW", "HIDE", 0f);
		if (_showPerfUpgradesMechanicsDataOpen)
		{
			GUIStyle buttonConsoleStyle2 = new GUIStyle();
			// The grey background texture is cached just like the black one, so it is created only
			// once.
			if (_uiGreyBgTexture == null) _uiGreyBgTexture = MakeTex(1, 1, new Color(0.5f, 0.5f, 0.5f, 0.8f));
			buttonConsoleStyle2.normal.background = _uiGreyBgTexture;
			GUILayout.BeginVertical(buttonConsoleStyle2);
			float labelWidth = Screen.width * 0.15f;
			float valueWidth = Screen.width * 0.2f;
			float btnWidth = Screen.width * 0.1f;
			float btnHeight = 30f;
			PerformanceUpgrades.MechanicsManager mechanicsManager = PerformanceUpgrades.PerformanceUpgradeManager.Instance.MechanicsManager;
			
			PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE[] taskTypes = Util.GetEnumValues<PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE>();
			PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY[] upgradeCategories = Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>();
			// Edits below change the MechanicInfo objects in place on the client; only the hurry
			// button sends anything to the server.
			foreach (PerformanceUpgrades.MechanicsManager.MechanicInfo mechanicInfo in mechanicsManager.Mechanics)
			{
				GUILayout.BeginVertical();
				// CarID
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("CarID", GUILayout.Width(labelWidth));
				// The TextField result is written back on every pass, so typed text changes CarId
				// right away.
				mechanicInfo.CarId = GUILayout.TextField(mechanicInfo.CarId, GUILayout.Width(valueWidth));
				if (GUILayout.Button("Set Default", GUILayout.Width(btnWidth)))
				{
					mechanicInfo.CarId = Profile.Instance.ActiveCarId;
				}
				GUILayout.EndHorizontal();
				
				// Task type
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("TaskType", GUILayout.Width(labelWidth));
				foreach (PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE taskType in taskTypes)
				{
					GUI.color = (mechanicInfo.TaskType == taskType) ? Color.green : Color.white;
					if (GUILayout.Button(taskType.ToString()))
					{
						mechanicInfo.TaskType = taskType;
					}
				}	
				GUILayout.EndHorizontal();
				
				// Category
				if (mechanicInfo.TaskType == PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE)
				{
					GUILayout.BeginHorizontal();
					GUI.color = Color.white;
					GUILayout.Label("Category", GUILayout.Width(labelWidth));
					float catsUsedSpace = labelWidth;
					
					for (int i = 0; i < upgradeCategories.Length; i++)
					{
						PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory = upgradeCategories[i];
						GUI.color = (mechanicInfo.UpgradeCategory == upgradeCategory) ? Color.green : Color.white;
						if (GUILayout.Button(upgradeCategory.ToString(), GUILayout.Width(btnWidth)))
						{
							mechanicInfo.UpgradeCategory = upgradeCategory;
						}
						catsUsedSpace += btnWidth;
						// Wraps the category buttons onto a new row when the used width passes
						// half the screen minus one button, unless this was the last button. For
						// example, with Screen.width 1000, labelWidth is 150, btnWidth 100 and the
						// limit 400; after three buttons the used width is 450, so the row breaks.
						if (i < upgradeCategories.Length - 1 && catsUsedSpace > Screen.width / 2f - btnWidth)
						{
							GUILayout.EndHorizontal();
							GUILayout.BeginHorizontal();
							GUI.color = Color.white;
							GUILayout.Label("Category", GUILayout.Width(labelWidth));
							catsUsedSpace = labelWidth;
						}
					}
					GUILayout.EndHorizontal();
				}
				
				// End Timestamp
				GUILayout.BeginHorizontal();
				GUILayout.Label("TaskEndTimestamp", GUILayout.Width(labelWidth));
				string newTimestamp = GUILayout.TextField(mechanicInfo.TaskEndTimestamp.ToString(), GUILayout.Width(valueWidth));
				int newValue;
				// Text that does not parse as an int, including an empty field or an overflowing
				// number, is dropped. The field then shows the stored value again on the next
				// pass.
				if (int.TryParse(newTimestamp, out newValue))
				{
					mechanicInfo.TaskEndTimestamp = newValue;
				}
				if (GUILayout.Button("Set To Now", GUILayout.Width(btnWidth)))
				{
					mechanicInfo.TaskEndTimestamp = EB.Time.Now;
				}
				GUILayout.EndHorizontal();
				
				GUILayout.Label(string.Format("Time remaining: {0}", FastUtils.FormatDuration(mechanicInfo.TimeRemaining, true)));
				GUILayout.Label(string.Format("Is Free: {0}", mechanicInfo.IsFree ? "Yes" : "No"));
				
				// Posts hurryMechanicWork with this mechanic's car and task ids. No nonce is
				// added, and the response is ignored.
				if (GUILayout.Button("Server Call: hurryMechanicWork"))
				{
					Request request = Hub.Instance.ApiEndPoint.Post("/performance_upgrades/hurryMechanicWork");
					request.AddData("api", 1);
					request.AddData("carId", mechanicInfo.CarId);
					request.AddData("taskId", mechanicInfo.TaskId);
					request.numRetries = 0;
					Hub.Instance.ApiEndPoint.Service(request, (result => {}));
				}
				GUILayout.EndVertical();
				GUILayout.Space(12f);
			}	
			GUI.color = Color.white;
			if (GUILayout.Button("Add Mechanic (client side)"))
			{
				// Adds a mechanic built from an empty Hashtable to the local list only; the server
				// does not learn of it.
				mechanicsManager.Mechanics.Add(new PerformanceUpgrades.MechanicsManager.MechanicInfo(new Hashtable()));
			}
			
			if (GUILayout.Button("Send Update Event"))
			{
				// The delegate is checked for null because invoking an event with no subscribers
				// would throw.
				if (mechanicsManager.OnMechanicsUpdated != null)
				{
					mechanicsManager.OnMechanicsUpdated();
				}
			}
			GUILayout.EndVertical();
		}
		
		ShowUiDebugBool("Show Speedup Items", ref _showPerfUpgradesSpeedupsOpen, "SHOW", "HIDE", 0f);
		if (_showPerfUpgradesSpeedupsOpen)
		{
			GUI.color = Color.white;
			float btnWidth = Screen.width * 0.3f;
			float btnHeight = 30f;
			
			// Lists the store items in the "hurry_items" category. Clicking one grants it through
			// the add-part endpoint by item name, without touching the pending counter.
			foreach (var item in Hub.Instance.GameStoreManager.GetItemsForCategory("hurry_items"))
			{
				GUILayout.BeginHorizontal();
				if (GUILayout.Button(item.Name, GUILayout.Width(btnWidth)))
				{
					EndPoint endPoint = Hub.Instance.ApiEndPoint;	
					Request request = endPoint.Post("/performance_upgrades/unittest-addpart");
					request.AddData("api", 1);
					request.AddData("upgradePart", item.Name);
					request.AddData("nonce", EB.Sparx.Nonce.Generate());
					request.numRetries = 0;
					endPoint.Service(request, BlockingUiAction.Wrap<Response>(this, FastBlockerFlag.ServerTransaction, (result) => {
						
					}));
				}

				InventoryManager inventoryManager = Hub.Instance.InventoryManager;
				int puCount = inventoryManager.GetCount(item.Name);
				// The owned count is drawn in grey when the player has none of that item.
				GUI.color = (puCount > 0) ? Color.white : Color.grey;
				GUILayout.Label(string.Format("({0} owned)", puCount));
				
				
				GUI.color = Color.white;
				GUILayout.EndHorizontal();
			}
		}
		
		// Closes the vertical group opened at the start of the method.
		GUILayout.EndVertical();
	}

	/// <summary>
	/// For each sticker set, draws one row: an expand toggle with the owned/total count, a buy or
	/// use button, seen-sticker tools, and, when expanded, the per-sticker progress.
	/// </summary>
	private void Draw_StickerSets()
	{
		GUI.color = Color.white;
		 
		float btnWidth = Screen.width * 0.3f;
		float btnHeight = 30f;
		
		List<GameStoreItem> stickerSets = StickerUtils.GetStickerSets();
		foreach (GameStoreItem stickerSet in stickerSets)
		{
			int totalSticker = StickerUtils.GetStickers(stickerSet).Count;
			int count = StickerUtils.GetOwnedStickers(stickerSet).Count;
			
			GUI.color = count > 0 ? Color.green : Color.white;
			GUILayout.BeginHorizontal();
			// Each click also writes the set's inventory items to the log, then flips the expand
			// flag. A set without a flag yet starts as expanded.
			if (GUILayout.Button(stickerSet.Name+"      " +  string.Format("{0}/{1}", StickerUtils.GetOwnedStickers(stickerSet).Count, totalSticker), GUILayout.Width(btnWidth)))
			{
				StickerUtils.DebugPrintInventoryItems(stickerSet);
				if (_openStickerSets.Contains(stickerSet.Name))
				{
					_openStickerSets[stickerSet.Name] = !(bool) _openStickerSets[stickerSet.Name];
				}
				else
				{
					_openStickerSets[stickerSet.Name] = true;
				}
			}
			
			GUI.color = Color.white;
			
			string key = string.Empty;
			// The button label has three states: not bought (buy), bought and not used (use), and
			// bought and used.
			if (StickerUtils.IsStickerSetBought(stickerSet) == false )
			{
				key = "BUY - Status: not bought";
			}
			else
			{
				key = StickerUtils.IsStickerSetBoughtAndNotUsed(stickerSet) ? " USE - Status: Bought and not used" : " Status: Bought and Used";
			}
			
			if (GUILayout.Button(key)) 
			{
				// Ownership is checked again at click time. Any set already bought takes the use
				// path, even one whose status says it has been used.
				if (StickerUtils.IsStickerSetBought(stickerSet) == false)
				{
					StickerUtils.Instance.BuyStickerSet(new List<GameStoreItem>(){stickerSet}, this, SafeAction.Wrap<bool, string, List<RedeemerItem>>(this, (response, error, redeemers) => {
						
						// Success means a true response with an empty error. A true response with
						// "nsf" or "disabled" gets a fixed message, any other error text is logged
						// as is, and a false response logs the raw error.
						if (response)
						{
							if (string.IsNullOrEmpty(error))
							{
								Debug.LogError("Successfully bought the sticker " + stickerSet.Name);
							}
							else
							{
								if ( !string.IsNullOrEmpty(error))
								{
									if (error.Equals("nsf"))
									{
										Debug.LogError("Item cannot be claimed...");
									}
									else if (error.Equals("disabled"))
									{
										Debug.LogError("Item already claimed...");
									}
									else
									{
										Debug.Log(error);
									}
								}
							}
						}
						else
						{
							Debug.LogError(error);
						}
						
						// The Data of all returned redeemers is joined with no separator into a
						// single log line.
						string items = string.Empty;
						
						foreach (var redeemer in redeemers)
						{
							items += redeemer.Data;
						}
						
						Debug.LogError("Redeemer items: " + items);
					}));
				}
				else {
					Debug.LogError("About to USE stickerSet: " + stickerSet.Name);
					
					StickerUtils.Instance.UseStickerSet(new List<GameStoreItem>(){stickerSet}, this, SafeAction.Wrap<bool, string, List<RedeemerItem>>(this, (response, error, redeemers) => {
						// Handles the use result with the same branches as the buy result.
						if (response)
						{
							if (string.IsNullOrEmpty(error))
							{
								Debug.LogError("Successfully used the sticker set");
							}
							else
							{
								if ( !string.IsNullOrEmpty(error))
								{
									if (error.Equals("nsf"))
									{
										Debug.LogError("Item cannot be claimed...");
									}
									else if (error.Equals("disabled"))
									{
										Debug.LogError("Item already claimed...");
									}
									else
									{
										Debug.Log(error);
									}
								}
							}
						}
						else
						{
							Debug.LogError(error);
						}
						
						string items = string.Empty;
						
						foreach (var redeemer in redeemers)
						{
							items += redeemer.Data;
						}
						
						Debug.LogError(" Got Redeemer items: " + items);
					}));
					
				}
			}
			
			if (GUILayout.Button("See Stickers"))
			{
				// Marks this set's stickers as seen; the label to the right shows the new seen
				// count on the next pass.
				StickerUtils.UpdateSeenStickers(stickerSet);
			}
			
			if (GUILayout.Button("Print Seen Stickers"))
			{
				List<string> seenST = StickerUtils.GetSeenStickerNames(stickerSet);
				
				foreach (var item in seenST)
				{
					Debug.LogError(item);	
				}
			}
			
			GUILayout.Label(string.Format("Seen Stickers: {0}/{1}",StickerUtils.TotalSeenStickers(stickerSet), totalSticker));
			GUI.color = Color.white;
			GUILayout.EndHorizontal();
			
			// The expanded view lists only "stc" redeemers from every pricing's Buy list.
			if (_openStickerSets.Contains(stickerSet.Name) && (bool)_openStickerSets[stickerSet.Name])
			{
				foreach (GameStorePricing item in stickerSet.Pricings)
				{
					foreach (RedeemerItem subItems in item.Buy)
					{
						if (!subItems.Type.Equals("stc")) continue;
						
						// The inventory name is taken from the redeemer data by replacing
						// "car_attribute_" with "stc_"; for example, "car_attribute_foo" becomes
						// "stc_foo".
						int stickerCount = Hub.Instance.InventoryManager.GetCount(subItems.Data.Replace("car_attribute_", "stc_")); 
						
						// A sticker turns green once the owned count reaches the quantity the
						// pricing asks for.
						GUI.color = stickerCount >= subItems.Quantity ? Color.green : Color.white; 
						GUILayout.Label(string.Format("{0} x{1}/{2}", subItems.Data,stickerCount, subItems.Quantity));
						GUI.color = Color.white;
					}
				}
			}
		}
	}
}
