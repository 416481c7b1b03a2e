/*
 * Fills a vehicle card UI for one car id: quality, name, PI, class badge, frame art, thumbnail,
 * favourite state, action button, oil-change bar and upgrade levels. Start first caches child
 * widgets found by name, then runs UpdateData, then subscribes to profile, owned-car and
 * upgrade-manager events, each of which re-runs UpdateData when it concerns the observed car.
 * UpdateData stops early unless the app is playing, references are cached and an id is set, and
 * falls back to ShowInvalidData when lookups fail. Layout is settled by a coroutine that waits two
 * frames, or deferred to OnEnable while the object is inactive.
 */
using EB;
using PerformanceUpgrades;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This allows this component to run Update() when the app is not playing.
[ExecuteInEditMode]
public class VehicleInfoBar : MonoBehaviour
{
    #region Public Enumerations

    /// <summary>
    /// Chooses where ObservedCarId comes from: ActiveCarId follows the profile's active car,
    /// SpecifiedCarId uses a set id looked up in the owned cars, and CarAttribName uses a set name
    /// passed straight to CarDB, with no owned record, thumbnail or oil-change bar.
    /// </summary>
    public enum VehicleInfoType
    {
        ActiveCarId,
        SpecifiedCarId,
        CarAttribName,
    }

    #endregion

    #region Private Constructs

    /// <summary>
    /// Written into both the quality and name labels by ShowInvalidData.
    /// </summary>
    private const string StringID_NotApplicable = "ID_UI_RESULTS_NOT_APPLICABLE";
    /// <summary>
    /// UpdateData appends the upper-cased quality value, so a quality printing as "Rare" gives the
    /// key ID_UI_CAR_QUALITY_RARE.
    /// </summary>
    private const string StringID_CarQuality = "ID_UI_CAR_QUALITY_";

    #endregion

    #region Public Properties

    /// <summary>
    /// Setting a mode redraws at once; before CacheReferences has run, UpdateData only logs a
    /// warning and returns, and Start repaints later.
    /// </summary>
    public VehicleInfoType CurrentVehicleInfoType
    {
        get
        {
            return _currentVehicleInfoType;
        }
        set
        {
            _currentVehicleInfoType = value;

            // when the 'ActiveCarId' (possibly different) variable is used
            // clear any set value in _specifiedCarId so we don't confuse anyone
            if (_currentVehicleInfoType == VehicleInfoType.ActiveCarId)
            {
                _specifiedCarId = string.Empty;
            }

            UpdateData();
        }
    }

    /// <summary>
    /// Outside play mode this returns fixed placeholder text rather than an empty string; in play
    /// mode an unset id or a missing Profile gives an empty string, which makes UpdateData stop
    /// early.
    /// </summary>
    public string ObservedCarId
    {
        get
        {
            if (Application.isPlaying)
            {
                string result = string.Empty;
                switch (CurrentVehicleInfoType)
                {
                    case VehicleInfoType.SpecifiedCarId:
                    case VehicleInfoType.CarAttribName:
                        {
                            result = _specifiedCarId;
                            break;
                        }
                    case VehicleInfoType.ActiveCarId:
                        {
                            if (Profile.Instance != null)
                            {
                                result = Profile.Instance.ActiveCarId;
                            }
                            break;
                        }
                    default:
                        EB.Debug.LogError("Missing implementation for VehicleInfoType: '{0}'", CurrentVehicleInfoType);
                        break;
                }

                return result;
            }
            else
            {
                return "Not Available at Edit Time";
            }
        }
        set
        {
            // The mode is inferred from the prefix, so any value starting with car_attribute_ is
            // treated as a CarDB name rather than an owned car id.
            if (value.StartsWith("car_attribute_"))
            {
                CurrentVehicleInfoType = VehicleInfoType.CarAttribName;
            }
            else
            {
                CurrentVehicleInfoType = VehicleInfoType.SpecifiedCarId;
            }
            _specifiedCarId = value;

            // Assigning CurrentVehicleInfoType above already ran UpdateData while _specifiedCarId
            // still held the previous id, so this second call is what draws the new car.
            UpdateData();
        }
    }

