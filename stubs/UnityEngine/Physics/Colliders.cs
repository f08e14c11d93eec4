// Stand-in for the Unity engine: Collider and its shapes (box, sphere, capsule, mesh), PhysicsMaterial.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's friction combine modes are declared here; Unity also has Multiply (1)
    /// and Maximum (3).
    /// </summary>
    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2 }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
    }

    /// <summary>A collider is part of the world while it is enabled and its GameObject is active.
    /// Shapes answer the world's exact tests; the base shape is its world bounds.</summary>
    public class Collider : Component
    {
        bool m_enabled = true;
        bool m_isTrigger;

        // world cache (PhysicsWorld)
        internal Matrix4x4 m_l2w, m_w2l;
        internal Bounds m_bounds;
        internal List<long> m_cells;          // null: not in the world
        internal bool m_big, m_dirty = true, m_inFresh;
        internal int m_stamp;

        public Collider() { PhysicsWorld.Register(this); }

        protected internal override void OnEngineDestroy()
        {
            PhysicsWorld.Unregister(this);
            base.OnEngineDestroy();
        }

        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; PhysicsWorld.Changed(this); }
        }
        public bool isTrigger { get => m_isTrigger; set => m_isTrigger = value; }
        public PhysicsMaterial sharedMaterial { get; set; }
        /// <summary>
        /// In Unity, reading material gives this collider its own copy of the shared material. This
        /// getter returns sharedMaterial itself, so edits reach every collider sharing it. A new
        /// material is made only when none is set.
        /// </summary>
        public PhysicsMaterial material { get => sharedMaterial ?? (sharedMaterial = new PhysicsMaterial()); set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => m_gameObject == null ? null : GetComponentInParent<Rigidbody>();

        /// <summary>World-space bounds now (empty when disabled or inactive, as in Unity).</summary>
        public Bounds bounds
        {
            get
            {
                if (!m_enabled || m_gameObject == null || !m_gameObject.activeInHierarchy) return new Bounds(transform ? transform.position : Vector3.zero, Vector3.zero);
                return WorldBounds(transform.localToWorldMatrix);
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!m_enabled || m_gameObject == null || !m_gameObject.activeInHierarchy) return false;
            Fresh();
            Vector3 d = ray.direction;
            if (!Geo.RayAabb(ray.origin, d, m_bounds.min, m_bounds.max, out float t0, out _) || t0 > maxDistance) return false;
            if (!RayTest(ray.origin, d, maxDistance, out float t, out Vector3 n, out int tri)) return false;
            hitInfo = new RaycastHit { m_Point = ray.origin + d * t, m_Normal = n, m_Distance = t, m_Collider = this, m_Triangle = tri };
            return true;
        }

        /// <summary>Cache of this collider for a direct call (outside of the world's queries).</summary>
        void Fresh()
        {
            m_l2w = transform.localToWorldMatrix;
            m_w2l = m_l2w.inverse;
            m_bounds = WorldBounds(m_l2w);
            PhysicsWorld.Changed(this);
        }

        internal void ShapeChanged() => PhysicsWorld.Changed(this);

        // ---------- shape (uses the cached m_l2w / m_w2l / m_bounds) ----------
        internal virtual Bounds WorldBounds(Matrix4x4 m) => new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);

        /// <summary>Where the ray (unit direction) enters the shape; no hit when it starts inside.</summary>
        internal virtual bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1; normal = Vector3.zero; t = 0f;
            Vector3 mn = m_bounds.min, mx = m_bounds.max;
            if (!Geo.RayAabb(o, d, mn, mx, out float t0, out _) || t0 < 0f || t0 > max) return false;
            t = t0;
            Vector3 p = o + d * t, c = m_bounds.center, e = m_bounds.extents;
            int axis = 0; float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float f = e[i] > 1e-6f ? Math.Abs(p[i] - c[i]) / e[i] : 1f;
                if (f > best) { best = f; axis = i; }
            }
            normal[axis] = p[axis] >= c[axis] ? 1f : -1f;
            return true;
        }

        internal virtual Vector3 Closest(Vector3 p) => m_bounds.ClosestPoint(p);

        internal virtual bool SphereTest(Vector3 p, float r) => (Closest(p) - p).sqrMagnitude <= r * r;
    }

    public class BoxCollider : Collider
    {
        Vector3 m_center, m_size = Vector3.one;
        public Vector3 center { get => m_center; set { m_center = value; ShapeChanged(); } }
        public Vector3 size { get => m_size; set { m_size = value; ShapeChanged(); } }

        Vector3 Half => new Vector3(Math.Abs(m_size.x), Math.Abs(m_size.y), Math.Abs(m_size.z)) * 0.5f;

        internal override Bounds WorldBounds(Matrix4x4 m) => Geo.TransformBounds(m, m_center, Half);

        // The oriented box: tested in the collider's local space.
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1; normal = Vector3.zero; t = 0f;
            Vector3 lo = m_w2l.MultiplyPoint3x4(o), ld = m_w2l.MultiplyVector(d), h = Half;
            Vector3 mn = m_center - h, mx = m_center + h;
            if (!Geo.RayAabb(lo, ld, mn, mx, out float t0, out _) || t0 < 0f || t0 > max) return false;
            t = t0;
            Vector3 p = lo + ld * t;
            int axis = 0; float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float f = h[i] > 1e-6f ? Math.Abs(p[i] - m_center[i]) / h[i] : 1f;
                if (f > best) { best = f; axis = i; }
            }
            var nl = Vector3.zero;
            nl[axis] = p[axis] >= m_center[axis] ? 1f : -1f;
            normal = m_l2w.MultiplyVector(nl).normalized;
            return true;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 lp = m_w2l.MultiplyPoint3x4(p), h = Half, mn = m_center - h, mx = m_center + h;
            var c = new Vector3(Mathf.Clamp(lp.x, mn.x, mx.x), Mathf.Clamp(lp.y, mn.y, mx.y), Mathf.Clamp(lp.z, mn.z, mx.z));
            return m_l2w.MultiplyPoint3x4(c);
        }
    }

    /// <summary>
    /// RayTest is not overridden, so a ray meets the sphere's axis-aligned world bounds as a box,
    /// not the round surface that Unity tests.
    /// </summary>
    public class SphereCollider : Collider
    {
        Vector3 m_center; float m_radius = 0.5f;
        public Vector3 center { get => m_center; set { m_center = value; ShapeChanged(); } }
        public float radius { get => m_radius; set { m_radius = value; ShapeChanged(); } }

        internal override Bounds WorldBounds(Matrix4x4 m)
            => new Bounds(m.MultiplyPoint3x4(m_center), Vector3.one * (2f * Math.Abs(m_radius) * Geo.MaxScale(m)));

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = m_bounds.center, d = p - c;
            float r = m_bounds.extents.x;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
    }

    /// <summary>
    /// Neither RayTest nor Closest is overridden. Rays and sphere tests therefore meet the
    /// capsule's axis-aligned world bounds, not the rounded shape that Unity tests.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// m_direction has no public property here, so every capsule lies along local Y (1). Unity
        /// lets direction be set to X, Y or Z.
        /// </summary>
        Vector3 m_center; float m_radius = 0.5f, m_height = 2f; int m_direction = 1;
        public Vector3 center { get => m_center; set { m_center = value; ShapeChanged(); } }
        public float radius { get => m_radius; set { m_radius = value; ShapeChanged(); } }
        public float height { get => m_height; set { m_height = value; ShapeChanged(); } }

        internal override Bounds WorldBounds(Matrix4x4 m) => CapsuleBounds(m, m_center, m_radius, m_height, m_direction);

        /// <summary>As in Unity: the radius scales by the larger of the two axes across the capsule, the height by the axis along it.</summary>
        internal static Bounds CapsuleBounds(Matrix4x4 m, Vector3 center, float radius, float height, int direction)
        {
            int d = Mathf.Clamp(direction, 0, 2);
            Vector3 axis = Geo.Column(m, d);
            float rw = Math.Abs(radius) * Math.Max(Geo.Column(m, (d + 1) % 3).magnitude, Geo.Column(m, (d + 2) % 3).magnitude);
            float half = Math.Max(0f, Math.Abs(height) * 0.5f * axis.magnitude - rw);
            Vector3 c = m.MultiplyPoint3x4(center), a = c + axis.normalized * half, b = c - axis.normalized * half;
            var bb = new Bounds(a, Vector3.zero);
            bb.Encapsulate(b);
            bb.Expand(2f * rw);
            return bb;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_mesh;
        internal MeshShape m_shape;
        /// <summary>The mesh is taken (baked) when assigned, as in Unity.</summary>
        public Mesh sharedMesh
        {
            get => m_mesh;
            set { m_mesh = value; m_shape = value ? new MeshShape(value) : null; ShapeChanged(); }
        }

        internal override Bounds WorldBounds(Matrix4x4 m)
            => m_shape == null || m_shape.empty ? new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero)
             : Geo.TransformBounds(m, m_shape.bounds.center, m_shape.bounds.extents);

        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 normal, out int triangle)
        {
            t = 0f; normal = Vector3.zero; triangle = -1;
            if (m_shape == null || m_shape.empty) return false;
            Vector3 lo = m_w2l.MultiplyPoint3x4(o), ld = m_w2l.MultiplyVector(d);
            if (!m_shape.Raycast(lo, ld, max, Physics.queriesHitBackfaces, out t, out triangle, out bool back)) return false;
            var v = m_shape.v; var tr = m_shape.tri; int i = triangle * 3;
            Vector3 a = m_l2w.MultiplyPoint3x4(v[tr[i]]), b = m_l2w.MultiplyPoint3x4(v[tr[i + 1]]), c = m_l2w.MultiplyPoint3x4(v[tr[i + 2]]);
            normal = Vector3.Cross(b - a, c - a).normalized;
            if (back) normal = -normal;
            return true;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            if (m_shape == null || m_shape.empty) return m_bounds.center;
            var lp = m_w2l.MultiplyPoint3x4(p);
            var c = m_shape.Closest(lp, float.PositiveInfinity, out _);
            return m_l2w.MultiplyPoint3x4(c);
        }

        internal override bool SphereTest(Vector3 p, float r)
        {
            if (m_shape == null || m_shape.empty) return false;
            var lp = m_w2l.MultiplyPoint3x4(p);
            float rl = r / Math.Max(Geo.MinScale(m_l2w), 1e-6f);
            var c = m_shape.Closest(lp, rl, out bool found);
            return found && (m_l2w.MultiplyPoint3x4(c) - p).sqrMagnitude <= r * r;
        }
    }

    /// <summary>A mesh's triangles in local space with an XZ grid of them.</summary>
    internal sealed class MeshShape
    {
        internal readonly Vector3[] v;
        internal readonly int[] tri;
        internal readonly Bounds bounds;
        internal readonly bool empty;
        readonly int nx, nz;
        readonly float x0, z0, cx, cz;
        readonly int[][] cells;
        readonly int[] stamps;
        int stamp;

        internal MeshShape(Mesh mesh)
        {
            v = mesh.vertices; tri = mesh.triangles;
            int n = tri.Length / 3;
            empty = v.Length == 0 || n == 0;
            if (empty) return;
            var b = new Bounds(v[0], Vector3.zero);
            foreach (var p in v) b.Encapsulate(p);
            bounds = b;
            int side = Mathf.Clamp((int)Math.Sqrt(n / 4.0), 1, 64);
            nx = nz = side;
            x0 = b.min.x; z0 = b.min.z;
            cx = Math.Max(b.size.x / nx, 1e-4f); cz = Math.Max(b.size.z / nz, 1e-4f);
            var lists = new List<int>[nx * nz];
            for (int t = 0; t < n; t++)
            {
                Vector3 a = v[tri[t * 3]], c = v[tri[t * 3 + 1]], d = v[tri[t * 3 + 2]];
                int ix0 = CX(Math.Min(a.x, Math.Min(c.x, d.x))), ix1 = CX(Math.Max(a.x, Math.Max(c.x, d.x)));
                int iz0 = CZ(Math.Min(a.z, Math.Min(c.z, d.z))), iz1 = CZ(Math.Max(a.z, Math.Max(c.z, d.z)));
                for (int x = ix0; x <= ix1; x++)
                    for (int z = iz0; z <= iz1; z++)
                        (lists[x * nz + z] ??= new List<int>()).Add(t);
            }
            cells = new int[lists.Length][];
            for (int i = 0; i < lists.Length; i++) cells[i] = lists[i]?.ToArray() ?? Array.Empty<int>();
            stamps = new int[n];
        }

        int CX(float x) => Mathf.Clamp((int)Math.Floor((x - x0) / cx), 0, nx - 1);
        int CZ(float z) => Mathf.Clamp((int)Math.Floor((z - z0) / cz), 0, nz - 1);

        /// <summary>Nearest triangle along o + d·t (d need not be unit; t is in its units), t in [0, max].</summary>
        internal bool Raycast(Vector3 o, Vector3 d, float max, bool backfaces, out float tHit, out int triangle, out bool back)
        {
            tHit = 0f; triangle = -1; back = false;
            Vector3 pad = Vector3.one * 1e-3f;
            if (!Geo.RayAabb(o, d, bounds.min - pad, bounds.max + pad, out float t0, out float t1)) return false;
            t0 = Math.Max(t0, 0f); t1 = Math.Min(t1, max);
            if (t0 > t1) return false;
            Vector3 p0 = o + d * t0, p1 = o + d * t1;
            int s = ++stamp;
            float best = t1;
            for (int x = CX(Math.Min(p0.x, p1.x)); x <= CX(Math.Max(p0.x, p1.x)); x++)
                for (int z = CZ(Math.Min(p0.z, p1.z)); z <= CZ(Math.Max(p0.z, p1.z)); z++)
                    foreach (int t in cells[x * nz + z])
                    {
                        if (stamps[t] == s) continue;
                        stamps[t] = s;
                        Vector3 a = v[tri[t * 3]], e1 = v[tri[t * 3 + 1]] - a, e2 = v[tri[t * 3 + 2]] - a;
                        Vector3 pv = Vector3.Cross(d, e2);
                        float det = Vector3.Dot(e1, pv);       // > 0: the ray meets the front face
                        if (det < 1e-12f && (!backfaces || det > -1e-12f)) continue;
                        float inv = 1f / det;
                        Vector3 sv = o - a;
                        float u = Vector3.Dot(sv, pv) * inv;
                        if (u < 0f || u > 1f) continue;
                        Vector3 q = Vector3.Cross(sv, e1);
                        float w = Vector3.Dot(d, q) * inv;
                        if (w < 0f || u + w > 1f) continue;
                        float th = Vector3.Dot(e2, q) * inv;
                        if (th < 0f || th > best) continue;
                        best = th; tHit = th; triangle = t; back = det < 0f;
                    }
            return triangle >= 0;
        }

        /// <summary>Closest point on the triangles within radius r of p (all of them when r is infinite).</summary>
        internal Vector3 Closest(Vector3 p, float r, out bool found)
        {
            found = false;
            int x0i, x1i, z0i, z1i;
            if (float.IsInfinity(r)) { x0i = 0; x1i = nx - 1; z0i = 0; z1i = nz - 1; }
            else
            {
                if (p.x + r < bounds.min.x || p.x - r > bounds.max.x || p.y + r < bounds.min.y || p.y - r > bounds.max.y
                    || p.z + r < bounds.min.z || p.z - r > bounds.max.z) return p;
                x0i = CX(p.x - r); x1i = CX(p.x + r); z0i = CZ(p.z - r); z1i = CZ(p.z + r);
            }
            int s = ++stamp;
            float best = float.IsInfinity(r) ? float.PositiveInfinity : r * r;
            Vector3 bestP = p;
            for (int x = x0i; x <= x1i; x++)
                for (int z = z0i; z <= z1i; z++)
                    foreach (int t in cells[x * nz + z])
                    {
                        if (stamps[t] == s) continue;
                        stamps[t] = s;
                        Vector3 a = v[tri[t * 3]], b = v[tri[t * 3 + 1]], c = v[tri[t * 3 + 2]];
                        if (!float.IsInfinity(r))
                        {
                            if (Math.Min(a.x, Math.Min(b.x, c.x)) > p.x + r || Math.Max(a.x, Math.Max(b.x, c.x)) < p.x - r) continue;
                            if (Math.Min(a.y, Math.Min(b.y, c.y)) > p.y + r || Math.Max(a.y, Math.Max(b.y, c.y)) < p.y - r) continue;
                            if (Math.Min(a.z, Math.Min(b.z, c.z)) > p.z + r || Math.Max(a.z, Math.Max(b.z, c.z)) < p.z - r) continue;
                        }
                        var cp = Geo.ClosestOnTriangle(p, a, b, c);
                        float d2 = (cp - p).sqrMagnitude;
                        if (d2 <= best) { best = d2; bestP = cp; found = true; }
                    }
            return bestP;
        }
    }
}
