using UnityEngine;

/// <summary>
/// Helpers the screens share: the game camera under full-screen windows, the icon font's characters.
/// </summary>
public static partial class FastUtils
{
    /// <summary>
    /// Characters of the game's icon font, at their code points in the private use area (beside the
    /// power index glyph U+E107 that the HUD writes directly).
    /// </summary>
    public enum FastSpecialCharacters
    {
        UPGRADE = 0xE108
    }

    // The camera that draws the scene (tagged MainCamera). It is kept while switched off, as the
    // engine no longer reports a disabled camera as the main one.
    private static Camera _gameCamera;

    private static Camera GameCamera
    {
        get
        {
            if (_gameCamera == null)
            {
                _gameCamera = Camera.main;
            }
            return _gameCamera;
        }
    }

    /// <summary>
    /// Switches the scene camera on or off, e.g. off under a screen that covers the whole view.
    /// </summary>
    public static void ActivateGameCamera(bool active)
    {
        Camera camera = GameCamera;
        if (camera != null)
        {
            camera.enabled = active;
        }
    }

    public static bool IsCameraActive()
    {
        Camera camera = GameCamera;
        return camera != null && camera.enabled;
    }

    public static string ToCharacter(FastSpecialCharacters character)
    {
        return ((char)character).ToString();
    }
}
