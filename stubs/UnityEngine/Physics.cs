// Stand-in for the Unity engine: UnityEngine.Physics, plain. The world is a flat ground at y = 0 (on the "ground"
// layer, hit from above) and the scene's colliders. Rays hit the ground and the colliders' boxes (see Collider).
// Each fixed step (called by the frame loop) the wheels put their forces on their rigidbodies, the rigidbodies
// integrate, and colliders whose world boxes overlap get OnTriggerEnter/Stay/Exit (when one is a trigger) or
// OnCollisionEnter/Stay/Exit; at least one of the two must belong to a rigidbody. Nothing is pushed apart.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly bool[,] _ignored = new bool[32, 32];
        static Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();

        sealed class Contact
        {
            public Collider A, B;
            public bool Trigger;
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            _ignored[layer1, layer2] = ignore;
            _ignored[layer2, layer1] = ignore;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return _ignored[layer1 & 31, layer2 & 31]; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in Cast(origin, direction, maxDistance, layerMask))
            {
                if (!found || hit.distance < hitInfo.distance) hitInfo = hit;
                found = true;
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
        }

        // Every hit along the ray, nearest first.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits;
            RaycastHit hit = new RaycastHit();
            int groundLayer = Mathf.Max(LayerMask.NameToLayer("ground"), 0);
            if ((layerMask & (1 << groundLayer)) != 0 && RayGround(origin, dir, maxDistance, ref hit)) hits.Add(hit);
            foreach (Collider c in FrameLoop.SceneComponents<Collider>())
            {
                if (c is WheelCollider || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                hit = new RaycastHit();
                if (RayCollider(c, origin, dir, maxDistance, ref hit)) hits.Add(hit);
            }
            return hits;
        }

        static bool RayGround(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
        {
            if (origin.y < 0f || dir.y >= 0f) return false;
            float t = origin.y / -dir.y;
            if (t > maxDistance) return false;
            hit.point = origin + dir * t;
            hit.point = new Vector3(hit.point.x, 0f, hit.point.z);
            hit.normal = Vector3.up;
            hit.distance = t;
            hit._collider = null;
            return true;
        }

        // The ray against one collider's box (a sphere for a sphere collider); a ray starting inside misses it.
        internal static bool RayCollider(Collider c, Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
        {
            dir = dir.normalized;
            Transform t = c.transform;
            SphereCollider sphere = c as SphereCollider;
            if (sphere != null)
            {
                Vector3 s = t.lossyScale;
                float r = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                Vector3 m = origin - t.TransformPoint(sphere.center);
                float b = Vector3.Dot(m, dir);
                float q = Vector3.Dot(m, m) - r * r;
                float disc = b * b - q;
                if (q <= 0f || b > 0f || disc < 0f) return false;
                float d = -b - (float)Math.Sqrt(disc);
                if (d > maxDistance) return false;
                hit.point = origin + dir * d;
                hit.normal = (m + dir * d).normalized;
                hit.distance = d;
                hit._collider = c;
                return true;
            }
            Vector3 center, size;
            if (!c.LocalBox(out center, out size)) return false;
            Vector3 o = t.InverseTransformPoint(origin) - center;
            Vector3 v = t.InverseTransformVector(dir);
            Vector3 half = size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float vi = i == 0 ? v.x : i == 1 ? v.y : v.z;
                float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Mathf.Abs(vi) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / vi, t2 = (hi - oi) / vi;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    axis = i;
                }
                exit = Mathf.Min(exit, t2);
            }
            if (axis < 0 || enter > exit || enter < 0f || enter > maxDistance) return false;
            float sign = -Mathf.Sign(axis == 0 ? v.x : axis == 1 ? v.y : v.z);
            Vector3 localNormal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            hit.point = origin + dir * enter;
            hit.normal = t.TransformDirection(localNormal).normalized;
            hit.distance = enter;
            hit._collider = c;
            return true;
        }

        // What a wheel stands on: the nearest of the ground and the solid colliders not of its own body.
        internal static bool CastForWheel(WheelCollider wheel, Rigidbody body, Vector3 origin, Vector3 dir, float reach, ref RaycastHit best)
        {
            bool found = false;
            RaycastHit hit = new RaycastHit();
            if (RayGround(origin, dir, reach, ref hit))
            {
                best = hit;
                found = true;
            }
            int layer = wheel.gameObject.layer;
            foreach (Collider c in FrameLoop.SceneComponents<Collider>())
            {
                if (c is WheelCollider || !c.enabled || c.isTrigger || _ignored[layer, c.gameObject.layer & 31]) continue;
                if (c.attachedRigidbody == body) continue;
                hit = new RaycastHit();
                if (RayCollider(c, origin, dir, reach, ref hit) && (!found || hit.distance < best.distance))
                {
                    best = hit;
                    found = true;
                }
            }
            return found;
        }

        internal static void Reset()
        {
            _contacts.Clear();
            Array.Clear(_ignored, 0, _ignored.Length);
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        // One fixed step of the world.
        internal static void Simulate(float dt)
        {
            List<Rigidbody> bodies = FrameLoop.SceneComponents<Rigidbody>();
            List<WheelCollider> wheels = FrameLoop.SceneComponents<WheelCollider>();
            foreach (Rigidbody body in bodies)
            {
                if (body.isKinematic || body.IsSleeping()) continue;
                List<WheelCollider> own = wheels.FindAll(w => w.enabled && w.attachedRigidbody == body);
                foreach (WheelCollider w in own) w.Simulate(body, 1f / own.Count, dt);
            }
            foreach (Rigidbody body in bodies) body.Integrate(dt);
            UpdateContacts();
        }

        static void UpdateContacts()
        {
            List<Collider> colliders = FrameLoop.SceneComponents<Collider>().FindAll(c => c.enabled && !(c is WheelCollider));
            Bounds[] boxes = new Bounds[colliders.Count];
            Rigidbody[] owners = new Rigidbody[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
            {
                boxes[i] = colliders[i].bounds;
                owners[i] = colliders[i].attachedRigidbody;
            }
            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Rigidbody ra = owners[i], rb = owners[j];
                    if (ra == null && rb == null || ra == rb) continue;
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
                    Collider a = colliders[i], b = colliders[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Trigger pairs skip the layer check, so triggers fire between layers set to
                    // ignore each other. In Unity the layer collision matrix filters trigger
                    // messages as well.
                    if (!trigger && _ignored[a.gameObject.layer & 31, b.gameObject.layer & 31]) continue;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    long key = ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
                    now[key] = new Contact { A = a, B = b, Trigger = trigger };
                }
            }
            Dictionary<long, Contact> before = _contacts;
            _contacts = now;
            foreach (KeyValuePair<long, Contact> pair in now)
            {
                Send(pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
            }
            foreach (KeyValuePair<long, Contact> pair in before)
            {
                if (!now.ContainsKey(pair.Key)) Send(pair.Value, "Exit");
            }
        }

        static void Send(Contact c, string phase)
        {
            if (c.Trigger)
            {
                Notify(c.A, "OnTrigger" + phase, c.B);
                Notify(c.B, "OnTrigger" + phase, c.A);
                return;
            }
            Notify(c.A, "OnCollision" + phase, MakeCollision(c.A, c.B));
            Notify(c.B, "OnCollision" + phase, MakeCollision(c.B, c.A));
        }

        // Tells the collider's object, and its rigidbody's object if that is another, about the other party.
        static void Notify(Collider self, string message, object arg)
        {
            if (self == null || arg == null || (arg is Collider && (Collider)arg == null)) return;
            GameObject go = self.gameObject;
            FrameLoop.SendMessageTo(go, message, arg);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) FrameLoop.SendMessageTo(body.gameObject, message, arg);
        }

        // The touch as seen from self: the middle of the overlap, the normal pointing from other to self.
        static Collision MakeCollision(Collider self, Collider other)
        {
            if (self == null || other == null) return null;
            Bounds a = self.bounds, b = other.bounds;
            Vector3 min = new Vector3(Mathf.Max(a.min.x, b.min.x), Mathf.Max(a.min.y, b.min.y), Mathf.Max(a.min.z, b.min.z));
            Vector3 max = new Vector3(Mathf.Min(a.max.x, b.max.x), Mathf.Min(a.max.y, b.max.y), Mathf.Min(a.max.z, b.max.z));
            Vector3 overlap = max - min;
            Vector3 away = a.center - b.center;
            Vector3 normal;
            if (overlap.x <= overlap.y && overlap.x <= overlap.z) normal = new Vector3(Mathf.Sign(away.x), 0f, 0f);
            else if (overlap.y <= overlap.z) normal = new Vector3(0f, Mathf.Sign(away.y), 0f);
            else normal = new Vector3(0f, 0f, Mathf.Sign(away.z));
            Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
            Vector3 vs = rs != null ? rs.velocity : Vector3.zero, vo = ro != null ? ro.velocity : Vector3.zero;
            Collision collision = new Collision { _collider = other, _relativeVelocity = vo - vs };
            collision._contacts = new[] { new ContactPoint { _point = (min + max) * 0.5f, _normal = normal, _thisCollider = self, _otherCollider = other } };
            return collision;
        }
    }
}
