using UnityEngine;

namespace EB
{
    public static class TextureUtils
    {
        /// <summary>
        /// A new texture holding a copy of the render texture's pixels. linear only says how a GPU
        /// would sample the copy, not what it holds, so the copy is the same either way.
        /// </summary>
        public static Texture2D FromRenderTexture(RenderTexture source, bool mipmaps, bool linear)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = source;
            Texture2D texture = new Texture2D(source.width, source.height, TextureFormat.ARGB32, mipmaps);
            texture.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0, mipmaps);
            texture.Apply();
            RenderTexture.active = previous;
            return texture;
        }

        public static byte[] ToPNG(Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
