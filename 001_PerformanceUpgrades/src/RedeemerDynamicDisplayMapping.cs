using EB.Sparx;
using UnityEngine;

/// <summary>
/// A display mapping whose texture, label and description come from callbacks: it applies to the
/// redeemer items of its Type whose Data matches Tag ("*" for any) and that the Filter, if given,
/// lets through. A callback left null gives an empty string.
/// </summary>
public class RedeemerDynamicDisplayMapping : IRedeemerDisplayMapping
{
    public delegate string TextureDelegate(RedeemerItem item, string tag);
    public delegate string TextDelegate(RedeemerItem item);
    public delegate bool FilterDelegate(RedeemerItem item);

    public readonly string Type;
    public readonly string Tag;
    public readonly TextureDelegate TextureCallback;
    public readonly TextDelegate LabelCallback;
    public readonly TextDelegate DescCallback;
    public readonly TextureDelegate OverlayCallback;
    public readonly Color DetailLayoutColor;
    public readonly Color CompactLayoutColor;
    public readonly FilterDelegate Filter;

    public RedeemerDynamicDisplayMapping(string Type, string Tag, TextureDelegate TextureCallback, TextDelegate LabelCallback, TextDelegate DescCallback,
        TextureDelegate OverlayCallback, Color DetailLayoutColor, Color CompactLayoutColor, FilterDelegate Filter = null)
    {
        this.Type = Type;
        this.Tag = Tag;
        this.TextureCallback = TextureCallback;
        this.LabelCallback = LabelCallback;
        this.DescCallback = DescCallback;
        this.OverlayCallback = OverlayCallback;
        this.DetailLayoutColor = DetailLayoutColor;
        this.CompactLayoutColor = CompactLayoutColor;
        this.Filter = Filter;
    }

    public bool Matches(RedeemerItem item)
    {
        return item != null && item.Type == Type && (Tag == "*" || Tag == item.Data) && (Filter == null || Filter(item));
    }
}
