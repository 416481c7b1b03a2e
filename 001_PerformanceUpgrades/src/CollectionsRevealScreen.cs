/*
 * Reveals one or more new cars in turn, then closes back either to the collections screens or to
 * the garage. SetupWindow reads the InitInfo and starts the first car through SetupNextCar, which
 * fires a GarageRespawnCar sequence event. Broadcast events then drive the rest of the reveal: the
 * respawn-complete event starts the gacha sequence, the gravity event starts the matinee stage,
 * show_ui and show_car_labels fill in the car banner, and take_screenshot shows sticker progress
 * and enables Continue. Continue leads to Reset, which either loops to the next car or, once
 * _carIndex has passed every id, leaves according to CloseContext. On the last car, if the
 * profile's active car is owned, a keep-car popup comes first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;
using System.Linq;
using PerformanceUpgrades;

public class CollectionsRevealScreen : Window
{
    /// <summary>
    /// Window init data, cast from windowInfo.initData.data in SetupWindow. CarIds are revealed in
    /// list order. targetCarName and gotNewSticker together decide whether CheckForNewSticker shows
    /// sticker progress.
    /// </summary>
    public class InitInfo
    {
        public List<string> CarIds = new List<string>();
        public bool HideFaderOnStart = false;
        public CloseContext CloseContext = CloseContext.ReturnToCollections;
        public string targetCarName = string.Empty;
        public bool gotNewSticker = false;
    }

    /// <summary>
    /// Read by Reset only after every car has been revealed. ReturnToCollections closes straight
    /// back to the collections windows, while ReturnToGarage fades to black and reopens the main
    /// menu and garage.
    /// </summary>
    public enum CloseContext
    {
        ReturnToCollections,
        ReturnToGarage,
    }

    /// <summary>
    /// Id of the car currently on show. SetupNextCar sets it, and the banner code and the keep-car
    /// popup read it.
    /// </summary>
    private string _activeCarId = string.Empty;
    private InitInfo _initInfo;
    public GameObject MatineeStage;
    private GameObject _matineeInstance;
    private FastStage _fastStage;
    private CarInfoBanner _carInfoBanner;
    private UITransition _transition;
    private AlignUIElements _infoWidgetAlign;
    private SharedComponentButtonInputHandler _continueBtn;
    /// <summary>
    /// Gates CanGoBack. It is cleared when a car starts and set once the sticker step has finished
    /// for that car.
    /// </summary>
    private bool _revealComplete = false;
    /// <summary>
    /// Index of the next car to reveal, not the current one, because SetupNextCar increments it
    /// after reading. With two CarIds it is 1 during the first reveal and 2 during the second,
    /// which is when Reset and the Continue handler treat the run as finished.
    /// </summary>
    private int _carIndex = 0;
    /// <summary>
    /// Starts from InitInfo and is forced true for every car after the first, so StartMatineeFlow
    /// hides the blocker that Reset shows between cars.
    /// </summary>
    private bool _hideFaderOnStart = false;
    private RedeemerItem _targetSticker;
    private GameStoreItem _targetSet;

    /// <summary>
    /// Set on the garage close path so that broadcast events arriving while the fade runs are
    /// ignored instead of restarting reveal steps.
    /// </summary>
    private bool _ignoreAllBroadcastEvents = false;

    /// <summary>
    /// Runs before SetupWindow, so the banner panel is already at near-zero alpha when the first
    /// car is set up. Unlike the lookups in SetupWindow, this one tolerates the banner being
    /// absent.
    /// </summary>
    private void Awake()
    {
        var carInfoBannerObj = Util.GetObjectExactMatch(gameObject, "CarInfoBanner");
        if (carInfoBannerObj != null)
        {
            var bannerPanel = Util.FindComponent<UIPanel>(carInfoBannerObj);
            bannerPanel.alpha = 0.01f;
        }
    }

    protected override void SetupWindow()
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
        // Grab our initInfo.
        _initInfo = (windowInfo.initData.data as InitInfo);

        _transition = Util.FindComponent<UITransition>(gameObject);
        // The Setup transition puts the widgets into their pre-reveal state. Reset replays it for
        // each later car.
        _transition.PlayTransitionByName("Setup", () => { ;});

        // Grab the widgets.
        _carInfoBanner = Util.FindComponent<CarInfoBanner>(gameObject);
        
        var infoWidgetContainer = Util.GetObjectExactMatch(gameObject, "InfoWidgetContainer");
        _infoWidgetAlign = Util.FindComponent<AlignUIElements>(infoWidgetContainer);

        // Determine if we want to hide the faders.
        _hideFaderOnStart = _initInfo.HideFaderOnStart;

        // Set up the first car.
        SetupNextCar();

        // Set up the continue button.
        var continueBtnObj = Util.GetObjectExactMatch(gameObject, "ContinueButton");
        if (continueBtnObj != null)
        {
            _continueBtn = Util.FindComponent<SharedComponentButtonInputHandler>(continueBtnObj);
            // Continue stays disabled until CheckForNewSticker has finished for the current car.
            _continueBtn.SetEnabled(false);

            // The click listener goes on the collider's object, which may differ from the button
            // object itself.
            var continueHitBox = Util.FindComponent<BoxCollider>(continueBtnObj).gameObject;

            // After the last car, and only when the profile's active car is owned, asks whether to
            // keep the new car. Otherwise, whether more cars are left or no active car is owned,
            // it goes straight to Reset.
            UIEventListener.Get(continueHitBox).onClick += (go) =>
            {
                // When we have run for all of the cars, save it down.
                string savedCarId = string.Empty;
                // save the result of show post-game progress
                if(_carIndex >= _initInfo.CarIds.Count && OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId) != null)
                {
                    Generic_Popup.Open("ID_UI_GACHA_CONTINUE_TITLE", "ID_UI_GACHA_CONTINUE_DESC", true, new string[] { "ID_UI_YES", "ID_UI_NO" }, SafeAction.Wrap<int>(this, (btnIdx) =>
                    {
                        // Yes: makes the revealed car the active one and fires the keep-car event
                        // before Reset closes out.
                        if (btnIdx == 0)
                        {
                            savedCarId = _activeCarId;
                            if (!string.IsNullOrEmpty(savedCarId))
                            {
                                Profile.Instance.SetActiveCarId(savedCarId, true);
                            }

                            EB.Sequence.Component.Activate(gameObject, "OnGachaRevealCompleteKeepCar", typeof(SequenceEvent_GameEvent));
                            Reset();
                        }
                        else if (btnIdx == 1)
                        {
                            // No: keeps the existing active car and respawns it before Reset
                            // closes out.
                            savedCarId = Profile.Instance.ActiveCarId;
                            SequenceEvent_GenericGameEvent.GenericGameEventTarget gamecamParams = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", savedCarId);
                            EB.Sequence.Runtime.Event.Activate(gameObject, gamecamParams, typeof(SequenceEvent_GenericGameEvent));
                            Reset();
                        }
                    }));
                }
                else
                {
                    Reset();
                }
            };
        }
    }

    /// <summary>
    /// Either starts the next car behind a 0.1 second full-screen blocker or, after the last car,
    /// leaves by CloseContext. It does nothing when no init data was set.
    /// </summary>
    private void Reset()
    {
        if (_initInfo != null)
        {
            if (_carIndex < _initInfo.CarIds.Count)
            {
                // Run for another car.
                FullScreenBlocker.Show(0.1f, BlockingUiAction.Wrap(this, FastBlockerFlag.GachaSpawnCar, () => // Resume the fader act of blocking input
                {
                    // The blocker shown here stays up until StartMatineeFlow hides it for the new
                    // car.
                    _hideFaderOnStart = true;
                    if (_transition != null)
                    {
                        _transition.PlayTransitionByName("Setup");
                    }

                    if (_continueBtn != null)
                    {
                        _continueBtn.SetEnabled(false);
                    }

                    SetupNextCar();
                }));
            }
            else
            {
                switch (_initInfo.CloseContext)
                {
                    case CloseContext.ReturnToCollections:
                        // Destroys the stage before handing back to the collections windows.
                        ClearMatineeStage();

                        bool isInStack;
                        bool isCarSelectOnTheStack;

                        isInStack = windowManager.IsInStack(FastWindowLayer.Background, "CollectionsBackground");
                        isCarSelectOnTheStack = WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "CarSelect_Screen");

                        // Opens the collections background only if neither it nor the car select
                        // screen is already stacked, so it is not opened twice.
                        if(!isInStack && !isCarSelectOnTheStack)
                        {
                            WindowManager.Instance.Open(FastWindowLayer.Background, "CollectionsBackground");
                        }

                        ResetTopBar(false);

                        WindowManager.Instance.Close(FastWindowLayer.Screen, "CollectionsPerformanceListScreen");
                        FullScreenBlocker.Show(0.1f);
                        CloseWindow();
                        break;
                    case CloseContext.ReturnToGarage:
                        _ignoreAllBroadcastEvents = true;
                        ResetTopBar(false);
                        DoCloseAnim();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Fades to black, then, behind the blocker, queues and opens the main menu and garage screens
    /// and restores the top bar and game camera. GoToGarage closes this window once the garage is
    /// up.
    /// </summary>
    private void DoCloseAnim()
    {
        FullScreenBlocker.SetColor(Color.black);

        FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
        {
            ClearMatineeStage();

            EB.Sequence.Component.Activate((GameObject)null, "OnGachaComplete", typeof(SequenceEvent_GameEvent));
            WindowManager.Instance.AddDeferredScreen("MainMenu_Screen");
            WindowManager.Instance.AddDeferredScreen("Garage_Screen");
            WindowManager.Instance.OpenDeferredScreens();

            StartCoroutine(GoToGarage());
            WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
            FastUtils.ActivateGameCamera(true);
        }));
    }

    /// <summary>
    /// Checks once per frame until the garage screen's state reaches Opened. Only then does it fire
    /// the garage start event and close this window.
    /// </summary>
    private IEnumerator GoToGarage()
    {
        ClearMatineeStage();
        WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Garage_Screen");
        while (windowInfo == null || windowInfo.state != WindowManager.WindowInfo.State.Opened)
        {
            yield return null;
        }

        EB.Sequence.Component.Activate(gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));
        CloseWindow();
    }

    /// <summary>
    /// Dispatches sequence broadcasts by name and ignores any name not listed.
    /// </summary>
    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        if (_ignoreAllBroadcastEvents)
        {
            return;
        }

        if (eventName == "show_ui")
        {
            DisplayUiElements();
        }
        else if (eventName == "GarageRespawnCarComplete")
        {
            // Fired once the respawned car is in place, and starts the reveal sequence for it.
            EB.Sequence.Component.Activate(gameObject, "OnFeGachaStart", typeof(SequenceEvent_GameEvent));
            Gacha.Util.ToggleCarLensflare(false);
        }
        else if (eventName == "show_car_labels")
        {
            string activeCarId = _activeCarId;
            OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(activeCarId);
            CarDB.CarMetaData metadata = CarDB.GetCarMetaData(carRecord.recipe.hash);
            
            // First get our static data.
            var staticData = PerformanceUpgradeManager.Instance.GetStaticCarData(metadata.name);
            var carQuality = staticData.carQuality;
            
            // The name and icon animate first. A frame after that callback, the info row is
            // realigned and ShowCarInfo plays.
            _carInfoBanner.ShowCarNameAndIcon(carQuality, SafeAction.Wrap(this, ()=>
            {
                Coroutines.NextFrame(SafeAction.Wrap(this, ()=>
                {
                    _infoWidgetAlign.Reposition();
                    _transition.PlayTransitionByName("ShowCarInfo", () => {;});
                }));
            }));
        }
        else if(eventName == "take_screenshot")
        {
            CheckForNewSticker();
        }
        else if (eventName == "OnGachaToggleRigidBodyGravity")
        {
            StartMatineeFlow();
        }
    }

    /// <summary>
    /// When gotNewSticker is set and targetCarName is non-empty, shows progress for the
    /// best-matching sticker set and enables Continue when ShowCollectionInfo ends. Otherwise it
    /// enables Continue at once.
    /// </summary>
    private void CheckForNewSticker()
    {
        string carName = _initInfo.targetCarName;

        if (!string.IsNullOrEmpty(carName) && _initInfo.gotNewSticker)
        {
            var sticker = StickerUtils.GetStickerFromName(carName);
            if (sticker != null)
            {
                List<GameStoreItem> stickers = StickerUtils.GetStickerSetsContainingSticker(sticker);
                // For sets at 80% with 10 stickers, 80% with 6 and 50% with 4, the resulting order
                // is the 80%/6 set, then the 80%/10 set, then the 50% set.
                stickers.Sort(
                    delegate(GameStoreItem x, GameStoreItem y)
                    {
                            // Each comparison builds two StickerSet wrappers to read their
                            // percentage and quantity.
                            StickerScreen.StickerSet a = new StickerScreen.StickerSet(x);
                            StickerScreen.StickerSet b = new StickerScreen.StickerSet(y);

                            int n = b.PercentageComplete.CompareTo(a.PercentageComplete);
                            if (n == 0)
                                n = a.StickerQuantity.CompareTo(b.StickerQuantity);
                            return n;
                    }
                );
                // sort so that the most complete set is at position 0, if multiple sets are tied, choose the one with the least sticker quantity.
                GameStoreItem set = null;
                if(stickers.Count > 0)
                   set = stickers[0];

                // If no set contains the sticker, set stays null here and the counts stay at zero.
                int seenStickers = set != null ? StickerUtils.GetOwnedStickers(set).Count : 0; 
                int maxStickers = set != null ? StickerUtils.GetStickers(set).Count : 0;

                var collectionLabel = Util.FindComponent<UILabel>(gameObject, "CollectionLabel");
                if (collectionLabel != null && set != null)
                {
                    collectionLabel.text = set.Title;
                }

                var progressionLabel = Util.FindComponent<UILabel>(gameObject, "ProgressionLabel");
                if (progressionLabel != null)
                {
                    // With no containing set this shows 0/0.
                    progressionLabel.text = seenStickers + "/" + maxStickers;
                }

                var revealType = Util.FindComponent<UILabel>(gameObject, "UpdateTypeLabel");
                if (revealType != null)
                {
                    // A full set, for example 12/12, shows the completed-set text. Requiring a set
                    // keeps 0/0 from counting as complete.
                    if (set != null && seenStickers == maxStickers)
                    {
                        revealType.text = "ID_UI_COLLECTIONS_BANNER_COMPLETED_SET";
                    }
                    else
                    {
                        revealType.text = "ID_UI_COLLECTIONS_BANNER_NEW_STICKER";
                    }
                }

                // Kept for OnCollectionsClicked, which opens the sticker screen focused on this
                // sticker and set.
                _targetSticker = sticker;
                _targetSet = set;
            }

            // Plays even when the sticker lookup returned null, so Continue is still enabled when
            // this transition ends.
            _transition.PlayTransitionByName("ShowCollectionInfo", () => 
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_garage_tune_salvage_parts_perfect");

            _revealComplete = true;
            _continueBtn.SetEnabled(true);
            });
        }
        else
        {
            _revealComplete = true;
            _continueBtn.SetEnabled(true);
        }
    }

    /// <summary>
    /// Instantiates the matinee prefab on first use and replays the same stage for later cars.
    /// ClearMatineeStage nulls _fastStage, so the next call builds a new one.
    /// </summary>
    private void StartMatineeFlow()
    {
        FastUtils.ActivateGameCamera(true);

        // Hides the blocker Reset left up between cars, or the initial one when HideFaderOnStart
        // was requested.
        if (_initInfo != null && _hideFaderOnStart)
        {
            FullScreenBlocker.Hide(0.1f);
        }

        if (_fastStage == null)
        {
            _matineeInstance = Instantiate(MatineeStage) as GameObject;
            // Keeps the prefab's name in place of the "(Clone)" suffix that Instantiate adds.
            _matineeInstance.name = MatineeStage.name;

            _fastStage = _matineeInstance.GetComponent<FastStage>();
        }
            _fastStage.Play(true);

        EB.Sequence.Component.Activate(gameObject, "GachaPaintSwapToDark", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// Snaps the banner's transitions to their final frames. It first applies RESET-ALL, then the
    /// class-specific IN state, then the PERFORMANCE or HERO badge if the car has that quality.
    /// </summary>
    private void DisplayUiElements()
    {
        OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(_activeCarId);
        if (carRecord != null)
        {
            CarDB.CAR_CLASS carClass = carRecord.recipe.CarClass;
            CarDB.CarMetaData metadata = CarDB.GetCarMetaData(carRecord.recipe.hash);

            _carInfoBanner.Init(metadata.name);

            var carInfoBanner = Util.GetObjectExactMatch(gameObject, "CarInfoBanner");
            var uiTransition = Util.FindComponent<UITransition>(carInfoBanner);
        
            // Get the name of the car class to pass in on to our transition.
            string carClassName = CarDB.GetCarClassName(carClass);
            // The state name is the car class name followed by "-IN", looked up on the banner's
            // UITransition.
            string state = carClassName + "-IN";
            var transitionIn = uiTransition.GetTransition(state);
            var transitionInReset = uiTransition.GetTransition("RESET-ALL");

            if (transitionInReset != null)
            {
                // Reset is jumped to its start before the class transition is jumped to its end,
                // so the class state is the one left showing.
                transitionInReset.JumpToStart();
            }

            transitionIn.JumpToEnd(false);


            // get the car icon in there too
            PerformanceUpgradeManager.StaticCarData staticData = PerformanceUpgradeManager.Instance.GetStaticCarData(metadata.name);
            var carQuality = staticData.carQuality;
            if (carQuality == PerformanceUpgradeManager.StaticCarData.CarQuality.Performance)
            {
                var perfF = uiTransition.GetTransition("PERFORMANCE-IN");
                perfF.JumpToEnd(false);
            }
            else if (carQuality == PerformanceUpgradeManager.StaticCarData.CarQuality.Hero)
            {
                var heroF = uiTransition.GetTransition("HERO-IN");
                heroF.JumpToEnd(false);
            }
        }
    }

    /// <summary>
    /// Back navigation is refused until the current car's reveal is complete.
    /// </summary>
    public override bool CanGoBack()
    {
        return _revealComplete && base.CanGoBack();
    }

    /// <summary>
    /// Overridden with an empty body, so back presses do nothing here.
    /// </summary>
    public override void OnBackClicked()
    {

    }

    /// <summary>
    /// Does nothing when no stage exists, so each close path can call it regardless of state.
    /// </summary>
    private void ClearMatineeStage()
    {
        if (_fastStage != null)
        {
            _fastStage.Stop();
            Destroy(_fastStage.gameObject);
            _fastStage = null;
        }
    }

    /// <summary>
    /// Takes the id at _carIndex, advances the index and fires GarageRespawnCar for that car. Once
    /// the index passes the end it does nothing, leaving _activeCarId on the last car.
    /// </summary>
    private void SetupNextCar()
    {
          // Set up the current car.
            if (_initInfo.CarIds != null)
            {
                if (_initInfo.CarIds.Count > 0 && _carIndex < _initInfo.CarIds.Count)
                {
                    _revealComplete = false;
                    _activeCarId = _initInfo.CarIds[_carIndex];
                    ++_carIndex;

                    var evt = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", _activeCarId);
            EB.Sequence.Runtime.Event.Activate(gameObject, evt, typeof(SequenceEvent_GenericGameEvent));
                }
            }
    }

    #region button events
    
    /// <summary>
    /// Behind a black blocker, closes every screen except this one, respawns the profile's active
    /// car and queues the gacha and sticker screens. The sticker screen receives the sticker and
    /// set remembered by CheckForNewSticker.
    /// </summary>
    public void OnCollectionsClicked()
    {
        ClearMatineeStage();
        FullScreenBlocker.SetColor(Color.black);
        FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
        {
            ResetTopBar(true);  
            
            // open the sticker screen
            StickerScreen.InitInfo info = new StickerScreen.InitInfo();
            info.targetSticker = _targetSticker;
            info.targetSet = _targetSet;

            WindowManager.WindowInitInfo stickerScreenInitData = new WindowManager.WindowInitInfo();
            stickerScreenInitData.data = info;
            stickerScreenInitData.sourceName = "CollectionsRevealScreen";
            EB.Sequence.Component.Activate((GameObject)null, "OnGachaComplete", typeof(SequenceEvent_GameEvent));
            
            List<WindowManager.WindowInfo> allCloses = WindowManager.Instance.GetStack(FastWindowLayer.Screen);
            // The other windows are copied into a separate stack first, so the closing loop does
            // not walk the list returned by GetStack.
            EB.Collections.Stack<WindowManager.WindowInfo> closeStack = new EB.Collections.Stack<WindowManager.WindowInfo>();
            foreach(WindowManager.WindowInfo w in allCloses)
            {
                if(w.name != "CollectionsRevealScreen")
                    closeStack.Add(w);
            }

            foreach(WindowManager.WindowInfo w in closeStack)
            {
                WindowManager.Instance.Close(FastWindowLayer.Screen, w.name);
            }

            string activeCarId = string.Empty;
            // Respawns the profile's active car, not the car that was just revealed.
            activeCarId = Profile.Instance.ActiveCarId;
            SequenceEvent_GenericGameEvent.GenericGameEventTarget evt = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", activeCarId);
            EB.Sequence.Runtime.Event.Activate(gameObject, evt, typeof(SequenceEvent_GenericGameEvent));
            WindowManager.Instance.AddDeferredScreen("Gacha_Screen");
            WindowManager.Instance.AddDeferredScreen("StickerScreen", stickerScreenInitData);
            WindowManager.Instance.OpenDeferredScreens(() => { });
        }));
    }
        
    #endregion
    #region TopBar states
    /// <summary>
    /// Re-shows the collections top bar overlay if it is stacked and, when setToCollections is
    /// true, broadcasts set_collections to all windows. It does nothing when the overlay is not
    /// stacked.
    /// </summary>
    private void ResetTopBar(bool setToCollections = false)
    {
        if(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "CollectionsTopBarOverlay"))
        {           
            NGUITools.SetActive(WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "CollectionsTopBarOverlay").screenObject, true);
            
            if(setToCollections)
                WindowManager.Instance.BroadcastToWindows("set_collections", null);

        }
    }
    #endregion

}
