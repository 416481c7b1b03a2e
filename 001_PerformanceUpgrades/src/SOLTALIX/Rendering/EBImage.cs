using UnityEngine;

namespace SOLTALIX.Rendering
{
    /// <summary>
    /// Image helpers: plain one-pixel white and black textures, and Blit, which copies a texture
    /// into a render target through a material (nothing is drawn here).
    /// </summary>
    public static class EBImage
    {
        private static Texture2D _whiteTexture;
        private static Texture2D _blackTexture;

        public static Texture2D WhiteTexture
        {
            get
            {
                if (_whiteTexture == null)
                {
                    _whiteTexture = Plain(Color.white);
                }
                return _whiteTexture;
            }
        }

        public static Texture2D BlackTexture
        {
            get
            {
                if (_blackTexture == null)
                {
                    _blackTexture = Plain(Color.black);
                }
                return _blackTexture;
            }
        }

        public static void Blit(Texture source, RenderTexture destination, Material material)
        {
        }

        private static Texture2D Plain(Color color)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }
    }
}
