/*
 * Shows one visual upgrade entry in a list and reports activation to its owner. ItemData gathers
 * the entry's state from the car and upgrade metadata, the game store and token counts, and
 * SetData copies that state into banners, indicators, labels and the texture. Start caches
 * references to the children; a SetData that arrives earlier is stored and replayed once caching
 * finishes. Clicks on the DragHandler child and Enter from controller focus both go through
 * OnItemClicked. It plays a category sound and then calls onClickCallback unless the item is
 * locked.
 */
using UnityEngine;
using System;
using System.Collections;

namespace VisualUpgrades
{
/// <summary>
/// The UI that goes on the prefab for the visual upgrades item.  This goes on each item in the list.
/// </summary>
public class VisualUpgradeItem : MonoBehaviour, ControllerInputHandler
{
    /// <summary>
    /// Called on activation only when itemData is set and not locked.
    /// </summary>
    public EB.Action onClickCallback = null;

    #region Private members
    /// <summary>
    /// Caching all of the references for the sub-children GameObjects/Components.
    /// </summary>
    private GameObject _highlight = null;
    private GameObject _saleBanner = null;
    private GameObject _newBanner = null;
    private GameObject _lockedContainer = null;
    private GameObject _inCartIndicator = null;
    private GameObject _ownedIndicator = null;
    private GameObject _activeUpgradeIndicator = null;
    private GameObject _tokenCountContainer = null;
    private UITextureRef _itemTexture = null;
    private UILabel _itemNameLabel = null;
    private UILabel _tokenCountLabel = null;

    // Whether the child references have been cached
    private bool _referencesCached = false;

    #endregion

    #region Properties or Fields

    // Cached data associated with this item
    public VisualUpgradeItem.ItemData itemData { get; private set; }
    /// <summary>
    /// Stored and returned by IsEnabled for the focus interface; the item's own click path does not
    /// read it.
    /// </summary>
    private bool _isEnabled = true;

    /// <summary>  Debugging string.  </summary>
    public override string ToString()
    {
        return string.Format("[VisualUpgradeItem: itemData='{0}']",
            itemData != null ? itemData.ToString() : "<null>");
    }
    #endregion

    #region ControllerInputHandler
    /// <summary>
    /// Explicit implementation so the interface's gameObject resolves to this component's own
    /// GameObject.
    /// </summary>
    GameObject ControllerInputHandler.gameObject { get { return base.gameObject; } }

    public void SetFocus(bool isFocused)
    {
        // _highlight stays null until CacheReferences runs in Start, so focus changes made before
        // then are ignored.
        if (_highlight != null)
        {
            _highlight.SetActive(isFocused);
        }
    }

    public bool HandleInput(FocusManager.UIInput input)
    {
        // Enter is handled like a click; other inputs return false so the caller can handle them.
        if (input == FocusManager.UIInput.Enter)
        {
            this.OnItemClicked(this.gameObject);
            return true;
        }

        return false;
    }

    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }
    #endregion


    #region Data

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public void SetData(ItemData data)
    {
        // Stored first so that CacheReferences can replay it if the children are not cached yet.
        itemData = data;

        if (!_referencesCached)
        {
            return;
        }

        var metaData = data.MetaData;
        // SubstituteMetaData overrides MetaData for the name and icon only; the flags still come
        // from data.
        if (data.SubstituteMetaData != null)
        {
            metaData = data.SubstituteMetaData;
        }
        if (metaData != null)
        {
            _itemNameLabel.text = metaData.visualUpgradeUIName;
            _itemTexture.baseTexturePath = metaData.visualUpgradeUIIconPath;

            // Backup options
            if (String.IsNullOrEmpty(_itemTexture.baseTexturePath))
            {
                // An upgrade with no icon path uses the item's fallback texture instead.
                _itemTexture.baseTexturePath = data.FallbackTexture;
            }

            _saleBanner.SetActive(data.IsOnSale);
            _newBanner.SetActive(data.IsNew);
            _lockedContainer.SetActive(data.IsLocked);
            _inCartIndicator.SetActive(data.IsInCart);
            // Owned and equipped never show together: an owned, equipped upgrade shows only
            // ActiveUpgradeIndicator, while an owned, unequipped one shows OwnedIndicator.
            _ownedIndicator.SetActive((data.IsAvailableFree || data.IsOwned) && !data.IsEquipped);
            _activeUpgradeIndicator.SetActive(data.IsEquipped);
            // Tokens show only when the count is above zero and the upgrade is not unlocked for
            // all cars; the label text is updated either way.
            _tokenCountContainer.SetActive(data.HasVUToken && !data.IsUnlockedForAllCars);
            _tokenCountLabel.text = data.VUTokenCount.ToString();
        }
        else
        {
            // Remove VU is constructed without MetaData
            _itemNameLabel.text = "ID_VU_REMOVE";
            _itemTexture.baseTexturePath = data.FallbackTexture;
            // Every banner and indicator is switched off, since this entry has no store or
            // ownership state.
            _saleBanner.SetActive(false);
            _newBanner.SetActive(false);
            _lockedContainer.SetActive(false);
            _inCartIndicator.SetActive(false);
            _ownedIndicator.SetActive(false);
            _activeUpgradeIndicator.SetActive(false);
            _tokenCountContainer.SetActive(false);
        }

    }
    #endregion