    /// <summary>
    /// Unlike the other setters this does not call UpdateData; it only toggles the thumbnail object
    /// and, in play mode for owned-car modes, assigns the car's image. It has no effect before
    /// CacheReferences has found the thumbnail.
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
            if (_carThumbnail != null)
            {
                if (_showCarThumbnail)
                {
                    NGUITools.SetActive(_carThumbnail.gameObject, true);
                    if (Application.isPlaying && CurrentVehicleInfoType != VehicleInfoType.CarAttribName)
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
    }

    /// <summary>
    /// A positive value replaces the PI shown by UpdateData; zero or a negative value falls back to
    /// the owned car's PI, or to the metadata PI in CarAttribName mode.
    /// </summary>
    public int PIOverrideValue
    {
        get
        {
            return _piOverrideValue;
        }
        set
        {
            if (_piOverrideValue != value)
            {
                _piOverrideValue = value;
            }

            UpdateData();
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Empty or null text hides the button on the next UpdateData; the callback is later run by
    /// OnActionButtonClick when the button is clicked.
    /// </summary>
    public void SetActionButton(string text, EB.Action pressedCallback)
    {
        _actionButtonText = text;
        _actionButtonCallback = pressedCallback;

        UpdateData();
    }

    /// <summary>
    /// Picks the badge sprite "Class" plus the class name, resizes it to its native size, and with
    /// _clampCarClassHeight restores the earlier height while scaling width to match. Example: a
    /// 120x60 native sprite on a badge previously 40 high ends up 80x40.
    /// </summary>
    public void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
    {
        string carClassName = CarDB.GetCarClassName(carClass);

        _carClassSprite.spriteName = "Class" + carClassName;

        int originalHeight = _carClassSprite.height;

        // Free lets MakePixelPerfect set width and height independently before the height-based
        // ratio is taken from the native size.
        _carClassSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        _carClassSprite.MakePixelPerfect();

        if (_clampCarClassHeight)
        {
            _carClassSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            _carClassSprite.height = originalHeight;
        }

        if (_classAlign != null)
        {
            _classAlign.Reposition();
        }
    }

    /// <summary>
    /// Three looks are applied: HERO gets gold art, PERFORMANCE and PERF_HERO get brushed-metal
    /// silver, and every other value gets the plain stock look. Each widget is optional and skipped
    /// when its child was not found.
    /// </summary>
    public void SetupArtForCarType(CarDB.CAR_TYPE carType)
    {
        switch (carType)
        {
            case CarDB.CAR_TYPE.HERO:
                if (_normalFrameSprite != null)
                {
                    _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                    // Invisible centre draws only the sliced frame's border, not its middle.
                    _normalFrameSprite.centerType = UISprite.AdvancedType.Invisible;
                }

                if (_goldFrame != null)
                {
                    _goldFrame.SetActive(true);
                }

                if (_tile != null)
                {
                    _tile.spriteName = "gold_texture";
                    _tile.gameObject.SetActive(true);
                }

                if (_innerPanel != null)
                {
                    _innerPanel.spriteName = "Gold_innerframe";
                }

                if (_innerPanelCar != null)
                {
                    _innerPanelCar.spriteName = "Gold_innerframe";
                }

                if (_innerPanelOil != null)
                {
                    _innerPanelOil.spriteName = "Gold_innerframe";
                }

                if (_vehicleQualityLabel != null)
                {
                    // Cyan-blue quality text for the gold look.
                    _vehicleQualityLabel.color = new Color(11 / 255.0f, 215 / 255.0f, 255 / 255.0f);
                }

                break;

            case CarDB.CAR_TYPE.PERFORMANCE:
            case CarDB.CAR_TYPE.PERF_HERO:
                if (_normalFrameSprite != null)
                {
                    _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                    _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
                }

                if (_goldFrame != null)
                {
                    _goldFrame.SetActive(false);
                }

                if (_tile != null)
                {
                    _tile.spriteName = "brushed_metal_tiled";
                    _tile.gameObject.SetActive(true);
                }

                if (_innerPanel != null)
                {
                    _innerPanel.spriteName = "silver_innerframe";
                }

                if (_innerPanelCar != null)
                {
                    _innerPanelCar.spriteName = "silver_innerframe";
                }

                if (_innerPanelOil != null)
                {
                    _innerPanelOil.spriteName = "silver_innerframe";
                }

                if (_vehicleQualityLabel != null)
                {
                    _vehicleQualityLabel.color = new Color(219 / 255.0f, 1, 0);
                }
                break;

            // Default sits with STOCK and USED so any unlisted type gets the plain look.
            default:
            case CarDB.CAR_TYPE.STOCK:
            case CarDB.CAR_TYPE.USED:
                if (_normalFrameSprite != null)
                {
                    _normalFrameSprite.spriteName = "Card_BG_Stage_0";
                    _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
                }

                if (_goldFrame != null)
                {
                    _goldFrame.SetActive(false);
                }

                if (_tile != null)
                {
                    _tile.gameObject.SetActive(false);
                }

                if (_innerPanel != null)
                {
                    _innerPanel.spriteName = "UI_frame_dark_inner_shadow";
                }

                if (_innerPanelCar != null)
                {
                    _innerPanelCar.spriteName = "UI_frame_dark_inner_shadow";
                }

                if (_innerPanelOil != null)
                {
                    _innerPanelOil.spriteName = "UI_frame_dark_inner_shadow";
                }

                if (_vehicleQualityLabel != null)
                {
                    _vehicleQualityLabel.color = new Color(136 / 255.0f, 136 / 255.0f, 136 / 255.0f);
                }
                break;
        }
    }

    /// <summary>
    /// A zero delta selects the OUT transition; a nonzero one writes a "+" style label and selects
    /// IN. With skipAnimation the container is hidden outright, whatever the delta, provided a
    /// transition of that name exists; Start uses this to hide zero deltas silently. The label is
    /// left untouched for zero.
    /// </summary>
    public void SetUpgradesDelta(int delta, bool skipAnimation = false)
    {
        _upgradesDelta = delta;

        var animationName = "OUT";
        if (delta == 0)
        {
            animationName = "OUT";
        }
        else
        {
            _upgradesDeltaLabel.text = EB.Localizer.Format("ID_UI_COMMON_PLUS", delta);
            animationName = "IN";
        }

        if (_upgradesDeltaTransition != null)
        {
            if (skipAnimation)
            {
                var outTransition = _upgradesDeltaTransition.GetTransition(animationName);
                if (outTransition != null)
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
                _upgradesDeltaTransition.PlayTransitionByName(animationName, null, false);
            }
        }
    }

    /// <summary>
    /// Same flow as SetUpgradesDelta, applied to the PI delta widgets.
    /// </summary>
    public void SetPIDelta(int delta, bool skipAnimation = false)
    {
        _piDelta = delta;

        var animationName = "OUT";
        if (delta == 0)
        {
            animationName = "OUT";
        }
        else
        {
            _piDeltaLabel.text = EB.Localizer.Format("ID_UI_COMMON_PLUS", delta);
            animationName = "IN";
        }

        if (_piDeltaTransition != null)
        {
            if (skipAnimation)
            {
                var outTransition = _piDeltaTransition.GetTransition(animationName);
                if (outTransition != null)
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
                _piDeltaTransition.PlayTransitionByName(animationName, null, false);
            }
        }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// CarAttribName passes the name straight to CarDB; the other modes fetch the owned car and use
    /// its recipe hash. UpdateData confirms the owned car exists before calling this, since the car
    /// is dereferenced unchecked here.
    /// </summary>
    private CarDB.CarMetaData GetActiveMetaData()
    {
        CarDB.CarMetaData metaData = null;

        var currObservedCarId = ObservedCarId;

        switch (CurrentVehicleInfoType)
        {
            case VehicleInfoType.CarAttribName:
                metaData = CarDB.GetCarMetaData(currObservedCarId);
                break;
            case VehicleInfoType.SpecifiedCarId:
            case VehicleInfoType.ActiveCarId:
                {
                    var car = OwnedCarsManager.Instance.GetCar(currObservedCarId);
                    metaData = CarDB.GetCarMetaData(car.recipe.hash);
                    break;
                }
        }

        return metaData;
    }

    /// <summary>
    /// Guards run in order: play mode with an owned-cars manager, cached references, then a
    /// non-empty id. An early return leaves the widgets showing whatever they showed before. The
    /// owned-car lookup is skipped in CarAttribName mode, so car stays null there.
    /// </summary>
    private void UpdateData()
    {
        if (!Application.isPlaying || OwnedCarsManager.Instance == null)
        {
            UnityEngine.Debug.LogWarning("App not playing or OwnedCarManager instance is null");
            return;
        }

        if (!_referencesCached)
        {
            UnityEngine.Debug.LogWarning("References not cached");
            return;
        }

        if (string.IsNullOrEmpty(ObservedCarId))
        {
            UnityEngine.Debug.LogWarning("ObservedCarId is empty");
            return;
        }

        OwnedCarsManager.CarRecord car = null;
        if (CurrentVehicleInfoType != VehicleInfoType.CarAttribName)
        {
            car = OwnedCarsManager.Instance.GetCar(ObservedCarId);
            if (car == null)
            {
                ShowInvalidData();
                return;
            }
        }

        var metaData = GetActiveMetaData();
        if (metaData == null)
        {
            ShowInvalidData();
            return;
        }

        // The trimmed metadata name is the key for the upgrade manager's static data; a missing
        // entry shows invalid data.
        var carName = CarDB.TrimCarNamePrefix(metaData.name);
        var staticCarData = PerformanceUpgradeManager.Instance.GetStaticCarData(carName);
        if (staticCarData == null)
        {
            ShowInvalidData();
            return;
        }

        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", StringID_CarQuality + staticCarData.carQuality.ToString().ToUpper());
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleNameLabel", metaData.friendlyName);

        // PI precedence: override above zero, then the owned car's PI, then the metadata PI, which
        // only CarAttribName mode reaches.
        if (PIOverrideValue > 0)
        {
            EB.UIUtils.SetLabelContents(this.gameObject, "PIValueLabel", PIOverrideValue.ToString());
        }
        else if (car != null)
        {
            EB.UIUtils.SetLabelContents(this.gameObject, "PIValueLabel", car.pi);
        }
        else
        {
            EB.UIUtils.SetLabelContents(this.gameObject, "PIValueLabel", metaData.pi);
        }

        if (_oilChange != null)
        {
            // An attribute name has no owned car, so the oil-change bar and its panel are hidden;
            // otherwise the bar is pointed at the same id.
            if (CurrentVehicleInfoType == VehicleInfoType.CarAttribName)
            {
                _oilChange.gameObject.SetActive(false);
                if (_innerPanelOil != null)
                {
                    _innerPanelOil.gameObject.SetActive(false);
                }
            }
            else
            {
                _oilChange.gameObject.SetActive(true);
                if (_innerPanelOil != null)
                {
                    _innerPanelOil.gameObject.SetActive(true);
                }
                _oilChange.ObservedCarId = ObservedCarId;
            }
        }

        if (_piAligner != null)
        {
            _piAligner.Reposition();
        }

        _carManufacturerIcon.SetCarMetadata(metaData);
        _carManufacturerIcon.gameObject.SetActive(true);
        // Reassigned on every update so a late-loading icon triggers another alignment pass.
        _carManufacturerIcon.OnIconReady = OnIconReady;

        SetupArtForCarClass(metaData.CarClass);

        // Stock is the fallback when the string cannot be parsed, so unrecognised types still get
        // the plain art.
        var carType = CarDB.CAR_TYPE.STOCK;
        try
        {
            carType = EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(metaData.carType);
        }
        catch
        {
            EB.Debug.LogError("Was not able to retrieve car type: " + metaData.carType);
        }
        SetupArtForCarType(carType);

        // Thumbnails come from owned cars, so attribute-name mode never assigns one.
        if (_showCarThumbnail && _carThumbnail != null && CurrentVehicleInfoType != VehicleInfoType.CarAttribName)
        {
            CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carThumbnail, ObservedCarId);
        }

        // If a car is recently changed this will be used to update the fav panel
        if (_favoriteEnabled != null
            && _favoriteDisabled != null)
        {
            // Both objects are needed; they are toggled opposite each other.
            var isFavourite = Profile.Instance.IsFavouriteCar(ObservedCarId);
            _favoriteEnabled.SetActive(isFavourite);
            _favoriteDisabled.SetActive(!isFavourite);
        }

        if (_actionButton != null)
        {
            // Both the enabled and disabled label states get the same text.
            if (string.IsNullOrEmpty(_actionButtonText))
            {
                _actionButton.gameObject.SetActive(false);
            }
            else
            {
                _actionButton.gameObject.SetActive(true);
                _actionButton.SetDisabledLabelContents(_actionButtonText);
                _actionButton.SetLabelContents(_actionButtonText);
            }
        }

        // Run before flagging the panel; the coroutine flags it again after its final pass.
        ScheduleAlignmentRefresh();

        _mainPanel.singleFrameUpdate = true;
    }

    private void OnIconReady()
    {
        ScheduleAlignmentRefresh();
    }

    /// <summary>
    /// StopCoroutine by name only stops coroutines started by name, so both calls use the string
    /// form; restarting means repeated calls in a frame collapse into one pass. An inactive object
    /// cannot start coroutines, so the request is stored for OnEnable.
    /// </summary>
    private void ScheduleAlignmentRefresh()
    {
        if (gameObject.activeInHierarchy)
        {
            StopCoroutine("RefreshAlignment");
            StartCoroutine("RefreshAlignment");
        }
        else
        {
            _requiresAlignmentRefreshOnEnable = true;
        }
    }

    /// <summary>
    /// Repositions the right group and the InnerPanelContainer group at once, waits two frames,
    /// then repositions the whole bar through _fullAlign.
    /// </summary>
    private IEnumerator RefreshAlignment()
    {
        if (_rightAlign != null)
        {
            _rightAlign.Reposition();
        }

        var carPanelObj = EB.Util.GetObjectExactMatch(this.gameObject, "InnerPanelContainer");
        if (carPanelObj != null)
        {
            var align = EB.Util.FindComponent<AlignUIElements>(carPanelObj);
            if (align != null)
            {
                align.Reposition();
            }

            var widgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(carPanelObj);
            if (widgetContainer != null)
            {
                widgetContainer.ForceFullUpdate();
            }
        }

        // We are wait 2 frames because we may be waiting for a ScallingTexture to retrieve from thumbnail cache
        // or the delayed by 2 frames upgrade state update. Either way we will need to wait to do a complete alignment
        yield return null;
        yield return null;

        if (_fullAlign != null)
        {
            _fullAlign.Reposition();
        }

        _mainPanel.singleFrameUpdate = true;
    }

    /// <summary>
    /// Fills the upgrade level labels from the state passed by OnUpgradeStateUpdate, which calls
    /// this right after UpdateData; a null state changes nothing.
    /// </summary>
    private void CompleteUpdateData(CarUpgradeState upgradeState)
    {
        if (upgradeState == null)
        {
            return;
        }

        EB.UIUtils.SetLabelContents(this.gameObject, "UpgradesMaxLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", upgradeState.MaxUpgradeLevels.Value));
        EB.UIUtils.SetLabelContents(this.gameObject, "UpgradesValueLabel", upgradeState.CurrentUpgradeLevels.Value);

        if (_stageUpgradesAlign != null)
        {
            _stageUpgradesAlign.Reposition();
        }

        ScheduleAlignmentRefresh();

        _mainPanel.singleFrameUpdate = true;
    }

    /// <summary>
    /// Only the quality and name labels and the manufacturer icon change; PI, art and other widgets
    /// keep their previous contents.
    /// </summary>
    private void ShowInvalidData()
    {
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", StringID_NotApplicable);
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleNameLabel", StringID_NotApplicable);

        _carManufacturerIcon.gameObject.SetActive(false);

        _mainPanel.singleFrameUpdate = true;
    }

    private void OnActionButtonClick(GameObject caller)
    {
        if (_actionButtonCallback != null)
        {
            _actionButtonCallback();
        }
    }

    /// <summary>
    /// Looks up children by name; a missing child leaves its field null. Most uses check for null,
    /// but the panel, manufacturer icon and class sprite are used unchecked by UpdateData, so the
    /// hierarchy needs them. Setting _referencesCached last is what lets UpdateData proceed.
    /// </summary>
    private void CacheReferences()
    {
        // Used to force a frame refresh
        _mainPanel = EB.Util.FindComponentUpwards<UIPanel>(this.gameObject);

        // Used to refresh the icon
        _carManufacturerIcon = EB.Util.FindComponentUnder<CarManufacturerIcon>(this.gameObject, "CarManufacturerIcon");

        // Car class sprite
        _carClassSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "CarClassSprite");

        // Background sprite widgets
        _normalFrameSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "NormalFrame");
        // A plain GameObject, since it is only switched on and off.
        _goldFrame = EB.Util.GetObjectExactMatch(this.gameObject, "GoldFrame");

        // Used to refresh PI label and Favourite icon
        _piAligner = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "CarPIInfo");
        _classAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "ClassAlign");
        // Searched on this object itself, so it aligns the whole bar.
        _fullAlign = EB.Util.FindComponent<AlignUIElements>(this.gameObject);

        // Background tile texture
        _tile = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "Tile");

        // Inner panel texture
        _innerPanel = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "InnerPanel");
        _innerPanelOil = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "InnerPanelOil");
        _innerPanelCar = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "InnerPanelCar");

        // Used to adjust text size and reflow child elements
        _vehicleQualityLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "VehicleQualityLabel");
        _stageUpgradesAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "StageUpgradesAlign");

        _rightAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "Right");

        _piDeltaContainer = EB.Util.GetObjectExactMatch(this.gameObject, "PIDeltaTransition");
        // Searched under the container rather than the whole bar, so the transition and label must
        // sit beneath it.
        _piDeltaTransition = EB.Util.FindComponentUnder<UITransition>(_piDeltaContainer, "PIDeltaTransition");
        _piDeltaLabel = EB.Util.FindComponentUnder<UILabel>(_piDeltaContainer, "PIDeltaLabel");

        _upgradesDeltaContainer = EB.Util.GetObjectExactMatch(this.gameObject, "UpgradesDeltaTransition");
        _upgradesDeltaTransition = EB.Util.FindComponentUnder<UITransition>(_upgradesDeltaContainer, "UpgradesDeltaTransition");
        _upgradesDeltaLabel = EB.Util.FindComponentUnder<UILabel>(_upgradesDeltaContainer, "UpgradesDeltaLabel");

        // Used to refresh the thumbnail
        _carThumbnail = EB.Util.FindComponent<UIScalingTextureRef>(this.gameObject, "Thumbnail");

        // Receives ObservedCarId from UpdateData in the owned-car modes.
        _oilChange = EB.Util.FindComponent<OilChangeInfoBar>(this.gameObject, "OilChangeInfoBar");

        // Used to refresh label text
        _actionButton = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(this.gameObject, "ActionButton");
        if (_actionButton != null)
        {
            // CacheReferences runs once from Start, so the handler is added once.
            _actionButton.eventListener.onClick += OnActionButtonClick;
        }

        // Used to refresh the sprite
        _favoriteEnabled = EB.Util.GetObjectExactMatch(this.gameObject, "FavouriteEnabled");
        _favoriteDisabled = EB.Util.GetObjectExactMatch(this.gameObject, "FavouriteDisabled");

        _referencesCached = true;
    }

    /// <summary>
    /// References must be cached before UpdateData, or it logs and returns. Deltas still zero are
    /// hidden without animation. Subscriptions happen only for singletons present at this moment.
    /// </summary>
    private void Start()
    {
        CacheReferences();
        UpdateData();

        if (_piDelta == 0)
        {
            this.SetPIDelta(_piDelta, skipAnimation: true);
        }

        if (_upgradesDelta == 0)
        {
            this.SetUpgradesDelta(_upgradesDelta, skipAnimation: true);
        }

        if (Profile.Instance != null)
        {
            Profile.Instance.OnActiveCarIdChanged += OnActiveCarIdChanged;
        }

        var upgradeManager = PerformanceUpgradeManager.Instance;
        if (upgradeManager != null)
        {
            upgradeManager.OnUpgradeStateUpdate += OnUpgradeStateUpdate;
        }

        var ownedCarsManager = OwnedCarsManager.Instance;
        if (ownedCarsManager != null)
        {
            ownedCarsManager.OnCarRecordUpdated += OnCarRecordUpdated;
        }
    }

    #region unity

    /// <summary>
    /// Removes the same three subscriptions Start made and drops the thumbnail's texture reference.
    /// </summary>
    private void OnDestroy()
    {
        if (Profile.Instance != null)
        {
            Profile.Instance.OnActiveCarIdChanged -= OnActiveCarIdChanged;
        }

        var ownedCarsManager = OwnedCarsManager.Instance;
        if (ownedCarsManager != null)
        {
            ownedCarsManager.OnCarRecordUpdated -= OnCarRecordUpdated;
        }

        var upgradeManager = PerformanceUpgradeManager.Instance;
        if (upgradeManager != null)
        {
            upgradeManager.OnUpgradeStateUpdate -= OnUpgradeStateUpdate;
        }

        if (_carThumbnail != null)
        {
            _carThumbnail.mainTexture = null;
        }
    }

    /// <summary>
    /// Runs the alignment pass that ScheduleAlignmentRefresh deferred while the object was
    /// inactive.
    /// </summary>
    private void OnEnable()
    {
        if (_requiresAlignmentRefreshOnEnable)
        {
            _requiresAlignmentRefreshOnEnable = false;
            ScheduleAlignmentRefresh();
        }
    }

    #endregion

    /// <summary>
    /// Ignores the argument and reads the new id through ObservedCarId; other modes do not follow
    /// the active car.
    /// </summary>
    private void OnActiveCarIdChanged(string carId)
    {
        if (CurrentVehicleInfoType == VehicleInfoType.ActiveCarId)
        {
            UpdateData();
        }
    }

    /// <summary>
    /// Only a record whose id matches the observed car triggers a redraw.
    /// </summary>
    private void OnCarRecordUpdated(OwnedCarsManager.CarRecord carRecord)
    {
        if (carRecord.carId == ObservedCarId)
        {
            UpdateData();
        }
    }

    /// <summary>
    /// Stops at the first matching state, so later entries for the same car in the list are
    /// ignored.
    /// </summary>
    private void OnUpgradeStateUpdate(List<CarUpgradeState> updatedCarStates)
    {
        foreach (var updatedState in updatedCarStates)
        {
            if (updatedState.CarId == ObservedCarId)
            {
                UpdateData();
                CompleteUpdateData(updatedState);
                return;
            }
        }
    }

    #endregion

    #region Private Members

    // Inspector Set
    [SerializeField]
    [HideInInspector]
    private VehicleInfoType _currentVehicleInfoType = VehicleInfoType.ActiveCarId;

    // Properties backing Fields
    [System.NonSerialized]
    private int _piOverrideValue;

    // Private Members
    private bool _referencesCached = false;

    /// <summary>
    /// Last values given to SetPIDelta and SetUpgradesDelta; Start hides each delta widget that is
    /// still zero.
    /// </summary>
    private int _piDelta = 0;
    private int _upgradesDelta = 0;

    /// <summary>
    /// Holds the id for SpecifiedCarId and the name for CarAttribName; cleared when the mode
    /// switches to ActiveCarId.
    /// </summary>
    private string _specifiedCarId;
    private string _actionButtonText = string.Empty;

    private bool _showCarThumbnail = false;

    private EB.Action _actionButtonCallback;

    /// <summary>
    /// Set when an alignment pass is requested while inactive; cleared by OnEnable.
    /// </summary>
    private bool _requiresAlignmentRefreshOnEnable = false;

    // Inspector Set Fields
    [SerializeField]
    private bool _clampCarClassHeight = false;

    #region Cached Members References

    // Used to force a frame refresh
    private UIPanel _mainPanel;

    // Used to refresh the icon
    private CarManufacturerIcon _carManufacturerIcon;

    // Used to refresh label text
    private SharedComponentButtonInputHandler _actionButton;

    // Used to refresh PI, quality, upgrades label and Favourite icon
    private AlignUIElements _piAligner;
    /// <summary>
    /// Repositioned after the class badge is resized.
    /// </summary>
    private AlignUIElements _classAlign;
    /// <summary>
    /// The bar-wide aligner run last, after the two-frame wait.
    /// </summary>
    private AlignUIElements _fullAlign;

    // Car class sprite
    private UISprite _carClassSprite;

    // Background sprite widgets
    private GameObject _goldFrame;
    private UISprite _normalFrameSprite;

    // Background texture widgets
    private UISprite _tile;

    // Inner texture widgets
    private UISprite _innerPanel;
    private UISprite _innerPanelCar;
    private UISprite _innerPanelOil;

    // Used to adjust text size and reflow child elements
    private UILabel _vehicleQualityLabel;
    /// <summary>
    /// Repositioned after the upgrade level labels change.
    /// </summary>
    private AlignUIElements _stageUpgradesAlign;

    /// <summary>
    /// Repositioned at the start of each alignment pass, before the frame wait.
    /// </summary>
    private AlignUIElements _rightAlign;

    private GameObject _piDeltaContainer;
    /// <summary>
    /// Its IN and OUT transitions show or hide the PI delta.
    /// </summary>
    private UITransition _piDeltaTransition;
    private UILabel _piDeltaLabel;

    private GameObject _upgradesDeltaContainer;
    /// <summary>
    /// Its IN and OUT transitions show or hide the upgrades delta.
    /// </summary>
    private UITransition _upgradesDeltaTransition;
    private UILabel _upgradesDeltaLabel;

    // Used to refresh the thumbnail
    private UIScalingTextureRef _carThumbnail;

    /// <summary>
    /// Hidden with its inner panel in attribute-name mode.
    /// </summary>
    private OilChangeInfoBar _oilChange;

    // Used to refresh the sprite
    private GameObject _favoriteEnabled;
    /// <summary>
    /// Shown when the observed car is not a favourite.
    /// </summary>
    private GameObject _favoriteDisabled;

    #endregion

    #endregion
}
