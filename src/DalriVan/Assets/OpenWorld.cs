/*
 * Lays out the open world and answers height queries from that layout. Generate runs in a fixed
 * order: towns on a jittered grid, a road graph linking hub exits and towns, town streets,
 * per-chunk indexes of road pieces, then props per town; later steps read indexes that earlier
 * ones build, such as MakeRoad reading _townIdx through NaturalTowns and LotFree and AssignDoors
 * reading _pieces through RoadAt. Height layers noise terrain, a blend to the flat hub, town
 * plateaus and ramps toward roads. Layout randomness comes from WNoise keyed by position or from a
 * System.Random seeded by town id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    /// <summary>
    /// Otvoreni svijet: 24x24 km, proceduralni teren, šume, naselja, putevi, ulična mreža,
    /// parkirana vozila i živi ljudi, mačke i psi.
    /// </summary>
    public partial class OpenWorld : MonoBehaviour
    {
        /// <summary>
        /// Set in Create before Generate, and cleared in OnDestroy only if it still points at this
        /// instance.
        /// </summary>
        public static OpenWorld I;

        public const float Half = 12000f;
        public const float CS = 256f;
        /// <summary>
        /// GroundColor, RenderMap and the chunk water planes all classify bed, shore and water
        /// relative to this height.
        /// </summary>
        public const float WaterH = -2f;
        /// <summary>
        /// Samples per chunk edge; with CS 256 they are 4 m apart, and ChunkData grids hold N + 3
        /// per side.
        /// </summary>
        const int N = 64;

        public static readonly Rect WorldRect = new Rect(-12000, -12000, 24000, 24000);
        public static readonly Rect HubHole = new Rect(-160, -190, 320, 290); // rupa u karti
        public static readonly Rect HubRect = new Rect(-145, -178, 290, 266);

        // Hub → svijet
        static readonly Vector3[] HubExits = { new Vector3(-40, 0, -178), new Vector3(145, 0, -30), new Vector3(-145, 0, 15) };
        /// <summary>
        /// Parallel to HubExits: exit h is graph node h, and its direction sets the road's straight
        /// 80 m start and ranks the towns ahead of the exit.
        /// </summary>
        static readonly Vector2[] HubExitDir = { new Vector2(0, -1), new Vector2(1, 0), new Vector2(-1, 0) };

        public float RoadKm { get; private set; }
        public readonly List<Town> Towns = new List<Town>();
        public readonly List<Road> Roads = new List<Road>();

        // ---------- Graf puteva ----------
        readonly List<Vector3> _nodes = new List<Vector3>();
        /// <summary>
        /// One list per graph node: nodes below HubExits.Length are hub exits and node H + id is
        /// town id; each entry names the neighbour and the index into Roads.
        /// </summary>
        readonly List<List<(int to, int road)>> _adj = new List<List<(int, int)>>();
        /// <summary>
        /// Road pieces per chunk cell, padded so RoadAt only needs the list of the cell holding the
        /// query point.
        /// </summary>
        readonly Dictionary<long, List<Piece>> _pieces = new Dictionary<long, List<Piece>>();
        /// <summary>
        /// Each graph or street segment once, under the chunk containing its midpoint;
        /// BuildRoadMesh meshes from this.
        /// </summary>
        readonly Dictionary<long, List<(int r, int k)>> _meshPieces = new Dictionary<long, List<(int, int)>>();
        /// <summary>
        /// Towns whose 1.5R square overlaps a cell.
        /// </summary>
        readonly Dictionary<long, List<Town>> _townIdx = new Dictionary<long, List<Town>>();

        /// <summary>
        /// Defaults only; Generate sets these for desktop or mobile.
        /// </summary>
        int _texSize = 256;
        int _radius = 3;
        int _treeCap = 850;

        Material _terrainBase, _water, _roadMat, _lineMat, _bridgeMat;
        PlayerController _player;
        Transform _vehiclesRoot;
        float _edgeMsgT;
        Mesh[][] _treeMesh;
        Material[][] _treeMats;
        Mesh[] _rockMesh;
        Material _rockMat;
        float _treeColT;
        float _townT;

        // ---------- Lanci učitavanja ----------
        readonly Dictionary<long, Chunk> _chunks = new Dictionary<long, Chunk>();
        readonly HashSet<long> _pending = new HashSet<long>();
        readonly System.Collections.Concurrent.ConcurrentQueue<ChunkData> _ready = new System.Collections.Concurrent.ConcurrentQueue<ChunkData>();
        readonly System.Collections.Concurrent.ConcurrentQueue<string> _errors = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>
        /// Deferred prop builds queued by QueueProps; UpdateTowns waits for it to drain before
        /// baking NavMesh.
        /// </summary>
        readonly Queue<Action> _buildQueue = new Queue<Action>();
        readonly Plane[] _planes = new Plane[6];
        readonly List<CapsuleCollider> _treeCols = new List<CapsuleCollider>();
        /// <summary>
        /// Reused on each collider pass; holds squared distance, position and scale.
        /// </summary>
        readonly List<(float d, Vector3 p, float s)> _near = new List<(float, Vector3, float)>();
        readonly List<BoxCollider> _rockCols = new List<BoxCollider>();
        readonly List<(float d, Matrix4x4 m)> _nearRocks = new List<(float, Matrix4x4)>();
        /// <summary>
        /// Towns with life set up, keyed by town id; entries go when the player leaves range.
        /// </summary>
        readonly Dictionary<int, LiveTown> _live = new Dictionary<int, LiveTown>();

        // Mapa — cijeli svijet i lokalni region
        Vector2 _regionCenter = new Vector2(99999, 99999);
        readonly object _mapLock = new object();
        /// <summary>
        /// The pixel slots are filled by map tasks and drained by UpdateRegionMap, both under
        /// _mapLock.
        /// </summary>
        bool _mapBusy;
        (Color32[] px, int size, Rect rect)? _worldPx;
        (Color32[] px, int size, Rect rect)? _regionPx;

        /// <summary>
        /// cx fills the high 32 bits and cz the low 32 as unsigned, so each pair gives its own key:
        /// Key(1, −1) = 0x1_FFFFFFFF and Key(−1, 0) = 0xFFFFFFFF_00000000.
        /// </summary>
        static long Key(int cx, int cz) { return ((long)cx << 32) ^ (uint)cz; }
        /// <summary>
        /// Floors, so negative coordinates map to negative cells: −0.5 → −1, 255.9 → 0, 256 → 1.
        /// </summary>
        static int CI(float v) { return Mathf.FloorToInt(v / CS); }

        // ---------- Visinska karta ----------

        /// Prirodni teren: more na rubu, dolina, brda, gorje.
        public static float Natural(float x, float z)
        {
            // d is distance from the origin in units of 11000 m, warped by low-frequency noise;
            // sea stays 1 until d reaches 0.82 and is 0 past 0.98, so before the warp the coast
            // lies about 9 to 10.8 km out.
            float d = Mathf.Sqrt(x * x + z * z) / 11000f + (WNoise.Fbm(x * 0.00022f + 11.3f, z * 0.00022f - 7.1f, 3) - 0.5f) * 0.55f;
            float sea = 1f - WNoise.Smooth(0.82f, 0.98f, d);

            // Broad basins and small hills, each noise scaled by 80 and 5 around its 0.5 midpoint.
            float basin = (WNoise.Fbm(x * 0.0006f + 3.7f, z * 0.0006f + 1.9f, 4) - 0.5f) * 80f;
            float hills = (WNoise.Fbm(x * 0.005f + 31f, z * 0.005f + 17f, 2) - 0.5f) * 5f;

            // Gorje
            float m = WNoise.Smooth(0.5f, 0.68f, WNoise.Fbm(x * 0.00018f + 40.5f, z * 0.00018f + 22.2f, 2));
            // Ridged mountains up to 380 m scaled by the mask m, and not evaluated at all where
            // the mask is near zero.
            float mountains = m > 0.001f ? WNoise.Ridged(x * 0.0011f + 7f, z * 0.0011f + 9f, 4) * 380f * m : 0f;

            float land = 13f + basin + hills + mountains + m * 25f;
            // Offshore the land height blends down to −35 m by the sea factor.
            return sea >= 1f ? land : Mathf.Lerp(-35f, land, sea);
        }

        /// Prirodni teren, poravnat oko središta (hub).
        static float NaturalHub(float x, float z)
        {
            // The hub is flat at −0.08, and from its edge terrain blends to Natural over 700 m.
            // GenTowns uses this because _townIdx does not exist yet at that point.
            float hub = HubDist(x, z);
            if (hub <= 0f) return -0.08f;
            return Mathf.Lerp(-0.08f, Natural(x, z), WNoise.Smooth(0f, 700f, hub));
        }

        /// Prirodni teren + ravna zaravan u naseljima.
        public float NaturalTowns(float x, float z)
        {
            float hub = HubDist(x, z);
            if (hub <= 0f) return -0.08f;
            // hub se glatko spaja s terenom — bez stepenice na rubu
            float h = Mathf.Lerp(-0.08f, Natural(x, z), WNoise.Smooth(0f, 700f, hub));
            // Town plateaus: within 0.92R the height is baseH, blending back to terrain by 1.45R.
            // Towns are applied in list order, so where two overlap the later one wins near its
            // own centre.
            if (!_townIdx.TryGetValue(Key(CI(x), CI(z)), out var list)) return h;
            foreach (var t in list)
            {
                float dx = x - t.c.x, dz = z - t.c.y;
                float dist = Mathf.Sqrt(dx * dx + dz * dz);
                if (dist < t.R * 1.45f) h = Mathf.Lerp(t.baseH, h, WNoise.Smooth(t.R * 0.92f, t.R * 1.45f, dist));
            }
            return h;
        }

        // ---------- Putevi ----------
        struct Piece { public Vector2 a, b; public float ha, hb, w; public bool bra, brb; }

        void RoadAt(float x, float z, out float dist, out float rh, out bool bridge, out float width)
        {
            // Defaults when no piece is indexed for the cell: distance 1e9, meaning no road
            // nearby, and width 10.
            dist = 1e9f; rh = 0f; bridge = false; width = 10f;
            if (!_pieces.TryGetValue(Key(CI(x), CI(z)), out var list)) return;
            var p = new Vector2(x, z);
            foreach (var s in list)
            {
                var ab = s.b - s.a;
                float len2 = ab.sqrMagnitude;
                // Projects onto the segment with t clamped to the ends; degenerate pieces use
                // their start. d is distance to the road edge, negative on the road. Example:
                // piece (0,0)–(40,0), width 10, point (10, 8) gives t = 0.25 and d = 8 − 5 = 3.
                float t = len2 > 1e-4f ? Mathf.Clamp01(Vector2.Dot(p - s.a, ab) / len2) : 0f;
                float d = (p - (s.a + ab * t)).magnitude - s.w * 0.5f;
                if (d < dist)
                {
                    dist = d;
                    rh = Mathf.Lerp(s.ha, s.hb, t);
                    // Height is interpolated along the piece; the bridge flag comes from whichever
                    // end is nearer.
                    bridge = t < 0.5f ? s.bra : s.brb;
                    width = s.w;
                }
            }
        }

        public float Height(float x, float z) { return Height(x, z, out _); }

        /// Teren plus blaga rampa prema putu da nema stepenica.
        public float Height(float x, float z, out float roadEdge)
        {
            float h = NaturalTowns(x, z);
            RoadAt(x, z, out roadEdge, out float rh, out bool bridge, out _);
            if (!bridge && HubDist(x, z) > 0f)
            {
                // Ramp width grows with the height gap: 8 + 1.4·|h − rh| limited to 13–48 m, so
                // terrain 10 m above the road gets 22 m. Inside it terrain blends toward 0.12 m
                // below the road, fully within 1 m of the edge; bridges and the hub keep their
                // natural height.
                float skirt = Mathf.Clamp(8f + Mathf.Abs(h - rh) * 1.4f, 13f, 48f);
                if (roadEdge < skirt) h = Mathf.Lerp(rh - 0.12f, h, WNoise.Smooth(1f, skirt, roadEdge));
            }
            return h;
        }

        /// <summary>
        /// Deterministic low-frequency masks; they feed chunk colours, tree kinds, the map and
        /// LocationName.
        /// </summary>
        public static float Scorch(float x, float z)
        {
            return WNoise.Smooth(0.6f, 0.7f, WNoise.Fbm(x * 0.0002f - 20.3f, z * 0.0002f + 13.7f, 2));
        }

        public static float Forest(float x, float z)
        {
            return WNoise.Smooth(0.47f, 0.6f, WNoise.Fbm(x * 0.0012f + 50.1f, z * 0.0012f - 50.7f, 3));
        }

        /// <summary>Razina vode. Vraća <c>-9999</c> ako svijet ne postoji.</summary>
        public static float WaterLevel => I ? WaterH : -9999f;

        // ---------- Izgradnja ----------
        public static OpenWorld Create(Transform parent)
        {
            var go = new GameObject("OtvoreniSvijet");
            go.transform.SetParent(parent, false);
            var w = go.AddComponent<OpenWorld>();
            I = w;
            w.Generate();
            return w;
        }

        void OnDestroy()
        {
            if (I == this) I = null;
            // Chunks and live towns free their own meshes, textures, materials and NavMesh data.
            foreach (var c in _chunks.Values) c.Destroy();
            _chunks.Clear();
            foreach (var l in _live.Values) l.Destroy();
            _live.Clear();
        }

        /// <summary>
        /// MakeRoad needs the _townIdx built in GenTowns; streets are appended after the graph so
        /// the road indices stored in _adj stay valid; BuildIndex must come before GenProps because
        /// LotFree and AssignDoors query RoadAt.
        /// </summary>
        void Generate()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            GenTowns();
            GenRoads();
            GenStreets();
            BuildIndex();
            foreach (var t in Towns) GenProps(t);

            // The total includes streets, while the log counts only non-street roads.
            RoadKm = Roads.Sum(r => r.length) / 1000f;
            Debug.Log($"[PB] Otvoreni svijet: {Towns.Count} naselja, {Roads.Count(r => !r.street)} puteva ({RoadKm:0} km), {sw.ElapsedMilliseconds} ms");

            _texSize = Settings.IsMobile ? 128 : 256;
            _radius = Settings.IsMobile ? 2 : 3;
            _treeCap = Settings.IsMobile ? 320 : 850;

            BuildTreeMeshes();
            StartMapTextures();
        }

        void GenTowns()
        {
            // ---- Lokacije naselja ----
            var cand = new List<Town>();
            // Candidates on a 13×13 grid 1800 m apart, each jittered by up to ±500 m.
            for (int gx = -6; gx <= 6; gx++)
                for (int gz = -6; gz <= 6; gz++)
                {
                    float x = gx * 1800f + (WNoise.Rand(gx, gz, 1) - 0.5f) * 1000f;
                    float z = gz * 1800f + (WNoise.Rand(gx, gz, 2) - 0.5f) * 1000f;
                    // Excludes sites within 900 m of the hub or beyond 11.1 km on either axis,
                    // heights below 1 m or above 170 m, and any site where one of six probes about
                    // 70 m out differs by more than 20 m.
                    if (HubDist(x, z) < 900f || Mathf.Abs(x) > 11100 || Mathf.Abs(z) > 11100) continue;
                    float size = NaturalHub(x, z);
                    if (size < 1f || size > 170f) continue;
                    // samo na ravnom terenu
                    float slope = 0f;
                    foreach (var (ox, oz) in new[] { (70f, 0f), (-70f, 0f), (0f, 70f), (0f, -70f), (50f, 50f), (-50f, -50f) })
                        slope = Mathf.Max(slope, Mathf.Abs(NaturalHub(x + ox, z + oz) - size));
                    if (slope > 20f) continue;
                    float roll = WNoise.Rand(gx, gz, 3);
                    // A Grad needs roll below 0.22 and height under 90 m; other rolls below 0.55
                    // give Varos and the rest Selo, with radii 230, 140 and 80 m.
                    int kind = roll < 0.22f && size < 90f ? TownKind.Grad : roll < 0.55f ? TownKind.Varos : TownKind.Selo;
                    cand.Add(new Town(){ kind = kind, c = new Vector2(x, z), R = kind == TownKind.Grad ? 230f : kind == TownKind.Varos ? 140f : 80f, baseH = Mathf.Max(size, 0.5f) });
                }

            // Greedy selection, higher kind values first and then nearest the centre: a candidate
            // is kept only if it is more than both radii plus 350 m from every town already kept.
            foreach (var t in cand.OrderByDescending(t => t.kind).ThenBy(t => t.c.sqrMagnitude))
                if (Towns.TrueForAll(o => Vector2.Distance(o.c, t.c) > o.R + t.R + 350f)) Towns.Add(t);

            int cities = 0, small = 0;
            foreach (var t in Towns.OrderBy(t => t.c.sqrMagnitude))
            {
                // id is the town's index in Towns, the order of acceptance, which is also its
                // graph node H + id; names instead follow distance from the centre.
                t.id = Towns.IndexOf(t);
                if (t.kind == TownKind.Grad && cities < CityNames.Length) t.name = CityNames[cities++];
                else
                {
                    // Small names wrap around the list, and every pass after the first adds the
                    // same " II" suffix.
                    t.name = SmallNames[small % SmallNames.Length] + (small >= SmallNames.Length ? " II" : "");
                    small++;
                }
            }

            // indeks za brze upite
            foreach (var t in Towns)
            {
                // Registers the town in every cell its 1.5R square touches, covering the 1.45R
                // plateau blend in NaturalTowns.
                int x0 = CI(t.c.x - t.R * 1.5f), x1 = CI(t.c.x + t.R * 1.5f), z0 = CI(t.c.y - t.R * 1.5f), z1 = CI(t.c.y + t.R * 1.5f);
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        long k = Key(x, z);
                        if (!_townIdx.TryGetValue(k, out var l5)) _townIdx[k] = l5 = new List<Town>();
                        l5.Add(t);
                    }
            }
        }

        void GenRoads()
        {
            var edges = new HashSet<(int, int)>();
            // Edges are stored as (min, max) so a pair found from both sides is added once;
            // self-loops are ignored.
            void Edge(int a, int b) { if (a != b) edges.Add(a < b ? (a, b) : (b, a)); }

            foreach (var e in HubExits) _nodes.Add(e);
            foreach (var t in Towns) _nodes.Add(new Vector3(t.c.x, t.baseH, t.c.y));
            for (int i = 0; i < _nodes.Count; i++) _adj.Add(new List<(int, int)>());

            int H = HubExits.Length, n = Towns.Count;

            // 1) svako naselje prema 2-3 najbliža susjeda; treći samo ako je blizu
            for (int i = 0; i < n; i++)
            {
                // The two nearest towns always get an edge, the third only if closer than 3200 m;
                // MakeRoad may still reject any of them later.
                var near = Enumerable.Range(0, n).Where(j => j != i).OrderBy(j => Vector2.Distance(Towns[i].c, Towns[j].c)).Take(3).ToList();
                for (int l = 0; l < near.Count; l++)
                    if (l < 2 || Vector2.Distance(Towns[i].c, Towns[near[l]].c) < 3200f) Edge(H + i, H + near[l]);
            }

            // 2) Prim stablo — svako naselje je dostupno
            if (n > 0)
            {
                bool[] inTree = new bool[n];
                inTree[0] = true;
                // Prim's algorithm from town 0: each round checks every pair of tree and non-tree
                // towns and takes the shortest that MakeRoad accepts, whose road is only tested
                // and then discarded. If no pair is feasible the loop stops and the remaining
                // towns get no edge from this step.
                for (int added = 1; added < n; added++)
                {
                    float best = float.MaxValue; int bi = -1, bj = -1;
                    for (int i = 0; i < n; i++) if (inTree[i]) for (int j = 0; j < n; j++) if (!inTree[j])
                    {
                        float d = Vector2.Distance(Towns[i].c, Towns[j].c);
                        if (d < best && MakeRoad(H + i, H + j) != null) { best = d; bi = i; bj = j; }
                    }
                    if (bj < 0) break;
                    inTree[bj] = true;
                    Edge(H + bi, H + bj);
                }
            }

            // Edges are built in sorted order, so road indices do not depend on HashSet iteration
            // order.
            foreach (var (a, b) in edges.OrderBy(x => x.Item1).ThenBy(x => x.Item2))
            {
                var road = MakeRoad(a, b);
                if (road == null) continue;
                int ri = Roads.Count;
                Roads.Add(road);
                _adj[a].Add((b, ri));
                _adj[b].Add((a, ri));
            }

            // 3) Veza s hubom — najbliže naselje u smjeru izlaza
            for (int h = 0; h < HubExits.Length && n > 0; h++)
            {
                var ex = new Vector2(HubExits[h].x, HubExits[h].z);
                // Ranks towns by distance times (2.2 − cos of the angle to the exit direction):
                // straight ahead counts 1.2× the distance, to the side 2.2× and behind 3.2×. The
                // first of the best eight that MakeRoad accepts is linked.
                foreach (var j in Enumerable.Range(0, n).OrderBy(k => (Towns[k].c - ex).magnitude * (2.2f - Vector2.Dot((Towns[k].c - ex).normalized, HubExitDir[h]))).Take(8))
                {
                    var road = MakeRoad(h, H + j);
                    if (road != null)
                    {
                        int ri = Roads.Count;
                        Roads.Add(road);
                        _adj[h].Add((H + j, ri));
                        _adj[H + j].Add((h, ri));
                        break;
                    }
                }
            }
        }

        /// <summary>Put od čvora a do čvora b: blago vijugav, s izglađenim visinama i
        /// ograničenim nagibom; iznad vode ide most. Vraća null ako bi prošao kroz hub.</summary>
        Road MakeRoad(int a, int b)
        {
            var na = _nodes[a];
            var nb = _nodes[b];
            var r = new Road { a = a, b = b };

            // s izlaza iz huba put prvo ide ravno u smjeru izlaza
            var pts = new List<Vector2> { new Vector2(na.x, na.z) };
            // From a hub exit the road first runs 80 m straight along the exit direction.
            if (a < HubExits.Length)
                pts.Add(pts[0] + HubExitDir[a] * 80f);
            var last = pts[pts.Count - 1];
            var to = new Vector2(nb.x, nb.z);

            // The straight line from the last fixed point to the target is sampled every 5 %; any
            // sample within 60 m of the hub rejects the road.
            for (float s = 0.05f; s < 1f; s += 0.05f)
            {
                var q = Vector2.Lerp(last, to, s);
                if (HubDist(q.x, q.y) < 60f) return null;
            }

            float len = Vector2.Distance(last, to);
            var dir = (to - last).normalized;
            var sep = new Vector2(-dir.y, dir.x);
            // Bend amplitude is 7 % of the length, at most 160 m, with points every 40 m or closer
            // and at least two. sin(πs) is 0 at both ends, so the path meets its nodes exactly;
            // salt comes from the ordered node pair, so the same pair bends the same way.
            float bend = Mathf.Min(160f, len * 0.07f);
            int n = Mathf.Max(2, Mathf.CeilToInt(len / 40f));
            float salt = (a * 13 + b * 7) % 97;
            var path = new List<Vector2>();
            foreach (var p in pts) path.Add(p);
            for (int k = 1; k <= n; k++)
            {
                float s = k / (float)n;
                float off = (WNoise.Fbm(salt + s * len * 0.0015f, 3.3f + salt * 0.1f, 2) - 0.5f) * 2f * bend * Mathf.Sin(Mathf.PI * s);
                path.Add(Vector2.Lerp(last, to, s) + sep * off);
            }

            // visine i mostovi
            int M = path.Count;
            float[] rh = new float[M];
            bool[] br = new bool[M], locked = new bool[M];
            for (int i = 0; i < M; i++)
            {
                float h = NaturalTowns(path[i].x, path[i].y);
                // Points over terrain below −1.7 m become bridge candidates at road height 0.5;
                // points within 0.95R of a town are pinned at its base height and never bridged.
                br[i] = h < -1.7f;
                rh[i] = br[i] ? 0.5f : h;
                if (_townIdx.TryGetValue(Key(CI(path[i].x), CI(path[i].y)), out var list))
                    foreach (var t in list)
                        if (Vector2.Distance(t.c, path[i]) < t.R * 0.95f) { rh[i] = t.baseH; locked[i] = true; br[i] = false; }
            }
            // Ends are pinned: a hub exit at 0, together with its straight second point, and a
            // town at its base height.
            float aH = a < HubExits.Length ? 0f : na.y, bH = nb.y;
            rh[0] = aH; rh[M - 1] = bH;
            locked[0] = locked[M - 1] = true;
            if (a < HubExits.Length && M > 2) { rh[1] = aH; locked[1] = true; }
            // Three passes replace each free height with the mean of nine neighbours from the
            // previous pass, clamped at the ends; bridge points stay at least 0.5.
            for (int pass = 0; pass < 3; pass++)
            {
                var prev = (float[])rh.Clone();
                for (int i = 0; i < M; i++)
                {
                    if (locked[i]) continue;
                    // izglađivanje prosjekom susjednih točaka
                    float sum = 0f; int cnt = 0;
                    for (int o = -4; o <= 4; o++) { sum += prev[Mathf.Clamp(i + o, 0, M - 1)]; cnt++; }
                    rh[i] = sum / cnt;
                    if (br[i]) rh[i] = Mathf.Max(rh[i], 0.5f);
                }
            }
            // ograniči strmost za vozila
            for (int pass = 0; pass < 6; pass++)
            {
                // Alternating forward and backward sweeps keep each free point within 4.8 m of its
                // neighbour, about 12 % over 40 m spacing; six passes let the limit spread out
                // from pinned points.
                for (int i = 1; i < M; i++) if (!locked[i]) rh[i] = Mathf.Clamp(rh[i], rh[i - 1] - 4.8f, rh[i - 1] + 4.8f);
                for (int i = M - 2; i >= 0; i--) if (!locked[i]) rh[i] = Mathf.Clamp(rh[i], rh[i + 1] - 4.8f, rh[i + 1] + 4.8f);
            }
            // Bridge points never drop below 0.
            for (int i = 0; i < M; i++) if (br[i]) rh[i] = Mathf.Max(rh[i], 0f);

            for (int i = 0; i < M; i++)
            {
                r.pts.Add(new Vector3(path[i].x, rh[i], path[i].y));
                // A point ends up a bridge only where the road is more than 0.5 m above terrain;
                // length is measured horizontally.
                r.bridge.Add(br[i] && rh[i] > NaturalTowns(path[i].x, path[i].y) + 0.5f);
                if (i > 0) r.length += Vector2.Distance(path[i], path[i - 1]);
            }
            return r;
        }

        /// <summary>Ulice: u gradu mreža na razmaku od 70 m, u varoši dvije ulice u križ.</summary>
        void GenStreets()
        {
            foreach (var t in Towns)
            {
                if (t.kind == TownKind.Selo) continue;
                // Streets end on a circle of 0.86R. In a Grad a street runs every 70 m where |o| ≤
                // R − 20, as a chord of half-length √(R² − o²): with R = 197.8, o = ±210 is
                // dropped and o = 140 gives about 140 m each way, so five streets per direction.
                float R = t.R * 0.86f;
                if (t.kind == TownKind.Grad)
                {
                    for (int i = -3; i <= 3; i++)
                    {
                        float o = i * 70f;
                        if (Mathf.Abs(o) > R - 20) continue;
                        float half = Mathf.Sqrt(R * R - o * o);
                        Street(t, new Vector2(t.c.x + o, t.c.y - half), new Vector2(t.c.x + o, t.c.y + half), 10f);
                        Street(t, new Vector2(t.c.x - half, t.c.y + o), new Vector2(t.c.x + half, t.c.y + o), 10f);
                    }
                }
                else
                {
                    Street(t, new Vector2(t.c.x, t.c.y - R), new Vector2(t.c.x, t.c.y + R), 9f);
                    Street(t, new Vector2(t.c.x - R, t.c.y), new Vector2(t.c.x + R, t.c.y), 9f);
                }
            }
        }

        void Street(Town t, Vector2 a, Vector2 b, float w)
        {
            // Flat at base height, never bridged, with a and b left at −1, so streets stay outside
            // the road graph.
            var r = new Road { street = true, width = w };
            int n = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(a, b) / 40f));
            for (int i = 0; i <= n; i++)
            {
                var p = Vector2.Lerp(a, b, i / (float)n);
                r.pts.Add(new Vector3(p.x, t.baseH, p.y));
                r.bridge.Add(false);
            }
            r.length = Vector2.Distance(a, b);
            Roads.Add(r);
        }

        void BuildIndex()
        {
            for (int ri = 0; ri < Roads.Count; ri++)
            {
                var road = Roads[ri];
                for (int i = 0; i + 1 < road.pts.Count; i++)
                {
                    var a = road.pts[i]; var b = road.pts[i + 1];
                    var s = new Piece { a = new Vector2(a.x, a.z), b = new Vector2(b.x, b.z), ha = a.y, hb = b.y, w = road.width, bra = road.bridge[i], brb = road.bridge[i + 1] };
                    // Each piece goes into every cell of its bounding box padded by 50 m plus
                    // width; from the centreline that reaches past the widest 48 m ramp in Height
                    // and the 9 m tree exclusion.
                    float pad = 50f + road.width;
                    int x0 = CI(Mathf.Min(a.x, b.x) - pad), x1 = CI(Mathf.Max(a.x, b.x) + pad), z0 = CI(Mathf.Min(a.z, b.z) - pad), z1 = CI(Mathf.Max(a.z, b.z) + pad);
                    for (int x = x0; x <= x1; x++)
                        for (int z = z0; z <= z1; z++)
                        {
                            long k = Key(x, z);
                            if (!_pieces.TryGetValue(k, out var l1)) _pieces[k] = l1 = new List<Piece>();
                            l1.Add(s);
                        }
                    var mid = (a + b) * 0.5f;
                    long mk = Key(CI(mid.x), CI(mid.z));
                    if (!_meshPieces.TryGetValue(mk, out var l2)) _meshPieces[mk] = l2 = new List<(int, int)>();
                    l2.Add((ri, i));
                }
            }
        }

        bool LotFree(Vector2 c, float clearance)
        {
            // A lot is free when the road edge is farther than the clearance and the ground is
            // above −1 m.
            RoadAt(c.x, c.y, out float d, out _, out _, out _);
            return d > clearance && NaturalTowns(c.x, c.y) > -1f;
        }

        void GenProps(Town t)
        {
            // Seeded by town id, so each town's layout is fixed; draws happen in sequence, so
            // adding or moving one changes every later prop.
            var rnd = new System.Random(t.id * 7919 + 17);
            float Rf(float a, float b) { return a + (float)rnd.NextDouble() * (b - a); }

            // --- Zgrade ---
            if (t.kind == TownKind.Grad)
            {
                // 6x6 blokova od 70 m, po četiri zgrade u bloku
                float R = t.R * 0.8f;
                // Blocks are kept when their centre is within 0.8R; each holds four lots 30 m
                // apart, jittered ±2 m and sized 16–24 m.
                for (int gx = -3; gx < 3; gx++)
                    for (int gz = -3; gz < 3; gz++)
                    {
                        Vector2 cell = t.c + new Vector2((gx + 0.5f) * 70f, (gz + 0.5f) * 70f);
                        if (Vector2.Distance(cell, t.c) > R) continue;
                        for (int i = 0; i < 2; i++)
                            for (int j = 0; j < 2; j++)
                            {
                                Vector2 c = cell + new Vector2((i - 0.5f) * 30f, (j - 0.5f) * 30f) + new Vector2(Rf(-2, 2), Rf(-2, 2));
                                float W = Rf(16, 24), D = Rf(16, 24);
                                if (!LotFree(c, Mathf.Max(W, D) * 0.62f + 3f)) continue;
                                float rr = Vector2.Distance(c, t.c) / t.R;
                                // Height falls from 46 m at the centre to 12 m at the rim, times
                                // 0.7–1.3, never under 9 m; at half radius that is 29 m before the
                                // random factor.
                                float h = Mathf.Max(9f, Mathf.Lerp(46f, 12f, rr) * Rf(0.7f, 1.3f));
                                t.props.Add(new Prop { type = 0, p = new Vector3(c.x, 0, c.y), size = new Vector3(W, h, D), style = rnd.Next(3) });
                            }
                    }
            }
            else if (t.kind == TownKind.Varos) // Varoš — niz zgrada uz ulicu
            {
                float R = t.R * 0.8f;
                foreach (var dir in new[] { new Vector2(1, 0), new Vector2(0, 1) })
                {
                    var perp = new Vector2(dir.y, dir.x);
                    // Rows along both axes every 24 m, skipping 18 m around the centre and set
                    // back 5 m plus half the depth plus 3 m; the footprint is swapped for the
                    // z-direction rows so depth always points away from the street.
                    for (float along = -R; along <= R; along += 24f)
                    {
                        if (Mathf.Abs(along) < 18f) continue;
                        foreach (float side in new[] { -1f, 1f })
                        {
                            float W = Rf(10, 14), D = Rf(10, 13);
                            Vector2 c = t.c + dir * (along + Rf(-2, 2)) + perp * side * (5f + D * 0.5f + 3f);
                            if (!LotFree(c, Mathf.Max(W, D) * 0.5f + 1.5f)) continue;
                            t.props.Add(new Prop { type = 0, p = new Vector3(c.x, 0, c.y), size = new Vector3(dir.x > 0 ? W : D, Rf(6, 12), dir.x > 0 ? D : W), style = rnd.Next(3) });
                        }
                    }
                }
            }
            else // Selo — raspršene kuće
            {
                // Nine to thirteen houses, up to three tries per house, at least 14 m apart and
                // between 14 m and 0.85R from the centre, rotation snapped to 15° steps.
                int count = rnd.Next(9, 14);
                for (int tries = 0; tries < count * 3 && t.props.Count(p => p.type == 1) < count; tries++)
                {
                    float ang = Rf(0, Mathf.PI * 2), rad = Rf(14, t.R * 0.85f);
                    Vector2 c = t.c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rad;
                    float W = Rf(7, 10), D = Rf(8, 11);
                    if (!LotFree(c, Mathf.Max(W, D) * 0.62f + 2f)) continue;
                    if (t.props.Any(p => p.type == 1 && Vector2.Distance(new Vector2(p.p.x, p.p.z), c) < 14f)) continue;
                    t.props.Add(new Prop { type = 1, p = new Vector3(c.x, 0, c.y), size = new Vector3(W, 3f, D), rot = Mathf.Round(Rf(0, 360) / 15f) * 15f, style = rnd.Next(4) });
                }
            }

            AssignDoors(t, rnd);

            // --- Svjetiljke i parkirana vozila uz ulice ---
            int H = HubExits.Length;
            int lamps = 0, cars = 0;
            foreach (var road in Roads)
            {
                // Streets have no graph nodes, so one belongs to this town when its first point is
                // within 1.1R and exactly at base height; graph roads belong when either end is
                // this town's node.
                bool ours = road.street
                    ? Vector2.Distance(new Vector2(road.pts[0].x, road.pts[0].z), t.c) < t.R * 1.1f && Mathf.Abs(road.pts[0].y - t.baseH) < .01f
                    : (road.a >= H && road.a - H == t.id) ||
                      (road.b >= H && road.b - H == t.id);
                if (!ours) continue;

                for (int i = 0; i + 1 < road.pts.Count; i++)
                {
                    var a = road.pts[i]; var b = road.pts[i + 1];
                    var mid = (a + b) * 0.5f;
                    float d = Vector2.Distance(new Vector2(mid.x, mid.z), t.c);
                    // Only segments whose midpoint lies between 12 m and 0.8R from the centre.
                    if (d > t.R * 0.8f || d < 12f) continue;
                    var dir = (b - a); dir.y = 0; dir.Normalize();
                    var perp = new Vector3(dir.z, 0, -dir.x);
                    float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;

                    // Lamps only outside Selo towns, on 90 % of segments, 1.2 m beyond the right
                    // edge; every third lamp gets style 1. Selo towns skip this draw entirely.
                    if (t.kind > TownKind.Selo && rnd.NextDouble() < 0.9)
                        t.props.Add(new Prop { type = 3, p = mid + perp * (road.width * 0.5f + 1.2f), rot = yaw + 90f, style = (lamps++ % 3 == 0) ? 1 : 0 });

                    // Cars: chance 0.5, 0.3 or 0.18 per segment, capped at 14, 6 or 2 per town,
                    // parked 1.3 m inside the left edge and facing either way.
                    double chance = t.kind == TownKind.Grad ? 0.5 : t.kind == TownKind.Varos ? 0.3 : 0.18;
                    if (rnd.NextDouble() < chance)
                    {
                        int max = t.kind == TownKind.Grad ? 14 : t.kind == TownKind.Varos ? 6 : 2;
                        if (cars >= max) continue;
                        var p = Vector3.Lerp(a, b, (float)rnd.NextDouble()) - perp * (road.width * 0.5f - 1.3f);
                        t.props.Add(new Prop { type = 2, p = p, rot = yaw + (rnd.NextDouble() < 0.5 ? 180f : 0f), index = cars++ });
                    }
                }
            }

            // --- Znak s nazivom mjesta na svakom ulazu ---
            foreach (var e in _adj[H + t.id])
            {
                // Walks outward from the town's end to the first point beyond R + 15 m; o is the
                // point before it on the way out, giving the travel direction, and the sign goes
                // 2.5 m past the road edge on the right of that direction.
                var road = Roads[e.road];
                bool atA = road.a == H + t.id;
                for (int k = 0; k < road.pts.Count; k++)
                {
                    var v = road.pts[atA ? k : road.pts.Count - 1 - k];
                    if (Vector2.Distance(new Vector2(v.x, v.z), t.c) < t.R + 15) continue;
                    var o = road.pts[Mathf.Clamp(atA ? k - 1 : road.pts.Count - k, 0, road.pts.Count - 1)];
                    var dir = v - o; dir.y = 0;
                    if (dir.sqrMagnitude < 0.01f) break;
                    dir.Normalize();
                    var perp = new Vector3(dir.z, 0, -dir.x);
                    float yaw = Mathf.Atan2(-dir.x, -dir.z) * Mathf.Rad2Deg; // okrenut dolazećem prometu
                    t.props.Add(new Prop { type = 4, p = v + perp * (road.width * 0.5f + 2.5f), rot = yaw, text = t.name.ToUpperInvariant() });
                    break;
                }
            }
        }

        /// <summary>
        /// Buildings get place kinds by their order among type 0 props: in a Grad the first ten get
        /// fixed kinds, in a Varos the first five, elsewhere the first three, and the rest are
        /// plain buildings. Houses always get PlaceKind.Dom with the door centred on their local +z
        /// face.
        /// </summary>
        void AssignDoors(Town t, System.Random rnd)
        {
            int n = 0;
            foreach (var pr in t.props)
            {
                if (pr.type == 1)
                {
                    var rot = Quaternion.Euler(0f, pr.rot, 0f);
                    pr.door = (int)PlaceKind.Dom;
                    pr.doorName = "Kuća · " + t.name;
                    pr.doorPos = pr.p + rot * new Vector3(0f, 0f, pr.size.z / 2f + 0.12f);
                    pr.doorYaw = pr.rot;
                    continue;
                }

                if (pr.type != 0) continue;

                // Ulaz je na stranici zgrade najbližoj cesti.
                float w2 = pr.size.x / 2, d2 = pr.size.z / 2;
                var sides = new[] { (new Vector3(w2, 0, 0), 90f), (new Vector3(-w2, 0, 0), -90f), (new Vector3(0, 0, d2), 0f), (new Vector3(0, 0, -d2), 180f) };
                float best = float.MaxValue;
                Vector3 pos = pr.p; float yaw = 0;
                foreach (var (local, y) in sides)
                {
                    var fwd = Quaternion.Euler(0, y, 0) * Vector3.forward;
                    // Probes 4 m out from each face centre and keeps the face whose probe is
                    // nearest a road edge; the door goes 0.32 m out from that face. No rotation is
                    // applied, as buildings are axis-aligned.
                    var probe = pr.p + local + fwd * 4f;
                    RoadAt(probe.x, probe.z, out float d, out _, out _, out _);
                    if (d < best) { best = d; pos = pr.p + local + fwd * 0.32f; yaw = y; }
                }

                PlaceKind k = t.kind switch
                {
                    TownKind.Grad => n switch { 0 => PlaceKind.Hotel, 1 => PlaceKind.Prodavnica, 2 => PlaceKind.Agencija, 3 => PlaceKind.Policija, 4 => PlaceKind.Kladionica, 5 => PlaceKind.Kafana, 6 => PlaceKind.AutoSalon, 7 => PlaceKind.Autoskola, 8 => PlaceKind.Prodavnica, 9 => PlaceKind.Kafana, _ => PlaceKind.Zgrada },
                    TownKind.Varos => n switch { 0 => PlaceKind.Prodavnica, 1 => PlaceKind.Kafana, 2 => PlaceKind.Kladionica, 3 => PlaceKind.Agencija, 4 => PlaceKind.AutoSalon, _ => PlaceKind.Zgrada },
                    _ => n switch { 0 => PlaceKind.Prodavnica, 1 => PlaceKind.Kafana, 2 => PlaceKind.Kladionica, _ => PlaceKind.Zgrada },
                };
                pr.door = (int)k; pr.doorPos = pos; pr.doorYaw = yaw;
                pr.doorName = k switch
                {
                    PlaceKind.Autoskola => "Autoškola " + t.name,
                    PlaceKind.AutoSalon => "Auto salon " + t.name,
                    PlaceKind.Agencija => "Agencija Čuvar " + t.name,
                    PlaceKind.Policija => "Policijska stanica " + t.name,
                    PlaceKind.Hotel => "Hotel " + Rnd(HotelNames),
                    PlaceKind.Kafana => Rnd(CafeNames),
                    PlaceKind.Kladionica => Rnd(BetNames),
                    PlaceKind.Prodavnica => Rnd(ShopNames),
                    _ => "Stambena zgrada",
                };
                n++;
            }

            // Names come from the same rnd, so they belong to the town's fixed sequence.
            string Rnd(string[] a) { return a[rnd.Next(a.Length)]; }
        }

        static readonly string[] CityNames = { "Novi Pakao", "Žarograd", "Crvenograd", "Kamengrad", "Plamenac", "Gavrangrad", "Sumračje", "Željezograd", "Pepeljevo", "Vrelograd", "Iskrograd", "Mrkograd", "Grmograd", "Sokolgrad", "Zvjezdangrad", "Ognjengrad", "Olujgrad", "Mjesečevgrad" };
        static readonly string[] SmallNames = { "Gornji Plamen", "Donji Plamen", "Vučja Dolina", "Pepelište", "Crna Stijena", "Gavranovo", "Žarište", "Kremenac", "Borovina", "Klenovac", "Gromovo", "Hrastovo Brdo", "Sokolina", "Iskrica", "Dimnjaci", "Čađavica", "Garevo", "Crvenica", "Zlatna Ravan", "Srebrni Potok", "Lisičje Polje", "Medvjeđi Kut", "Orlovina", "Rujnica", "Tamni Dol", "Žutica", "Zeleni Vir", "Mjesečevo", "Zvjezdani Brijeg", "Oblačine", "Magleš", "Rosulja", "Paklenica Donja", "Paklenica Gornja", "Užareni Brod", "Ognjište", "Sivi Vrh", "Kameni Most", "Vjetrovo", "Olujno", "Brestovo", "Smrekovac", "Javorina", "Topolje", "Drijenak", "Šipkovo", "Kupinovo", "Jagodnjak", "Malinovo", "Trešnjevo", "Višnjica", "Orahovo", "Kestenovo", "Divlje Polje", "Vranjak", "Svrakovo", "Sovina", "Jastrebac", "Vrelo Malo", "Sumorje", "Tihi Gaj", "Ugljevik Mali", "Žeravica", "Pustara", "Gluvo Selo", "Crni Vir", "Bijeli Kamen", "Lomovi", "Stijenjani", "Sjenovac" };
        static readonly string[] ShopNames = { "Market Bašta", "Mini market Kod Fate", "Trgovina Plamen", "Market Zvijezda", "Dućan Kod Hase", "Market Pepeo", "Pekara i market Žar" };
        static readonly string[] BetNames = { "Kladionica Sretna Ruka", "Tiket Plus", "Kladionica Golman", "Kladionica Penal", "Sretni Tiket", "Kladionica Zicer" };
        static readonly string[] CafeNames = { "Kafana Kod Muje", "Kafana Džezva", "Kafana Sevdah", "Kafana Žar", "Kafana Avlija", "Caffe Plamen" };
        static readonly string[] HotelNames = { "Bosna", "Panorama", "Centar", "Una", "Drina", "Bor", "Igman", "Sunce", "Neretva", "Vrbas" };

        /// <summary>Naselje u kojem je točka, ili null.</summary>
        public Town TownAt(Vector3 p, float margin = 1.15f)
        {
            // Checks only towns indexed for the point's cell; the default margin 1.15 reaches a
            // little beyond the radius.
            if (!_townIdx.TryGetValue(Key(CI(p.x), CI(p.z)), out var list)) return null;
            foreach (var t in list) if (Vector2.Distance(t.c, new Vector2(p.x, p.z)) < t.R * margin) return t;
            return null;
        }

        public string LocationName(Vector3 p)
        {
            var t = TownAt(p);
            if (t != null) return t.name;
            // Checks run in priority order: town, open sea (over 10.5 km out or natural height
            // below −20), lake, mountains above 200 m, scorched land, forest, and wilderness
            // otherwise.
            float h = Natural(p.x, p.z);
            if (Mathf.Sqrt(p.x * p.x + p.z * p.z) > 10500 || h < -20) return "Otvoreno more";
            if (NaturalTowns(p.x, p.z) < -2f) return "Jezero";
            if (h > 200) return "Planine";
            if (Scorch(p.x, p.z) > 0.5f) return "Spaljena ravnica";
            if (Forest(p.x, p.z) > 0.5f) return "Šuma";
            return "Divljina";
        }

        // ---------- Podaci ----------
        public class Town
        {
            public int id;
            public int kind;
            public string name;
            /// <summary>
            /// Centre on the ground plane: c.x is world x and c.y is world z.
            /// </summary>
            public Vector2 c;
            public float R;
            /// <summary>
            /// Plateau height that NaturalTowns imposes within 0.92R; streets, props and NavMesh
            /// bounds are placed relative to it.
            /// </summary>
            public float baseH;
            public string KindName => kind == TownKind.Grad ? "Grad" : kind == TownKind.Varos ? "Varoš" : "Selo";
            public readonly List<Prop> props = new List<Prop>();
        }

        public class Prop
        {
            /// <summary>
            /// 0 building, 1 house, 2 parked car, 3 lamp, 4 sign, as BuildProp handles them;
            /// buildings and houses keep p.y at 0.
            /// </summary>
            public int type;
            public int style;
            public int index;
            public Vector3 p;
            public Vector3 size;
            public float rot;
            public Vector3 doorPos;
            public float doorYaw;
            public string text = "";
            /// <summary>
            /// −1 means no entrance; otherwise a PlaceKind value.
            /// </summary>
            public int door = -1;
            public string doorName = "";
        }

        public class Road
        {
            public float length;
            public bool street;
            /// <summary>
            /// pts and bridge are parallel, one flag per point; a and b are graph node indices, −1
            /// for streets.
            /// </summary>
            public readonly List<Vector3> pts = new List<Vector3>();
            public readonly List<bool> bridge = new List<bool>();
            public float width = 10f;
            public int a = -1;
            public int b = -1;
        }

        class ChunkData
        {
            public int cx, cz;
            /// <summary>
            /// V×V grids, 67 per side, including the one-sample border.
            /// </summary>
            public float[] h, road, town, forest, scorch;
            public Color32[] tex;
            public int texSize;
            public float minH, maxH;
            public List<Matrix4x4>[] trees;
            public List<Matrix4x4> rocks;
        }

        class Chunk
        {
            public int cx, cz;
            public GameObject go;
            public ChunkData data;
            public Mesh mesh;
            public Texture2D tex;
            public Material mat;
            public MeshCollider col;
            public Matrix4x4[][] trees;
            public int[] treeCount;
            public Matrix4x4[] rocks;
            public int rockCount;
            public Matrix4x4[][] rockSets;
            public Bounds bounds;
            public bool props;
            /// <summary>
            /// −1 so the first SetLod always builds a mesh.
            /// </summary>
            public int lod = -1;
            /// <summary>
            /// Meshes this chunk created and destroys itself.
            /// </summary>
            public readonly List<Mesh> owned = new List<Mesh>();

            public void Destroy()
            {
                if (go)
                {
                    // mreže namještaja, osim ugrađenih primitiva
                    foreach (var f in go.GetComponentsInChildren<MeshFilter>(true))
                    {
                        var m = f.sharedMesh;
                        // Meshes under the chunk that it does not own and that are not named like
                        // Unity's built-in primitives are destroyed here; owned meshes follow
                        // after the object.
                        if (m && !owned.Contains(m) && m.name != "Cube" && m.name != "Sphere" && m.name != "Cylinder" && m.name != "Capsule" && m.name != "Quad" && m.name != "Plane")
                            UnityEngine.Object.Destroy(m);
                    }
                    UnityEngine.Object.Destroy(go);
                }
                foreach (var m in owned) if (m) UnityEngine.Object.Destroy(m);
                if (tex) UnityEngine.Object.Destroy(tex);
                if (mat) UnityEngine.Object.Destroy(mat);
            }
        }

        class LiveTown
        {
            public Town t;
            public GameObject root;
            public NavMeshData data;
            public NavMeshDataInstance inst;
            public AsyncOperation op;
            public bool spawned;

            public void Destroy()
            {
                if (root) UnityEngine.Object.Destroy(root);
                // The NavMesh instance is removed only when it was actually added.
                if (inst.valid) inst.Remove();
            }
        }
    }
}
