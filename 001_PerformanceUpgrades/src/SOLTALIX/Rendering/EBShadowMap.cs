using UnityEngine;

namespace SOLTALIX.Rendering
{
    /// <summary>
    /// Renders depth from a light toward a target into a shadow texture with its own camera.
    /// Nothing is drawn here: Render places the camera and gives back the (blank) shadow texture
    /// with the light's view-projection.
    /// </summary>
    public class EBShadowMap : MonoBehaviour
    {
        public class Config
        {
            public int[] ShadowSize;
            public RenderTextureFormat ShadowFormat;
            public string ShadowDepthShader;
            public string ReplacementTag;
            public int CullingMask;
            public float NearClipPlane;
            public float FarClipPlane;
            public float OrthographicSize;
            public bool IsOrthoGraphic;
            public float FieldOfView;
        }

        private Config _config;
        private RenderTexture _shadowTexture;

        public Camera ShadowCamera { get; private set; }

        public void Init(Config config)
        {
            DeInit();
            _config = config;
            ShadowCamera = gameObject.AddComponent<Camera>();
            ShadowCamera.enabled = false;
            ShadowCamera.cullingMask = config.CullingMask;
            ShadowCamera.nearClipPlane = config.NearClipPlane;
            ShadowCamera.farClipPlane = config.FarClipPlane;
            ShadowCamera.orthographicSize = config.OrthographicSize;
            ShadowCamera.orthographic = config.IsOrthoGraphic;
            ShadowCamera.fieldOfView = config.FieldOfView;
            _shadowTexture = new RenderTexture(config.ShadowSize[0], config.ShadowSize[1], 16, config.ShadowFormat);
            _shadowTexture.Create();
            ShadowCamera.targetTexture = _shadowTexture;
        }

        public void DeInit()
        {
            if (ShadowCamera != null)
            {
                Destroy(ShadowCamera);
                ShadowCamera = null;
            }
            if (_shadowTexture != null)
            {
                _shadowTexture.Release();
                _shadowTexture = null;
            }
        }

        /// <summary>
        /// Looks from the light at the target; viewProjection takes world space to the shadow
        /// texture's clip space.
        /// </summary>
        public RenderTexture Render(Vector3 target, Vector3 lightPosition, ref Matrix4x4 viewProjection, Shader depthShader)
        {
            if (ShadowCamera == null)
            {
                return null;
            }
            transform.position = lightPosition;
            transform.LookAt(target);
            ShadowCamera.Render();
            viewProjection = Projection() * ShadowCamera.worldToCameraMatrix;
            return _shadowTexture;
        }

        /// <summary>
        /// The shadow camera's projection (OpenGL clip space, looking down -Z in camera space).
        /// </summary>
        private Matrix4x4 Projection()
        {
            float near = ShadowCamera.nearClipPlane;
            float far = ShadowCamera.farClipPlane;
            Matrix4x4 projection = new Matrix4x4();
            if (ShadowCamera.orthographic)
            {
                float size = ShadowCamera.orthographicSize;
                projection.m00 = 1f / size;
                projection.m11 = 1f / size;
                projection.m22 = -2f / (far - near);
                projection.m23 = -(far + near) / (far - near);
                projection.m33 = 1f;
            }
            else
            {
                float focal = 1f / (float)System.Math.Tan(ShadowCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                projection.m00 = focal;
                projection.m11 = focal;
                projection.m22 = -(far + near) / (far - near);
                projection.m23 = -2f * far * near / (far - near);
                projection.m32 = -1f;
            }
            return projection;
        }
    }
}
