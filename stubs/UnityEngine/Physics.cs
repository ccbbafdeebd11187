// Stand-in for Unity's physics and camera: Rigidbody integration with drag and gravity, sphere/box contacts and triggers, raycasts, a perspective Camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Bodies move in fixed steps, only spheres and boxes overlap, and triggers, collision
    /// messages, ray tests and a pinhole camera are all far simpler than Unity's physics engine.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous }

    public class PhysicMaterial : Object { public float bounciness; }

    // Integrated each fixed step: gravity, forces, then drag scales the velocity by (1 - drag * dt).
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        /// <summary>
        /// Of these settings only mass, drag, angularDrag and maxAngularVelocity are read here; the
        /// sleep, depenetration, solver and detection settings change nothing, unlike Unity.
        /// </summary>
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f, sleepThreshold = 0.005f, maxDepenetrationVelocity = 1e10f;
        public bool useGravity = true;
        public int solverIterations = 6, solverVelocityIterations = 1;
        public CollisionDetectionMode collisionDetectionMode;
        [NonSerialized] Vector3 accel, dv;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        // Takes effect at the next physics step, as in Unity.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) accel += force / mass;
            else if (mode == ForceMode.Acceleration) accel += force;
            else dv += mode == ForceMode.Impulse ? force / mass : force;
        }
        /// <summary>
        /// Torque is divided by mass and added to the angular velocity at once, unlike Unity, which
        /// uses the inertia tensor and applies torque at the next physics step.
        /// </summary>
        public void AddTorque(float x, float y, float z) => angularVelocity += new Vector3(x, y, z) / mass * Time.fixedDeltaTime;
        /// <summary>
        /// Moves the transform at once, unlike Unity, where the move happens during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion r) => rotation = r;
        internal void Integrate(float dt)
        {
            if (useGravity) velocity += Physics.gravity * dt;
            velocity += accel * dt + dv; accel = dv = Vector3.zero;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            transform.position += velocity * dt;
            if (angularVelocity != Vector3.zero) transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        PhysicMaterial mat;
        public PhysicMaterial material { get => mat ??= new PhysicMaterial(); set => mat = value; }
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        // World shape: a sphere (center, radius > 0) or an oriented box (center, rotation, half extents); false when it has none.
        internal virtual bool Shape(out Vector3 c, out float r, out Quaternion rot, out Vector3 half) { c = transform.position; r = 0; rot = Quaternion.identity; half = Vector3.zero; return false; }
        internal bool IsSphere => Shape(out _, out var r, out _, out _) && r > 0;
        public Bounds bounds
        {
            get
            {
                if (!Shape(out var c, out var r, out var q, out var h)) return new Bounds(transform.position, Vector3.zero);
                if (r > 0) return new Bounds(c, Vector3.one * r * 2);
                var b = new Bounds(c, Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(c + q * new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                return b;
            }
        }
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (!Shape(out var c, out var r, out var q, out var h)) return transform.position;
            if (r > 0) { var d = p - c; return d.magnitude <= r ? p : c + d.normalized * r; }
            var l = Quaternion.Inverse(q) * (p - c);
            return c + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
        }
    }
    public sealed class SphereCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f;
        internal override bool Shape(out Vector3 c, out float r, out Quaternion rot, out Vector3 half)
        {
            var s = transform.LossyScale; c = transform.TransformPoint(center); rot = transform.rotation; half = Vector3.zero;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); return true;
        }
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override bool Shape(out Vector3 c, out float r, out Quaternion rot, out Vector3 half)
        {
            var s = transform.LossyScale; c = transform.TransformPoint(center); rot = transform.rotation; r = 0;
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f; return true;
        }
    }
    // No mesh geometry is loaded, so a mesh collider has no shape: it touches nothing.
    public sealed class MeshCollider : Collider { public Mesh sharedMesh; }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }
    public class Collision
    {
        internal Collider collider;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);  // all but "Ignore Raycast"
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool autoSimulation = true;
        public static float bounceThreshold = 2f, defaultContactOffset = 0.01f, sleepThreshold = 0.005f;
        public static int defaultSolverIterations = 6, defaultSolverVelocityIterations = 1;
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>(), contacts = new HashSet<(Collider, Collider)>();
        public static void IgnoreLayerCollision(int a, int b, bool ignore) { var k = (Math.Min(a, b), Math.Max(a, b)); if (ignore) ignored.Add(k); else ignored.Remove(k); }
        internal static void Reset() { triggers.Clear(); contacts.Clear(); ignored.Clear(); gravity = new Vector3(0, -9.81f, 0); autoSimulation = true; }

        static List<Collider> AllColliders() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Collider>()).Where(c => c.Live).ToList();

        // One fixed step: integrate bodies, push dynamic spheres out of solid colliders, then send
        // OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit to both sides (pairs need a Rigidbody on one side).
        internal static void Step(float dt)
        {
            if (!autoSimulation) return;
            foreach (var rb in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Rigidbody>()).ToList()) rb.Integrate(dt);
            var all = AllColliders();
            var bodies = all.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            var reach = all.Select(c => c.Shape(out var p, out var r, out _, out var h) ? (p, r > 0 ? r : h.magnitude) : (p, -1f)).ToArray();
            var nowTriggers = new HashSet<(Collider, Collider)>(); var nowContacts = new Dictionary<(Collider, Collider), Collision[]>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody bodyA = bodies[i], bodyB = bodies[j];
                    if ((bodyA == null && bodyB == null) || (bodyA != null && bodyA == bodyB) || reach[i].Item2 < 0 || reach[j].Item2 < 0) continue;
                    if ((reach[i].p - reach[j].p).magnitude > reach[i].Item2 + reach[j].Item2 + 1f) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (ignored.Contains((Math.Min(la, lb), Math.Max(la, lb))) || !Overlap(a, b, out var normal, out var depth)) continue;  // normal points from b to a
                    if (a.isTrigger || b.isTrigger) { nowTriggers.Add((a, b)); continue; }
                    bool da = bodyA != null && a.IsSphere, db = bodyB != null && b.IsSphere;
                    // When neither side is a sphere on a rigidbody, as with a box body against a
                    // box or against a static sphere, nothing is pushed apart and no collision
                    // message is sent, unlike Unity.
                    if (!da && !db) continue;
                    // Bounciness combines as the larger of the two, unlike Unity's default
                    // combine, which averages them; friction is not modelled at all.
                    float bounce = Mathf.Max(a.material.bounciness, b.material.bounciness), share = da && db ? 0.5f : 1f;
                    if (da) Resolve(bodyA, normal, depth * share, bounce);
                    if (db) Resolve(bodyB, -normal, depth * share, bounce);
                    var point = b.ClosestPoint(a.ClosestPoint(b.transform.position));
                    nowContacts[(a, b)] = new[]
                    {
                        new Collision { collider = b, contacts = new[] { new ContactPoint { point = point, normal = normal } } },
                        new Collision { collider = a, contacts = new[] { new ContactPoint { point = point, normal = -normal } } }
                    };
                }
            foreach (var p in nowTriggers) Pair(p.Item1, p.Item2, triggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter", p.Item2, p.Item1);
            foreach (var p in triggers) if (!nowTriggers.Contains(p) && p.Item1.Live && p.Item2.Live) Pair(p.Item1, p.Item2, "OnTriggerExit", p.Item2, p.Item1);
            foreach (var kv in nowContacts) Pair(kv.Key.Item1, kv.Key.Item2, contacts.Contains(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter", kv.Value[0], kv.Value[1]);
            foreach (var p in contacts) if (!nowContacts.ContainsKey(p) && p.Item1.Live && p.Item2.Live)
                    Pair(p.Item1, p.Item2, "OnCollisionExit", new Collision { collider = p.Item2 }, new Collision { collider = p.Item1 });
            triggers = nowTriggers; contacts = new HashSet<(Collider, Collider)>(nowContacts.Keys);
        }
        static void Pair(Collider a, Collider b, string msg, object argA, object argB) { Send(a, msg, argA); Send(b, msg, argB); }
        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Send(Collider c, string msg, object arg)
        {
            if (c.destroyed) return;
            Engine.Send(c.gameObject, msg, arg);
            var rb = c.GetComponentInParent<Rigidbody>();
            if (rb != null && rb.gameObject != c.gameObject) Engine.Send(rb.gameObject, msg, arg);
        }
        static void Resolve(Rigidbody rb, Vector3 n, float depth, float bounce)
        {
            rb.transform.position += n * depth;
            float vn = Vector3.Dot(rb.velocity, n);
            if (vn < 0) rb.velocity -= n * vn * (1f + (-vn > bounceThreshold ? bounce : 0f));
        }

        static bool Overlap(Collider a, Collider b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = 0;
            if (!a.Shape(out var ca, out var ra, out var qa, out var ha) || !b.Shape(out var cb, out var rb, out var qb, out var hb)) return false;
            if (ra > 0 && rb > 0)
            {
                var d = ca - cb; float m = d.magnitude;
                if (m >= ra + rb) return false;
                normal = m > 1e-6f ? d / m : Vector3.up; depth = ra + rb - m; return true;
            }
            if (ra > 0) return SphereBox(ca, ra, cb, qb, hb, out normal, out depth);
            if (rb > 0) { bool hit = SphereBox(cb, rb, ca, qa, ha, out normal, out depth); normal = -normal; return hit; }
            // box/box: separating axes along both boxes' faces
            depth = float.MaxValue;
            foreach (var ax in new[] { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward, qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward })
            {
                float dist = Vector3.Dot(ca - cb, ax), o = Proj(qa, ha, ax) + Proj(qb, hb, ax) - Mathf.Abs(dist);
                if (o <= 0) return false;
                if (o < depth) { depth = o; normal = dist >= 0 ? ax : -ax; }
            }
            return true;
        }
        static float Proj(Quaternion q, Vector3 h, Vector3 ax) =>
            h.x * Mathf.Abs(Vector3.Dot(q * Vector3.right, ax)) + h.y * Mathf.Abs(Vector3.Dot(q * Vector3.up, ax)) + h.z * Mathf.Abs(Vector3.Dot(q * Vector3.forward, ax));
        static bool SphereBox(Vector3 c, float r, Vector3 bc, Quaternion bq, Vector3 h, out Vector3 normal, out float depth)
        {
            var l = Quaternion.Inverse(bq) * (c - bc);
            var cl = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            var d = l - cl; float m = d.magnitude;
            if (m > 1e-6f) { normal = bq * (d / m); depth = r - m; return m < r; }
            // center inside the box: out through the nearest face
            var pen = new Vector3(h.x - Mathf.Abs(l.x), h.y - Mathf.Abs(l.y), h.z - Mathf.Abs(l.z));
            int k = pen.x <= pen.y && pen.x <= pen.z ? 0 : pen.y <= pen.z ? 1 : 2;
            var n = Vector3.zero; n[k] = l[k] >= 0 ? 1 : -1;
            normal = bq * n; depth = pen[k] + r;
            return true;
        }

        static bool RayCollider(Ray ray, Collider col, float max, out RaycastHit hit)
        {
            hit = default;
            if (!col.Shape(out var c, out var r, out var q, out var h)) return false;
            Vector3 o = ray.origin, d = ray.direction;
            if (r > 0)
            {
                var oc = o - c; float bq = Vector3.Dot(oc, d), disc = bq * bq - (oc.sqrMagnitude - r * r);
                if (disc < 0) return false;
                float t = -bq - Mathf.Sqrt(disc);  // an origin inside the collider gives no hit, as in Unity
                if (t < 0 || t > max) return false;
                var p = o + d * t; hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = col }; return true;
            }
            // box: slabs in the box's own axes
            var iq = Quaternion.Inverse(q); Vector3 lo = iq * (o - c), ld = iq * d;
            float tmin = 0, tmax = max; int axis = -1; float sign = 1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-8f) { if (lo[i] < -h[i] || lo[i] > h[i]) return false; continue; }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i], s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0) return false;  // the origin is inside the box
            var n = Vector3.zero; n[axis] = sign;
            hit = new RaycastHit { point = o + d * tmin, normal = (q * n).normalized, distance = tmin, collider = col };
            return true;
        }
        // Nearest hit of enabled colliders on the mask's layers (triggers too, unless asked to ignore them).
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; bool any = false;
            foreach (var c in AllColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)
                    && RayCollider(ray, c, maxDistance, out var h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
    }

    public class Collider2D : Behaviour { }
    public struct RaycastHit2D { public Collider2D collider { get; internal set; } }
    // No 2D colliders are simulated: nothing is hit.
    public static class Physics2D { public static RaycastHit2D GetRayIntersection(Ray ray) => default; }

    // A pinhole camera over the fixed Screen size; screen (0,0) is the lower left corner.
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f;
        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Engine.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).SelectMany(g => g.comps.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float Aspect => (float)Screen.width / Screen.height;
        public Ray ScreenPointToRay(Vector3 p)
        {
            var local = new Vector3((p.x / Screen.width * 2f - 1f) * TanHalf * Aspect, (p.y / Screen.height * 2f - 1f) * TanHalf, 1f);
            var d = transform.rotation * local;
            return new Ray(transform.position + d * nearClipPlane, d);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3((l.x / (z * TanHalf * Aspect) + 1f) / 2f * Screen.width, (l.y / (z * TanHalf) + 1f) / 2f * Screen.height, l.z);
        }
    }
}
