/*
 * Shows the rewards from a purchase one card at a time and animates each card to where it lands: a
 * slot on the currency bar or the shared button container. SetupWindow turns the InitInfo
 * redeemers into hidden cards, drops any item it cannot display so that mCards and mRedeemerItems
 * stay index-aligned, and then caches the named transitions and buttons. After the intro
 * transition, ProcessNextCard, PerformTransition and PlayMoveTransition run as a callback loop
 * driven by mRedeemerIndex. Each pass raises or lowers the button as needed, moves the card, plays
 * the matching finish transition and then advances. Clicking the input catcher jumps any running
 * transition to its end, and the window closes after the last card.
 */
using System.Collections.Generic;

using EB.Sparx;

using PerformanceUpgrades;

using UnityEngine;

public class PostPurchase_Popup : Window
{
    #region Public Inner Classes

    /// <summary>
    /// Payload read from windowInfo.initData.data in SetupWindow; if the redeemer list is null or
    /// empty, the window closes at once.
    /// </summary>
    public class InitInfo
    {
        #region Public Attributes

        /// <summary>
        /// Assigned, not copied, to mRedeemerItems, so the filtering in SetupCards removes entries
        /// from this same list object.
        /// </summary>
        public List<RedeemerItem> Redeemers;

        /// <summary>
        /// HC, SC and UP are passed unchanged to the currency bar's SetData before any reward is
        /// added.
        /// </summary>
        public long HC;

        public long SC;

        public long UP;

        #endregion // Public Attributes

        #region Constructors

        public InitInfo(long hc, long sc, long up, List<RedeemerItem> redeemers)
        {
            HC = hc;
            SC = sc;
            UP = up;
            Redeemers = redeemers;
        }
        #endregion // Constructors
    }

    #endregion // Public Inner Classes


    #region Public Attributes

    public GameObject GachaCardPrefab;

    public GameObject UpgradePartPrefab;

    public GameObject HurryItemPrefab;

    public GameObject CarPrefab;

    public GameObject CurrencyPrefab;

    /// <summary>
    /// May be left unset: without it, "vu_" inventory items are removed instead of shown.
    /// </summary>
    public GameObject VUPrefab;

    #endregion // Public Attributes


    #region Private Attributes

    /// <summary>
    /// After SetupCards, entry i is the redeemer behind mCards[i]; ProcessNextCard and
    /// PerformTransition rely on that pairing through mRedeemerIndex.
    /// </summary>
    private List<RedeemerItem> mRedeemerItems;

    /// <summary>
    /// Index of the card being shown. It is advanced only in PlayMoveTransition's completion
    /// callback, and the sequence ends when it reaches mCards.Count.
    /// </summary>
    private int mRedeemerIndex = 0;

    /// <summary>
    /// mButtonUp tracks whether the button container is raised; it changes only when the up or down
    /// button transition completes.
    /// </summary>
    private bool mButtonUp = false;
    private bool mResourcesDown = false;

    /// <summary>
    /// Type of the previous card's redeemer; if it differs from the next card's type while the
    /// button is up, ProcessNextCard lowers the button before moving the next card.
    /// </summary>
    private string mPreviousType = "";

    /// <summary>
    /// A single instance reused for every card; SetData overwrites its fields for each redeemer.
    /// </summary>
    private TransitionData mCurrentTransition;

    /// <summary>
    /// Transition names looked up by exact string on the window's UITransition, both when caching
    /// in SetupWindow and when playing in PlayButtonTransitionUp/Down.
    /// </summary>
    private const string kButtonsUp = "DO NOT RENAME - MoveButtonUp";
    private const string kButtonsDown = "DO NOT RENAME - MoveButtonDown";

    /// <summary>
    /// Finish transitions played after a card has moved, chosen per redeemer in
    /// TransitionData.SetData: one per resource kind plus one for button-type rewards.
    /// </summary>
    private const string kHCFinish = "DO NOT RENAME - On HC Transition Finish";
    private const string kSCFinish = "DO NOT RENAME - On SC Transition Finish";
    private const string kUPFinish = "DO NOT RENAME - On UP Transition Finish";
    private const string kInvFinish = "DO NOT RENAME - On Inventory Transition Finish";

    private RewardCurrencyBar mCurrencyBar;

    private RewardCardBase mCurrentCard;
    /// <summary>
    /// Hidden card objects in redeemer order; each card is active only while it is the current
    /// card.
    /// </summary>
    private List<RewardCardBase> mCards;

