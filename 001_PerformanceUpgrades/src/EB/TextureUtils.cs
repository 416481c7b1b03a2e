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

        /// <summary>
        /// What the camera sees, rendered into a new texture of the given size (with blur, each
        /// pixel is then the mean of the 5 by 5 pixels around it). Null without a camera.
        /// </summary>
        public static Texture2D TakeScreenshot(Camera camera, int width, int height, bool mipmaps, bool blur)
        {
            if (camera == null)
            {
                return null;
            }
            RenderTexture target = new RenderTexture(width, height, 24);
            RenderTexture previousTarget = camera.targetTexture;
            camera.targetTexture = target;
            camera.Render();
            camera.targetTexture = previousTarget;
            Texture2D screenshot = FromRenderTexture(target, mipmaps, false);
            target.Release();
            UnityEngine.Object.Destroy(target);
            if (blur)
            {
                BoxBlur(screenshot, 2);
            }
            return screenshot;
        }

        static void BoxBlur(Texture2D texture, int radius)
        {
            int width = texture.width;
            int height = texture.height;
            Color[] pixels = texture.GetPixels();
            Color[] across = new Color[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color sum = Color.clear;
                    int count = 0;
                    for (int i = Mathf.Max(0, x - radius); i <= Mathf.Min(width - 1, x + radius); i++)
                    {
                        sum += pixels[y * width + i];
                        count++;
                    }
                    across[y * width + x] = sum * (1f / count);
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color sum = Color.clear;
                    int count = 0;
                    for (int j = Mathf.Max(0, y - radius); j <= Mathf.Min(height - 1, y + radius); j++)
                    {
                        sum += across[j * width + x];
                        count++;
                    }
                    pixels[y * width + x] = sum * (1f / count);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
        }

        public static byte[] ToPNG(Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
