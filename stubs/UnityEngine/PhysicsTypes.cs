// Stand-in for the Unity engine: the small physics types (force modes, constraints, ray and wheel hits, contacts,
// collisions, joint springs, wheel friction curves, physic materials).
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    /// <summary>
    /// Unity's RaycastHit also has triangleIndex, barycentricCoordinate and texture coordinates,
    /// which this stub does not have.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider _collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        // Null where the ray hit the ground.
        public Collider collider { get { return _collider; } }

        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        internal Vector3 _point;
        internal Vector3 _normal;
        internal Collider _thisCollider;
        internal Collider _otherCollider;

        public Vector3 point { get { return _point; } }

        public Vector3 normal { get { return _normal; } }

        public Collider thisCollider { get { return _thisCollider; } }

        public Collider otherCollider { get { return _otherCollider; } }
    }

    // What OnCollisionEnter/Stay/Exit receive: the other collider and where the two touch.
    public class Collision
    {
        internal Collider _collider;
        internal Vector3 _relativeVelocity;
        internal ContactPoint[] _contacts = new ContactPoint[0];

        public Collider collider { get { return _collider; } }

        public GameObject gameObject { get { return _collider != null ? _collider.gameObject : null; } }

        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }

        public Vector3 relativeVelocity { get { return _relativeVelocity; } }

        public ContactPoint[] contacts { get { return _contacts; } }
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    // How a wheel's grip changes with slip: rising to extremumValue at extremumSlip, then to asymptoteValue at
    // asymptoteSlip and beyond; stiffness scales it.
    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }

        public float extremumValue { get; set; }

        public float asymptoteSlip { get; set; }

        public float asymptoteValue { get; set; }

        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public Vector3 forwardDir { get; set; }

        public Vector3 sidewaysDir { get; set; }

        public float force { get; set; }

        public float forwardSlip { get; set; }

        public float sidewaysSlip { get; set; }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }

        public PhysicMaterial(string name) { _name = name; }

        public float dynamicFriction { get; set; } = 0.6f;

        public float staticFriction { get; set; } = 0.6f;

        public float bounciness { get; set; }
    }
}
