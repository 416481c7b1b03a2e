// Stand-in for the NGUI toolkit: UITexture, a widget showing one texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    // The material the texture is drawn with (a shader's parameters, e.g. desaturation).
    public Material material;

    public override void MakePixelPerfect()
    {
        if (mainTexture == null || mainTexture.width <= 0 || mainTexture.height <= 0)
        {
            return;
        }
        width = mainTexture.width;
        height = mainTexture.height;
    }
}
