// Stand-in for Unity's physics (UnityEngine): written for this project, only the members its scripts call.
// No dynamics: colliders are sphere and box shapes placed by their transforms, found by raycasts and
// tested for trigger overlaps once a frame (before Update, where Unity's physics step runs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component { }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        protected Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Part of the simulation: not destroyed, enabled, on an active object in the world (not a prefab asset).
        internal bool live => this && enabled && gameObject.InWorld && gameObject.activeInHierarchy;

        // Distance along the (unit) direction to where the ray enters the shape; a ray starting inside misses.
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance);

        internal Vector3 lossyScale { get { var s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal Vector3 worldCenter => transform.TransformPoint(center);
        internal float worldRadius { get { var s = lossyScale; return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
        {
            distance = 0;
            Vector3 m = origin - worldCenter;
            float r = worldRadius, b = Dot(m, direction), c = Dot(m, m) - r * r;
            if (c <= 0) return false;
            float discriminant = b * b - c;
            if (discriminant < 0) return false;
            distance = -b - (float)Math.Sqrt(discriminant);
            return distance >= 0;
        }

        internal static float Dot(Vector3 a, Vector3 b) => Vector3.Dot(a, b);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The box in the world: centre, unit axes and half extents along them.
        internal Vector3 worldCenter => transform.TransformPoint(center);
        internal Vector3[] axes => new[] { transform.TransformDirection(Vector3.right), transform.TransformDirection(Vector3.up), transform.TransformDirection(Vector3.forward) };
        internal float[] halfExtents { get { var s = lossyScale; return new[] { Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2, Math.Abs(size.z * s.z) / 2 }; } }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
        {
            distance = 0;
            Vector3 offset = origin - worldCenter;
            var ax = axes;
            var h = halfExtents;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = SphereCollider.Dot(offset, ax[i]), d = SphereCollider.Dot(direction, ax[i]);
                if (Math.Abs(d) < 1e-8f)
                {
                    if (Math.Abs(o) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o) / d, t2 = (h[i] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return near >= 0;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        // Every live collider the ray enters within maxDistance, on a layer in layerMask, triggers included
        // (Unity's default). Unordered, as Unity's.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 origin = ray.origin, direction = ray.direction;
            float length = direction.magnitude;
            if (length == 0) return hits.ToArray();
            direction = direction / length;
            foreach (var collider in all.ToArray())
            {
                if (!collider.live || ((1 << collider.gameObject.layer) & layerMask) == 0) continue;
                if (collider.Raycast(origin, direction, out float distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = collider, distance = distance, point = origin + direction * distance });
            }
            return hits.ToArray();
        }

        // The nearest hit, as RaycastAll finds them.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (var hit in RaycastAll(ray, maxDistance, layerMask))
                if (!found || hit.distance < hitInfo.distance) { hitInfo = hit; found = true; }
            return found;
        }

        static List<Collider> all
        {
            get { Collider.all.RemoveAll(c => c == null); return Collider.all; }
        }

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Install()
        {
            PlayerLoop.fixedUpdate += SimulateTriggers;
            PlayerLoop.onReset += () => { touching.Clear(); Collider.all.Clear(); };
        }

        // The engine's frame calls this before Update: pairs of live colliders, one a trigger and one of them with
        // a Rigidbody, that began overlapping get OnTriggerEnter, those that moved apart OnTriggerExit. A pair whose
        // collider was disabled, deactivated or destroyed is dropped without a message, as in Unity.
        internal static void SimulateTriggers()
        {
            var live = all.FindAll(c => c.live);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (!ra && !rb || ra && ra == rb) continue;
                    if (Overlap(a, b)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }

            var entered = new List<(Collider, Collider)>();
            foreach (var pair in now) if (!touching.Contains(pair)) entered.Add(pair);
            var exited = new List<(Collider, Collider)>();
            foreach (var pair in touching) if (!now.Contains(pair) && pair.Item1.live && pair.Item2.live) exited.Add(pair);
            touching.Clear();
            touching.UnionWith(now);

            foreach (var (a, b) in exited) { Notify(a, b, "OnTriggerExit"); Notify(b, a, "OnTriggerExit"); }
            foreach (var (a, b) in entered) { Notify(a, b, "OnTriggerEnter"); Notify(b, a, "OnTriggerEnter"); }
        }

        // The message goes to the collider's object and, if elsewhere, its Rigidbody's; disabled scripts get it too.
        static void Notify(Collider self, Collider other, string message)
        {
            PlayerLoop.SendToAll(self.gameObject, message, other);
            var body = self.attachedRigidbody;
            if (body && body.gameObject != self.gameObject)
                PlayerLoop.SendToAll(body.gameObject, message, other);
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is BoxCollider && b is SphereCollider) (a, b) = (b, a);
            if (a is SphereCollider s)
            {
                Vector3 c = s.worldCenter;
                float r = s.worldRadius;
                if (b is SphereCollider t)
                {
                    float reach = r + t.worldRadius;
                    return (t.worldCenter - c).sqrMagnitude < reach * reach;
                }
                var box = (BoxCollider)b;
                Vector3 offset = c - box.worldCenter, closest = box.worldCenter;
                var ax = box.axes;
                var h = box.halfExtents;
                for (int i = 0; i < 3; i++)
                    closest += ax[i] * Math.Clamp(SphereCollider.Dot(offset, ax[i]), -h[i], h[i]);
                return (c - closest).sqrMagnitude < r * r;
            }
            return BoxesOverlap((BoxCollider)a, (BoxCollider)b);
        }

        // Separating axis test: the boxes' face axes and the cross products of their edges.
        static bool BoxesOverlap(BoxCollider a, BoxCollider b)
        {
            Vector3[] ax = a.axes, bx = b.axes;
            float[] ha = a.halfExtents, hb = b.halfExtents;
            Vector3 between = b.worldCenter - a.worldCenter;
            var candidates = new List<Vector3>(ax);
            candidates.AddRange(bx);
            foreach (var u in ax)
                foreach (var v in bx)
                    candidates.Add(new Vector3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x));
            foreach (var axis in candidates)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += ha[i] * Math.Abs(SphereCollider.Dot(ax[i], axis));
                    rb += hb[i] * Math.Abs(SphereCollider.Dot(bx[i], axis));
                }
                if (Math.Abs(SphereCollider.Dot(between, axis)) >= ra + rb) return false;
            }
            return true;
        }
    }
}
