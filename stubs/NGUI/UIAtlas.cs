// Stand-in for the NGUI toolkit: UIAtlas, a named list of sprites. No atlas art is loaded here, so an
// atlas holds only the sprite entries that code puts in it.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    // Another atlas this one stands for; lookups go to it when set.
    public UIAtlas replacement;

    public UISpriteData GetSprite(string name)
    {
        if (replacement != null)
        {
            return replacement.GetSprite(name);
        }
        foreach (UISpriteData sprite in spriteList)
        {
            if (sprite != null && sprite.name == name)
            {
                return sprite;
            }
        }
        return null;
    }
}

// Stand-in for the NGUI toolkit: one sprite's entry in an atlas.
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
}
