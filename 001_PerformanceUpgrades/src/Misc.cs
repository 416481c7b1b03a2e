using UnityEngine;

/// <summary>
/// Small device queries.
/// </summary>
public static class Misc
{
    /// <summary>
    /// Screens at or above this density are drawn at twice the pixel size (retina class).
    /// </summary>
    private const float RetinaMinimumDpi = 200.0f;

    /// <summary>
    /// True on a high-density screen. A device that reports no density (0) counts as low density.
    /// </summary>
    public static bool IsRetina()
    {
        return Screen.dpi >= RetinaMinimumDpi;
    }
}