    private GameObject mGachaButton;
    private GameObject mCarsButton;
    private GameObject mPartsButton;
    private GameObject mHurryButton;
    private GameObject mVUButton;
    private UITransition.Transition mHCFinishTransition;
    private UITransition.Transition mSCFinishTransition;
    private UITransition.Transition mUPFinishTransition;
    private UITransition.Transition mInvFinishTransition;

    private UITransition.Transition mButtonUpTransition;
    private UITransition.Transition mButtonDownTransition;

    /// <summary>
    /// Move target for inventory, car and gacha cards, set through TransitionData.SetData.
    /// </summary>
    private GameObject mButtonTarget;
    private UITransition mTransition;

    #endregion // Private Attributes

    #region Private Inner Classes

    /// <summary>
    /// Selects which single button SetupButton leaves active.
    /// </summary>
    private enum RewardType
    {
        CAR,
        PART,
        HURRY,
        GACHA
    }

    /// <summary>
    /// Per-card settings that decide whether the button is needed, where the card goes and which
    /// finish transition follows.
    /// </summary>
    private class TransitionData
    {
        #region Public Attributes

        /// <summary>
        /// Guards UpdateCurrencyLabels so that a card's amount is added to the bar at most once;
        /// SetData clears it for each new card.
        /// </summary>
        public bool HasAddedResources = false;

        public string RedeemerType;

        public string ResourceString;

        public GameObject TargetObject;

        public int AmountToAdd;

        /// <summary>
        /// True for inventory, car and gacha rewards, which PerformTransition shows by raising the
        /// button container first.
        /// </summary>
        public bool NeedsButton = false;

        public UITransition.Transition FinishTransition;

        #endregion // Public Attributes

        #region Public Methods

        /// <summary>
        /// Reads the popup's cached targets and transitions, so it must run after SetupWindow has
        /// filled them.
        /// </summary>
        public void SetData(RedeemerItem item, PostPurchase_Popup popup)
        {
            HasAddedResources = false;
            RedeemerType = item.Type;
            AmountToAdd = item.Quantity;

            switch (RedeemerType)
            {
                case "inv":
                case "car":
                case "gs":
                    NeedsButton = true;
                    FinishTransition = popup.mInvFinishTransition;
                    TargetObject = popup.mButtonTarget;
                    break;

                // Resource rewards go to a currency bar slot, not the button, and Data picks the
                // slot: an item with Data "sc" targets SCTarget and plays the SC finish
                // transition.
                case "res":
                    NeedsButton = false;
                    switch (item.Data)
                    {
                        case "hc":
                            TargetObject = popup.mCurrencyBar.HCTarget;
                            FinishTransition = popup.mHCFinishTransition;
                            break;
                        case "sc":
                            TargetObject = popup.mCurrencyBar.SCTarget;
                            FinishTransition = popup.mSCFinishTransition;
                            break;
                        case "up":
                            TargetObject = popup.mCurrencyBar.UPTarget;
                            FinishTransition = popup.mUPFinishTransition;
                            break;
                        // An unknown Data value only logs, so TargetObject and FinishTransition
                        // keep whatever the previous card set.
                        default:
                            EB.Debug.LogError("Unsupported resource data type {0}", item.Data);
                            break;
                    }
                    // Kept for UpdateCurrencyLabels, which passes it to AddCurrency together with
                    // AmountToAdd.
                    ResourceString = item.Data;
                    break;

                default:
                    EB.Debug.LogError("Unsupported Redeemer type! Was {0}!", RedeemerType);
                    break;
            }
        }

        #endregion // Public Methods
    }

    #endregion // Private Inner Classes

    #region Window overrides

