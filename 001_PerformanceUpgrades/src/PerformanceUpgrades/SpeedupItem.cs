/*
 * Drives one speed-up item card. SetData stores an ItemData and, once child references are cached,
 * fills the labels, shows or hides the count, use, buy and price-tag objects, picks the button and
 * price text, and styles the art by quality. Start waits for the object's UI dependencies, then
 * caches references, wires the buy and use buttons to the OnBuyClick and OnUseClick callbacks, and
 * re-applies whatever data was stored earlier. SetData may therefore be called before Start
 * finishes: the data is kept and drawn once setup completes.
 */
using System;
using System.Collections.Generic;
using EB;
using UnityEngine;

namespace PerformanceUpgrades
{
    public class SpeedupItem : MonoBehaviour
    {
        /// <summary>
        /// Display data for one card: QualityIndex selects the top sprite, background sprite and
        /// circle color from UITuning, and HardCurrencyCost chooses between the use/free and
        /// buy-and-use presentations.
        /// </summary>
        public class ItemData
        {
            public int ItemTimeReduction;
            public int ItemCount;
            public EB.Sparx.GameStorePricing Pricing;
            public string Name;
            public string Title;
            public string Description;
            public long HardCurrencyCost;
            public int QualityIndex;
            public bool IsFreeHurry = false;
        }

        public ItemData itemData;

        /// <summary>
        /// Invoked with this card as argument when the buy or use button is clicked; if left null,
        /// a click does nothing.
        /// </summary>
        public EB.Action<SpeedupItem> OnBuyClick;
        public EB.Action<SpeedupItem> OnUseClick;

        UILabel _descriptionLabel;
        UILabel _speedUpTimeLabel;
        UILabel _itemCountValueLabel;
        UILabel _hardCurrencyLabel;
        UISprite _bgArtTopCard;
        UISprite _bgArtBackground;
        UISprite _bgArtCircle;
        SharedComponentButtonInputHandler _buyButton;
        GameObject _itemCountContainer;
        GameObject _useButtonContainer;
        GameObject _buyButtonContainer;
        GameObject _priceTagContainer;
        /// <summary>
        /// Set only by CacheReferences; until then SetData records the data but draws nothing.
        /// </summary>
        bool _referencesCached = false;

        public void SetData(ItemData data)
        {
            itemData = data;

            // Null data is still stored, but the UI keeps whatever it showed before.
            if (!_referencesCached || data == null)
            {
                return;
            }

            _itemCountContainer.SetActive(data.ItemCount > 0);
            _itemCountValueLabel.text = data.ItemCount.ToString();
            _speedUpTimeLabel.text = data.Title;
            _descriptionLabel.text = data.Description;
            // The use button appears only when at least one item is owned, and its handler is
            // re-enabled on every call.
            _useButtonContainer.SetActive(data.ItemCount > 0);
            SharedComponentButtonInputHandler useButtonHandler =
                _useButtonContainer.FindComponent<SharedComponentButtonInputHandler>();
            if (useButtonHandler != null)
            {
                useButtonHandler.SetEnabled(true);
            }
            // Buy shows when none are owned and the cost is not negative, or when IsFreeHurry is
            // set. For example, count 0 and cost 50 shows buy and the price tag; count 2 and cost
            // 50 hides them; count 0 and cost -1 hides them unless it is a free hurry.
            _buyButtonContainer.SetActive((data.ItemCount < 1 && data.HardCurrencyCost >= 0) || data.IsFreeHurry);
            // The price tag follows the buy container, so both are always shown or hidden
            // together.
            _priceTagContainer.SetActive(_buyButtonContainer.activeSelf);

            // Suffixing data.Name gives each card's buttons distinct object names.
            _useButtonContainer.name = "UseButton_" + data.Name;
            _buyButtonContainer.name = "BuyButton_" + data.Name;

            // A cost of 0 or less shows the use label with the free text; a cost of 120 shows the
            // buy-and-use label with "120".
            if (data.HardCurrencyCost <= 0)
            {
                _buyButton.SetLabelContents("ID_UI_COMMON_USE");
                _hardCurrencyLabel.text = "ID_UI_COMMON_FREE";
            }
            else
            {
                _buyButton.SetLabelContents("ID_UI_COMMON_BUY_AND_USE");
                _hardCurrencyLabel.text = data.HardCurrencyCost.ToString();
            }
            
            _bgArtTopCard.spriteName = UITuning.Instance.GetSpeedupTopSpriteName(data.QualityIndex);
            _bgArtCircle.color = UITuning.Instance.GetSpeedupQualityColor(data.QualityIndex);
            _bgArtBackground.spriteName = UITuning.Instance.GetSpeedupBackgroundSpriteName(data.QualityIndex);
        }

        private void Start()
        {
            // Order matters here: SetupInputHandling reads the containers that CacheReferences
            // fills, and SetData comes last because it draws only once _referencesCached is true.
            EB.Action uiDependenciesSucceeded = () =>
            {
                CacheReferences();
                SetupInputHandling();
                SetData(itemData);
            };

            List<UIDependency> uiDependencies = EB.UIUtils.GetUIDependencies(this);

            EB.UIUtils.WaitForUIDependencies(uiDependenciesSucceeded, uiDependencies);
        }

        void CacheReferences()
        {
            _descriptionLabel = gameObject.FindComponentUnder<UILabel>("DescriptionLabel");
            _speedUpTimeLabel = gameObject.FindComponentUnder<UILabel>("SpeedUpTimeLabel");
            _itemCountValueLabel = gameObject.FindComponentUnder<UILabel>("ItemCountValueLabel");
            _hardCurrencyLabel = gameObject.FindComponentUnder<UILabel>("HardCurrencyLabel");
            _bgArtTopCard = gameObject.FindComponentUnder<UISprite>("BgTop");
            _bgArtCircle = gameObject.FindComponentUnder<UISprite>("Circle");
            _bgArtBackground = gameObject.FindComponentUnder<UISprite>("Background");

            _itemCountContainer = gameObject.GetObjectExactMatch("ItemCount");
            _buyButtonContainer = gameObject.GetObjectExactMatch("BuyButton");
            _useButtonContainer = gameObject.GetObjectExactMatch("UseButton");
            _priceTagContainer = gameObject.GetObjectExactMatch("PriceTag");

            // This is the same handler that SetupInputHandling subscribes to; SetData swaps its
            // label text.
            _buyButton = _buyButtonContainer.FindComponent<SharedComponentButtonInputHandler>();

            _referencesCached = true;
        }

        void SetupInputHandling()
        {
            SharedComponentButtonInputHandler inputHandler = _buyButtonContainer.FindComponent<SharedComponentButtonInputHandler>();
            // The handlers read OnBuyClick and OnUseClick at click time, so callbacks can be
            // assigned after setup.
            inputHandler.onClick += SafeAction.Wrap<GameObject>(this,
                (GameObject caller) =>
                {
                    if (OnBuyClick != null)
                    {
                        OnBuyClick(this);
                    }
                });

            inputHandler = _useButtonContainer.FindComponent<SharedComponentButtonInputHandler>();
            inputHandler.onClick += SafeAction.Wrap<GameObject>(this,
                (GameObject caller) =>
                {
                    if (OnUseClick != null)
                    {
                        OnUseClick(this);
                    }
                });
        }
    }
}
