using UnityEngine;

namespace VisualUpgrades
{
/// <summary>
/// One visual upgrade in the cart: its icon, name and price (a token, soft or hard currency).
/// Tapping the row shows its delete button (onEnterRemovalState lets the cart hide the others'),
/// tapping that removes it (onRemoveFromCartCallback).
/// </summary>
public class CartItem : MonoBehaviour
{
    public class ItemData
    {
        public CarDB.VisualUpgradeMetaData VUMetaData;
        public ScreenVUCategory.SCREEN_CATEGORY Category;
        public string ItemName;
        public string TexturePath;
        public int softCurrencyPrice;
        public int hardCurrencyPrice;
        // A token the upgrade is paid with instead of currency (empty for none), and how many.
        public string tokenName;
        public int tokenCost;
        public bool showDeleteItemIcon;
    }

    public EB.Action onRemoveFromCartCallback;
    public EB.Action onEnterRemovalState;

    public ItemData itemData { get; private set; }

    private UITextureRef _itemTexture;
    private UILabel _itemNameLabel;
    private UILabel _priceLabel;
    private GameObject _tokenIcon;
    private GameObject _hardCurrencyIcon;
    private GameObject _softCurrencyIcon;
    private GameObject _deleteButton;

    void Awake()
    {
        _itemTexture = EB.Util.FindComponentUnder<UITextureRef>(gameObject, "ItemTexture");
        _itemNameLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "ItemNameLabel");
        _priceLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "PriceLabel");
        _tokenIcon = EB.Util.GetObjectExactMatch(gameObject, "TokenIcon");
        _hardCurrencyIcon = EB.Util.GetObjectExactMatch(gameObject, "HardCurrencyIcon");
        _softCurrencyIcon = EB.Util.GetObjectExactMatch(gameObject, "SoftCurrencyIcon");
        _deleteButton = EB.Util.GetObjectExactMatch(gameObject, "DeleteButton");

        UIEventListener.Get(EB.Util.GetObjectExactMatch(gameObject, "DragHandler")).onClick += OnItemClicked;
        UIEventListener.Get(_deleteButton).onClick += OnDeleteClicked;
    }

    public void SetData(ItemData data)
    {
        itemData = data;
        _itemTexture.baseTexturePath = data.TexturePath;
        _itemNameLabel.text = data.VUMetaData != null ? data.VUMetaData.visualUpgradeUIName : data.ItemName;
        // The price is shown in one kind: tokens, else hard currency if it costs any, else soft.
        bool token = !string.IsNullOrEmpty(data.tokenName);
        bool hard = !token && data.hardCurrencyPrice > 0;
        NGUITools.SetActive(_tokenIcon, token);
        NGUITools.SetActive(_hardCurrencyIcon, hard);
        NGUITools.SetActive(_softCurrencyIcon, !token && !hard);
        int price = token ? System.Math.Max(1, data.tokenCost) : hard ? data.hardCurrencyPrice : data.softCurrencyPrice;
        _priceLabel.text = EB.Localizer.FormatInteger(price, true);
        SetRemovalState(data.showDeleteItemIcon);
    }

    /// <summary>Shows or hides the row's delete button.</summary>
    public void SetRemovalState(bool removing)
    {
        if (itemData != null)
        {
            itemData.showDeleteItemIcon = removing;
        }
        NGUITools.SetActive(_deleteButton, removing);
    }

    private void OnItemClicked(GameObject go)
    {
        bool removing = !_deleteButton.activeSelf;
        SetRemovalState(removing);
        if (removing && onEnterRemovalState != null)
        {
            onEnterRemovalState();
        }
    }

    private void OnDeleteClicked(GameObject go)
    {
        if (onRemoveFromCartCallback != null)
        {
            onRemoveFromCartCallback();
        }
    }
}
}
