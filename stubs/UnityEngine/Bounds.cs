// Stand-in for the Unity engine (UnityEngine.Bounds): axis-aligned box given by centre and size.
namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 _center;
        Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center { get { return _center; } set { _center = value; } }
        public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
        public Vector3 extents { get { return _extents; } set { _extents = value; } }
        public Vector3 min { get { return _center - _extents; } }
        public Vector3 max { get { return _center + _extents; } }

        // Points on the surface count as inside.
        public bool Contains(Vector3 point)
        {
            Vector3 aMin = min, aMax = max;
            return point.x >= aMin.x && point.x <= aMax.x
                && point.y >= aMin.y && point.y <= aMax.y
                && point.z >= aMin.z && point.z <= aMax.z;
        }

        // Touching boxes count as intersecting.
        public bool Intersects(Bounds other)
        {
            Vector3 aMin = min, aMax = max, bMin = other.min, bMax = other.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x
                && aMin.y <= bMax.y && aMax.y >= bMin.y
                && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        public override string ToString()
        {
            return "Center: " + _center + ", Extents: " + _extents;
        }
    }
}
