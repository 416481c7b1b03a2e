/*
 * Runs the screen that reveals the result of a gacha box pick and lets the player pick again or
 * move on. SetupWindow reads an InitInfo from the window's init data, wires the continue, retry
 * and skip clicks, and shows the price for another pick. The reveal then moves forward through
 * broadcast events handled in HandleBroadcastEvent: the 3D stage starts, the car's PI counts up
 * class by class, the car labels and any extra prizes appear, and a thumbnail is built before
 * CheckForNewSticker enables the buttons and RevealComplete sets _revealComplete. That flag gates
 * retry, back and continue. Retry goes through RequestBuyItem, then an optional purchase, then
 * DoSpin, which opens GachaRevealDrag_Screen and closes this window; continue goes back to
 * Gacha_Screen through Reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

namespace Gacha
{
    public class GachaReveal_Screen : Window
    {
        /// <summary>
        /// Data handed in through windowInfo.initData.data; SetupWindow reads it with an 'as' cast,
        /// and nearly every later method reads _initInfo.box or _initInfo.result, so the screen
        /// needs an InitInfo to work.
        /// </summary>
        public class InitInfo
        {
            public EB.Sparx.GachaBox box;
            public GachaPickResult result;
            /// <summary>
            /// CheckForNewSticker reads this flag; the collection banner only shows when it is true
            /// and a car name is known.
            /// </summary>
            public bool gotNewSticker = false;
        }

        public GameObject _boxItemPrefab;

        private int numBoxes = 3;
        private UIGrid _grid;
        private List<GameObject> _boxes = new List<GameObject>();
        private InitInfo _initInfo;
        private float _timer = 0;
        /// <summary>
        /// StartMatineeFlow adds a path here each time it loads a box texture, even if the load
        /// then fails; TeardownWindow releases every listed path back to the pool.
        /// </summary>
        private List<string> _texturesLoaded = new List<string>();

        private CarInfoBanner _carInfoBanner;
        private UITransition _transition;

        // Box price elements
        private GameObject _hardCurrencyCostContainer;
        private AlignUIElements _hardCurrencyAlign;
        private UILabel _hardCurrencyCostLabel;

        private GameObject _softCurrencyCostContainer;
        private AlignUIElements _softCurrencyAlign;
        private UILabel _softCurrencyCostLabel;

        private GameObject _tokenCostContainer;
        private AlignUIElements _tokenAlign;
        private UILabel _tokenCostLabel;
        private UITextureRef _tokenTexture;

        private GameObject _tokenCountContainer;

        /// <summary>
        /// Prefab for the 3D reveal stage. StartMatineeFlow instantiates it only while _fastStage
        /// is null; Reset, DoSpin and ClearMatineeStage stop and destroy it, then set _fastStage
        /// back to null.
        /// </summary>
        public GameObject MatineeStage;
        private GameObject _matineeInstance;
        private FastStage _fastStage;

        private AlignUIElements _infoWidgetAlign;
        /// <summary>
        /// Final PI, parsed in SetupWindow from the text already in PIValueLabel before that label
        /// is cleared. It is the end value for the Performance count-up and the value shown on
        /// skip; it stays 0 if parsing fails.
        /// </summary>
        private int _carPI;

        private SharedComponentButtonInputHandler _retryBtn;
        private SharedComponentButtonInputHandler _continueBtn;

        /// <summary>
        /// Set only by RevealComplete. Until then retry clicks, CanGoBack and OnBackClicked do
        /// nothing.
        /// </summary>
        private bool _revealComplete = false;
        /// <summary>
        /// Latest PI count-up animation, kept so SkipCountUpAnimation can end it at once.
        /// </summary>
        private AnimateText.TextAnimation _textAnim;

        /// <summary>
        /// Click target that skips the PI count-up; active only while AnimateCarInfo runs and
        /// hidden again when it or the skip finishes.
        /// </summary>
        private GameObject _skipHandler;

        /// <summary>
        /// Set in DoSpin's callback when the total owned sticker count grew during the pick, then
        /// passed on to the next screen. This screen's own banner reads _initInfo.gotNewSticker
        /// instead.
        /// </summary>
        private bool gotNewSticker = false;
        /// <summary>
        /// Set by CheckForNewSticker and handed to StickerScreen by OnCollectionsClicked; both stay
        /// null if no sticker was found.
        /// </summary>
        private RedeemerItem _targetSticker;
        private GameStoreItem _targetSet;

        /// <summary>
        /// Passed with MissionPointPosition to MissionPointHelper in RevealComplete.
        /// </summary>
        public float MissionPointDelay = 0;
        public Vector3 MissionPointPosition = new Vector3(0f, 105, 0);
        /// <summary>
        /// Car name with its prefix, set in SetupWindow; while it is empty CheckForNewSticker skips
        /// the collection banner.
        /// </summary>
        private string _carName = string.Empty;

        /// <summary>
        /// Hides the car info banner and the skip target at creation. SetupWindow later adds a
        /// click listener to the _skipHandler found here.
        /// </summary>
        private void Awake()
        {
            _revealComplete = false;
            GameObject infoBanner = EB.Util.GetObjectExactMatch(gameObject, "CarInfoBanner");
            if (infoBanner != null)
            {
                UIPanel panel = EB.Util.FindComponent<UIPanel>(infoBanner);
                // Near-zero alpha makes the banner panel almost invisible at start.
                panel.alpha = .01f;
            }
            _skipHandler = EB.Util.GetObjectExactMatch(gameObject, "SkipHandler");
            _skipHandler.SetActive(false);
        }

        #region Window Overrides

        protected override void SetupWindow()
        {
            _timer = 0;
            // Every later step reads _initInfo, so this line comes before any other setup.
            _initInfo = this.windowInfo.initData.data as InitInfo;

            _transition = EB.Util.FindComponent<UITransition>(gameObject);
            _transition.PlayTransitionByName("Setup", null, false);
            
            // Setup continue handler
            GameObject contBtn = EB.Util.GetObjectExactMatch(gameObject, "ContinueButton");
            if (contBtn != null)
            {
                _continueBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(contBtn);
                // The listener goes on the object that holds the BoxCollider, because NGUI sends
                // clicks to the collider's object and not the button root.
                GameObject contHndl = EB.Util.FindComponent<BoxCollider>(contBtn).gameObject;
                UIEventListener.Get(contHndl).onClick += (GameObject go) =>
                {
                    ContinueFlow();
                };
            }

            // Setup retry handler
            GameObject retryBtn = EB.Util.GetObjectExactMatch(gameObject, "RetryButton");
            if (retryBtn != null)
            {
                _retryBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(retryBtn);
                EB.Sparx.GachaBox box = _initInfo.box;
                int tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(box.Token);
                // A retry click listener is added only when the player holds tokens for this box
                // or the box is VisibleIfCantBuy; otherwise retry has no click handler. Even when
                // added, a click is ignored until _revealComplete.
                if (tokenCount > 0 || box.VisibleIfCantBuy == true)
                {
                    GameObject tapHndl = EB.Util.FindComponent<BoxCollider>(retryBtn).gameObject;
                    UIEventListener.Get(tapHndl).onClick += (GameObject go) =>
                    {
                        if (_revealComplete == true)
                            RequestBuyItem(_initInfo.box);
                    };
                }
            }

            _carInfoBanner = EB.Util.FindComponent<CarInfoBanner>(gameObject);

            // Each price container has children named "CostValueLabel" and "AlignCost" that
            // UpdateBoxPrice fills and realigns.
            _hardCurrencyCostContainer = EB.Util.GetObjectExactMatch(gameObject, "HardCurrencyCostContainer");
            _hardCurrencyCostLabel = EB.Util.FindComponentUnder<UILabel>(_hardCurrencyCostContainer, "CostValueLabel");
            _hardCurrencyAlign = EB.Util.FindComponentUnder<AlignUIElements>(_hardCurrencyCostContainer, "AlignCost");

            _softCurrencyCostContainer = EB.Util.GetObjectExactMatch(gameObject, "SoftCurrencyCostContainer");
            _softCurrencyCostLabel = EB.Util.FindComponentUnder<UILabel>(_softCurrencyCostContainer, "CostValueLabel");
            _softCurrencyAlign = EB.Util.FindComponentUnder<AlignUIElements>(_softCurrencyCostContainer, "AlignCost");

            _tokenCostContainer = EB.Util.GetObjectExactMatch(gameObject, "TokenCostContainer");
            _tokenCostLabel = EB.Util.FindComponentUnder<UILabel>(_tokenCostContainer, "CostValueLabel");
            _tokenAlign = EB.Util.FindComponentUnder<AlignUIElements>(_tokenCostContainer, "AlignCost");
            _tokenTexture = EB.Util.FindComponentUnder<UITextureRef>(_tokenCostContainer, "TokenTexture");
            _tokenCountContainer = EB.Util.GetObjectExactMatch(gameObject, "TokenCountBackground");

            GameObject widgetContainer = EB.Util.GetObjectExactMatch(gameObject, "InfoWidgetContainer");
            _infoWidgetAlign = EB.Util.FindComponent<AlignUIElements>(widgetContainer);

            // UpdateBoxPrice needs the containers found above and _retryBtn, so it runs after both
            // are looked up.
            UpdateBoxPrice();

            if (_carInfoBanner != null)
            {
                // An empty result logs an error and returns early, which also skips the
                // skip-handler wiring, EnableButtons(false) and the camera change below.
                if (_initInfo.result.Items.Count < 1)
                {
                    EB.Debug.LogError("No cars in the gacha result!!! Did you win one?");
                    return;
                }
                else
                {
                    string carName = Gacha.Util.GetCarNameFromResult(_initInfo.result);
                    string prefixedCarName = CarDB.AddCarNamePrefix(carName);
                    _carName = prefixedCarName;
                    _carInfoBanner.Init(prefixedCarName);

                    // The label's current text is taken as the final PI, then cleared so the
                    // count-up starts from a blank label; name and icon stay hidden until
                    // "show_car_labels".
                    UILabel piLabel = EB.Util.GetObjectExactMatch(gameObject, "PIValueLabel").GetComponent<UILabel>();
                    int.TryParse(piLabel.text, out _carPI);
                    piLabel.text = string.Empty;
                    _carInfoBanner.HideCarNameAndIcon();
                }
            }
            else
            {
                EB.Debug.LogError("info banner not found");
            }

            // Setup skip handler
            UIEventListener.Get(_skipHandler).onClick += (GameObject go) =>
            {
                SkipCountUpAnimation();
            };

            // Buttons stay disabled until CheckForNewSticker enables them; EnableButtons also
            // refreshes the price display.
            EnableButtons(false);
            // The UI camera clears depth only, so the 3D stage behind stays visible;
            // TeardownWindow sets SolidColor again.
            UICamera.mainCamera.clearFlags = CameraClearFlags.Depth;
        }

        /// <summary>
        /// When the player has an active car, a Yes/No popup asks whether to switch: index 0 makes
        /// the new car active and fires the keep-car event, and index 1 respawns the current car in
        /// the garage. Without an active car the new car becomes active with no prompt. Each of
        /// these paths ends in Reset.
        /// </summary>
        private void ContinueFlow()
        {
            //Determine what the player's current car is
            OwnedCarsManager.CarRecord currentCar = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
            if (currentCar != null) //If there is a current car
            {
                Generic_Popup.Open("ID_UI_GACHA_CONTINUE_TITLE", "ID_UI_GACHA_CONTINUE_DESC", true, new string[] { "ID_UI_YES", "ID_UI_NO" }, EB.SafeAction.Wrap(this, (int btnIdx) =>
                {
                    if (btnIdx == 0) //If the player wants to keep the new car
                    {
                        string newCarid = Util.GetCarIdFromResult(_initInfo.result);
                        if (!string.IsNullOrEmpty(newCarid))
                        {
                            Profile.Instance.SetActiveCarId(newCarid, false);
                        }
                        
                        EB.Sequence.Component.Activate(gameObject, "OnGachaRevealCompleteKeepCar", typeof(SequenceEvent_GameEvent));
                        Reset();

                    }
                    else if (btnIdx == 1) //If the player does not wish to keep the new car
                    {
                        string carId = Profile.Instance.ActiveCarId;
                        SequenceEvent_GenericGameEvent.GenericGameEventTarget target = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", carId);
                        EB.Sequence.Runtime.Event.Activate(gameObject, target, typeof(SequenceEvent_GenericGameEvent));
                        
                        Reset();
                    }
                        
                }));
            }
            else //If there is no current car
            {
                string newCarid = Util.GetCarIdFromResult(_initInfo.result);
                if (!string.IsNullOrEmpty(newCarid))
                {
                    Profile.Instance.SetActiveCarId(newCarid, false);
                }
                Reset();
            }
            
        }

        /// <summary>
        /// Moves BottomBar to a fixed y of -465, then waits one frame before the base class reveals
        /// the window and DoReveal starts.
        /// </summary>
        protected override void WindowReady()
        {
            GameObject toDestroy = EB.Util.GetObjectExactMatch(gameObject, "BottomBar");
            toDestroy.transform.localPosition = new Vector3(0, -465, 0);

            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
            {
                base.WindowReady(); // Base class fires sequencing events and reveals window
                StartCoroutine(DoReveal());
            }));
        }

        /// <summary>
        /// Turns off the mission point listener that RequestBuyItem may have enabled, returns each
        /// loaded box texture to the pool, and restores the camera clear flags changed in
        /// SetupWindow.
        /// </summary>
        protected override void TeardownWindow()
        {
            MissionPointHelper.Instance.SetMissionPointListener(false);
            // Unload the box textures
            foreach(string tex in _texturesLoaded)
                TexturePoolManager.Instance.ReleaseTexture(tex);

            UICamera.mainCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        /// <summary>
        /// Tears down the stage if one exists, showing a 0.1 second full-screen blocker, then fires
        /// the garage-start and finished sequence events and replaces this screen with
        /// Gacha_Screen.
        /// </summary>
        private void Reset()
        {
            if (_fastStage != null)
            {
                // Stop the matinee and release memory
                _fastStage.Stop();
                Destroy(_fastStage.gameObject);
                _fastStage = null;
                FullScreenBlocker.Show(.1f);
            }

            EB.Sequence.Component.Activate(gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));
            EB.Sequence.Component.Activate(gameObject, "GachaRevealState_Finished", typeof(SequenceEvent_GameEvent));
            WindowManager.Instance.Replace(FastWindowLayer.Screen, "Gacha_Screen");
        }
        #endregion

        /// <summary>
        /// Fires the gacha start event, waits one frame, then hides the "Container" object; from
        /// there the reveal goes on through the broadcast events in HandleBroadcastEvent.
        /// </summary>
        private IEnumerator DoReveal()
        {
            EB.Sequence.Component.Activate(gameObject, "OnFeGachaStart", typeof(SequenceEvent_GameEvent));

            yield return null;

            // Turn off my container
            GameObject container = EB.Util.GetObjectExactMatch(gameObject, "Container");
            NGUITools.SetActive(container, false);

        } // private IEnumerator DoReveal()

        /// <summary>
        /// Runs on "show_ui"; the PI count-up starts only after the ShowCarInfo transition reports
        /// that it has finished.
        /// </summary>
        private void DisplayUiElements()
        {
            _transition.PlayTransitionByName("ShowCarInfo", () =>
            {
                StartCoroutine(AnimateCarInfo());
            });
        }

        /// <summary>
        /// Shows the button panel; the buttons inside stay disabled until CheckForNewSticker calls
        /// EnableButtons(true).
        /// </summary>
        private void DisplayButtons()
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.FadeOnOff);

            _transition.PlayTransitionByName("ShowButtons", () =>
            {
                
            });
        }

        /// <summary>
        /// Runs on "take_screenshot". It adds a new CarThumbnailGenerator on each call and builds a
        /// thumbnail from the scene object "car_0"; the callback ignores the texture and goes on to
        /// CheckForNewSticker, so the buttons wait for the thumbnail to finish.
        /// </summary>
        private void TakeScreenshot()
        {
            string carId = Util.GetCarIdFromResult(_initInfo.result);
            var thumbGen = gameObject.AddComponent<CarThumbnailGenerator>();
            var carInst = GameObject.Find("car_0");
            thumbGen.BuildCustomCarThumbnailForActiveCar(carId, carInst,
                EB.SafeAction.Wrap(this, (Texture2D obj)=> {
                    CheckForNewSticker();
                }));
        }

        /// <summary>
        /// Both branches end with EnableButtons(true) and RevealComplete; in the sticker branch
        /// they run only after the ShowCollectionInfo transition completes, and the audio plays at
        /// that point too.
        /// </summary>
        private void CheckForNewSticker()
        {
            if (!string.IsNullOrEmpty(_carName) && _initInfo.gotNewSticker)
            {
                RedeemerItem sticker = StickerUtils.GetStickerFromName(_carName);
                if (sticker != null)
                {
                    List<GameStoreItem> sets = StickerUtils.GetStickerSetsContainingSticker(sticker);

                    // Puts the set nearest to completion first and breaks ties by the smaller set.
                    // Example: A at 80% and B at 50% gives A first; with both at 50%, A holding 10
                    // stickers and B 20 also gives A first.
                    sets.Sort((x, y) =>
                    {
                        StickerScreen.StickerSet sx = new StickerScreen.StickerSet(x);
                        StickerScreen.StickerSet sy = new StickerScreen.StickerSet(y);

                        // Want descending percentage, so put y first
                        int result = sy.PercentageComplete.CompareTo(sx.PercentageComplete);
                        if (result == 0)
                        {
                            // Now want ascending set qty, so put x first
                            result = sx.StickerQuantity.CompareTo(sy.StickerQuantity);
                        }
                        return result;
                    });

                    GameStoreItem containingSet = null;
                    if (sets.Count > 0)
                    {
                        containingSet = sets[0];
                    }

                    int numOwned = StickerUtils.GetOwnedStickers(containingSet).Count;
                    int numTotal = StickerUtils.GetStickers(containingSet).Count;

                    UILabel collectionTitle = EB.Util.FindComponent<UILabel>(gameObject, "CollectionLabel");
                    if (collectionTitle != null)
                    {
                        collectionTitle.text = containingSet.Title;
                    }

                    UILabel collectionProgression = EB.Util.FindComponent<UILabel>(gameObject, "ProgressionLabel");
                    if (collectionProgression != null)
                    {
                        collectionProgression.text = numOwned + "/" + numTotal;
                    }

                    UILabel updateType = EB.Util.FindComponent<UILabel>(gameObject, "UpdateTypeLabel");
                    if (updateType != null)
                    {
                        // Owning every sticker in the chosen set shows the completed-set text;
                        // otherwise the new-sticker text. Both values are localization keys.
                        if (numOwned == numTotal)
                        {
                            updateType.text = "ID_UI_COLLECTIONS_BANNER_COMPLETED_SET";
                        }
                        else
                        {
                            updateType.text = "ID_UI_COLLECTIONS_BANNER_NEW_STICKER";
                        }
                    }
                    _targetSticker = sticker;
                    _targetSet = containingSet;
                }
                
                // This transition also plays when the sticker lookup returned null; in that case
                // the labels keep their earlier text.
                _transition.PlayTransitionByName("ShowCollectionInfo", () => 
                {
                    UIAudioManager.Instance.PlayAudio("ff7_ui_garage_tune_salvage_parts_perfect", AudioEmitter.PlayMode.FadeOnOff);

                    EnableButtons(true);

                    RevealComplete();
                });
            }
            else
            {
                EnableButtons(true);
                RevealComplete();
            }
        }

        /// <summary>
        /// Plays a named transition and keeps yielding each frame until its completion callback
        /// clears the wait flag. Looping audio is stopped once the transition ends; one-shot audio
        /// is left to finish on its own.
        /// </summary>
        private IEnumerator PlayTransition(UITransition trans,string name, string audio, bool isLoopingAudio=false)
        {
            if (!string.IsNullOrEmpty(audio))
            {
                UIAudioManager.Instance.PlayAudio(audio, isLoopingAudio ? AudioEmitter.PlayMode.Looping : AudioEmitter.PlayMode.FadeOnOff);
            }
            bool wait = true;
            trans.PlayTransitionByName(name, EB.SafeAction.Wrap(this, () =>
            {
                wait = false;
            }));

            while (wait)
                yield return null;

            if (!string.IsNullOrEmpty(audio) && isLoopingAudio)
            {
                UIAudioManager.Instance.StopAudio(audio);
            }
        }

        /// <summary>
        /// Counts the label from start to end as an integer over the given duration, with the
        /// ticker sound looping. It yields each frame until the animation's callback fires, then
        /// stops the ticker. _textAnim is stored so a skip can end it early.
        /// </summary>
        private IEnumerator PlayNumericAnim(UILabel target, float duration, int start, int end, string audioTicker)
        {
            if (!string.IsNullOrEmpty(audioTicker))
            {
                UIAudioManager.Instance.PlayAudio(audioTicker, AudioEmitter.PlayMode.Looping);
            }

            bool wait = true;
            _textAnim = AnimateText.Do(target, start, end, null, null, AnimateText.Formatting.Int, duration, 0, EB.SafeAction.Wrap(this, (UILabel label) =>
            {
                wait = false;
            }));

            while (wait == true)
                yield return null;

            if (!string.IsNullOrEmpty(audioTicker))
            {
                UIAudioManager.Instance.StopAudio(audioTicker);
            }
        }

        /// <summary>
        /// Walks the car classes in enum order, counting the PI up through each class until it
        /// reaches the base car's PI, then adds a step for Performance or Hero quality. At the end
        /// it hides the skip target and continues the paused stage one frame later.
        /// </summary>
        private IEnumerator AnimateCarInfo()
        {
            _skipHandler.SetActive(true);
            string carId = Util.GetCarIdFromResult(_initInfo.result);
            OwnedCarsManager.CarRecord record = OwnedCarsManager.Instance.GetCar(carId);
            // Stops when the picked car has no owned record or no recipe.
            if (record == null || record.recipe == null)
                yield break;
            CarDB.CAR_CLASS carClass = record.recipe.CarClass;
            UILabel piLabel = EB.Util.GetObjectExactMatch(gameObject, "PIValueLabel").GetComponent<UILabel>();
            int oldValue = 0;
            CarDB.CarMetaData cmd = CarDB.GetCarMetaData(record.recipe.hash);
            if (cmd != null)
            {
                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData staticData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(cmd.name);
                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality carQuality = staticData.carQuality;

                //We need to use the base car to determine car class and stuff
                CarDB.CarMetaData baseCmd = CarDB.GetCarMetaData(cmd.baseCarHash);
                staticData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(baseCmd.name);
                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality baseCarQuality = staticData.carQuality;
                int stockPI = baseCmd.pi;

                GameObject infoBanner = EB.Util.GetObjectExactMatch(gameObject, "CarInfoBanner");
                UITransition trans = EB.Util.FindComponent<UITransition>(infoBanner);

                //We're going to animate each level up as a class reveal
                foreach (CarDB.CAR_CLASS cc in System.Enum.GetValues(typeof(CarDB.CAR_CLASS)))
                {
                    // Example with class cutoffs 100 and 200 and a stock PI of 150: the first pass
                    // counts 0 to 100 over the full class time; the second counts 100 to 150, half
                    // of its 100-wide range, over half the time, then stops because 150 equals
                    // stockPI.
                    int newValue = Mathf.Min(stockPI, Tuning.Instance.GetPICutOffForCarClass(cc));
                    string carClassName = CarDB.GetCarClassName(cc);
                    string transitionName = carClassName + "-IN";
                    UITransition.Transition currentTransition = trans.GetTransition(transitionName);
                    // The floor of 1 prevents a division by zero when a cutoff is not above the
                    // previous value.
                    float levelPIRange = Mathf.Max(Tuning.Instance.GetPICutOffForCarClass(cc) - oldValue, 1);
                    float progressToCutoff = ((float)(newValue - oldValue)) / levelPIRange;
                    // With progress forced to 1, the last class always takes its full configured
                    // time, even when the count stops short of the cutoff.
                    if (cc == CarDB.CAR_CLASS.SIX)
                    {
                        //Last class always shows the full range.  PI can go higher than tuning values
                        progressToCutoff = 1;
                    }
                    float duration = UITuning.Instance.GetGachaCarPiAnimationTimePerClass(cc) * progressToCutoff;
                    yield return StartCoroutine(PlayTransition(trans, transitionName, ("ff7_ui_gacha_class_reveal_" + carClassName).ToLower()));
                    yield return StartCoroutine(PlayNumericAnim(piLabel, duration, oldValue, newValue, "ff7_ui_gacha_pi_ticker"));
                    // New starting point is old ending point
                    oldValue = newValue;

                    if (newValue == stockPI)
                    {
                        break; //No need to animate through the rest we have all we need
                    }
                }
                // Performance cars count on from the base car's PI to the final PI read from the
                // label in SetupWindow.
                if (carQuality == PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality.Performance)
                {
                    yield return StartCoroutine(PlayTransition(trans, "PERFORMANCE-IN", "ff7_ui_gacha_quality_reveal_performance"));
                    float duration = UITuning.Instance.GachaQualityAnimationTimePerformance;
                    yield return StartCoroutine(PlayNumericAnim(piLabel, duration, stockPI, _carPI, "ff7_ui_gacha_pi_ticker"));
                }
                else if (carQuality == PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality.Hero)
                {
                    float duration = UITuning.Instance.GachaQualityAnimationTimePerformance;
                    yield return StartCoroutine(PlayTransition(trans, "PERFORMANCE-IN", "ff7_ui_gacha_quality_reveal_performance"));
                    yield return new WaitForSeconds(duration);
                    yield return StartCoroutine(PlayTransition(trans, "HERO-IN", "ff7_ui_gacha_quality_reveal_hero"));
                }

            }
            _skipHandler.SetActive(false);
            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
            {
                ContinueMatinee();
            }));
            yield break;
        }

        /// <summary>
        /// Plays mission points at the configured position and delay, fires GachaRevealUIComplete,
        /// and sets the flag that lets retry, back and continue act.
        /// </summary>
        private void RevealComplete()
        {
            MissionPointHelper.Instance.SetParams(MissionPointPosition, MissionPointDelay, this.gameObject);
            MissionPointHelper.Instance.PlayMissionPoints();

            EB.Sequence.Component.Activate(gameObject, "GachaRevealUIComplete", typeof(SequenceEvent_GameEvent));
            _revealComplete = true;
        }

        /// <summary>
        /// Chooses which price to show for another pick. Held tokens show a cost of 1 with the
        /// token image and count. Otherwise a negative hard-currency cost means there is no hard
        /// price and the soft cost is tried; if both are negative, both are hidden and retry is
        /// disabled. Because EnableButtons calls this last, the rules here override its setting:
        /// with hc = -1 and sc = -1, EnableButtons(true) still leaves retry disabled.
        /// </summary>
        private void UpdateBoxPrice()
        {
            
            int tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(_initInfo.box.Token);
            if (tokenCount > 0)
            {
                string imagePath = _initInfo.box.TokenImage;
                _tokenCostContainer.SetActive(true);
                _hardCurrencyCostContainer.SetActive(false);
                _softCurrencyCostContainer.SetActive(false);
                _tokenCostLabel.text = "1";
                _tokenTexture.baseTexturePath = imagePath;
                _tokenAlign.Reposition();
                _tokenCountContainer.SetActive(true);
                EB.UIUtils.SetLabelContents(_tokenCountContainer, "TokenCountLabel", tokenCount);
            }
            else
            {
                _tokenCostContainer.SetActive(false);
                _tokenCountContainer.SetActive(false);
                int hc = Gacha.Util.GetHcCost(_initInfo.box);
                if (hc < 0)
                {
                    int sc = Gacha.Util.GetScCost(_initInfo.box);
                    if (sc >= 0)
                    {
                        _hardCurrencyCostContainer.SetActive(false);
                        // Soft and hard prices are shown only when the box is VisibleIfCantBuy.
                        _softCurrencyCostContainer.SetActive(_initInfo.box.VisibleIfCantBuy);
                        _softCurrencyCostLabel.text = sc.ToString();
                        _softCurrencyAlign.Reposition();
                    }
                    else
                    {
                        _hardCurrencyCostContainer.SetActive(false);
                        _softCurrencyCostContainer.SetActive(false);
                        _retryBtn.SetEnabled(false);
                    }
                }
                else
                {
                    _softCurrencyCostContainer.SetActive(false);
                    _hardCurrencyCostContainer.SetActive(_initInfo.box.VisibleIfCantBuy);
                    _hardCurrencyCostLabel.text = hc.ToString();
                    _hardCurrencyAlign.Reposition();
                    _retryBtn.SetEnabled(_initInfo.box.VisibleIfCantBuy);
                }
            }
        }

        /// <summary>
        /// Turns on the mission point listener, then either spins straight away with a held token
        /// or buys a token first. A hard-currency price goes through the sufficient-funds check,
        /// where COMPLETED buys and SENT_TO_STORE opens the currency store, and any other result
        /// does nothing. A soft-currency price is checked here against the local "sc" balance. When
        /// neither price is above 0, an error is logged.
        /// </summary>
        private void RequestBuyItem(EB.Sparx.GachaBox gachaBox)
        {
            
            MissionPointHelper.Instance.SetMissionPointListener(true);

            int tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(gachaBox.Token);
            // Do we have a token to spin?
            if (tokenCount > 0)
            {
                // The blocker stays up until DoSpin removes it after the server replies.
                BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);
                // Yes, spin !!
                StartCoroutine(DoSpin(gachaBox));
            }
            else // No, then they need to buy one
            {
                int hc = Gacha.Util.GetHcCost(gachaBox);
                int sc = Gacha.Util.GetScCost(gachaBox);
                if (hc > 0)
                {
                    CurrencyUIUtils.RunSufficientFundsChecks(hc, 0, 0, EB.SafeAction.Wrap(this, (CurrencyUIUtils.SufficientFundsCheckResults result) =>
                    {

                        switch (result)
                        {
                            case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                                DoPurchase(gachaBox);
                                break;

                            case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                                WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
                                break;
                        }
                    }));
                }
                else if (sc > 0)
                {
                    long sc2 = EB.Sparx.Hub.Instance.ResourcesManager.GetAmount("sc");
                    if (sc2 >= sc)
                    {
                        DoPurchase(gachaBox);
                    }
                    else
                    {
                        WindowManager.Instance.ShowError("ID_ERROR_NSF");
                    }
                }
                else
                {
                    EB.Debug.LogError("Tried to buy a gacha box with no price: " + gachaBox.Name);
                }
            }
        }

        /// <summary>
        /// Raises the server blocker, finds the store item named by the box's Token, and buys with
        /// the first valid pricing. On success the blocker is removed later by OnTokenPurchased or
        /// DoSpin; it is removed here when the item is missing.
        /// </summary>
        private void DoPurchase(EB.Sparx.GachaBox gachaBox)
        {
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);

            EB.Sparx.GameStoreItem purchaseItem = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(gachaBox.Token);

            if (purchaseItem != null)
            {
                EB.Debug.Log("purchase gs item " + gachaBox.Token);

                // Try to purchase
                foreach (EB.Sparx.GameStorePricing pricing in purchaseItem.Pricings)
                {
                    if (pricing.IsValid)
                    {
                        EB.Sparx.GameStoreBuyOrder buyOrder = new EB.Sparx.GameStoreBuyOrder(pricing);

                        EB.Sparx.Hub.Instance.GameStoreManager.BuyItem(buyOrder, EB.SafeAction.Wrap<string, List<EB.Sparx.RedeemerItem>>(this, (error, redeemers) =>
                        {
                            OnTokenPurchased(error, redeemers, gachaBox);
                        }));
                        break; // we already found a valid purchase, there should only be 1 pricing, so stop checking
                    }
                }
            }
            else
            {
                EB.Debug.LogError("no Game Store item " + gachaBox.Token);
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
            }
        } // private void DoPurchase()

        /// <summary>
        /// On an error, shows the localized message and drops the blocker. Otherwise it starts the
        /// spin at the first redeemer of Type "gs". An empty list logs one error, then falls
        /// through to the not-found case, which also drops the blocker.
        /// </summary>
        private void OnTokenPurchased(string err, List<EB.Sparx.RedeemerItem> redeemers, EB.Sparx.GachaBox gachaBox)
        {
            if (!string.IsNullOrEmpty(err))
            {
                EB.Debug.LogError(err);

                WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(err));
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
                return;
            }

            if (redeemers.Count == 0)
            {
                EB.Debug.LogError("No redeemers in purchase");
            }

            bool tokenFound = false;

            foreach (EB.Sparx.RedeemerItem redeemer in redeemers)
            {
                if (redeemer.Type == "gs")
                {
                    tokenFound = true;
                    StartCoroutine(DoSpin(gachaBox));
                    break;
                }
            }

            if (!tokenFound)
            {
                EB.Debug.LogError("Error: no gacha token found in redeemers. What did we just buy???");
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
            }
        }

        /// <summary>
        /// Takes the owned-car and sticker counts before the pick, then asks the server for one
        /// pick from the box and yields each frame until the callback arrives. On success it tears
        /// down the stage, waits until the new car appears in OwnedCarsManager, opens
        /// GachaRevealDrag_Screen with the new result and closes this window. On failure it shows
        /// the error. The server blocker is removed in both cases.
        /// </summary>
        private IEnumerator DoSpin(EB.Sparx.GachaBox gachaBox)
        {
            int ownedCarsBeforePick = OwnedCarsManager.Instance.OwnedCars.Count;
            bool blockForServerResponse = true;
            string gachaError = string.Empty;
            EB.Sparx.GachaPickResult gachaResult = null;
            int previousStickerCount = StickerUtils.GetTotalOwnedStickers();

            EB.Sparx.Hub hub = EB.Sparx.Hub.Instance;
            hub.GachaManager.PickFromBox(gachaBox, "token", 1, EB.SafeAction.Wrap<string, EB.Sparx.GachaPickResult>(WindowManager.Instance, delegate(string error, EB.Sparx.GachaPickResult result)
            {
                gachaResult = result;
                gachaError = error;
                blockForServerResponse = false;
                // Any rise in the total owned sticker count during the pick marks a new sticker
                // for the next screen.
                if (StickerUtils.GetTotalOwnedStickers() > previousStickerCount)
                {
                    gotNewSticker = true;
                }
            }));

            while (blockForServerResponse == true)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(gachaError) && gachaResult != null)
            {
                EB.Sequence.Component.Activate(gameObject, "OnGachaComplete", typeof(SequenceEvent_GameEvent));
                
                // Stop the matinee and release memory
                if (_fastStage != null)
                {
                    _fastStage.Stop();
                    Destroy(_fastStage.gameObject);
                    _fastStage = null;
                    FullScreenBlocker.Show(.1f);
                }

                EB.Debug.Log(gachaResult.ToString());
                foreach (RedeemerItem reward in gachaResult.Items)
                {
                    EB.Debug.Log("Reward: " + reward.Data);
                }

                // Need to take into account minijob fast windows!
                while (OwnedCarsManager.Instance.OwnedCars.Count <= ownedCarsBeforePick)
                {
                    EB.Debug.Log("Waiting for cars ...");
                    yield return null;
                }
                EB.Debug.Log("OwnedCarsManager > " + OwnedCarsManager.Instance.OwnedCars.Count);
                foreach (OwnedCarsManager.CarRecord car in OwnedCarsManager.Instance.OwnedCars)
                {
                    EB.Debug.Log("> " + car.recipe.Name);
                }

                GachaRevealDrag_Screen.InitInfo initInfo = new GachaRevealDrag_Screen.InitInfo();
                initInfo.box = gachaBox;
                initInfo.result = gachaResult;
                initInfo.gotNewSticker = this.gotNewSticker;
                WindowManager.WindowInitInfo winInit = new WindowManager.WindowInitInfo();
                winInit.data = initInfo;
                winInit.sourceName = "GachaReveal_Screen";

                //We don't need the delayed mission points to effect the next screen
                MissionPointHelper.Instance.SetMissionPointListener(false);
                WindowManager.WindowInfo revealWindowInfo = WindowManager.Instance.Open(FastWindowLayer.Background, "GachaRevealDrag_Screen", winInit, EB.SafeAction.Wrap(this, (WindowManager.WindowInfo obj) => {
                }));
                // The next screen is opened on the Background layer before this window closes.
                base.CloseWindow();
            }
            else
            {
                ShowServerError(gachaError);
            }

            BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);

        }

        /// <summary>
        /// Shows the error dialog; its callback closes this window.
        /// </summary>
        void ShowServerError(string gachaError)
        {
            windowManager.ShowError(gachaError, EB.SafeAction.Wrap(this, (WindowManager.WindowInfo ignored) =>
            {
                CloseWindow();
            }));
        }

        /// <summary>
        /// Handles the broadcast events that move the reveal forward. "show_ui" starts the car info
        /// and pauses the stage, which AnimateCarInfo or a skip later continues. "show_car_labels"
        /// shows the name and icon for the picked car's quality and realigns the info widgets one
        /// frame after the banner callback. "show_ui_buttons" first shows any non-car prizes in a
        /// popup and runs DisplayButtons from the callback given to that popup's Open.
        /// </summary>
        public override void HandleBroadcastEvent(string eventName, System.Object parameter)
        {
            if (eventName == "show_ui")
            {
                DisplayUiElements();

                if (_fastStage != null)
                    _fastStage.Pause();
            }
            else if (eventName == "show_car_labels")
            {
                string carId = Gacha.Util.GetCarIdFromResult(_initInfo.result);

                OwnedCarsManager.CarRecord record = OwnedCarsManager.Instance.GetCar(carId);
                CarDB.CarMetaData cmd = CarDB.GetCarMetaData(record.recipe.hash);

                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData staticData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(cmd.name);
                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality carQuality = staticData.carQuality;
                _carInfoBanner.ShowCarNameAndIcon(carQuality, EB.SafeAction.Wrap(this, () =>
                {
                    EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
                    {
                        _infoWidgetAlign.Reposition();
                    }));
                }));
            }
            else if (eventName == "show_ui_buttons")
            {
                List<EB.Sparx.RedeemerItem> rewards = Gacha.Util.GetNonCarPrizes(_initInfo.result);
                if (rewards.Count == 0)
                {
                    DisplayButtons();
                }
                else
                {
                    WindowManager.WindowInitInfo winInit = new WindowManager.WindowInitInfo();
                    List<List<EB.Sparx.RedeemerItem>> prizes = new List<List<EB.Sparx.RedeemerItem>>();
                    prizes.Add(rewards);
                    SecondaryReward_Popup.InitInfo initInfo = new SecondaryReward_Popup.InitInfo(prizes, SecondaryReward_Popup.RewardType.Gacha);
                    winInit.data = initInfo;
                    WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", winInit, EB.SafeAction.Wrap(this, (WindowManager.WindowInfo info) =>
                    {
                        DisplayButtons();
                    }));
                }
            }
            else if (eventName == "take_screenshot")
            {
                TakeScreenshot();
            }
            else if (eventName == "OnGachaToggleRigidBodyGravity")
            {
                StartMatineeFlow();
            }
            else if (eventName == "ClearMatineeStage")
            {
                ClearMatineeStage();
            }
        }

        /// <summary>
        /// Back is allowed only after the reveal has completed.
        /// </summary>
        public override bool CanGoBack()
        {
            return _revealComplete;
        }

        /// <summary>
        /// Back behaves like the continue button once the reveal is complete.
        /// </summary>
        public override void OnBackClicked()
        {
            if (_revealComplete == true)
            {
                ContinueFlow();
            }
        }

        /// <summary>
        /// Creates the stage once and keeps the prefab's name, because Unity's Instantiate adds
        /// "(Clone)" to it. It then loads the box texture whose path ends with "_" and the current
        /// resolution name in upper case. Once the load returns, the stage plays even if the
        /// texture failed to load.
        /// </summary>
        private void StartMatineeFlow()
        {
            if (_fastStage == null)
            {
                _matineeInstance = Instantiate(MatineeStage) as GameObject;
                _matineeInstance.name = MatineeStage.name;
                _fastStage = _matineeInstance.GetComponent<FastStage>();
            }

            UIResolutionManager.Resolution resolution = UIResolutionManager.Instance.CurrentResolution;
            string path = Gacha.Util.GetGachaContainerTexturePath(_initInfo.box, "_" + resolution.ToString().ToUpper());
            _texturesLoaded.Add(path);
            TexturePoolManager.Instance.LoadTexture(path, this, EB.SafeAction.Wrap(this, (Texture2D tex) =>
            {
                if (tex != null)
                {
                    GameObject boxObject = EB.Util.GetObjectExactMatch(_matineeInstance, "Box");
                    // Renderer.material gives this renderer its own material instance, so the
                    // texture change stays on this box.
                    Material mat = boxObject.GetComponent<Renderer>().material;
                    mat.mainTexture = tex;
                }
                else
                {
                    EB.Debug.LogError("Unable to load texture " + path);
                }

                // Ready broadcast, stage playback and the dark paint event all wait for the
                // texture callback.
                WindowManager.Instance.BroadcastToWindows("GachaRevealReady");
                _fastStage.Play(true);
                EB.Sequence.Component.Activate(gameObject, "GachaPaintSwapToDark", typeof(SequenceEvent_GameEvent));
            }));
        }

        /// <summary>
        /// Resumes the stage that "show_ui" paused; it does nothing when no stage exists.
        /// </summary>
        private void ContinueMatinee()
        {
            if (_fastStage != null)
            {
                _fastStage.Continue();
            }
        }

        private float CalculateAnimationDuration(int oldValue, int newValue)
        {
            return 1.0f;
        }

        private string GetContainerTexture(int rank)
        {
            return "Bundles/UITextures/Gacha/" + rank;
        }

        /// <summary>
        /// Sets both buttons, then UpdateBoxPrice may disable retry again according to the box
        /// price.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            _retryBtn.SetEnabled(enable);
            _continueBtn.SetEnabled(enable);
            UpdateBoxPrice();
        }

        /// <summary>
        /// StopAllCoroutines ends AnimateCarInfo and the transition and count coroutines it started
        /// on this behaviour. The label then jumps to the final PI, and the class transition jumps
        /// to its end. For Performance or Hero cars the matching quality transition plays; for any
        /// other quality t still holds the class transition, which is played. Finally the skip
        /// target is hidden and the stage continues one frame later.
        /// </summary>
        private void SkipCountUpAnimation()
        {
            StopAllCoroutines();

            if (_textAnim != null)
            {
                _textAnim.End();
            }

            EB.UIUtils.SetLabelContents(gameObject, "PIValueLabel", _carPI);

            string carId = Util.GetCarIdFromResult(_initInfo.result);
            OwnedCarsManager.CarRecord record = OwnedCarsManager.Instance.GetCar(carId);

            if (record != null)
            {
                CarDB.CarMetaData cmd = CarDB.GetCarMetaData(record.recipe.hash);

                if (cmd != null)
                {
                    EB.UIUtils.SetLabelContents(gameObject, "UpgradesMaxLabel", cmd.MaxNumUpgrades);
                }

                CarDB.CAR_CLASS carClass = record.recipe.CarClass;
                GameObject infoBanner = EB.Util.GetObjectExactMatch(gameObject, "CarInfoBanner");
                UITransition trans = EB.Util.FindComponent<UITransition>(infoBanner);
                string carClassName = CarDB.GetCarClassName(carClass);
                string transitionName = carClassName + "-IN";
                UITransition.Transition t = trans.GetTransition(transitionName);
                if (t != null)
                {
                    t.JumpToEnd(false);
                }

                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData staticData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(cmd.name);
                PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality carQuality = staticData.carQuality;
                if (carQuality == PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality.Performance)
                {
                    t = trans.GetTransition("PERFORMANCE-IN");
                }
                else if (carQuality == PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality.Hero)
                {
                    t = trans.GetTransition("HERO-IN");
                }
                t.Play();
            }
            _skipHandler.SetActive(false);
            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
            {
                ContinueMatinee();
            }));
        }

        /// <summary>
        /// Respawns the current car in the garage and clears the stage. It then closes every screen
        /// and queues Gacha_Screen followed by StickerScreen, which is opened on the sticker and
        /// set found by CheckForNewSticker.
        /// </summary>
        public void OnCollectionsClicked()
        {
            string carId = Profile.Instance.ActiveCarId;
            SequenceEvent_GenericGameEvent.GenericGameEventTarget target = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", carId);
            EB.Sequence.Runtime.Event.Activate(gameObject, target, typeof(SequenceEvent_GenericGameEvent));

            ClearMatineeStage();

            StickerScreen.InitInfo stickerInfo = new StickerScreen.InitInfo();
            stickerInfo.targetSticker = this._targetSticker;
            stickerInfo.targetSet = this._targetSet;
            WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
            initInfo.data = stickerInfo;
            initInfo.sourceName = "GachaReveal_Screen";

            WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
            WindowManager.Instance.AddDeferredScreen("Gacha_Screen");
            WindowManager.Instance.AddDeferredScreen("StickerScreen", initInfo);
            WindowManager.Instance.OpenDeferredScreens(() => {});
        }

        /// <summary>
        /// Does the same as Reset's stage teardown and sequence events, but with no blocker and no
        /// screen change.
        /// </summary>
        public void ClearMatineeStage()
        {
            if (_fastStage != null)
            {
                _fastStage.Stop();
                Destroy(_fastStage.gameObject);
                _fastStage = null;
            }

            EB.Sequence.Component.Activate(gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));
            EB.Sequence.Component.Activate(gameObject, "GachaRevealState_Finished", typeof(SequenceEvent_GameEvent));
        }

    } // GachaReveal_Screen
} // namespace