    /// <summary>
    /// Quick 'n' gritty private method to cache references needed by this class.
    /// Does not tolerate references not being found.
    /// </summary>
    private void CacheReferences()
    {
        if (_referencesCached)
        {
            return;
        }

        // Cache onscreen reference
        _highlight = EB.Util.GetObjectExactMatch(this.gameObject, "Highlight");
        // The highlight starts hidden until SetFocus turns it on.
        _highlight.SetActive(false);
        _tokenCountContainer = EB.Util.GetObjectExactMatch(this.gameObject, "TokenCount");
        _itemTexture = EB.Util.FindComponentUnder<UITextureRef>(this.gameObject, "ItemTexture");
        _itemNameLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "ItemNameLabel");
        // The label is looked up under the TokenCount container, so that container has to be found
        // first.
        _tokenCountLabel = EB.Util.FindComponentUnder<UILabel>(_tokenCountContainer, "TokenCountLabel");
        _saleBanner = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBanner");
        _newBanner = EB.Util.GetObjectExactMatch(this.gameObject, "NewBanner");
        _lockedContainer = EB.Util.GetObjectExactMatch(this.gameObject, "LockedContainer");
        _inCartIndicator = EB.Util.GetObjectExactMatch(this.gameObject, "InCartIndicator");
        _ownedIndicator = EB.Util.GetObjectExactMatch(this.gameObject, "OwnedIndicator");
        _activeUpgradeIndicator = EB.Util.GetObjectExactMatch(this.gameObject, "ActiveUpgradeIndicator");

        // When the missing texture has loaded, the texture switches to itemData's FallbackTexture,
        // read at load time so it follows the latest SetData.
        _itemTexture.onLoaded += EB.SafeAction.Wrap(this, () =>
        {
            // Check whether this is the missing texture
            if (_itemTexture.MissingTextureLoaded && itemData != null)
            {
               _itemTexture.baseTexturePath = itemData.FallbackTexture;
            }
        });

        // Set before replaying SetData, which returns early while this flag is false.
        _referencesCached = true;

