/*
 * Tracks a car's visual upgrades during an editing session in three hash maps keyed by category:
 * the state on entry, the state being edited, and the car record's defaults. Awake finds the
 * CarCreator and CarModelAttributes under the player locator, captures the entry upgrade string,
 * then seeds the maps from it. Each change writes the active map and pushes a "&"-joined hash
 * string to CarModelAttributes. A rim change then resizes a wheel directly, while any other change
 * queues a recipe rebuild. Queued rebuilds go through a per-frame state machine that blocks the UI
 * and emits "complete" when CarCreator finishes.
 */
using System.Collections.Generic;
using System.Text;
using EB.Sparx;
using EB;

namespace VisualUpgrades
{
	public class VisualUpgradeCarHelper 
		: UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Parsed from the entry upgrade string. Compared against _activeHashes to detect edits,
		/// and used as the target when reverting.
		/// </summary>
		private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int> _originalHashes = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int>();
		private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int> _activeHashes = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int>();
		private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int> _defaultHashes = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int>();

		private CarDB.CarMetaData _carMetaData;
		private CarCreator _carCreator;
		private CarModelAttributes _carModelAttributes;
		private string _carRecipeName;
		private CarDB.Recipe _builtRecipe;

		/// <summary>
		/// "&amp;"-separated hash string captured by CacheUpgrades; ResetState parses both the
		/// original and the active maps from it.
		/// </summary>
		private string _activeUpgradesOnEntry;

		private BuildingRecipeProgress _buildingRecipeProgress;

		#region Init
		private void Awake()
		{
			// CacheUpgrades must run before ResetState, which parses _activeUpgradesOnEntry.
			// ResetState does nothing unless CacheReferences has found CarModelAttributes.
			CacheReferences();
			CacheUpgrades();
			ResetState();

			if(Profile.Instance != null && Profile.Instance.ActiveCarRecord != null)
			{
				ReportRecipe("ActiveCarRecord Recipe", Profile.Instance.ActiveCarRecord.recipe);
			}
		}

		public CarDB.CarMetaData GetCarMetaData()
		{
			return _carMetaData;
		}

		public void ValidateReferences()
		{
			// Only a missing CarCreator triggers a re-scan. CacheReferences returns early when the
			// locator or OwnedCarsManager is absent, which leaves the references null for callers
			// to check.
			if(_carCreator == null)
			{
				CacheReferences();
			}
		}

		public void ResetState()
		{
			// Without CarModelAttributes the maps stay empty. Methods that index them directly,
			// such as HasVisualUpgradeChanged and the Get*Hash getters, need this to have filled
			// them.
			if(_carModelAttributes == null)
			{
				return;
			}

			CarDB.VISUAL_UPGRADE_CATEGORY[] cats = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			foreach(CarDB.VISUAL_UPGRADE_CATEGORY cat in cats)
			{
				_originalHashes[cat] = CarDB.GetVisualUpgradeHashFromString(_activeUpgradesOnEntry, cat);
				_activeHashes[cat] = CarDB.GetVisualUpgradeHashFromString(_activeUpgradesOnEntry, cat);
				if(Profile.Instance != null && Profile.Instance.ActiveCarRecord != null)
				{
					// Defaults are indexed by the category's enum integer, so the record's list
					// follows enum order. -1 marks every category when there is no active car
					// record.
					_defaultHashes[cat] = Profile.Instance.ActiveCarRecord._defaultVisualUpgradeHashList[(int)cat];
				}
				else
				{
					_defaultHashes[cat] = -1;
				}
			}
		}

		#endregion

		#region Style Points
		public void GetStylePoints(out int originalStylePoints, out int activeStylePoints)
		{
			// Each bonus is floored before summing, so bonuses 1.5 and 2.7 give 1 + 2 = 3 rather
			// than 4. A hash with no metadata adds nothing.
			originalStylePoints = 0;
			foreach(KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, int> pair in _originalHashes)
			{
				CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(pair.Value);
				if(vuMetaData != null)
				{
					originalStylePoints += UnityEngine.Mathf.FloorToInt(vuMetaData.visualUpgradeStyleBonus);
				}
			}

			activeStylePoints = 0;
			foreach(KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, int> pair in _activeHashes)
			{
				CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(pair.Value);
				if(vuMetaData != null)
				{
					activeStylePoints += UnityEngine.Mathf.FloorToInt(vuMetaData.visualUpgradeStyleBonus);
				}
			}
		}

