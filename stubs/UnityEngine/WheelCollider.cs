// Stand-in for the Unity engine: UnityEngine.WheelCollider, a plain wheel. In each fixed step it casts down from
// its centre over suspensionDistance + radius onto the ground (y = 0) or a collider; the spring and damper push its
// rigidbody up at the contact by the compression past targetPosition. Along the wheel, the motor and brake torques
// drive it; across, it resists sliding. Each grip is limited by the load times a friction coefficient taken from
// its WheelFrictionCurve: stiffness at slips up to extremumSlip, falling to stiffness × asymptoteValue /
// extremumValue at asymptoteSlip (slips are in m/s: forward = ground speed − wheel rim speed, sideways = the
// sliding speed). A wheel without grip spins up from its torque (rpm).
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        WheelHit _hit;
        bool _grounded;
        float _compression;
        float _angularVelocity;

        public WheelCollider()
        {
            suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
            WheelFrictionCurve curve = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
            forwardFriction = curve;
            sidewaysFriction = curve;
        }

        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float mass { get; set; } = 20f;

        public float suspensionDistance { get; set; } = 0.1f;

        public JointSpring suspensionSpring { get; set; }

        public WheelFrictionCurve forwardFriction { get; set; }

        public WheelFrictionCurve sidewaysFriction { get; set; }

        public float motorTorque { get; set; }

        public float brakeTorque { get; set; }

        public float steerAngle { get; set; }

        public float rpm { get { return _angularVelocity * 60f / (2f * Mathf.PI); } }

        public bool isGrounded { get { return _grounded; } }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = _hit;
            return _grounded;
        }

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = new Vector3(0f, radius * 2f, radius * 2f);
            return true;
        }

        // Puts this step's suspension and tyre forces on the body; wheelShare is the part of its mass on this wheel.
        internal void Simulate(Rigidbody body, float wheelShare, float dt)
        {
            Transform t = transform;
            Vector3 up = t.up;
            Vector3 origin = t.TransformPoint(center);
            float reach = suspensionDistance + radius;
            RaycastHit ground = new RaycastHit();
            float inertia = 0.5f * Mathf.Max(this.mass, 0.01f) * radius * radius;
            if (!IsLive || !Physics.CastForWheel(this, body, origin, -up, reach, ref ground))
            {
                _grounded = false;
                _compression = 0f;
                _hit = new WheelHit();
                float spin = motorTorque / inertia * dt;
                float stop = brakeTorque / inertia * dt;
                _angularVelocity += spin;
                _angularVelocity = Mathf.Abs(_angularVelocity) <= stop ? 0f : _angularVelocity - Mathf.Sign(_angularVelocity) * stop;
                return;
            }

            // Suspension.
            JointSpring s = suspensionSpring;
            float compression = reach - ground.distance;
            float compressionSpeed = (compression - _compression) / dt;
            bool landing = !_grounded;
            _compression = compression;
            _grounded = true;
            float load = s.spring * (compression - s.targetPosition * suspensionDistance) + (landing ? 0f : s.damper * compressionSpeed);
            if (compression > suspensionDistance) load += s.spring * 10f * (compression - suspensionDistance);
            load = Mathf.Max(load, 0f);
            body.AddForceAtPosition(up * load, ground.point);

            // Tyre directions on the ground.
            Vector3 n = ground.normal;
            Vector3 forward = Quaternion.AngleAxis(steerAngle, up) * t.forward;
            forward = (forward - n * Vector3.Dot(forward, n)).normalized;
            Vector3 side = Vector3.Cross(n, forward);
            Vector3 v = body.GetPointVelocity(ground.point);
            Collider other = ground.collider;
            Rigidbody otherBody = other != null ? other.attachedRigidbody : null;
            if (otherBody != null) v -= otherBody.GetPointVelocity(ground.point);
            float vLong = Vector3.Dot(v, forward);
            float vLat = Vector3.Dot(v, side);
            float mass = body.mass * wheelShare;

            // Along the wheel: the drive, less the brake (which stops but does not reverse the wheel).
            float drive = motorTorque / radius;
            float brake = Mathf.Min(brakeTorque / radius, Mathf.Abs(vLong) * mass / dt);
            float wantLong = drive - Mathf.Sign(vLong) * brake;
            float forwardSlip = vLong - _angularVelocity * radius;
            float limitLong = load * Grip(forwardFriction, forwardSlip);
            float fLong = Mathf.Clamp(wantLong, -limitLong, limitLong);
            if (Mathf.Abs(wantLong) <= limitLong) _angularVelocity = vLong / radius;
            else _angularVelocity += (wantLong - fLong) * radius / inertia * dt;

            // Across: stop the sideways slide within the step, as far as the grip allows.
            float wantLat = -vLat * mass / dt;
            float limitLat = load * Grip(sidewaysFriction, vLat);
            float fLat = Mathf.Clamp(wantLat, -limitLat, limitLat);
            body.AddForceAtPosition(forward * fLong + side * fLat, ground.point);

            WheelHit hit = new WheelHit();
            hit.collider = other;
            hit.point = ground.point;
            hit.normal = n;
            hit.forwardDir = forward;
            hit.sidewaysDir = side;
            hit.force = load;
            hit.forwardSlip = forwardSlip;
            hit.sidewaysSlip = vLat;
            _hit = hit;
        }

        // The friction coefficient at a slip, from the curve's shape.
        static float Grip(WheelFrictionCurve c, float slip)
        {
            slip = Mathf.Abs(slip);
            float peak = c.extremumValue;
            if (peak <= 0f) return 0f;
            float tail = c.asymptoteValue / peak;
            float k;
            if (slip <= c.extremumSlip) k = 1f;
            else if (slip >= c.asymptoteSlip || c.asymptoteSlip <= c.extremumSlip) k = tail;
            else k = Mathf.Lerp(1f, tail, (slip - c.extremumSlip) / (c.asymptoteSlip - c.extremumSlip));
            return Mathf.Max(c.stiffness * k, 0f);
        }
    }
}
