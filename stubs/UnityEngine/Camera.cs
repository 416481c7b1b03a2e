// Stand-in for the Unity engine: UnityEngine.Camera. It renders nothing; it holds its settings and does the
// projection maths between world, viewport and screen points (screen size from Screen).
namespace UnityEngine
{
    /// <summary>
    /// Viewport points come from the transform's position and rotation together with the field of
    /// view or orthographic size and the aspect, and screen points come from those through
    /// pixelRect. ViewportToWorldPoint and ScreenToViewportPoint are internal in this stub, where
    /// Unity makes them public, so outside code can only go back to world points through
    /// ScreenToWorldPoint.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        float _aspect = -1f;
        bool _worldToCameraSet;
        Matrix4x4 _worldToCamera;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public RenderTexture targetTexture { get; set; }

        // The part of the screen it covers, 0..1.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }

        public int pixelHeight { get { return (int)pixelRect.height; } }

        // Width over height: the screen's unless set.
        public float aspect
        {
            get { return _aspect > 0f ? _aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
            set { _aspect = value; }
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FrameLoop.SceneComponents<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        // World to camera space: camera space looks down -z, as the engine's.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (_worldToCameraSet) return _worldToCamera;
                Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
            set
            {
                _worldToCamera = value;
                _worldToCameraSet = true;
            }
        }

        public void ResetWorldToCameraMatrix() { _worldToCameraSet = false; }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // Viewport: 0..1 across the camera's rect; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x, y;
            if (orthographic)
            {
                x = local.x / (orthographicSize * aspect);
                y = local.y / orthographicSize;
            }
            else
            {
                float tan = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float z = Mathf.Abs(local.z) > 1e-6f ? local.z : 1e-6f;
                x = local.x / (z * tan * aspect);
                y = local.y / (z * tan);
            }
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
        }

        internal Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f, z = position.z;
            Vector3 local;
            if (orthographic) local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, z);
            else
            {
                float tan = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                local = new Vector3(x * z * tan * aspect, y * z * tan, z);
            }
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        internal Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // Nothing is drawn.
        public void Render() { }
    }
}
