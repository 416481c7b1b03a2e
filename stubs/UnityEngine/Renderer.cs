// Stand-in for the Unity engine: the renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer) and
// Skybox. They draw nothing; they hold their materials and settings. A renderer's bounds are its mesh's bounds
// moved into the world.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        [System.NonSerialized] bool _ownMaterials;

        public bool enabled { get; set; } = true;

        public bool useLightProbes { get; set; }

        public Transform lightProbeAnchor { get; set; }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _ownMaterials = false;
            }
        }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
                _ownMaterials = false;
            }
        }

        // The renderer's own copies of its materials, made on first use as the engine does.
        public Material[] materials
        {
            get
            {
                if (!_ownMaterials)
                {
                    for (int i = 0; i < _materials.Length; i++)
                    {
                        if (_materials[i] != null) _materials[i] = new Material(_materials[i]);
                    }
                    _ownMaterials = true;
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _ownMaterials = true;
            }
        }

        public Material material
        {
            get
            {
                Material[] own = materials;
                return own.Length > 0 ? own[0] : null;
            }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
                _ownMaterials = true;
            }
        }

        internal virtual Mesh BoundsMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1));
                    Vector3 p = transform.TransformPoint(corner);
                    if (i == 0) min = max = p;
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Bounds come from the shared mesh's own box moved by the renderer's transform, with no
        /// skinning; the engine's skinned renderer bounds instead follow its root bone and animated
        /// pose.
        /// </summary>
        internal override Mesh BoundsMesh { get { return sharedMesh; } }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public void SetVertexCount(int count) { System.Array.Resize(ref _positions, System.Math.Max(count, 0)); }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }
}
