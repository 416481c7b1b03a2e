// Stand-in for the NGUI toolkit: NGUIText, text alignment and the measuring of printed text. No font is
// loaded here, so each character is taken as half the font size wide and a line as the font size high.
using System;
using System.Text;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
        Justified,
    }

    public const float GlyphWidthPerFontSize = 0.5f;

    // The text without NGUI's [rrggbb], [-], [b], [i], [u], [s], [sub], [sup], [c], [url=…] markup.
    public static string StripSymbols(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
        {
            return text ?? string.Empty;
        }
        StringBuilder sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            int length = text[i] == '[' ? SymbolLength(text, i) : 0;
            if (length > 0)
            {
                i += length;
            }
            else
            {
                sb.Append(text[i]);
                ++i;
            }
        }
        return sb.ToString();
    }

    private static int SymbolLength(string text, int index)
    {
        int close = text.IndexOf(']', index);
        if (close < 0)
        {
            return 0;
        }
        string inner = text.Substring(index + 1, close - index - 1).ToLowerInvariant();
        switch (inner)
        {
            case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
            case "sub": case "/sub": case "sup": case "/sup": case "c": case "/c": case "/url":
                return close - index + 1;
        }
        if (inner.StartsWith("url="))
        {
            return close - index + 1;
        }
        if (inner.Length == 6 || inner.Length == 8)
        {
            foreach (char ch in inner)
            {
                if (!Uri.IsHexDigit(ch))
                {
                    return 0;
                }
            }
            return close - index + 1;
        }
        return 0;
    }

    // The size of the text once printed, wrapped at maxWidth (no wrapping when maxWidth <= 0).
    public static Vector2 CalculatePrintedSize(string text, int fontSize, int maxWidth)
    {
        string plain = StripSymbols(text);
        if (plain.Length == 0)
        {
            return Vector2.zero;
        }
        float advance = fontSize * GlyphWidthPerFontSize;
        int lines = 0;
        float widest = 0f;
        foreach (string paragraph in plain.Split('\n'))
        {
            float lineWidth = 0f;
            ++lines;
            foreach (string word in paragraph.Split(' '))
            {
                float wordWidth = word.Length * advance;
                float spaced = lineWidth > 0f ? lineWidth + advance + wordWidth : wordWidth;
                if (maxWidth <= 0 || spaced <= maxWidth || lineWidth == 0f && wordWidth <= maxWidth)
                {
                    lineWidth = spaced;
                }
                else
                {
                    if (lineWidth > 0f)
                    {
                        widest = Mathf.Max(widest, lineWidth);
                        ++lines;
                    }
                    // A word longer than the line breaks over as many lines as it needs.
                    int perLine = Mathf.Max(1, Mathf.FloorToInt(maxWidth / advance));
                    int extraLines = (word.Length - 1) / perLine;
                    lines += extraLines;
                    if (extraLines > 0)
                    {
                        widest = Mathf.Max(widest, perLine * advance);
                    }
                    lineWidth = (word.Length - extraLines * perLine) * advance;
                }
            }
            widest = Mathf.Max(widest, lineWidth);
        }
        return new Vector2(widest, lines * fontSize);
    }
}
