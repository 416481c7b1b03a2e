using UnityEngine;

/// <summary>
/// A scene's render settings (ShaderGlobals is the game's): registered with the render settings
/// manager at Start; while they are the current ones they are loaded and applied once at their
/// first update, then applied every frame.
/// </summary>
public class EBRenderSettingsBase : MonoBehaviour
{
    public EBWorldPainterData.eRENDER_SETTING RenderSetting = EBWorldPainterData.eRENDER_SETTING.Default;

    public virtual void Start()
    {
        SOLTALIX.Rendering.EBRenderSettingsManager.Instance.Register(this);
    }

    private bool _loaded;

    public virtual void Update()
    {
        if (SOLTALIX.Rendering.EBRenderSettingsManager.Instance.GetCurrentRenderSettings() != this)
        {
            return;
        }
        if (!_loaded)
        {
            DidLoad();
            ApplyAtSceneLoad();
            _loaded = true;
        }
        ApplyEveryFrame();
    }

    public virtual void Clone(EBRenderSettingsBase source)
    {
        RenderSetting = source.RenderSetting;
    }

    public virtual void ApplyAtSceneLoad()
    {
    }

    public virtual void ApplyBlend(EBRenderSettingsBase destination, float destinationFactor)
    {
    }

    public virtual void ApplyEveryFrame()
    {
    }

    public virtual void DidLoad()
    {
    }

    public virtual void WillUnload()
    {
    }
}
