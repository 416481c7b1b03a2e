/*
 * Draws several pages of an immediate-mode debug menu: a main page, an asset use-count list, a
 * server-request tester and a visual-upgrade browser. Each Draw_ method is called on every GUI
 * pass, so every Begin call must be matched by its End call within the same pass. The server page
 * shares _serverRequestInProgress, _serverResult and _serverSuccess with the response callbacks,
 * which set them when a reply arrives; the next pass then shows the new values. The visual-upgrade
 * page keeps its open and closed flags in _openVisualUpgrades from one frame to the next, so its
 * collapsible sections stay as the user left them.
 */
using UnityEngine;
using System.Collections;
using EB;
using EB.Sparx;
using System.Collections.Generic;
using System;

public partial class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Main page: shows the screen size, sliders for menu zoom and width, details of the logged-in
	/// user, utility buttons, and one button for each registered debug mode.
	/// </summary>
	void Draw_Main()
	{
		GUILayout.Label(string.Format("SCREEN: {0}x{1}", Screen.width, Screen.height));

		GUILayout.BeginHorizontal();
		GUILayout.Label("MENU ZOOM:");
		float prevZoom = _guiZoomLevel;
		_guiZoomLevel = GUILayout.HorizontalSlider(_guiZoomLevel, 0.5f, 2f);
		// PlayerPrefs is written only when the value has moved beyond the 0.01 tolerance, so
		// frames where the slider sits still do not write to disk.
		if(!Util.FloatEquals(prevZoom, _guiZoomLevel, 0.01f)) 
        {
			PlayerPrefs.SetFloat(ZoomKey, _guiZoomLevel);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("MENU WIDTH:");
		float prevWidth = _guiScreenWidth;
		_guiScreenWidth = GUILayout.HorizontalSlider(_guiScreenWidth, 0.35f, 0.95f);
		if(!Util.FloatEquals(prevWidth, _guiScreenWidth, 0.01f))
        {
			PlayerPrefs.SetFloat(WidthKey, _guiScreenWidth);
		}
		GUILayout.EndHorizontal();

        // Each link in the chain is checked, so before login the user block is skipped instead of
        // throwing.
        if (Hub.Instance != null && Hub.Instance.LoginManager != null && Hub.Instance.LoginManager.LocalUser != null)
		{
			EB.Sparx.User user = Hub.Instance.LoginManager.LocalUser;
			GUILayout.Label("LocalUserName: " + (user.HasName ? user.Name : "no name"));
			// ShortName and NamePostfix are shown only when the login manager assigns unique names
			// and the user already has a name.
			if (Hub.Instance.LoginManager.AssignUnique && user.HasName) 
			{
				GUILayout.Label("     ShortName:" + user.ShortName + " NamePostfix:" + user.NamePostfix);
			}
			GUILayout.Label("LocalUID: " + user.Id.Value);
			// Falls back to an empty string when there is no local title.
			string userTitle = (UserTitleManager.Instance.LocalTitle != null ? UserTitleManager.Instance.LocalTitle.localized : string.Empty);
			GUILayout.Label("LocalUserTitle: " + userTitle);
		}
		
		if(GUILayout.Button("Quit"))
			Application.Quit();
		
		if(GUILayout.Button("FPS Toggle"))
			DebugSettings.FpsOn = !DebugSettings.FpsOn;
		
		if (GUILayout.Button("Simulate Disconnect"))
		{
			// The fatal error is raised only while the login manager is Connected; in any other
			// state the button does nothing.
			if(Hub.Instance.LoginManager.State == EB.Sparx.SubSystemState.Connected) 
            {
				Hub.Instance.FatalError("Debug Disconnect");
			}
		}

		// This is done solely for the localization team to be able to test out screens
		// right in a playable build.
        if (GUILayout.Button("Open Loc Canary Screen"))
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "LocTest_Screen");
			// Hides the menu and turns off its input blocking so the popup that was just opened is
			// not covered by it.
			Show = false;
			ToggleBlockingUI(false);
        }

		// The mode list is built lazily on the first draw and reused after that.
		if(_debugMenuModes == null)
			InitializeDebugMenuModeList();
		
		// Add a button for each debug menu mode other than the main one.
		foreach(DebugMenuMode mode in _debugMenuModes) 
		{
			// The && short-circuits, so no button is drawn for Main and a click can never switch
			// to the page already shown.
			if(mode != DebugMenuMode.Main && GUILayout.Button(mode.ToString()))
				SetDebugMode(mode);
		}
	}

	/// <summary>
	/// Returns the parsed integer when the text parses, otherwise the previous value. For example,
	/// typing "12a" or clearing the field returns the old number, which is redrawn on the next
	/// pass, so the field can never stay empty or invalid.
	/// </summary>
	int IntField(int value, params GUILayoutOption[] options)
	{
		string sVal = GUILayout.TextField(value.ToString(), options);
		int val;
		if(int.TryParse(sVal, out val))
		{
			return val;
		}
		return value;
	}

	void Draw_GameCenterChallenges()
	{
	}

	void Draw_Assets()
	{
		// Layout is based on half the screen width: at 1920 px, width is 960 and the count column
		// is 960 × 0.06 = 57.6 px.
		float width = Screen.width*0.5f;

		ShowUiDebugBool("EB.Assets Contents", ref _coreAssetsContentsTestingOpen, "OPEN", "CLOSE", 0.0f);

		float countWidth = width * 0.06f;
		GUILayoutOption countWidthOption = GUILayout.Width(countWidth);

		if (_coreAssetsContentsTestingOpen)
		{
			GUI.color = Color.white;
			GUIStyle boxStyle = new GUIStyle();
			// The 1x1 background texture is created once and cached in a field, not rebuilt every
			// frame.
			if(_uiGreenBgTexture == null) {
				_uiGreenBgTexture = MakeTex(1, 1, new Color(0.0f, 0.50f, 0.0f, 0.8f));
			}
			boxStyle.normal.background = _uiGreenBgTexture;
			GUILayout.BeginVertical(boxStyle);
			
			// Sorted in place with string.CompareTo, which compares by culture, so the order
			// follows the current culture rather than raw character codes.
			List<EB.Collections.Tuple<string,int>> rows = EB.Assets.GetUseCounts();
			// Sort the names alphabetically.
			rows.Sort((EB.Collections.Tuple<string,int> p1, EB.Collections.Tuple<string,int> p2) =>
				{ 
					return p1.Item1.CompareTo(p2.Item1);
				}
			);
			
			for (int i=0; i<rows.Count; i++)
			{
				GUILayout.BeginHorizontal();
				
				GUILayout.Label(rows[i].Item1);
				GUILayout.Label(rows[i].Item2.ToString(), countWidthOption);
				
				// Resets the tint so colour does not carry over to the next row.
				GUI.color = Color.white;
				GUILayout.EndHorizontal();
			}
			
			GUILayout.EndVertical();
		}
	}


	/// <summary>
	/// Server tester: a status box with a scroll view sits above buttons that each send one API
	/// request. Every handler marks the request as in progress and puts "&lt;null&gt;" in the
	/// result; the callback clears the in-progress flag and records success. The result is replaced
	/// only when the response carries a hashtable, so "&lt;null&gt;" remains if it does not.
	/// </summary>
	void Draw_ServerTesting()
	{
		GUIStyle boxStyle = new GUIStyle();

		if(_uiBlackBgTexture == null) {
			_uiBlackBgTexture = MakeTex(1, 1, new Color(0.0f, 0.0f, 0.0f, 0.8f));
		}
		
		boxStyle.normal.background = _uiBlackBgTexture;
		GUILayout.BeginVertical(boxStyle);
	
		GUIStyle scrollbarStyle = new GUIStyle(GUI.skin.verticalScrollbar);
		// On devices the scrollbar is made wider for touch. With _buttonSize 80, it gets 20 px of
		// left padding and a fixed width of 40.
		if(!Application.isEditor)
		{
			scrollbarStyle.padding = new RectOffset((int)_buttonSize / 4, 0, 0, 0);
			scrollbarStyle.fixedWidth = _buttonSize / 2;
			scrollbarStyle.stretchWidth = true;
		}

		_serverTestingScrollPos = GUILayout.BeginScrollView(_serverTestingScrollPos, GUI.skin.verticalScrollbar, scrollbarStyle);
		// The in-progress message takes priority, so the previous result stays hidden until a
		// response arrives.
		if(_serverRequestInProgress)
		{
			GUI.color = Color.yellow;
			GUILayout.Label("Server request in progress ...");
		}
		else if(!string.IsNullOrEmpty(_serverResult))
		{
			GUI.color = _serverSuccess ? Color.green : Color.red;
			GUILayout.Label(_serverResult);
		}
		GUILayout.EndScrollView();

		GUILayout.EndVertical();

        GUI.color = Color.white;
        // All buttons on this page send through this one endpoint.
        EB.Sparx.EndPoint ep = Hub.Instance.ApiEndPoint;
		
		if(GUILayout.Button("POST /performance_upgrades/purchaseUpgrade"))
		{
			// All buttons share one set of state fields. If two requests overlap, the first reply
			// clears the in-progress flag and the reply that arrives last decides the result
			// shown.
			_serverRequestInProgress = true;
			_serverResult = "<null>";
			EB.Sparx.Request r = ep.Post("/performance_upgrades/purchaseUpgrade");
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}
		
		if(GUILayout.Button("GET /performance_upgrades/getUpgradesForSingleCar"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
        	EB.Sparx.Request r = ep.Get("/performance_upgrades/getUpgradesForSingleCar");
			r.AddData("carId", Profile.Instance.ActiveCarId);
			// Retries are set to 0 for this request.
			r.numRetries = 0;
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}
		
		if(GUILayout.Button("GET /performance_upgrades/getUpgradesForCars"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
        	EB.Sparx.Request r = ep.Get("/performance_upgrades/getUpgradesForCars");
			string[] ownedCarIds = OwnedCarsManager.Instance.OwnedCarIds;
			// For example, owned ids a, b and c become "a,b,c"; with no owned cars the string is
			// empty.
			string carIdsStr = string.Join(",", ownedCarIds);
			r.AddData("carIds", carIdsStr);
			r.numRetries = 0;
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}

		if(GUILayout.Button("GET /racedb/nextRaces"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
			EB.Sparx.Request r = ep.Get("/racedb/nextRaces");
			r.AddData("api", 1);
			r.AddData("category", "story");
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}

		if(GUILayout.Button("GET /performance_upgrades/carTuningData"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
			EB.Sparx.Request r = ep.Get("/performance_upgrades/carTuningData");
			r.AddData("api", 1);
			r.AddData("dbHash", "0");
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}

		if(GUILayout.Button("GET /performance_upgrades/vuTuningData"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
			EB.Sparx.Request r = ep.Get("/performance_upgrades/vuTuningData");
			r.AddData("api", 1);
			r.AddData("dbHash", "0");
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}

		if(GUILayout.Button("POST /rankedraces/unittest-elite-user"))
		{
			_serverRequestInProgress = true;
			_serverResult = "<null>";
			EB.Sparx.Request r = ep.Post("/rankedraces/unittest-elite-user");
			r.AddData("api", 1);
			ep.Service(r, 
				delegate(EB.Sparx.Response result)
				{
					_serverRequestInProgress = false;
					_serverSuccess = result.sucessful;
					if(result.hashtable != null)
					{
						_serverResult = JSON.Stringify(result.hashtable);
					}
				}
			);		
		}
	}
	
	/// <summary>
	/// Visual-upgrade browser. It has collapsible sections for CarDB visual upgrades (category,
	/// then subcategory, then item), style bonuses, the upgrades each car owns, and buttons that
	/// grant inventory tokens. Open flags are keyed by fixed strings, enum values, subcategory
	/// names and prefab paths, so two entries with the same key share a single flag.
	/// </summary>
	void Draw_VisualUpgrades()
	{
		float width = Screen.width*0.5f;
		
		// At 1920 px this is 960 / 5 = 192 px, used for the count label and both grant buttons.
		float vertItemWidth = width / 5.0f;
		GUILayoutOption vertSpacing1 = GUILayout.Width(vertItemWidth);
		
		GUIStyle boxStyle = new GUIStyle();
		if(_uiBlackBgTexture == null) {
			_uiBlackBgTexture = MakeTex(1, 1, new Color(0.0f, 0.0f, 0.0f, 0.8f));
		}
		boxStyle.normal.background = _uiBlackBgTexture;
		GUILayout.BeginVertical(boxStyle);

		string displayOpenHash = "visualUpgradeDisplayOpen";
		// Read, draw, write back: a missing key reads as null and so counts as closed, and the
		// toggled value is stored again for the next frame.
		bool displayOpen = (_openVisualUpgrades[displayOpenHash] != null && (bool)_openVisualUpgrades[displayOpenHash]);
		ShowUiDebugBool("Visual Upgrades in CarDB", ref displayOpen, "SHOW", "HIDE", 0.0f);
		_openVisualUpgrades[displayOpenHash] = displayOpen;

		if(displayOpen)
		{
			CarDB.VISUAL_UPGRADE_CATEGORY[] categories = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			for(int i = 0; i < categories.Length; ++i)
			{
				CarDB.VISUAL_UPGRADE_CATEGORY category = categories[i];

				bool categoryOpen = (_openVisualUpgrades[category] != null && (bool)_openVisualUpgrades[category]);
				ShowUiDebugBool(category.ToString(), ref categoryOpen, "SHOW", "HIDE", 0.0f);
				_openVisualUpgrades[category] = categoryOpen;

				if(categoryOpen)
				{
					Dictionary<string, CarDB.VisualUpgradeSubcategoryData> subcategories = CarDB.GetVisualUpgradeSubCategories(category);
					if(subcategories == null)
					{
						GUILayout.Label("(No data)");
					}
					else
					{
						if(subcategories.Count == 0)
						{
							GUILayout.Label("(No subcategories)");
						}

						foreach(CarDB.VisualUpgradeSubcategoryData subcategory in subcategories.Values)
						{
							bool subcategoryOpen = (_openVisualUpgrades[subcategory.SubCategoryName] != null && (bool)_openVisualUpgrades[subcategory.SubCategoryName]);
							// Subcategories are indented by 10% of the half width and items by 20%
							// (96 and 192 px at 1920); item details below them by 30%.
							ShowUiDebugBool(subcategory.SubCategoryName, ref subcategoryOpen, "SHOW", "HIDE", width * 0.1f);
							_openVisualUpgrades[subcategory.SubCategoryName] = subcategoryOpen;

							if(subcategoryOpen)
							{
								foreach(CarDB.VisualUpgradeMetaData vu in subcategory.Items)
								{
									bool tagOpen = (_openVisualUpgrades[vu.visualUpgradePrefabPath] != null && (bool)_openVisualUpgrades[vu.visualUpgradePrefabPath]);
									ShowUiDebugBool(vu.visualUpgradePrefabPath, ref tagOpen, "SHOW", "HIDE", width * 0.2f);
									_openVisualUpgrades[vu.visualUpgradePrefabPath] = tagOpen;

									if(tagOpen)
									{
										// If reading an item's fields throws, the message is shown
										// in red in place of the rest of this page.
										try {
											GUILayout.BeginHorizontal();
											GUILayout.Space(width * 0.3f);
											GUILayout.Label("tx: " + vu.visualUpgradeTexturePath);
											GUILayout.EndHorizontal();

											GUILayout.BeginHorizontal();
											GUILayout.Space(width * 0.3f);
											GUILayout.Label("UI: " + vu.visualUpgradeUIIconPath);
											GUILayout.EndHorizontal();

											GUILayout.BeginHorizontal();
											GUILayout.Space(width * 0.3f);
											GUILayout.Label("hash: " + vu.Hash);
											GUILayout.EndHorizontal();
										}
										catch (Exception ex) {
											GUI.color = Color.red;
											GUILayout.Label(ex.Message);
											GUI.color = Color.white;
										}
									}
								}
							}
						}
					}

					// Leaves a 10 px gap after each open category.
					GUILayout.Space(10.0f);
				}
			}
		}

		string styleBonusDisplayOpenHash = "styleBonusDisplayOpen";
		bool styleBonusDisplayOpen = (_openVisualUpgrades[styleBonusDisplayOpenHash] != null && (bool)_openVisualUpgrades[styleBonusDisplayOpenHash]);
		ShowUiDebugBool("Style Bonuses", ref styleBonusDisplayOpen, "SHOW", "HIDE", 0.0f);
		_openVisualUpgrades[styleBonusDisplayOpenHash] = styleBonusDisplayOpen;
		
		if (styleBonusDisplayOpen) 
		{
			GUI.color = Color.white;
			GUILayout.Label("Style Bonuses:");
			CarDB.CAR_CLASS[] classes = Util.GetEnumValues<CarDB.CAR_CLASS>();
			foreach (CarDB.CAR_CLASS carClass in classes) 
			{
				// Classes with no bonus data are skipped.
				VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo[] data = VisualUpgrades.StyleBonusManager.Instance.GetAllStyleBonuses(carClass);
				if (data != null)
				{
					foreach (VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo info in data) 
					{
						GUILayout.Label(info.ToString());
					}
				}
			}
			GUI.color = Color.white;
			GUILayout.Label("Style Bonuses Per Car Record:");
			foreach (OwnedCarsManager.CarRecord carRec in OwnedCarsManager.Instance.OwnedCars)
			{
				VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo bonusInfo = VisualUpgrades.StyleBonusManager.Instance.GetActiveStyleBonus(carRec);
				GUI.color = Color.white;
				GUILayout.Label(carRec.recipe.Name);
				// Shows the active bonus's prize for each of the keys "sc", "hc", "up" and
				// "oilchange".
				GUILayout.Label( "SC: " + bonusInfo.LocalizePrize( "sc" ) );
				GUILayout.Label( "HC: " + bonusInfo.LocalizePrize( "hc" ) );
				GUILayout.Label( "UP: " + bonusInfo.LocalizePrize( "up" ) );
				GUILayout.Label( "Oil Change: " + bonusInfo.LocalizePrize( "oilchange" ) );
			}
		}

		string ownedVUsOpenHash = "ownedVUsOpen";
		bool ownedVUsOpen = (_openVisualUpgrades[ownedVUsOpenHash] != null && (bool)_openVisualUpgrades[ownedVUsOpenHash]);
		ShowUiDebugBool("Owned VUs", ref ownedVUsOpen, "SHOW", "HIDE", 0.0f);
		_openVisualUpgrades[ownedVUsOpenHash] = ownedVUsOpen;

		if(ownedVUsOpen)
		{
			CarDB.VISUAL_UPGRADE_CATEGORY[] categories = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();

			foreach(OwnedCarsManager.CarRecord carRec in OwnedCarsManager.Instance.OwnedCars)
			{
				GUI.color = Color.white;
				bool isActiveCar = (Profile.Instance.ActiveCarId == carRec.carId);

				GUILayout.Label( string.Format("Car '{0}' {1}", carRec.recipe.Name, isActiveCar ? "(active)" : string.Empty) );

				foreach(int hash in carRec.vuInventory)
				{
					CarDB.VisualUpgradeMetaData vuData = CarDB.GetVisualUpgradeMetaData(hash);
					// A hash that CarDB cannot resolve is shown in red with NULL, and its row is
					// skipped.
					if(vuData == null)
					{
						GUI.color = Color.red;
						GUILayout.Label( string.Format("{0}:NULL", hash) );
						continue;
					}

					string name = vuData.visualUpgradeName;

					// The hash's position in the recipe's list is used as an index into the
					// category enum values. For example, a hash at index 2 is labelled with the
					// third category. This depends on the list following enum order and being no
					// longer than the number of enum values; hashes not in the list are drawn in
					// white with no category.
					int vuIdIndex = Array.IndexOf(carRec.recipe._visualUpgradeHashList, hash);
					if(vuIdIndex != -1)
					{
						string category = categories[vuIdIndex].ToString();
						GUI.color = Color.green;
						GUILayout.Label(string.Format("{0}:{1} ({2})", hash, name, category));
					}
					else
					{
						GUI.color = Color.white;
						GUILayout.Label(string.Format("{0}:{1}", hash, name));
					}
				}
			}
		}

		GUI.color = Color.white;

		string addVUsOpenHash = "addVUsOpen";
		bool addVUsOpen = (_openVisualUpgrades[addVUsOpenHash] != null && (bool)_openVisualUpgrades[addVUsOpenHash]);
		ShowUiDebugBool("Add Inventory Tokens for VUs", ref addVUsOpen, "SHOW", "HIDE", 0.0f);
		_openVisualUpgrades[addVUsOpenHash] = addVUsOpen;

		if(addVUsOpen)
		{
			CarDB.VISUAL_UPGRADE_CATEGORY[] categories = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			foreach(CarDB.VISUAL_UPGRADE_CATEGORY category in categories)
			{
				// A string key with a prefix keeps these flags apart from the enum-keyed flags in
				// the CarDB section, so each category toggles separately in the two sections.
				string addVUsCategoryHash = "addVUsCategory_" + category.ToString();
				bool addVUsCategoryOpen = (_openVisualUpgrades[addVUsCategoryHash] != null && (bool)_openVisualUpgrades[addVUsCategoryHash]);
				ShowUiDebugBool(category.ToString(), ref addVUsCategoryOpen, "SHOW", "HIDE", 0.0f);
				_openVisualUpgrades[addVUsCategoryHash] = addVUsCategoryOpen;

				if(addVUsCategoryOpen)
				{
					List<CarDB.VisualUpgradeMetaData> vuDataList = CarDB.GetVisualUpgradeMetaDataList( new CarDB.VISUAL_UPGRADE_CATEGORY[] { category } );
					foreach(CarDB.VisualUpgradeMetaData vuData in vuDataList)
					{
						if(vuData == null)
						{
							continue;
						}

						// The token name is the upgrade name plus "_item"; for example, "Hood"
						// becomes "Hood_item".
						string inventoryName = vuData.visualUpgradeName + "_item";
						int itemCount = EB.Sparx.Hub.Instance.InventoryManager.GetCount(inventoryName);

						GUILayout.BeginHorizontal();

						GUILayout.Label(inventoryName);
						GUILayout.Label("x" + itemCount, vertSpacing1);

						if(GUILayout.Button("+", vertSpacing1))
						{
							EB.Sparx.Request r = Hub.Instance.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
							r.AddData("api", 1);
							r.AddData("upgradePart", inventoryName);
							r.AddData("quantity", 1);
							// A fresh nonce is generated for each request. The callback is null,
							// so the reply is not shown on this page.
							r.AddData("nonce", EB.Sparx.Nonce.Generate());
							r.numRetries = 0;
							Hub.Instance.ApiEndPoint.Service(r, null);
						}

						if(GUILayout.Button("FREE", vertSpacing1))
						{
							EB.Sparx.Request r = Hub.Instance.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
							r.AddData("api", 1);
							r.AddData("upgradePart", inventoryName);
							// Same request as "+", but with a quantity of 999999.
							r.AddData("quantity", 999999);
							r.AddData("nonce", EB.Sparx.Nonce.Generate());
							r.numRetries = 0;
							Hub.Instance.ApiEndPoint.Service(r, null);
						}

						GUILayout.EndHorizontal();
					}
				}
			}
		}

		// Display the device manufacturer so we can better test for specific devices.
		System.Collections.Hashtable deviceInfo = EB.Version.GetDeviceInfo();
		if(deviceInfo != null)
		{
			// The "as" cast turns a value that is not a string into null, so the label is shown
			// only for a non-empty string.
			string manufacturer = (deviceInfo["manufacturer"] as string);
			if(!string.IsNullOrEmpty(manufacturer))
			{
				GUILayout.Label(string.Format("Device Manufacturer: '{0}'", deviceInfo["manufacturer"]));
			}
		}

		// Closes the vertical group opened at the top of this method.
		GUILayout.EndVertical();
	}
}
