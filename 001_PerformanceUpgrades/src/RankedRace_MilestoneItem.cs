/*
 * Renders one ranked-race milestone row: up to two reward icons, the level and count labels, a
 * status label and one of four background containers. ItemData carries a level's merged redeemers,
 * its count, its completed flag, its state and a list index. Awake caches every child reference
 * and hides the containers and reward objects. After that, SetData fills the reward slots and
 * labels, then calls SetState, which chooses the background, status text and level colour from the
 * completed flag and state. ELITE rows take their own branch: they show the elite icon, hide the
 * rank icon, hide the status label and hide all rewards.
 */
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class RankedRace_MilestoneItem : MonoBehaviour
{
    /// <summary>
    /// UPCOMING, COMPLETE and CURRENT compare a milestone's level with the player's highest
    /// completed level, and ELITE marks the single elite entry.
    /// </summary>
    public enum MilestoneState
    {
        UPCOMING,
        COMPLETE,
        CURRENT,
        ELITE
    }
        
    public class ItemData
    {
        /// <summary>
        /// Redeemers merged for this level. Only the first two are drawn.
        /// </summary>
        public List<RedeemerItem> redeemers;
        public int level;
        public int count;
        public bool complete;
        /// <summary>
        /// Position used to alternate lite and dark backgrounds.
        /// </summary>
        public int index;
        public MilestoneState state;

        private bool _enabled;

        /// <summary>
        /// A null redeemer leaves the list empty, which is how the elite entry is built.
        /// </summary>
        public ItemData(int level, int count, bool complete, MilestoneState state, RedeemerItem redeemer, int index)
        {
            redeemers = new List<RedeemerItem>();
            this.level = level;
            this.count = count;
            this.complete = complete;
            this.state = state;
            this.index = index;
            if (redeemer != null)
            {
                redeemers.Add(redeemer);
            }
        }
    }

    /// <summary>
    /// Set by CacheReferences in Awake. Until then, SetData only stores the data.
    /// </summary>
    private bool _referencesCached = false;
    private List<ShowCurrency> _currencyObj;
    private UILabel _levelLabel;
    private UILabel _countLabel;
    private UILabel _wonLabel;
    private GameObject _iconRank;
    private GameObject _iconElite;
    private GameObject _completeIcon0;
    private GameObject _completeIcon1;
    private GameObject _activeState;
    private GameObject _completeState;
    private GameObject _liteState;
    private GameObject _darkState;
    public ItemData itemData { get; private set; }
    private bool _isEnabled = true;
    static Dictionary<string, int> _redeemerHeights;

    public bool HandleInput(FocusManager.UIInput input)
    {
        //add any input handling here
        return false;
    }

    //setup public functions
    public bool IsEnabled()
    {
        return _isEnabled;
    }

    /// <summary>
    /// The complete colour is used for completed and current rows. The incomplete colour is used
    /// for the others.
    /// </summary>
    public Color IncompleteLevelColor;
    public Color CompleteLevelColor;

    /// <summary>
    /// RedeemerIconHeight, GachaSpinTextureHeight and CarIconHeight are icon sizes chosen per
    /// redeemer type in SetData. RedeemerQtyLabelSize is the quantity label size passed with every
    /// icon.
    /// </summary>
    public int RedeemerIconHeight;
    public int GachaSpinTextureHeight;
    public int RedeemerQtyLabelSize;
    public int CarIconHeight;

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }
    public void SetData(ItemData data)
    {
        itemData = data;
        if (!_referencesCached)
        {
            return;
        }

        // Both slots are hidden first, so a row reused from the pool with fewer rewards shows no
        // stale icon.
        foreach (ShowCurrency currency in _currencyObj)
        {
            currency.gameObject.SetActive(false);
        }

        if (itemData.redeemers != null && itemData.redeemers.Count > 0)
        {
            // At most two redeemers are shown, matching the two ShowCurrency slots cached in
            // CacheReferences.
            for (int i = 0; i < itemData.redeemers.Count && i < 2; ++i)
            {
                if (_currencyObj.Count >= i)
                {
                    // Any type containing "gs" is passed to Init as an icon URL.
                    bool isIconUrl = itemData.redeemers[i].Type.Contains("gs");

                    int size =0;
                    // "gs" uses the gacha-spin height. "car" and "inv" items whose Data starts
                    // with "vucar_" use the car height. Everything else uses the standard redeemer
                    // height.
                    switch (itemData.redeemers[i].Type)
                    {
                        case "gs": size = GachaSpinTextureHeight; break;
                        case "car": size = CarIconHeight; break;
                        case "inv":
                            if (itemData.redeemers[i].Data.StartsWith("vucar_"))
                            {
                                size = CarIconHeight;
                            }
                            else
                            {
                                size = RedeemerIconHeight;
                            }
                            break;
                        default: size = RedeemerIconHeight; break;
                    }
                    _currencyObj[i].gameObject.SetActive(true);
                    _currencyObj[i].Init(itemData.redeemers[i], size, isIconUrl, RedeemerQtyLabelSize);
                    _currencyObj[i].CurrencyIconSize = ShowCurrency.IconSize.MEDIUM;
                }
            }
            AlignUIElements rewardAlign = EB.Util.FindComponent<AlignUIElements>(gameObject, "RewardAlign");
            if (rewardAlign != null)
            {
                // Repositioning is deferred to the next frame, after the slots above have been
                // activated and initialized.
                EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, ()=>
                {
                    rewardAlign.Reposition();
                }));
            }
        }

        // The elite entry shows a fixed ID string in place of a level number.
        _levelLabel.text = itemData.state == MilestoneState.ELITE ? "ID_UI_RANKED_RACES_ELITE" : data.level.ToString();
        _countLabel.text = data.count.ToString();

        // The first completed icon shows for completed rows and also for the current one.
        bool showComplete0 = data.complete || itemData.state == MilestoneState.CURRENT;
        // The elite entry has no redeemers, so this icon is left as it was.
        if (itemData.redeemers.Count >= 1)
        {
            NGUITools.SetActive(_completeIcon0, showComplete0);
        }
        SetState();
    }

    void SetState()
    {
        // Every container is hidden, and the elite-only changes are undone, before one layout is
        // applied. This matters because rows are reused.
        DisableStates();
        _iconElite.SetActive(false);
        _iconRank.SetActive(true);
        _wonLabel.gameObject.SetActive(true);

        // Completed non-elite rows take priority over CURRENT. So for an elite player the current
        // level, which is marked complete, shows as won.
        if (itemData.complete && itemData.state != MilestoneState.ELITE)
        {
            NGUITools.SetActive(_completeState, true);
            _wonLabel.text = "ID_UI_RANKED_RACES_MILESTONE_WON";
            _levelLabel.color = CompleteLevelColor;
        }
        else if (itemData.state == MilestoneState.CURRENT)
        {
            // Reached only by a CURRENT row that is not complete, which means the player is not
            // elite.
            NGUITools.SetActive(_activeState, true);
            _wonLabel.text = "ID_UI_RANKED_RACES_CURRENT_MILESTONE";
            _levelLabel.color = CompleteLevelColor;
        }
        else
        {
            _wonLabel.text = "ID_UI_RANKED_RACES_MILESTONE_REWARD";
            _levelLabel.color = IncompleteLevelColor;
            // Upcoming rows and the elite row alternate backgrounds: even index uses lite and odd
            // uses dark. The elite entry has index 0, so it gets lite.
            if (itemData.index % 2 == 0)
            {
                NGUITools.SetActive(_liteState, true);
            }
            else
            {
                NGUITools.SetActive(_darkState, true);
            }

            if (itemData.state == MilestoneState.ELITE)
            {
                _iconElite.SetActive(true);
                _iconRank.SetActive(false);
                _wonLabel.gameObject.SetActive(false);
                // For an elite player the elite row also turns on the active container and uses
                // the complete colour.
                if (itemData.complete)
                {
                    NGUITools.SetActive(_activeState, true);
                    _levelLabel.color = CompleteLevelColor;
                }

                // Reward slots are hidden again because the elite row has no rewards to show.
                foreach (ShowCurrency currency in _currencyObj)
                {
                    currency.gameObject.SetActive(false);
                }
            }
        }
    }

    void DisableStates()
    {
        NGUITools.SetActive(_activeState, false);
        NGUITools.SetActive(_completeState, false);
        NGUITools.SetActive(_liteState, false);
        NGUITools.SetActive(_darkState, false);
    }

    void CacheReferences()
    {
        _activeState = EB.Util.GetObjectExactMatch(gameObject, "ContainerActive");
        _completeState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDone");
        _liteState = EB.Util.GetObjectExactMatch(gameObject, "ContainerLite");
        _darkState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDark");
        // Containers start hidden until SetState chooses one.
        DisableStates();

        _currencyObj = new List<ShowCurrency>();
        _currencyObj.Add(EB.Util.FindComponent<ShowCurrency>(this.gameObject, "ShowCurrency0"));
        _currencyObj.Add(EB.Util.FindComponent<ShowCurrency>(this.gameObject, "ShowCurrency1"));
        foreach (ShowCurrency currency in _currencyObj)
        {
            currency.gameObject.SetActive(false);
        }

        _iconRank = EB.Util.GetObjectExactMatch(gameObject, "IconRank");
        _iconElite = EB.Util.GetObjectExactMatch(gameObject, "EliteIcon");
        _levelLabel = EB.Util.FindComponent<UILabel>(gameObject, "LevelLabel");
        _countLabel = EB.Util.FindComponent<UILabel>(gameObject, "CountLabel");
        _wonLabel = EB.Util.FindComponent<UILabel>(gameObject, "MilestoneLabel");

        _completeIcon0 = EB.Util.GetObjectExactMatch(gameObject, "IconComplete0");
        _completeIcon1 = EB.Util.GetObjectExactMatch(gameObject, "IconComplete1");
        
        // Rows start with the rank icon visible and the elite icon hidden, the same defaults
        // SetState restores.
        _iconElite.SetActive(false);
        _iconRank.SetActive(true);
        _referencesCached = true;
    }

    private void Awake()
    {
        CacheReferences();
    }
}
