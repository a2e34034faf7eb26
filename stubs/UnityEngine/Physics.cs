// Stand-in for Unity's physics (UnityEngine): rigidbodies, box and sphere colliders, contacts, triggers, raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Acceleration = 5 }

    public sealed class Rigidbody : Component
    {
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [SerializeField] bool m_IsKinematic;
        /// A body made kinematic loses its velocity, as a kinematic body has none.
        public bool isKinematic
        {
            get => m_IsKinematic;
            set { m_IsKinematic = value; if (value) velocity = angularVelocity = Vector3.zero; }
        }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        internal Vector3 acceleration;
        public Vector3 position => transform.position;
        /// The acceleration is applied over the next fixed step.
        public void AddForce(Vector3 force, ForceMode mode) => acceleration += force;
        /// <summary>
        /// Unlike Unity, where MovePosition and MoveRotation move the body during the next physics
        /// step, this stub sets the transform at once.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    public abstract class Collider : Component
    {
        [field: SerializeField] public bool isTrigger { get; set; }
        internal abstract Shape Shape();
    }

    public sealed class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        /// Scaled by the world scale; the box stays aligned with the world axes.
        internal override Shape Shape()
        {
            var s = Vector3.Scale(size, transform.lossyScale);
            // Unlike Unity, where a BoxCollider turns with its transform, this stub uses rotation
            // only to place the centre and keeps the half sizes on the world axes.
            return new Shape { center = transform.TransformPoint(center), half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2 };
        }
    }

    public sealed class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override Shape Shape()
        {
            var s = transform.lossyScale;
            return new Shape { sphere = true, center = transform.TransformPoint(center), radius = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))) };
        }
    }

    struct Shape
    {
        internal bool sphere;
        internal Vector3 center, half;
        internal float radius;
        internal Vector3 min => sphere ? center - Vector3.one * radius : center - half;
        internal Vector3 max => sphere ? center + Vector3.one * radius : center + half;
    }

    public struct ContactPoint
    {
        public Vector3 normal { get; internal set; }
    }

    public sealed class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        internal static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        /// <summary>
        /// Only the built-in layer names are listed, so any other name adds no bit; Unity looks
        /// names up in the project's layer settings.
        /// </summary>
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(n => Array.IndexOf(names, n)).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | 1 << i);
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is a fixed 9.81 downward on y here, where Unity reads the settable
        /// Physics.gravity. Friction is one fixed slowdown for every grounded body rather than
        /// coming from collider materials.
        /// </summary>
        const float Gravity = 9.81f, Friction = 0.5f, StepHeight = 0.25f;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Collider[] live;
        static int liveVersion = -1;

        /// The colliders on active objects, kept until an object is added, moved in the hierarchy, (de)activated or destroyed.
        static Collider[] LiveColliders()
        {
            if (liveVersion != Core.version)
            {
                live = Core.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>()).Where(c => c).ToArray();
                liveVersion = Core.version;
            }
            return live;
        }

        internal static void Step(float dt)
        {
            var colliders = LiveColliders();
            var statics = colliders.Where(c => !c.isTrigger && !c.GetComponent<Rigidbody>()).Select(c => c.Shape()).ToArray();
            // Each body is pushed only out of colliders that have no Rigidbody, so unlike in Unity
            // two bodies pass through each other. angularVelocity is never applied to the
            // rotation.
            foreach (var body in colliders.Select(c => c.GetComponent<Rigidbody>()).Where(b => b).Distinct().ToArray())
            {
                var a = body.acceleration;
                body.acceleration = Vector3.zero;
                if (body.isKinematic) continue;
                var v = body.velocity + a * dt;
                if (body.useGravity) v.y -= Gravity * dt;
                body.transform.position += v * dt;
                bool grounded = false;
                foreach (var own in body.gameObject.components.OfType<Collider>().Where(c => !c.isTrigger))
                    foreach (var wall in statics)
                        if (Penetration(own.Shape(), wall, out var n, out var depth) && depth > 0)
                        {
                            body.transform.position += n * depth;
                            var into = Vector3.Dot(v, n);
                            if (into < 0) v -= n * into;
                            grounded |= n.y > 0.5f;
                        }
                if (grounded)
                {
                    var h = new Vector3(v.x, 0, v.z);
                    var slow = h.magnitude - Friction * Gravity * dt;
                    h = slow > 0 ? h.normalized * slow : Vector3.zero;
                    v = new Vector3(h.x, v.y, h.z);
                }
                body.velocity = v;
            }
            Contacts(LiveColliders());
        }

        /// Reports each pair once when it starts to overlap, and again only after it parted. An object hears of
        /// another collider once, however many of its own colliders touch it.
        static void Contacts(Collider[] colliders)
        {
            // Only the Enter messages are sent; Unity also sends the Stay and Exit ones, which
            // this stub never calls.
            var set = new HashSet<Collider>(colliders);
            touching.RemoveWhere(p => !set.Contains(p.Item1) || !set.Contains(p.Item2));
            var bodies = colliders.Select(c => c.GetComponent<Rigidbody>()).ToArray();
            var shapes = colliders.Select(c => c.Shape()).ToArray();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (a.gameObject == b.gameObject || (!ra && !rb) || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                    bool overlap = Penetration(shapes[i], shapes[j], out var n, out _);
                    if (!overlap) { touching.Remove((a, b)); continue; }
                    if (touching.Contains((a, b))) continue;
                    bool aKnew = Knows(a.gameObject, b), bKnew = Knows(b.gameObject, a);
                    touching.Add((a, b));
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (!aKnew) Tell(a.gameObject, "OnTriggerEnter", b, typeof(Collider));
                        if (!bKnew && b) Tell(b.gameObject, "OnTriggerEnter", a, typeof(Collider));
                        continue;
                    }
                    Vector3 va = ra ? ra.velocity : Vector3.zero, vb = rb ? rb.velocity : Vector3.zero;
                    if (!aKnew) Tell(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, relativeVelocity = va - vb, contacts = new[] { new ContactPoint { normal = n } } }, typeof(Collision));
                    if (!bKnew && b) Tell(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, relativeVelocity = vb - va, contacts = new[] { new ContactPoint { normal = -n } } }, typeof(Collision));
                }
        }

        static bool Knows(GameObject go, Collider other) =>
            touching.Any(p => (p.Item1 == other && p.Item2.gameObject == go) || (p.Item2 == other && p.Item1.gameObject == go));

        static void Tell(GameObject go, string message, object arg, Type argType)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (b.awoken && b) Core.Send(b, message, arg, argType);
        }

        /// Whether a overlaps or touches b; n is the way to push a out of b (from b toward a), depth how far.
        static bool Penetration(Shape a, Shape b, out Vector3 n, out float depth)
        {
            if (b.sphere && !a.sphere)
            {
                bool hit = Penetration(b, a, out n, out depth);
                n = -n;
                return hit;
            }
            if (a.sphere && b.sphere)
            {
                var d = a.center - b.center;
                n = d.magnitude > 1e-6f ? d.normalized : Vector3.up;
                depth = a.radius + b.radius - d.magnitude;
                return depth >= 0;
            }
            if (a.sphere)
            {
                var q = Vector3.Max(b.min, Vector3.Min(b.max, a.center));
                var d = a.center - q;
                if (d.magnitude > 1e-6f)
                {
                    n = d.normalized;
                    depth = a.radius - d.magnitude;
                    return depth >= 0;
                }
            }
            // Boxes (and a sphere whose centre is inside the box): the shortest way out, but a
            // shallow step up is preferred so that bodies slide over the seams between floor tiles.
            Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max), o = hi - lo;
            float up = b.max.y - a.min.y;
            n = Vector3.up;
            depth = up;
            if (o.x < 0 || o.y < 0 || o.z < 0) { depth = Math.Min(o.x, Math.Min(o.y, o.z)); return false; }
            if (a.center.y >= b.center.y && up <= StepHeight) return true;
            if (o.x <= o.y && o.x <= o.z) { n = new Vector3(Math.Sign(a.center.x - b.center.x) is var sx && sx != 0 ? sx : 1, 0, 0); depth = o.x; }
            else if (o.z <= o.y) { n = new Vector3(0, 0, Math.Sign(a.center.z - b.center.z) is var sz && sz != 0 ? sz : 1); depth = o.z; }
            else { n = a.center.y >= b.center.y ? Vector3.up : Vector3.down; depth = o.y; }
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// The nearest collider on the mask's layers along the ray; a hit at exactly maxDistance counts.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            float best = maxDistance + 1e-4f;
            bool found = false;
            foreach (var c in LiveColliders())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0) continue;
                var t = Distance(c.Shape(), origin, dir);
                if (t >= 0 && t <= best)
                {
                    best = t;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                }
            }
            return found;
        }

        /// Distance along the ray to the shape's surface, or -1 when it misses or starts inside.
        static float Distance(Shape s, Vector3 o, Vector3 d)
        {
            if (s.sphere)
            {
                var m = o - s.center;
                float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - s.radius * s.radius;
                if (c < 0) return -1;
                float disc = b * b - c;
                return disc < 0 || b > 0 ? -1 : -b - (float)Math.Sqrt(disc);
            }
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, lo = { s.min.x, s.min.y, s.min.z }, hi = { s.max.x, s.max.y, s.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < lo[i] || os[i] > hi[i]) return -1;
                    continue;
                }
                float t1 = (lo[i] - os[i]) / ds[i], t2 = (hi[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near > far || near < 0 ? -1 : near;
        }
    }
}
