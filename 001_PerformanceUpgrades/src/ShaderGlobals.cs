/*
 * Holds one scene's lighting, fog, car-reflection, skybox, post-effect and shadow settings and
 * pushes them into global shader properties, the current camera and the planar-reflection,
 * post-effect and shadow managers. ApplyAtSceneLoad sets the whole state once and, in play mode,
 * caches the post-effect objects that ApplyBlend and ApplyEveryFrame later drive; the effect calls
 * in those two methods are skipped for any reference that is still null. ApplyEveryFrame
 * recomputes fog, road height, post effects and shadows each frame, while ApplyBlend interpolates
 * every value toward a second ShaderGlobals by a 0..1 factor. DidLoad and WillUnload bracket the
 * lifetime of the loaded car cubemap and the skybox material. A static one-pixel black cubemap,
 * built in Start, is shared by all instances as the fallback texture.
 */
using UnityEngine;
using System;
using SOLTALIX.Rendering;

using Object = UnityEngine.Object;

/// <summary>
/// Runs in the editor too, which is why calls into the reflection, post-effect and shadow managers
/// in the Apply methods sit behind Application.isPlaying checks.
/// </summary>
[ExecuteInEditMode]
public class ShaderGlobals : EBRenderSettingsBase
{
    
	/// <summary>
	/// The three planar-reflection settings go to EBPlanarReflectionManager in play mode only;
	/// during a blend the ramp and color are interpolated, while the clear mode flips to the
	/// destination's at a factor of 0.5.
	/// </summary>
	public EBPlanarReflectionManager.eCLEAR_MODE                   PlanarReflectionClearMode;
	public Color                                                   PlanarReflectionCameraClearColor      = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public float                                                   PlanarReflectionRamp                  = 3.0f;
    
	/// <summary>
	/// Global light colors go straight to the _EBGLight* shader globals; alpha is passed through
	/// unchanged.
	/// </summary>
	public Color                                                   GlobalLightAmbient                    = new Color(0.0f, 0.0f, 0.0f,1.0f);
	public Color                                                   GlobalLightDiffuse                    = new Color(0.3f, 0.3f, 0.3f,1.0f);
    public Color                                                   GlobalLightSpecular                   = new Color(0.3f, 0.3f, 0.3f,1.0f);
	/// <summary>
	/// Euler angles in degrees; the shader direction is this rotation applied to Vector3.forward,
	/// so the default (1,1,1) yields a vector pointing almost straight along +Z.
	/// </summary>
	public Vector3                                                 GlobalLightRotation                   = new Vector3(1.0f, 1.0f, 1.0f);