    protected override void SetupWindow()
    {
        base.SetupWindow();

        // Missing or wrong-typed init data ends in one of the else branches below, which log and
        // close the window.
        if (windowInfo.initData != null &&
            windowInfo.initData.data != null)
        {
            object temp = windowInfo.initData.data;
            InitInfo initInfo = temp as InitInfo;
            if (initInfo != null &&
                initInfo.Redeemers != null &&
                initInfo.Redeemers.Count > 0)
            {
                mCards = new List<RewardCardBase>();
				mRedeemerItems = initInfo.Redeemers;
                // Builds the hidden cards and prunes mRedeemerItems. If every redeemer is dropped,
                // as with a list holding only "car" items, the window closes before any
                // transitions or targets are cached.
                SetupCards();

				if (mCards.Count == 0)
				{
					EB.Debug.Log("Filtered out all redeemers. Closing window");
					CloseWindow();
					return;
				}

                // Created only on this path; ProcessNextCard refills it for each card.
                mCurrentTransition = new TransitionData();

                mCurrencyBar = EB.Util.FindComponent<RewardCurrencyBar>(gameObject);
                // Shows the starting amounts; resource cards add to them later through
                // UpdateCurrencyLabels.
                mCurrencyBar.SetData(initInfo.HC, initInfo.SC, initInfo.UP);

                mButtonTarget = EB.Util.GetObjectExactMatch(gameObject, "ButtonContainer");

                mTransition = EB.Util.FindComponent<UITransition>(gameObject);
                // Caches each named transition so HandleClick can test whether it is playing and
                // skip it.
                if (mTransition != null)
                {
                    mButtonUpTransition = mTransition.GetTransition(kButtonsUp);
                    mButtonDownTransition = mTransition.GetTransition(kButtonsDown);

                    mHCFinishTransition = mTransition.GetTransition(kHCFinish);
                    mSCFinishTransition = mTransition.GetTransition(kSCFinish);
                    mUPFinishTransition = mTransition.GetTransition(kUPFinish);

                    mInvFinishTransition = mTransition.GetTransition(kInvFinish);
                }
                else
                {
                    EB.Debug.LogError("Couldn't find a UI Transition on {0}", gameObject);
                }

                // Each button is optional; SetupButton skips any that were not found.
                GameObject buttonContainer = EB.Util.GetObjectExactMatch(gameObject, "ButtonContainer");
                if (buttonContainer != null)
                {
                    mGachaButton = EB.Util.GetObjectExactMatch(buttonContainer, "Gacha");
                    mHurryButton = EB.Util.GetObjectExactMatch(buttonContainer, "Hurry");
                    mCarsButton = EB.Util.GetObjectExactMatch(buttonContainer, "Cars");
                    mPartsButton = EB.Util.GetObjectExactMatch(buttonContainer, "Parts");
                    mVUButton = EB.Util.GetObjectExactMatch(buttonContainer, "VUs");
                }

                // A click on the input catcher's collider hurries the sequence along through
                // HandleClick.
                GameObject inputCatcher = EB.Util.GetObjectExactMatch(gameObject, "InputCatcher");
                GameObject boxGo = EB.Util.FindComponent<BoxCollider>(inputCatcher).gameObject;
                UIEventListener.Get(boxGo).onClick += (go) =>
                {
                    HandleClick();
                };
            }
            else
            {
                EB.Debug.LogError("Init data wasn't a list of redeemers!");
                CloseWindow();
            }
        }
        else
        {
            EB.Debug.LogError("Init data was null!");
            CloseWindow();
        }
    }

    /// <summary>
    /// The reward sequence starts only once the intro animation has ended, beginning at index 0.
    /// </summary>
    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();

