/*
 * Drives one gacha box card in a scrolling list. SetData copies an ItemData into widgets cached by
 * Awake, and Update then keeps the card's countdown label current every frame. ItemData is built
 * from a GachaBox; when that box offers an "inv" prize that resolves to another box, the inner box
 * (parsedBox) supplies car classes, timers and prizes, while the outer gachaBox still drives sale
 * state, banner text and token count. Clicks from the InputHandler child and controller
 * MENU_SELECT both pass through OnClick. isClaimable is shared state: the free-timer update sets
 * it and the token-count display reads it.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

namespace Gacha
{
    public class GachaScrollItem : MonoBehaviour, ControllerInputHandler
    {
        /// <summary>
        /// Snapshot of one box for display. The constructor resolves parsedBox and fills
        /// availableClasses once, so SetData can read both without further lookups.
        /// </summary>
        public class ItemData
        {
            /// <summary>
            /// box must be non-null; every field below is read from it. Car classes are marked
            /// available from the prizes of parsedBox, not directly from box.
            /// </summary>
            public ItemData(GachaBox box, bool showHint, bool hideTokenCount = false, bool disableInput = false)
            {
                this.imagePath = box.ClosedImage;
                this.title = box.DisplayName;
                this.sellerDescription = box.Description;

                // int.TryParse leaves rank at 0 when BackgroundImage is not a number, so a box
                // with a non-numeric image ends up with rank 0 and no background tile.
                int.TryParse(box.BackgroundImage, out this.rank);

                this.gachaBox = box;
                this.gachaSet = box.Set;
                this.gachaGroup = box.Group;
                this.showHint = showHint;
                this.hideTokenCount = hideTokenCount;
                this.disableInput = disableInput;

                // Seeds every enum value with false so later indexer reads in SetData never miss a
                // key.
                foreach (var classe in EB.Util.GetEnumValues<CarDB.CAR_CLASS>())
                {
                    availableClasses[classe] = false;
                }

                // Defaults to the box itself; it is replaced below only if an "inv" prize maps to
                // a known box.
                parsedBox = box;

                // Check for child gacha boxes, and use those for the data
                foreach (var prize in box.PossiblePrizes)
                {
                    // Only the first "inv" prize whose token resolves to a box is used, because
                    // the loop breaks on it. Unresolved tokens are skipped and the search goes on.
                    if(prize.Type == "inv")
                    {
                        var innerBox = Hub.Instance.GachaManager.GetBoxForToken(prize.Data);
                        if (innerBox != null)
                        {
                            this.parsedBox = innerBox;
                            break;
                        }
                    }
                }

                // Prizes with empty Data are logged and skipped, so they never set a class flag.
                foreach (var prize in this.parsedBox.PossiblePrizes)
                {
                    if (string.IsNullOrEmpty(prize.Data))
                    {
                        EB.Debug.LogError("prize has no data in box " + box.Name);
                        continue;
                    }

                    // Counts as a car prize when the lower-cased type contains "car", excluding
                    // "repairallcars". Util.ContainsCar uses the same test.
                    if (prize.Type.ToLower().Contains("car") && prize.Type.ToLower() != "repairallcars")
                    {
                        // Data is comma-separated and its first field is taken as the car id. For
                        // example, "abc,2" gives "abc" before the prefix is added.
                        string[] bits = prize.Data.Split(new char[] { ',' });
                        string carCid = (bits.Length > 0) ? bits[0] : string.Empty;

                        carCid = CarDB.AddCarNamePrefix(carCid);
                        var metaData = CarDB.GetCarMetaData(carCid);
                        if (metaData != null)
                        {
                            // A car whose metadata is missing only logs an error, so its class
                            // stays false.
                            this.availableClasses[metaData.CarClass] = true;
                        }
                        else
                        {
                            EB.Debug.LogError("Could not find metadata for car '{0}'", carCid);
                        }
                    }
                }
            }

            public string title;
            public string imagePath;
            public string sellerName;
            public string sellerDescription;
            public int rank;
            public GachaBox gachaBox;
            public string gachaGroup;
            public GachaSet gachaSet;
            public bool isSelected;
            public bool showHint;
            public bool hideTokenCount;
            public bool disableInput;
            public int index;
            public GachaBox parsedBox;
            /// <summary>
            /// After the constructor, this holds a key for every CAR_CLASS value; true means at
            /// least one car prize of that class exists in parsedBox.
            /// </summary>
            public Dictionary<CarDB.CAR_CLASS, bool> availableClasses = new Dictionary<CarDB.CAR_CLASS, bool>();
        };

        /// <summary>
        /// Set by UpdateFreeTime when the free timer reaches zero and reset by SetData.
        /// UpdateTokenCount reads it to decide whether to show a free claim as "1".
        /// </summary>
        private bool isClaimable = false;
        private UISprite background;
        private UISprite backgroundTile;
        private UISprite classBackground;
        private UISprite disabledFader;
        private UILabel titleLabel;
        private UILabel sellerDescriptionLabel;
        private UILabel classValueLabel;
        private UILabel timeLabel;
        private UIWidget timeBannerBg;
        private UIWidget timeIcon;
        public UnityEngine.Color AvailableClassColor = new UnityEngine.Color(0.0f, 0.38039216f, 0.47843137f, 1);
        public UnityEngine.Color UnavailableClassColor = new UnityEngine.Color(0.11764706f, 0.11764706f, 0.11764706f, 0.4f);
        public UnityEngine.Color AvailableClassTextColor = UnityEngine.Color.white;
        public UnityEngine.Color UnavailableClassTextColor = UnityEngine.Color.grey;
        public UnityEngine.Color TimerColor = new UnityEngine.Color(0.0f, 0.67058825f, .87058824f, 1);
        public UnityEngine.Color AvailableNowColor = new UnityEngine.Color(0.69803923f, .019607844f, .011764706f, 1);
        public UnityEngine.Color TimerTextColor = new UnityEngine.Color(.03137255f, .3372549f, .43529412f, 1);
        public UnityEngine.Color AvailableNowTextColor = UnityEngine.Color.white;
        GameObject highlight;
        GameObject selection;
        GameObject inputHandler;
        GameObject infoButton;
        GameObject hint;
        GameObject saleBannerContainer;
        GameObject tokenCountContainer;
        /// <summary>
        /// Countdown target. It is taken from the sale pricing, or from parsedBox.EndTime when that
        /// gives 0. A positive value makes Update show the expiry countdown instead of the free
        /// timer.
        /// </summary>
        int expiryTime;
        int freeTime;
        /// <summary>
        /// Last countdown value drawn. The label and its colours are rewritten only when the newly
        /// computed difference differs from this.
        /// </summary>
        int lastDiff;
        FeaturedPrizeDisplay featuredPrizeDisplay;
        UITransition transition;

        /// <summary>
        /// Shows the Highlight child while focused; it does nothing when no Highlight child was
        /// found in Awake.
        /// </summary>
        public void SetFocus(bool isFocused)
        {
            if (highlight != null)
            {
                highlight.SetActive(isFocused);
            }
        }

        /// <summary>
        /// Reads ActiveData.isSelected, so it needs ActiveData to be set. The Selection child and
        /// the "Select"/"Unselect" transition follow that flag.
        /// </summary>
        public void UpdateSelection()
        {
            if (selection != null)
            {
                selection.SetActive(ActiveData.isSelected);
            }

            if (transition != null)
            {
                if (ActiveData.isSelected)
                {
                    transition.PlayTransitionByName("Select");
                }
                else
                {
                    transition.PlayTransitionByName("Unselect");
                }
            }

            if (hint != null)
            {
            }
        }

        /// <summary>
        /// Only MENU_SELECT is consumed and returns true. It goes through OnClick, so the enabled
        /// and disableInput checks there still apply.
        /// </summary>
        public bool HandleInput(FocusManager.UIInput input)
        {
            if (input == FocusManager.UIInput.MENU_SELECT)
            {
                OnClick(this.gameObject);
                return true;
            }

            return false;
        }

        private bool isEnabled = true;

        public bool IsEnabled()
        {
            return this.isEnabled;
        }

        /// <summary>
        /// Also toggles the DisabledFader sprite, which renders exactly when the item is disabled.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            this.isEnabled = isEnabled;
            this.disabledFader.isRendering = !IsEnabled();
        }

        /// <summary>
        /// Rebuilds the whole card from data. Two frames later it turns off the EBGWidgetContainer
        /// it enables here. The car branch and the non-car branch set up the info button
        /// differently: a details popup for car boxes, and a tooltip listing prizes for others.
        /// </summary>
        public void SetData(ItemData data)
        {
            EBGWidgetContainer container = EB.Util.FindComponent<EBGWidgetContainer>(gameObject);
            container.enabled = true;

            this.ActiveData = data;

            UpdateSelection();

            if (this.sellerDescriptionLabel != null)
            {
                sellerDescriptionLabel.text = data.sellerDescription;
            }

            if (this.titleLabel != null)
            {
                titleLabel.text = data.title;
            }

            // Resets the per-card timer state, because this component may be reused for another
            // box.
            expiryTime = 0;
            isClaimable = false;
            // HasSale writes expiryTime from the cheapest hc pricing even when there is no sale,
            // so a priced box can get a countdown without showing the sale banner.
            bool hasSale = Util.HasSale(data.gachaBox, out expiryTime);
            if (saleBannerContainer != null)
            {
                saleBannerContainer.SetActive(hasSale);
            }

            if (expiryTime == 0)
            {
                expiryTime = data.parsedBox.EndTime;
            }

            freeTime = data.parsedBox.FreeTime;
            // Any free state other than NORMAL means the box has a free-claim timer worth showing.
            bool showTimerFreeState = (data.parsedBox.FreeState != GachaBox.Free.NORMAL);

            var timeBanner = EB.Util.GetObjectExactMatch(gameObject, "TimeBanner");

            if(timeBanner != null)
            {
                // The banner stays visible if either timer applies. The expiry countdown takes
                // priority over the free timer when both do.
                NGUITools.SetActive(timeBanner, (expiryTime > 0) || showTimerFreeState);
            }

            if (expiryTime > 0)
            {
                UpdateExpiryTime();
            }
            else if(showTimerFreeState)
            {
                UpdateFreeTime();
            }

            // Cleared after the first draw, so the next Update repaints unless the difference
            // happens to be exactly 0.
            lastDiff = 0;

            if (backgroundTile != null && backgroundTile.gameObject)
            {
                backgroundTile.gameObject.SetActive(data.rank != 0);
            }

            
            if (Util.ContainsCar(data.parsedBox))
            {
                if (this.background != null)
                {
                    // Negative ranks fall back to background index 2, the same one non-car boxes
                    // use.
                    if (data.rank >= 0)
                    {
                        this.background.spriteName = UITuning.Instance.GetGachaBackgroundSpriteNames(data.rank);
                    }
                    else
                    {
                        this.background.spriteName = UITuning.Instance.GetGachaBackgroundSpriteNames(2);
                    }
                }

                // Picks the lowest-ordered class marked available. If no class is flagged, SIX
                // stays and is shown.
                CarDB.CAR_CLASS minClass = CarDB.CAR_CLASS.SIX;
                var classes = EB.Util.GetEnumValues<CarDB.CAR_CLASS>();
                foreach(var classe in classes)
                {
                    // Safe to index directly, since the ItemData constructor added every enum
                    // value as a key.
                    var tmp = data.availableClasses[classe];
                    if (tmp == true && minClass > classe)
                    {
                        minClass = classe;
                    }
                }

                if (classValueLabel != null)
                {
                    classValueLabel.text = CarDB.GetCarClassName(minClass);
                }

                string classPrefix = CarDB.GetCarClassName(minClass);

                if (this.classBackground != null)
                {
                    // The sprite name is set, but the class background is then left not rendering
                    // in both branches.
                    this.classBackground.spriteName = "Class" + classPrefix;
                }

                if (classBackground != null)
                {
                    this.classBackground.isRendering = false;
                }

                if (this.featuredPrizeDisplay != null)
                {
                    // Staggers the prize animation by list position. For example, index 3 with a
                    // stagger setting of 0.1 gives a delay of 0.3.
                    float delay = this.ActiveData.index * UITuning.Instance.GachaFeaturedPrizesStaggerDelay;
                    this.featuredPrizeDisplay.SetFeaturedPrizes(data.parsedBox.BoxFeaturedPrizes, delay);
                    NGUITools.SetActive(this.featuredPrizeDisplay.gameObject, true);

                    if (!string.IsNullOrEmpty(data.gachaBox.BannerText))
                    {
                        EB.UIUtils.SetLabelContents(this.gameObject, "TitleLabel2", data.gachaBox.BannerText, true);
                    }
                    else
                    {
                        EB.UIUtils.SetLabelContents(this.gameObject, "TitleLabel2", "ID_UI_GACHA_CARD_SUBTITLE", true);
                    }

                    if (this.infoButton != null)
                    {
                        // For car boxes, the info button appears only when there are featured
                        // prizes to show and input is allowed.
                        NGUITools.SetActive(this.infoButton, !data.disableInput && data.parsedBox.BoxFeaturedPrizes.Count > 0);
                    }
                }

                BoxCollider col = EB.Util.FindComponent<BoxCollider>(this.infoButton);
                if (col != null)
                {
                    GameObject colObj = col.gameObject;

                    // Assigning onClick with = replaces any handler from an earlier SetData, so
                    // reusing the card does not stack popups. The closure captures this call's
                    // data.
                    UIEventListener.Get(colObj).onClick = delegate (GameObject go)
                    {
                        if (!data.disableInput)
                        {
                            GachaBoxDetails_Popup.Open(data.parsedBox);
                        }
                    };

                    ToolTip_Widget tooltip = colObj.GetComponent<ToolTip_Widget>();
                    if (tooltip != null)
                    {
                        // The tooltip is turned off here so that the click opens the details popup
                        // instead.
                        tooltip._enabled = false;
                    }
                }

                UITextureRef promoTexture = EB.Util.FindComponent<UITextureRef>(this.gameObject, "PromoTexture");
                if (promoTexture != null)
                {                    
                    promoTexture.baseTexturePath = "Bundles/UITextures/Gacha/card_bg_silver";
                    // The colour is picked by rank over a fixed silver base texture.
                    promoTexture.color = UITuning.Instance.GetGachaPromoTextureColors(data.rank);
                }
            }
            else
            {
                if (this.background != null)
                {
                    this.background.spriteName = UITuning.Instance.GetGachaBackgroundSpriteNames(2);
                }

                if (this.featuredPrizeDisplay != null)
                {
                    NGUITools.SetActive(this.featuredPrizeDisplay.gameObject, false);
                }

                if (this.infoButton != null)
                {
                    NGUITools.SetActive(this.infoButton, !data.disableInput);
                }

                // Non-car boxes show banner text only when the box has some, and otherwise clear
                // the label.
                if (!string.IsNullOrEmpty(data.gachaBox.BannerText))
                {
                    EB.UIUtils.SetLabelContents(this.gameObject, "TitleLabel2", data.gachaBox.BannerText, true);
                }
                else
                {
                    EB.UIUtils.SetLabelContents(this.gameObject, "TitleLabel2", string.Empty, true);
                }

                if (classBackground != null)
                {
                    this.classBackground.isRendering = false;
                }

                UITextureRef promoTexture = EB.Util.FindComponent<UITextureRef>(this.gameObject, "PromoTexture");
                if (promoTexture != null)
                {
                    // The box's OpenImage overrides the default extras texture. The colour is
                    // reset to white only on the default path.
                    if (!string.IsNullOrEmpty(data.gachaBox.OpenImage))
                    {
                        promoTexture.baseTexturePath = data.gachaBox.OpenImage;
                    }
                    else
                    {
                        promoTexture.baseTexturePath = "Bundles/UITextures/Gacha/extras_bg";
                        promoTexture.color = UnityEngine.Color.white;
                    }
                }

                BoxCollider col = EB.Util.FindComponent<BoxCollider>(this.infoButton);
                if (col != null)
                {
                    GameObject colObj = col.gameObject;
                    ToolTip_Widget tooltip = colObj.GetComponent<ToolTip_Widget>();
                    if (tooltip == null)
                    {
                        // The tooltip component is created on demand the first time a non-car box
                        // is shown on this card.
                        tooltip = colObj.AddComponent<ToolTip_Widget>();
                    }

                    tooltip._enabled = true;
                    tooltip._titleText = "ID_UI_GACHA_EXTRAS_TOOLTIP_TITLE";

                    List<RedeemerItem> prizes = data.parsedBox.PossiblePrizes;
                    List<string> prizesList = new List<string>();
                    // Deduplicates prize labels before localizing them, so repeated prizes appear
                    // once, in first-seen order.
                    foreach (var prize in prizes)
                    {
                        string strKey = Hub.Instance.RedeemerManager.GetLabel(prize);
                        if (!prizesList.Contains(strKey))
                        {
                            prizesList.Add(strKey);
                        }
                    }

                    string firstPrize = string.Empty;
                    // Joins the labels with newlines and no trailing one. For example, labels A, B
                    // and A become "A\nB". A label without a localized string is shown as the raw
                    // key.
                    for (int i = 0, cnt = prizesList.Count; i < cnt; ++i)
                    {
                        string p = prizesList[i];
                        if (EB.Localizer.HasString(p))
                        {
                            firstPrize += EB.Localizer.GetString(p);
                        }
                        else
                        {
                            firstPrize += p;
                        }

                        if (i != cnt - 1)
                        {
                            firstPrize += "\n";
                        }
                    }

                    tooltip._descriptionText = firstPrize;
                    tooltip.CloseMethod = ToolTip.CloseMethod.SCREEN_CLICK;
                    tooltip.Setup();
                }
                else
                {
                    EB.Debug.LogWarning("Cannot find collider in infobutton");
                }
            }

            var inputHandler = EB.Util.GetObjectExactMatch(this.gameObject, "InputHandler");
            if (inputHandler != null)
            {
                // Disabling input hides the click target completely, in addition to the
                // disableInput check in OnClick.
                NGUITools.SetActive(inputHandler, !data.disableInput);
            }

            // the name is a bit misleading: it's for showing the 'x' left in the inventory
            UpdateTokenCount();

            // disable the EBGWidgetContainer around a few frames to give other things like UIAnchor 
            // a chance to run before disabling it.
            EB.Coroutines.WaitFrames(2, EB.SafeAction.Wrap(this, () =>
            {
                container.enabled = false;
            }));
        }

        /// <summary>
        /// Caches child widgets by exact name. Any of them may be missing, so most uses check for
        /// null. The click listener is attached once with += here, because Awake runs once per
        /// component.
        /// </summary>
        void Awake()
        {
            background = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "Background");
            backgroundTile = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "BackgroundTile");
            classBackground = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "ClassBackground");

            sellerDescriptionLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "DescriptionLabel");
            titleLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "TitleLabel");
            classValueLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "ClassValueLabel");
            timeLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "TimeLabel");
            var timeBanner = EB.Util.GetObjectExactMatch(this.gameObject, "TimeBanner");
            var timeBannerBg = EB.Util.GetObjectExactMatch(timeBanner, "BannerBG");
            this.timeBannerBg = EB.Util.FindComponent<UIWidget>(timeBannerBg);
            this.timeIcon = EB.Util.FindComponent<UIWidget>(timeBanner, "TimeIcon");
            disabledFader = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "DisabledFader");
            if (disabledFader != null)
            {
                // The fader starts hidden so the item appears enabled until SetEnabled says
                // otherwise.
                this.disabledFader.isRendering = false;
            }

            featuredPrizeDisplay = EB.Util.FindComponentUnder<FeaturedPrizeDisplay>(this.gameObject, "FeaturedPrizeContainer");

            saleBannerContainer = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBanner");

            tokenCountContainer = EB.Util.GetObjectExactMatch(this.gameObject, "TokenCountBackground");

            var carClassAlignGo = EB.Util.GetObjectExactMatch(this.gameObject, "CarClassAlign");

            highlight = EB.Util.GetObjectExactMatch(this.gameObject, "Highlight");
            selection = EB.Util.GetObjectExactMatch(this.gameObject, "Selection");

            if (highlight != null)
            {
                highlight.SetActive(false);
            }

            hint = EB.Util.GetObjectExactMatch(this.gameObject, "HintContainer");

            GameObject inputHandlerGo = EB.Util.GetObjectExactMatch(this.gameObject, "InputHandler");

            if (inputHandlerGo != null)
            {
                UIEventListener.Get(inputHandlerGo).onClick += OnClick;
            }

            infoButton = EB.Util.GetObjectExactMatch(this.gameObject, "InfoButton");

            transition = EB.Util.FindComponent<UITransition>(this.gameObject);
        }

        /// <summary>
        /// Hides the token count immediately. The next UpdateTokenCount call, from SetData or the
        /// free timer, may show it again.
        /// </summary>
        public void HideTokenCount()
        {
            if (this.tokenCountContainer != null)
            {
                this.tokenCountContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Returns early until SetData has supplied data and the container exists.
        /// </summary>
        private void UpdateTokenCount()
        {
            if (this.ActiveData == null || this.ActiveData.gachaBox == null || this.tokenCountContainer == null) { return; }

            int tokenCount = Hub.Instance.GachaManager.GetTokenCount(this.ActiveData.gachaBox.Token);
            //tokenCount should only show when: if tokenCount greater than 1, OR if got at least a free claim, AND (not finished, showExtras is not false)
            if (this.ActiveData.hideTokenCount || tokenCount < 1)
            {
                // When no tokens are held, a ready free claim is shown as a count of 1. This
                // happens only when there is no expiry countdown and the count isn't hidden. For
                // example, tokenCount 0 with isClaimable true and expiryTime 0 shows "1".
                if (this.isClaimable && this.expiryTime <= 0 && !this.ActiveData.hideTokenCount)
                {
                    EB.UIUtils.SetLabelContents(this.tokenCountContainer, "TokenCountLabel", 1);
                    this.tokenCountContainer.SetActive(true);
                }
                else
                {
                    this.tokenCountContainer.SetActive(false);
                }
            }
            else
            {
                // Holding tokens shows the real count, even when the box also has a free claim.
                this.tokenCountContainer.SetActive(true);
                EB.UIUtils.SetLabelContents(this.tokenCountContainer, "TokenCountLabel", tokenCount);
            }
        }

        void OnClick(GameObject go)
        {
            // ActiveData is dereferenced, so clicks must not reach here before SetData has run.
            if (this.onClickCallback != null && isEnabled && !this.ActiveData.disableInput)
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.INTERRUPT_ANY);
                this.onClickCallback();
            }
        }

        /// <summary>
        /// Explicit interface implementation that hands the interface the component's own
        /// GameObject.
        /// </summary>
        GameObject ControllerInputHandler.gameObject
        {
            get { return base.gameObject; }
        }

        public EB.Action onClickCallback;
        public GachaScrollItem.ItemData ActiveData;

        /// <summary>
        /// Runs every frame. Both timer methods repaint only when the computed difference changes.
        /// </summary>
        void Update()
        {
            if (expiryTime > 0)
            {
                UpdateExpiryTime();
            }
            else
            {
                UpdateFreeTime();
            }
        }

        /// <summary>
        /// The difference is passed to FormatTime as is, including negative values after expiry,
        /// and the timer colours are applied.
        /// </summary>
        void UpdateExpiryTime()
        {
            if (timeLabel != null)
            {
                int diff = expiryTime - EB.Time.Now;
                if (diff != lastDiff)
                {
                    timeLabel.text = FastUtils.FormatTime(diff);
                    lastDiff = diff;
                    this.timeBannerBg.color = this.TimerColor;
                    this.timeLabel.color = this.TimerTextColor;
                    this.timeIcon.color = this.TimerTextColor;
                }
            }
        }

        /// <summary>
        /// Reads parsedBox.FreeTime directly rather than the cached freeTime field. For example,
        /// FreeTime 1000 with Now 940 gives 60 and a countdown; at Now 1000 the difference is 0 and
        /// the label switches to available.
        /// </summary>
        void UpdateFreeTime()
        {
            if (timeLabel != null && this.ActiveData != null)
            {
                var state = this.ActiveData.parsedBox.FreeState;

                if (state != GachaBox.Free.NORMAL)
                {
                    int diff = this.ActiveData.parsedBox.FreeTime - EB.Time.Now;
                    if (diff != lastDiff)
                    {
                        if (diff > 0)
                        {
                            timeLabel.text = FastUtils.FormatTime(diff);
                            this.timeBannerBg.color = this.TimerColor;
                            this.timeLabel.color = this.TimerTextColor;
                            this.timeIcon.color = this.TimerTextColor;
                            isClaimable = false;
                            // While the free claim is still counting down, the token count is
                            // hidden even if tokens are held.
                            tokenCountContainer.SetActive(false);
                        }
                        else
                        {
                            timeLabel.text = "ID_UI_COMMON_AVAILABLE_NOW";
                            this.timeBannerBg.color = this.AvailableNowColor;
                            this.timeLabel.color = this.AvailableNowTextColor;
                            this.timeIcon.color = this.AvailableNowTextColor;
                            // The isClaimable guard makes the token refresh run once per change to
                            // available, not every time the difference changes.
                            if (!isClaimable)
                            {
                                isClaimable = true;
                                UpdateTokenCount();
                            }
                        }

                        lastDiff = diff;
                    }
                }
            }
        }
    }
}
