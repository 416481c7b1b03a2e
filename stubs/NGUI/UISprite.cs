// Stand-in for the NGUI toolkit: UISprite, a widget showing one sprite of an atlas by name.
public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;

    // Sizes the widget to the sprite's size in its atlas, when the atlas has that sprite.
    public override void MakePixelPerfect()
    {
        UISpriteData sprite = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (sprite == null || sprite.width <= 0 || sprite.height <= 0)
        {
            return;
        }
        width = sprite.width;
        height = sprite.height;
    }
}