        ProcessNextCard();
    }
    #endregion // Window overrides

    #region Private Methods

    /// <summary>
    /// Walks backwards so that removing a dropped redeemer does not shift items still to be
    /// visited. Cards are therefore added last-first, and Reverse restores redeemer order. Example:
    /// [res, car, gs] visits gs, car (removed) and res, giving cards [gs, res], which become [res,
    /// gs] and match the remaining [res, gs].
    /// </summary>
    private void SetupCards()
    {
        for (int i = mRedeemerItems.Count - 1; i >= 0; i--)
        {
            ProcessRedeemer(mRedeemerItems[i]);
        }

        mCards.Reverse();
    }

    private void SetupButton(RewardType type)
    {
        if (mCarsButton != null)
        {
            NGUITools.SetActive(mCarsButton, type == RewardType.CAR);
        }
        if (mGachaButton != null)
        {
            NGUITools.SetActive(mGachaButton, type == RewardType.GACHA);
        }
        if (mPartsButton != null)
        {
            NGUITools.SetActive(mPartsButton, type == RewardType.PART);
        }
        if (mHurryButton != null)
        {
            NGUITools.SetActive(mHurryButton, type == RewardType.HURRY);
        }

    }

    /// <summary>
    /// Each branch either adds exactly one card or removes the item from mRedeemerItems, which
    /// keeps the two lists aligned.
    /// </summary>
    private void ProcessRedeemer(RedeemerItem item)
    {
        switch (item.Type)
        {
            case "inv":
                ProcessInventoryRedeemer(item);
                break;
            case "res":
                ProcessResourceRedeemer(item);
                break;
            case "gs":
                ProcessGachaRedeemer(item);
                break;
            case "car":
                ProcessCarRedeemer(item);
                break;
            case "repairallcars":
                mRedeemerItems.Remove(item);
                break;
            default:
                EB.Debug.LogError("Unsupported redeemer item type! Was {0}", item.Type);
                mRedeemerItems.Remove(item);
                break;
        }
    }

    /// <summary>
    /// The Data prefix picks the card: "hurry" gives a hurry card, "vu_" gives a VU card when
    /// VUPrefab is set, and anything else goes through PerformanceUpgradeManager and is dropped
    /// when that returns null.
    /// </summary>
    private void ProcessInventoryRedeemer(RedeemerItem item)
    {
        if (item.Data.StartsWith("hurry"))
        {
            HurryItemRewardCard card = NGUITools.AddChild(gameObject,
                                                      HurryItemPrefab).GetComponent<HurryItemRewardCard>();

            card.SetData(item);

            mCards.Add(card);

            NGUITools.SetActive(card.gameObject, false);
        }
        else if (item.Data.StartsWith("vu_"))
        {
            if (VUPrefab != null)
            {
                VURewardCard card = NGUITools.AddChild(gameObject,
                                                       VUPrefab).GetComponent<VURewardCard>();

                card.SetData(item);
                mCards.Add(card);
                NGUITools.SetActive(card.gameObject, false);
            }
            else
            {
                mRedeemerItems.Remove(item);
            }
        }
        else
        {
            InventoryRedeemerTranslator.InventoryRedeemerItemData data = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);

            if (data != null)
            {
                Inventory.CardItem card = NGUITools.AddChild(gameObject,
                                                            UpgradePartPrefab).GetComponent<Inventory.CardItem>();

                Inventory.CardItem.ItemData itemData = new Inventory.CardItem.ItemData();
                itemData.Category = data.Category;
                itemData.CarClass = data.CarClass;
                itemData.Rank = data.Rank;
                itemData.Count = item.Quantity;
                itemData.HideItemCount = true;
                itemData.HideTreeStages = true;
                itemData.HideClassSprite = false;
                itemData.DisplayRewardQuantity = true;

                card.SetData(itemData);

                mCards.Add(card);

                NGUITools.SetActive(card.gameObject, false);
            }
            else
            {
                mRedeemerItems.Remove(item);
            }
        }
    }

    /// <summary>
    /// Resource redeemers always get a card; TransitionData.SetData resolves the currency kind from
    /// item.Data later.
    /// </summary>
    private void ProcessResourceRedeemer(RedeemerItem item)
    {
        CurrencyRewardCard.ItemInfo info = new CurrencyRewardCard.ItemInfo();
        info.Redeemer = item;
        info.Quantity = item.Quantity;

        CurrencyRewardCard card = NGUITools.AddChild(gameObject,
                                                    CurrencyPrefab).GetComponent<CurrencyRewardCard>();

        card.SetData(info);
        mCards.Add(card);

        NGUITools.SetActive(card.gameObject, false);
    }

    /// <summary>
    /// Data is treated as a gacha token. An unknown token drops the item; a known token creates a
    /// card and also sets the profile's new-token flag.
    /// </summary>
    private void ProcessGachaRedeemer(RedeemerItem item)
    {
        GachaBox gacha = Hub.Instance.GachaManager.GetBoxForToken(item.Data);

        if (gacha != null)
        {
            Profile.Instance.HasNewGachaToken = true;

            GachaRewardCard card = NGUITools.AddChild(gameObject,
                                                    GachaCardPrefab).GetComponent<GachaRewardCard>();

            card.SetData(gacha, 0);
            mCards.Add(card);
            NGUITools.SetActive(card.gameObject, false);
        }
        else
        {
            mRedeemerItems.Remove(item);
        }
    }

    /// <summary>
    /// Car redeemers are always removed here, so they never produce a card.
    /// </summary>
    private void ProcessCarRedeemer(RedeemerItem item)
    {
        mRedeemerItems.Remove(item);
    }

    /// <summary>
    /// Runs once per card: first from OnIntroTransitionComplete, then from the finish-transition
    /// callback in PlayMoveTransition.
    /// </summary>
    private void ProcessNextCard()
    {
        if (mRedeemerIndex < mCards.Count)
        {
            NGUITools.SetActive(mCards[mRedeemerIndex].gameObject, true);

            mCurrentTransition.SetData(mRedeemerItems[mRedeemerIndex], this);

            // Example: after an "inv" card the button is up. If the next redeemer is "res", the
            // button is lowered first; a second "inv" card reuses the raised button as it is.
            bool needsButtonReset = mButtonUp && mPreviousType != mCurrentTransition.RedeemerType;
            if (needsButtonReset)
            {
                PlayButtonTransitionDown(PerformTransition);
            }
            else
            {
                PerformTransition();
            }

            // Recorded after the transition starts, so the next call compares against this card.
            mPreviousType = mCurrentTransition.RedeemerType;
        }
        else
        {
            // After the last card, a raised button is lowered before the window closes.
            if (mButtonUp)
            {
                PlayButtonTransitionDown(CloseWindow);
            }
            else
            {
                CloseWindow();
            }
        }
    }

    /// <summary>
    /// Raises the button only when this card needs it and it is down; otherwise the card goes
    /// straight to its move.
    /// </summary>
    private void PerformTransition()
    {
        if (mCurrentTransition.NeedsButton && !mButtonUp)
        {
            // The button matches the current redeemer: "inv" with a "hurry" prefix shows Hurry,
            // and any other "inv" shows Parts.
            switch (mRedeemerItems[mRedeemerIndex].Type)
            {
                // Car
                case "car":
                    SetupButton(RewardType.CAR);
                    break;
                // Gacha token
                case "gs":
                    SetupButton(RewardType.GACHA);
                    break;
                // Inventory
                case "inv":
                    if (mRedeemerItems[mRedeemerIndex].Data.StartsWith("hurry"))
                    {
                        SetupButton(RewardType.HURRY);
                    }
                    else
                    {
                        SetupButton(RewardType.PART);
                    }
                    break;

                default: break;
            }
            PlayButtonTransitionUp(PlayMoveTransition);
        }
        else
        {
            PlayMoveTransition();
        }
    }

    /// <summary>
    /// mButtonUp changes only in the completion callback, so it stays true while the down animation
    /// is playing.
    /// </summary>
    private void PlayButtonTransitionDown(EB.Action onFinished)
    {
        mTransition.PlayTransitionByName(kButtonsDown,
                                        EB.SafeAction.Wrap(this, () =>
                                            {
                                                mButtonUp = false;

                                                if (onFinished != null)
                                                {
                                                    onFinished();
                                                }
                                            }), false);
    }

    private void PlayButtonTransitionUp(EB.Action onFinished)
    {
        mTransition.PlayTransitionByName(kButtonsUp,
                                        EB.SafeAction.Wrap(this, () =>
                                            {
                                                mButtonUp = true;

                                                if (onFinished != null)
                                                {
                                                    onFinished();
                                                }
                                            }), false);
    }

    /// <summary>
    /// When the move ends, the card is hidden and the index advanced before the finish transition
    /// plays. The finish transition still comes from mCurrentTransition, which describes the card
    /// that just moved, and its callback then shows the next card.
    /// </summary>
    private void PlayMoveTransition()
    {
        mCards[mRedeemerIndex].PlayMoveTransition(EB.SafeAction.Wrap(this, () =>
        {
            NGUITools.SetActive(mCards[mRedeemerIndex].gameObject, false);

            mRedeemerIndex++;

            mCurrentTransition.FinishTransition.Play(ProcessNextCard, false);
        }));
    }

    #endregion // Private Methods

    #region Callback methods
    /// <summary>
    /// Skips ahead by jumping each running transition to its end. For the three currency finish
    /// transitions, the amount is added first so that skipping still updates the bar.
    /// </summary>
    private void HandleClick()
    {
        if (mButtonUpTransition.IsPlaying)
        {
            mButtonUpTransition.JumpToEnd(false);
        }
        if (mButtonDownTransition.IsPlaying)
        {
            mButtonDownTransition.JumpToEnd(false);
        }
        if (mHCFinishTransition.IsPlaying)
        {
            UpdateCurrencyLabels();
            mHCFinishTransition.JumpToEnd(false);
        }
        if (mSCFinishTransition.IsPlaying)
        {
            UpdateCurrencyLabels();
            mSCFinishTransition.JumpToEnd(false);
        }
        if (mUPFinishTransition.IsPlaying)
        {
            UpdateCurrencyLabels();
            mUPFinishTransition.JumpToEnd(false);
        }
        if (mInvFinishTransition.IsPlaying)
        {
            mInvFinishTransition.JumpToEnd(false);
        }
    }

    /// <summary>
    /// Adds the current card's amount to the bar once; further calls for the same card do nothing
    /// until SetData clears HasAddedResources.
    /// </summary>
    public void UpdateCurrencyLabels()
    {
        if (!mCurrentTransition.HasAddedResources)
        {
            mCurrentTransition.HasAddedResources = true;
            mCurrencyBar.AddCurrency(mCurrentTransition.AmountToAdd, mCurrentTransition.ResourceString);
        }
    }

    #endregion // Callback methods
}
