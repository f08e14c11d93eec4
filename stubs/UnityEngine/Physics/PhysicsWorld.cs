// Stand-in for the Unity engine: the physics world behind Physics' queries (live colliders, cached world bounds, an XZ grid).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Every collider registers itself; the world keeps its world bounds and matrices cached and files
    /// it in a uniform grid over XZ. Once a frame (first query) every collider's matrix is compared with the cached
    /// one; colliders that moved then, or changed or were made this frame, are checked again at every query.</summary>
    internal static class PhysicsWorld
    {
        const float Cell = 32f;
        const int BigCells = 16;                  // wider than this many cells on an axis: always tested

        static readonly HashSet<Collider> s_all = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<long, List<Collider>> s_grid = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> s_big = new List<Collider>();
        static readonly List<Collider> s_fresh = new List<Collider>();   // made or changed this frame
        static readonly List<Collider> s_movers = new List<Collider>();  // moved at the last full refresh
        static readonly List<Collider> s_tmp = new List<Collider>();
        static readonly List<Collider> s_cand = new List<Collider>();
        static int s_frame = int.MinValue;
        static bool s_forceFull = true;
        static int s_stamp;

        internal static void Register(Collider c) { s_all.Add(c); Changed(c); }

        internal static void Unregister(Collider c)
        {
            s_all.Remove(c);
            Ungrid(c);
        }

        /// <summary>The collider moved or its shape changed: checked again at the next query.</summary>
        internal static void Changed(Collider c)
        {
            c.m_dirty = true;
            if (c.m_inFresh) return;
            c.m_inFresh = true;
            s_fresh.Add(c);
        }

        internal static void SyncAll() => s_forceFull = true;

        /// <summary>Engine.Reset: forget everything (the colliders are destroyed by then).</summary>
        internal static void Reset()
        {
            foreach (var c in s_all) { c.m_cells = null; c.m_big = false; c.m_inFresh = false; }
            s_all.Clear(); s_grid.Clear(); s_big.Clear(); s_fresh.Clear(); s_movers.Clear(); s_tmp.Clear(); s_cand.Clear();
            s_frame = int.MinValue; s_forceFull = true;
        }

        static void Sync()
        {
            int f = Time.frameCount;
            if (f != s_frame || s_forceFull)
            {
                s_frame = f; s_forceFull = false;
                foreach (var c in s_fresh) c.m_inFresh = false;
                s_fresh.Clear(); s_movers.Clear(); s_tmp.Clear();
                s_tmp.AddRange(s_all);
                foreach (var c in s_tmp) if (Update(c)) s_movers.Add(c);
                s_tmp.Clear();
            }
            else
            {
                for (int i = 0; i < s_movers.Count; i++) Update(s_movers[i]);
                for (int i = 0; i < s_fresh.Count; i++) Update(s_fresh[i]);
            }
        }

        /// <summary>Brings the cache of one collider up to date; true when a gridded collider moved.</summary>
        static bool Update(Collider c)
        {
            if (c.m_destroyed) { Ungrid(c); return false; }
            var go = c.gameObject;
            if (go == null || !go.activeInHierarchy || !c.enabled) { Ungrid(c); return false; }
            var m = c.transform.localToWorldMatrix;
            bool was = c.m_cells != null;
            if (was && !c.m_dirty && Same(m, c.m_l2w)) return false;
            c.m_dirty = false;
            c.m_l2w = m;
            c.m_w2l = c.transform.worldToLocalMatrix;
            c.m_bounds = c.WorldBounds(m);
            Ungrid(c);
            Grid(c);
            return was;
        }

        static bool Same(Matrix4x4 a, Matrix4x4 b)
            => a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03
            && a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
            && a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23;

        static int C(float v) => (int)Math.Floor(v / Cell);
        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;

        static void Grid(Collider c)
        {
            Vector3 mn = c.m_bounds.min, mx = c.m_bounds.max;
            c.m_cells = new List<long>();
            if (float.IsNaN(mn.x) || float.IsInfinity(mn.x) || C(mx.x) - C(mn.x) > BigCells || C(mx.z) - C(mn.z) > BigCells)
            {
                c.m_big = true; s_big.Add(c); return;
            }
            for (int x = C(mn.x); x <= C(mx.x); x++)
                for (int z = C(mn.z); z <= C(mx.z); z++)
                {
                    long k = Key(x, z);
                    if (!s_grid.TryGetValue(k, out var list)) s_grid[k] = list = new List<Collider>();
                    list.Add(c);
                    c.m_cells.Add(k);
                }
        }

        static void Ungrid(Collider c)
        {
            if (c.m_cells == null) return;
            if (c.m_big) s_big.Remove(c);
            foreach (var k in c.m_cells)
                if (s_grid.TryGetValue(k, out var list))
                {
                    list.Remove(c);
                    if (list.Count == 0) s_grid.Remove(k);
                }
            c.m_cells = null; c.m_big = false;
        }

        static bool Live(Collider c) => c.m_cells != null && !c.m_destroyed && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

        /// <summary>Live colliders whose cached bounds may touch the XZ rectangle (a shared list: use it before the next query).</summary>
        static List<Collider> Near(float x0, float z0, float x1, float z1)
        {
            Sync();
            s_cand.Clear();
            int stamp = ++s_stamp;
            foreach (var c in s_big) if (Live(c)) { c.m_stamp = stamp; s_cand.Add(c); }
            if (float.IsNaN(x0 + z0 + x1 + z1)) return s_cand;
            long cells = (long)Math.Min(1e9, ((double)C(x1) - C(x0) + 1) * ((double)C(z1) - C(z0) + 1));
            if (float.IsInfinity(x0 + z0 + x1 + z1) || cells > 4096)
            {
                s_tmp.AddRange(s_all);
                foreach (var c in s_tmp)
                    if (c.m_stamp != stamp && Live(c) && c.m_bounds.max.x >= x0 && c.m_bounds.min.x <= x1 && c.m_bounds.max.z >= z0 && c.m_bounds.min.z <= z1)
                    { c.m_stamp = stamp; s_cand.Add(c); }
                s_tmp.Clear();
                return s_cand;
            }
            for (int x = C(x0); x <= C(x1); x++)
                for (int z = C(z0); z <= C(z1); z++)
                    if (s_grid.TryGetValue(Key(x, z), out var list))
                        foreach (var c in list)
                            if (c.m_stamp != stamp && Live(c)) { c.m_stamp = stamp; s_cand.Add(c); }
            return s_cand;
        }

        static bool Passes(Collider c, int mask, QueryTriggerInteraction q, Transform ignore)
        {
            if (((1 << (c.gameObject.layer & 31)) & mask) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !Physics.queriesHitTriggers))) return false;
            if (ignore != null && c.transform.IsChildOf(ignore)) return false;
            return true;
        }

        // ---------- rays ----------

        /// <summary>Every collider the ray enters within maxDistance (one hit per collider). dir must be normalized.</summary>
        internal static void RayAll(Vector3 o, Vector3 d, float max, int mask, QueryTriggerInteraction q, Transform ignore, List<RaycastHit> into)
        {
            // The search area is capped at 1e6 units along the ray. Apart from colliders in the
            // big list, nothing beyond that is found even when max is infinite, unlike Unity.
            float len = Math.Min(max, 1e6f);
            Vector3 e = o + d * len;
            var cand = Near(Math.Min(o.x, e.x), Math.Min(o.z, e.z), Math.Max(o.x, e.x), Math.Max(o.z, e.z));
            foreach (var c in cand)
            {
                if (!Passes(c, mask, q, ignore)) continue;
                if (!Geo.RayAabb(o, d, c.m_bounds.min, c.m_bounds.max, out float t0, out _) || t0 > max) continue;
                if (c.RayTest(o, d, max, out float t, out Vector3 n, out int tri))
                    into.Add(new RaycastHit { m_Point = o + d * t, m_Normal = n, m_Distance = t, m_Collider = c, m_Triangle = tri });
            }
        }

        static readonly List<RaycastHit> s_hits = new List<RaycastHit>();

        internal static bool Ray(Vector3 o, Vector3 d, float max, int mask, QueryTriggerInteraction q, Transform ignore, out RaycastHit hit)
        {
            s_hits.Clear();
            RayAll(o, d, max, mask, q, ignore, s_hits);
            hit = default;
            bool any = false;
            foreach (var h in s_hits)
                if (!any || h.m_Distance < hit.m_Distance) { hit = h; any = true; }
            s_hits.Clear();
            return any;
        }

        // ---------- overlaps ----------

        /// <summary>Colliders touching the capsule (a sphere when a == b), tested as spheres along the segment.</summary>
        internal static void Overlap(Vector3 a, Vector3 b, float r, int mask, QueryTriggerInteraction q, List<Collider> into, bool firstOnly)
        {
            Vector3 mn = Vector3.Min(a, b) - Vector3.one * r, mx = Vector3.Max(a, b) + Vector3.one * r;
            var cand = Near(mn.x, mn.z, mx.x, mx.z);
            float len = (b - a).magnitude;
            // The capsule is approximated by n spheres spaced at most half the radius apart, with
            // a floor of 0.02. With r = 1 and a 3-unit segment, n = 6 + 1 = 7. Unity tests the
            // exact capsule, so a contact falling between two samples can be missed here.
            int n = len < 1e-5f ? 1 : (int)Math.Ceiling(len / Math.Max(r * 0.5f, 0.02f)) + 1;
            foreach (var c in cand)
            {
                if (!Passes(c, mask, q, null)) continue;
                Vector3 bmn = c.m_bounds.min, bmx = c.m_bounds.max;
                if (bmn.x > mx.x || bmx.x < mn.x || bmn.y > mx.y || bmx.y < mn.y || bmn.z > mx.z || bmx.z < mn.z) continue;
                for (int i = 0; i < n; i++)
                {
                    Vector3 p = n == 1 ? a : Vector3.Lerp(a, b, i / (float)(n - 1));
                    if (c.SphereTest(p, r)) { into.Add(c); if (firstOnly) return; break; }
                }
            }
        }

        /// <summary>Live colliders whose world bounds touch the box (for CollectSources).</summary>
        internal static void InBounds(Bounds area, int mask, List<Collider> into)
        {
            Vector3 mn = area.min, mx = area.max;
            foreach (var c in Near(mn.x, mn.z, mx.x, mx.z))
            {
                if (((1 << (c.gameObject.layer & 31)) & mask) == 0) continue;
                if (c.m_bounds.Intersects(area)) into.Add(c);
            }
        }
    }

    /// <summary>Small geometry helpers shared by the colliders and navigation.</summary>
    internal static class Geo
    {
        /// <summary>Slab test; t0 is the entry (negative when the origin is inside), t1 the exit.</summary>
        internal static bool RayAabb(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float t0, out float t1)
        {
            t0 = float.NegativeInfinity; t1 = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float inv = 1f / d[i];
                float a = (mn[i] - o[i]) * inv, b = (mx[i] - o[i]) * inv;
                if (a > b) { float t = a; a = b; b = t; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            return t1 >= 0f;
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Vector3 c, Vector3 e)
        {
            var wc = m.MultiplyPoint3x4(c);
            var we = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(wc, we * 2f);
        }

        internal static Vector3 Column(Matrix4x4 m, int i)
            => i == 0 ? new Vector3(m.m00, m.m10, m.m20) : i == 1 ? new Vector3(m.m01, m.m11, m.m21) : new Vector3(m.m02, m.m12, m.m22);

        internal static float MaxScale(Matrix4x4 m) => Math.Max(Column(m, 0).magnitude, Math.Max(Column(m, 1).magnitude, Column(m, 2).magnitude));
        internal static float MinScale(Matrix4x4 m) => Math.Min(Column(m, 0).magnitude, Math.Min(Column(m, 1).magnitude, Column(m, 2).magnitude));

        /// <summary>Closest point of triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).</summary>
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
