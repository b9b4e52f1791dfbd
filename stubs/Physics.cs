// Stand-in for the Unity engine's physics (not the engine): bodies integrated at each physics step,
// box, sphere and capsule colliders, the casts the game's scripts use, and trigger and collision
// messages. There is no contact response: bodies pass through each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity, angularVelocity;
        public float mass = 1f, linearDamping, angularDamping = 0.05f;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        [NonSerialized] Vector3 force, acceleration, impulse, velocityChange;

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public Quaternion rotation => transform.rotation;
        /// <summary>
        /// The centre of mass is the transform position here, unlike Unity, which derives it from
        /// the attached colliders by default.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;
        /// <summary>
        /// The rotation changes at once here, unlike Unity, which applies MoveRotation during the
        /// next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        /// <summary>Applied at the next physics step.</summary>
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: acceleration += f; break;
                case ForceMode.Impulse: impulse += f; break;
                default: velocityChange += f; break;
            }
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                Vector3 a = force / mass + acceleration + (useGravity ? Physics.gravity : Vector3.zero);
                linearVelocity += impulse / mass + velocityChange + a * dt;
                linearVelocity *= Mathf.Max(0f, 1f - linearDamping * dt);
                transform.position += linearVelocity * dt;
                if (!freezeRotation)
                {
                    angularVelocity *= Mathf.Max(0f, 1f - angularDamping * dt);
                    float w = angularVelocity.magnitude;
                    if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
                }
            }
            force = acceleration = impulse = velocityChange = Vector3.zero;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out Rigidbody rb)) return rb;
                return null;
            }
        }

        /// <summary>The world-space shape as a closest-point function, fixed at the time of the call.</summary>
        internal abstract Func<Vector3, Vector3> Shape();
        public abstract Bounds bounds { get; }

        internal static Bounds Around(Vector3 c, Vector3 extents) => new Bounds { min = c - extents, max = c + extents };
        internal float MaxScale(bool withY = true)
        {
            Vector3 s = transform.lossyScale;
            return Mathf.Max(Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)), withY ? Mathf.Abs(s.y) : 0f);
        }

        /// <summary>The closest point of a segment with a radius around it (a capsule or a sphere).</summary>
        internal static Vector3 Rounded(Vector3 a, Vector3 b, float r, Vector3 p)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            Vector3 q = a + ab * t, d = p - q;
            return d.magnitude <= r ? p : q + d.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        Vector3 HalfExtents
        {
            get
            {
                Vector3 h = Vector3.Scale(size * 0.5f, transform.lossyScale);
                return new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z));
            }
        }

        internal override Func<Vector3, Vector3> Shape()
        {
            Vector3 c = transform.TransformPoint(center), h = HalfExtents;
            Quaternion r = transform.rotation, inverse = Quaternion.Inverse(r);
            return p =>
            {
                Vector3 l = inverse * (p - c);
                return c + r * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            };
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 h = HalfExtents, x = transform.right * h.x, y = transform.up * h.y, z = transform.forward * h.z;
                return Around(transform.TransformPoint(center), new Vector3(
                    Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                    Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Func<Vector3, Vector3> Shape()
        {
            Vector3 c = transform.TransformPoint(center);
            float r = radius * MaxScale();
            return p => Rounded(c, c, r, p);
        }

        public override Bounds bounds => Around(transform.TransformPoint(center), Vector3.one * (radius * MaxScale()));
    }

    /// <summary>Always upright along the transform's up axis.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;

        (Vector3 a, Vector3 b, float r) Segment()
        {
            float r = radius * MaxScale(false), half = Mathf.Max(0f, height * 0.5f * Mathf.Abs(transform.lossyScale.y) - r);
            Vector3 c = transform.TransformPoint(center);
            return (c - transform.up * half, c + transform.up * half, r);
        }

        internal override Func<Vector3, Vector3> Shape()
        {
            var (a, b, r) = Segment();
            return p => Rounded(a, b, r, p);
        }

        public override Bounds bounds
        {
            get
            {
                var (a, b, r) = Segment();
                Vector3 c = (a + b) * 0.5f, e = (b - a) * 0.5f;
                return Around(c, new Vector3(Mathf.Abs(e.x) + r, Mathf.Abs(e.y) + r, Mathf.Abs(e.z) + r));
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Collider collider;
        public Vector3 relativeVelocity;
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast (2).</summary>
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        internal static Dictionary<(int, int), (Collider a, Collider b)> contacts = new Dictionary<(int, int), (Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);

        /// <summary>The nearest hit; a collider that the cast starts inside is skipped, as in Unity.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            direction = direction.normalized;
            if (direction.sqrMagnitude == 0f) return false;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Func<Vector3, Vector3> closest = c.Shape();
                float Gap(float s) => (origin + direction * s - closest(origin + direction * s)).magnitude - radius;
                if (Gap(0f) <= 0f || !Slab(c.bounds, radius, origin, direction, out float lo, out float hi)) continue;
                hi = Mathf.Min(hi, maxDistance);
                if (lo > hi || Minimum(Gap, lo, hi, out float at) > 1e-4f) continue;
                // The gap is convex along the cast, so the first contact lies between lo and the minimum.
                for (int i = 0; i < 40; i++)
                {
                    float m = (lo + at) * 0.5f;
                    if (Gap(m) <= 1e-4f) at = m;
                    else lo = m;
                }
                maxDistance = at;
                Vector3 p = origin + direction * at, outside = p - direction * 1e-3f;
                Vector3 n = (outside - closest(outside)).normalized;
                hitInfo = new RaycastHit { point = closest(p), normal = n.sqrMagnitude > 0f ? n : -direction, distance = at, collider = c };
                found = true;
            }
            return found;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Candidates(layerMask, queryTriggerInteraction).Any(c =>
            {
                Func<Vector3, Vector3> closest = c.Shape();
                return Minimum(s => (Vector3.Lerp(start, end, s) - closest(Vector3.Lerp(start, end, s))).magnitude, 0f, 1f, out _) <= radius;
            });

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) =>
            Host.SceneComponents<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 &&
                !(c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))));

        /// <summary>The smallest value of a convex function on [lo, hi], by ternary search.</summary>
        static float Minimum(Func<float, float> f, float lo, float hi, out float at)
        {
            for (int i = 0; i < 60 && hi - lo > 1e-5f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (f(m1) <= f(m2)) hi = m2;
                else lo = m1;
            }
            at = (lo + hi) * 0.5f;
            return f(at);
        }

        /// <summary>Where a ray is inside the bounds grown by margin.</summary>
        static bool Slab(Bounds b, float margin, Vector3 o, Vector3 d, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float min = Axis(b.min, i) - margin, max = Axis(b.max, i) + margin, oi = Axis(o, i), di = Axis(d, i);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < min || oi > max) return false;
                    continue;
                }
                float ta = (min - oi) / di, tb = (max - oi) / di;
                t0 = Mathf.Max(t0, Mathf.Min(ta, tb));
                t1 = Mathf.Min(t1, Mathf.Max(ta, tb));
            }
            return t0 <= t1;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        /// <summary>Convex shapes overlap when alternating closest points meet.</summary>
        static bool Overlap(Collider a, Bounds ba, Collider b, Bounds bb)
        {
            if (ba.max.x < bb.min.x || bb.max.x < ba.min.x || ba.max.y < bb.min.y || bb.max.y < ba.min.y ||
                ba.max.z < bb.min.z || bb.max.z < ba.min.z) return false;
            Func<Vector3, Vector3> ca = a.Shape(), cb = b.Shape();
            Vector3 p = ca(ba.center);
            for (int i = 0; i < 32; i++)
            {
                Vector3 q = cb(p), next = ca(q);
                if ((next - q).sqrMagnitude < 1e-8f) return true;
                if ((next - p).sqrMagnitude < 1e-12f) return false;
                p = next;
            }
            return false;
        }

        /// <summary>Integrates the bodies, then sends trigger and collision messages for overlapping pairs.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Host.SceneComponents<Rigidbody>()) rb.Integrate(dt);
            List<Collider> colliders = Host.SceneComponents<Collider>().Where(c => c.enabled).ToList();
            // Each collider's body and bounds are found once per step, not once per pair.
            Rigidbody[] bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] bounds = colliders.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(int, int), (Collider a, Collider b)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if ((ra == null && rb == null) || ra == rb || !Overlap(a, bounds[i], b, bounds[j])) continue;
                    now[(Math.Min(a.id, b.id), Math.Max(a.id, b.id))] = (a, b);
                }
            foreach (var pair in now)
            {
                var (a, b) = pair.Value;
                bool known = contacts.ContainsKey(pair.Key);
                if (a.isTrigger || b.isTrigger)
                {
                    Tell(a, known ? "OnTriggerStay" : "OnTriggerEnter", b);
                    Tell(b, known ? "OnTriggerStay" : "OnTriggerEnter", a);
                }
                else if (!known && (Moving(a) || Moving(b)))
                {
                    Vector3 va = a.attachedRigidbody?.linearVelocity ?? Vector3.zero, vb = b.attachedRigidbody?.linearVelocity ?? Vector3.zero;
                    Tell(a, "OnCollisionEnter", new Collision { gameObject = b.gameObject, collider = b, relativeVelocity = vb - va });
                    Tell(b, "OnCollisionEnter", new Collision { gameObject = a.gameObject, collider = a, relativeVelocity = va - vb });
                }
            }
            foreach (var pair in contacts)
            {
                var (a, b) = pair.Value;
                if (now.ContainsKey(pair.Key) || !(a.isTrigger || b.isTrigger) || !a || !b) continue;
                Tell(a, "OnTriggerExit", b);
                Tell(b, "OnTriggerExit", a);
            }
            contacts = now;
        }

        static bool Moving(Collider c) => c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic;

        static void Tell(Collider self, string message, object argument)
        {
            if (!self) return;
            Host.SendToAll(self.gameObject, message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Host.SendToAll(body.gameObject, message, argument);
        }
    }
}
