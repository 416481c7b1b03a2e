/*
 * Presents one upgrade category of a car as a card. SetData fills labels, frames, class colors,
 * the part texture, progress pips and next-stage indicators, and then remembers the data and
 * display state. The manager events wired in Awake re-run CheckUpgradeInProgress and SetData for
 * this car, unless ignoreDataUpdates is set. SetSelected plays select or unselect transitions; in
 * the swap case it hands off to a second part set through SetSwapPart. Four animation flags decide
 * whether the owning panel's widgets are marked static. Pips are regenerated only when the
 * displayed progress values change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using EB;
namespace PerformanceUpgrades
{
    public class UpgradePart : MonoBehaviour
    {
        public enum UpgradePartState
        {
            Default = 0,        // as defined
            ShowNextLevel,      // override to show next level placement instead of current
            DefaultWithInventoryCheck // like default, but swap with next stage part and barrel action when an inventory item is available
        }   

        /// <summary>
        /// Raised by OnClick after the button sound plays; while null, clicks play no sound and do
        /// nothing.
        /// </summary>
        [NonSerialized]
        public EB.Action partClicked;

        [NonSerialized]
        public UpgradePartData displayedData;

        [NonSerialized]
        public CarUpgradeState carUpgradeState;

        /// <summary>
        /// Kept by SetData so that OnUpgradeStateUpdate can re-apply new data in the same display
        /// mode.
        /// </summary>
        [NonSerialized]
        public UpgradePart.UpgradePartState upgradePartState = UpgradePart.UpgradePartState.Default;

        public UIPanel mainPanel;

        /// <summary>
        /// When true, manager events neither refresh the data nor change the in-progress indicator;
        /// direct SetData calls still apply.
        /// </summary>
        public bool ignoreDataUpdates = false;

        GameObject upgradeInProgressIndicator;
        GameObject _nextStageArrow;
        GameObject _recommendedBanner;

        UITextureRef partTexture;
        UITransition animation;
        UIWidget[] _progressWidgets;
        UpgradePart _swapUpgradePart;

        /// <summary>
        /// The last pip values drawn, starting at -1 so that the first SetData regenerates pips
        /// unless all three new values are also -1.
        /// </summary>
        private int displayLastProgress = -1;
        private int displayLastMinProgress = -1;
        private int displayLastMaxProgress = -1;
        /// <summary>
        /// True from the start of pip generation until one frame after the pips are set; meanwhile
        /// isDisplayReady is false and SetSelected skips its own panel update.
        /// </summary>
        private bool panelUpdateInProgress = false;
        
        public bool isDisplayReady
        {
            get { return (!panelUpdateInProgress && partTexture.textureLoaded); }
        }

        bool _animatingExternal = false;
        bool _animatingSelection = false;
        bool _animatingUpgradeInProgress = false;
        bool _nextStageArrowActive = false;
        bool _isSelected = false;

        /// <summary>
        /// Each flag setter recomputes the panel's static state through CheckPanelWidgets, so the
        /// fields should be changed only through these properties.
        /// </summary>
        bool animatingExternal
        {
            get { return _animatingExternal; }
            set
            {
                _animatingExternal = value;
                CheckPanelWidgets();
            }
        }

        bool animatingSelection
        {
            get { return _animatingSelection; }
            set
            {
                _animatingSelection = value;
                CheckPanelWidgets();
            }
        }

        bool animatingUpgradeInProgress
        {
            get { return _animatingUpgradeInProgress; }
            set
            {
                _animatingUpgradeInProgress = value;
                CheckPanelWidgets();
            }
        }

        bool nextStageArrowActive
        {
            get { return _nextStageArrowActive; }
            set
            {
                _nextStageArrowActive = value;
                CheckPanelWidgets();
            }
        }

        /// <summary>
        /// The panel's widgets are marked static only when no animation is running and the
        /// next-stage arrow is off; any one of those flags keeps the widgets dynamic.
        /// </summary>
        void CheckPanelWidgets()
        {
            bool isDynamic = animatingExternal || animatingSelection || animatingUpgradeInProgress || nextStageArrowActive;
            if (mainPanel != null)
            {
                mainPanel.widgetsAreStatic = !isDynamic;
            }
        }

        /// <summary>
        /// Requests a single-frame panel update now and again on the next frame.
        /// </summary>
        public void RefreshDisplay()
        {
            mainPanel.singleFrameUpdate = true;

            Coroutines.NextFrame(SafeAction.Wrap(this,
                () =>
                {
                    mainPanel.singleFrameUpdate = true;
                }));
        }

        /// <summary>
        /// SetUpgradeInProgress(false) runs before _progressWidgets is assigned, which works
        /// because the false branch only pauses IN. The manager subscriptions are made only if the
        /// manager instance exists at Awake.
        /// </summary>
        void Awake()
        {
            mainPanel = gameObject.FindComponentUpwards<UIPanel>();
            partTexture = gameObject.FindComponentUnder<UITextureRef>("PartTex");
            upgradeInProgressIndicator = gameObject.GetObjectExactMatch("PartUpgradeInProgressIndicator");
            _nextStageArrow = gameObject.GetObjectExactMatch("NextStageArrow");
            animation = GetComponent<UITransition>();
            _recommendedBanner = gameObject.GetObjectExactMatch("RecommendedBanner");
            SetUpgradeInProgress(false);
            _progressWidgets = upgradeInProgressIndicator.FindAllComponents<UIWidget>();

            if (PerformanceUpgradeManager.Instance != null)
            {
                PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += CheckUpgradeInProgress;
                PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate += OnUpgradeStateUpdate;

            }
        }

        /// <summary>
        /// Removes the same two handlers that Awake added.
        /// </summary>
        void OnDestroy()
        {
            if (PerformanceUpgradeManager.Instance != null)
            {
                PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= CheckUpgradeInProgress;
                PerformanceUpgradeManager.Instance.OnUpgradeStateUpdate -= OnUpgradeStateUpdate;
            }
        }

        /// <summary>
        /// Every progress widget starts from alpha 0 at the beginning of each IN loop.
        /// </summary>
        void ResetProgressWidgetAlphas()
        {
            foreach (UIWidget widget in _progressWidgets)
            {
                widget.alpha = 0;
            }
        }
        
        public void AlterPanelDepth(int delta)
        {
            if (mainPanel != null)
            {
                mainPanel.depth += delta;
            }
        }

        /// <summary>
        /// If animName has no transition, nothing plays, and the callback is not invoked; otherwise
        /// animatingExternal stays true until the transition completes.
        /// </summary>
        public void PlayAnimation(string animName, EB.Action callback)
        {
            UITransition.Transition transition = animation.GetTransition(animName);

            if(transition != null)
            {
                animatingExternal = true;
                transition .Play(SafeAction.Wrap(this,
                    () =>
                    {
                        animatingExternal = false;
                        if(callback != null)
                        {
                            callback();
                        }
                    }));
            }
        }

        void StopAnimation(string animName)
        {
            UITransition.Transition transition = animation.GetTransition(animName);

            if(transition != null)
            {
                animatingExternal = false;
                transition.Pause();
            }
        }

        /// <summary>
        /// Branches on the displayed data. If a next stage exists without an inventory item, the
        /// NO_NEXT_STAGE transitions play. If a next stage exists with an item and the part is at
        /// the next stage, a two-step swap runs with _swapUpgradePart, which must already be set
        /// through SetSwapPart. Otherwise the plain SELECT or UNSELECT transition plays.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            _isSelected = isSelected;
            animatingSelection = true;
            if (displayedData.NextStageExists && !displayedData.HasInventoryItemForNextStage)
            {
                // Pauses the opposite transition first, so that a quick reselect does not leave
                // both running.
                UITransition.Transition transition = animation.GetTransition(isSelected ? "UNSELECT_NO_NEXT_STAGE" : "SELECT_NO_NEXT_STAGE");
                if (transition != null)
                {
                    transition.Pause();
                }
                animation.PlayTransitionByName(isSelected ? "SELECT_NO_NEXT_STAGE" : "UNSELECT_NO_NEXT_STAGE", SafeAction.Wrap(this,
                    () =>
                    {
                        animatingSelection = false;
                    }));
            }
            else if (displayedData.NextStageExists && displayedData.HasInventoryItemForNextStage && displayedData.AtNextStage)
            {
				if(isSelected)
				{
	                // A UI-animation busy blocker is held across both swap steps and removed in
	                // the completion callback of the swap part's SELECT_SWAP_PT2.
	                BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation, null);
	                animation.PlayTransitionByName("SELECT_SWAP_PT1", SafeAction.Wrap(this,
	                    () =>
	                    {
	                        _swapUpgradePart.gameObject.SetActive(true);
	                        // The swap part is configured to show the next level, and its panel
	                        // alpha is zeroed so that its own transition can reveal it.
	                        _swapUpgradePart.SetData(carUpgradeState, displayedData, UpgradePartState.ShowNextLevel);
	                        _swapUpgradePart.mainPanel.alpha = 0;

	                        // support sliding view
	                        Transform swapAnchorTransform = _swapUpgradePart.transform.parent;
	                        Vector3 position = swapAnchorTransform.localPosition;
	                        // Aligning the swap anchor's x with this part's parent keeps the swap
	                        // part over this card when the view has slid.
	                        position.x = transform.parent.localPosition.x;
	                        swapAnchorTransform.localPosition = position;

	                        _swapUpgradePart.gameObject.SetActive(true);
	                        _swapUpgradePart.PlayAnimation("SELECT_SWAP_PT2", SafeAction.Wrap(this, () => {BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation, null); }));
	                    }));
	            }
	            else
	            {
	                // Reverses the swap: PT1 on this part is paused, the swap part plays
	                // UNSELECT_SWAP_PT1, and then it is hidden while this part plays
	                // UNSELECT_SWAP_PT2, whose completion removes the blocker.
	                BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation, null);
	                animation.GetTransition("SELECT_SWAP_PT1").Pause();
	                _swapUpgradePart.gameObject.SetActive(true);
	                _swapUpgradePart.PlayAnimation("UNSELECT_SWAP_PT1", SafeAction.Wrap(this,
	                    () =>
	                    {
	                        _swapUpgradePart.gameObject.SetActive(false);
	                        animation.PlayTransitionByName("UNSELECT_SWAP_PT2", SafeAction.Wrap(this, () => {BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation, null); }));
	                    }));
	            }
	        }
            else
            {
                animation.PlayTransitionByName(isSelected ? "SELECT" : "UNSELECT", SafeAction.Wrap(this,
                    () =>
                    {
                        animatingSelection = false;
                    }));
            }

            // While pips are being generated, that path requests its own panel update a frame
            // later.
            if (!panelUpdateInProgress)
            {
                mainPanel.singleFrameUpdate = true;
            }
        }

        /// <summary>
        /// True shows the indicator and starts the looping IN transition; false hides it and pauses
        /// IN. The flag is updated last, so the panel's static state reflects the new setting.
        /// </summary>
        public void SetUpgradeInProgress(bool inProgress)
        {
            upgradeInProgressIndicator.SetActive(inProgress);
            if (inProgress)
            {
                LoopAnim();
            }
            else
            {
                animation.GetTransition("IN").Pause();
            }
            animatingUpgradeInProgress = inProgress;
        }

        public void SetRecommended(bool isRecommended)
        {
            _recommendedBanner.SetActive(isRecommended);

            RefreshDisplay();
        }

        /// <summary>
        /// Links the part used for the swap branch of SetSelected and for the hide-and-reselect
        /// step at the end of SetData.
        /// </summary>
        public void SetSwapPart(UpgradePart swapPart)
        {
            _swapUpgradePart = swapPart;
        }

        /// <summary>
        /// Assigns the state of the car's given category to this part.
        /// </summary>
        /// <param name="data">Category data to assign</param>
        /// <param name="state">Update state for displaying</param>
        public void SetData(CarUpgradeState carUpgradeState, UpgradePartData data, UpgradePartState state)
        {
            // With null data or a null car state, the call changes nothing.
            if (data == null || carUpgradeState == null)
            {
                return;
            }

            // Compares the old data with the new: new progress at the next stage, or a stage
            // change while the old data was at the next stage, later hides the swap part and
            // replays SetSelected with the new data.
            bool shouldSwapForNextStage = false;
            bool shouldSwapCategoryType = false;
            if(displayedData != null)
            {
                if (displayedData.CurrentProgress != data.CurrentProgress && data.AtNextStage)
                {
                    shouldSwapForNextStage = true;
                }

                if (displayedData.CurrentStage != data.CurrentStage && displayedData.AtNextStage)
                {
                    shouldSwapCategoryType = true;
                }
            }

            this.carUpgradeState = carUpgradeState;
            upgradePartState = state;
            displayedData = data;

            // This has to follow the assignments above, because it reads displayedData.
            CheckUpgradeInProgress();

            // Localization keys are built from the category name; a category named X gives
            // "ID_UI_UPGRADE_CATEGORY_X_PART" and "ID_UI_UPGRADE_CATEGORY_X_DESC".
            gameObject.SetLabelContents("UpgradeNameLabel", "ID_UI_UPGRADE_CATEGORY_" + data.Category, true);
            gameObject.SetLabelContents("PartNameLabel", "ID_UI_UPGRADE_CATEGORY_" + data.Category + "_PART", true);
            gameObject.SetLabelContents("PartDescriptionLabel", "ID_UI_UPGRADE_CATEGORY_" + data.Category + "_DESC", true);

            int displayStage = 0;
            int displayCurrentProgress = 0;
            int displayMinProgress = 0;
            int displayMaxProgress = data.MaxLevels;

            // Default modes show the current stage, progress and cost. ShowNextLevel shows stage +
            // 1 with NextPerformanceCost and uses MaxProgress as the lowest pip value, so with
            // MaxProgress 5 and CurrentProgress 5 every pip is off.
            if(state == UpgradePartState.Default || state == UpgradePartState.DefaultWithInventoryCheck)
            {
                displayStage = data.CurrentStage;
                displayCurrentProgress = data.CurrentProgress;
                displayMinProgress = data.MinProgress;
                gameObject.SetLabelContents("UpgradePointsLabel", String.Format("{0}{1}", FastUtils.ToCharacter(FastUtils.FastSpecialCharacters.UPGRADE), data.PerformanceCost), true);
            }
            else if(state == UpgradePartState.ShowNextLevel)
            {
                displayStage = data.CurrentStage + 1;
                displayCurrentProgress = data.CurrentProgress;
                displayMinProgress = data.MaxProgress;
                gameObject.SetLabelContents("UpgradePointsLabel", String.Format("{0}{1}", FastUtils.ToCharacter(FastUtils.FastSpecialCharacters.UPGRADE), data.NextPerformanceCost), true);
            }

            // Stage 0 is shown as stock: the stock label, an empty stage number and the stock
            // frame.
            if (displayStage == 0)
            {
                gameObject.SetLabelContents("StageLabel", "ID_UI_PERF_STOCK", true);
                gameObject.SetLabelContents("StageProgressLabel", string.Empty, true);
                GameObject container = gameObject.GetObjectExactMatch("StockFrame");
                if (container != null)
                {
                    container.SetActive(true);
                }
            }
            else
            {
                gameObject.SetLabelContents("StageLabel", "ID_UI_PERF_STAGE", true);
                gameObject.SetLabelContents("StageProgressLabel", displayStage, true);
            }

            string carGuid = carUpgradeState.CarId;

            // The class name, class colors, background sprite and tile visibility change only when
            // the car and its recipe are found; without them the frames and placement widgets are
            // tinted white.
            OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(carGuid);
            if (car != null && car.recipe != null)
            {
                string className = CarDB.GetCarClassName(car.recipe.CarClass);
                gameObject.SetLabelContents("ClassNameLabel", className, true);
            }

            // make the placement UI nicer.
            Color classColor = Color.white;
            GameObject RandomPlacementContainer = gameObject.GetObjectExactMatch("RandomPlacement");
            UIWidget[] randomPlacementWidgets = RandomPlacementContainer.FindAllComponents<UIWidget>();
            if(car != null && car.recipe != null)
            {
                classColor = UITuning.Instance.GetCarClassColor(car.recipe.CarClass);
            }
            foreach (UIWidget widget in randomPlacementWidgets)
            {
                widget.color = classColor;
            }

            GameObject StockFrameContainer = gameObject.GetObjectExactMatch("StockFrame");
            GameObject FrameContainer = gameObject.GetObjectExactMatch("Frame");
            UIWidget widthFrameWidget = FrameContainer.FindComponent<UIWidget>();

            widthFrameWidget.color = classColor;
            if(displayStage == 0)
            {
                FrameContainer.SetActive(false);
                StockFrameContainer.SetActive(true);
            }
            else
            {
                FrameContainer.SetActive(true);
                StockFrameContainer.SetActive(false);
            }

            GameObject curContainer = gameObject.GetObjectExactMatch("Background");
            UISprite bgSprite = curContainer.FindComponent<UISprite>();
            if (car != null && car.recipe != null)
            {
                bgSprite.spriteName = UITuning.Instance.GetCarClassSpriteName(car.recipe.CarClass);
            }

            // The texture alpha is reset only when the path changes, so refreshing the same stage
            // keeps the loaded texture visible.
            string newTexturePath = GetTexturePath(displayedData.Category, displayStage);
            if (partTexture.baseTexturePath != newTexturePath)
            {
                partTexture.baseTexturePath = newTexturePath;

                // hide it again so it'll fade in when it loads.
                partTexture.alpha = 0.0f;
            }

            GameObject TileContainer = gameObject.GetObjectExactMatch("Tile");
            if (TileContainer != null && car != null && car.recipe != null)
            {
                TileContainer.SetActive(UITuning.Instance.GetShowsTileByClass(car.recipe.CarClass));
            }
            
            GameObject curButton = gameObject.FindComponent<BoxCollider>().gameObject;
            // Assigning onClick, rather than adding to it, keeps repeated SetData calls from
            // stacking click handlers.
            UIEventListener.Get(curButton).onClick = (GameObject go) => 
            {
                OnClick();
            };

            GameObject nextStageContainer = gameObject.GetObjectExactMatch("NextStageIndicator");
            if (state == UpgradePartState.Default || state == UpgradePartState.DefaultWithInventoryCheck)
            {
                bool isCompletedAndExists = false;
                bool hasInventoryItemAndFull = false;
                // Default shows the indicator when CanProgressToNextStage is true.
                // DefaultWithInventoryCheck shows it when an inventory item exists, or when a next
                // stage exists and progress equals MaxProgress. The background sprite is recolored
                // only in the first of these cases.
                if (state == UpgradePartState.Default)
                {
                    isCompletedAndExists = data.CanProgressToNextStage;
                }
                else if (state == UpgradePartState.DefaultWithInventoryCheck)
                {
                    isCompletedAndExists = data.HasInventoryItemForNextStage;
                    hasInventoryItemAndFull = data.NextStageExists && data.CurrentProgress == data.MaxProgress;
                }
                nextStageContainer.SetActive(isCompletedAndExists || hasInventoryItemAndFull);
                if (isCompletedAndExists)
                {
                    GameObject nextStageBg = nextStageContainer.GetObjectExactMatch("NextStageBg");
                    UISprite stageButtonSprite = nextStageBg.FindComponent<UISprite>();
                    if (car != null && car.recipe != null)
                    {
                        stageButtonSprite.spriteName = UITuning.Instance.GetCarClassSpriteName(car.recipe.CarClass);
                    }
                }

                // For example, progress 5 of 5, stage 1 of a max of 3, and 2 of 4 car stages used
                // shows the arrow. Setting it through the property keeps the panel dynamic while
                // the arrow is shown.
                nextStageArrowActive = data.CurrentProgress == data.MaxProgress && data.MaxStage > data.CurrentStage && carUpgradeState.CurrentUpgradeStages < carUpgradeState.MaxUpgradeStages;
                _nextStageArrow.SetActive(nextStageArrowActive);
            }
            else if(state == UpgradePartState.ShowNextLevel)
            {
                nextStageArrowActive = false;
                _nextStageArrow.SetActive(nextStageArrowActive);
                nextStageContainer.SetActive(false);
            }

            GameObject inaccessibleIndicatorContainer = gameObject.GetObjectExactMatch("InacessibleTint");
            // The inaccessible tint can appear only in ShowNextLevel, and only when the part
            // cannot progress to the next stage.
            if(state == UpgradePartState.Default || state == UpgradePartState.DefaultWithInventoryCheck)
            {
                inaccessibleIndicatorContainer.SetActive(false);
            }
            else
            {
                inaccessibleIndicatorContainer.SetActive(!data.CanProgressToNextStage);
            }

            // Pips are rebuilt only when the displayed current, min or max value differs from the
            // last call. Their count comes from MaxProgress - MinProgress in every mode.
            if (DisplayPipsDataChanged(displayCurrentProgress, displayMinProgress, displayMaxProgress))
            {
                GameObject alignContainer = gameObject.GetObjectExactMatch("UpgradeProgressPipAlign");
                AlignedListGenerator alignedListGen = alignContainer.FindComponent<AlignedListGenerator>();
                alignedListGen.DestroyInstances();
                alignedListGen.numberToGenerate = (int)(data.MaxProgress - data.MinProgress);
                panelUpdateInProgress = true;
                alignedListGen.Generate(SafeAction.Wrap(this,
                    () =>
                    {
                        for (int index = 0; index < alignedListGen.generatedItems.Count; ++index)
                        {
                            // Check if pip should be shown (on) or not (off)
                            GameObject pip = alignedListGen.generatedItems[index].GetObjectExactMatch("On");
                            GameObject pipOff = alignedListGen.generatedItems[index].GetObjectExactMatch("Off");

                            // For example, with min 0, current 3 and 5 pips, pips 0 to 2 are on
                            // and pips 3 and 4 are off.
                            int pipToPlace = (int)displayMinProgress + index;
                            pip.SetActive(pipToPlace < displayCurrentProgress);
                            pipOff.SetActive(pipToPlace >= displayCurrentProgress);
                        }
                        // panelUpdateInProgress is cleared one frame after the pips are set, and
                        // only then does isDisplayReady depend on the texture alone.
                        Coroutines.NextFrame(SafeAction.Wrap(this,
                            () =>
                            {
                                mainPanel.singleFrameUpdate = true;
                                panelUpdateInProgress = false;
                            }));
                    }));
            }
            else
            {
                mainPanel.singleFrameUpdate = true;
            }

            // Hides the swap part and replays the current selection, so that the selection
            // animation matches the new data.
            if (_swapUpgradePart != null)
            {
                if (shouldSwapForNextStage || shouldSwapCategoryType)
                {
                    _swapUpgradePart.gameObject.SetActive(false);
                    SetSelected(_isSelected);
                }
            }
        }

        /// <summary>
        /// Each completed IN waits one frame and then restarts with the widget alphas reset, so the
        /// indicator loops for as long as IN keeps completing.
        /// </summary>
        void LoopAnim()
        {
            if (this.animation != null)
            {
                ResetProgressWidgetAlphas();
                animation.PlayTransitionByName("IN", SafeAction.Wrap(this,
                () =>
                {
                    Coroutines.NextFrame(SafeAction.Wrap(this,
                        () =>
                    {
                        LoopAnim();
                    }));
                }));
            }
        }

        /// <summary>
        /// Besides answering, this stores the new values as the last drawn, so a second call with
        /// the same values returns false.
        /// </summary>
        bool DisplayPipsDataChanged(int displayCurrentProgress, int displayMinProgress, int displayMaxProgress)
        {
            bool result = false;
            if (displayCurrentProgress != displayLastProgress || displayMinProgress != displayLastMinProgress || displayMaxProgress != displayLastMaxProgress)
            {
                displayLastProgress = displayCurrentProgress;
                displayLastMinProgress = displayMinProgress;
                displayLastMaxProgress = displayMaxProgress;
                result = true;
            }
            return result;
        }

        public Vector3 GetAnchorWorldPosition()
        {
            GameObject anchorContainer = gameObject.GetObjectExactMatch("UpgradeAnchorPoint");
            // Transforming the local origin gives the world position of the UpgradeAnchorPoint
            // child.
            return anchorContainer.transform.TransformPoint(Vector3.zero);
        }

        /// <summary>
        /// Title-cases each underscore-separated word of the category name and appends the stage.
        /// For example, a category named ABC_DEF at stage 2 gives
        /// "Bundles/UITextures/PerformanceUpgrade/Abc_Def_2".
        /// </summary>
        public static string GetTexturePath(PerformanceUpgradeManager.UPGRADE_CATEGORY category, int currentStage)
        {
            bool nextUpper = true;
            string workString = category.ToString();
            StringBuilder locBuilder = new StringBuilder(@"Bundles/UITextures/PerformanceUpgrade/");
            for (int index = 0; index < workString.Length; ++index)
            {
                string curChar;
                if (nextUpper)
                {
                    curChar = workString.Substring(index, 1).ToUpper();
                    nextUpper = false;
                }
                else
                {
                    curChar = workString.Substring(index, 1).ToLower();
                }
                locBuilder.Append(curChar);
                if (curChar == "_")
                {
                    nextUpper = true;
                }
            }
            locBuilder.Append("_");
            locBuilder.Append(currentStage.ToString());
            return locBuilder.ToString();
        }

        /// <summary>
        /// Asks the mechanics manager whether this car's category is upgrading and sets the
        /// indicator to match; it is skipped before any data is shown or while updates are ignored.
        /// </summary>
        void CheckUpgradeInProgress()
        {
            if (!ignoreDataUpdates && displayedData != null)
            {
                SetUpgradeInProgress(PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(displayedData.CarId, displayedData.Category));
            }
        }

        /// <summary>
        /// Re-applies only the first state whose CarId matches this part's car, reusing the stored
        /// display mode and category.
        /// </summary>
        private void OnUpgradeStateUpdate(List<CarUpgradeState> carUpgradeStates)
        {
            if(ignoreDataUpdates || carUpgradeState == null || displayedData == null)
            {
                return;
            }

            foreach(CarUpgradeState state in carUpgradeStates)
            {
                if(state.CarId == carUpgradeState.CarId)
                {
                    SetData(state, state.GetUpgradeData(displayedData.Category), upgradePartState);

                    break;
                }
            }
        }

        private void OnClick()
        {
            if (partClicked != null)
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.download_or_synth);
                partClicked();
            }
        }
    }
}
