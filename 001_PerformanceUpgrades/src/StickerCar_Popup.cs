/*
 * Shows a sticker (car) detail popup for the redeemer item passed as init data and tells the
 * player how that car can be obtained. SetupWindow finds the widgets, looks up the car metadata
 * from the item, fills the card art and labels, then calls SetAvailabilityState. That method asks
 * DetermineState to choose one call-to-action state and shows just the matching info block.
 * DetermineState also stores the gacha box it matched in _targetBox, which the label text and
 * GoToGachaScreen read afterwards. The buttons either open the gacha screen on that box or
 * broadcast a trade-up request, and then close the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;

public class StickerCar_Popup : Window
{
    
    /// <summary>
    /// Which call-to-action block the popup shows; each value has its own info object found in
    /// SetupWindow.
    /// </summary>
    public enum CTAState
    {
        UNAVAILABLE,
        STATIC,
        TIMED,
        PERFORMANCE,
        COLLECTED,
        MISSING
    }
    CTAState SelectedState;
    GameObject _unavailableInfo;
    GameObject _staticInfo;
    GameObject _timedInfo;
    GameObject _performanceInfo;
    GameObject _collectedInfo;
    GameObject _missingInfo;
    
    /// <summary>
    /// Gacha box that offers this car, set by DetermineState; it names the box in the label and is
    /// the box the gacha screen opens on.
    /// </summary>
    EB.Sparx.GachaBox _targetBox;

    CarManufacturerIcon _cmi;
    UIScalingTextureRef _carTexture;
    UILabel _name;
    UILabel _pi;
    UISprite _carClassSprite;
    EB.Sparx.RedeemerItem _item;
    CarDB.CarMetaData _metaData;
    UIWidget _staticButton;
    UIWidget _timedButton;
    SelectableTab _performanceButton;
    UILabel _ctaStaticLabel;
    UILabel _ctaTimedLabel;
    GameObject _goldFrame;
    GameObject _normalFrame;
    UISprite _normalFrameSprite;
    UISprite _tile;
    UISprite _innerPanel;
    UILabel _vehicleQualityLabel;
    
    protected override void SetupWindow()
    {

        _unavailableInfo = Util.GetObjectExactMatch(gameObject, "cta_unavailable");
        _staticInfo = Util.GetObjectExactMatch(gameObject, "cta_static");
        _timedInfo = Util.GetObjectExactMatch(gameObject, "cta_timed");
        _performanceInfo = Util.GetObjectExactMatch(gameObject, "cta_performance");
        _missingInfo = Util.GetObjectExactMatch(gameObject, "cta_missing");
        _collectedInfo = Util.GetObjectExactMatch(gameObject, "cta_collected");

        _carClassSprite = Util.FindComponent<UISprite>(gameObject, "CarClassSprite");

        _name = Util.FindComponent<UILabel>(gameObject, "VehicleNameLabel");
        _pi = Util.FindComponent<UILabel>(gameObject, "PIValueLabel");

        _carTexture = Util.FindComponent<UIScalingTextureRef>(gameObject, "CarTexture");

        _cmi = Util.FindComponentUnder<CarManufacturerIcon>(gameObject, "CarManufacturerIcon");

        //frame related

        _normalFrameSprite = Util.FindComponentUnder<UISprite>(gameObject, "NormalFrame");
        _goldFrame = Util.GetObjectExactMatch(gameObject, "GoldFrame");
        _normalFrame = Util.GetObjectExactMatch(gameObject, "NormalFrame");
        _tile = Util.FindComponentUnder<UISprite>(gameObject,"BaseColor");
        _innerPanel = Util.FindComponentUnder<UISprite>(gameObject,"InnerGlow");
        _vehicleQualityLabel = Util.FindComponentUnder<UILabel>(gameObject, "VehicleQualityLabel");
        
        //buttons
        _item = windowInfo.initData.data as EB.Sparx.RedeemerItem;
        _metaData = CarDB.GetCarMetaData(_item.Data);

        GameObject staticBoxButton = null;
        GameObject staticButtonObj = Util.GetObjectExactMatch(gameObject, "staticButton");
        if (staticButtonObj != null)
        {
            staticBoxButton = Util.FindComponent<BoxCollider>(staticButtonObj).gameObject;
            _staticButton = Util.FindComponent<UIWidget>(staticBoxButton);

            // The static and timed buttons both open the gacha screen on _targetBox; only their
            // info text differs.
            UIEventListener.Get(staticBoxButton).onClick += (GameObject go) =>
            {
                GoToGachaScreen();
            };
        }

        GameObject timedBoxButton = null;
        GameObject timedButtonObj = Util.GetObjectExactMatch(gameObject, "timedButton");
        if (timedButtonObj != null)
        {
            timedBoxButton = Util.FindComponent<BoxCollider>(timedButtonObj).gameObject;
            _timedButton = Util.FindComponent<UIWidget>(timedBoxButton);

            UIEventListener.Get(timedBoxButton).onClick += (GameObject go) =>
            {
                GoToGachaScreen();
            };
        }

        // The trade-up tab is searched only under the performance info block, not the whole
        // window.
        GameObject performanceButtonObj = Util.GetObjectExactMatch(_performanceInfo, "TradeUpTab");
        _performanceButton = Util.FindComponent<SelectableTab>(performanceButtonObj);

        GameObject performanceBoxButton = Util.FindComponent<BoxCollider>(performanceButtonObj).gameObject;
        UIEventListener.Get(performanceBoxButton).onClick += (GameObject go) =>
        {
            GoToTradeUpScreen();
        };
        
        
        //labels
        GameObject ctaStaticLabelObj = Util.GetObjectExactMatch(gameObject, "StaticLabel");
        if (ctaStaticLabelObj != null)
        {
            _ctaStaticLabel = ctaStaticLabelObj.GetComponent<UILabel>();
        }
        GameObject ctaTimedLabelObj = Util.GetObjectExactMatch(gameObject, "TimedLabel");
        if (ctaTimedLabelObj != null)
        {
            _ctaTimedLabel = ctaTimedLabelObj.GetComponent<UILabel>();
        }

        GameObject scrimGo = Util.GetObjectExactMatch(gameObject, "Scrim");
        // Clicking the scrim closes the popup; the handler is wrapped with SafeAction.Wrap
        // together with this window.
        UIEventListener.Get(scrimGo).onClick += SafeAction.Wrap<GameObject>(this, (obj) =>
        {
            UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back");
            CloseWindow();		
        });

        // Without metadata the card stays unfilled and no call-to-action block is shown; only an
        // error is logged.
        if (_metaData != null)
        {
            SetupArtForCarClass(_metaData.CarClass);
            SetupArtForCarType(Util.GetEnumValueFromString<CarDB.CAR_TYPE>(_metaData.carType));

            _carTexture.baseTexturePath = _metaData.thumbnailBasePath;
            _name.text = _metaData.friendlyName;
            // The quality label key ends with the upper-cased car type string, e.g. type "hero"
            // gives "ID_UI_PERF_CAR_QUALITY_HERO".
            UIUtils.SetLabelContents(gameObject,"VehicleQualityLabel", "ID_UI_PERF_CAR_QUALITY_" + _metaData.carType.ToString().ToUpper());
            
            _pi.text = _metaData.pi.ToString();
            
            _cmi.SetCarMetadata(_metaData);
            
            SetAvailabilityState();
            
        }
        else
        {
            EB.Debug.LogError("Sticker Info Popup metaData is null. _item.Data is: "+_item.Data);
        }
        
        // The base window setup runs last, after all widgets here are found and filled.
        base.SetupWindow();
    }
    
    /// <summary>
    /// Checks the options in a fixed order, and the first match wins: hidden sticker, then owned
    /// sticker, then gacha boxes, then the "cars" store category. If none match, the result is
    /// UNAVAILABLE.
    /// </summary>
    private CTAState DetermineState()
    {
        var gachaManager = EB.Sparx.Hub.Instance.GachaManager;
        List<EB.Sparx.GachaSet> gachaSets = new List<EB.Sparx.GachaSet>();
        gachaSets.Add(EB.Sparx.Hub.Instance.GachaManager.GetGachaSet("base"));
        // The "base" set is searched before the "events" set.
        gachaSets.Add(EB.Sparx.Hub.Instance.GachaManager.GetGachaSet("events"));
        
        //first off.. if this is a hidden sticker, say "..."
        if(_metaData != null && _metaData.isHidden)
        {
            return CTAState.MISSING;
        }
        
        //next if this sticker is already owned, show it as collected
        if(StickerUtils.IsStickerOwned(_metaData.name))
        {
            return CTAState.COLLECTED;
        }

        foreach(var set in gachaSets)
        {
            
            foreach(var box in set.Boxes)
            {
                
                // Only boxes flagged VisibleIfCantBuy are searched, and only their car and vucar
                // prizes.
                if(box.VisibleIfCantBuy)
                    {
                    
                        foreach(var prize in box.PossiblePrizes)
                        {
                            
                            if(prize.Type == "car" || prize.Type == "vucar")
                            {
                                // Trailing commas are trimmed from the prize data before
                                // comparing, so "car_x,," matches a sticker named "car_x".
                                if(_metaData.name == prize.Data.TrimEnd(new char[]{','}))
                                {
                                    // A box with EndTime at or after now returns TIMED at once,
                                    // even if an earlier box already matched. Other matching boxes
                                    // are kept only if none was stored yet, so the first one found
                                    // is used for STATIC.
                                    if(box.EndTime-EB.Time.Now>=0)
                                    {
                                        _targetBox = box;
                                        return CTAState.TIMED;
                                    }
                                    else
                                    {
                                        if(_targetBox==null)
                                            _targetBox = box;
                                    }
                                 }
                            
                            }
                        
                        }
                    
                    }
            
            }
            
        }
        
        if(_targetBox!=null)
            return CTAState.STATIC;
        
            
        // If no gacha box offers the car, each store item in "cars" is looked up as
        // "car_attribute_" plus its name. The car counts as a trade-up target only if that name
        // contains "_performance" and equals this sticker's name.
        var upgradeableCars = EB.Sparx.Hub.Instance.GameStoreManager.GetItemsForCategory("cars");
        
        foreach(var upg in upgradeableCars)
        {
            CarDB.CarMetaData metadata = CarDB.GetCarMetaData("car_attribute_"+upg.Name);
            
            if(metadata==null)
                continue;
            if(metadata.name.Contains("_performance") && _metaData.name ==metadata.name)
            {
                return CTAState.PERFORMANCE;
            }
           
        }
            

        return CTAState.UNAVAILABLE;
        
    }
    
    /// <summary>
    /// Hides all six info blocks first, so exactly one is visible after the switch no matter what
    /// was shown before.
    /// </summary>
    void SetAvailabilityState()
    {
        NGUITools.SetActive(_unavailableInfo, false);
        NGUITools.SetActive(_staticInfo, false);
        NGUITools.SetActive(_timedInfo, false);
        NGUITools.SetActive(_performanceInfo, false);
        NGUITools.SetActive(_collectedInfo, false);
        NGUITools.SetActive(_missingInfo, false);
        
        SelectedState =DetermineState();  
        
        switch(SelectedState)
        {
            case CTAState.UNAVAILABLE:
                _unavailableInfo.SetActive(true);
                break;
            case CTAState.STATIC:
                _staticInfo.SetActive(true);
            if (_ctaStaticLabel != null && _targetBox != null)
            {
                _ctaStaticLabel.text = Localizer.Format("ID_UI_STICKER_DETAIL_STATIC_ALT", new object[] { "[ffae00]" + _targetBox.DisplayName + "[-]" });
            }
                break;
            case CTAState.TIMED:
                // TIMED reuses the static info block and label but with the timed text key; the
                // box name is wrapped in colour tags.
                _staticInfo.SetActive(true);
            if (_ctaStaticLabel != null && _targetBox != null)
            {
                _ctaStaticLabel.text = Localizer.Format("ID_UI_STICKER_DETAIL_TIMED_ALT", new object[] { "[ffae00]" + _targetBox.DisplayName + "[-]" });
            }
                break;
            case CTAState.PERFORMANCE:
                _performanceInfo.SetActive(true);
                // The trade-up tab is shown as selected.
                _performanceButton.SetSelected(true);
                break;
            case CTAState.COLLECTED:
                _collectedInfo.SetActive(true);
                break;
            case CTAState.MISSING:
                // A hidden sticker also hides the whole car container, so only the missing info
                // shows.
                GameObject containerObj = Util.GetObjectExactMatch(gameObject, "CarContainer");
                NGUITools.SetActive(containerObj, false);
                _missingInfo.SetActive(true);
                break;
            default:
                EB.Debug.LogError("incorrect SelectedState in info popup");
                break;
        }
    }
    
    /// <summary>
    /// Uses the same "Class" prefix plus class name as the crew-battle detail popup.
    /// MakePixelPerfect then resizes the sprite to its native size.
    /// </summary>
    void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
    {    
        string className = CarDB.GetCarClassName(carClass);
        _carClassSprite.spriteName = "Class" + className;
        _carClassSprite.MakePixelPerfect();
    }
    
    /// <summary>
    /// If a Gacha_Screen is already open on the Screen layer, it is closed along with the top
    /// screen, and a new one is opened so the new default box is used. Otherwise the screen is
    /// simply opened. Either way the gacha screen starts on _targetBox by name.
    /// </summary>
    void GoToGachaScreen()
    {
        WindowManager.WindowInfo gachaScreenInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Gacha_Screen");
        WindowManager.WindowInfo salvageScreenInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "SalvageCars_Screen");
        WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
        Gacha.Gacha_Screen.InitInfo gachaInitInfo = new Gacha.Gacha_Screen.InitInfo();
        gachaInitInfo.defaultBoxName = _targetBox.Name;
        initInfo.data = gachaInitInfo;
        
        if(gachaScreenInfo != null)
        {
            WindowManager.Instance.Close(FastWindowLayer.Screen,"Gacha_Screen");
            WindowManager.Instance.CloseTop(FastWindowLayer.Screen);
            gachaScreenInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen", initInfo);
        
        }
        else
        {
            
            gachaScreenInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen", initInfo);
        }
        // The collections background and top-bar overlay are closed before leaving for the gacha
        // screen, and then this popup closes.
        WindowManager.Instance.Close(FastWindowLayer.Background, "CollectionsBackground");
        WindowManager.Instance.Close(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
        CloseWindow();
        
    }
    
    void GoToTradeUpScreen()
    {
        // Tells every open window to set up trade-up for this car's name; this popup does not open
        // a screen itself.
        WindowManager.Instance.BroadcastToWindows("set_tradeup",_metaData.name);
        CloseWindow();
    }
    /// <summary>
    /// HERO gets the gold frame and gold tile. PERF_HERO and PERFORMANCE get the normal frame with
    /// the brushed-metal tile. Every other type gets the plain dark frame with the tile hidden.
    /// Each branch also sets the quality label's colour.
    /// </summary>
    void SetupArtForCarType(CarDB.CAR_TYPE carType)
    {
        switch(carType)
        {
            case CarDB.CAR_TYPE.HERO:
                _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                // HERO hides the normal frame sprite's centre, while the other branches draw it
                // sliced.
                _normalFrameSprite.centerType = UISprite.AdvancedType.Invisible;
                _goldFrame.SetActive(true);
                _normalFrame.SetActive(false);
                _tile.spriteName = "gold_texture";
                _tile.gameObject.SetActive(true);
                _innerPanel.spriteName = "Gold_innerframe";
                _vehicleQualityLabel.color = new Color(0.0431372560560703f,0.843137264251709f,1f);
                break;
            case CarDB.CAR_TYPE.PERF_HERO:
            case CarDB.CAR_TYPE.PERFORMANCE:
                _normalFrameSprite.spriteName = "Card_BG_Stage_2";
                _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
                _goldFrame.SetActive(false);
                _normalFrame.SetActive(true);
                _tile.spriteName = "brushed_metal_tiled";
                _tile.gameObject.SetActive(true);
                _innerPanel.spriteName = "silver_innerframe";
                _vehicleQualityLabel.color = new Color(0.858823537826538f,1f,0f);
                break;
            case CarDB.CAR_TYPE.STOCK:
            case CarDB.CAR_TYPE.USED:
            case CarDB.CAR_TYPE.STORY:
            default:
                _normalFrameSprite.spriteName = "Card_BG_Stage_0";
                _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
                _goldFrame.SetActive(false);
                _normalFrame.SetActive(true);
                _tile.gameObject.SetActive(false);
                _innerPanel.spriteName = "UI_frame_dark_inner_shadow";
                _vehicleQualityLabel.color = new Color(0.533333361148834f,0.533333361148834f,0.533333361148834f);
                break;
        }
    }
}
