using UnityEngine;

/// <summary>
/// Helpers the screens share: the game camera under full-screen windows, the icon font's characters,
/// times and durations, server errors as the player reads them.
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

    /// <summary>A countdown clock, as EB.Localizer.FormatTime ("H:MM:SS", with the days first if asked).</summary>
    public static string FormatTime(double seconds, bool showHours = true, bool showDays = false)
    {
        return EB.Localizer.FormatTime(seconds, showHours, showDays);
    }

    /// <summary>
    /// A length of time in short units ("2d 3h 4m"): every unit down to minutes (or seconds), or
    /// only the two largest ones.
    /// </summary>
    public static string FormatDuration(double seconds, bool showSeconds, bool twoLargestUnits = false)
    {
        if (twoLargestUnits)
        {
            return EB.Localizer.FormatDuration(seconds, showSeconds);
        }

        long total = (long)System.Math.Max(0, System.Math.Floor(seconds));
        long[] values = { total / 86400, total / 3600 % 24, total / 60 % 60, total % 60 };
        string[] ids = { "ID_UI_DURATION_DAYS_SHORT", "ID_UI_DURATION_HOURS_SHORT", "ID_UI_DURATION_MINUTES_SHORT", "ID_UI_DURATION_SECONDS_SHORT" };
        int count = showSeconds ? 4 : 3;
        string text = string.Empty;
        for (int i = 0; i < count; i++)
        {
            if (values[i] != 0)
            {
                text += (text.Length > 0 ? " " : string.Empty) + EB.Localizer.Format(ids[i], values[i]);
            }
        }
        return text.Length > 0 ? text : EB.Localizer.Format(ids[count - 1], 0);
    }

    /// <summary>
    /// The player's text for an error code from the server ("nsf" reads as ID_ERROR_NSF); an error
    /// the string table doesn't know is shown as the server sent it.
    /// </summary>
    public static string LocalizeServerError(string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            return EB.Localizer.GetString("ID_UI_ERROR_UNKNOWN");
        }

        string text;
        return EB.Localizer.GetString("ID_ERROR_" + error.ToUpper(), out text) ? text : error;
    }

    /// <summary>
    /// One of the string table's ids prefix + 1, prefix + 2 … (numbered without gaps), picked at
    /// random; null when the table has none.
    /// </summary>
    public static string GetRandomNumberedStringID(string prefix)
    {
        int count = 0;
        while (EB.Localizer.HasString(prefix + (count + 1)))
        {
            count++;
        }
        return count > 0 ? prefix + Random.Range(1, count + 1) : null;
    }
}
