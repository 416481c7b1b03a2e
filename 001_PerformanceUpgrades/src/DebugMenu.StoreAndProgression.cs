/*
 * Draws sections of an in-game debug panel with Unity's GUILayout and supplies the helpers its
 * buttons call. The panel is redrawn on every GUI pass. The memory, audio, level-reward, store,
 * feature and crew battle sections read shared singletons, and their toggles write debug settings
 * and tuning flags directly by ref. The progression helpers build payload dictionaries, wrap them
 * as redeemables, add them to the redeemables manager and mark them redeemed locally. The crew
 * battle buttons first request tutorial completion, then start the unlock coroutine, then reload
 * the garage, all in the same click. Fields such as the cached background textures, search
 * strings, per-category open flags and price inputs keep their values from one pass to the next.
 */
using UnityEngine;
using System.Collections;
using FF7;
using System.Collections.Generic;
using System;

public partial class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// GUILayout.Button returns true only on the pass in which the click happens, so each action
	/// below runs once per click.
	/// </summary>
	void Draw_Memory()
	{
		GUILayout.Label("Device System Memory: " + SystemInfo.systemMemorySize);
		GUILayout.Label("Device Graphics Memory: " + SystemInfo.graphicsMemorySize);
		
		if (GUILayout.Button("Toggle Memory Info"))
		{
			// The memory info component is added to the Setup object on the first toggle and
			// reused afterwards; each click flips its Show flag.
			DebugMemInfo meminfo = Setup.Instance.gameObject.GetComponent<DebugMemInfo>();
			if(meminfo == null)
			{
				meminfo = Setup.Instance.gameObject.AddComponent<DebugMemInfo>();
			}
			meminfo.Show = !meminfo.Show;
		}
		
		if (GUILayout.Button("Flush All And Unload"))
		{
			FastCachedAssets.FlushAllAndUnload();
		}
		if (GUILayout.Button("Force Garbage Collect"))
		{
			GC.Collect();
		}
		if (GUILayout.Button("Force Evict TexturePoolManager"))
		{
			TexturePoolManager.Instance.ForceEvict();
		}
		if (GUILayout.Button("Clear TexturePoolManager and UnloadUnusedAssets"))
		{
			TexturePoolManager.Instance.ClearPool(false);
			EB.Assets.UnloadUnusedAssets();
		}
		// The button is drawn whether or not the pool manager exists; the null check only stops
		// the toggle when there is no instance.
		if(GUILayout.Button("Toggle TexturePool Size Info ") && TexturePoolManager.Instance != null)
		{
			TexturePoolManager.Instance.DisplayPoolSize = !TexturePoolManager.Instance.DisplayPoolSize;
		}
		if (GUILayout.Button("Print Cached Data"))
		{
			UnityEngine.Debug.LogError(FastCachedAssets.GetDataReport());
		}
		if (GUILayout.Button("Flush Cached Data"))
		{
			FastCachedAssets.FlushAll();
		}

		if (EB.MemChecker.nodes != null) 
		{				
			GUILayout.Label("MemChecker Node Count: " + EB.MemChecker.nodes.Count);
		}

		// The collecting state is read once, so the button label and the value passed to
		// EnableCollecting agree within this pass.
		bool enabled = EB.MemChecker.IsCollecting();
		if (GUILayout.Button(enabled ? "Stop Collecting" : "Start Collecting", GUILayout.MinHeight(_buttonSize)))
		{
			EB.MemChecker.EnableCollecting(!enabled);
		}

		if (GUILayout.Button("Remove Stale", GUILayout.MinHeight(_buttonSize)))
		{
			EB.MemChecker.RemoveStale();
		}

		if (GUILayout.Button("Print Remaining", GUILayout.MinHeight(_buttonSize)))
		{
			// The count is taken before RemoveStale, so the log shows the total before pruning.
			// The IsAlive check still filters what is listed afterwards.
			string log = "Total before RemoveStale: " + EB.MemChecker.nodes.Count;
			EB.MemChecker.RemoveStale();
			log += "\nRemaining Objects in Memory\n\n";
			for (int i = 0; i < EB.MemChecker.nodes.Count; i++)
			{
				if (EB.MemChecker.nodes[i].weak.IsAlive)
				{
					log += EB.MemChecker.nodes[i].name + "\n";
				}
			}
			EB.Debug.Log(log);
		}
	}

	void Draw_AudioControl()
	{	
		// The label column is a tenth of the screen width: half the screen divided by five, so a
		// 1920 px screen gives 192 px.
		float _width = Screen.width * 0.5f;
		float _buttonWidth = _width / 5.0f;
				
		GUIStyle _uiBgStyle = new GUIStyle();
		
		// A 1x1 tinted texture is created once, cached in the field and stretched as the section
		// background on later passes.
		if (_uiGreyBgTexture == null)
		{
			_uiGreyBgTexture = MakeTex(1, 1, new UnityEngine.Color (0.3f, 0.3f, 0.3f, 0.8f));
		}
		_uiBgStyle.normal.background = _uiGreyBgTexture;
		
		GUILayout.BeginVertical(_uiBgStyle);
		GUILayout.Space(30);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Music:", GUILayout.Width(_buttonWidth));
		// The slider returns the current value on every pass, so the level is reassigned each
		// frame and stays within 0 to 1.
		AudioControl.MusicLevel = GUILayout.HorizontalSlider(AudioControl.MusicLevel, 0.0f, 1.0f);
		GUILayout.EndHorizontal();
		GUILayout.Space(30);
		GUILayout.BeginHorizontal();
		GUILayout.Label("SFX:", GUILayout.Width(_buttonWidth));		
		AudioControl.SFXLevel = GUILayout.HorizontalSlider(AudioControl.SFXLevel, 0.0f, 1.0f);
		GUILayout.EndHorizontal();
		GUILayout.Space(30);
		GUILayout.EndVertical();
		if ( GUILayout.Button("Load Sound Test Scene")) {			
			// FindObjectsOfType returns every active GameObject, including the one holding this
			// menu, not just root objects. Destroy is deferred to the end of the frame, so the
			// asset flush and level load below still run.
			GameObject[] rootObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
			
			for(int i = 0; i < rootObjects.Length; i++)
			{
				Destroy(rootObjects[i]);
			}					
			EB.Assets.FlushAllAndUnload();
			EB.Assets.ForceLoadLevel("0_selector_sound_test");
		}

		GUILayout.Space(30);
		
		GUILayout.Label("UI Audio Manager - Audio Banks:");
		if(UIAudioManager.Instance != null)
		{
			// Each loaded bank gets a label and one button per audio event; a click plays that
			// event by name in emitter mode.
			List<UIAudioBank> uiAudioBanks = UIAudioManager.Instance.GetLoadedBanks();
			foreach(UIAudioBank bank in uiAudioBanks)
			{
				GUILayout.Space(10);
				
				GUILayout.Label(bank.name);
				
				foreach(AudioEvent ae in bank.UIAudioEventsList)
				{
					if (GUILayout.Button(ae.name))
					{
						UIAudioManager.Instance.PlayAudio(ae.name, AudioEmitter.PlayMode.UseEmitter);
					}				
				}
			}

			if(uiAudioBanks.Count == 0)
			{
				// The red tint stays set on GUI.color after this label, so anything drawn later in
				// the same pass inherits it unless it is reset.
				GUI.color = Color.red;
				GUILayout.Label("No audio banks loaded.");
			}
		}
	}

	void Draw_LevelRewards()
	{	
		GUIStyle _uiBgStyle = new GUIStyle();
		
		if (_uiBlackBgTexture == null)
		{
			_uiBlackBgTexture = MakeTex(1, 1, new UnityEngine.Color (0.0f, 0.0f, 0.0f, 0.8f));
		}
		_uiBgStyle.normal.background = _uiBlackBgTexture;
		GUILayout.BeginVertical(_uiBgStyle);
	
		var levelRewardsMgr = EB.Sparx.Hub.Instance.LevelRewardsManager;
		// The types are copied into a new list before sorting, so the manager's own collection
		// keeps its order. They are sorted by name with string.CompareTo.
		var types = new List<EB.Sparx.LevelRewardsType>();
		types.AddRange(levelRewardsMgr.Status.Types);
		types.Sort((EB.Sparx.LevelRewardsType x, EB.Sparx.LevelRewardsType y) => { return x.Name.CompareTo(y.Name); });		
		GUILayout.Label("LevelRewardsManager.Status.Types:");
		foreach(var type in types)
			GUILayout.Label(string.Format("Name: '{0}' Level:'{1}' Range:{2}-{3}",  
				type.Name, type.Level, type.PreviousResourceThreshold, type.NextResourceThreshold));

		GUILayout.Label("LevelRewardsManager.LevelUpQueue valid:" + (levelRewardsMgr.LevelUpQueue != null).ToString() );
		if(levelRewardsMgr.LevelUpQueue != null)
		{
			GUILayout.Label("LevelRewardsManager.LevelUpQueue item count:" + levelRewardsMgr.LevelUpQueue.Count);

			foreach(var item in levelRewardsMgr.LevelUpQueue)
			{
				GUILayout.Label("Category:" + item.Category);
				GUILayout.Label("NewLevel:" + item.NewLevel);
				GUILayout.Label("Rewards:" + item.Rewards.Count);				
				foreach(var reward in item.Rewards)
				{
					GUILayout.Label("[{0}]" + reward.ToString());
				}		
			}
		}

		GUILayout.EndVertical();		
	}	

	void Draw_GameStore()
	{		
		// This local helper prints one line per redeemer, prefixed with the pricing category it
		// came from.
		Action<string, List<EB.Sparx.RedeemerItem>> DisplayRedeemerItemInfo = delegate(string category, List<EB.Sparx.RedeemerItem> redeemers) 
		{
			foreach(EB.Sparx.RedeemerItem redeemer in redeemers)
			{
				GUILayout.Label("\"" + category + "\" > " + redeemer.Data + " (" + redeemer.Type + ") x" + redeemer.Quantity);
			}
		};
	
		GUIStyle _uiBgStyle = new GUIStyle();
		
		if (_uiBlackBgTexture == null)
		{
			_uiBlackBgTexture = MakeTex(1, 1, new UnityEngine.Color (0.0f, 0.0f, 0.0f, 0.8f));
		}
		_uiBgStyle.normal.background = _uiBlackBgTexture;
				
		GUILayout.BeginVertical(_uiBgStyle);
		
		GUILayout.Label("Currency Conversions");
		GUILayout.Label("SC Price");
		// TryParse writes 0 when the text does not parse. Typing "12a" or clearing the box resets
		// the price to 0, and the field then shows "0" on the next pass.
		long.TryParse(GUILayout.TextField(scPrice.ToString()), out scPrice);
		GUILayout.Label("UP Price");
		long.TryParse(GUILayout.TextField(upPrice.ToString()), out upPrice);
		GUILayout.Label("TS Price");
		int.TryParse(GUILayout.TextField(tsTime.ToString()), out tsTime);
		
		GUILayout.Space(7.0f);
		// The hard currency cost is recomputed on every pass from the current three inputs.
		long hcCost = CurrencyUIUtils.CalculateHardCurrencyCost(scPrice, upPrice, tsTime);
        GUILayout.Label("HC Cost:" + hcCost);
		GUILayout.Space(deviceOffset);

		GUILayout.Label("GameStore contents by Category");
		GUILayout.BeginHorizontal();
		// Each filter label is grey while its filter is empty and white once it is set; the colour
		// is reset to white after the last filter.
		GUI.color = string.IsNullOrEmpty(_gameStoreSearchNameContains) ? Color.grey : Color.white;
		GUILayout.Label("Name must contain:");
		_gameStoreSearchNameContains = GUILayout.TextField(_gameStoreSearchNameContains);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUI.color = string.IsNullOrEmpty(_gameStoreSearchNameStartsWith) ? Color.grey : Color.white;
		GUILayout.Label("Must start:");
		_gameStoreSearchNameStartsWith = GUILayout.TextField(_gameStoreSearchNameStartsWith);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUI.color = string.IsNullOrEmpty(_gameStoreSearchNameEndsWith) ? Color.grey : Color.white;
		GUILayout.Label("Must end:");
		_gameStoreSearchNameEndsWith = GUILayout.TextField(_gameStoreSearchNameEndsWith);
		GUILayout.EndHorizontal();
		GUI.color = Color.white;
		
		// Items are regrouped into a category-to-list map on every pass; within a category they
		// keep the order GetAllItems returned.
		List<EB.Sparx.GameStoreItem> storeItems = EB.Sparx.Hub.Instance.GameStoreManager.GetAllItems();
		
		Dictionary<string, List<EB.Sparx.GameStoreItem>> storeItemMap = new Dictionary<string, List<EB.Sparx.GameStoreItem>>();
		foreach (EB.Sparx.GameStoreItem gsitem in storeItems)
		{
			string catName = gsitem.Category;
			if (!storeItemMap.ContainsKey(catName))
			{
				storeItemMap[catName] = new List<EB.Sparx.GameStoreItem>();
			}
			
			storeItemMap[catName].Add(gsitem);
		}
		
		foreach (KeyValuePair<string, List<EB.Sparx.GameStoreItem>> pair in storeItemMap)
		{
			string catName = pair.Key;
			List<EB.Sparx.GameStoreItem> gsitems = pair.Value;
			// The open states are stored as boxed values; a category with no stored state yet is
			// seeded as closed.
			if(_gameStoreDebug[catName] == null)
			{
				_gameStoreDebug[catName] = false;
			}
			bool isVisible = (bool)_gameStoreDebug[catName];
			ShowUiDebugBool(catName, ref isVisible, "OPEN", "CLOSE");
			_gameStoreDebug[catName] = isVisible;
			
			if (isVisible)
			{	
				GUI.color = Color.white;
				for (int i = 0; i < gsitems.Count; i++)
				{
					EB.Sparx.GameStoreItem gsi = gsitems[i];
					// The filters combine with AND, and each empty filter is skipped. With starts
					// "car" and ends "_01", "car_red_01" is shown and "car_red_02" is not; with
					// all three empty, every item is shown.
					bool shouldDisplay = true;
					if (!string.IsNullOrEmpty(_gameStoreSearchNameStartsWith))
					{
						shouldDisplay &= gsi.Name.StartsWith(_gameStoreSearchNameStartsWith);
					}
					if (!string.IsNullOrEmpty(_gameStoreSearchNameEndsWith))
					{
						shouldDisplay &= gsi.Name.EndsWith(_gameStoreSearchNameEndsWith);
					}
					if (!string.IsNullOrEmpty(_gameStoreSearchNameContains))
					{
						shouldDisplay &= gsi.Name.Contains(_gameStoreSearchNameContains);
					}
					
					if (!shouldDisplay)
					{
						continue;
					}
					
					GUILayout.Label(gsi.Name);
					// For each pricing, the four redeemer lists are printed in the fixed order
					// Bonus, Buy, Sale, Sell.
					for (int j = 0; j < gsi.Pricings.Count; j++)
					{
						EB.Sparx.GameStorePricing pricing = gsi.Pricings[j];
						
						DisplayRedeemerItemInfo("Bonus", pricing.Bonus);
						DisplayRedeemerItemInfo("Buy", pricing.Buy);
						DisplayRedeemerItemInfo("Sale", pricing.Sale);
						DisplayRedeemerItemInfo("Sell", pricing.Sell);
					}
				}
			}
		}
				
		GUILayout.EndVertical();
	}
	
	void Draw_DeferredFeatures()
	{
		// The old value is captured before the toggle, so the EnableChat broadcast goes out only
		// on the pass where the value actually changed.
		bool wasChatEnabled = (bool)DebugSettings.EnableChat;
		ShowUiDebugBool("Chat", ref DebugSettings.EnableChat, "ENABLE", "DISABLE");
		if (wasChatEnabled != (bool)DebugSettings.EnableChat)
		{
			WindowManager.Instance.BroadcastToWindows("EnableChat");
		}
		ShowUiDebugBool("VisualUpgrades", ref DebugSettings.EnableVisualUpgrades, "ENABLE", "DISABLE");
		ShowUiDebugBool("Profile", ref DebugSettings.EnableProfile, "ENABLE", "DISABLE");
		// This toggle writes straight into a field of the Tuning singleton. Crew Battles below is
		// the same flag the crew battle section toggles.
		ShowUiDebugBool("Ranked Races", ref Tuning.Instance.EnableRankedRaces, "ENABLE", "DISABLE");
		
		ShowUiDebugBool("Parts Salvage", ref DebugSettings.EnablePartSalvage, "ENABLE", "DISABLE");

		ShowUiDebugBool("Crew Battles", ref Tuning.Instance.EnableCrewBattles, "ENABLE", "DISABLE");
	}
	
	void SetAllSequentialTutorialsComplete()
	{	
		List<TutorialManager.Tutorial> tutorialDatas =
			TutorialManager.Instance.GetAllTutorials(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
		
		// Completion is asynchronous. CompleteRacesForCompletedTutorials runs from the callback,
		// which is wrapped with SafeAction.Wrap and bound to this component, and it runs whatever
		// bool comes back.
		TutorialManager.Instance.CompleteAllTutorialGroups(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL, EB.SafeAction.Wrap<bool>(this, delegate(bool tutorialGroupsCompleted)
		{
			CompleteRacesForCompletedTutorials();
		}));	
	}
	
	void SetAllContextualTutorialsComplete()
	{	
		List<TutorialManager.Tutorial> tutorialDatas =
			TutorialManager.Instance.GetAllTutorials(TutorialManager.TUTORIAL_TYPE.CONTEXTUAL);
		
		// Same flow as the sequential case, for the contextual tutorial type.
		TutorialManager.Instance.CompleteAllTutorialGroups(TutorialManager.TUTORIAL_TYPE.CONTEXTUAL, EB.SafeAction.Wrap<bool>(this, delegate(bool tutorialGroupsCompleted)
		{
			CompleteRacesForCompletedTutorials();
		}));	
	}
	
	/// <summary>
	/// Clears any pending race jump, hides the menu and the blocking UI, and marks the intro done
	/// before loading the garage.
	/// </summary>
	void Reload()
	{
		DebugSettings.JumpToRaceId = string.Empty;
		DebugMenu.Show = false;
		ToggleBlockingUI(false);
		Setup.Instance.introDone = true;
		LoadGarage();
	}
	
	/// <summary>
	/// Buys a repair for the active car. It logs one of three outcomes (error string, completed, or
	/// the fail reason), then passes the same err and transaction to onComplete, including on
	/// error.
	/// </summary>
	void RepairCar(EB.Action<string, PerformanceUpgrades.CarRepairTransaction> onComplete)
	{
		string activeCarId = Profile.Instance.ActiveCarId;
		
		PerformanceUpgrades.PerformanceUpgradeManager.Instance.PurchaseCarRepair(activeCarId, EB.SafeAction.Wrap<string, PerformanceUpgrades.CarRepairTransaction>(this, delegate(string err, PerformanceUpgrades.CarRepairTransaction repairTransaction) {
			if (!string.IsNullOrEmpty(err)) {
				EB.Debug.LogError("RepairCar: err: " + err);
			}
			else if ((bool)repairTransaction.TransactionComplete)
			{
				EB.Debug.Log("RepairCar: repair completed successfully");
			}
			else
			{
				EB.Debug.LogError("RepairCar: repair faild because: " + repairTransaction.FailReason);
			}
			
			if (onComplete != null)
			{
				onComplete(err, repairTransaction);
			}
		}));
	}
	
	/// <summary>
	/// Posts to the unit-test add-resource endpoint with type "hc", a fresh nonce and the amount.
	/// Retries are set to zero, so one call sends at most one request.
	/// </summary>
	void GetHardCurrency(int amount, EB.Action<EB.Sparx.Response> onResponse)
	{
		EB.Sparx.EndPoint ep = EB.Sparx.Hub.Instance.ApiEndPoint;
		EB.Sparx.Request req = ep.Post("/resources/unittest-add-resource");
		req.numRetries = 0;
		req.AddData("type", "hc");
		req.AddData("nonce", EB.Sparx.Nonce.Generate());
		req.AddData("amount", amount);
		
		// The callback logs the success flag and then hands the full response to onResponse, if
		// one was given.
		ep.Service(req, delegate(EB.Sparx.Response result) {
			Debug.Log("result.sucessful:" + result.sucessful);
			
			if (onResponse != null)
			{
				onResponse(result);
			}
		});
	}

	/// <summary>
	/// Coroutine that grants user levels, a race win and race step completions through locally
	/// built redeemables. A neededUserLevel at or below the current level skips the level phase,
	/// and a null or empty race id skips the race and step phases.
	/// </summary>
	IEnumerator CompleteNecessaryProgressionToUnlock(int neededUserLevel, string neededRaceId = null)
	{	
		// bypassCBs is always true here, so every redeem runs inline instead of through SafeExec.
		bool bypassCBs = true;
		int userLevel = Profile.Instance.Level;

		// The nonces are generated up front. nonce0 is reused for every level payload, nonce4 is
		// used for the race, and nonce5 and nonce6 for the first two steps.
		string nonce0 = EB.Sparx.Nonce.Generate();
		string nonce4 = EB.Sparx.Nonce.Generate();
		string nonce5 = EB.Sparx.Nonce.Generate();
		string nonce6 = EB.Sparx.Nonce.Generate();
		
		// Refills the shared payload in place. It reads userLevel through the closure, so each
		// call uses the level as it stands at that moment.
		EB.Action<string, Dictionary<string, object>> GetUserLevelRewardData = delegate(string rewardType, Dictionary<string, object> rewardData)
		{
			rewardData.Clear();
			rewardData["nonce"] = nonce0;
			rewardData["type"] = rewardType;
			rewardData["userLevel"] = userLevel;
			rewardData["multiplier"] = 1;
		};
		
		// One payload object is shared by every phase; each phase clears and refills it before
		// calling redeemCB.
		EB.Sparx.Redeemable.RedeemerCopyData redeemableData = new EB.Sparx.Redeemable.RedeemerCopyData();
		// Wraps the current payload in a redeemable on the admin-redeem path and adds it to the
		// manager. It then calls OnRedeemed right away with a result marked redeemed, and finally
		// invokes the optional callback.
		System.Action<System.Action> redeemCB = delegate(System.Action onRedeemedCB)
		{
			EB.Sparx.Redeemable redeemable = new EB.Sparx.Redeemable();
			redeemable.urlPath = "/resources/admin-redeem";
			redeemable.AddData(null, redeemableData);
			EB.Sparx.Hub.Instance.RedeemablesManager.Add(redeemable);
			EB.Sparx.ResultRedeemerResult rr = new EB.Sparx.ResultRedeemerResult();
			rr.result = new EB.Sparx.RedeemerResult();
			rr.result.redeemed = true;
			redeemable.OnRedeemed(rr);
			
			if (onRedeemedCB != null) { onRedeemedCB(); }
		};
		
		GUI.color = Color.white;
		GUILayout.Label("Completing necessary content to get to next Unlock");

		// Code before this first yield runs synchronously inside StartCoroutine; everything after
		// it resumes on later frames.
		yield return null;

		//Progressions		
		GUI.color = Color.grey;
		// The payload is filled even when no level is missing; in that case it is not redeemed.
		GetUserLevelRewardData("progression", redeemableData);
		if (neededUserLevel > userLevel)
		{
			// One redeem is made per level gained, each with nonce0. Going from level 5 to a
			// needed level of 8 redeems levels 6, 7 and 8, so three calls.
			while (userLevel < neededUserLevel)
			{
				userLevel += 1;
				GetUserLevelRewardData("progression", redeemableData);
				if (bypassCBs)
				{
					redeemCB(null);
				}
				else
				{
					EB.Coroutines.SafeExec(redeemCB);
				}
			}
			GUI.color = Color.green;
		}
		yield return null;
		EB.Debug.Log("Completed Progression Unlock");
		yield return null;
	
		//Race
		if (!string.IsNullOrEmpty(neededRaceId))
		{
			GUI.color = Color.grey;
			List<string> missingRaceWins = new List<string>();
			// The list holds only the needed race, so this loop redeems exactly one race payload.
			missingRaceWins.Add(neededRaceId);
			foreach (string raceId in missingRaceWins)
			{
				redeemableData.Clear();
				redeemableData["nonce"] = nonce4;
				redeemableData["type"] = "race";
				redeemableData["raceId"] = raceId;
				if (bypassCBs)
				{
					redeemCB(null);
				}
				else
				{
					EB.Coroutines.SafeExec(redeemCB);
				}
			}
			GUI.color = Color.green;
		}
		
		yield return null;
		
		EB.Debug.Log("Completed Race Unlock");
		yield return null;
		
		//Step
		if (!Progression.Instance.SafeHasRaceProgress(neededRaceId))
		{
			GUI.color = Color.grey;
			if (!string.IsNullOrEmpty(neededRaceId))
			{
				Race race = Progression.Instance.SafeGetRace(neededRaceId);
				if (race != null)
				{
					// Only two step nonces exist, so at most the first two steps are redeemed. A
					// race with three steps has all three prepared, but the loop breaks before
					// step index 2.
					List<string> stepNonces = new List<string>();
					stepNonces.Add(nonce5);
					stepNonces.Add(nonce6);
					List<List<Dictionary<string, object>>> stepRewards = new List<List<Dictionary<string, object>>>();
					// For each step, every linear challenge and then every parallel challenge is
					// recorded as PRIZE type by id. Their rewards are flattened into the step's
					// list as category, type, data and quantity dictionaries.
					for (int currentStepIndex = 0; currentStepIndex < race.Steps.Count; currentStepIndex++)
					{
						List<Dictionary<string, object>> rewards = new List<Dictionary<string, object>>();
						Race.Step step = race.Steps[currentStepIndex];
						List<object> fakeStrippedChallengeData = new List<object>();
						int count = step.LinearChallenges.Count;
						for (int i = 0; i < count; ++i)
						{
							Race.Challenge challenge = step.LinearChallenges[i];

							Dictionary<string, object> dict = new Dictionary<string, object>();
							dict[Race.Challenge.ID_KEY] = challenge.Id;
							dict[Race.Challenge.TYPE_KEY] = (int)Race.ChallengeType.PRIZE;

							fakeStrippedChallengeData.Add(dict);
							foreach (Race.Challenge.Reward reward in challenge.Rewards)
							{
								Dictionary<string, object> dict2 = new Dictionary<string, object>();
								dict2[Progression.ITEM_CATEGORY_KEY] = reward.Category;
								dict2[Progression.ITEM_TYPE_KEY] = reward.Type;
								dict2[Progression.ITEM_DATA_KEY] = reward.Data;
								dict2[Progression.ITEM_QUANTITY_KEY] = reward.Quantity;

								rewards.Add(dict2);
							}
						}

						count = step.ParallelChallenges.Count;
						for (int i = 0; i < count; ++i)
						{
							Race.Challenge challenge = step.ParallelChallenges[i];
							
							Dictionary<string, object> dict = new Dictionary<string, object>();
							dict[Race.Challenge.ID_KEY] = challenge.Id;
							dict[Race.Challenge.TYPE_KEY] = (int)Race.ChallengeType.PRIZE;
							
							fakeStrippedChallengeData.Add(dict);
							foreach (Race.Challenge.Reward reward in challenge.Rewards)
							{
								Dictionary<string, object> dict2 = new Dictionary<string, object>();
								dict2[Progression.ITEM_CATEGORY_KEY] = reward.Category;
								dict2[Progression.ITEM_TYPE_KEY] = reward.Type;
								dict2[Progression.ITEM_DATA_KEY] = reward.Data;
								dict2[Progression.ITEM_QUANTITY_KEY] = reward.Quantity;
								
								rewards.Add(dict2);
							}
						}
						
						stepRewards.Add(rewards);
					}
					
					// Step payloads are indexed in step order, so stepRewards[stepIndex] and
					// race[stepIndex] refer to the same step.
					for (int stepIndex = 0; stepIndex < stepRewards.Count; stepIndex++)
					{
						if (stepIndex >= stepNonces.Count)
						{
							break;
						}
						redeemableData.Clear();
						redeemableData["nonce"] = stepNonces[stepIndex];
						redeemableData["type"] = "step";
						redeemableData["raceId"] = neededRaceId;
						// The step id comes from the race indexer, and "challenges" carries the
						// flattened reward list built for that step.
						redeemableData["step"] = race[stepIndex].Id;
						redeemableData["challenges"] = stepRewards[stepIndex];

						if (bypassCBs)
						{
							redeemCB(null);
						}
						else
						{
							EB.Coroutines.SafeExec(redeemCB);
						}					
						// One frame is yielded after each step redeem, before its completion is
						// logged.
						yield return null;
						EB.Debug.Log("Completing Step " + race[stepIndex].Id);
					}
				}
			}
		}
		
		yield return null;
		GUI.color = Color.green;
		EB.Debug.Log("Completed Step Unlock");
	}
	
	void Draw_CrewBattle()
	{
		// Without the Tuning singleton, the whole section is skipped, since every toggle below
		// binds to its fields.
		if (Tuning.Instance == null)
		{
			return;
		}
		
		ShowUiDebugBool("Enabled", ref Tuning.Instance.EnableCrewBattles, "ENABLE", "DISABLE");
		ShowUiDebugBool("Events Logging", ref EB.Sparx.EventsEvent.DebugLogging, "ENABLE", "DISABLE");
		
		// Everything under each button runs in the click's pass: the tutorial completions are only
		// requested (they finish asynchronously), and Reload loads the garage right away.
		if (GUILayout.Button("Complete Tutorials + Reload"))
		{
			EB.Sparx.EventsEvent.DebugLogging = true;
			Tuning.Instance.EnableCrewBattles = true;
			SetAllSequentialTutorialsComplete();
			SetAllContextualTutorialsComplete();
			// Marks the crew battle unlock race as won locally in Progression.
			Progression.Instance.AddRaceWon(Tuning.Instance.UnlockCewBattleAfterRaceId);
			Reload();
		}
		
		if (GUILayout.Button("CrewBattle Update Server + Reload"))
		{			
			EB.Sparx.EventsEvent.DebugLogging = true;
			Tuning.Instance.EnableCrewBattles = true;
			SetAllSequentialTutorialsComplete();
			SetAllContextualTutorialsComplete();
			
			// Passing -1 keeps the level loop from running for any current level of -1 or more, so
			// only the race and step payloads are sent. The coroutine runs only up to its first
			// yield before Reload below.
			StartCoroutine(CompleteNecessaryProgressionToUnlock(-1, Tuning.Instance.UnlockCewBattleAfterRaceId));
			
			Reload();
		}
		
		if (GUILayout.Button("Unlock Solo Mission + Reload"))
		{
			EB.Sparx.EventsEvent.DebugLogging = true;
			SetAllSequentialTutorialsComplete();
			SetAllContextualTutorialsComplete();
			
			// A null race id skips the race and step phases, so only the levels up to the solo
			// mission threshold are redeemed.
			StartCoroutine(CompleteNecessaryProgressionToUnlock(Tuning.Instance.UnlockSoloMissionsAfterLevel, null));
			
			Reload();
		}
		
		if (GUILayout.Button("Unlock Crew Mission + Reload"))
		{
			EB.Sparx.EventsEvent.DebugLogging = true;
			SetAllSequentialTutorialsComplete();
			SetAllContextualTutorialsComplete();
			
			StartCoroutine(CompleteNecessaryProgressionToUnlock(Tuning.Instance.UnlockCrewMissionsAfterLevel, null));
			
			Reload();
		}
		
		GUI.color = Color.white;
		
		EB.Sparx.Alliance currentAlliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
		if (currentAlliance != null)
		{
			// The bracket shows "bronze" unless the alliance stats contain the "ebk" key.
			string allianceBracket = "bronze";
			if (currentAlliance.stats.ContainsKey("ebk"))
			{
				allianceBracket = currentAlliance.stats["ebk"].stringValue;
			}
			
			GUILayout.Label("Alliance: [" + currentAlliance.tag + "] " + currentAlliance.name + "    Event Braket: " + allianceBracket);
		}
		
		// For each crew battle event, the header and report are printed first. Then, per city,
		// come its state, its ranked ranges with the first prize type (empty if a range has no
		// prizes), and its contributions.
		List<CrewBattleEvent> cbEvents = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<CrewBattleEvent>();
		for (int i = 0; i < cbEvents.Count; i++)
		{
			CrewBattleEvent cbEvent = cbEvents[i];
			List<CrewBattleEvent> subEvents = cbEvent.GetSubEvents<CrewBattleEvent>();

			GUILayout.Label("Name: " + cbEvent.ServerName + "  State: " + cbEvent.State + "  City Count: " + subEvents.Count); 
			GUILayout.Label("Reported: " + cbEvent.Report.Reported + "  Rank: " + cbEvent.Report.Rank + "  Score: " + cbEvent.Report.Score + " Tag:" + cbEvent.Report.Tag); 
			GUILayout.Label("Sub Events: ");
			foreach (CrewBattleEvent.City city in cbEvent.Cities)
			{
				GUILayout.Label("        " + city.ServerName + "  State: " + city.State + "  EliteCar: " + city.EliteCar);
				GUILayout.Label("                  RankGroup: " + city.RankedRanges.Group + "  Ranges: " + city.RankedRanges.RankedRanges.Count);
				for (int j = 0; j < city.RankedRanges.RankedRanges.Count; j++)
				{
					EB.Sparx.EventsEvent.RankedRangesInfo.RankedRange range = city.RankedRanges.RankedRanges[j];
					string prizeType = range.Prizes.Count > 0 ? range.Prizes[0].Type : string.Empty;
					GUILayout.Label("                      Range " + range.Min + " to " + range.Max + " -> prize: " + prizeType);
				}
				GUILayout.Label("                  Reported: " + city.Report.Reported + "  Rank: " + city.Report.Rank + "  Score: " + city.Report.Score + "  Contributions: " + city.Report.Contributions.Count);
				for (int j = 0; j < city.Report.Contributions.Count; j++)
				{
					string member = String.Empty;
					// The member name is matched by uid in the current alliance. It stays empty
					// when there is no alliance or no match, and the last match wins.
					for (int k = 0; currentAlliance != null && k < currentAlliance.members.Count; k++)
					{
						if (currentAlliance.members[k].uid == city.Report.Contributions[j].id)
						{
							member = currentAlliance.members[k].name;
						}
					}
					GUILayout.Label("                          " + city.Report.Contributions[j].id.Value + " " + member + "  Score: " + city.Report.Contributions[j].score);
				}
			}
		}
	}
}
