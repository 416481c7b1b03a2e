// Stand-in for the Unity engine: the colliders. Each has a box in its own space (a box collider's box, a mesh
// collider's mesh bounds or else the box around its wheels, a sphere's enclosing box); rays and overlap tests use
// that box turned and scaled by the transform. No shape pushes another: the physics here only reports hits,
// triggers and touches.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger { get; set; }

        public PhysicMaterial material { get; set; }

        public PhysicMaterial sharedMaterial
        {
            get { return material; }
            set { material = value; }
        }

        public Rigidbody attachedRigidbody { get { return _gameObject.GetComponentInParent<Rigidbody>(); } }

        internal bool IsLive { get { return !_destroyed && _enabled && _gameObject.activeInHierarchy; } }

        // The collider's box in its own space; false if it has no shape.
        internal virtual bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            return false;
        }

        // The world-space box around the collider.
        public Bounds bounds
        {
            get
            {
                Vector3 center, size;
                if (!LocalBox(out center, out size)) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
                    Vector3 p = transform.TransformPoint(corner);
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 min = b.min, max = b.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return IsLive && Physics.RayCollider(this, ray.origin, ray.direction, maxDistance, ref hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = this.size;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = Vector3.one * (radius * 2f);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            if (sharedMesh != null && sharedMesh.bounds.size != Vector3.zero)
            {
                Bounds b = sharedMesh.bounds;
                center = b.center;
                size = b.size;
                return true;
            }
            return WheelsBox(out center, out size);
        }

        // Without a mesh that has a shape (no art here), a car's body is the box around its wheels, in this
        // collider's space: as long and wide as the car stands on the road, as high as its tyres.
        bool WheelsBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();
            if (wheels.Length == 0) return false;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            foreach (WheelCollider wheel in wheels)
            {
                Vector3 wheelCenter, wheelSize;
                wheel.LocalBox(out wheelCenter, out wheelSize);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = wheelCenter + new Vector3(((i & 1) - 0.5f) * wheelSize.x, (((i >> 1) & 1) - 0.5f) * wheelSize.y, (((i >> 2) & 1) - 0.5f) * wheelSize.z);
                    Vector3 p = transform.InverseTransformPoint(wheel.transform.TransformPoint(corner));
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
            center = (min + max) * 0.5f;
            size = max - min;
            return true;
        }
    }
}
