/*
 * Fills a car card in an NGUI layout (quality, name, PI, manufacturer icon, class sprite, frame
 * art, optional thumbnail and upgrade counts) for one car: either the profile's active car or a
 * car id set from code. Start first caches child components by name, then calls UpdateData, which
 * looks up the owned car record, its metadata and its static upgrade data, and shows "not
 * applicable" labels if any lookup fails. Upgrade levels arrive later through an asynchronous
 * request and are written by CompleteUpdateData. Start also subscribes to active-car, car-record
 * and upgrade-state events so the card refreshes, and OnDestroy removes those handlers. Property
 * setters called before Start only store their values, because UpdateData and the thumbnail setter
 * return until references are cached.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Behaviour that can calculate the "VehicleInfo" either based on a passed in carId or the active car
/// </summary>
[ExecuteInEditMode]
public class VehicleInfoObserver : MonoBehaviour
{
    /// <summary>
    /// The source of information we will get our data from
    /// </summary>
    public enum VehicleInfoType
    {
        /// <summary>
        /// Follows Profile.Instance.ActiveCarId and refreshes when the profile raises
        /// OnActiveCarIdChanged.
        /// </summary>
        ActiveCarId,
        /// <summary>
        /// Uses the id stored in _specifiedCarId through the ObservedCarId setter.
        /// </summary>
        SpecifiedCarId,
    }

    /// <summary>
    /// The type of data we are looking at
    /// </summary>
    public VehicleInfoType CurrentVehicleInfoType
    {
        get { return _currentVehicleInfoType; }

        set
        {
            _currentVehicleInfoType = value;

            // Clearing the stored id means a later switch back to SpecifiedCarId without a new id
            // makes ObservedCarId empty, and UpdateData then stops at its empty-id check.
            if(_currentVehicleInfoType == VehicleInfoType.ActiveCarId)
            {
                _specifiedCarId = string.Empty;
            }

            // Has no effect in edit mode or before Start has cached references.
            UpdateData();
        }
    }

    private const string StringID_NotApplicable = "ID_UI_RESULTS_NOT_APPLICABLE";
    /// <summary>
    /// Prefix only: the quality enum's name is uppercased and appended, so a quality named "Basic"
    /// gives "ID_UI_CAR_QUALITY_BASIC".
    /// </summary>
    private const string StringID_CarQuality = "ID_UI_CAR_QUALITY_";

    /// <summary>
    /// The carId that we are observing
    /// </summary>
    public string ObservedCarId
    {
        get
        {
            // At edit time a placeholder is returned, though UpdateData checks isPlaying before it
            // ever reads this.
            if (!Application.isPlaying)
                return "Not Available at Edit Time";

            string carId = string.Empty;
            switch (CurrentVehicleInfoType)
            {
                case VehicleInfoType.SpecifiedCarId:
                    carId = _specifiedCarId;
                    break;

                case VehicleInfoType.ActiveCarId:
                    // Without a Profile the id stays empty, which makes UpdateData return early.
                    if (Profile.Instance != null)
                    {
                        carId = Profile.Instance.ActiveCarId;
                    }

                    break;

                default:
                    EB.Debug.LogError("Missing implementation for VehicleInfoType: '{0}'", CurrentVehicleInfoType);
                    break;
            }

            return carId;
        }

        set
        {
            // When we pass in a new carId, we will change to the observing mode
            CurrentVehicleInfoType = VehicleInfoType.SpecifiedCarId;
            // The mode setter above already ran UpdateData with the previous id, so this second
            // call is the one that uses the new id.
            _specifiedCarId = value;
            UpdateData();
        }
    }

    /// <summary>
    /// Do we want to show the thumbnail of the car?
    /// </summary>
    public bool ShowCarThumbnail
    {
        get
        {
            return _showCarThumbnail;
        }

        set
        {
            _showCarThumbnail = value;

            // Before Start has cached the thumbnail, the value is stored and applied there.
            if (!_referencesCached)
                return;

            // When enabled during play, the thumbnail for the current car is assigned at once
            // rather than waiting for the next UpdateData.
            if (_showCarThumbnail)
            {
                NGUITools.SetActive(_carThumbnail.gameObject, true);

                if (Application.isPlaying)
                {
                    CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carThumbnail, ObservedCarId);
                }
            }
            else
            {
                NGUITools.SetActive(_carThumbnail.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Builds the sprite name as "Class" plus the class name, so a class named "A" selects
    /// "ClassA". MakePixelPerfect resizes the sprite to that art, and _classAlign then repositions
    /// so neighbouring elements follow the new width.
    /// </summary>
    public void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
    {
        string carClassName = CarDB.GetCarClassName(carClass);
        _carClassSprite.spriteName = "Class" + carClassName;
        _carClassSprite.MakePixelPerfect();
        _classAlign.Reposition();
    }

    /// <summary>
    /// Reads fields filled by CacheReferences, so callers must wait until Start has run.
    /// </summary>
    public void SetupArtForCarType(CarDB.CAR_TYPE carType)
    {
        switch (carType)
        {
            case CarDB.CAR_TYPE.HERO:
                // Hero cars are gold
                _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                _normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Invisible;
                _goldFrame.SetActive(true);
                _tile.spriteName = "gold_texture";
                _tile.gameObject.SetActive(true);
                _innerPanel.spriteName = "Gold_innerframe";
                // Colour channels are written as 0–255 values divided by 255, e.g. 215/255 ≈ 0.84
                // for green.
                _vehicleQualityLabel.color = new Color(11f/255f, 215f/255f, 1f);
                break;

            case CarDB.CAR_TYPE.PERFORMANCE:
                // Performance cars are metal
                _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                _normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Sliced;
                _goldFrame.SetActive(false);
                _tile.spriteName = "brushed_metal_tiled";
                _tile.gameObject.SetActive(true);
                _innerPanel.spriteName = "silver_innerframe";
                _vehicleQualityLabel.color = new Color(219f / 255f, 1f, 0f / 255f);
                break;

            case CarDB.CAR_TYPE.STOCK:
            case CarDB.CAR_TYPE.USED:
            // Any type not matched above, not only STOCK and USED, gets the plain dark frame with
            // the tile hidden.
            default:
                _normalFrameSprite.spriteName = "Card_BG_Stage_0";
                _normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Sliced;
                _goldFrame.SetActive(false);
                _tile.gameObject.SetActive(false);
                _innerPanel.spriteName = "UI_frame_dark_inner_shadow";
                _vehicleQualityLabel.color = new Color(136f / 255f, 136f / 255f, 136f / 255f);
                break;
        }
    }

    /// <summary>
    /// Sets the delta of the upgrade count
    /// </summary>
    public void SetUpgradesDelta(int delta, bool skipAnimation = false)
    {
        // The delta is kept so Start can tell whether a zero delta should be hidden without
        // animation.
        _upgradesDelta = delta;

        string transitionName;
        // A zero delta picks the "OUT" transition and leaves the label text as it was; a delta of
        // 3 formats the label through ID_UI_COMMON_PLUS with 3 and picks "IN".
        if (delta == 0)
        {
            transitionName = "OUT";
        }
        else
        {
            _upgradesDeltaLabel.text = EB.Localizer.Format("ID_UI_COMMON_PLUS", delta);
            transitionName = "IN";
        }

        // With no transition found under the container, only the label text is changed.
        if (_upgradesDeltaTransition != null)
        {
            // When skipping animation, the object is deactivated directly. The transition lookup
            // only checks that the named transition exists, and an error is logged if it does not.
            if (skipAnimation)
            {
                UITransition.Transition transition = _upgradesDeltaTransition.GetTransition(transitionName);
                if (transition != null)
                {
                    _upgradesDeltaTransition.gameObject.SetActive(false);
                }
                else
                {
                    EB.Debug.LogError("Missing UITransition on {0}", EB.UIUtils.GetFullName(this.gameObject));
                }
            }
            else
            {
                _upgradesDeltaTransition.gameObject.SetActive(true);
                _upgradesDeltaTransition.PlayTransitionByName(transitionName);
            }
        }
    }

    /// <summary>
    /// Sets the delta of the PI label
    /// </summary>
    public void SetPIDelta(int delta, bool skipAnimation = false)
    {
        _piDelta = delta;

        string transitionName;
        if (delta == 0)
        {
            transitionName = "OUT";
        }
        else
        {
            _piDeltaLabel.text = EB.Localizer.Format("ID_UI_COMMON_PLUS", delta);
            transitionName = "IN";
        }

        if (_piDeltaTransition != null)
        {
            if (skipAnimation)
            {
                UITransition.Transition transition = _piDeltaTransition.GetTransition(transitionName);
                if (transition != null)
                {
                    _piDeltaTransition.gameObject.SetActive(false);
                }
                else
                {
                    EB.Debug.LogError("Missing UITransition on {0}", EB.UIUtils.GetFullName(this.gameObject));
                }
            }
            else
            {
                _piDeltaTransition.gameObject.SetActive(true);
                _piDeltaTransition.PlayTransitionByName(transitionName);
            }
        }
    }

    private void UpdateData()
    {
        // The guards run in order: play mode and an OwnedCarsManager, then cached references, then
        // a non-empty observed id. Any failure returns with the display untouched.
        if (!Application.isPlaying || OwnedCarsManager.Instance == null)
            return;

        if (!_referencesCached)
            return;

        if (string.IsNullOrEmpty(ObservedCarId))
            return;

        // Each of the three lookups below falls back to ShowInvalidData when it returns null.
        OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(ObservedCarId);
        if (carRecord == null)
        {
            ShowInvalidData();
            return;
        }

        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carRecord.recipe.hash);
        if (carMetaData == null)
        {
            ShowInvalidData();
            return;
        }

        // This is needed in order to get the static car data
        string carName = CarDB.TrimCarNamePrefix(carMetaData.name);
        // The trimmed metadata name is the key for the static upgrade data.
        PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData carData =
            PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(carName);
        if (carData == null)
        {
            ShowInvalidData();
            return;
        }

        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", StringID_CarQuality + carData.carQuality.ToString().ToUpper());
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleNameLabel", carMetaData.friendlyName);

        EB.UIUtils.SetLabelContents(this.gameObject, "PIValueLabel", carRecord.pi);
        // The PI text width can change, so its aligner is repositioned after the value is set.
        if (_piAligner != null)
        {
            _piAligner.Reposition();
        }

        _carManufacturerIcon.SetCarMetadata(carMetaData);
        _carManufacturerIcon.gameObject.SetActive(true);
        SetupArtForCarClass(carRecord.recipe.CarClass);

        SetupArtForCarType(EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(carMetaData.carType));

        if (_showCarThumbnail)
        {
            CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carThumbnail, ObservedCarId);
        }

        // Runs after all the right-side elements have been updated, so their final sizes are laid
        // out together.
        _rightAlign.Reposition();

        // Makes the panel rebuild its geometry once so the new contents show.
        _mainPanel.singleFrameUpdate = true;

        // The request is asynchronous, and the callback is wrapped with this component. Its error
        // string is ignored, and the upgrade labels are filled later in CompleteUpdateData.
        PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(ObservedCarId, EB.SafeAction.Wrap<string, PerformanceUpgrades.CarUpgradeState>(this, (err, upgradeState) => CompleteUpdateData(upgradeState)));
    }

    private void CompleteUpdateData(PerformanceUpgrades.CarUpgradeState upgradeState)
    {
        // A null state leaves the upgrade labels showing their previous values.
        if (upgradeState != null)
        {
            // The maximum goes through ID_UI_COMMON_MAX_VALUE, while the current level is written
            // as a raw value.
            EB.UIUtils.SetLabelContents(this.gameObject, "UpgradesMaxLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", upgradeState.MaxUpgradeLevels.Value));
            EB.UIUtils.SetLabelContents(this.gameObject, "UpgradesValueLabel", upgradeState.CurrentUpgradeLevels.Value);
            _stageUpgradesAlign.Reposition();
            _rightAlign.Reposition();
            _mainPanel.singleFrameUpdate = true;
        }
    }

    private void ShowInvalidData()
    {
        // Only the quality and name labels and the manufacturer icon change; PI, class art, frame
        // art and upgrade labels keep whatever they last showed.
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", StringID_NotApplicable);
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleNameLabel", StringID_NotApplicable);

        _carManufacturerIcon.gameObject.SetActive(false);
        _mainPanel.singleFrameUpdate = true;
    }

    private void CacheReferences()
    {
        // The panel is searched upward through parents, and the other parts are found by child
        // name. This means renaming objects in the prefab breaks these lookups.
        _mainPanel = EB.Util.FindComponentUpwards<UIPanel>(gameObject);
        _carManufacturerIcon = EB.Util.FindComponentUnder<CarManufacturerIcon>(gameObject, "CarManufacturerIcon");
        _carClassSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "CarClassSprite");
        _normalFrameSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "NormalFrame");
        _goldFrame = EB.Util.GetObjectExactMatch(gameObject, "GoldFrame");
        _piAligner = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "CarPIInfo");
        _classAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "ClassAlign");
        _tile = EB.Util.FindComponentUnder<UISprite>(gameObject, "Tile");
        _innerPanel = EB.Util.FindComponentUnder<UISprite>(gameObject, "InnerPanel");
        _vehicleQualityLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "VehicleQualityLabel");
        _stageUpgradesAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "StageUpgradesAlign");
        _rightAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "Right");

        // Each container is found before its transition and label, because those two are searched
        // only beneath it.
        _piDeltaContainer = EB.Util.GetObjectExactMatch(gameObject, "PIDeltaTransition");
        _piDeltaTransition = EB.Util.FindComponentUnder<UITransition>(_piDeltaContainer, "PIDeltaTransition");
        _piDeltaLabel = EB.Util.FindComponentUnder<UILabel>(_piDeltaContainer, "PIDeltaLabel");

        _upgradesDeltaContainer = EB.Util.GetObjectExactMatch(gameObject, "UpgradesDeltaTransition");
        _upgradesDeltaTransition = EB.Util.FindComponentUnder<UITransition>(_upgradesDeltaContainer, "UpgradesDeltaTransition");
        _upgradesDeltaLabel = EB.Util.FindComponentUnder<UILabel>(_upgradesDeltaContainer, "UpgradesDeltaLabel");

        _carThumbnail = EB.Util.FindComponent<UIScalingTextureRef>(gameObject, "Thumbnail");

        // Set last, because this flag lets UpdateData and the thumbnail setter touch the cached
        // parts.
        _referencesCached = true;
    }

    private void Start()
    {
        // References must be cached before the thumbnail, UpdateData and the delta calls, since
        // all of them use the cached fields.
        CacheReferences();
        if (_showCarThumbnail)
        {
            NGUITools.SetActive(_carThumbnail.gameObject, true);
        }
        UpdateData();

        // A zero delta hides its delta object instantly, so the card does not start by playing an
        // "OUT" transition.
        if (_piDelta == 0)
        {
            SetPIDelta(_piDelta, true);
        }

        if (_upgradesDelta == 0)
        {
            SetUpgradesDelta(_upgradesDelta, true);
        }

        // Each subscription is made only if its singleton exists at this moment, and it is not
        // retried later.
        if (Profile.Instance != null)
        {
            Profile.Instance.OnActiveCarIdChanged += OnActiveCarIdChanged;
        }

        if (PerformanceUpgrades.PerformanceUpgradeManager.Instance != null)
        {
            PerformanceUpgrades.PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate += OnUpgradeStateUpdate;
        }

        if (OwnedCarsManager.Instance != null)
        {
            OwnedCarsManager.Instance.OnCarRecordUpdated += OnCarRecordUpdated;
        }
    }

    /// <summary>
    /// Unsubscribes from the same three events Start subscribed to, guarding each against a missing
    /// singleton.
    /// </summary>
    private void OnDestroy()
    {
        if (Profile.Instance != null)
        {
            Profile.Instance.OnActiveCarIdChanged -= OnActiveCarIdChanged;
        }

        if (OwnedCarsManager.Instance != null)
        {
            OwnedCarsManager.Instance.OnCarRecordUpdated -= OnCarRecordUpdated;
        }

        if (PerformanceUpgrades.PerformanceUpgradeManager.Instance != null)
        {
            PerformanceUpgrades.PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate -= OnUpgradeStateUpdate;
        }

        if (_carThumbnail != null)
        {
            // Drops the thumbnail's texture reference when this component goes away.
            _carThumbnail.mainTexture = null;
        }
    }

    private void OnActiveCarIdChanged(string carId)
    {
        // In SpecifiedCarId mode, changes to the active car are ignored.
        if (CurrentVehicleInfoType == VehicleInfoType.ActiveCarId)
        {
            UpdateData();
        }
    }

    private void OnCarRecordUpdated(OwnedCarsManager.CarRecord carRecord)
    {
        // Only an update to the record of the observed car triggers a refresh.
        if (carRecord.carId == ObservedCarId)
        {
            UpdateData();
        }
    }

    // List of CarUpgradeStates
    private void OnUpgradeStateUpdate(List<PerformanceUpgrades.CarUpgradeState> updatedCarStates)
    {
        foreach (PerformanceUpgrades.CarUpgradeState carUpgradeState in updatedCarStates)
        {
            if (carUpgradeState.CarId == ObservedCarId)
            {
                UpdateData();
                // Stops at the first match, so UpdateData runs once per event even if the observed
                // car appears more than once.
                break;
            }
        }
    }

    /// <summary>
    /// Serialized but hidden from the Inspector, so the mode saved in a scene or prefab is kept and
    /// is changed only through CurrentVehicleInfoType.
    /// </summary>
    [SerializeField, HideInInspector]
    private VehicleInfoType _currentVehicleInfoType = VehicleInfoType.ActiveCarId;

    /// <summary>
    /// Not serialized, so it starts null; ObservedCarId then returns null in SpecifiedCarId mode,
    /// and UpdateData's empty check stops there.
    /// </summary>
    private string _specifiedCarId;

    private bool _referencesCached = false;

    /// <summary>
    /// Both deltas start at zero, so Start hides both delta objects unless a delta was set earlier.
    /// </summary>
    private int _piDelta;
    private int _upgradesDelta;

    /// <summary>
    /// Not serialized and false by default, so the thumbnail stays inactive unless ShowCarThumbnail
    /// is set to true.
    /// </summary>
    private bool _showCarThumbnail;

    private UIPanel _mainPanel;
    private CarManufacturerIcon _carManufacturerIcon;
    private AlignUIElements _piAligner;
    private AlignUIElements _classAlign;

    private UISprite _carClassSprite;

    private GameObject _goldFrame;
    private UISprite _normalFrameSprite;
    private UISprite _tile;
    private UISprite _innerPanel;

    private UILabel _vehicleQualityLabel;

    private AlignUIElements _stageUpgradesAlign;
    private AlignUIElements _rightAlign;

    private GameObject _piDeltaContainer;
    private UITransition _piDeltaTransition;
    private UILabel _piDeltaLabel;

    private GameObject _upgradesDeltaContainer;
    private UITransition _upgradesDeltaTransition;
    private UILabel _upgradesDeltaLabel;

    private UIScalingTextureRef _carThumbnail; 
}