		#endregion

		#region Visual Upgrade Changed

		public bool HasAnyVisualUpgradeChanged()
		{
			// Returns at the first category whose active hash differs from its entry hash.
			CarDB.VISUAL_UPGRADE_CATEGORY[] cats = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			foreach(CarDB.VISUAL_UPGRADE_CATEGORY category in cats)
			{
				if(HasVisualUpgradeChanged(category))
				{
					return true;
				}
			}

			return false;
		}

		public bool HasVisualUpgradeChanged(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			return _originalHashes[category] != _activeHashes[category];
		}

		#endregion

		#region Changing/Reverting Visual Upgrades

		public void RevertVisualUpgrades(Action completeCallback)
		{
			// Rebuilds from the owned car record's recipe and restores CarModelAttributes' upgrade
			// string to its entry value. The active hash map is not touched here.
			ValidateReferences();

			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if(car != null && _carCreator != null)
			{
				BuildRecipe(car.recipe, completeCallback);
			}

			if(_carModelAttributes != null)
			{
				_carModelAttributes._defaultVisualUpgrade = _activeUpgradesOnEntry;
			}
		}

		public void ChangeVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY category, int hash, Action completeCallback = null)
		{
			ValidateReferences();

			if(_carModelAttributes == null || _carCreator == null)
			{
				EB.Debug.LogError("VisualUpgradeCarHelper > Cannot find required cached references.");            
				return;
			}

			if(category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT ||
				category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR)
			{
				// The rim path resizes wheels instead of queuing a rebuild. Its callback is
				// therefore wrapped to block the UI under the same flag that the rebuild tracker
				// uses.
				Action<bool> blockingCompleteCallback = BlockingUiAction.Wrap(this, FastBlockerFlag.RebuildVisualUpgrades, delegate(bool result) {
					if(completeCallback != null)
					{
						completeCallback();
					}
				});

				int existingVUHash = _activeHashes[category];
				int existingRimSize = GetRimSize(existingVUHash);

				int newRimSize = GetRimSize(hash);   

				// A positive value grows the wheel and a negative one shrinks it. For example,
				// replacing a 17 rim with a 19 gives 2, and the reverse gives -2. A hash without
				// rim metadata counts as size 0.
				int resizeDistance = newRimSize - existingRimSize;
				
				CarDB.VisualUpgradeMetaData newRimMetaData = CarDB.GetVisualUpgradeMetaData(hash);
				string newRimPrefix = GetRimPrefixFromName(newRimMetaData.visualUpgradeName);

				CarDB.VisualUpgradeMetaData compatibleMetaData = null;
				List<CarDB.VisualUpgradeMetaData> list = CarDB.GetAfterMarketVisualUpgradeMetaDataList(category);
				list.Add(GetOemMetaData(category));		// Also consider stock rims.

				foreach(CarDB.VisualUpgradeMetaData metaData in list)
				{
					string vuPrefix = GetRimPrefixFromName(metaData.visualUpgradeName);

					// Prefers the same rim style at the requested size, so the stored hash matches
					// the diameter the wheel is resized to. When nothing matches, the requested
					// hash is stored as given.
					if(vuPrefix == newRimPrefix && GetRimSize(metaData) == newRimSize)
					{
						compatibleMetaData = metaData;
						break;
					}
				}

				if(compatibleMetaData != null)
				{
					hash = compatibleMetaData.Hash;
				}

				// The string is regenerated after the map update, so CarModelAttributes carries
				// the new hash before the resize runs.
				_activeHashes[category] = hash;
				_carModelAttributes._defaultVisualUpgrade = GenerateVUString();

				// Only the edited axle is resized; the other rim category keeps its hash and size.
				if(category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT)
				{
					_carCreator.ResizeFrontWheel(resizeDistance, blockingCompleteCallback);
				}
				else
				{
					_carCreator.ResizeRearWheel(resizeDistance, blockingCompleteCallback);
				}
			}
			else
			{
				// A non-rim change rebuilds the whole recipe. The recipe is looked up by the name
				// cached in CacheReferences, overwritten with the current upgrade string, and
				// queued.
				_activeHashes[category] = hash;	
				_carModelAttributes._defaultVisualUpgrade = GenerateVUString();

				CarDB.Recipe recipe = CarDB.GetRecipe(_carRecipeName);
				if(recipe != null)
				{
					recipe.SetVisualUpgradeFromVUString(_carModelAttributes._defaultVisualUpgrade);
					BuildRecipe(recipe, completeCallback);
				}                
			}
		}

		public int GetActiveHash(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			return _activeHashes[category];
		}

		public int GetOriginalHash(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			return _originalHashes[category];
		}

		public int GetDefaultHash(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			return _defaultHashes[category];
		}

		public void RevertVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY category, Action completeCallback)
		{
			// Goes through ChangeVisualUpgrade, so reverting a rim also resizes the wheel back by
			// the size difference.
			ChangeVisualUpgrade(category, _originalHashes[category], completeCallback);
		}

		#endregion

		#region Rim Size/Stack

		public string GetTirePrefixFromName(string tireFullName)
		{
			string tirePrefix = string.Empty;

			// For example, a 20-character name keeps its first 5 characters. A null name or one
			// under 15 characters gives an empty prefix.
			if(!string.IsNullOrEmpty(tireFullName) && tireFullName.Length >= 15)
			{
				// Remove the tire "XXXYYYYYYYYY15" - where XXX is a 3 digit tire id, YYYYYYYYY is a 9 digit rim id
				tirePrefix = tireFullName.Substring(0, tireFullName.Length - 15);
			}          

			return tirePrefix;
		}

		public string GetRimPrefixFromName(string rimFullName)
		{
			string rimPrefix = string.Empty;

			// A 14-character name gives its first 5 characters. A name of exactly 9 characters, or
			// a shorter or null one, gives an empty prefix. Prefixes are compared to find the same
			// rim style at another diameter.
			if(!string.IsNullOrEmpty(rimFullName) && rimFullName.Length >= 9)
			{
				// Remove the rim "YYYYYYYYY" - where YYYYYYYYY is a 9 digit rim id
				rimPrefix = rimFullName.Substring(0, rimFullName.Length - 9);
			}

			return rimPrefix;
		}

		public string GetRimPrefix(CarDB.VISUAL_UPGRADE_CATEGORY category, bool original)
		{
			if(category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT && category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR)
			{
				return string.Empty;
			}

			CarDB.VisualUpgradeMetaData vuMetaData = GetCategoryMetaData(category, original);
			string prefix = GetRimPrefixFromName(vuMetaData.visualUpgradeName);

			return prefix;
		}

		public CarDB.VisualUpgradeMetaData GetCategoryMetaData(CarDB.VISUAL_UPGRADE_CATEGORY category, bool original)
		{
			int vuHash = GetCategoryHash(category, original);
			CarDB.VisualUpgradeMetaData metaData = CarDB.GetVisualUpgradeMetaData(vuHash);

			return metaData;
		}

		private int GetCategoryHash(CarDB.VISUAL_UPGRADE_CATEGORY category, bool original)
		{
			// Returns -1 when the map has no entry for the category, as before ResetState has
			// filled it.
			int vuHash = -1;
			if(original)
			{
				if(_originalHashes.ContainsKey(category))
				{
					vuHash = _originalHashes[category];
				}
			}
			else
			{
				if(_activeHashes.ContainsKey(category))
				{
					vuHash = _activeHashes[category];
				}
			}

			return vuHash;
		}

		public int GetRimSize(int vuHash)
		{
			CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(vuHash);

			return GetRimSize(vuMetaData);
		}

		public int GetRimSize(CarDB.VISUAL_UPGRADE_CATEGORY category, bool original)
		{
			// Non-rim categories log an error and return -1, which keeps them apart from 0,
			// meaning no rim metadata was found.
			if(category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT && category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR)
			{
				EB.Debug.LogError("GetRimSize > invalid category:'{0}'", category.ToString());
				return -1;
			}

			CarDB.VisualUpgradeMetaData vuMetaData = GetCategoryMetaData(category, original);

			return GetRimSize(vuMetaData);
		}

		public int GetRimSize(CarDB.VisualUpgradeMetaData vuMetaData)
		{
			CarDB.RimMetaData rimMetaData = null;
			if(vuMetaData != null)
			{
				rimMetaData = CarDB.GetRimMetaDataFromName(vuMetaData.visualUpgradeName);
			}

			// Returns 0, with an error logged, when the metadata is null or its name has no rim
			// metadata.
			int rimDiameter = 0;
			if(rimMetaData != null)
			{
				rimDiameter = rimMetaData.diameter;
			}
			else
			{
				EB.Debug.LogError("GetRimSize > rimMetaData not found for vuMetaData:'{0}'", vuMetaData != null ? vuMetaData.visualUpgradeName : "<null>");
			}

			return rimDiameter;
		}

		public void RevertRimSize(CarDB.VISUAL_UPGRADE_CATEGORY category, Action completeCallback = null)
		{
			ValidateReferences();
			if(category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT && category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR)
			{
				return;
			}

			EB.Debug.Log ("RevertRimSize > " + category.ToString ());

			// This reverts the rim to the starting hash, to preserve any prefix and the diameter
			List<CarDB.VisualUpgradeMetaData> castedVUList = CarDB.GetAfterMarketVisualUpgradeMetaDataList(category);
			if(castedVUList != null)
			{
				// The diameter comes from the original hash but the prefix from the active one.
				// The rim therefore keeps its current style and returns to its entry size. For
				// example, an active 19 rim that started at 17 is swapped for the 17 rim with the
				// same prefix.
				int originalDiameter = GetRimSize(category, true);
				string originalPrefix = GetRimPrefix(category, false);

				// Stock rims join the search, so a car that started on stock rims can get them
				// back.
				castedVUList.Add(GetOemMetaData(category));

				foreach(CarDB.VisualUpgradeMetaData metaData in castedVUList)
				{
					string vuPrefix = GetRimPrefixFromName(metaData.visualUpgradeName);

					if(vuPrefix == originalPrefix)
					{
						EB.Debug.Log ("RevertRimSize > Found a rim with the right prefix...");
						CarDB.RimMetaData rimMetaData = CarDB.GetRimMetaDataFromName(metaData.visualUpgradeName);
						if(rimMetaData != null)
						{
							// A rim is applied only when both its prefix and its diameter match;
							// if no rim matches, no change is made.
							if(rimMetaData.diameter == originalDiameter)
							{
								// Found Matching OU VU
								ChangeVisualUpgrade(category, metaData.Hash, completeCallback);

								EB.Debug.Log ("RevertRimSize > Found matching visual upgrade");

								// Only change it on one of the rims, but the rim size will act for both to make it symmetrical
								break;
							}
						}
					}
				}
			}
		}

		public void GetMinMaxRimDiameters(ref int minRimDiameter, ref int maxRimDiameter, bool isFront)
		{
			// Delegates to CarCreator with the axle's tire upgrade category and its tire and brake
			// rotor part categories. The bounds come back through the ref arguments. Requires
			// _carCreator to be cached.
			if(isFront)
			{
				_carCreator.GetMinMaxRimDiameter(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT, 
					CarDB.PART_CATEGORY.TIRE_FRONT, 
					CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT, 
					ref minRimDiameter,
					ref maxRimDiameter);               
			}
			else
			{
				_carCreator.GetMinMaxRimDiameter(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR, 
					CarDB.PART_CATEGORY.TIRE_REAR, 
					CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR, 
					ref minRimDiameter,
					ref maxRimDiameter);              
			}
		}

		#endregion

		#region Revert
		public CarDB.VisualUpgradeMetaData GetDefaultMetaData(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			CarDB.VisualUpgradeMetaData metaData = null;

			// Reads the owned car record's default list, checking the category's enum value
			// against its bounds; returns null when the car, the list or the index is missing.
			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if(car != null)
			{
				int arrayPos = (int)category;
				if(car._defaultVisualUpgradeHashList != null && arrayPos >= 0 && arrayPos < car._defaultVisualUpgradeHashList.Length)
				{
					int hash = car._defaultVisualUpgradeHashList[arrayPos];
					metaData = CarDB.GetVisualUpgradeMetaData(hash);
				}
			}            

			return metaData;
		}

		public CarDB.VisualUpgradeMetaData GetOemMetaData(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			CarDB.VisualUpgradeMetaData metaData = null;

			// Takes the hash from the recipe that CarDB returns for the active car's metadata
			// rather than from the owned car record. Returns null if either lookup fails.
			CarDB.CarMetaData carMetaData = Profile.Instance.GetActiveCarMetadata();

			if(carMetaData != null)
			{
				CarDB.Recipe recipe = CarDB.GetRecipe(carMetaData);

				if(recipe != null)
				{
					int hash = recipe.GetVisualUpgradeHash(category);
					metaData = CarDB.GetVisualUpgradeMetaData(hash);
				}
			}

			return metaData;
		}

		#endregion
		
		public void ReportRecipe(string info, CarDB.Recipe recipe)
		{            
		}

		#region Utility

		public void CacheUpgrades()
		{
			if(Profile.Instance != null && Profile.Instance.ActiveCarRecord != null && Profile.Instance.ActiveCarRecord.recipe != null)
			{          
				// Prefers the saved recipe's string. The fallback serializes _activeHashes, which
				// is still empty during Awake and so yields -1 for every category.
				_activeUpgradesOnEntry = Profile.Instance.ActiveCarRecord.recipe.GetVisualUpgradeString();
			}
			else
			{
				_activeUpgradesOnEntry = GenerateVUString();
			}
		}

		private void CacheReferences()
		{
			// The car's components are looked up under the "LOCATOR_PLAYER" object. If it is
			// missing, or OwnedCarsManager is missing, nothing is cached.
			UnityEngine.GameObject locator = UnityEngine.GameObject.Find("LOCATOR_PLAYER");
			if(OwnedCarsManager.Instance == null || locator == null)
			{
				return;
			}

			_carCreator = Util.FindComponent<CarCreator>(locator);
			_carModelAttributes = Util.FindComponent<CarModelAttributes>(locator);

			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if(car != null && car.recipe != null)
			{
				_carRecipeName = car.recipe.Name;
				_carMetaData = CarDB.GetCarMetaData(car.recipe.hash);
			}

			// Each run that gets this far creates a new tracker wired to the newly found
			// CarCreator. Update drives only the latest tracker.
			_buildingRecipeProgress = new BuildingRecipeProgress();
			_buildingRecipeProgress._carCreator = _carCreator;
			_buildingRecipeProgress._parent = this;
		}

		#endregion

		#region Private Helpers

		private string GenerateVUString(bool current = true)
		{
			StringBuilder stringBuilder = new StringBuilder();

			// With three categories holding 5, nothing and 7, the result would be "5&-1&7": hashes
			// in enum order, -1 for a missing key, and "&" only between entries.
			Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int> targetDictionary = current ? _activeHashes : _originalHashes;

			CarDB.VISUAL_UPGRADE_CATEGORY[] cats = Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			for(int i = 0; i < cats.Length; i++)
			{
				CarDB.VISUAL_UPGRADE_CATEGORY cat = cats[i];
				int hash = -1;

				if(targetDictionary.ContainsKey(cat))
				{
					hash = targetDictionary[cat];
				}

				stringBuilder.Append(hash);

				if(i < cats.Length - 1)
				{
					stringBuilder.Append("&");
				}
			}

			return stringBuilder.ToString();
		}

		private bool HasRecipeChanged(CarDB.Recipe newRecipe)
		{
			// A missing recipe or array, or a length mismatch, counts as a change. Otherwise the
			// hashes must match exactly and the suspension offsets within 0.0001.
			if(newRecipe == null || _builtRecipe == null)
			{
				return true;
			}

			if(newRecipe._visualUpgradeHashList == null || _builtRecipe._visualUpgradeHashList == null)
			{
				return true;
			}

			if(newRecipe._visualUpgradeHashList.Length != _builtRecipe._visualUpgradeHashList.Length)
			{
				return true;
			}

			if(newRecipe._visualUpgradeSuspensionOffset == null || _builtRecipe._visualUpgradeSuspensionOffset == null)
			{
				return true;
			}

			if(newRecipe._visualUpgradeSuspensionOffset.Length != _builtRecipe._visualUpgradeSuspensionOffset.Length)
			{
				return true;
			}

			for(int i = 0; i < newRecipe._visualUpgradeHashList.Length; i++)
			{
				if(newRecipe._visualUpgradeHashList[i] != _builtRecipe._visualUpgradeHashList[i])
				{
					return true;
				}
			}

			for(int i = 0; i < newRecipe._visualUpgradeSuspensionOffset.Length; i++)
			{
				if(!Util.FloatEquals(newRecipe._visualUpgradeSuspensionOffset[i], _builtRecipe._visualUpgradeSuspensionOffset[i], 0.0001f))
				{
					return true;
				}
			}

			return false;
		}

		private void UpdateBuiltRecipe(CarDB.Recipe existingRecipe)
		{            
			if(_builtRecipe == null)
			{
				_builtRecipe = new CarDB.Recipe();
			}

			_builtRecipe = existingRecipe.Clone();
		}

		#endregion

		#region BuildingRecipeProgress

		private void Update()
		{
			// Unity calls Update once per frame, and each call advances the build tracker by at
			// most one state.
			if(_buildingRecipeProgress != null)
			{
				_buildingRecipeProgress.Update();
			}
		}

		private void BuildRecipe(CarDB.Recipe recipe, Action callback)
		{
			// An empty delegate stands in for null so that a listener is always registered on
			// "complete".
			if(callback == null)
			{
				callback = delegate {};
			}

			// Overwrites any recipe still waiting, so only the latest request is built. The
			// callback waits for the next "complete" emit.
			_buildingRecipeProgress.WaitingToBuildRecipe = recipe;
			_buildingRecipeProgress.ProgressEvent.Once("complete", callback);
		}

		private class BuildingRecipeProgress
		{
			/// <summary>
			/// In Idle nothing is held, in Waiting a recipe is held to build on a later frame, and
			/// in Building the tracker waits on CarCreator. Update has no Building case, so a
			/// request that arrives during a build stays queued until the build finishes.
			/// </summary>
			public enum ProgressState
			{
				Idle,
				Waiting,
				Building,
			}
			private ProgressState State = ProgressState.Idle;
			public CarDB.Recipe WaitingToBuildRecipe;
			private CarDB.Recipe BuildingRecipe;
			public CarCreator _carCreator;
			public EventEmitter ProgressEvent = new EventEmitter();
			public VisualUpgradeCarHelper _parent;

			public BuildingRecipeProgress()
			{
			}

			public void Update()
			{
				switch(State)
				{
					case ProgressState.Idle:
						if(WaitingToBuildRecipe != null)
						{
							// The blocker added here is removed in the completion callback. The UI
							// therefore stays blocked from pickup until CarCreator finishes.
							BuildingRecipe = WaitingToBuildRecipe;
							WaitingToBuildRecipe = null;
							State = ProgressState.Waiting;

							//Block UI
							BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.RebuildVisualUpgrades, null);                       
						}
						break;
					case ProgressState.Waiting:
						// A newer request replaces the held one and keeps the state Waiting. A
						// build therefore starts only after a frame with no new request, so rapid
						// changes collapse into one build.
						if(WaitingToBuildRecipe != null)
						{
							BuildingRecipe = WaitingToBuildRecipe;
							WaitingToBuildRecipe = null;
							State = ProgressState.Waiting;
						}
						else
						{
							State = ProgressState.Building;

							_parent.ReportRecipe("Building Recipe", BuildingRecipe);
							_carCreator.BuildVisualUpgrades(BuildingRecipe,
								CarDB.ENVIRONMENT_TYPE.GARAGE,
								false,
								SafeAction.Wrap(_parent, delegate {
								// Runs when CarCreator reports completion. Returning to Idle lets
								// a recipe queued during the build be picked up on the next frame.
								State = ProgressState.Idle;                           
								CarDB.Recipe builtRecipe = BuildingRecipe;
								BuildingRecipe = null;

								BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.RebuildVisualUpgrades, null);
								// Callbacks registered by BuildRecipe with Once listen for this
								// event.
								ProgressEvent.Emit("complete");
							}));
						}
						break;
				}
			}
		}

		#endregion
	}
}
