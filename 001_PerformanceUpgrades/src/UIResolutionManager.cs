using UnityEngine;

/// <summary>
/// The UI's resolution class (HD art on screens taller than 720 pixels) and the size of the screen
/// in the UI's own units (UIRoot height).
/// </summary>
public class UIResolutionManager : MonoBehaviour
{
    public enum Resolution
    {
        SD,
        HD
    }

    const int HDMinimumHeight = 721;

    public static UIResolutionManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public Resolution CurrentResolution
    {
        get { return Screen.height >= HDMinimumHeight ? Resolution.HD : Resolution.SD; }
    }

    public float GetAspectRatio()
    {
        return Screen.height > 0 ? Screen.width / (float)Screen.height : 1f;
    }

    /// <summary>
    /// UI units per screen pixel.
    /// </summary>
    public float GetPixelSize()
    {
        return Screen.height > 0 ? UIHeight() / (float)Screen.height : 1f;
    }

    /// <summary>
    /// The screen's width and height in UI units.
    /// </summary>
    public Vector2 GetNGUISpaceDimensions()
    {
        float height = UIHeight();
        return new Vector2(height * GetAspectRatio(), height);
    }

    int UIHeight()
    {
        UIRoot root = GetComponentInParent<UIRoot>();
        return root != null ? root.activeHeight : Screen.height;
    }
}
