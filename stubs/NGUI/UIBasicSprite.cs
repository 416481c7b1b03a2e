// Stand-in for the NGUI toolkit: UIBasicSprite, what sprites and textures share: draw type, fill and flip.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
        Advanced,
    }

    public enum AdvancedType
    {
        Invisible,
        Sliced,
        Tiled,
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    private float _fillAmount = 1f;

    public Type type = Type.Simple;
    public Flip flip = Flip.Nothing;
    public AdvancedType centerType = AdvancedType.Sliced;
    public bool invert;

    public float fillAmount
    {
        get { return _fillAmount; }
        set { _fillAmount = Mathf.Clamp01(value); }
    }
}
