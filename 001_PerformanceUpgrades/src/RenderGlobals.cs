using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Run-time overrides of the scene's render settings: each post effect and the shadows have
/// override values and a mix (0 = the scene's value, 1 = the override), which ShaderGlobals blends
/// in every frame; plus the shader keywords and the environment blur. Nothing is drawn here.
/// </summary>
public static class RenderGlobals
{
    public enum SHADER_KEYWORD
    {
        EBGCAR_REFLECTION_MOVING,
        EBGCAR_SIM_MODE
    }

    public static float PostFXBloomMix;
    public static float PostFXBloomRamp;
    public static Color PostFXBloomColor = Color.black;

    public static float PostFXVignetteMix;
    public static float PostFXVignetteIntensity;

    public static float PostFXWarpMix;
    public static Vector2 PostFXWarpIntensity;

    public static float PostFXColorTintMix;
    public static float PostFXColorTintDesaturate;
    public static Color PostFXColorTintMultiply = Color.gray;
    public static Color PostFXColorTintAdd = Color.black;

    public static float PostFXMotionBlurMix;
    public static float PostFXMotionBlurContrast;
    public static float PostFXMotionBlurBrightness;
    public static float PostFXMotionBlurAmount;
    public static float PostFXMotionBlurRamp;
    public static Vector2 PostFXMotionBlurRange;
    public static float PostFXMotionBlurDirection;

    public static float ShadowMix;
    public static Color ShadowColor;
    public static Vector3 ShadowOffset;
    public static float ShadowDistanceFallOffStart;
    public static float ShadowDistanceFallOffEnd;
    public static float ShadowKeyLightStrength;
    public static float ShadowKeyLightAltitudeOffset;

    private static float _environmentBlur;
    private static readonly HashSet<SHADER_KEYWORD> _keywords = new HashSet<SHADER_KEYWORD>();
    private static readonly ConditionalWeakTable<Material, HashSet<SHADER_KEYWORD>> _materialKeywords = new ConditionalWeakTable<Material, HashSet<SHADER_KEYWORD>>();

    /// <summary>
    /// Mixes in a bloom of the given ramp and colour (scaled by intensity).
    /// </summary>
    public static void SetBloom(float mix, float ramp, float intensity, Color color)
    {
        PostFXBloomMix = mix;
        PostFXBloomRamp = ramp;
        PostFXBloomColor = color * intensity;
    }

    public static void SetVignette(float mix, float intensity)
    {
        PostFXVignetteMix = mix;
        PostFXVignetteIntensity = intensity;
    }

    /// <summary>
    /// Blurs the environment by the camera's speed: full blur at blurSpeed. Unless immediate, the
    /// blur eases toward that amount.
    /// </summary>
    public static void SetEnvironmentBlur(float cameraSpeed, float blurSpeed, bool immediate)
    {
        float target = blurSpeed > 0f ? Mathf.Clamp01(cameraSpeed / blurSpeed) : 0f;
        _environmentBlur = immediate ? target : Mathf.Lerp(_environmentBlur, target, Mathf.Clamp01(Time.deltaTime * 4f));
        Shader.SetGlobalFloat("_EBGEnvironmentBlur", _environmentBlur);
    }

    /// <summary>
    /// Turns a keyword on or off for every shader (kept here: the shaders are not part of this
    /// build).
    /// </summary>
    public static void SetShaderKeyword(SHADER_KEYWORD keyword, bool enable)
    {
        SetKeyword(_keywords, keyword, enable);
    }

    public static void SetShaderKeywordOnMaterial(SHADER_KEYWORD keyword, bool enable, Material material)
    {
        SetKeyword(_materialKeywords.GetOrCreateValue(material), keyword, enable);
    }

    private static void SetKeyword(HashSet<SHADER_KEYWORD> keywords, SHADER_KEYWORD keyword, bool enable)
    {
        if (enable)
        {
            keywords.Add(keyword);
        }
        else
        {
            keywords.Remove(keyword);
        }
    }
}
