// Stand-in for the NGUI toolkit: UILabel, a widget showing text. It keeps its text, colour, size and
// layout settings, and measures its printed size with NGUIText.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    private string _text = string.Empty;
    private int _fontSize = 16;
    private Overflow _overflow = Overflow.ShrinkContent;

    // The font set the label draws with.
    public FontSelector selectorFont;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public string text
    {
        get { return _text; }
        set
        {
            _text = value ?? string.Empty;
            ResizeToText();
        }
    }

    public int fontSize
    {
        get { return _fontSize; }
        set
        {
            _fontSize = Mathf.Max(0, value);
            ResizeToText();
        }
    }

    public Overflow overflowMethod
    {
        get { return _overflow; }
        set
        {
            _overflow = value;
            ResizeToText();
        }
    }

    // The size the text takes once printed, wrapped at the label's width unless it grows freely.
    public Vector2 printedSize
    {
        get
        {
            int maxWidth = _overflow == Overflow.ResizeFreely ? 0 : width;
            return NGUIText.CalculatePrintedSize(_text, _fontSize, maxWidth);
        }
    }

    public override void MakePixelPerfect()
    {
        Vector2 size = NGUIText.CalculatePrintedSize(_text, _fontSize, 0);
        SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
    }

    private void ResizeToText()
    {
        if (_overflow == Overflow.ResizeFreely)
        {
            Vector2 size = NGUIText.CalculatePrintedSize(_text, _fontSize, 0);
            SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
        }
        else if (_overflow == Overflow.ResizeHeight)
        {
            height = Mathf.CeilToInt(printedSize.y);
        }
    }
}
