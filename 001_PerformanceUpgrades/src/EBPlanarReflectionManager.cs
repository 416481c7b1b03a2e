using UnityEngine;

/// <summary>
/// The planar (road) reflection's settings from the scene's render settings: how its camera clears
/// and its fade ramp. Nothing is drawn here.
/// </summary>
public class EBPlanarReflectionManager
{
    public enum eCLEAR_MODE
    {
        SOLID_COLOR,
        SKYBOX
    }

    private static EBPlanarReflectionManager _instance;

    private float _ramp;
    private Color _backgroundColor;
    private eCLEAR_MODE _clearMode;

    public static EBPlanarReflectionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EBPlanarReflectionManager();
            }
            return _instance;
        }
    }

    public void SetPlanarReflectionRamp(float ramp)
    {
        _ramp = ramp;
    }

    public void SetBackgroundColor(Color color)
    {
        _backgroundColor = color;
    }

    public void SetClearMode(eCLEAR_MODE clearMode)
    {
        _clearMode = clearMode;
    }
}
