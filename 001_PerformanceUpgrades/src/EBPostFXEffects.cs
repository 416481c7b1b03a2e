/*
 * Holds one settings object per post effect kind. Each class reports its ePOSTFX kind, which
 * EBPostFXManager.IsActive matches against the instances Get<T> has created, and its setters store
 * the values the render settings pass in into private fields. No setter clamps or checks its
 * input, so a later call replaces the earlier value.
 */
using UnityEngine;

public class EBPostFXBloom : EBPostFX
{
    private float _ramp;
    private Color _color;
    private Color _colorAdd;
    /// <summary>
    /// Bloom intensity starts at 1, unlike the other stored values here, which start at zero or
    /// default, so a bloom fetched before SetBloomIntensity runs still has full intensity.
    /// </summary>
    private float _intensity = 1f;

    public override ePOSTFX Kind
    {
        get { return ePOSTFX.BLOOM; }
    }

    public void SetBloomIntensity(float intensity)
    {
        _intensity = intensity;
    }

    public void SetBloomRamp(float ramp)
    {
        _ramp = ramp;
    }

    /// <summary>
    /// Both colours are replaced together, so changing one means passing the other again.
    /// </summary>
    public void SetBloomColors(Color color, Color colorAdd)
    {
        _color = color;
        _colorAdd = colorAdd;
    }
}

public class EBPostFXVignette : EBPostFX
{
    private float _intensity;

    public override ePOSTFX Kind
    {
        get { return ePOSTFX.VIGNETTE; }
    }

    public void SetVignetteIntensity(float intensity)
    {
        _intensity = intensity;
    }
}

public class EBPostFXWarp : EBPostFX
{
    /// <summary>
    /// Warp intensity is a Vector2 stored whole, unlike the single float intensity of bloom and
    /// vignette.
    /// </summary>
    private Vector2 _intensity;

    public override ePOSTFX Kind
    {
        get { return ePOSTFX.WARP; }
    }

    public void SetWarpIntensity(Vector2 intensity)
    {
        _intensity = intensity;
    }
}

public class EBPostFXColorTint : EBPostFX
{
    private float _desaturate;
    private Color _multiply;
    private Color _add;

    public override ePOSTFX Kind
    {
        get { return ePOSTFX.COLORTINT; }
    }

    public void SetColorTintDesaturate(float desaturate)
    {
        _desaturate = desaturate;
    }

    public void SetColorTintMultiply(Color multiply)
    {
        _multiply = multiply;
    }

    public void SetColorTintAdd(Color add)
    {
        _add = add;
    }
}

public class EBPostFXMotionBlur : EBPostFX
{
    private float _contrast;
    private float _brightness;
    private float _amount;
    private float _ramp;
    private Vector2 _range;
    private float _direction;

    public override ePOSTFX Kind
    {
        get { return ePOSTFX.MOTIONBLUR; }
    }

    public void SetMotionBlurContrast(float contrast)
    {
        _contrast = contrast;
    }

    public void SetMotionBlurBrightness(float brightness)
    {
        _brightness = brightness;
    }

    public void SetMotionBlurAmount(float amount)
    {
        _amount = amount;
    }

    public void SetMotionBlurRamp(float ramp)
    {
        _ramp = ramp;
    }

    public void SetMotionBlurRange(Vector2 range)
    {
        _range = range;
    }

    public void SetMotionBlurDirection(float direction)
    {
        _direction = direction;
    }
}
