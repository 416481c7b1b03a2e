// Stand-in for the Unity engine: UnityEngine.Rigidbody. In each fixed step (Physics.Simulate) it integrates the
// forces and torques applied to it, gravity, drag and its wheels' forces into velocity and angular velocity, keeps
// the constraints, and moves its transform. Nothing pushes it back out of other colliders or the ground.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 _force, _torque, _velocityChange, _angularVelocityChange;
        Vector3 _velocity, _angularVelocity;
        Vector3 _centerOfMass, _inertiaTensor;
        bool _centerOfMassSet, _inertiaTensorSet, _sleeping;
        float _mass = 1f;

        public float mass
        {
            get { return _mass; }
            set { _mass = Mathf.Max(value, 1e-7f); }
        }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public bool useConeFriction { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        /// <summary>
        /// This value is only held: Integrate moves the transform once per fixed step with no
        /// smoothing between steps, unlike the engine, whose interpolation smooths the transform
        /// between physics steps.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }

        public float maxAngularVelocity { get; set; } = 7f;

        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                _sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get { return _angularVelocity; }
            set
            {
                _angularVelocity = value;
                _sleeping = false;
            }
        }

        // In the body's own space; unless set, the middle of its colliders.
        public Vector3 centerOfMass
        {
            get { return _centerOfMassSet ? _centerOfMass : ColliderBox().center; }
            set
            {
                _centerOfMass = value;
                _centerOfMassSet = true;
            }
        }

        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        // Diagonal inertia in the body's own space; unless set, that of a solid box around its colliders.
        public Vector3 inertiaTensor
        {
            get
            {
                if (_inertiaTensorSet) return _inertiaTensor;
                Vector3 s = ColliderBox().size;
                if (s.sqrMagnitude < 1e-6f) s = Vector3.one;
                float k = _mass / 12f;
                return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
            }
            set
            {
                _inertiaTensor = value;
                _inertiaTensorSet = true;
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// This moves the transform at once. The engine instead applies the move during the next
        /// physics step, and can sweep a kinematic body there.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        /// <summary>
        /// A body sleeps here only when Sleep is called. The engine also puts a body to sleep by
        /// itself once it has stayed slow for a while.
        /// </summary>
        public void Sleep()
        {
            _sleeping = true;
            _velocity = _angularVelocity = Vector3.zero;
        }

        public void WakeUp() { _sleeping = false; }

        public bool IsSleeping() { return _sleeping; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            _sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _force += force * _mass; break;
                case ForceMode.Impulse: _velocityChange += force / _mass; break;
                default: _velocityChange += force; break;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }

        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }

        public void AddRelativeForce(Vector3 force) { AddRelativeForce(force, ForceMode.Force); }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            _sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: _torque += torque; break;
                case ForceMode.Acceleration: _angularVelocityChange += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: _angularVelocityChange += InverseInertia(torque); break;
                default: _angularVelocityChange += torque; break;
            }
        }

        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }

        public void AddRelativeTorque(Vector3 torque) { AddRelativeTorque(torque, ForceMode.Force); }

        // A force at a world point: the force, and the torque it makes about the centre of mass.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return _velocity + Vector3.Cross(_angularVelocity, worldPoint - worldCenterOfMass);
        }

        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) { return GetPointVelocity(transform.TransformPoint(relativePoint)); }

        // World angular acceleration from a world torque, through the inertia in the body's own space.
        Vector3 InverseInertia(Vector3 torque)
        {
            Quaternion r = transform.rotation;
            Vector3 local = Quaternion.Inverse(r) * torque;
            Vector3 i = inertiaTensor;
            local = new Vector3(i.x > 0f ? local.x / i.x : 0f, i.y > 0f ? local.y / i.y : 0f, i.z > 0f ? local.z / i.z : 0f);
            return r * local;
        }

        // The box around the body's solid colliders, in the body's own space (a mesh collider without its mesh is
        // the box around its wheels, see Collider).
        Bounds ColliderBox()
        {
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (Collider c in _gameObject.GetComponentsInChildren<Collider>())
            {
                if (c is WheelCollider || c.isTrigger || c.attachedRigidbody != this) continue;
                Bounds b = c.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1));
                    Vector3 p = transform.InverseTransformPoint(corner);
                    if (!any)
                    {
                        min = max = p;
                        any = true;
                    }
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        // One fixed step: forces to velocities, drag, constraints, then the move about the centre of mass.
        internal void Integrate(float dt)
        {
            Vector3 force = _force, torque = _torque, dv = _velocityChange, dw = _angularVelocityChange;
            _force = _torque = _velocityChange = _angularVelocityChange = Vector3.zero;
            if (isKinematic || _sleeping) return;

            _velocity += dv + force * (dt / _mass);
            if (useGravity) _velocity += Physics.gravity * dt;
            _angularVelocity += dw + InverseInertia(torque) * dt;
            _velocity *= 1f / (1f + drag * dt);
            _angularVelocity *= 1f / (1f + angularDrag * dt);
            if (_angularVelocity.magnitude > maxAngularVelocity) _angularVelocity = _angularVelocity.normalized * maxAngularVelocity;

            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) _velocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) _velocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) _velocity.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) _angularVelocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) _angularVelocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) _angularVelocity.z = 0f;

            Transform t = transform;
            Vector3 localCenter = centerOfMass;
            Vector3 center = t.TransformPoint(localCenter) + _velocity * dt;
            float angle = _angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, _angularVelocity) * t.rotation;
            t.position += center - t.TransformPoint(localCenter);
        }
    }
}
