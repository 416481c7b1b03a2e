/*
 * Builds a car's visual model from part prefabs and then applies the visual upgrades named by a
 * recipe, both at run time and in the editor. Initialize must run first: it stores the car
 * metadata, sets up CarModelAttributes and sets the alpha placeholder texture that decal and vinyl
 * state is compared against. AssembleCarFromDB loads base parts, places them under locator objects
 * and resets wheel rotation. BuildVisualUpgrades runs one coroutine per upgrade category in
 * parallel, waits for all of them, then recomposites textures, fixes the spoiler material and
 * renames parts. Dictionaries of parts, prefab paths and installed hashes are shared across these
 * steps, and OnDestroy releases and destroys what they hold.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Debug = EB.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Sits on the car root object; several methods fall back to this component's own gameObject when
/// no car object is passed in.
/// </summary>
public class CarCreator : MonoBehaviour
{
    #region InnerClasses

    /// <summary>
    /// Holds one part request while it loads: the model-attribute entry and part record it came
    /// from, plus the asset once it arrives; AssemblePart and AssembleWheel skip an entry when any
    /// of the three is missing.
    /// </summary>
    public class PartData
    {
        public CarDB.CarModelAttributePartMetaData carModelAttributePartMetaData;
        public CarDB.PartMetaData partMetaData;
        /// <summary>
        /// Stays null until AsyncLoadCarPart's callback fills it, and stays null if that load
        /// returned nothing.
        /// </summary>
        public UnityEngine.Object loadedObject;
    }

    #endregion


    #region Constants

    /// <summary>
    /// Loaded in Initialize and released in OnDestroy; the texture it yields acts as the "nothing
    /// installed" value for decals, vinyl and the composited body.
    /// </summary>
    private const string ALPHA_TEXTURE_PATH = "Misc/alpha";

    #endregion

    #region Variables

    private CarModelAttributes _carModelAttributes;

    /// <summary>
    /// Decal, hood and vinyl textures and the composited texture are compared to this exact
    /// instance by reference to decide whether something is installed, so resets must assign this
    /// object rather than null.
    /// </summary>
    private Texture2D _alphaTexture;

    private CarDB.CarMetaData _carMetaData;

    /// <summary>
    /// Counts material assignments since the last cleanup; CleanupDeadData compares it with a
    /// tuning pool size and sets it back to zero when it triggers an unload of unused assets.
    /// </summary>
    private int _totalMaterialsCreated = 0;

    /// <summary>
    /// Incremented once per CompositeTextures callback and reset together with the material counter
    /// in CleanupDeadData.
    /// </summary>
    private int _totalCompositedTexturesCreated = 0;

    /// <summary>
    /// Starts as the alpha texture and is replaced by each compositing result; OnDestroy detaches
    /// it from the alpha texture first so only a real composite gets destroyed.
    /// </summary>
    private Texture _compositedBodyTexture = null;

    /// <summary>
    /// Lets GenericizePartNames skip its scan; it is cleared whenever any category assembles
    /// something, so freshly added parts are renamed on the next pass.
    /// </summary>
    private bool _partNamesGenericized = false;

    /// <summary>
    /// Environment recorded at the end of the previous full build; tire materials, the glass shader
    /// and the headlight are refreshed only when the current environment differs from it, so the
    /// first build refreshes unless the environment is still None.
    /// </summary>
    private PerformanceInfo.eENVIRONMENT _lastCarAssembledEnvironment = PerformanceInfo.eENVIRONMENT.None;
    #endregion

    #region Properties

    /// <summary>
    /// Loaded decal and vinyl textures, or the alpha texture when none is installed; set by the
    /// texture load callbacks in AssembleVisualUpgrade and reset by DisassembleVisualUpgrade and
    /// CleanupTempData.
    /// </summary>
    public Texture2D DecalBodyTex { get; private set; }
    public Texture2D DecalHoodTex { get; private set; }
    public Texture2D VinylTex { get; private set; }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Empties both tracking dictionaries of instantiated parts when the component wakes.
    /// </summary>
    private void Awake()
    {
        _addedVisualUpgradeParts.Clear();
        _addedCarParts.Clear();
    }

    #endregion

    #region Methods
    // CarCreator initializer
    public void Initialize(CarDB.CarMetaData carMetaData)
    {
        // Replaces both path caches with new empty instances, so any path recorded before this
        // call is no longer tracked for release.
        _loadedVUPrefabPaths = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, string>();
        _loadedCarPartPrefabPaths = new List<string>();

        _alphaTexture = EB.Assets.Load<Texture2D>(ALPHA_TEXTURE_PATH);
        _carMetaData = carMetaData;
        // CarModelAttributes must sit on the same GameObject; if it is missing, the Initialize
        // call on the next line throws.
        _carModelAttributes = gameObject.GetComponent<CarModelAttributes>();
        _carModelAttributes.Initialize(carMetaData);

        // All three textures and the composite begin as the alpha texture, which the removal
        // branch of BuildVisualUpgrade reads as "nothing installed".
        DecalBodyTex = _alphaTexture;
        DecalHoodTex = _alphaTexture;
        VinylTex = _alphaTexture;
        _compositedBodyTexture = _alphaTexture;
    }

    /// <summary>
    /// Fills the locator list only while it is empty, so a second call adds no duplicates once
    /// entries exist. Each child named exactly "Exhaust" has its local pose and parent recorded and
    /// is then destroyed, leaving the recorded data as the only trace, read through
    /// ExhaustLocators.
    /// </summary>
    private void RetrieveExhaustLocators()
    {
        if (_exhaustLocatorInfo == null || _exhaustLocatorInfo.Count == 0)
        {
            const string EXHAUST_LOCATOR_NAME = "Exhaust";
            GameObject[] exhaustLocators =
                EB.Util.GetObjectsExactMatch(gameObject, EXHAUST_LOCATOR_NAME);
            if (exhaustLocators != null)
            {
                for (int exhaustCount = 0; exhaustCount < exhaustLocators.Length; ++exhaustCount)
                {
                    if (exhaustLocators[exhaustCount] != null)
                    {
                        // The parent is kept with the local pose so the position stays meaningful
                        // after the locator object itself is removed; a locator without a parent
                        // would throw here.
                        _exhaustLocatorInfo.Add(new LocatorInfo(
                            exhaustLocators[exhaustCount].transform.localPosition,
                            exhaustLocators[exhaustCount].transform.localRotation,
                            exhaustLocators[exhaustCount].transform.parent.gameObject));
                        
                        // Destroy is deferred to the end of the frame, and the pose has already
                        // been copied, so the recorded values are unaffected.
                        Destroy(exhaustLocators[exhaustCount]);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// True on a slow device in any environment other than Garage, including None; for example
    /// SlowDevice true with Environment None gives true.
    /// </summary>
    private bool IsSlowDeviceInRace
    {
        get
        {
            return PerformanceManager.Instance.SlowDevice &&
                PerformanceManager.Instance.Environment !=
                PerformanceInfo.eENVIRONMENT.Garage;
        }
    }
    
    /// <summary>
    /// Unlike IsSlowDeviceInRace, this ignores the environment.
    /// </summary>
    private bool IsSlowDevice
    {
        get
        {
            return PerformanceManager.Instance.SlowDevice;
        }
    }
    
    /// <summary>
    /// Does nothing when no prefab path is recorded for the category; otherwise passes the path to
    /// EB.Assets.Unload and removes the entry, so GetAssembledVisualUpgradePrefabPath reports
    /// nothing and the next build of the category loads afresh.
    /// </summary>
    private void UnloadVisualUpgradeAsset(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
    {
        if (_loadedVUPrefabPaths == null)
        {
            return;
        }
        
        string bundlePath;
        if (!_loadedVUPrefabPaths.TryGetValue(visualUpgradeCategory, out bundlePath))
        {
            return;
        }

        EB.Assets.Unload(bundlePath);
        _loadedVUPrefabPaths.Remove(visualUpgradeCategory);
    }

    /// <summary>
    /// Returns the prefab path last recorded for the category by AssembleVisualUpgrade.
    /// </summary>
    private string GetAssembledVisualUpgradePrefabPath(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
    {
        if (_loadedVUPrefabPaths == null)
        {
            return string.Empty;
        }
        
        string path = string.Empty;
        // On a miss TryGetValue overwrites path with null, so callers see null or empty for "none"
        // and must test with string.IsNullOrEmpty, as BuildVisualUpgrade does.
        _loadedVUPrefabPaths.TryGetValue(visualUpgradeCategory, out path);
        return path;
    }
    
    private void CleanupTempData()
    {
        // Left untouched when no environment is set or in the garage, so the textures stay
        // available there and a later removal can still detect an installed decal or vinyl.
        if (PerformanceManager.Instance.Environment ==
            PerformanceInfo.eENVIRONMENT.None ||
            PerformanceManager.Instance.Environment ==
            PerformanceInfo.eENVIRONMENT.Garage)
            return;
        
        // After this reset, a later removal request for decal or vinyl compares equal to the alpha
        // texture and reports nothing assembled, so no recomposite is triggered for it.
        DecalBodyTex = _alphaTexture;
        DecalHoodTex = _alphaTexture;
        VinylTex = _alphaTexture;
    }
    
    /// <summary>
    /// Returns null in edit mode and whenever neither counter exceeds its pool size; otherwise
    /// returns the operation from EB.Assets.UnloadUnusedAssets. BuildVisualUpgrade calls it without
    /// waiting on the result.
    /// </summary>
    private AsyncOperation CleanupDeadData()
    {
        // Cleanup all dead CarMaterial and CaContactArea instances.
        // This is used to free up managed memory from C++ allocated Materials on Unity 5
        if (!Application.isPlaying)
            return null;
        
        bool cleanup = false;
        // Pool size follows the current UI resolution: the HD tuning value on HD, the SD value
        // otherwise. For example, with an HD pool of 20, the 21st material assignment triggers
        // cleanup on the next build.
        int VisualUpgradeDeadMaterialPoolSize = UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD ?
                Tuning.Instance.VisualUpgradeDeadMaterialPoolSize_HD : Tuning.Instance.VisualUpgradeDeadMaterialPoolSize_SD;
        if (_totalMaterialsCreated > VisualUpgradeDeadMaterialPoolSize)
        {
            cleanup = true;
        }
        
        int VisualUpgradeDeadCompositedTexPoolSize = UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD ?
                Tuning.Instance.VisualUpgradeDeadCompositedTexPoolSize_HD : Tuning.Instance.VisualUpgradeDeadCompositedTexPoolSize_SD;
        if (_totalCompositedTexturesCreated > VisualUpgradeDeadCompositedTexPoolSize)
        {
            cleanup = true;
        }
        
        if (cleanup)
        {
            // Both counters restart at zero even when only one of them passed its limit.
            _totalCompositedTexturesCreated = 0;
            _totalMaterialsCreated = 0;
            return EB.Assets.UnloadUnusedAssets();
        }
        
        return null;
    }

    private void OnDestroy()
    {
        // The shared alpha texture is never destroyed here, only released.
        if (_compositedBodyTexture == _alphaTexture)
            _compositedBodyTexture = null;

        // The alpha texture is released only after the composite pointer has been detached from it
        // above, so the Destroy below cannot reach the shared instance.
        EB.Assets.Unload(ALPHA_TEXTURE_PATH);
        _alphaTexture = null;

        DecalBodyTex = null;
        DecalHoodTex = null;
        VinylTex = null;

        // The headlight reference is dropped here; it is set again only by a lens flare upgrade.
        _headlight = null;

        // Destroys the composited texture, if compositing has produced one.
        if (_compositedBodyTexture != null)
            Destroy(_compositedBodyTexture);
        _compositedBodyTexture = null;

        _bodypaintMaterial = null;

        // Every category passes through UnloadVisualUpgradeAsset, which skips categories with no
        // recorded path.
        foreach (CarDB.VISUAL_UPGRADE_CATEGORY VUcat in Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)))
        {
            UnloadVisualUpgradeAsset(VUcat);
        }

        // Every path recorded by AsyncLoadCarPart, AssembleVisualUpgrade, UpdateTireMaterials and
        // AssembleSpoilerMaterial is released here.
        foreach (string prefabPath in _loadedCarPartPrefabPaths)
        {
            EB.Assets.Unload(prefabPath);
        }
        _loadedCarPartPrefabPaths.Clear();

        // Destroys every object instantiated for upgrades and base parts; the null checks skip
        // objects already destroyed elsewhere, which Unity reports as null.
        foreach (KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, List<GameObject>> elem in _addedVisualUpgradeParts)
        {
            foreach (GameObject visuaUpgradePart in elem.Value)
            {
                if (visuaUpgradePart != null)
                    Destroy(visuaUpgradePart);
            }
        }

        foreach (KeyValuePair<CarDB.PART_CATEGORY, List<GameObject>> elem in _addedCarParts)
        {
            foreach (GameObject carPart in elem.Value)
            {
                if (carPart != null)
                    Destroy(carPart);
            }
        }

        _addedVisualUpgradeParts.Clear();
        _addedCarParts.Clear();
        // The lookup cache only held references, so clearing it after the destroys leaves no stale
        // lists behind.
        _carParts.Clear();
    }
        
    /// <summary>
    /// Builds onto this component's own gameObject; the overload below takes an explicit car
    /// object.
    /// </summary>
    public Coroutine BuildVisualUpgrades(CarDB.Recipe recipe, CarDB.ENVIRONMENT_TYPE envType,
        bool isAI, EB.Action callback)
    {
        if (Application.isPlaying)
        {
            return StartCoroutine(BuildVisualUpgrade(recipe, gameObject, envType, isAI,
                                                     callback));
        }
        else
        {
            return StartCoroutineOffline(BuildVisualUpgrade(recipe, gameObject, envType,
                                                            isAI, callback));
        }
    }

    /// <summary>
    /// Uses Application.isPlaying to pick the coroutine runner. Part lookups inside go through
    /// GetBodyPartObjects, whose cache is keyed by category only, so a cached list found for one
    /// car object is reused for another until its first entry is destroyed.
    /// </summary>
    public Coroutine BuildVisualUpgrades(CarDB.Recipe recipe, GameObject carObj, CarDB.ENVIRONMENT_TYPE envType,
        bool isAI, EB.Action callback)
    {
        if (Application.isPlaying)
        {
            return StartCoroutine(BuildVisualUpgrade(recipe, carObj, envType, isAI,
                                                     callback));
        }
        else
        {
            return StartCoroutineOffline(BuildVisualUpgrade(recipe, carObj, envType,
                                                            isAI, callback));
        }
    }

    /// <summary>
    /// Starts one build per upgrade category at once and counts them as they run; rim material
    /// categories are counted now but started only from the matching rim's callback, so the
    /// material goes onto the rims actually installed. After the count reaches zero it refreshes
    /// environment-dependent parts, recomposites textures, reapplies the spoiler material, anchors
    /// light probes, renames parts, runs both cleanups, records the environment and calls the
    /// callback.
    /// </summary>
    private IEnumerator BuildVisualUpgrade(CarDB.Recipe recipe, GameObject carObj, CarDB.ENVIRONMENT_TYPE envType,
        bool isAI, EB.Action callback)
    {
        // One bit per category, set at 1 << (int)category when that category assembled something
        // in this pass; the masks below test groups of these bits.
        int VUFlags = 0;
        // Outstanding category builds; each callback decrements it, and each started build must
        // report back exactly once for the wait loop to end.
        int totalVisualUpgradesLoading = 0;
        foreach (CarDB.VISUAL_UPGRADE_CATEGORY VUcat in Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)))
        {
            if (Application.isPlaying)
            {
                if (VUcat == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT ||
                    VUcat == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR)
                {
                    // Counting the rim material now keeps the wait loop from ending before the
                    // nested material build, which is only started later from the rim callback.
                    ++totalVisualUpgradesLoading;
                    // Do not install rim materials here. They will be installed after rims are
                    // installed so that we know exactly, what is installed on it.
                }
                else
                {
                    ++totalVisualUpgradesLoading;
                    // Started without waiting, so all categories load in parallel and finish in
                    // any order.
                    StartCoroutine(BuildVisualUpgrade(VUcat,
                        recipe.GetVisualUpgradeHash(VUcat), carObj, envType,
                        EB.SafeAction.Wrap(this, (bool assembled, CarDB.VISUAL_UPGRADE_CATEGORY category) =>
                        {
                            if (assembled)
                            {
                                VUFlags |= (1 << ((int)category));
                                _partNamesGenericized = false;
                            }
                            
                            // The requested hash is recorded even when the build failed or was
                            // skipped, so the next build with the same hash for this category
                            // returns at once through the installed-hash check.
                            _installedVisualUpgradeHashes[category] = recipe.GetVisualUpgradeHash(category);
                            
                            --totalVisualUpgradesLoading;
                            
                            // Runs for a finished rim whether or not it changed, so its material
                            // build always follows and balances the count added for it.
                            if (category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT ||
                                category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR)
                            {
                                // Front rim pairs with the front rim material, rear with rear.
                                CarDB.VISUAL_UPGRADE_CATEGORY rimMaterialVUCat =
                                    category == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT ?
                                    CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT :
                                    CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR;
                                
                                StartCoroutine(
                                    BuildVisualUpgrade(rimMaterialVUCat, recipe.GetVisualUpgradeHash(rimMaterialVUCat),
                                        carObj, envType,
                                        EB.SafeAction.Wrap(this, (bool rimMatAssembled, CarDB.VISUAL_UPGRADE_CATEGORY rimMatCategory) =>
                                    {
                                        if (rimMatAssembled)
                                        {
                                            // Same bookkeeping as the outer callback; the
                                            // decrement here pays off the count taken for the rim
                                            // material in the loop.
                                            VUFlags |= (1 << ((int)rimMatCategory));
                                            _partNamesGenericized = false;
                                        }
                                        
                                        _installedVisualUpgradeHashes[rimMatCategory] = recipe.GetVisualUpgradeHash(rimMatCategory);
                                        
                                        --totalVisualUpgradesLoading;
                                    })));
                            }
                        })));
                }
            }
            else
            {
                // The edit-mode path neither counts builds nor records installed hashes, so
                // edit-mode builds are never cut short by the installed-hash check.
                StartCoroutineOffline(BuildVisualUpgrade(VUcat,
                    recipe.GetVisualUpgradeHash(VUcat), carObj, envType,
                    EB.SafeAction.Wrap(this, (bool assembled, CarDB.VISUAL_UPGRADE_CATEGORY category) =>
                    {
                        if (assembled)
                        {
                            VUFlags |= (1 << ((int)category));
                        }
                    })));
            }
        }
        
        // Polls once per frame until every category callback, including the nested rim material
        // ones, has run.
        while (totalVisualUpgradesLoading != 0)
        {
            yield return null;
        }
        
        // Work tied to the environment runs only when the environment changed since the last
        // completed build.
        if (_lastCarAssembledEnvironment != PerformanceManager.Instance.Environment)
        {
            // Tire materials are reapplied from the recipe only when none of the category bits in
            // this mask was set in this pass.
            if ((VUFlags & 6144) == 0)
            {
                yield return StartCoroutine(UpdateTireMaterials(recipe));
            }

            // Glass shader follows the environment unless the category at bit 0 assembled in this
            // pass.
            if ((VUFlags & 1) == 0)
            {
                UpdateGlassShader(carObj, envType);
            }

            if (_headlight != null)
            { 
                // Headlight is switched on only in the Race environment and off everywhere else.
                _headlight.Enable = PerformanceManager.Instance.Environment == PerformanceInfo.eENVIRONMENT.Race;
            }
        }

        // Any set bit in this mask means the body textures need compositing again; in edit mode
        // the composite manager is created if missing and initialized first.
        if ((VUFlags & 15) != 0)
        {
            if (!Application.isPlaying)
            {
                if (TextureCompositeManager.Instance == null)
                {
                    TextureCompositeManager.Create();
                }
                
                TextureCompositeManager.Instance.Initialize();
            }

            // Waits for compositing; the callback keeps the new texture and counts it toward the
            // texture pool.
            yield return TextureCompositeManager.Instance.CompositeTextures(carObj, isAI, envType,
                            EB.SafeAction.Wrap<Texture>(this, (Texture compositedTexture) =>
            {
                _compositedBodyTexture = compositedTexture;
                
                ++_totalCompositedTexturesCreated;
            }));
        }

        // Any bit in this mask leads to the spoiler material being rebuilt; the nested mask
        // decides whether the body paint also takes the new composite.
        if ((VUFlags & 105) != 0)
        {
            //- the hood and body are altered by the above already
            if ((VUFlags & 9) != 0)
            {
                // The composite goes onto the body paint only when a real vinyl is loaded; with no
                // vinyl, or the alpha texture, the paint keeps its current texture.
                if (VinylTex != null && VinylTex != _alphaTexture &&
                    _bodypaintMaterial != null)
                {
                    _bodypaintMaterial.mainTexture = _compositedBodyTexture;
                }
            }

            // Run after the body paint and composite may have changed, since the spoiler can
            // mirror the body paint material.
            yield return StartCoroutine(AssembleSpoilerMaterial(recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL), carObj));
        }

        // Probe anchoring must be done after everyting is assembled
        if (Application.isPlaying)
        {
            LightProbeAnchor.Instance.AssignLightProbes(carObj, envType);

            // Renames only when some category assembled since the last rename, because of the
            // _partNamesGenericized flag.
            GenericizePartNames();
        }

        // Cleanup all dead materials and textures if needed because of pool size
        CleanupDeadData();

        CleanupTempData();
        
        // Recorded last, so the environment check above compares against the previous completed
        // build.
        _lastCarAssembledEnvironment = PerformanceManager.Instance.Environment;
        
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Decides what one category needs and reports it through the callback exactly once on every
    /// exit path. Order of checks: same hash as installed → report false; hash -1 → remove; unknown
    /// hash → try the model's default, else remove; same prefab as recorded → report false;
    /// otherwise release the old prefab and assemble the new one, reporting its result.
    /// </summary>
    private IEnumerator BuildVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory, int visualUpgradeHash, GameObject carObj,
        CarDB.ENVIRONMENT_TYPE envType, EB.Action<bool, CarDB.VISUAL_UPGRADE_CATEGORY> callback = null)
    {
        bool visualUpgradeAssembled = false;

        int alreadyInstalledHash = 0;
        // Nothing changes when the category already holds this hash, so it reports false and sets
        // no flag bit.
        if (_installedVisualUpgradeHashes.TryGetValue(visualUpgradeCategory, out alreadyInstalledHash)
            && (alreadyInstalledHash == visualUpgradeHash))
        {
            if (callback != null)
                callback(visualUpgradeAssembled, visualUpgradeCategory);

            yield break;
        }

        // A hash of -1 removes the category. Decal and vinyl report true only when a real texture
        // was present, so removing them triggers a recomposite; for example a loaded vinyl with
        // hash -1 reports true, while an alpha vinyl reports false. Other categories report false
        // even though their objects are removed.
        if (visualUpgradeHash == -1)
        {
            switch (visualUpgradeCategory)
            {
                case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
                    if (DecalBodyTex != _alphaTexture)
                    {
                        visualUpgradeAssembled = true;
                    }
                    break;
                case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
                    if (DecalHoodTex != _alphaTexture)
                    {
                        visualUpgradeAssembled = true;
                    }
                    break;
                case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
                    if (VinylTex != _alphaTexture)
                    {
                        visualUpgradeAssembled = true;
                    }
                    break;
            }

            // Resets the decal or vinyl texture to alpha and releases the recorded prefab path for
            // the category.
            DisassembleVisualUpgrade(visualUpgradeCategory, carObj);

            if (callback != null)
                callback(visualUpgradeAssembled, visualUpgradeCategory);

            yield break;
        }

        CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(visualUpgradeHash);
        if (vuMetaData == null)
        {
            Debug.LogError("vuMetaData could not be found for the visual upgrade category while assembling visual upgrade: " +
                           visualUpgradeCategory + " --- visualUpgradeHash: " + visualUpgradeHash);

            // Try finding a default visual upgrade
            int defaultVuHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade,
                visualUpgradeCategory);

            // When the model has no default for this category either, the category is stripped
            // instead of left in an unknown state.
            if (defaultVuHash == -1)
            {
                DisassembleVisualUpgrade(visualUpgradeCategory, carObj);

                if (callback != null)
                    callback(visualUpgradeAssembled, visualUpgradeCategory);

                yield break;
            }

            // default VU found:
            vuMetaData = CarDB.GetVisualUpgradeMetaData(defaultVuHash);
        }

        if (vuMetaData != null)
        {
            // prevent multiple VU's being applied repeatedly
            string currentlyInstalledVUPrefabPath = GetAssembledVisualUpgradePrefabPath(visualUpgradeCategory);
            // A matching recorded prefab path means the same upgrade is already on the car under a
            // different hash, so nothing is rebuilt and false is reported.
            if (!string.IsNullOrEmpty(currentlyInstalledVUPrefabPath) && 
                currentlyInstalledVUPrefabPath.Equals(vuMetaData.visualUpgradePrefabPath))
            {
                if (callback != null)
                {
                    callback(visualUpgradeAssembled, visualUpgradeCategory);
                }
                yield break;
            }

            // The previous prefab path is released before the new load; AssembleVisualUpgrade
            // records the new path only after its prefab loads.
            UnloadVisualUpgradeAsset(visualUpgradeCategory);

            if (Application.isPlaying)
            {
                // The inner callback only captures the result; the outer callback is called once
                // at the end of this method with that value.
                yield return StartCoroutine(AssembleVisualUpgrade(vuMetaData, visualUpgradeCategory, carObj, envType,
                                                                  EB.SafeAction.Wrap(this, (bool assembled, CarDB.VISUAL_UPGRADE_CATEGORY category) => 
                                                                  {
                    visualUpgradeAssembled = assembled;
                })));
            }
            else
            {
                StartCoroutineOffline(AssembleVisualUpgrade(vuMetaData, visualUpgradeCategory, carObj, envType,
                                                            EB.SafeAction.Wrap(this, (bool assembled, CarDB.VISUAL_UPGRADE_CATEGORY category) =>
                {
                    visualUpgradeAssembled = assembled;
                })));
            }
        }

        if (callback != null)
        {
            callback(visualUpgradeAssembled, visualUpgradeCategory);
        }
    }

    /// <summary>
    /// Loads the upgrade prefab, records its path, then applies it by category using the
    /// CarMaterial, CarTexture or CarVuPartPrefab component on it. Texture categories finish
    /// asynchronously, so the method waits on a loading flag before reporting true; error paths
    /// report false and stop early.
    /// </summary>
    private IEnumerator AssembleVisualUpgrade(CarDB.VisualUpgradeMetaData vuMetaData, CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory,
        GameObject carObj, CarDB.ENVIRONMENT_TYPE envType, EB.Action<bool, CarDB.VISUAL_UPGRADE_CATEGORY> callback = null)
    {
        // Load the visual upgrade prefab
        GameObject visualUpgradePrefab = null;
        if (Application.isPlaying)
        {
            // In play mode the prefab comes through FastCachedAssets with the current cache tag,
            // and its path is added once to _loadedCarPartPrefabPaths so OnDestroy releases it.
            yield return FastCachedAssets.LoadAsync<Object>(vuMetaData.visualUpgradePrefabPath, _assetCacheTag,
            (Object asset) => 
            {
                visualUpgradePrefab = (GameObject)asset;

                lock (_loadedCarPartPrefabPaths)
                {
                    if (!_loadedCarPartPrefabPaths.Contains(vuMetaData.visualUpgradePrefabPath))
                        _loadedCarPartPrefabPaths.Add(vuMetaData.visualUpgradePrefabPath);
                }
            }, true);
        }
        else
        {
            // The prefab will be loaded directly from the asset database and is not cached in AssetRefCountCache by 
            // FastCachedAssets (is is cached by the OfflineAssetLoader but that cache is not thread-safe)
            visualUpgradePrefab = OfflineAssetLoader.Load(vuMetaData.visualUpgradePrefabPath) as GameObject;
        }

        // Covers both a failed load and, in edit mode, an asset that is not a GameObject; the path
        // is then not recorded.
        if (visualUpgradePrefab == null)
        {
            Debug.LogError("Was not able to load visual upgrade: " + vuMetaData.visualUpgradePrefabPath);

            if (callback != null)
                callback(false, visualUpgradeCategory);

            yield break;
        }

        // Recorded only after a successful load; BuildVisualUpgrade compares against it to skip
        // installing the same prefab twice.
        _loadedVUPrefabPaths[visualUpgradeCategory] = vuMetaData.visualUpgradePrefabPath;

        // Any of the three components may be missing on a given prefab; each case below reads only
        // the one it needs.
        CarMaterial curVUMaterial = visualUpgradePrefab.GetComponent<CarMaterial>();
        CarTexture curVUTexture = visualUpgradePrefab.GetComponent<CarTexture>();
        CarVuPartPrefab carVuPartPrefab = visualUpgradePrefab.GetComponent<CarVuPartPrefab>();

        // Set by texture categories and cleared in their load callbacks; the loop at the end waits
        // on it.
        bool loading = false;

        switch (visualUpgradeCategory)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT:
                // The previous body paint material loses its main texture before the new one
                // replaces it.
                if (_bodypaintMaterial != null)
                {
                    _bodypaintMaterial.mainTexture = null;
                }
                
                List<GameObject> bodyParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
                // The paint material is shared: it goes onto the body (child 0) and hood (child 1)
                // of the first body part, while child 2 only gets its glass shader updated. This
                // child order is assumed here and in DisassembleVisualUpgrade.
                _bodypaintMaterial = curVUMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.BODY)._defaultMaterial;
                if (bodyParts != null && bodyParts.Count > 0)
                {
                    Transform bodyPartTransform = bodyParts[0].transform;
                    // MeshRenderer only exists on children - apply to CarBody parts
                    if (bodyPartTransform.childCount > 0)
                    {
                        MeshRenderer bodyMeshRenderer = bodyPartTransform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
                        if (bodyMeshRenderer != null)
                        {
                            // sharedMaterial assigns the same instance rather than a per-renderer
                            // copy, so a later mainTexture change on _bodypaintMaterial shows on
                            // the car.
                            bodyMeshRenderer.sharedMaterial = _bodypaintMaterial;
                        }
                    }
                    
                    if (bodyPartTransform.childCount > 1)
                    {
                        MeshRenderer hoodMeshRenderer = bodyPartTransform.GetChild(1).gameObject.GetComponent<MeshRenderer>();
                        if (hoodMeshRenderer != null)
                        {
                            hoodMeshRenderer.sharedMaterial = _bodypaintMaterial;
                        }
                    }
                    
                    if (bodyPartTransform.childCount > 2)
                    {
                        MeshRenderer glassMeshRenderer = bodyPartTransform.GetChild(2).gameObject.GetComponent<MeshRenderer>();
                        UpdateGlassShader(glassMeshRenderer, envType);
                    }
                }
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
                // The wait loop at the end keeps this category from reporting until the decal
                // texture has arrived.
                loading = true;
                curVUTexture.Load(vuMetaData.visualUpgradeTexturePath, this,
                    (Texture2D text) =>
                    {
                        DecalBodyTex = text;
                        if (curVUTexture != null)
                        {
                            curVUTexture.Unload();
                        }
                        loading = false;
                    });
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
                loading = true;
                curVUTexture.Load(vuMetaData.visualUpgradeTexturePath, this,
                    (Texture2D text) =>
                    {
                        DecalHoodTex = text;
                        if (curVUTexture != null)
                        {
                            curVUTexture.Unload();
                        }
                        loading = false;
                    });
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
                loading = true;
                curVUTexture.Load(vuMetaData.visualUpgradeTexturePath, this,
                    (Texture2D text) =>
                    {
                        VinylTex = text;
                        if (curVUTexture != null)
                        {
                            curVUTexture.Unload();
                        }
                        loading = false;
                    });
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
                // The lookup happens before the new spoiler is made, so spoilerParts holds only
                // the old ones, which are then destroyed.
                List<GameObject> spoilerParts = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
                UpdateVisualUpgradePartList(visualUpgradeCategory,
                    AssembleSpoiler(carVuPartPrefab._defaultGameObject,
                    spoilerParts,
                    carVuPartPrefab._oem));
                
                foreach (GameObject oldSpoiler in spoilerParts)
                {
                    // DestroyImmediate makes the cached list's first entry compare equal to null
                    // at once, so the next GetBodyPartObjects for spoilers scans the car again.
                    DestroyImmediate(oldSpoiler);
                }
                break;
                
            // The spoiler material itself is applied later by AssembleSpoilerMaterial, after all
            // categories have finished.
            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL:
                // spoiler material is a special exception
                if (callback != null)
                    callback(true, visualUpgradeCategory);
                    
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT:
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR:
                List<GameObject> rimParts;
                List<GameObject> rimBlurParts;
                // Front and rear rims differ only in which part categories they read.
                if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT)
                {
                    rimParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_FRONT, carObj);
                    rimBlurParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_FRONT, carObj);
                }
                else
                {
                    rimParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_REAR, carObj);
                    rimBlurParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_REAR, carObj);
                }

                RimCarVuPartPrefab rimCarVuPartPrefab = (RimCarVuPartPrefab)carVuPartPrefab;
                if (rimCarVuPartPrefab == null)
                {
                    Debug.LogError(visualUpgradeCategory + " cannot be installed because rimCarVuPartPrefab does not exist on " + visualUpgradePrefab);

                    if (callback != null)
                        callback(false, visualUpgradeCategory);

                    yield break;
                }

                // Replace the subset of objects that already exist within the body with the desired part.
                if (rimParts.Count == 0)
                {
                    // With no rims on the car yet, AssembleWheel places one per side from the
                    // default object; those are tracked as car parts, not as upgrade parts.
                    CarDB.PART_CATEGORY partCategory = (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT) ?
                                                    CarDB.PART_CATEGORY.RIM_FRONT : CarDB.PART_CATEGORY.RIM_REAR;
                    AssembleWheel(partCategory, rimCarVuPartPrefab._defaultGameObject);
                }
                else
                {
                    // Each existing rim is swapped in place, keeping its local pose, and the new
                    // object is tracked under the upgrade category for OnDestroy.
                    for (int i = 0; i < rimParts.Count; i++)
                    {
                        if (rimCarVuPartPrefab._defaultGameObject != null)
                        {
                            UpdateVisualUpgradePartList(visualUpgradeCategory, ReplacePart(rimCarVuPartPrefab._defaultGameObject, rimParts[i]));
                        }
                        else
                        {
                            Debug.LogError("There is no _defaultGameObject for the rim prefab " + rimCarVuPartPrefab.name);
                        }
                    }
                }

                // Blur rims follow the same rule; both ReplacePart and AssembleWheel hide their
                // renderers after placing them.
                if (rimBlurParts.Count == 0)
                {
                    CarDB.PART_CATEGORY partCategory = (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT) ?
                                                    CarDB.PART_CATEGORY.RIM_BLUR_FRONT : CarDB.PART_CATEGORY.RIM_BLUR_REAR;
                    AssembleWheel(partCategory, rimCarVuPartPrefab._blurGameObject);
                }
                else
                {
                    for (int i = 0; i < rimBlurParts.Count; i++)
                    {
                        if (rimCarVuPartPrefab._blurGameObject != null)
                        {
                            UpdateVisualUpgradePartList(visualUpgradeCategory, ReplacePart(rimCarVuPartPrefab._blurGameObject, rimBlurParts[i]));
                        }
                        else
                        {
                            Debug.LogError("There is no _blurGameObject for the rim prefab " + rimCarVuPartPrefab.name);
                        }
                    }
                }
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT:
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR:
                List<GameObject> rimPartList;
                List<GameObject> rimBlurPartList;
                if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT)
                {
                    rimPartList = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_FRONT, carObj);
                    rimBlurPartList = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_FRONT, carObj);
                }
                else
                {
                    rimPartList = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_REAR, carObj);
                    rimBlurPartList = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_REAR, carObj);
                }

                // Every renderer under every rim gets the new material. Reading renderer.material
                // in play mode gives a per-renderer copy, which is destroyed before replacement;
                // each assignment counts toward the pool. For example, two rims with three
                // renderers each add six to the counter.
                for (int rimCount = 0; rimCount < rimPartList.Count; rimCount++)
                {
                    MeshRenderer[] rimMeshRenderers = rimPartList[rimCount].GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer rimMeshRenderer in rimMeshRenderers)
                    {
                        if (Application.isPlaying && rimMeshRenderer.material != null)
                        {
                            DestroyImmediate(rimMeshRenderer.material);
                        }
                        
                       rimMeshRenderer.material = curVUMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.RIM_MATERIAL)._defaultMaterial;
                       ++_totalMaterialsCreated;
                    }
                }
                
                for (int rimCount = 0; rimCount < rimBlurPartList.Count; rimCount++)
                {
                    MeshRenderer[] rimMeshRenderers = rimBlurPartList[rimCount].GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer rimMeshRenderer in rimMeshRenderers)
                    {
                        if (Application.isPlaying && rimMeshRenderer.material != null)
                        {
                            DestroyImmediate(rimMeshRenderer.material);
                        }
                        
                        // Blur rims take the blur variant of the same rim material.
                        rimMeshRenderer.material = curVUMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.RIM_MATERIAL)._blurMaterial;
                        ++_totalMaterialsCreated;
                    }
                }
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT:
            case CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR:
                List<GameObject> tireParts;
                // Front and rear tires differ only in which part category they read.
                if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT)
                {
                    tireParts = GetBodyPartObjects(CarDB.PART_CATEGORY.TIRE_FRONT, carObj);
                }
                else
                {
                    tireParts = GetBodyPartObjects(CarDB.PART_CATEGORY.TIRE_REAR, carObj);
                }

                TireCarVuPartPrefab tireCarVuPartPrefab = (TireCarVuPartPrefab)carVuPartPrefab;
                if (tireCarVuPartPrefab == null)
                {
                    Debug.LogError(visualUpgradeCategory + " cannot be installed because TireCarVuPartPrefab component does not exist on " + visualUpgradePrefab);

                    if (callback != null)
                        callback(false, visualUpgradeCategory);

                    yield break;
                }

                // Collects the tires built in this step so only they get the material below.
                List<GameObject> assembledTireGameObjects = new List<GameObject>();

                if (tireParts.Count == 0)
                {
                    CarDB.PART_CATEGORY partCategory = (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT) ?
                                                    CarDB.PART_CATEGORY.TIRE_FRONT : CarDB.PART_CATEGORY.TIRE_REAR;
                    // With no tires on the car yet, the tires placed by AssembleWheel are the ones
                    // collected.
                    assembledTireGameObjects = AssembleWheel(partCategory, tireCarVuPartPrefab._defaultGameObject);
                }
                else
                {
                    for (int i = 0; i < tireParts.Count; i++)
                    {
                        if (tireCarVuPartPrefab._defaultGameObject != null)
                        {
                            GameObject newAddedPart = ReplacePart(tireCarVuPartPrefab._defaultGameObject, tireParts[i]);
                            assembledTireGameObjects.Add(newAddedPart);
                            UpdateVisualUpgradePartList(visualUpgradeCategory, newAddedPart);
                        }
                        else
                        {
                            Debug.LogError("There is no _defaultGameObject for the tire prefab " + tireCarVuPartPrefab.name);
                        }
                    }
                }

                // The tire material follows the environment, as decided in the list overload of
                // UpdateTireMaterials.
                UpdateTireMaterials(assembledTireGameObjects, tireCarVuPartPrefab);
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.LENSFLARE:
                // Lens flares are skipped on a slow device outside the garage and reported as not
                // assembled.
                if (IsSlowDeviceInRace)
                {
                    if (callback != null)
                        callback(false, visualUpgradeCategory);
                    
                    yield break;
                }
                
                // Left and right flares are gathered into one list so one loop replaces both
                // sides.
                List<GameObject> LensflareParts = GetBodyPartObjects(CarDB.PART_CATEGORY.LENS_FLARE_LEFT, carObj);
                List<GameObject> rightLensflareParts = GetBodyPartObjects(CarDB.PART_CATEGORY.LENS_FLARE_RIGHT, carObj);
                for (int j = 0; j < rightLensflareParts.Count; j++)
                {
                    LensflareParts.Add(rightLensflareParts[j]);
                }

                LensflareCarVuPartPrefab lensflareCarVuPartPrefab = (LensflareCarVuPartPrefab)carVuPartPrefab;
                if (lensflareCarVuPartPrefab == null)
                {
                    Debug.LogError(visualUpgradeCategory + " cannot be installed because LensflareCarVuPartPrefab component does not exist on " + visualUpgradePrefab);

                    if (callback != null)
                        callback(false, visualUpgradeCategory);

                    yield break;
                }

                // With no flares on the car yet, one is placed per side under its attribute
                // parent.
                if (LensflareParts.Count == 0)
                {
                    AssemblePart(CarDB.PART_CATEGORY.LENS_FLARE_LEFT, lensflareCarVuPartPrefab._defaultGameObject);
                    AssemblePart(CarDB.PART_CATEGORY.LENS_FLARE_RIGHT, lensflareCarVuPartPrefab._defaultGameObject);
                }
                else
                {
                    for (int i = 0; i < LensflareParts.Count; i++)
                    {
                        if (lensflareCarVuPartPrefab._defaultGameObject != null)
                        {
                            UpdateVisualUpgradePartList(visualUpgradeCategory, ReplacePart(lensflareCarVuPartPrefab._defaultGameObject, LensflareParts[i]));
                        }
                        else
                        {
                            Debug.LogError("There is no _defaultGameObject for the lensflare prefab " + lensflareCarVuPartPrefab.name);
                        }
                    }
                }

                // The headlight is set up only when headlights may be assembled, which rules out
                // slow devices in play mode; its texture arrives asynchronously, and the callback
                // initializes it with the prefab's colour.
                if (CanAssemblePart(CarDB.PART_CATEGORY.HEADLIGHTS))
                {
                    _headlight = gameObject.GetComponent<HeadLight>();
                    if (_headlight != null)
                    {
                        lensflareCarVuPartPrefab.Load(vuMetaData.visualUpgradeTexturePath, EB.SafeAction.Wrap(this,
                        (Texture2D text) =>
                        {
                            _headlight.Initialize(text, lensflareCarVuPartPrefab._headlightColor);
                        }));
                    }
                }
                break;

            case CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT:
                // Like the spoiler, the old kits are found before the new one is made and
                // destroyed immediately afterward.
                List<GameObject> bodykitParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODYKIT, carObj);

                UpdateVisualUpgradePartList(visualUpgradeCategory,
                    AssembleBodykit(carVuPartPrefab._defaultGameObject, bodykitParts));

                foreach (GameObject oldBodykit in bodykitParts)
                {
                    DestroyImmediate(oldBodykit);
                }
                break;
        }

        // Holds the report until any texture load started above has called back.
        while (loading)
        {
            yield return null;
        }
        
        if (callback != null)
        {
            callback(true, visualUpgradeCategory);
        }
    }

    /// <summary>
    /// Runs the front and rear updates in parallel and waits for both callbacks; the count starts
    /// at 2 because exactly two are started.
    /// </summary>
    private IEnumerator UpdateTireMaterials(CarDB.Recipe recipe, EB.Action callback = null)
    {
        int totalUpdating = 2;
        StartCoroutine(UpdateTireMaterials(recipe, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT,
            EB.SafeAction.Wrap(this, () =>
        {
            --totalUpdating;
        })));

        StartCoroutine(UpdateTireMaterials(recipe, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR,
            EB.SafeAction.Wrap(this, () =>
        {
            --totalUpdating;
        })));

        while (totalUpdating != 0)
            yield return null;

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Loads the tire prefab for the recipe's hash, waits for the load callback, then applies its
    /// materials to the tires recorded under the matching car part category. Only tires placed
    /// through AssemblePart are in that record; tires swapped in by ReplacePart are tracked under
    /// the upgrade category instead.
    /// </summary>
    private IEnumerator UpdateTireMaterials(CarDB.Recipe recipe, CarDB.VISUAL_UPGRADE_CATEGORY vuCategory, EB.Action callback = null)
    {
        CarDB.VisualUpgradeMetaData vuMetaData =
            CarDB.GetVisualUpgradeMetaData(recipe.GetVisualUpgradeHash(vuCategory));

        CarVuPartPrefab carVuPartPrefab = null;

        bool loading = true;
        yield return FastCachedAssets.LoadAsync<Object>(vuMetaData.visualUpgradePrefabPath, _assetCacheTag,
            (Object asset) =>
        {
            if (asset != null)
            {
                GameObject visualUpgradePrefab = (GameObject)asset;

                lock (_loadedCarPartPrefabPaths)
                {
                    if (!_loadedCarPartPrefabPaths.Contains(vuMetaData.visualUpgradePrefabPath))
                        _loadedCarPartPrefabPaths.Add(vuMetaData.visualUpgradePrefabPath);
                }

                carVuPartPrefab = visualUpgradePrefab.GetComponent<CarVuPartPrefab>();
            }

            loading = false;
        }, true);

        // The callback clears loading even when the asset is null, so this wait always ends once
        // it runs.
        while (loading)
            yield return null;

        if (carVuPartPrefab == null)
        {
            UnityEngine.Debug.LogError("Was not able to find carVuPartPrefab component on " + vuMetaData.visualUpgradeName);

            if (callback != null)
                callback();

            yield break;
        }

        CarDB.PART_CATEGORY carPartCategory = CarDB.PART_CATEGORY.TIRE_FRONT; 
        // Only spoiler, rim and tire categories map to a part category; any other category ends
        // here after the callback.
        if (!GetPartCategoryFromVUCategory(vuCategory, ref carPartCategory))
        {
            if (callback != null)
                callback();

            yield break;
        }

        List<GameObject> tireGameObjList = new List<GameObject>();
        if (_addedCarParts.TryGetValue(carPartCategory, out tireGameObjList))
        {
            UpdateTireMaterials(tireGameObjList, (TireCarVuPartPrefab)carVuPartPrefab);
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Skips null tires and tires without a MeshRenderer. In edit mode or with environment None
    /// each tire gets the default material, otherwise the blur material, and each assignment counts
    /// toward the material pool.
    /// </summary>
    private void UpdateTireMaterials(List<GameObject> tires, TireCarVuPartPrefab tireCarVuPartPrefab)
    {
        foreach (GameObject tire in tires)
        {
            if (tire == null)
                continue;

            MeshRenderer meshRenderer = tire.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                continue;

            if (!Application.isPlaying || PerformanceManager.Instance.Environment == PerformanceInfo.eENVIRONMENT.None)
            {
                if (tireCarVuPartPrefab._defaultMaterial != null)
                {
                    meshRenderer.material = tireCarVuPartPrefab._defaultMaterial;
                    ++_totalMaterialsCreated;
                }
            }
            else
            {
                if (tireCarVuPartPrefab._blurMaterial != null)
                {
                    meshRenderer.material = tireCarVuPartPrefab._blurMaterial;
                    ++_totalMaterialsCreated;
                }
            }
        }
    }

    /// <summary>
    /// Glass is taken to be the third child of the first body part; bodies with fewer children are
    /// left unchanged.
    /// </summary>
    private void UpdateGlassShader(GameObject carObj, CarDB.ENVIRONMENT_TYPE envType)
    {
        List<GameObject> bodyParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
        if (bodyParts != null && bodyParts.Count > 0)
        {
            Transform bodyPartTransform = bodyParts[0].transform;
            if (bodyPartTransform.childCount > 2)
            {
                UpdateGlassShader(bodyPartTransform.GetChild(2).gameObject.GetComponent<MeshRenderer>(), envType);
            }
        }
    }

    // Look inside the part for glass
    private void UpdateGlassShader(MeshRenderer glassMeshRenderer, CarDB.ENVIRONMENT_TYPE envType)
    {
        if (glassMeshRenderer == null)
            return;

        if (glassMeshRenderer != null)
        {
            // The sharedMaterials getter returns an array copy, so the result has to be assigned
            // back below. Materials whose name contains "window" get a transparent glass shader in
            // the GARAGE environment and an opaque one in every other environment, which changes
            // every renderer sharing them.
            Material[] sharedMaterials = glassMeshRenderer.sharedMaterials;
            for (int i = 0; i < sharedMaterials.Length; ++i)
            {
                Material material = sharedMaterials[i];
                if (material != null && material.name != null &&
                    material.name.Contains("window"))
                {
                    sharedMaterials[i].shader = envType ==
                        CarDB.ENVIRONMENT_TYPE.GARAGE ?
                         Shader.Find("FENNEBEX/Vehicle/GlassTransparent") :
                        Shader.Find("FENNEBEX/Vehicle/GlassOpaque");
                }
            }
            glassMeshRenderer.sharedMaterials = sharedMaterials;
        }
    }

    /// <summary>
    /// Null objects are ignored; the list for a category is created the first time something is
    /// added to it.
    /// </summary>
    private void UpdateVisualUpgradePartList(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory,
        GameObject vuObject)
    {
        if (vuObject == null)
        {
            return;
        }

        lock (_addedVisualUpgradeParts)
        {
            if (!_addedVisualUpgradeParts.ContainsKey(visualUpgradeCategory))
            {
                _addedVisualUpgradeParts[visualUpgradeCategory] = new List<GameObject>();
            }

            _addedVisualUpgradeParts[visualUpgradeCategory].Add(vuObject);
        }
    }

    /// <summary>
    /// Null objects are ignored. With forceClear the category starts a new list, so earlier objects
    /// drop out of tracking and OnDestroy no longer destroys them.
    /// </summary>
    private void UpdateCarPartList(CarDB.PART_CATEGORY partCategory, GameObject partObject,
        bool forceClear = false)
    {
        if (partObject == null)
        {
            return;
        }

        lock (_addedCarParts)
        {
            if (!_addedCarParts.ContainsKey(partCategory) || forceClear)
            {
                _addedCarParts[partCategory] = new List<GameObject>();
            }

            _addedCarParts[partCategory].Add(partObject);
        }
    }

    /// <summary>
    /// On a slow device outside the garage the two lens flare objects are removed by exact name.
    /// </summary>
    private void StripCarGameObjectsForSlowDevices(GameObject carObj)
    {
        if (IsSlowDeviceInRace)
        {
            Destroy(EB.Util.GetObjectExactMatch(carObj, "Lensflare_Left"));
            Destroy(EB.Util.GetObjectExactMatch(carObj, "Lensflare_Right"));
        }
    }

    /// <summary>
    /// Removes renderer components from the object and its children while keeping the objects and
    /// their transforms.
    /// </summary>
    private void StripRenderer(GameObject obj)
    {
        if (obj)
        {
            Destroy(obj.GetComponent<Renderer>());
            foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
            {
                Destroy(renderer);
            }
        }
    }

    /// <summary>
    /// With metadata for the hash, loads the spoiler material prefab and stops without changes if
    /// the load fails. Without metadata, for example for hash -1, the spoiler falls back to the
    /// body paint without an explicit change, so only slots named like paint are replaced.
    /// </summary>
    private IEnumerator AssembleSpoilerMaterial(int visualUpgradeHash, GameObject carObj)
    {
        // Visual Upgrade's prefab is necessary to customize spoilers' paint
        CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(visualUpgradeHash);
        GameObject visualUpgradePrefab = null;
        if (vuMetaData != null)
        {
            if (Application.isPlaying)
            {
                yield return FastCachedAssets.LoadAsync<Object>(vuMetaData.visualUpgradePrefabPath, _assetCacheTag,
                (Object asset) =>
                {
                    visualUpgradePrefab = (GameObject)asset;

                    lock (_loadedCarPartPrefabPaths)
                    {
                        if (!_loadedCarPartPrefabPaths.Contains(vuMetaData.visualUpgradePrefabPath))
                            _loadedCarPartPrefabPaths.Add(vuMetaData.visualUpgradePrefabPath);
                    }
                }, true);
            }
            else
            {
                // The prefab will be loaded directly from the asset database and is not cached in AssetRefCountCache by 
                // FastCachedAssets (is is cached by the OfflineAssetLoader but that cache is not thread-safe)
                visualUpgradePrefab = OfflineAssetLoader.Load(vuMetaData.visualUpgradePrefabPath) as GameObject;
            }

            if (visualUpgradePrefab == null)
            {
                Debug.LogError("Was not able to load spoiler prefab: " + vuMetaData.visualUpgradePrefabPath);
                yield break;
            }
        }

        // Looked up after the spoiler category has been built, so any new spoiler is found.
        List<GameObject> spoilerPartList = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
        if (visualUpgradePrefab == null)
        {
            ChangeSpoilerMaterial(spoilerPartList, _bodypaintMaterial, false);
        }
        else
        {
            ChangeSpoilerMaterial(spoilerPartList, visualUpgradePrefab.GetComponent<CarMaterial>(),
                _bodypaintMaterial);
        }
    }

    // There are two cases: first, the new material is the same as the body paint and second, the new
    // material is independent/unique and does not refer to the body paint
    private void ChangeSpoilerMaterial(List<GameObject> spoilerParts, CarMaterial vuSpoilerPaintMaterial, Material bodypaintMaterial)
    {
        if (spoilerParts == null || spoilerParts.Count == 0 || vuSpoilerPaintMaterial == null)
        {
            return;
        }
        
        // mild hack to check when we need to reapply the body paint
        if (vuSpoilerPaintMaterial.name.Contains("spoilerpaint_default"))
        {
            ChangeSpoilerMaterial(spoilerParts, bodypaintMaterial, true);
        }
        else
        {
            ChangeSpoilerMaterial(spoilerParts,
                                  vuSpoilerPaintMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.SPOILER_MATERIAL)._defaultMaterial,
                                  true);
        }
    }

    // this step is excuted in two cases: (1) then VU == None => new material == null => original
    // spoiler material is restored, and (2) a Spoiler material VU is explicitly installed
    private void ChangeSpoilerMaterial(List<GameObject> spoilerParts, Material newMaterial,
        bool explicitChange = false)
    {
        if (spoilerParts == null || spoilerParts.Count == 0 || newMaterial == null)
        {
            return;
        }

        // get the "shared" material from the spoiler because this is the reference to the material
        // that hasn't been altered by a VU spoiler material
        MeshRenderer spoilerMeshRenderer = spoilerParts[0].GetComponent<MeshRenderer>();
        if (spoilerMeshRenderer == null)
        {
            Debug.LogError("There is no meshRenderer on " + spoilerParts[0].name);
            return;
        }

        // An array copy, changed locally and written back only when a slot matched.
        Material[] materialsArray = spoilerMeshRenderer.sharedMaterials;
        bool materialRequiresUpdate = false;
        for (int i = 0; i < materialsArray.Length; ++i)
        {
            if (materialsArray[i] == null)
            {
                Debug.LogError("Problem assembling spoiler material for: " + base.gameObject.name + 
                               " - spoiler material is null for spoiler meshRenderer");
            }
            // The spoiler material has to be identified with the body paint material
            else if (materialsArray[i].name.Equals("spoilerpaint_default") ||
                     materialsArray[i].name.StartsWith("carpaint_") ||
                     (explicitChange && materialsArray[i].name.StartsWith("spoilerpaint_")))
            {
                // Set new spoiler material
                materialsArray[i] = newMaterial;
                
                // Flag to signal that the material was changed
                materialRequiresUpdate = true;
            }
        }
        
        // Update the material on the spoiler if the material was actually changed
        if (materialRequiresUpdate)
        {
            spoilerMeshRenderer.sharedMaterials = materialsArray;
        }
        
        // Counts toward the material pool even when no slot was replaced.
        ++_totalMaterialsCreated;
    }

    /// <summary>
    /// Swaps one part for a new instance in the same place. The old object must carry
    /// CarPartCategory; the new one copies its parent and local pose, gets the same category, and
    /// has its renderers hidden if it is a blur rim. The old object is destroyed immediately, so
    /// cached lists holding it see null right away.
    /// </summary>
    private GameObject ReplacePart(GameObject newPartGameObject, GameObject oldPartGameObject)
    {
        CarDB.PART_CATEGORY partCategory = oldPartGameObject.GetComponent<CarPartCategory>().Category;
        CarModelAttributes.CarModelAttribute modelAttribute = _carModelAttributes.GetModelAttribute(partCategory);
        
        GameObject newObject = Instantiate(newPartGameObject) as GameObject;
        newObject.transform.parent = oldPartGameObject.transform.parent;
        newObject.transform.localPosition = oldPartGameObject.transform.localPosition;
        newObject.transform.localRotation = oldPartGameObject.transform.localRotation;
        newObject.transform.localScale = oldPartGameObject.transform.localScale;
        
        CarPartCategory carPart = newObject.AddComponent<CarPartCategory>();
        carPart.Category = partCategory;
        
        if (carPart.Category == CarDB.PART_CATEGORY.RIM_BLUR_FRONT ||
            carPart.Category == CarDB.PART_CATEGORY.RIM_BLUR_REAR)
        {
            MeshRenderer[] meshRenderers = newObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.enabled = false;
            }
        }

        // The model attribute's prefab is updated only when one was already set for this category.
        if (modelAttribute != null && modelAttribute._assetPrefab != null)
        {
            modelAttribute._assetPrefab = newPartGameObject;
        }

        oldPartGameObject.transform.position = new Vector3(1000, 1000, 1000);
        DestroyImmediate(oldPartGameObject);
        return newObject;
    }

    /// <summary>
    /// The pose is set in world space from the bodykit attribute parent before parenting; assigning
    /// transform.parent keeps the world pose. In edit mode the new prefab is also stored on the
    /// model attribute.
    /// </summary>
    private GameObject AssembleBodykit(GameObject newBodykitGameObject, List<GameObject> oldBodykitPart)
    {
        GameObject partParentGameObject = _carModelAttributes.GetAttributeParent(CarDB.PART_CATEGORY.BODYKIT);

        GameObject newObject = Instantiate(newBodykitGameObject) as GameObject;
        newObject.transform.position = partParentGameObject.transform.position;
        newObject.transform.localScale = partParentGameObject.transform.localScale;
        newObject.transform.rotation = partParentGameObject.transform.rotation;
        newObject.transform.parent = partParentGameObject.transform;

        CarPartCategory carPart = newObject.AddComponent<CarPartCategory>();
        carPart.Category = CarDB.PART_CATEGORY.BODYKIT;

        if (!Application.isPlaying)
        {
            CarModelAttributes.CarModelAttribute modelAttribute = _carModelAttributes.GetModelAttribute(carPart.Category);
            if (modelAttribute != null)
            {
                modelAttribute._assetPrefab = newBodykitGameObject;
            }
        }

        return newObject;
    }

    /// <summary>
    /// The spoiler is parented first. For an OEM spoiler, position and rotation come from the
    /// grandparent and the local scale inverts the parent's, cancelling it; for example a parent
    /// local scale of (2,2,2) gives the spoiler (0.5,0.5,0.5). Otherwise it copies the parent's
    /// pose and local scale.
    /// </summary>
    private GameObject AssembleSpoiler(GameObject newSpoilerGameObject, List<GameObject> oldSpoilerPart, bool oem)
    {
        GameObject partParentGameObject = _carModelAttributes.GetAttributeParent(CarDB.PART_CATEGORY.SPOILER);

        GameObject newObject = Instantiate(newSpoilerGameObject) as GameObject;
        newObject.transform.parent = partParentGameObject.transform;

        if (oem)
        {
            newObject.transform.position = partParentGameObject.transform.parent.position;
            newObject.transform.localScale = new Vector3(1.0f / partParentGameObject.transform.localScale.x,
                1.0f / partParentGameObject.transform.localScale.y, 1.0f / partParentGameObject.transform.localScale.z);
            newObject.transform.rotation = partParentGameObject.transform.parent.rotation;
        }
        else
        {
            newObject.transform.position = partParentGameObject.transform.position;
            newObject.transform.localScale = partParentGameObject.transform.localScale;
            newObject.transform.rotation = partParentGameObject.transform.rotation;
        }
        
        CarPartCategory carPart = newObject.AddComponent<CarPartCategory>();
        carPart.Category = CarDB.PART_CATEGORY.SPOILER;

        // In edit mode the chosen prefab is stored on the model attribute, as for body kits.
        if (!Application.isPlaying)
        {
            CarModelAttributes.CarModelAttribute modelAttribute = _carModelAttributes.GetModelAttribute(carPart.Category);
            if (modelAttribute != null)
            {
                modelAttribute._assetPrefab = newSpoilerGameObject;
            }
        }

        return newObject;
    }

    /// <summary>
    /// Resizes the front rim by amountToResize diameter steps, fitting a tire to the new size; the
    /// rear version below does the same with rear categories.
    /// </summary>
    public Coroutine ResizeFrontWheel(int amountToResize, EB.Action<bool> callback)
    {
        return StartCoroutine(ResizeWheelAsync(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT,
            CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT, amountToResize, CarDB.PART_CATEGORY.RIM_FRONT,
            CarDB.PART_CATEGORY.RIM_BLUR_FRONT, CarDB.PART_CATEGORY.TIRE_FRONT,
            CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT, callback));
    }

    public Coroutine ResizeRearWheel(int amountToResize, EB.Action<bool> callback)
    {
        return StartCoroutine(ResizeWheelAsync(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR,
            CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR, amountToResize, CarDB.PART_CATEGORY.RIM_REAR,
            CarDB.PART_CATEGORY.RIM_BLUR_REAR, CarDB.PART_CATEGORY.TIRE_REAR, CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR, callback));
    }

    /// <summary>
    /// Resizes a rim and refits its tire. Reads the current rim from the model's default upgrade
    /// string, checks the new diameter against the limits, finds a rim of that size by name, writes
    /// it into the string and rebuilds it; then picks a tire for the new diameter, trying the same
    /// OEM or aftermarket kind first, then the other kind, then keeping the current tire. In play
    /// mode each failure calls callback(false) and ends.
    /// </summary>
    private IEnumerator ResizeWheelAsync(CarDB.VISUAL_UPGRADE_CATEGORY rimVUCategory, CarDB.VISUAL_UPGRADE_CATEGORY tireVUCategory,
        int amountToResize, CarDB.PART_CATEGORY rimCategory, CarDB.PART_CATEGORY rimBlurCategory,
        CarDB.PART_CATEGORY tireCategory, CarDB.PART_CATEGORY rotorCategory, EB.Action<bool> callback)
    {

        int curRimVuHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, rimVUCategory);
        if (curRimVuHash == -1)
        {
            Debug.LogError("there is no visual upgrade hash defined for the rim - rim must have a default visual upgrade hash");

            if (callback != null)
                callback(false);

            if (Application.isPlaying)
                yield break;
            else
                yield return false;
        }

        CarDB.VisualUpgradeMetaData curRimVUMetadata = CarDB.GetVisualUpgradeMetaData(curRimVuHash);
        if (curRimVUMetadata == null)
        {
            Debug.LogError("defaulVuHash: " + curRimVuHash);

            if (callback != null)
                callback(false);

            if (Application.isPlaying)
                yield break;
            else
                yield return false;
        }
        
        int minRimDiameter = 0;
        int maxRimDiameter = 0;
        if (!GetMinMaxRimDiameter(tireVUCategory, tireCategory, rotorCategory, ref minRimDiameter, ref maxRimDiameter))
        {
            Debug.LogError("there is no visual upgrade hash defined for the rim - rim must have a default visual upgrade hash");

            if (callback != null)
                callback(false);

            if (Application.isPlaying)
                yield break;
            else
                yield return false;
        }

        CarDB.RimMetaData curRimMetaData = CarDB.GetRimMetaDataFromName(curRimVUMetadata.visualUpgradeName);
        // For example a 17 diameter rim with amountToResize 1 asks for 18, accepted only when it
        // lies within the minimum and maximum, both inclusive.
        int newRimDiameter = curRimMetaData.diameter + amountToResize;
        if (newRimDiameter < minRimDiameter || newRimDiameter > maxRimDiameter)
        {
            Debug.LogWarning("Rim size exceeding the boundries - cannot resize the rim anymore");
            
            if (callback != null)
                callback(false);
            
            if (Application.isPlaying)
                yield break;
            else
                yield return false;
        }

        string newPartName = CarDB.GetDiameterResizedRimName(curRimVUMetadata.visualUpgradeName, amountToResize);
        CarDB.VisualUpgradeMetaData newRimVUMetadata = CarDB.GetVisualUpgradeMetaData(newPartName);
        if (newRimVUMetadata == null)
        {
            Debug.LogError("Rim cannot be resized because no rim in the new size exist - new rim requested: " + newPartName);
            
            if (callback != null)
                callback(false);
            
            if (Application.isPlaying)
                yield break;
            else
                yield return false;
        }

        // replace the rim
        _carModelAttributes._defaultVisualUpgrade = CarDB.ChangeVisualUpgradeString(
            _carModelAttributes._defaultVisualUpgrade, rimVUCategory, newRimVUMetadata.Hash);

        if (Application.isPlaying)
        {
            // Rebuilt with the GARAGE environment type, and with no callback since the result is
            // not checked.
            yield return StartCoroutine(BuildVisualUpgrade(rimVUCategory, newRimVUMetadata.Hash,
                gameObject, CarDB.ENVIRONMENT_TYPE.GARAGE, null));
        }
        else
        {
            StartCoroutineOffline(BuildVisualUpgrade(rimVUCategory, newRimVUMetadata.Hash,
                gameObject, CarDB.ENVIRONMENT_TYPE.GARAGE, null));
        }


        // get the current tire metadata
        int curTireVuHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, tireVUCategory);
        CarDB.VisualUpgradeMetaData currentTireVUMetaData = CarDB.GetVisualUpgradeMetaData(curTireVuHash);
        CarDB.TireMetaData currentTireMetadata = new CarDB.TireMetaData(currentTireVUMetaData.TireData);
        
        // change the diameter to be the new rim's diameter
        currentTireMetadata.rimDiameter = newRimDiameter;

        CarDB.VisualUpgradeMetaData newTireVuMetadata = null;
        // The tire search starts with the same kind as the current tire.
        if (currentTireVUMetaData.visualUpgradeOEM)
        {
            newTireVuMetadata = CarDB.GetOEMTireVisualUpgradeMetaData(currentTireMetadata);
        }
        else
        {
            newTireVuMetadata = CarDB.GetAfterMarketTireVisualUpgradeMetaData(currentTireMetadata);
        }

        // try amongst the other tires to find the tire that has matching metadata
        if (newTireVuMetadata == null)
        {
            string tireType = currentTireVUMetaData.visualUpgradeOEM ? "OEM" : "AfterMarket";
            Debug.LogError(tireType + " " + currentTireMetadata.ToString() + " could not be found. Checking the rest of the tires now...");
            
            if (currentTireVUMetaData.visualUpgradeOEM)
            {
                newTireVuMetadata = CarDB.GetAfterMarketTireVisualUpgradeMetaData(currentTireMetadata);
            }
            else
            {
                newTireVuMetadata = CarDB.GetOEMTireVisualUpgradeMetaData(currentTireMetadata);
            }
            
            if (newTireVuMetadata == null)
            {
                Debug.LogError(tireType + " " + currentTireMetadata.ToString() +
                               " could not be found. Tire stays the same");
                
                // When neither kind has a tire for the new diameter, the current tire stays.
                newTireVuMetadata = currentTireVUMetaData;
            }
        }

        // replace the tire
        _carModelAttributes._defaultVisualUpgrade = CarDB.ChangeVisualUpgradeString(
            _carModelAttributes._defaultVisualUpgrade, tireVUCategory, newTireVuMetadata.Hash);
        
        if (Application.isPlaying)
        {
            yield return StartCoroutine(BuildVisualUpgrade(tireVUCategory, newTireVuMetadata.Hash,
                gameObject, CarDB.ENVIRONMENT_TYPE.GARAGE, null));
        }
        else
        {
            StartCoroutineOffline(BuildVisualUpgrade(tireVUCategory, newTireVuMetadata.Hash,
                gameObject, CarDB.ENVIRONMENT_TYPE.GARAGE, null));
        }

        // Reports success once the rim changed, even when the tire stayed the same.
        if (callback != null)
            callback(true);
    }

    /// <summary>
    /// Reads the mesh names of the first tire and first brake rotor on this component's own
    /// gameObject, so both parts must exist with a MeshFilter or the lookup throws.
    /// </summary>
    public bool GetMinMaxRimDiameter(CarDB.VISUAL_UPGRADE_CATEGORY tireVUCategory, CarDB.PART_CATEGORY tirePartCategory,
        CarDB.PART_CATEGORY brakeRotorPartCategory, ref int minRimDiameter, ref int maxRimDiameter)
    {
        return GetMinMaxRimDiameter(tireVUCategory,
            GetBodyPartObjects(tirePartCategory)[0].GetComponent<MeshFilter>().sharedMesh.name,
            GetBodyPartObjects(brakeRotorPartCategory)[0].GetComponent<MeshFilter>().sharedMesh.name,
            ref minRimDiameter, ref maxRimDiameter);
    }

    /// <summary>
    /// The limits are written only on success; on failure both ref values keep what the caller
    /// passed in.
    /// </summary>
    public bool GetMinMaxRimDiameter(CarDB.VISUAL_UPGRADE_CATEGORY tireVUCategory, string tireGameObjName,
        string  rotorGameObjName, ref int minRimDiameter, ref int maxRimDiameter)
    {
        CarDB.VisualUpgradeMetaData tireVisualUpgradeMetaData = 
            CarDB.GetVisualUpgradeMetaData(CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, tireVUCategory));

        if (tireVisualUpgradeMetaData == null)
        {
            Debug.LogError("Tire VisualUpgradeMetaData cannot be retrieved - tire name: " + CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, tireVUCategory));
            return false;
        }

        minRimDiameter = GetMinRimDiameter(tireVisualUpgradeMetaData, rotorGameObjName);
        maxRimDiameter = GetMaxRimDiameter(tireVisualUpgradeMetaData);
        return true;
    }

    /// <summary>
    /// The "(Clone)" suffix is removed from the mesh name before the lookup.
    /// </summary>
    public CarDB.TireMetaData GetInstalledTireMetaData(CarDB.PART_CATEGORY tirePartCategory)
    {
        return CarDB.GetTireMetaDataFromName(GetBodyPartObjects(tirePartCategory)[0].GetComponent<MeshFilter>().
            sharedMesh.name.Replace("(Clone)", string.Empty));
    }

    public int GetMaxRimDiameter(CarDB.VisualUpgradeMetaData tireVisualUpgradeMetaData)
    {
        return CarDB.GetMaxTireRimSize(tireVisualUpgradeMetaData.TireData);
    }

    /// <summary>
    /// The smallest rim is the larger of the tire's minimum rim size and the rotor diameter plus 2;
    /// for example a tire minimum of 15 with a 16 rotor gives max(15, 18) = 18.
    /// </summary>
    public int GetMinRimDiameter(CarDB.VisualUpgradeMetaData tireVisualUpgradeMetaData, string rotorName)
    {
        return Math.Max(CarDB.GetMinTireRimSize(tireVisualUpgradeMetaData.TireData), CarDB.GetBrakeRotorDiameterFromName(rotorName) + 2);
    }

    /// <summary>
    /// Right wheels return to zero rotation and left wheels to a 180 degree yaw, so the two sides
    /// face mirrored; the first child of every wheel is zeroed. All four wheel objects must exist.
    /// </summary>
    public void ResetWheelRotation(GameObject carObj)
    {
        EB.Util.GetObjectExactMatch(carObj, "Wheel_FR").transform.localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RR").transform.localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_FR").transform.GetChild(0).localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RR").transform.GetChild(0).localEulerAngles = Vector3.zero;
        
        EB.Util.GetObjectExactMatch(carObj, "Wheel_FL").transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RL").transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        EB.Util.GetObjectExactMatch(carObj, "Wheel_FL").transform.GetChild(0).localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RL").transform.GetChild(0).localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Removes one category's visible effect and always releases its recorded prefab path. Decals
    /// and vinyl reset their shader texture to alpha only when something is installed: body decal
    /// uses "_MainTex" on the body child, hood decal "_MainTex" on the hood child, vinyl
    /// "_DecalTex" on both. Underglow, spoilers and body kits are handled; any other category only
    /// has its path released.
    /// </summary>
    public void DisassembleVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory, GameObject carObj)
    {
        switch (visualUpgradeCategory)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
                if (DecalBodyTex != _alphaTexture)
                {
                    List<GameObject> decalBodyBodyParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
                    if (decalBodyBodyParts != null && decalBodyBodyParts.Count > 0)
                    {
                        Transform bodyPartTransform = decalBodyBodyParts[0].transform;
                        // MeshRenderer only exists on children - apply to CarBody parts
                        if (bodyPartTransform.childCount > 0)
                        {
                            MeshRenderer bodyMeshRenderer = bodyPartTransform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
                            if (bodyMeshRenderer != null)
                            {
                                bodyMeshRenderer.sharedMaterial.SetTexture("_MainTex", _alphaTexture);
                            }
                        }
                    }
                    DecalBodyTex = _alphaTexture;
                }
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
                if (DecalHoodTex != _alphaTexture)
                {
                    List<GameObject> decalHoodBodyParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
                    if (decalHoodBodyParts != null && decalHoodBodyParts.Count > 0)
                    {
                        Transform bodyPartTransform = decalHoodBodyParts[0].transform;
                        if (bodyPartTransform.childCount > 1)
                        {
                            MeshRenderer hoodMeshRenderer = bodyPartTransform.GetChild(1).gameObject.GetComponent<MeshRenderer>();
                            if (hoodMeshRenderer != null)
                            {
                                hoodMeshRenderer.sharedMaterial.SetTexture("_MainTex", _alphaTexture);
                            }
                        }
                    }
                    DecalHoodTex = _alphaTexture;
                }
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
                if (VinylTex != _alphaTexture)
                {
                    List<GameObject> vinylBodyParts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
                    if (vinylBodyParts != null && vinylBodyParts.Count > 0)
                    {
                        Transform bodyPartTransform = vinylBodyParts[0].transform;
                        // MeshRenderer only exists on children - apply to CarBody parts
                        if (bodyPartTransform.childCount > 0)
                        {
                            MeshRenderer bodyMeshRenderer = bodyPartTransform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
                            bodyMeshRenderer.sharedMaterial.SetTexture("_DecalTex", _alphaTexture);
                        }
                        if (bodyPartTransform.childCount > 1)
                        {
                            MeshRenderer hoodMeshRenderer = bodyPartTransform.GetChild(1).gameObject.GetComponent<MeshRenderer>();
                            hoodMeshRenderer.sharedMaterial.SetTexture("_DecalTex", _alphaTexture);
                        }
                    }
                    VinylTex = _alphaTexture;
                }
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
                List<GameObject> underglowParts = GetBodyPartObjects(CarDB.PART_CATEGORY.UNDERGLOW, carObj);
                for (int i = 0; i < underglowParts.Count; i++)
                {
                    if (Application.isPlaying)
                    {
                        // renderer.material yields a per-renderer copy in play mode, while edit
                        // mode changes the shared material.
                        underglowParts[i].gameObject.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", _alphaTexture);
                    }
                    else
                    {
                        underglowParts[i].gameObject.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", _alphaTexture);
                    }
                }
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
                List<GameObject> oldSpoilers = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
                foreach (GameObject oldSpoiler in oldSpoilers)
                {
                    if (Application.isPlaying)
                    {
                        // Play mode uses the deferred Destroy; edit mode needs DestroyImmediate,
                        // as Unity does not allow Destroy outside play mode.
                        Destroy(oldSpoiler);
                    }
                    else
                    {
                        DestroyImmediate(oldSpoiler);
                    }
                }
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT:
                List<GameObject> oldBodykits = GetBodyPartObjects(CarDB.PART_CATEGORY.BODYKIT, carObj);
                foreach (GameObject oldBodykit in oldBodykits)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(oldBodykit);
                    }
                    else
                    {
                        DestroyImmediate(oldBodykit);
                    }
                }
                break;
        }
        
        UnloadVisualUpgradeAsset(visualUpgradeCategory);
    }

    public List<GameObject> GetBodyPartObjects(CarDB.PART_CATEGORY partCategory)
    {
        return GetBodyPartObjects(partCategory, gameObject);
    }

    /// <summary>
    /// Returns the cached list for the category while it is non-empty and its first entry is still
    /// alive; otherwise scans carObj's active children for CarPartCategory and caches the result.
    /// An empty result is cached too, but since it is empty the next call scans again. The returned
    /// list is the cached one itself.
    /// </summary>
    public List<GameObject> GetBodyPartObjects(CarDB.PART_CATEGORY partCategory, GameObject carObj)
    {
        List<GameObject> parts;
        if (_carParts.TryGetValue(partCategory, out parts) &&
            parts != null &&
            parts.Count != 0 &&
            parts[0] != null)
        {
            return parts;
        }

        lock (_carParts)
        {
            _carParts[partCategory] = new List<GameObject>();
        }
        
        CarPartCategory[] cpsArray = carObj.GetComponentsInChildren<CarPartCategory>();
        foreach (CarPartCategory cps in cpsArray)
        {
            if (cps.Category == partCategory)
            {
                lock (_carParts[partCategory])
                {
                    _carParts[partCategory].Add(cps.gameObject);
                }
            }
        }
        return _carParts[partCategory];
    }

    /// <summary>
    /// Wheel-related categories go through AssembleWheel so one copy is placed per side, shadows
    /// through AssembleShadow, headlights are skipped here, and everything else is placed under its
    /// attribute parent.
    /// </summary>
    public void AssembleCarParts(List<PartData> loadedAssets)
    {
        for (int i = 0; i < loadedAssets.Count; ++i)
        {
            switch (loadedAssets[i].carModelAttributePartMetaData.PartCategory)
            {
                case CarDB.PART_CATEGORY.RIM_FRONT:
                case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
                case CarDB.PART_CATEGORY.RIM_REAR:
                case CarDB.PART_CATEGORY.RIM_BLUR_REAR:
                case CarDB.PART_CATEGORY.TIRE_FRONT:
                case CarDB.PART_CATEGORY.TIRE_REAR:
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
                case CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT:
                case CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR:
                    AssembleWheel(loadedAssets[i]);
                    break;
                    
                case CarDB.PART_CATEGORY.SHADOW:
                    AssembleShadow(loadedAssets[i]);
                    break;
                    
                case CarDB.PART_CATEGORY.HEADLIGHTS:
                    break;
                    
                default :
                    AssemblePart(loadedAssets[i]);
                    break;
            }
        }
    }
    
    /// <summary>
    /// The cache tag is set before the coroutine starts so every later FastCachedAssets load uses
    /// it.
    /// </summary>
    public Coroutine AssembleCarFromDB(bool hideExtra, string assetCacheTag)
    {
        _assetCacheTag = assetCacheTag;
        return StartCoroutine(AssembleCarFromDBCoroutine(hideExtra));
    }
    
    /// <summary>
    /// Collects part metadata for every category that is not excluded from serialized model data
    /// and may be assembled, loads those parts, places them and resets wheel rotation in the load
    /// callback, then removes slow-device flares and, in play mode, records exhaust locators. It
    /// ends early when Initialize has not run or the base car has no part metadata.
    /// </summary>
    private IEnumerator AssembleCarFromDBCoroutine(bool hideExtra)
    {
        if (_carModelAttributes == null)
            yield break;
        
        Dictionary<CarDB.PART_CATEGORY, CarDB.CarModelAttributePartMetaData> partMetaDataDic =
            CarDB.GetCarModelAttributePartMetaData(_carMetaData.baseCarHash);

        if (partMetaDataDic == null)
        {
            Debug.LogError("CarModelAttributePartMetaData could not be found for car: " +
                           _carMetaData.name + " - base car hash used: " + _carMetaData.baseCarHash);
            yield break;
        }

        List<CarDB.CarModelAttributePartMetaData> carModelAttPartMetadataList = new List<CarDB.CarModelAttributePartMetaData>();
        foreach (CarDB.PART_CATEGORY partCategory in Enum.GetValues(typeof(CarDB.PART_CATEGORY)))
        {
            if (CarModelAttributes.MustBeExcludedFromSerializedCarModelAttributeData(partCategory))
            {
                // Car parts that can still be updated and stored in the car model attributes can be excluded from assembling a scratch car
                continue;
            }

            if (!CanAssemblePart(partCategory))
            {
                continue;
            }
            
            CarDB.CarModelAttributePartMetaData partMetaData = partMetaDataDic[partCategory];
            if (partMetaData != null)
            {
                carModelAttPartMetadataList.Add(partMetaData);
            }
        }

        yield return LoadCarParts(carModelAttPartMetadataList, EB.SafeAction.Wrap<List<PartData>>(this,
            (List<PartData> loadedAssets) =>
        {
            AssembleCarParts(loadedAssets);
            ResetWheelRotation(gameObject);
        }));
        
        // Runs after LoadCarParts has finished and its callback has placed the parts.
        StripCarGameObjectsForSlowDevices(gameObject);
        
        if (Application.isPlaying)
        {
            // Run after placement so locators inside newly placed parts are found before they are
            // destroyed and recorded.
            RetrieveExhaustLocators();
        }
    }

    private void AssembleCarSync(Dictionary<CarDB.PART_CATEGORY, CarDB.CarModelAttributePartMetaData> modelAttributePartMetaDataDic = null)
    {
        return;
    }

    private void AssembleCarFromCarModelAttribute()
    {
    }

    /// <summary>
    /// Rejects incomplete requests the same way AssemblePart does before placing one copy per side.
    /// </summary>
    private void AssembleWheel(PartData partData)
    {
        if (partData == null)
            return;

        if (partData.loadedObject == null)
            return;

        if (string.IsNullOrEmpty(partData.carModelAttributePartMetaData.partName))
            return;

        if (partData.partMetaData == null)
            return;

        AssembleWheel(partData.carModelAttributePartMetaData.PartCategory, partData.loadedObject);
    }
    
    /// <summary>
    /// Places one copy per BODY_PART_SIDE value. The locator is "Wheel_" plus F or R plus L or R,
    /// with "_a" added except for brake parts; for example RIM_FRONT on the left goes under
    /// "Wheel_FL_a", BRAKE_ROTOR_REAR on the right under "Wheel_RR". Left calipers are turned 180
    /// degrees about X and blur rims are hidden.
    /// </summary>
    private List<GameObject> AssembleWheel(CarDB.PART_CATEGORY partCategory, UnityEngine.Object newObject)
    {
        List<GameObject> goList = new List<GameObject>();
        if (newObject == null)
            return goList;

        foreach (CarDB.BODY_PART_SIDE side in Enum.GetValues(typeof(CarDB.BODY_PART_SIDE)))
        {
            // Any category that is not a front wheel part takes the R prefix, and any side other
            // than LEFT takes the R suffix.
            string locatorName = IsFrontWheelPart(partCategory) ? "F" : "R";
            locatorName += ((side == CarDB.BODY_PART_SIDE.LEFT) ? "L" : "R");
            GameObject parent = _carModelAttributes.GetAttributeParent(partCategory);

            GameObject attributeParent;
            switch (partCategory)
            {
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
                case CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT:
                case CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR:
                    attributeParent = EB.Util.GetObjectExactMatch(parent, "Wheel_" + locatorName);
                    break;
                default:
                    attributeParent = EB.Util.GetObjectExactMatch(parent, "Wheel_" + locatorName + "_a");
                    break;
            }

            GameObject newPart = AssemblePart(partCategory, newObject, attributeParent.transform);
            
            switch (partCategory)
            {
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
                case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
                    if (side == CarDB.BODY_PART_SIDE.LEFT)
                    {
                        newPart.transform.localEulerAngles = new Vector3(
                            newPart.transform.localEulerAngles.x + 180.0f,
                            newPart.transform.localEulerAngles.y,
                            newPart.transform.localEulerAngles.z);
                    }
                    break;
            }
                
            if (newPart != null)
            {
                goList.Add(newPart);
                
                if (partCategory == CarDB.PART_CATEGORY.RIM_BLUR_FRONT ||
                    partCategory == CarDB.PART_CATEGORY.RIM_BLUR_REAR)
                {
                    MeshRenderer meshRenderer = newPart.GetComponent<MeshRenderer>();
                    if (meshRenderer != null)
                    {
                        meshRenderer.enabled = false;
                    }
                }
            }
            else
            {
                Debug.LogError(partCategory + " could not be installed");
            }
        }
        return goList;
    }

    /// <summary>
    /// Categories without a rear counterpart come back unchanged.
    /// </summary>
    private CarDB.PART_CATEGORY GetRearMatchingCategory(CarDB.PART_CATEGORY frontCategory)
    {
        switch (frontCategory)
        {
            case CarDB.PART_CATEGORY.RIM_FRONT:
                return CarDB.PART_CATEGORY.RIM_REAR;
            case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
                return CarDB.PART_CATEGORY.RIM_BLUR_REAR;
            case CarDB.PART_CATEGORY.TIRE_FRONT:
                return CarDB.PART_CATEGORY.TIRE_REAR;
            case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
                return CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR;
            case CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT:
                return CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR;
            default:
                return frontCategory;
        }
    }

    /// <summary>
    /// True only when Initialize has set the attributes and they define this category.
    /// </summary>
    private bool PartExist(CarDB.PART_CATEGORY partCategory)
    {
        if (_carModelAttributes == null)
        {
            return false;
        }

        return _carModelAttributes.GetModelAttribute(partCategory) != null;
    }

    private bool IsFrontWheelPart(CarDB.PART_CATEGORY partCategory)
    {
        switch (partCategory)
        {
            case CarDB.PART_CATEGORY.RIM_FRONT:
            case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
            case CarDB.PART_CATEGORY.TIRE_FRONT:
            case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
            case CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT:
                return true;
            default:
                return false;
        }
    }

    private bool IsRearWheelPart(CarDB.PART_CATEGORY partCategory)
    {
        switch (partCategory)
        {
            case CarDB.PART_CATEGORY.RIM_REAR:
            case CarDB.PART_CATEGORY.RIM_BLUR_REAR:
            case CarDB.PART_CATEGORY.TIRE_REAR:
            case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
            case CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// On false, partCategory keeps the value the caller passed in.
    /// </summary>
    private bool GetPartCategoryFromVUCategory(CarDB.VISUAL_UPGRADE_CATEGORY vuCategory, ref CarDB.PART_CATEGORY partCategory)
    {
        switch (vuCategory)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
                partCategory = CarDB.PART_CATEGORY.SPOILER;
                return true;

            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT:
                partCategory = CarDB.PART_CATEGORY.RIM_FRONT;
                return true;

            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR:
                partCategory = CarDB.PART_CATEGORY.RIM_REAR;
                return true;

            case CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT:
                partCategory = CarDB.PART_CATEGORY.TIRE_FRONT;
                return true;

            case CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR:
                partCategory = CarDB.PART_CATEGORY.TIRE_REAR;
                return true;

            default:
                return false;
        }
    }

    public Coroutine LoadCarParts(List<CarDB.CarModelAttributePartMetaData> carModelAttPartMetadataList,
        EB.Action<List<PartData>> callback)
    {
        return StartCoroutine(LoadCarPartsAsync(carModelAttPartMetadataList, callback));
    }

    /// <summary>
    /// Skips null entries, empty part names and unknown part hashes, and skips paths already
    /// loaded, unloading those whose category can no longer be assembled. The rest load in
    /// parallel, and the callback gets them in request order; already-loaded parts are left out, so
    /// they are not placed again. For example five requests with two loaded give a list and count
    /// of three.
    /// </summary>
    private IEnumerator LoadCarPartsAsync(List<CarDB.CarModelAttributePartMetaData> carModelAttPartMetadataList,
        EB.Action<List<PartData>> callback)
    {
        List<PartData> loadedObjList = new List<PartData>();

        // request the assets
        for (int i = 0; i < carModelAttPartMetadataList.Count; ++i)
        {
            if (carModelAttPartMetadataList[i] == null)
            {
                continue;
            }

            if (string.IsNullOrEmpty(carModelAttPartMetadataList[i].partName))
            {
                continue;
            }

            CarDB.PartMetaData partMetaData = CarDB.GetPartMetaData(carModelAttPartMetadataList[i].PartHash);
            if (partMetaData == null)
            {
                continue;
            }

            // If the cache shows that the part has already been loaded there is no need to load it...it
            // should already be cached by the car creator
            string carPartPath = partMetaData.path + partMetaData.name;
            if (_loadedCarPartPrefabPaths.Contains(carPartPath))
            {
                // Unload part if needed because it is installed already but no longer needed because it can't be reassembled anyway and is
                // not accessed anywhere else
                if (!CanAssemblePart(carModelAttPartMetadataList[i].PartCategory))
                {
                    // A loaded part whose category is now disallowed has its instances destroyed,
                    // its cache entries dropped and its path released, so it can be loaded again
                    // later if allowed.
                    List<GameObject> toBeDeletedParts = null;
                    if (_addedCarParts.TryGetValue(carModelAttPartMetadataList[i].PartCategory, out toBeDeletedParts))
                    {
                        foreach (GameObject addedPart in toBeDeletedParts)
                        {
                            UnityEngine.Debug.LogError("Destroying " + addedPart.name);
                            Destroy(addedPart);
                        }
                    }

                    _carParts.Remove(carModelAttPartMetadataList[i].PartCategory);
                    _addedCarParts.Remove(carModelAttPartMetadataList[i].PartCategory);

                    EB.Assets.Unload(carPartPath);
                    _loadedCarPartPrefabPaths.Remove(carPartPath);
                }

                continue;
            }
            
            PartData newItem = new PartData();
            newItem.carModelAttributePartMetaData = carModelAttPartMetadataList[i];
            newItem.partMetaData = partMetaData;
            newItem.loadedObject = null;
            loadedObjList.Add(newItem);
        }

        // Each load callback decrements this; the wait below ends once all have called back.
        int totalCurrentlyLoading = loadedObjList.Count;

        for (int i = 0; i < loadedObjList.Count; ++i)
        {
            // Load and cache the object (without instantiating it)
            AsyncLoadCarPart(loadedObjList[i].partMetaData.path + loadedObjList[i].partMetaData.name, i,
                (Object asset, int loadedObjListIndex) =>
            {
                string carPartPath = loadedObjList[loadedObjListIndex].partMetaData.path + loadedObjList[loadedObjListIndex].partMetaData.name;
                lock (loadedObjList)
                {
                    // The index travels with the request, so each asset lands in its own entry
                    // whatever order the loads finish in.
                    loadedObjList[loadedObjListIndex].loadedObject = asset;
                }
                --totalCurrentlyLoading;
            });
        }

        while (totalCurrentlyLoading != 0)
        {
            yield return null;
        }

        if (callback != null)
        {
            callback(loadedObjList);
        }
    }

    /// <summary>
    /// Edit mode allows every part. In play mode headlights are refused on any slow device and
    /// brake calipers on a slow device outside the garage; everything else is allowed.
    /// </summary>
    private bool CanAssemblePart(CarDB.PART_CATEGORY partCategory)
    {
        if (!Application.isPlaying)
        {
            // While in the editor (not in play mode) we should be able to assemble all parts
            return true;
        }
        
        switch (partCategory)
        {
            case CarDB.PART_CATEGORY.HEADLIGHTS:
                if (IsSlowDevice)
                {
                    return false;
                }
                break;

            case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
            case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
                if (IsSlowDeviceInRace)
                {
                    return false;
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Requests the path with the current cache tag and records it once in
    /// _loadedCarPartPrefabPaths whether or not the asset arrived, so a later LoadCarPartsAsync
    /// treats it as loaded and skips it. param is handed back unchanged to the callback.
    /// </summary>
    private void AsyncLoadCarPart(string carPartPath, int param, EB.Action<Object, int> callback)
    {
        FastCachedAssets.LoadAsync<Object>(carPartPath, _assetCacheTag, (Object asset) =>
        {
            if (asset == null)
            {
                Debug.LogError("Was not able to load car part: " + carPartPath);
            }

            lock (_loadedCarPartPrefabPaths)
            {
                if (!_loadedCarPartPrefabPaths.Contains(carPartPath))
                    _loadedCarPartPrefabPaths.Add(carPartPath);
            }

            if (callback != null)
            {
                callback(asset, param);
            }
        }, true);
    }

    /// <summary>
    /// The shadow prefab is instantiated only to use its CarTexture; the ContactShadow component on
    /// this object is initialized with the texture in the load callback, the existing
    /// "ContactShadow" child is tracked under SHADOW, and the temporary instance is destroyed.
    /// </summary>
    private void AssembleShadow(PartData partData)
    {
        if (partData.loadedObject == null)
        {
            Debug.LogError("Was unable to install shadow");
            return;
        }

        GameObject shadowObj = (GameObject)Instantiate(partData.loadedObject);
        CarTexture ct = shadowObj.GetComponent<CarTexture>();
        if (ct == null)
        {
            Debug.LogError("carTexture component could not be found to install shadow for " + base.gameObject.name);
            return;
        }

        ContactShadow cs = base.gameObject.GetComponent<ContactShadow>();
        if (cs == null)
        {
            Debug.LogError("contactShadow component could not be found to install shadow for " + base.gameObject.name);
            return;
        }

        ct.Load(string.Empty, this,
            (Texture2D text) =>
            {
                cs.Initialize(text);
            });

        UpdateCarPartList(CarDB.PART_CATEGORY.SHADOW, EB.Util.GetObject(base.gameObject, "ContactShadow"));

        if (Application.isPlaying)
        {
            Destroy(shadowObj);
        }
        else
        {
            DestroyImmediate(shadowObj);
        }
    }

    /// <summary>
    /// Returns null for incomplete requests instead of placing anything.
    /// </summary>
    private GameObject AssemblePart(PartData partData, Transform parentTransform = null)
    {
        if (partData == null)
            return null;

        if (partData.loadedObject == null)
            return null;

        if (string.IsNullOrEmpty(partData.carModelAttributePartMetaData.partName))
            return null;

        if (partData.partMetaData == null)
            return null;

        return AssemblePart(partData.carModelAttributePartMetaData.PartCategory, partData.loadedObject, parentTransform);
    }

    /// <summary>
    /// Without an explicit parent the part goes under its category's attribute parent. Its local
    /// pose is reset to the origin, no rotation and unit scale, then it is tagged with the category
    /// and tracked for OnDestroy.
    /// </summary>
    private GameObject AssemblePart(CarDB.PART_CATEGORY partCategory, UnityEngine.Object newObject, Transform parentTransform = null)
    {
        GameObject newPartGameObject = (GameObject)Instantiate(newObject);

        newPartGameObject.transform.parent =
            parentTransform == null ? _carModelAttributes.GetAttributeParent(partCategory).transform : parentTransform;
        newPartGameObject.transform.localPosition = Vector3.zero;
        newPartGameObject.transform.localEulerAngles = Vector3.zero;
        newPartGameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        CarPartCategory carPart = newPartGameObject.AddComponent<CarPartCategory>();
        carPart.Category = partCategory;

        UpdateCarPartList(partCategory, newPartGameObject);

        return newPartGameObject;
    }

    public Coroutine StartCoroutineOffline(IEnumerator coroutine)
    {
        return null;
    }

    #region Matinee methods
    public void DebugAssembleCarFromCarModelAttribute()
    {
    }

    public void DebugAssembleCarFromDB()
    {
    }

    public void DebugDisassembleCar()
    {
    }
    #endregion

    /// <summary>
    /// Renames parts under this object by category: wheel parts get their parent's name plus a
    /// suffix, for example "Wheel_FL_a" gives "Wheel_FL_a_RIM"; flares get fixed names; body kits
    /// get the parent name plus "BODYKIT" with no underscore; the body becomes "BODY" and its
    /// children are renamed by content.
    /// </summary>
    public void GenericizePartNames()
    {
        // Only rename if this hasn't been done yet, for performance reasons
        if (_partNamesGenericized)
        {
            return;
        }

        CarPartCategory[] pcsArray = GetComponentsInChildren<CarPartCategory>();
        foreach (CarPartCategory cps in pcsArray)
        {
            switch (cps.Category)
            {
                case (CarDB.PART_CATEGORY.RIM_FRONT):
                case (CarDB.PART_CATEGORY.RIM_REAR):
                    cps.name = cps.transform.parent.name + "_RIM";
                    break;

                case (CarDB.PART_CATEGORY.RIM_BLUR_FRONT):
                case (CarDB.PART_CATEGORY.RIM_BLUR_REAR):
                    cps.name = cps.transform.parent.name + "_RIM_BLUR";
                    break;

                case (CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT):
                case (CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR):
                    cps.name = cps.transform.parent.name + "_ROTOR";
                    break;

                case (CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT):
                case (CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR):
                    cps.name = cps.transform.parent.name + "_CALIPER";
                    break;

                case (CarDB.PART_CATEGORY.LENS_FLARE_LEFT):
                    cps.name = "LENS_FLARE_LEFT";
                    break;

                case (CarDB.PART_CATEGORY.LENS_FLARE_RIGHT):
                    cps.name = "LENS_FLARE_RIGHT";
                    break;

                case (CarDB.PART_CATEGORY.BODYKIT):
                    cps.name = cps.transform.parent.name + "BODYKIT";
                    break;

                case (CarDB.PART_CATEGORY.BODY):
                    cps.name = "BODY";
                
                    // Checks run in order and are case-sensitive, so a child named "body_hood"
                    // becomes BODY_MESH, and children matching none keep their names.
                    foreach(Transform transform in cps.transform)
                    {
                        if (transform.name.Contains("body"))
                        {
                            transform.name = "BODY_MESH";
                        }
                        else if (transform.name.Contains("hood"))
                        {
                            transform.name = "HOOD";
                        }
                        else if (transform.name.Contains("misc"))
                        {
                            transform.name = "MISC";
                        }
                    }

                break;
            }
        }

        _partNamesGenericized = true;
    }

    public List<GameObject> DebugGetAddedParts()
    {
        return null;
    }

    /// <summary>
    /// Player variant; the opponent variant below differs only in the flag.
    /// </summary>
    public void AssembleCarForMatineeAsPlayer()
    {
        AssembleCarForMatinee(true);
    }

    public void AssembleCarForMatineeAsOpponent()
    {
        AssembleCarForMatinee(false);
    }

    /// <summary>
    /// Loads the player or opponent animation prefab from Resources and copies its clips: names
    /// containing "wheels" go to the Wheels object, all others to AnimNode. Model gets an Animation
    /// component with no clips; none of the new components play automatically.
    /// </summary>
    private void AddAnimations(bool isPlayer)
    {
        GameObject animationsObj = isPlayer ?
            (GameObject)Resources.Load("VehicleAnimations/PlayerCarAnimations") :
            (GameObject)Resources.Load("VehicleAnimations/OpponentCarAnimations");

        Animation sourceAnimation = null;
        if (animationsObj != null)
        {
            sourceAnimation = animationsObj.GetComponent<Animation>();
        }

        if (sourceAnimation != null)
        {
            GameObject driftPivot = EB.Util.GetObjectExactMatch(gameObject, "DriftPivot");
            GameObject animNode = EB.Util.GetObjectExactMatch(driftPivot, "AnimNode");
            GameObject model = EB.Util.GetObjectExactMatch(driftPivot, "Model");
            GameObject wheels = EB.Util.GetObjectExactMatch(driftPivot, "Wheels");

            if (model != null && driftPivot != null && wheels != null)
            {
                model.AddComponent<Animation>();
                model.GetComponent<Animation>().playAutomatically = false;
                animNode.AddComponent<Animation>();
                animNode.GetComponent<Animation>().playAutomatically = false;
                wheels.AddComponent<Animation>();
                wheels.GetComponent<Animation>().playAutomatically = false;

                foreach (AnimationState animState in sourceAnimation)
                {
                    if (animState == null || animState.clip == null)
                        continue;

                    if (animState.name.Contains("wheels"))
                    {
                        wheels.GetComponent<Animation>().AddClip(animState.clip, animState.clip.name);
                    }
                    else
                    {
                        animNode.GetComponent<Animation>().AddClip(animState.clip, animState.clip.name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The recipe is looked up by this object's name without "(Clone)". SetupForGameplay runs at
    /// once, without waiting for the coroutine BuildVisualUpgrades returns.
    /// </summary>
    private void AssembleCarForMatinee(bool isPlayer)
    {
        DebugAssembleCarFromDB();
        BuildVisualUpgrades(CarDB.GetRecipe(name.Replace("(Clone)", string.Empty)), CarDB.ENVIRONMENT_TYPE.GARAGE, false, null);
        SetupForGameplay(isPlayer);
    }

    /// <summary>
    /// Rebuilds the hierarchy for play: Model moves to the root, DriftPivot sits at the midpoint
    /// between the front wheels, AnimNode sits under the pivot with an identity local pose, and
    /// Model goes under AnimNode at the root's position. AnimNode is registered with RaceManager as
    /// player or opponent node, then animations are added and parts renamed.
    /// </summary>
    public void SetupForGameplay(bool isPlayer)
    {
        GameObject model = EB.Util.GetObjectExactMatch(gameObject, "Model");
        if (model != null)
        {
            model.transform.parent = transform;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
        }

        GameObject driftPivot = EB.Util.GetObjectExactMatch(gameObject, "DriftPivot");
        if (driftPivot == null)
        {
            driftPivot = new GameObject("DriftPivot");
        }
        driftPivot.transform.parent = transform;
        driftPivot.transform.localEulerAngles = Vector3.zero;

        GameObject frontLeftWheel = EB.Util.GetObjectExactMatch(gameObject, "Wheel_FL");
        GameObject frontRightWheel = EB.Util.GetObjectExactMatch(gameObject, "Wheel_FR");
        // For example front wheels at x = -0.8 and x = 0.8 put the pivot at x = 0 between them.
        driftPivot.transform.position = (frontLeftWheel.transform.position + frontRightWheel.transform.position) * 0.5f;

        GameObject animNode = EB.Util.GetObjectExactMatch(driftPivot, "AnimNode");
        if (animNode == null)
        {
            animNode = new GameObject("AnimNode");
        }

        if (RaceManager.Instance != null)
        {
            if (isPlayer)
            {
                RaceManager.Instance.PlayerAnimNode = animNode;
            }
            else
            {
                RaceManager.Instance.OpponentAnimNode = animNode;
            }
        }

        animNode.transform.parent = driftPivot.transform;
        animNode.transform.localEulerAngles = Vector3.zero;
        animNode.transform.localScale = Vector3.one;
        animNode.transform.localPosition = Vector3.zero;

        model.transform.parent = animNode.transform;
        // Placing the model back at the root position keeps the pivot offset from moving the car
        // body.
        model.transform.position = transform.position;

        AddAnimations(isPlayer);
        GenericizePartNames();
    }
    #endregion
    
    #region Data
    /// <summary>
    /// Objects instantiated for upgrades, by upgrade category; OnDestroy destroys them.
    /// </summary>
    private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, List<GameObject>> _addedVisualUpgradeParts = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, List<GameObject>>();
    /// <summary>
    /// Base parts placed by AssemblePart, by part category; UpdateTireMaterials and
    /// LoadCarPartsAsync also read it.
    /// </summary>
    private Dictionary<CarDB.PART_CATEGORY, List<GameObject>> _addedCarParts = new Dictionary<CarDB.PART_CATEGORY, List<GameObject>>();
    /// <summary>
    /// Replaced by AssembleCarFromDB before loading; every FastCachedAssets request here passes it.
    /// </summary>
    private string _assetCacheTag = "plCar";

    /// <summary>
    /// Lookup cache for GetBodyPartObjects; entries are rebuilt when empty or when their first
    /// object has been destroyed.
    /// </summary>
    private Dictionary<CarDB.PART_CATEGORY, List<GameObject>> _carParts = new Dictionary<CarDB.PART_CATEGORY, List<GameObject>>();
    /// <summary>
    /// At most one prefab path per upgrade category, used to skip reinstalling the same prefab and
    /// to release it.
    /// </summary>
    private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, string> _loadedVUPrefabPaths = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, string>();
    /// <summary>
    /// Every path requested through FastCachedAssets; it serves both as the release list for
    /// OnDestroy and as the "already loaded" test in LoadCarPartsAsync.
    /// </summary>
    private List<string> _loadedCarPartPrefabPaths = new List<string>();

    /// <summary>
    /// Last hash requested per category in play mode; a repeat request for the same hash returns at
    /// once.
    /// </summary>
    private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int> _installedVisualUpgradeHashes =
        new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, int>();

    /// <summary>
    /// NonSerialized keeps Unity from saving the runtime locator list with the component.
    /// </summary>
    [NonSerialized]
    private List<LocatorInfo> _exhaustLocatorInfo = new List<LocatorInfo>();

    /// <summary>
    /// Returns the live list, so callers see entries added later.
    /// </summary>
    public List<LocatorInfo> ExhaustLocators { get { return _exhaustLocatorInfo; } }

    /// <summary>
    /// Snapshot of one exhaust locator's local pose and parent, kept after the locator object
    /// itself is destroyed.
    /// </summary>
    public class LocatorInfo
    {
        public LocatorInfo(Vector3 localPosition, Quaternion localRotation, GameObject gameObject)
        {
            _localPosition = localPosition;
            _localRotation = localRotation;
            _gameObject = gameObject;
        }

        #region Properties
        
        public Vector3 _localPosition { get; private set; }
        public Quaternion _localRotation { get; private set; }
        public GameObject _gameObject { get; private set; }
        
        #endregion
    }
    
    private HeadLight _headlight = null;
    /// <summary>
    /// Shared body paint material from the current paint upgrade; the composite and the spoiler
    /// fallback both use it.
    /// </summary>
    private Material _bodypaintMaterial = null;

    public enum DECAL_TYPE
    {
        BODY,
        HOOD,
    }

    #endregion
}
