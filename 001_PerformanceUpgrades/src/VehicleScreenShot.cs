using UnityEngine;

/// <summary>
/// Renders a camera into a texture with alpha, for car thumbnails.
/// </summary>
public static class VehicleScreenShot
{
    public enum eSIZE
    {
        _512 = 512,
        _4096 = 4096,
    }

    /// <summary>
    /// The camera renders over a fully transparent background, so only what it sees is opaque.
    /// </summary>
    public static Texture2D TakeAlphaScreenShot(Camera camera, eSIZE width, eSIZE height)
    {
        RenderTexture target = new RenderTexture((int)width, (int)height, 24);
        RenderTexture previousTarget = camera.targetTexture;
        CameraClearFlags previousFlags = camera.clearFlags;
        Color previousBackground = camera.backgroundColor;

        camera.targetTexture = target;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        camera.Render();

        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = target;
        Texture2D image = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, false);
        image.ReadPixels(new Rect(0, 0, (int)width, (int)height), 0, 0, false);
        image.Apply();
        RenderTexture.active = previousActive;

        camera.targetTexture = previousTarget;
        camera.clearFlags = previousFlags;
        camera.backgroundColor = previousBackground;
        target.Release();
        return image;
    }
}
