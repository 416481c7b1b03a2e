// Stand-in for the Unity engine (UnityEngine.Ray): origin and unit direction.
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 _origin;
        Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get { return _origin; } set { _origin = value; } }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
    }
}
