// Stand-in for the Unity engine: UnityEngine.AI navigation data (the walkable top faces of the kept sources), NavMesh queries, NavMeshBuilder.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape { Mesh = 0, Box = 2, Sphere = 3, Capsule = 4 }
    public enum NavMeshCollectGeometry { PhysicsColliders = 1 }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
        public Component component { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
        public int area { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public float minRegionArea { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public bool overrideTileSize { get; set; }
        public int tileSize { get; set; }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
        public int[] areas;
    }

    /// <summary>Built navigation: the walkable upward faces of its sources inside its bounds, in world space,
    /// filed in an XZ grid (8 m cells).</summary>
    public sealed class NavMeshData : Object
    {
        const float Cell = 8f;
        internal readonly List<Vector3> m_verts = new List<Vector3>();      // three per triangle
        readonly Dictionary<long, List<int>> m_grid = new Dictionary<long, List<int>>();
        internal List<NavMeshBuildSource> m_sources = new List<NavMeshBuildSource>();
        Bounds m_bounds;
        float m_cosSlope = 0.7071f;

        public NavMeshData() { }
        public NavMeshData(int agentTypeID) { }

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        protected internal override void OnEngineDestroy()
        {
            NavMesh.Forget(this);
            base.OnEngineDestroy();
        }

        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;
        static int C(float v) => (int)Math.Floor(v / Cell);

        internal void Build(NavMeshBuildSettings settings, List<NavMeshBuildSource> sources, Bounds bounds)
        {
            m_sources = sources != null ? new List<NavMeshBuildSource>(sources) : new List<NavMeshBuildSource>();
            m_bounds = bounds;
            float slope = settings.agentSlope > 0f ? Math.Min(settings.agentSlope, 60f) : 45f;
            m_cosSlope = Mathf.Cos(slope * Mathf.Deg2Rad);
            m_verts.Clear(); m_grid.Clear();
            foreach (var s in m_sources)
            {
                var m = s.transform;
                // Only box sources (by their most upward face) and mesh sources give surface in
                // this stub; sphere and capsule sources add nothing, and agent radius, height,
                // climb and voxel size are not applied, whereas Unity voxelizes every shape and
                // shrinks the surface by the agent radius.
                if (s.shape == NavMeshBuildSourceShape.Box) BoxTop(m, s.size * 0.5f);
                else if (s.shape == NavMeshBuildSourceShape.Mesh && s.sourceObject is Mesh mesh && mesh)
                {
                    var v = mesh.vertices; var tr = mesh.triangles;
                    var w = new Vector3[v.Length];
                    for (int i = 0; i < v.Length; i++) w[i] = m.MultiplyPoint3x4(v[i]);
                    for (int i = 0; i + 2 < tr.Length; i += 3) Add(w[tr[i]], w[tr[i + 1]], w[tr[i + 2]], false);
                }
            }
        }

        // The face of the box that looks most upward.
        void BoxTop(Matrix4x4 m, Vector3 h)
        {
            int up = 0; float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                var col = Geo.Column(m, i);
                float f = col.sqrMagnitude > 0f ? Math.Abs(col.y) / col.magnitude : 0f;
                if (f > best) { best = f; up = i; }
            }
            float sign = Geo.Column(m, up).y >= 0f ? 1f : -1f;
            int u = (up + 1) % 3, w = (up + 2) % 3;
            Vector3 c = Vector3.zero; c[up] = sign * h[up];
            Vector3 du = Vector3.zero; du[u] = h[u];
            Vector3 dw = Vector3.zero; dw[w] = h[w];
            Vector3 a = m.MultiplyPoint3x4(c - du - dw), b = m.MultiplyPoint3x4(c + du - dw),
                    p = m.MultiplyPoint3x4(c + du + dw), q = m.MultiplyPoint3x4(c - du + dw);
            Add(a, b, p, true);
            Add(a, p, q, true);
        }

        void Add(Vector3 a, Vector3 b, Vector3 c, bool eitherWinding)
        {
            var n = Vector3.Cross(b - a, c - a);
            if (n.y < 0f)
            {
                if (!eitherWinding) return;                // a downward face of a mesh
                var t = b; b = c; c = t; n = -n;
            }
            float len = n.magnitude;
            if (len < 1e-9f || n.y / len < m_cosSlope) return;
            Vector3 mn = Vector3.Min(a, Vector3.Min(b, c)), mx = Vector3.Max(a, Vector3.Max(b, c));
            Vector3 bmn = m_bounds.min, bmx = m_bounds.max;
            if (mx.x < bmn.x || mn.x > bmx.x || mx.z < bmn.z || mn.z > bmx.z || mx.y < bmn.y || mn.y > bmx.y) return;
            int idx = m_verts.Count / 3;
            m_verts.Add(a); m_verts.Add(b); m_verts.Add(c);
            for (int x = C(Math.Max(mn.x, bmn.x)); x <= C(Math.Min(mx.x, bmx.x)); x++)
                for (int z = C(Math.Max(mn.z, bmn.z)); z <= C(Math.Min(mx.z, bmx.z)); z++)
                {
                    long k = Key(x, z);
                    if (!m_grid.TryGetValue(k, out var list)) m_grid[k] = list = new List<int>();
                    list.Add(idx);
                }
        }

        /// <summary>The surface straight above or below p nearest to it in height, within maxDistance.</summary>
        internal bool Sample(Vector3 p, float maxDistance, ref float best, ref Vector3 pos, ref Vector3 normal)
        {
            Vector3 bmn = m_bounds.min, bmx = m_bounds.max;
            if (p.x < bmn.x || p.x > bmx.x || p.z < bmn.z || p.z > bmx.z) return false;
            if (!m_grid.TryGetValue(Key(C(p.x), C(p.z)), out var list)) return false;
            bool found = false;
            foreach (int t in list)
            {
                Vector3 a = m_verts[t * 3], b = m_verts[t * 3 + 1], c = m_verts[t * 3 + 2];
                // barycentric in XZ
                float d = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
                if (Math.Abs(d) < 1e-12f) continue;
                float l1 = ((b.z - c.z) * (p.x - c.x) + (c.x - b.x) * (p.z - c.z)) / d;
                float l2 = ((c.z - a.z) * (p.x - c.x) + (a.x - c.x) * (p.z - c.z)) / d;
                float l3 = 1f - l1 - l2;
                const float eps = -1e-5f;
                if (l1 < eps || l2 < eps || l3 < eps) continue;
                float y = l1 * a.y + l2 * b.y + l3 * c.y;
                float dy = Math.Abs(y - p.y);
                if (dy > maxDistance || dy >= best) continue;
                best = dy; pos = new Vector3(p.x, y, p.z);
                normal = Vector3.Cross(b - a, c - a).normalized;
                found = true;
            }
            return found;
        }
    }

    public struct NavMeshDataInstance
    {
        internal int m_id;
        public bool valid => m_id != 0 && NavMesh.IsLive(m_id);
        public void Remove() => NavMesh.RemoveNavMeshData(this);
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly Dictionary<int, NavMeshData> s_live = new Dictionary<int, NavMeshData>();
        static int s_next;

        internal static bool IsLive(int id) => s_live.TryGetValue(id, out var d) && d;

        internal static void Forget(NavMeshData data)
        {
            var dead = new List<int>();
            foreach (var kv in s_live) if (ReferenceEquals(kv.Value, data)) dead.Add(kv.Key);
            foreach (var id in dead) s_live.Remove(id);
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (!navMeshData) return default;
            s_live[++s_next] = navMeshData;
            return new NavMeshDataInstance { m_id = s_next };
        }

        /// <summary>
        /// Position and rotation are ignored in this stub, whereas Unity places the data at that
        /// pose.
        /// </summary>
        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
            => AddNavMeshData(navMeshData);

        public static void RemoveNavMeshData(NavMeshDataInstance handle) { if (handle.m_id != 0) s_live.Remove(handle.m_id); }
        public static void RemoveAllNavMeshData() => s_live.Clear();

        /// <summary>
        /// Every id gives the same fixed values here, whereas Unity returns the settings of that
        /// agent type as set up in the project.
        /// </summary>
        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings
        {
            agentTypeID = agentTypeID, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f,
            minRegionArea = 2f, voxelSize = 0.1666667f, tileSize = 256
        };

        /// <summary>The navigation surface straight above or below the point nearest to it, within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored, and only surface straight above or below the point counts,
            // whereas Unity returns the nearest navigation point within maxDistance in any
            // direction.
            hit = new NavMeshHit { position = Vector3.positiveInfinity, distance = float.PositiveInfinity };
            float best = float.PositiveInfinity; Vector3 pos = default, n = Vector3.up;
            bool found = false;
            foreach (var d in s_live.Values)
                if (d && d.Sample(sourcePosition, maxDistance, ref best, ref pos, ref n)) found = true;
            if (!found) return false;
            hit = new NavMeshHit { position = pos, normal = n, distance = Vector3.Distance(pos, sourcePosition), mask = 1, hit = true };
            return true;
        }

        public static NavMeshTriangulation CalculateTriangulation()
        {
            var v = new List<Vector3>();
            foreach (var d in s_live.Values) if (d) v.AddRange(d.m_verts);
            var idx = new int[v.Count];
            for (int i = 0; i < idx.Length; i++) idx[i] = i;
            // The area of each source is not kept, so every triangle reports area 0, unlike Unity.
            return new NavMeshTriangulation { vertices = v.ToArray(), indices = idx, areas = new int[v.Count / 3] };
        }
    }

    public static class NavMeshBuilder
    {
        /// <summary>Every live collider (triggers too, as in Unity) whose world bounds touch the box, on a layer in the mask.</summary>
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea,
            List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
            // The markups are ignored in this stub, so none of them changes a source's area or
            // leaves a source out, unlike Unity.
            if (geometry != NavMeshCollectGeometry.PhysicsColliders) return;
            var cols = new List<Collider>();
            PhysicsWorld.InBounds(includedWorldBounds, includedLayerMask, cols);
            foreach (var c in cols)
            {
                var m = c.transform.localToWorldMatrix;
                var s = new NavMeshBuildSource { area = defaultArea, component = c, transform = m };
                switch (c)
                {
                    case BoxCollider b: s.shape = NavMeshBuildSourceShape.Box; s.transform = m * Matrix4x4.Translate(b.center); s.size = b.size; break;
                    case MeshCollider mc: s.shape = NavMeshBuildSourceShape.Mesh; s.sourceObject = mc.sharedMesh; break;
                    case SphereCollider sc: s.shape = NavMeshBuildSourceShape.Sphere; s.transform = m * Matrix4x4.Translate(sc.center); s.size = Vector3.one * (2f * sc.radius); break;
                    case CapsuleCollider cc: s.shape = NavMeshBuildSourceShape.Capsule; s.transform = m * Matrix4x4.Translate(cc.center); s.size = new Vector3(2f * cc.radius, cc.height, 2f * cc.radius); break;
                    case CharacterController ch: s.shape = NavMeshBuildSourceShape.Capsule; s.transform = m * Matrix4x4.Translate(ch.center); s.size = new Vector3(2f * ch.radius, ch.height, 2f * ch.radius); break;
                    default: continue;
                }
                results.Add(s);
            }
        }

        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            var data = new NavMeshData(buildSettings.agentTypeID) { position = position, rotation = rotation };
            // Only position shifts the bounds; rotation is stored but used by neither the bounds
            // nor the build, whereas Unity treats localBounds as lying in the space of position
            // and rotation.
            data.Build(buildSettings, sources, new Bounds(localBounds.center + position, localBounds.size));
            return data;
        }

        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            if (!data) return false;
            data.Build(buildSettings, sources, new Bounds(localBounds.center + data.position, localBounds.size));
            return true;
        }

        /// <summary>Built at once; the operation is already done.</summary>
        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            return new AsyncOperation(true);
        }
    }
}
