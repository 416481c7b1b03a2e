using EB.Sparx;
using UnityEngine;

/// <summary>
/// One reward shown as an icon with its quantity beside it: the icon is the texture the item's
/// display mapping names, or for an icon URL (gacha tokens) the token image of its box, taken as
/// given; it is drawn at the height asked for, and the quantity label at the font size asked for.
/// </summary>
public class ShowCurrency : MonoBehaviour
{
    /// <summary>The currencies a reward can be paid in.</summary>
    public enum CurrencyTypes
    {
        HC,
        SC,
        UP,
    }

    public enum IconSize
    {
        // The icon fills a square of the height it was given.
        MEDIUM,
    }

    private UITextureRef _icon;
    private UILabel _quantityLabel;
    private IconSize _iconSize;

    public IconSize CurrencyIconSize
    {
        get { return _iconSize; }
        set
        {
            _iconSize = value;
            CacheReferences();
            if (_icon != null)
            {
                _icon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                _icon.width = _icon.height;
            }
        }
    }

    public void Init(RedeemerItem item, int iconSize, bool isIconUrl, int fontSize)
    {
        CacheReferences();

        if (_icon != null)
        {
            string path = Hub.Instance.RedeemerManager.GetTextureName(item);
            if (isIconUrl)
            {
                GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(item.Data);
                path = box != null ? box.TokenImage : path;
            }
            _icon.bypassPostfix = isIconUrl;
            _icon.baseTexturePath = path;
            _icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            _icon.height = iconSize;
        }

        if (_quantityLabel != null)
        {
            _quantityLabel.fontSize = fontSize;
            _quantityLabel.text = item.Quantity.ToString();
        }
    }

    private void CacheReferences()
    {
        if (_icon == null)
        {
            _icon = EB.Util.FindComponentUnder<UITextureRef>(gameObject, "Icon");
            _quantityLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "QuantityLabel");
        }
    }
}