	/// <summary>
	/// Separate light set for cars, written to the _EBGCarLight* globals the same way as the global
	/// light.
	/// </summary>
	public Color                                                   CarLightAmbient                       = new Color(0.0f, 0.0f, 0.0f,1.0f);
	public Color                                                   CarLightDiffuse                       = new Color(0.3f, 0.3f, 0.3f,1.0f);
    public Color                                                   CarLightSpecular                      = new Color(0.3f, 0.3f, 0.3f,1.0f);
	public Vector3                                                 CarLightRotation                      = new Vector3(1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Specular gets its own rotation so the highlight direction can differ from the car diffuse
	/// light direction.
	/// </summary>
	public Vector3                                                 CarLightSpecularRotation              = new Vector3(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Fog distances and heights are packed into _FogParams as start and reciprocal range, so each
    /// End must differ from its Start or the reciprocal becomes infinite.
    /// </summary>
    public Color                                                   FogColor                              = new Color(0.3f, 0.3f, 0.3f, 0.0f);
	public float                                                   FogDistStart                          = 5.0f;
	public float                                                   FogDistEnd                            = 50.0f;
	public float                                                   FogHeightStart                        = -1.0f;
	public float                                                   FogHeightEnd                          = 20.0f;
    
	public Material                                                MainSkybox;
	public Cubemap                                                 MainSkyboxCubemap;
	/// <summary>
	/// Applied to PerformanceManager.CurrentCamera by ApplySkybox together with the clear color and
	/// skybox material.
	/// </summary>
	public CameraClearFlags                                        MainCameraClearFlags                  = CameraClearFlags.Skybox;
	public Color                                                   MainCameraClearColor                  = Color.black;
    
	/// <summary>
	/// When false, DidLoad loads a fixed car cubemap from one of the two paths below; the value
	/// also drives the EBGCAR_REFLECTION_MOVING shader keyword.
	/// </summary>
	public bool                                                    CarReflectionMoves                    = true;
	/// <summary>
	/// Asset paths passed to EB.Assets; the low path is chosen on low-memory devices, both at load
	/// and at unload.
	/// </summary>
	public string                                                  CarCubeMapHighPath                    = string.Empty;
	public string                                                  CarCubeMapLowPath                     = string.Empty;
    /// <summary>
    /// Runtime-only result of DidLoad, never serialized and not copied by Clone, so a cloned
    /// instance gets its own through DidLoad.
    /// </summary>
    [NonSerialized] public Cubemap                                 LoadedCarCubemap;
	public Cubemap                                                 CarCubemapBlur;

	/// <summary>
	/// Size, scale and center are sent as-is to the _CarReflection* vectors and interpolated
	/// component-wise during blends.
	/// </summary>
	public Vector3                                                 CarReflectionCubeSize                 = new Vector3(10.0f, 10.0f, 10.0f);
	public Vector3                                                 CarReflectionScale                    = new Vector3(1.0f,  1.0f,  0.99f);
	public Vector3                                                 CarReflectionCubeCenter               = Vector3.zero;
	public Texture2D                                               CarTunnelMap;
	public Texture2D                                               CarTunnelMapBlur;
	/// <summary>
	/// Sent to _CarTunnelOffset and _CarTunnelLength, linearly interpolated during blends.
	/// </summary>
	public float                                                   CarTunnelOffset                       = 1.0f;
	public float                                                   CarTunnelLength                       = 2.0f;
	public float                                                   CarReflectionSpeed                    = 0.3f;

	/// <summary>
	/// Not sent to shaders here; ApplyBlend overwrites both headlight heights with blended values
	/// on this instance.
	/// </summary>
	public float                                                   headLightHeight                       = 0.01f;
	public float                                                   headLightTipHeight                    = 0.1f;

	/// <summary>
	/// Each post-effect value is mixed toward the matching RenderGlobals override by that effect's
	/// Mix factor before reaching the effect object.
	/// </summary>
	public float                                                   PostFXBloomRamp                       = 2.0f;
	public Color                                                   PostFXBloomColor                      = Color.black;
	public float                                                   PostFXVignetteIntensity;
	public Vector2                                                 PostFXWarpIntensity                   = Vector2.zero;
	public float                                                   PostFXColorTintDesaturate;
	public Color                                                   PostFXColorTintMultiply               = Color.gray;
	public Color                                                   PostFXColorTintAdd                    = Color.black;
	public float                                                   PostFXMotionBlurContrast              = 1.0f;
	public float                                                   PostFXMotionBlurBrightness;
	public float                                                   PostFXMotionBlurAmount;
	public float                                                   PostFXMotionBlurRamp                  = 5.0f;
	public Vector2                                                 PostFXMotionBlurRange                 = new Vector2(20.0f, 30.0f);
	public float                                                   PostFXMotionBlurDirection;

	/// <summary>
	/// Shadow values go to ShadowManager in play mode, again mixed toward the RenderGlobals
	/// overrides by RenderGlobals.ShadowMix.
	/// </summary>
	public Color                                                   ShadowColor                           = new Color(0.0f, 0.0f, 0.0f, 0.5f);
	public Vector3                                                 ShadowOffset                          = Vector3.zero;
	public float                                                   ShadowKeyLightStrength;
	/// <summary>
	/// Added to the x (pitch) Euler angle of GlobalLightRotation to tilt the key light used for
	/// shadows without moving the shading light.
	/// </summary>
	public float                                                   ShadowKeyLightAltitudeOffset;
	public float                                                   ShadowDistanceFallOffStart            = 15.0f;
	public float                                                   ShadowDistanceFallOffEnd              = 20.0f;
    
    public bool                                                    ForceEnvironmentBlur                  = false;
	/// <summary>
	/// Passed with the camera speed to RenderGlobals.SetEnvironmentBlur every frame.
	/// </summary>
	public float                                                   EnvironmentBlurSpeed                  = 20.0f;
        
    // Internal
	private Camera                                                 DCCamera;
    /// <summary>
    /// Shared by all instances and created once by SetupBlackTexture; used wherever a cubemap slot
    /// has no texture.
    /// </summary>
    private static Cubemap                                         blackCubemap;
	/// <summary>
	/// Post-effect objects fetched from EBPostFXManager in ApplyAtSceneLoad; they remain null until
	/// then, and null entries are skipped by the other Apply methods.
	/// </summary>
	private EBPostFXBloom                                          _Bloom;
	private EBPostFXVignette                                       _Vignette;
	private EBPostFXWarp                                           _Warp;
	private EBPostFXColorTint                                      _ColorTint;
	private EBPostFXMotionBlur                                     _MotionBlur;


    /// <summary>
    /// Copies the serialized settings from another instance after the base copy; c must be a
    /// ShaderGlobals, or the cast throws InvalidCastException.
    /// </summary>
    public override void Clone( EBRenderSettingsBase c )
    {
        // Lets the base class copy its own fields first, before the cast below.
        base.Clone(c);

        ShaderGlobals buffR = (ShaderGlobals)c;
		
		FogColor                     = buffR.FogColor;
		FogDistStart                 = buffR.FogDistStart;
		FogDistEnd                   = buffR.FogDistEnd;
		FogHeightStart               = buffR.FogHeightStart;
		FogHeightEnd                 = buffR.FogHeightEnd;

		GlobalLightAmbient           = buffR.GlobalLightAmbient;
		GlobalLightDiffuse           = buffR.GlobalLightDiffuse;
		GlobalLightSpecular          = buffR.GlobalLightSpecular;
		GlobalLightRotation          = buffR.GlobalLightRotation;
		       
		CarLightAmbient              = buffR.CarLightAmbient;
		CarLightDiffuse              = buffR.CarLightDiffuse;
		CarLightSpecular             = buffR.CarLightSpecular;
		CarLightRotation             = buffR.CarLightRotation;
		CarLightSpecularRotation     = buffR.CarLightSpecularRotation;
		
		PlanarReflectionClearMode            = buffR.PlanarReflectionClearMode;
		PlanarReflectionCameraClearColor     = buffR.PlanarReflectionCameraClearColor;
		PlanarReflectionRamp                 = buffR.PlanarReflectionRamp;

		MainCameraClearFlags         = buffR.MainCameraClearFlags;
		MainCameraClearColor         = buffR.MainCameraClearColor;
		MainSkybox                   = buffR.MainSkybox;
		MainSkyboxCubemap            = buffR.MainSkyboxCubemap;

		// Paths are copied, not the loaded cubemap, so the copy loads its own asset through
		// DidLoad.
		CarReflectionMoves           = buffR.CarReflectionMoves;
		CarCubeMapHighPath           = buffR.CarCubeMapHighPath;
		CarCubeMapLowPath            = buffR.CarCubeMapLowPath;
		CarCubemapBlur               = buffR.CarCubemapBlur;
		CarReflectionCubeSize        = buffR.CarReflectionCubeSize;
		CarReflectionScale           = buffR.CarReflectionScale;
 		CarReflectionCubeCenter      = buffR.CarReflectionCubeCenter;
        CarTunnelMap                 = buffR.CarTunnelMap;
		CarTunnelMapBlur             = buffR.CarTunnelMapBlur;
		CarTunnelOffset              = buffR.CarTunnelOffset;
		CarTunnelLength              = buffR.CarTunnelLength;

		CarReflectionSpeed			=	buffR.CarReflectionSpeed;

		headLightHeight             =   buffR.headLightHeight;
		headLightTipHeight          =   buffR.headLightTipHeight;

		PostFXBloomRamp              = buffR.PostFXBloomRamp;
		PostFXBloomColor             = buffR.PostFXBloomColor;
		PostFXVignetteIntensity      = buffR.PostFXVignetteIntensity;
		PostFXWarpIntensity          = buffR.PostFXWarpIntensity;
		PostFXColorTintDesaturate    = buffR.PostFXColorTintDesaturate;
		PostFXColorTintMultiply      = buffR.PostFXColorTintMultiply;
		PostFXColorTintAdd           = buffR.PostFXColorTintAdd;
		PostFXMotionBlurContrast     = buffR.PostFXMotionBlurContrast;
		PostFXMotionBlurBrightness   = buffR.PostFXMotionBlurBrightness;
		PostFXMotionBlurAmount       = buffR.PostFXMotionBlurAmount;
		PostFXMotionBlurRamp         = buffR.PostFXMotionBlurRamp;
		PostFXMotionBlurRange        = buffR.PostFXMotionBlurRange;
		PostFXMotionBlurDirection    = buffR.PostFXMotionBlurDirection;

		ShadowColor                  = buffR.ShadowColor;
		ShadowOffset                 = buffR.ShadowOffset;
		ShadowKeyLightStrength       = buffR.ShadowKeyLightStrength;
		ShadowKeyLightAltitudeOffset = buffR.ShadowKeyLightAltitudeOffset;
		ShadowDistanceFallOffStart   = buffR.ShadowDistanceFallOffStart;
		ShadowDistanceFallOffEnd     = buffR.ShadowDistanceFallOffEnd;

        EnvironmentBlurSpeed         = buffR.EnvironmentBlurSpeed;
    }
    
    /// <summary>
    /// Pushes the complete settings set once, with no blending, writing every shader global that
    /// ApplyBlend later interpolates.
    /// </summary>
    public override void ApplyAtSceneLoad()
	{
		// Light Settings 
		Shader.SetGlobalColor("_EBGLightAmbientColor0", GlobalLightAmbient);
		Shader.SetGlobalColor("_EBGLightDiffuseColor0", GlobalLightDiffuse);
		Shader.SetGlobalColor("_EBGLightSpecularColor0",GlobalLightSpecular);
		// Rotation becomes a direction by rotating the forward axis; the direction-to-light global
		// is its negation, so shaders get both without computing it.
		Vector3 dir = Quaternion.Euler(GlobalLightRotation) * Vector3.forward;
		Shader.SetGlobalVector("_EBGLightDirection0", dir.normalized );
		Shader.SetGlobalVector("_EBGDirectionToLight0", Vector3.zero - (dir.normalized) );

		Shader.SetGlobalColor("_EBGCarLightAmbientColor0", CarLightAmbient);
		Shader.SetGlobalColor("_EBGCarLightDiffuseColor0", CarLightDiffuse);
		Shader.SetGlobalColor("_EBGCarLightSpecularColor0",CarLightSpecular);
		Vector3 carLightDirection = Quaternion.Euler(CarLightRotation) * Vector3.forward;
		Shader.SetGlobalVector("_EBGCarLightDirection0", carLightDirection.normalized );
		Shader.SetGlobalVector("_EBGDirectionToCarLight0", Vector3.zero - (carLightDirection.normalized) );
		Vector3 carLightSpecularDirection = Quaternion.Euler(CarLightSpecularRotation) * Vector3.forward;
		Shader.SetGlobalVector("_EBGCarLightSpecularDirection0", carLightSpecularDirection.normalized );
		Shader.SetGlobalVector("_EBGDirectionToCarLightSpecular0", Vector3.zero - (carLightSpecularDirection.normalized) );
        
        // Make sure all shaders know the actual fog color in case they need it
        Shader.SetGlobalColor("_FogColor", FogColor);

		// Set the render settings on the directors
		if (Application.isPlaying)
		{
                // These singletons are touched only in play mode, matching the edit-mode guard
                // used throughout the class.
                EBPlanarReflectionManager.Instance.SetPlanarReflectionRamp(PlanarReflectionRamp);
                EBPlanarReflectionManager.Instance.SetBackgroundColor(PlanarReflectionCameraClearColor);
                EBPlanarReflectionManager.Instance.SetClearMode(PlanarReflectionClearMode);
                
                EBPostFXManager pfxMgr = EBPostFXManager.Instance;
                // Cached here and reused by ApplyBlend and ApplyEveryFrame, so post effects are
                // only driven after this method has run once in play mode.
                _Bloom = pfxMgr.Get<EBPostFXBloom>();
                _Vignette = pfxMgr.Get<EBPostFXVignette>();
                _Warp = pfxMgr.Get<EBPostFXWarp>();
                _ColorTint = pfxMgr.Get<EBPostFXColorTint>();
                _MotionBlur = pfxMgr.Get<EBPostFXMotionBlur>();
		}
        
		// Unity objects convert to false when null or destroyed, so missing textures fall back to
		// the black cubemap or EBImage.BlackTexture; the cubemap fallback exists only once Start
		// has run SetupBlackTexture.
		Shader.SetGlobalTexture("_CarCubemap",              LoadedCarCubemap ? LoadedCarCubemap : blackCubemap);
		Shader.SetGlobalTexture("_CarCubemapBlurred",       CarCubemapBlur ? CarCubemapBlur : blackCubemap);
		Shader.SetGlobalTexture("_CarTunnelMap",            CarTunnelMap ? CarTunnelMap : EBImage.BlackTexture);
        Shader.SetGlobalTexture("_CarTunnelMapBlurred",     CarTunnelMapBlur ? CarTunnelMapBlur : EBImage.BlackTexture);
		// The second texture slots are used only while blending, so they are reset to black here.
		Shader.SetGlobalTexture("_CarCubemap2",             blackCubemap);
		Shader.SetGlobalTexture("_CarCubemapBlurred2",      blackCubemap);
		Shader.SetGlobalTexture("_CarTunnelMap2",           EBImage.BlackTexture);
        Shader.SetGlobalTexture("_CarTunnelMapBlurred2",    EBImage.BlackTexture);
		Shader.SetGlobalVector("_CarReflectionCubeSize",    CarReflectionCubeSize);
		Shader.SetGlobalVector("_CarReflectionScale",       CarReflectionScale);
		Shader.SetGlobalVector("_CarReflectionCubeCenter",  CarReflectionCubeCenter);
		Shader.SetGlobalFloat("_CarTunnelOffset",           CarTunnelOffset);
		Shader.SetGlobalFloat("_CarTunnelLength",           CarTunnelLength);

		// Skybox
		Shader.SetGlobalTexture("_SkyboxCubemap", MainSkyboxCubemap);

		// Switches the moving-reflection shader variant according to CarReflectionMoves.
		RenderGlobals.SetShaderKeyword(RenderGlobals.SHADER_KEYWORD.EBGCAR_REFLECTION_MOVING, CarReflectionMoves);
		
		// Let all the shaders know that we're not blending settings
		Shader.SetGlobalFloat("_RenderSettingsBlend", 0.0f);

		// Apply the skybox stuff
		ApplySkybox();
	}

	/// <summary>
	/// Interpolates between this instance (destFactor 0) and destBase (destFactor 1); destBase must
	/// be a ShaderGlobals. Continuous values are lerped, while textures, clear mode and the keyword
	/// switch at 0.5.
	/// </summary>
	public override void ApplyBlend(EBRenderSettingsBase destBase, float destFactor)
	{
		ShaderGlobals dest = (ShaderGlobals)destBase;

		Shader.SetGlobalColor("_EBGLightAmbientColor0", Color.Lerp(GlobalLightAmbient, dest.GlobalLightAmbient, destFactor));
		Shader.SetGlobalColor("_EBGLightDiffuseColor0", Color.Lerp(GlobalLightDiffuse, dest.GlobalLightDiffuse, destFactor));
		Shader.SetGlobalColor("_EBGLightSpecularColor0",Color.Lerp(GlobalLightSpecular, dest.GlobalLightSpecular, destFactor));
		// Rotations are interpolated as quaternions rather than as raw Euler angles, then turned
		// into a direction as in ApplyAtSceneLoad.
		Vector3 dir = Quaternion.Lerp(Quaternion.Euler(GlobalLightRotation), Quaternion.Euler(dest.GlobalLightRotation), destFactor) * Vector3.forward;
		Shader.SetGlobalVector("_EBGLightDirection0", dir.normalized );
		Shader.SetGlobalVector("_EBGDirectionToLight0", Vector3.zero - (dir.normalized) );

		Shader.SetGlobalColor("_EBGCarLightAmbientColor0", Color.Lerp(CarLightAmbient, dest.CarLightAmbient, destFactor));
		Shader.SetGlobalColor("_EBGCarLightDiffuseColor0", Color.Lerp(CarLightDiffuse, dest.CarLightDiffuse, destFactor));
		Shader.SetGlobalColor("_EBGCarLightSpecularColor0",Color.Lerp(CarLightSpecular, dest.CarLightSpecular, destFactor));
		Vector3 carLightDirection = Quaternion.Lerp(Quaternion.Euler(CarLightRotation), Quaternion.Euler(dest.CarLightRotation), destFactor) * Vector3.forward;
		Shader.SetGlobalVector("_EBGCarLightDirection0", carLightDirection.normalized );
		Shader.SetGlobalVector("_EBGDirectionToCarLight0", Vector3.zero - (carLightDirection.normalized) );
		Vector3 carLightSpecularDirection = Quaternion.Lerp(Quaternion.Euler(CarLightSpecularRotation), Quaternion.Euler(dest.CarLightSpecularRotation), destFactor) * Vector3.forward;
		Shader.SetGlobalVector("_EBGCarLightSpecularDirection0", carLightSpecularDirection.normalized );
		Shader.SetGlobalVector("_EBGDirectionToCarLightSpecular0", Vector3.zero - (carLightSpecularDirection.normalized) );
        
        // Make sure all shaders know the actual fog color in case they need it
		Shader.SetGlobalColor("_FogColor", Color.Lerp(FogColor, dest.FogColor, destFactor));

		// We need to deal with the fog params manually
		float distStart                 = Mathf.Lerp(FogDistStart,                 dest.FogDistStart,                 destFactor);
		float distEnd                   = Mathf.Lerp(FogDistEnd,                   dest.FogDistEnd,                   destFactor);
		float heightStart               = Mathf.Lerp(FogHeightStart,               dest.FogHeightStart,               destFactor);
		float heightEnd                 = Mathf.Lerp(FogHeightEnd,                 dest.FogHeightEnd,                 destFactor);
		Vector4 fogParams               = Vector4.zero;
		fogParams.x                     = distStart;
		fogParams.y                     = 1.0f / (distEnd - distStart);
		fogParams.z                     = heightEnd;
		// In play mode the fog height end is measured from the current road height, so the fog
		// band follows the road.
		if (Application.isPlaying)
		{
            fogParams.z                 += PerformanceManager.Instance.CurrentRoadHeight;
		}
		// Equal blended height start and end make this reciprocal infinite.
		fogParams.w                     = 1.0f / (heightEnd - heightStart);
		Shader.SetGlobalVector("_FogParams", fogParams);
        
		// Set the render settings on the directors
		if (Application.isPlaying)
		{
            EBPlanarReflectionManager.Instance.SetPlanarReflectionRamp(Mathf.Lerp(PlanarReflectionRamp, dest.PlanarReflectionRamp, destFactor));
            EBPlanarReflectionManager.Instance.SetBackgroundColor(Color.Lerp(PlanarReflectionCameraClearColor, dest.PlanarReflectionCameraClearColor, destFactor));
            // The clear mode is discrete, so it uses the source below 0.5 and the destination from
            // 0.5 upward.
            EBPlanarReflectionManager.Instance.SetClearMode(destFactor < 0.5f ? PlanarReflectionClearMode : dest.PlanarReflectionClearMode);
        }

        // Textures are swapped only if both sides have one; otherwise the bindings left by the
        // last call stay in place. Below 0.5 the primary slot holds this instance's cubemap and
        // the second slot the destination's; from 0.5 on they trade places.
        if (LoadedCarCubemap != null && dest.LoadedCarCubemap != null)
		{
			Shader.SetGlobalTexture("_CarCubemap",  destFactor < 0.5 ? LoadedCarCubemap : dest.LoadedCarCubemap);
			Shader.SetGlobalTexture("_CarCubemap2", destFactor < 0.5 ? dest.LoadedCarCubemap : LoadedCarCubemap);
        }
		if (CarCubemapBlur != null && dest.CarCubemapBlur != null)
		{
			Shader.SetGlobalTexture("_CarCubemapBlurred",  destFactor < 0.5 ? CarCubemapBlur : dest.CarCubemapBlur);
			Shader.SetGlobalTexture("_CarCubemapBlurred2", destFactor < 0.5 ? dest.CarCubemapBlur : CarCubemapBlur);
        }
		// Reflection volume vectors are blended component-wise, e.g. size (10,10,10) to (20,20,20)
		// at 0.25 gives (12.5,12.5,12.5).
		Shader.SetGlobalVector("_CarReflectionCubeSize", Vector3.Lerp(CarReflectionCubeSize, dest.CarReflectionCubeSize, destFactor));
		Shader.SetGlobalVector("_CarReflectionScale", Vector3.Lerp(CarReflectionScale, dest.CarReflectionScale, destFactor));
		Shader.SetGlobalVector("_CarReflectionCubeCenter", Vector3.Lerp(CarReflectionCubeCenter, dest.CarReflectionCubeCenter, destFactor));
		if (CarTunnelMap != null && dest.CarTunnelMap != null)
		{
			Shader.SetGlobalTexture("_CarTunnelMap", destFactor < 0.5 ? CarTunnelMap : dest.CarTunnelMap);
			Shader.SetGlobalTexture("_CarTunnelMap2", destFactor < 0.5 ? dest.CarTunnelMap : CarTunnelMap);
        }
		if (CarTunnelMapBlur != null && dest.CarTunnelMapBlur != null)
		{
			Shader.SetGlobalTexture("_CarTunnelMapBlurred", destFactor < 0.5 ? CarTunnelMapBlur : dest.CarTunnelMapBlur);
			Shader.SetGlobalTexture("_CarTunnelMapBlurred2", destFactor < 0.5 ? dest.CarTunnelMapBlur : CarTunnelMapBlur);
        }
		Shader.SetGlobalFloat("_CarTunnelOffset", Mathf.Lerp(CarTunnelOffset, dest.CarTunnelOffset, destFactor));
		Shader.SetGlobalFloat("_CarTunnelLength", Mathf.Lerp(CarTunnelLength, dest.CarTunnelLength, destFactor));

		// Skybox
		if (MainSkyboxCubemap != null && dest.MainSkyboxCubemap != null)
		{
			Shader.SetGlobalTexture("_SkyboxCubemap", destFactor < 0.5 ? MainSkyboxCubemap : dest.MainSkyboxCubemap);
        }
		
		// Let all the shaders know what is happening
		RenderGlobals.SetShaderKeyword(RenderGlobals.SHADER_KEYWORD.EBGCAR_REFLECTION_MOVING, (destFactor < 0.5f ? CarReflectionMoves : dest.CarReflectionMoves));
		// Weight of the second texture slot: it rises to 0.5 at the midpoint and falls back to 0,
		// e.g. factor 0.3 gives 0.3 and 0.8 gives 0.2, always matching the swap above.
		Shader.SetGlobalFloat("_RenderSettingsBlend", destFactor < 0.5 ? destFactor : 1.0f - destFactor);

		// Writes back into this instance, so each call starts from the previous result; from 0.01
		// toward 0.1 at 0.5 gives 0.055, and a second call at 0.5 gives 0.0775.
		headLightHeight = Mathf.Lerp(headLightHeight,dest.headLightHeight,destFactor);
		headLightTipHeight = Mathf.Lerp(headLightTipHeight,dest.headLightTipHeight,destFactor);

		// Post FX
		if (Application.isPlaying)
		{
			if (_Bloom != null)
			{
				// Two-level blend: the scene pair is lerped by destFactor, then the result is
				// lerped toward the RenderGlobals override by its mix; ramps 2 and 4 at 0.5 give
				// 3, and with override 5 at mix 0.5 the effect receives 4.
				_Bloom.SetBloomRamp(Mathf.Lerp(Mathf.Lerp(PostFXBloomRamp, dest.PostFXBloomRamp, destFactor), RenderGlobals.PostFXBloomRamp, RenderGlobals.PostFXBloomMix));
				// The bloom color is blended the same way; the second color argument is fixed to
				// black and the intensity to 1.
				_Bloom.SetBloomColors(Color.Lerp(Color.Lerp(PostFXBloomColor, dest.PostFXBloomColor, destFactor), RenderGlobals.PostFXBloomColor, RenderGlobals.PostFXBloomMix), Color.black);
				_Bloom.SetBloomIntensity(1.0f);
			}
			if (_Vignette != null)
			{
				_Vignette.SetVignetteIntensity(Mathf.Lerp(Mathf.Lerp(PostFXVignetteIntensity, dest.PostFXVignetteIntensity, destFactor), RenderGlobals.PostFXVignetteIntensity, RenderGlobals.PostFXVignetteMix));
			}
			if (_Warp != null)
			{
				_Warp.SetWarpIntensity(Vector2.Lerp(Vector2.Lerp(PostFXWarpIntensity, dest.PostFXWarpIntensity, destFactor), RenderGlobals.PostFXWarpIntensity, RenderGlobals.PostFXWarpMix));
			}
			if (_ColorTint != null)
			{
				_ColorTint.SetColorTintDesaturate(Mathf.Lerp(Mathf.Lerp(PostFXColorTintDesaturate, dest.PostFXColorTintDesaturate, destFactor), RenderGlobals.PostFXColorTintDesaturate, RenderGlobals.PostFXColorTintMix));
				_ColorTint.SetColorTintMultiply(Color.Lerp(Color.Lerp(PostFXColorTintMultiply, dest.PostFXColorTintMultiply, destFactor), RenderGlobals.PostFXColorTintMultiply, RenderGlobals.PostFXColorTintMix));
				_ColorTint.SetColorTintAdd(Color.Lerp(Color.Lerp(PostFXColorTintAdd, dest.PostFXColorTintAdd, destFactor), RenderGlobals.PostFXColorTintAdd, RenderGlobals.PostFXColorTintMix));
			}
			if (_MotionBlur != null)
			{
				_MotionBlur.SetMotionBlurContrast(Mathf.Lerp(Mathf.Lerp(PostFXMotionBlurContrast, dest.PostFXMotionBlurContrast, destFactor), RenderGlobals.PostFXMotionBlurContrast, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurBrightness(Mathf.Lerp(Mathf.Lerp(PostFXMotionBlurBrightness, dest.PostFXMotionBlurBrightness, destFactor), RenderGlobals.PostFXMotionBlurBrightness, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurAmount(Mathf.Lerp(Mathf.Lerp(PostFXMotionBlurAmount, dest.PostFXMotionBlurAmount, destFactor), RenderGlobals.PostFXMotionBlurAmount, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurRamp(Mathf.Lerp(Mathf.Lerp(PostFXMotionBlurRamp, dest.PostFXMotionBlurRamp, destFactor), RenderGlobals.PostFXMotionBlurRamp, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurRange(Vector2.Lerp(Vector2.Lerp(PostFXMotionBlurRange, dest.PostFXMotionBlurRange, destFactor), RenderGlobals.PostFXMotionBlurRange, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurDirection(Mathf.Lerp(Mathf.Lerp(PostFXMotionBlurDirection, dest.PostFXMotionBlurDirection, destFactor), RenderGlobals.PostFXMotionBlurDirection, RenderGlobals.PostFXMotionBlurMix));
			}

			// Shadows
			ShadowManager sm = ShadowManager.Instance;
			// Shadows do not fade: any factor above zero selects the destination's values
			// outright, and only an exact 0 keeps this instance's.
			float lerp = (destFactor > 0.0f) ? 1.0f : 0.0f;
			sm.SetShadowColor(Color.Lerp(Color.Lerp(ShadowColor, dest.ShadowColor, lerp), RenderGlobals.ShadowColor, RenderGlobals.ShadowMix));
			sm.SetShadowOffset(Vector3.Lerp(Vector3.Lerp(ShadowOffset, dest.ShadowOffset, lerp), RenderGlobals.ShadowOffset, RenderGlobals.ShadowMix));
			float fallOffStart                   = Mathf.Lerp(Mathf.Lerp(ShadowDistanceFallOffStart, dest.ShadowDistanceFallOffStart, lerp), RenderGlobals.ShadowDistanceFallOffStart, RenderGlobals.ShadowMix);
			float fallOffEnd                     = Mathf.Lerp(Mathf.Lerp(ShadowDistanceFallOffEnd, dest.ShadowDistanceFallOffEnd, lerp), RenderGlobals.ShadowDistanceFallOffEnd, RenderGlobals.ShadowMix);
			sm.SetShadowFadeParams(fallOffStart, fallOffEnd);
			float keyLightStrength               = Mathf.Lerp(Mathf.Lerp(ShadowKeyLightStrength, dest.ShadowKeyLightStrength, lerp), RenderGlobals.ShadowKeyLightStrength, RenderGlobals.ShadowMix);
			// Only the x component carries the altitude offset, so it tilts the pitch of each
			// side's light rotation before the two rotations are combined.
			Vector3 keyLightAltitudeOffset       = Vector3.zero;
			keyLightAltitudeOffset.x             = ShadowKeyLightAltitudeOffset;
			Vector3 destKeyLightAltitudeOffset   = Vector3.zero;
			destKeyLightAltitudeOffset.x         = dest.ShadowKeyLightAltitudeOffset;
			// Uses the snapped shadow factor, so the key light jumps to the destination direction
			// as soon as the blend starts.
			Vector3 keyLightDirection            = Quaternion.Lerp(Quaternion.Euler(GlobalLightRotation + keyLightAltitudeOffset), Quaternion.Euler(dest.GlobalLightRotation + destKeyLightAltitudeOffset), lerp) * Vector3.forward; 
			sm.SetKeyLightStrength(keyLightStrength);
			sm.SetKeyLightDirection(keyLightDirection.normalized);
		}
	}

	/// <summary>
	/// Refreshes road height, fog, post effects, shadows and environment blur each frame for this
	/// instance without blending; play-mode-only work stays behind the isPlaying checks.
	/// </summary>
	public override void ApplyEveryFrame()
	{
        // Road height
        float roadHeight = PerformanceManager.Instance.CurrentRoadHeight;
		// PerformanceManager.Instance is read here before any play-mode check, so this method
		// depends on that singleton also in edit mode.
		Shader.SetGlobalFloat("_EBGRoadHeight", (float)roadHeight);

        // Fog params
        Vector4 fogParams                   = Vector4.zero;
		// Same packing as in ApplyBlend, from this instance's own values; the defaults give x = 5,
		// y = 1/45, z = 20 plus road height in play mode, and w = 1/21.
		fogParams.x                         = FogDistStart;
		fogParams.y                         = 1.0f / (FogDistEnd - FogDistStart);
		fogParams.z                         = FogHeightEnd;
		if (Application.isPlaying)
		{
            fogParams.z                     += roadHeight;
		}
		fogParams.w                         = 1.0f / (FogHeightEnd - FogHeightStart);
		Shader.SetGlobalVector("_FogParams", fogParams);

		if (Application.isPlaying)
		{
			// Post FX
			if (_Bloom != null)
			{
				// Each post-effect value is mixed only between this instance and the RenderGlobals
				// override, e.g. ramp 2 with override 6 at mix 0.25 gives 3.
				_Bloom.SetBloomRamp(Mathf.Lerp(PostFXBloomRamp, RenderGlobals.PostFXBloomRamp, RenderGlobals.PostFXBloomMix));
				_Bloom.SetBloomColors(Color.Lerp(PostFXBloomColor, RenderGlobals.PostFXBloomColor, RenderGlobals.PostFXBloomMix), Color.black);
				_Bloom.SetBloomIntensity(1.0f);
			}
			if (_Vignette != null)
			{
				_Vignette.SetVignetteIntensity(Mathf.Lerp(PostFXVignetteIntensity, RenderGlobals.PostFXVignetteIntensity, RenderGlobals.PostFXVignetteMix));
			}
			if (_Warp != null)
			{
				_Warp.SetWarpIntensity(Vector2.Lerp(PostFXWarpIntensity, RenderGlobals.PostFXWarpIntensity, RenderGlobals.PostFXWarpMix));
			}
			if (_ColorTint != null)
			{
				_ColorTint.SetColorTintDesaturate(Mathf.Lerp(PostFXColorTintDesaturate, RenderGlobals.PostFXColorTintDesaturate, RenderGlobals.PostFXColorTintMix));
				_ColorTint.SetColorTintMultiply(Color.Lerp(PostFXColorTintMultiply, RenderGlobals.PostFXColorTintMultiply, RenderGlobals.PostFXColorTintMix));
				_ColorTint.SetColorTintAdd(Color.Lerp(PostFXColorTintAdd, RenderGlobals.PostFXColorTintAdd, RenderGlobals.PostFXColorTintMix));
			}
			if (_MotionBlur != null)
			{
				_MotionBlur.SetMotionBlurContrast(Mathf.Lerp(PostFXMotionBlurContrast, RenderGlobals.PostFXMotionBlurContrast, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurBrightness(Mathf.Lerp(PostFXMotionBlurBrightness, RenderGlobals.PostFXMotionBlurBrightness, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurAmount(Mathf.Lerp(PostFXMotionBlurAmount, RenderGlobals.PostFXMotionBlurAmount, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurRamp(Mathf.Lerp(PostFXMotionBlurRamp, RenderGlobals.PostFXMotionBlurRamp, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurRange(Vector2.Lerp(PostFXMotionBlurRange, RenderGlobals.PostFXMotionBlurRange, RenderGlobals.PostFXMotionBlurMix));
				_MotionBlur.SetMotionBlurDirection(Mathf.Lerp(PostFXMotionBlurDirection, RenderGlobals.PostFXMotionBlurDirection, RenderGlobals.PostFXMotionBlurMix));
			}

			// Shadows
			ShadowManager sm = ShadowManager.Instance;
			// Shadow color, offset, fall-off and key-light strength are mixed toward the
			// RenderGlobals shadow overrides by ShadowMix.
			sm.SetShadowColor(Color.Lerp(ShadowColor, RenderGlobals.ShadowColor, RenderGlobals.ShadowMix));
			sm.SetShadowOffset(Vector3.Lerp(ShadowOffset, RenderGlobals.ShadowOffset, RenderGlobals.ShadowMix));
			float fallOffStart                   = Mathf.Lerp(ShadowDistanceFallOffStart, RenderGlobals.ShadowDistanceFallOffStart, RenderGlobals.ShadowMix);
			float fallOffEnd                     = Mathf.Lerp(ShadowDistanceFallOffEnd, RenderGlobals.ShadowDistanceFallOffEnd, RenderGlobals.ShadowMix);
			sm.SetShadowFadeParams(fallOffStart, fallOffEnd);
			float keyLightStrength               = Mathf.Lerp(ShadowKeyLightStrength, RenderGlobals.ShadowKeyLightStrength, RenderGlobals.ShadowMix);
			sm.SetKeyLightStrength(keyLightStrength);
			Vector3 keyLightAltitudeOffset       = Vector3.zero;
			keyLightAltitudeOffset.x             = ShadowKeyLightAltitudeOffset;
			Vector3 destKeyLightAltitudeOffset   = Vector3.zero;
			destKeyLightAltitudeOffset.x         = RenderGlobals.ShadowKeyLightAltitudeOffset;
			// Both rotations use GlobalLightRotation and differ only in the pitch offset, so
			// ShadowMix moves the key light from this instance's altitude offset to the global
			// one.
			Vector3 keyLightDirection            = Quaternion.Lerp(Quaternion.Euler(GlobalLightRotation + keyLightAltitudeOffset), Quaternion.Euler(GlobalLightRotation + destKeyLightAltitudeOffset), RenderGlobals.ShadowMix) * Vector3.forward; 
			sm.SetKeyLightDirection(keyLightDirection.normalized);
		}
		// Environment blur
		RenderGlobals.SetEnvironmentBlur(PerformanceManager.CameraSpeed, EnvironmentBlurSpeed, false);
	}

	/// <summary>
	/// Loads the fixed car cubemap up front when reflections do not move; the result is bound to
	/// _CarCubemap by ApplyAtSceneLoad and released by WillUnload.
	/// </summary>
	public override void DidLoad()
	{
		// Load the cubemap to avoid a spike later
		if (!CarReflectionMoves)
		{
			// The low-memory check decides the path; WillUnload repeats the same check to find the
			// asset to release, so both must return the same answer.
			string carCubemap = PerformanceManager.Instance.IsLowMemoryDevice() ? CarCubeMapLowPath : CarCubeMapHighPath;
			LoadedCarCubemap = EB.Assets.Load<Cubemap>(carCubemap);
		}
	}

	/// <summary>
	/// Releases the skybox and resets every car texture slot, including the blend slots, to black
	/// so no shader keeps using this instance's assets.
	/// </summary>
	public override void WillUnload()
	{
		// The skybox is handled first, through UnapplySkybox, which acts only when a skybox
		// material is set.
		UnapplySkybox();

        // Remove all the textures
        Shader.SetGlobalTexture("_CarCubemap", blackCubemap );
		Shader.SetGlobalTexture("_CarCubemap2", blackCubemap );
        Shader.SetGlobalTexture("_CarCubemapBlurred", blackCubemap );
		Shader.SetGlobalTexture("_CarCubemapBlurred2", blackCubemap );
		Shader.SetGlobalTexture("_CarTunnelMap", EBImage.BlackTexture);
		Shader.SetGlobalTexture("_CarTunnelMap2", EBImage.BlackTexture);
        Shader.SetGlobalTexture("_CarTunnelMapBlurred", EBImage.BlackTexture );
		Shader.SetGlobalTexture("_CarTunnelMapBlurred2", EBImage.BlackTexture );
        
        // Remove the texture if we have it loaded
		if (LoadedCarCubemap != null)
		{
			string carCubemap = PerformanceManager.Instance.IsLowMemoryDevice() ? CarCubeMapLowPath : CarCubeMapHighPath;
			EB.Assets.Unload(carCubemap);
			LoadedCarCubemap = null;
		}
	}

	public override void Start() {
		base.Start();
		// Creates the shared black cubemap before ApplyAtSceneLoad or WillUnload can use it as a
		// fallback.
		SetupBlackTexture();
	}
	
    public void OnDestroy()
    {
    }
	
    /// <summary>
    /// Adds nothing beyond the base update; the per-frame work lives in ApplyEveryFrame.
    /// </summary>
    public override void Update() {
		base.Update();
    }

    /// <summary>
    /// Builds the shared fallback only once per process because the static field persists across
    /// instances: a 1x1 ARGB32 cubemap without mipmaps, one black pixel per face.
    /// </summary>
    private static void SetupBlackTexture() {
		if (blackCubemap == null) {
			Color[] colors = new Color[1];
			colors[0] = Color.black;


			// Each face takes a one-element color array because the cubemap is one pixel wide.
			blackCubemap = new Cubemap(1,TextureFormat.ARGB32,false);
			blackCubemap.SetPixels(colors,CubemapFace.NegativeX);
			blackCubemap.SetPixels(colors,CubemapFace.NegativeY);
			blackCubemap.SetPixels(colors,CubemapFace.NegativeZ);
			blackCubemap.SetPixels(colors,CubemapFace.PositiveX);
			blackCubemap.SetPixels(colors,CubemapFace.PositiveY);
			blackCubemap.SetPixels(colors,CubemapFace.PositiveZ);
			// Apply uploads the pixel data set above, after all six faces are written.
			blackCubemap.Apply();
		}
			
	}
    
	/// <summary>
	/// Points the current camera at this instance's clear settings; with no camera nothing happens,
	/// and with no Skybox component only the clear settings are applied.
	/// </summary>
	private void ApplySkybox()
	{
		Camera cam = PerformanceManager.CurrentCamera;
		if (cam != null)
		{
			cam.clearFlags = MainCameraClearFlags;
			cam.backgroundColor = MainCameraClearColor;
			Skybox sb = cam.GetComponent<Skybox>();
			if (sb != null)
			{
				sb.material = MainSkybox;
			}
		}
	}
    
	/// <summary>
	/// Unloads the skybox material through EB.Assets, clears the field and removes it from the
	/// current camera's Skybox component; with no material set, nothing is touched.
	/// </summary>
	private void UnapplySkybox()
	{
		if (MainSkybox != null)
		{
			// The field is cleared right after the unload so later calls find nothing to release
			// and ApplySkybox would assign null.
			EB.Assets.Unload(MainSkybox);
			MainSkybox = null;
			Camera cam = PerformanceManager.CurrentCamera;
            if (cam != null)
			{
				Skybox sb = cam.GetComponent<Skybox>();
				if (sb != null)
				{
					sb.material = null;
				}
			}
		}
	}
}