        // Load data if there's already been a SetData
        if (itemData != null)
        {
            SetData(itemData);
        }
    }

    #region MonoBehaviour Methods
    void Start()
    {
        this.CacheReferences();

        //Add listeners for item click
        GameObject clickTarget = EB.Util.GetObjectExactMatch(this.gameObject, "DragHandler");
        // Clicks come from the DragHandler child rather than the root, so that child has to exist
        // under the item.
        UIEventListener.Get(clickTarget).onClick += OnItemClicked;
    }
    #endregion

    /// <summary>
    /// When the item is clicked play the category's sound effect and notify the listener.
    /// </summary>
    /// <param name="go">Go.</param>
    private void OnItemClicked(GameObject go)
    {
        // The sound depends only on the category, even for locked items: a locked SPOILER still
        // plays the spoiler install sound but does not call onClickCallback.
        if (itemData != null)
        {
          var category = itemData.Category;
          EB.Debug.Log("PLAYING SOUND EFFECT FOR CATEGORY = "+category);
          switch (category)
          {  
             case ScreenVUCategory.SCREEN_CATEGORY.BODY_PAINT:
             case ScreenVUCategory.SCREEN_CATEGORY.SPOILER_MATERIAL:
             case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
              UIAudioManager.Instance.PlayAudio("ff7_ui_visual_spray_paint");
              break;
             case ScreenVUCategory.SCREEN_CATEGORY.SPOILER:
              UIAudioManager.Instance.PlayAudio("ff7_ui_visual_install_spoiler");
              break;
             case ScreenVUCategory.SCREEN_CATEGORY.DECAL_BODY:
             case ScreenVUCategory.SCREEN_CATEGORY.DECAL_HOOD:
             case ScreenVUCategory.SCREEN_CATEGORY.VINYL: 
              UIAudioManager.Instance.PlayAudio("ff7_ui_visual_install_decal");
              break;
             case ScreenVUCategory.SCREEN_CATEGORY.RIM_COMBINED:
              UIAudioManager.Instance.PlayAudio("ff7_ui_visual_install_rim");
              break;
             case ScreenVUCategory.SCREEN_CATEGORY.LENSFLARE:
              UIAudioManager.Instance.PlayAudio("ff7_ui_visual_install_underglow");
              break;
             // Any category not listed gets the generic button sound.
             default:
              UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
              break;
          }
        }
        
        if (onClickCallback != null && itemData != null && !itemData.IsLocked)
        {
            onClickCallback();
        }
    }



    #region ItemData
    public class ItemData
    {
        #region Extended Properties
        /// <summary>
        /// IsEquipped, IsInCart and IsOwned are set by the owner after construction; neither
        /// constructor assigns them.
        /// </summary>
        public bool IsEquipped;
        public bool IsInCart;
        public bool IsOwned;
        public CarDB.VisualUpgradeMetaData SubstituteMetaData;
        /// <summary>
        /// Only the first constructor gives this a default path; the second leaves it null until
        /// assigned.
        /// </summary>
        public string FallbackTexture;
        public bool IsOnSale { get; private set; }

        public bool ShouldShowInVUList
        {
            get
            {
                // Unlocked means owned, free for all cars or holding a token. Non-customizable
                // items never show, and hidden ones show only when unlocked: hidden with 2 tokens
                // shows, while hidden and unowned does not.
                bool unlocked = IsOwned || IsAvailableFree || HasVUToken;
                return (IsNonCustomizable == false) && (IsHidden == false || unlocked == true);
            }
        }

        public bool HasVUToken
        {
            get { return VUTokenCount > 0; }
        }

        public int VUTokenCount
        {
            // Queried by VUName on every read, not cached; an item without MetaData queries with
            // an empty name.
            get { return FastUtils.GetVUTokenCount(VUName); }
        }

        public bool IsUnlockedForAllCars
        {
            get { return FastUtils.GetVUIsUnlockedForAllCars(VUName); }
        }
        #endregion

        #region Item Flags

        /**
         * Properties to show flags for certain effects on each item.
         */

        public bool IsAvailableFree { get; private set; }

        public bool IsNew { get; private set; }

        public bool IsLocked { get; private set; }

        public bool IsHidden { get; private set; }

        public bool IsNonCustomizable { get; private set; }

        public int ScreenOrder { get; private set; }

        public VisualUpgrades.ScreenVUCategory.SCREEN_CATEGORY Category { get; private set; }

        public CarDB.VisualUpgradeMetaData MetaData { get; private set; }

        #endregion

        /// <summary>
        /// Builds an entry with no upgrade metadata. Every flag starts false, and only the car's
        /// non-customizable list can set IsNonCustomizable and IsHidden.
        /// </summary>
        public ItemData(VisualUpgrades.ScreenVUCategory.SCREEN_CATEGORY category, CarDB.CarMetaData carMetaData)
        {
            Category = category;
            MetaData = null;
            IsHidden = false;
            IsNonCustomizable = false;
            IsOnSale = false;
            IsNew = false;
            IsLocked = false;
            IsAvailableFree = false;
            ScreenOrder = 0;
            FallbackTexture = "Bundles/UITextures/VisualUpgrade/Vinyl/Common/thumb_nothing";
            if (carMetaData != null)
            {
                IsNonCustomizable = carMetaData.nonCustomizableVUpgradeList.Contains(ScreenVUCategory.ToCarDBCategory(category));
                // IsHidden is still false here, so it simply takes the value of IsNonCustomizable.
                IsHidden |= IsNonCustomizable;
            }
        }
        public ItemData(VisualUpgrades.ScreenVUCategory.SCREEN_CATEGORY category, CarDB.VisualUpgradeMetaData vuMetaData, CarDB.CarMetaData carMetaData)
        {

            Category = category;
            MetaData = vuMetaData;
            // Counts as free when the upgrade is unlocked for all cars.
            IsAvailableFree = FastUtils.GetVUIsUnlockedForAllCars(vuMetaData.visualUpgradeName);

            EB.Sparx.GameStoreItem gameStoreData = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(vuMetaData.visualUpgradeName);
            bool isOnSale = false;
            if (gameStoreData != null)
            {
                // On sale when any pricing has at least one sale entry; the loop stops at the
                // first one.
                foreach (EB.Sparx.GameStorePricing pricing in gameStoreData.Pricings)
                {
                    if (pricing.Sale.Count > 0)
                    {
                        isOnSale = true;
                        break;
                    }
                }
                IsHidden = vuMetaData.visualUpgradeHidden;
            }
            else
            {
                // MetaData is already assigned, so VUName here gives the upgrade name. Without a
                // store item the entry is hidden, though ShouldShowInVUList can still show it when
                // unlocked.
                EB.Debug.LogWarning("Disabling item in VU Store because it has no gameStoreData:" + VUName);
                IsHidden = true;
            }

            if (carMetaData != null)
            {
                IsNonCustomizable = carMetaData.nonCustomizableVUpgradeList.Contains(ScreenVUCategory.ToCarDBCategory(category));
                // The upgrade is non-customizable if either its category or its hash is listed for
                // the car, and either way it is hidden.
                IsNonCustomizable |= carMetaData.nonCustomizableVUpgradeHashList.Contains(vuMetaData.Hash);
                IsHidden |= IsNonCustomizable;
            }

            // The device check runs after the store and car checks and can only add hiding, never
            // clear it.
            IsHidden |= !IsEnabledForDevice();

            IsOnSale = isOnSale;
            IsNew = vuMetaData.visualUpgradeNew;
            IsLocked = vuMetaData.visualUpgradeLocked;
            ScreenOrder = vuMetaData.visualUpgradeUIScreenOrder;
        }

        public string VUName
        {
            get { return MetaData != null ? MetaData.visualUpgradeName : String.Empty; }
        }

        /// <summary>
        /// Compares the device type to the reported system.
        /// </summary>
        /// <returns><c>true</c>, if type is allowed on current device, <c>false</c> otherwise.</returns>
        public bool IsEnabledForDevice()
        {
            // Expects MetaData to be set; the second constructor calls this only after assigning
            // it.
            switch (MetaData.VisualUpgradeDeviceType)
            {
                case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.ANDROID:
                    // We currently treat ALL android devices as "Samsung"
                    return true;
                case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.SAMSUNG:
                    Hashtable deviceInfo = EB.Version.GetDeviceInfo();
                    if (deviceInfo == null)
                    {
                        // No device info, err on the side of showing it.
                        return true;
                    }
                    else
                    {
                        string deviceManufacturer = deviceInfo["manufacturer"] as string;
                        // Compared in upper case, so any casing of the manufacturer name matches;
                        // a missing or non-string value gives false.
                        return (deviceManufacturer != null) && (deviceManufacturer.ToUpper() == "SAMSUNG");
                    }
                case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.IOS:
                    // We won't have any IOS devices for awhile.
                    return false;
                // ALL and any other device type are allowed.
                case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.ALL:
                default:
                    return true;
            }
        }

        public override string ToString()
        {
            return string.Format("[ItemData: IsOnSale={0}, IsNew={1}, IsLocked={2}, IsHidden={3}, ScreenOrder={4}, Category={5}, MetaData={6}, IsOwned={7}, IsOnCart={8}, IsEquipped={9}]",
                IsOnSale, IsNew, IsLocked, IsHidden, ScreenOrder, Category, MetaData, IsOwned, IsInCart, IsEquipped);
        }

    }
    #endregion


}
}
