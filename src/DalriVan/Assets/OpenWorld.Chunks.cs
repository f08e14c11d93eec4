/*
 * Streams the open world in 256 m chunks. Compute samples grids of height, road-edge distance,
 * town, forest and scorch, bakes a ground colour texture from them and picks tree and rock
 * matrices. Integrate turns that data into a chunk object with its material, water plane and road
 * and bridge meshes, and SetLod swaps the terrain mesh and adds or drops its collider. Chunks are
 * kept in _chunks under Key(cx, cz), and a chunk has physics only after SetLod(…, 0). Town props
 * are queued per chunk as actions on _buildQueue, trees and rocks are drawn by GPU instancing with
 * small collider pools moved to the nearest instances, and UpdateTowns bakes a NavMesh near the
 * player before SpawnLife fills a town with people and animals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
namespace DalriVan
{
    public partial class OpenWorld
    {
        /// <summary>
        /// Created the first time it is read and parented under this world. The Unity object check
        /// on _vehiclesRoot means a container that was destroyed is built again on the next access
        /// instead of being returned.
        /// </summary>
        public Transform VehiclesRoot
        {
            get { if (!_vehiclesRoot) { _vehiclesRoot = new GameObject("VozilaSvijeta").transform; _vehiclesRoot.SetParent(transform, false); } return _vehiclesRoot; }
        }

        // ---------- Dijagnostika ----------
        /// <summary>Svih stabala u učitanim segmentima — ako je 0, šuma ne postoji.</summary>
        public int TreesLoaded
        {
            // Adds the per-kind tree counts of every loaded chunk. A chunk integrated without
            // height data never gets a treeCount and adds nothing.
            get { int n = 0; foreach (var c in _chunks.Values) if (c.treeCount != null) foreach (var k in c.treeCount) n += k; return n; }
        }

        /// <summary>Da li je teren ispod igrača već ugrađen?</summary>
        public bool IsReady(Vector3 p)
        {
            // True only once the chunk containing p has a MeshCollider, which SetLod creates at
            // LOD 0. A chunk that is registered but coarser, or was never integrated, reports
            // false. CI floors, so x = -0.1 falls in cell -1, not cell 0.
            return _chunks.TryGetValue(Key(CI(p.x), CI(p.z)), out var c) && c.col != null;
        }

        /// <summary>Odmah gradi teren s kolizijom u 3x3 segmenta oko točke.</summary>
        public void Prewarm(Vector3 p)
        {
            // Missing cells are computed and integrated inside this call rather than later, then
            // forced to LOD 0, so the 3x3 block has colliders when the method returns. Cells
            // already loaded only get the LOD change, which SetLod skips when they are already at
            // 0.
            int cx = CI(p.x), cz = CI(p.z);
            for (int x = cx - 1; x <= cx + 1; x++)
                for (int z = cz - 1; z <= cz + 1; z++)
                {
                    // Cells that fail InWorld are skipped, so at the world edge fewer than nine
                    // chunks are built.
                    if (!InWorld(x, z)) continue;
                    long k = Key(x, z);
                    if (!_chunks.TryGetValue(k, out var c)) c = Integrate(Compute(x, z));
                    SetLod(c, 0);
                }
        }

        /// <summary>
        /// Accepts a cell when its whole span lies within one chunk beyond ±Half. With Half 12000
        /// and CS 256 that is cx from -47 (-12032 ≥ -12256) up to 46 (47·256 = 12032 ≤ 12256), so
        /// 94 cells per axis; -48 and 47 fail.
        /// </summary>
        static bool InWorld(int cx, int cz)
        {
            return cx * CS >= -Half - CS && (cx + 1) * CS <= Half + CS
                && cz * CS >= -Half - CS && (cz + 1) * CS <= Half + CS;
        }

        // ---------- Chunkovi ----------
        /// <summary>Izračuna sve podatke za jedan segment — radi u pozadini.</summary>
        ChunkData Compute(int cx, int cz)
        {
            // With N = 64 this gives 67 samples per axis: indices 1 to 65 are the 65 vertices of
            // the chunk itself, while 0 and 66 lie one step outside, so slopes and bilinear
            // lookups at the border still have neighbours.
            const int V = N + 3; // rub od jedne ćelije za normale
            // step = 256 / 64 = 4 m. Sample xi sits at ox + (xi − 1)·4, so xi = 1 is the chunk's
            // low x edge and xi = 65 is ox + 256, its high edge.
            float ox = cx * CS, oz = cz * CS, step = CS / N;
            // All five layers share the same V×V layout. minH and maxH start at opposite extremes
            // so the first interior sample replaces both.
            var d = new ChunkData { cx = cx, cz = cz, h = new float[V * V], road = new float[V * V], town = new float[V * V], forest = new float[V * V], scorch = new float[V * V], minH = float.MaxValue, maxH = float.MinValue };
            for (int zi = 0; zi < V; zi++)
            {
                float z = oz + (zi - 1) * step;
                for (int xi = 0; xi < V; xi++)
                {
                    float x = ox + (xi - 1) * step;
                    int i = zi * V + xi;
                    // Height also returns the distance to the nearest road edge: negative on the
                    // asphalt, 1e9 when no road piece is indexed for that cell. It is kept per
                    // sample for the road colour and the tree exclusion.
                    d.h[i] = Height(x, z, out float re);
                    d.road[i] = re;
                    // koliko je tlo uređeno (1 = u središtu naselja, 0 = izvan)
                    float t = 0f;
                    // Only towns indexed for the sample's cell are considered. The value is the
                    // largest over them of 1 minus WNoise.Smooth between 0.75R and R of the
                    // distance to the town centre, so overlapping towns never add up beyond the
                    // strongest one.
                    if (_townIdx.TryGetValue(Key(CI(x), CI(z)), out var list))
                        foreach (var to in list) t = Mathf.Max(t, 1f - WNoise.Smooth(to.R * 0.75f, to.R, Vector2.Distance(to.c, new Vector2(x, z))));
                    d.town[i] = t;
                    d.forest[i] = Forest(x, z);
                    d.scorch[i] = Scorch(x, z);
                    // Border samples still feed texture and tree lookups but are kept out of minH
                    // and maxH, so the chunk bounds reflect only its own 65×65 vertices.
                    if (xi < 1 || xi >= V - 1 || zi < 1 || zi >= V - 1) continue;
                    d.minH = Mathf.Min(d.minH, d.h[i]);
                    d.maxH = Mathf.Max(d.maxH, d.h[i]);
                }
            }
            // The texture has _texSize texels per side over 256 m: 256 gives 1 m per texel, 128
            // gives 2 m. Each texel samples the grids bilinearly, so the colour does not depend on
            // the mesh LOD.
            int ts = _texSize;
            d.texSize = ts;
            d.tex = new Color32[ts * ts];
            for (int k = 0; k < ts; k++)
                for (int i = 0; i < ts; i++)
                {
                    // Maps the texel centre into sample coordinates, shifted by 1 for the border.
                    // With ts = 256, i = 0 gives fx = 0.5/256·64 + 1 = 1.125, so ix = 1 and tx =
                    // 0.125.
                    float fx = (i + 0.5f) / ts * N + 1f, fz = (k + 0.5f) / ts * N + 1f;
                    // Clamping to V − 2 keeps ix + 1 and iz + 1 inside the 67-wide arrays even for
                    // the last texel.
                    int ix = Mathf.Min((int)fx, V - 2), iz = Mathf.Min((int)fz, V - 2);
                    float tx = fx - ix, tz = fz - iz;
                    // Bilinear blend of the four samples around (fx, fz), reused for height and
                    // for every mask layer.
                    float S(float[] a) { return Mathf.Lerp(Mathf.Lerp(a[iz * V + ix], a[iz * V + ix + 1], tx), Mathf.Lerp(a[(iz + 1) * V + ix], a[(iz + 1) * V + ix + 1], tx), tz); }
                    float h = S(d.h);
                    // Slope comes from forward differences at the cell's lower corner, in metres
                    // of rise per metre, so every texel in the same 4 m cell shares one slope
                    // value.
                    float sx = (d.h[iz * V + ix + 1] - d.h[iz * V + ix]) / step, sz = (d.h[(iz + 1) * V + ix] - d.h[iz * V + ix]) / step;
                    float slope = Mathf.Sqrt(sx * sx + sz * sz);
                    // World position of the texel centre; GroundColor takes its noise, grain and
                    // field stripes from it, so colours match across chunk seams.
                    float wx = ox + (i + 0.5f) / ts * CS, wz = oz + (k + 0.5f) / ts * CS;
                    d.tex[k * ts + i] = GroundColor(wx, wz, h, slope, S(d.road), S(d.town), S(d.forest), S(d.scorch));
                }

            // One list per tree kind 0 to 3, the same indices that _treeMesh and _treeMats use
            // when drawing.
            d.trees = new List<Matrix4x4>[4]
            {
                new List<Matrix4x4>(), new List<Matrix4x4>(), new List<Matrix4x4>(), new List<Matrix4x4>(),
            };
            d.rocks = new List<Matrix4x4>();

            // Segment unutar huba nema šume.
            if (HubDist(ox + 128, oz + 128) > 0f || HubDist(ox, oz) > 0f || HubDist(ox + CS, oz + CS) > 0f)
            {
                // Trees and rocks use a 32×32 grid of 8 m cells (32·8 = 256 = CS). Random values
                // are keyed by the global cell index (cx·32 + i, cz·32 + j), so a chunk computed
                // again later gets the same placement. placed counts trees against _treeCap.
                int placed = 0;
                for (int j = 0; j < 32; j++)
                    for (int i = 0; i < 32; i++)
                    {
                        float x = ox + (i + WNoise.Rand(cx * 32 + i, cz * 32 + j, 5)) * 8f;
                        float z = oz + (j + WNoise.Rand(cx * 32 + i, cz * 32 + j, 6)) * 8f;
                        // Converts the jittered position to sample coordinates and takes the lower
                        // sample without interpolation; the clamp keeps ii + 1 and ii + V valid
                        // for the slope below.
                        float fx = (x - ox) / step + 1f, fz = (z - oz) / step + 1f;
                        int ix = Mathf.Clamp((int)fx, 0, V - 2), iz = Mathf.Clamp((int)fz, 0, V - 2);
                        int ii = iz * V + ix;
                        float h = d.h[ii];
                        // Rejects spots below −1 m (water is at WaterH = −2), spots within 9 m of
                        // a road edge or on town ground above 0.05, spots within 8 m of the hub
                        // and anything inside NearTown's margin.
                        if (h < -1f) continue;
                        if (d.road[ii] < 9f || d.town[ii] > .05f) continue;
                        if (HubDist(x, z) < 8f) continue;
                        if (NearTown(x, z)) continue;
                        float dx = (d.h[ii + 1] - d.h[ii]) / step, dz = (d.h[ii + V] - d.h[ii]) / step;
                        float slope = Mathf.Sqrt(dx * dx + dz * dz);
                        float u = WNoise.Rand(cx * 32 + i, cz * 32 + j, 7);
                        // Base chance is forest·0.85 + 0.04, so even open land fills about 4 % of
                        // cells. The slope factor 1.4 − 1.3·slope clamps to 1 up to slope 0.31 and
                        // reaches 0 near 1.08; above 300 m the chance drops to 15 %. Example:
                        // forest 1, slope 0.5 and height 100 give 0.89·0.75 ≈ 0.67.
                        float density = d.forest[ii] * 0.85f + 0.04f;
                        density *= Mathf.Clamp01(1.4f - slope * 1.3f) * (h > 300f ? 0.15f : 1f);
                        // Once _treeCap trees are placed no more trees are added, and the
                        // remaining cells fall through to the rock branch. Cells run row by row,
                        // so the cap trims the high-z rows of a dense chunk.
                        if (u < density && placed < _treeCap)
                        {
                            // Scale is 0.75 plus 0.7 times a Rand value, and yaw is a Rand value
                            // times 360°, both keyed by the cell indices.
                            float s = 0.75f + WNoise.Rand(i, j, cx * 31 + cz) * 0.7f;
                            float yaw = WNoise.Rand(j, i, cx + cz * 17) * 360f;
                            // Scorched ground (above 0.5) picks kind 2 or 3; elsewhere kind 0 is
                            // used above 120 m or on a 45 % roll, otherwise kind 1.
                            int kind = d.scorch[ii] > 0.5f ? (WNoise.Rand(i, cz, j) < 0.55f ? 2 : 3)
                                     : (h > 120f || WNoise.Rand(cx, i, j) < 0.45f) ? 0 : 1;
                            // Sunk 0.15 m into the terrain so the trunk base sits in the ground on
                            // slopes.
                            d.trees[kind].Add(TRS(x, h - 0.15f, z, yaw, s));
                            placed++;
                        }
                        else if (slope > 0.45f || h > 160f)
                        {
                            // Rocks appear only in steep (slope above 0.45) or high (above 160 m)
                            // cells that got no tree, and only when u is above 0.93. Size dd runs
                            // from 0.9 at u = 0.93 to 2.86 at u = 1, and the rock is sunk by a
                            // quarter of it.
                            if (u > 0.93f)
                            {
                                float dd = 0.9f + (u - 0.93f) * 28f;
                                float v = WNoise.Rand(i, j, cx * 13 + cz * 5);
                                // u·3000 degrees gives the yaw. The axes are stretched unevenly by
                                // v: v = 0 gives 1, 0.7 and 1.1 times dd, v = 1 gives 1.5, 1.2 and
                                // 0.8.
                                d.rocks.Add(RockTRS(x, h - 0.25f * dd, z, u * 3000f, dd * (1f + v * 0.5f), dd * (0.7f + v * 0.5f), dd * (1.1f - v * 0.3f)));
                            }
                        }
                    }
            }
            return d;
        }

        /// <summary>
        /// Linear scan of every town with a squared-distance test against 1.15R + 14 m; a town with
        /// R = 230 keeps trees out within 278.5 m of its centre.
        /// </summary>
        bool NearTown(float x, float z)
        {
            for (int i = 0; i < Towns.Count; i++)
            {
                var t = Towns[i];
                float dx = x - t.c.x, dz = z - t.c.y;
                float r = t.R * 1.15f + 14f;
                if (dx * dx + dz * dz < r * r) return true;
            }
            return false;
        }

        /// <summary>
        /// Writes translation, a yaw about Y and per-axis scale straight into the matrix: columns 0
        /// and 2 are the rotated X and Z axes scaled by sx and sz, and m11 is sy.
        /// UpdateRockColliders reads size and yaw back from exactly this layout.
        /// </summary>
        static Matrix4x4 RockTRS(float x, float y, float z, float yawDeg, float sx, float sy, float sz)
        {
            float r = yawDeg * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            var m = new Matrix4x4();
            m.m00 = c * sx; m.m02 = s * sz; m.m03 = x;
            m.m11 = sy; m.m13 = y;
            m.m20 = -s * sx; m.m22 = c * sz; m.m23 = z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>
        /// Uniform-scale form of RockTRS; m11 holds the plain scale s, which UpdateTreeColliders
        /// uses to size capsules.
        /// </summary>
        static Matrix4x4 TRS(float x, float y, float z, float yawDeg, float s)
        {
            float r = yawDeg * Mathf.Deg2Rad, c = Mathf.Cos(r) * s, sn = Mathf.Sin(r) * s;
            var m = new Matrix4x4();
            m.m00 = c; m.m02 = sn; m.m03 = x;
            m.m11 = s; m.m13 = y;
            m.m20 = -sn; m.m22 = c; m.m23 = z;
            m.m33 = 1;
            return m;
        }

        /// <summary>
        /// Each channel is clamped to 0–1 before scaling, so grain above 1 saturates at 255 instead
        /// of wrapping in the byte cast.
        /// </summary>
        static Color32 C(float r, float g, float b)
        {
            return new Color32((byte)(Mathf.Clamp01(r) * 255), (byte)(Mathf.Clamp01(g) * 255), (byte)(Mathf.Clamp01(b) * 255), 255);
        }

        /// <summary>
        /// Colour layers are applied in a fixed order, each a lerp over the result so far, so later
        /// layers win: base by scorch, forest darkening, rock, snow, fields, town paving, then road
        /// shoulder.
        /// </summary>
        static Color32 GroundColor(float x, float z, float h, float slope, float road, float town, float forest, float scorch)
        {
            // Grain comes from a hash of the position times 1.3, so it changes about every 0.77 m,
            // and it multiplies the final colour by 0.88 to 1.08.
            uint hh = WNoise.Hash((int)(x * 1.3f), (int)(z * 1.3f), 3);
            float grain = 0.88f + (hh & 255) / 255f * 0.2f;
            float patch = WNoise.Noise(x * 0.05f, z * 0.05f);

            Color col;
            // Height alone picks the band: below −2.5 m is bed, up to −0.4 m is shore, and only
            // ground above that gets the layered colour.
            if (h < WaterH - 0.5f)
            {
                col = new Color(0.22f, 0.2f, 0.16f); // dno
            }
            else if (h < WaterH + 1.6f)
            {
                col = new Color(0.56f, 0.5f, 0.38f); // obala
            }
            else
            {
                var green = Color.Lerp(new Color(0.2f, 0.27f, 0.11f), new Color(0.3f, 0.33f, 0.15f), patch);
                var dry = Color.Lerp(new Color(0.32f, 0.16f, 0.1f), new Color(0.24f, 0.21f, 0.19f), patch);
                col = Color.Lerp(green, dry, scorch);
                // Forest darkens by up to 70 % but is cancelled by scorch, so burnt forest keeps
                // the dry colour.
                col = Color.Lerp(col, new Color(0.15f, 0.17f, 0.09f), forest * 0.7f * (1f - scorch));

                // Rock shows on slopes from 0.55 to 0.9 or at heights 190–260 m, with the height
                // band shifted by up to 40 m of patch noise; the larger of the two wins.
                float rocky = Mathf.Max(WNoise.Smooth(0.55f, 0.9f, slope), WNoise.Smooth(190f, 260f, h + patch * 40f));
                col = Color.Lerp(col, Color.Lerp(new Color(0.36f, 0.34f, 0.32f), new Color(0.46f, 0.43f, 0.4f), patch), rocky);
                // Snow starts between 300 and 330 m (also shifted by patch) and is taken away
                // again on slopes steeper than about 0.9 to 1.3.
                var snow = WNoise.Smooth(300f, 330f, h + patch * 50f) * (1f - WNoise.Smooth(0.9f, 1.3f, slope));
                col = Color.Lerp(col, new Color(0.88f, 0.9f, 0.93f), snow);

                // njive u prugama
                if (town < 0.05f && scorch < 0.5f)
                {
                    // Fields come from a very low-frequency noise threshold and fade out wherever
                    // rock or forest is present; town ground and scorched land never get them.
                    float field = WNoise.Smooth(0.55f, 0.6f, WNoise.Noise(x * 0.004f + 9f, z * 0.004f + 3f)) * (1f - rocky) * (1f - forest);
                    if (field > 0f)
                    {
                        // (0.6, 0.8) is a unit direction, so the two crop colours alternate every
                        // 4.5 m along it, a 9 m period.
                        float stripe = Mathf.Repeat((x * 0.6f + z * 0.8f) / 9f, 1f) < 0.5f ? 1f : 0f;
                        col = Color.Lerp(col, Color.Lerp(new Color(0.42f, 0.36f, 0.17f), new Color(0.28f, 0.33f, 0.14f), stripe), field);
                    }
                }
                // Town ground blends up to 85 % toward grey paving by the town mask.
                col = Color.Lerp(col, new Color(0.34f, 0.33f, 0.31f), town * 0.85f);
                // Road shoulder: full colour within 0.5 m of the road edge and on the road itself,
                // where the distance is negative, fading out by 4 m.
                col = Color.Lerp(col, new Color(0.36f, 0.34f, 0.3f), 1f - WNoise.Smooth(.5f, 4f, road));
            }
            return C(col.r * grain, col.g * grain, col.b * grain);
        }

        /// <summary>
        /// The chunk is registered in _chunks before anything else, so data without heights still
        /// counts as loaded and is not computed again; such a chunk has no GameObject, and every
        /// later step that checks go skips it.
        /// </summary>
        Chunk Integrate(ChunkData d)
        {
            var c = new Chunk { cx = d.cx, cz = d.cz, data = d };
            _chunks[Key(d.cx, d.cz)] = c;
            if (d.h == null) return c;

            c.go = new GameObject($"Teren_{d.cx}_{d.cz}");
            c.go.transform.SetParent(transform, false);
            // Chunk objects sit at their world origin; terrain, water and road vertices are built
            // relative to it.
            c.go.transform.position = new Vector3(d.cx * CS, 0f, d.cz * CS);

            // Materials are made on first use, so the first chunk integrated also creates the
            // water, road, line and bridge materials.
            if (!_terrainBase) MakeMaterials();
            // The texture has mipmaps; Apply(true, true) builds them and drops the CPU-side copy,
            // after which its pixels can no longer be read back.
            c.tex = new Texture2D(d.texSize, d.texSize, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, anisoLevel = 4, name = "teren" };
            c.tex.SetPixels32(d.tex);
            c.tex.Apply(true, true);
            c.mat = new Material(_terrainBase) { name = "teren" };
            c.mat.SetTexture("_BaseMap", c.tex);

            // The MeshFilter starts empty: terrain mesh and collider appear only once SetLod runs
            // for this chunk.
            c.go.AddComponent<MeshFilter>();
            var mr = c.go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = c.mat;
            c.go.AddComponent<Surface>().kind = "trava";
            // Bounds are centred on the chunk with 10 m spare on each side (276 = 256 + 20) and
            // reach 14 m below the lowest and 26 m above the highest interior sample;
            // DrawInstanced culls and bounds the chunk's instances with them.
            c.bounds = new Bounds(new Vector3(d.cx * CS + 128, (d.minH + d.maxH) / 2 + 6, d.cz * CS + 128), new Vector3(276, d.maxH - d.minH + 40, 276));

            // Vodena ploha samo gdje teren ide ispod razine vode.
            if (d.minH < WaterH && HubDist(d.cx * CS + 128f, d.cz * CS + 128f) > 0f)
            {
                // A single 256 m square at WaterH in chunk-local space, added only when terrain
                // dips below water and the chunk centre lies outside the hub.
                var mesh = new Mesh { name = "voda" };
                mesh.SetVertices(new List<Vector3> { new Vector3(0, WaterH, 0), new Vector3(CS, WaterH, 0), new Vector3(CS, WaterH, CS), new Vector3(0, WaterH, CS) });
                mesh.SetTriangles(new[] { 0, 2, 1, 0, 3, 2 }, 0);
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
                var wgo = new GameObject("voda"); wgo.transform.SetParent(c.go.transform, false);
                wgo.AddComponent<MeshFilter>().sharedMesh = mesh;
                var wmr = wgo.AddComponent<MeshRenderer>();
                wmr.sharedMaterial = _water;
                wmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Listed in owned so Chunk.Destroy frees it together with the chunk.
                c.owned.Add(mesh);
            }

            BuildRoadMesh(c);

            c.trees = new Matrix4x4[d.trees.Length][];
            c.treeCount = new int[d.trees.Length];
            // Lists become fixed arrays plus per-kind counts, which DrawInstanced,
            // UpdateTreeColliders and TreesLoaded read.
            for (int k = 0; k < d.trees.Length; k++) { c.trees[k] = d.trees[k].ToArray(); c.treeCount[k] = c.trees[k].Length; }
            c.rocks = d.rocks.ToArray();
            c.rockCount = c.rocks.Length;
            c.rockSets = new Matrix4x4[3][];
            // Rocks are dealt round-robin into three sets: rock i goes to set i % 3 and is drawn
            // with _rockMesh[i % 3], so seven rocks split 3, 2, 2. rocks keeps the full list for
            // colliders and TryFindRock.
            for (int k = 0; k < 3; k++) c.rockSets[k] = d.rocks.Where((m, i) => i % 3 == k).ToArray();
            return c;
        }

        void MakeMaterials()
        {
            // _terrainBase is only a template that Integrate clones per chunk; it is white, nearly
            // matte and has no normal map, so the chunk texture alone sets the ground colour.
            _terrainBase = new Material(Mats.Get("osnova")) { name = "teren_osnova" };
            _terrainBase.SetColor("_BaseColor", Color.white);
            _terrainBase.SetFloat("_Smoothness", 0.06f);
            _terrainBase.SetTexture("_BumpMap", null);
            _water = new Material(Mats.Solid(new Color(0.03f, 0.08f, 0.11f), 0.94f, 0.15f, false)) { name = "voda" };
            _roadMat = Mats.Get("asfalt");
            _lineMat = Mats.Solid(new Color(0.85f, 0.85f, 0.8f), 0.4f, 0f, false);
            _bridgeMat = Mats.Get("beton");
        }

        void SetLod(Chunk c, int lod)
        {
            // Skipped when the chunk has no object or is already at that level; lod starts at −1,
            // so the first call always builds a mesh.
            if (c.go == null || c.lod == lod) return;
            c.lod = lod;
            // The previous terrain mesh is taken out of owned and destroyed before the new one is
            // made, so switching levels does not pile up meshes.
            if (c.mesh) { c.owned.Remove(c.mesh); Destroy(c.mesh); }
            // LOD 0 passes 1 to TerrainMesh and every other level passes 2.
            c.mesh = TerrainMesh(c.data, lod == 0 ? 1 : 2);
            c.owned.Add(c.mesh);
            c.go.GetComponent<MeshFilter>().sharedMesh = c.mesh;

            // Only LOD 0 has a collider; dropping to a coarser level destroys it, so physics and
            // IsReady exist only for full-detail chunks.
            if (lod == 0)
            {
                if (!c.col) c.col = c.go.AddComponent<MeshCollider>();
                c.col.sharedMesh = c.mesh;
            }
            else if (c.col) { Destroy(c.col); c.col = null; }
        }

        // ---------- Putevi ----------
        void BuildRoadMesh(Chunk c)
        {
            // Only segments whose midpoint lies in this chunk are listed, so a segment crossing a
            // border is meshed by one chunk and may reach into its neighbour.
            if (!_meshPieces.TryGetValue(Key(c.cx, c.cz), out var refs)) return;
            var origin = c.go.transform.position;

            // Three vertex and triangle buffers, for asphalt with UVs, paint lines, and bridge
            // boxes; each becomes one mesh at the end.
            var vL = new List<Vector3>(); var uL = new List<Vector2>(); var tL = new List<int>();
            var vLine = new List<Vector3>(); var tLine = new List<int>();
            var vB = new List<Vector3>(); var tB = new List<int>();

            GameObject Part(string name, List<Vector3> verts, List<int> tri, Material mat, List<Vector2> uvs, bool collide)
            {
                if (verts.Count == 0) return null;
                // Switches to 32-bit indices above 65000 vertices, because 16-bit indices cannot
                // address more than 65535.
                var mesh = new Mesh { name = name, indexFormat = verts.Count > 65000 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16 };
                mesh.SetVertices(verts);
                if (uvs != null) mesh.SetUVs(0, uvs);
                mesh.SetTriangles(tri, 0);
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
                var go = new GameObject(name);
                go.transform.SetParent(c.go.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Asphalt and bridges get a MeshCollider and surface kind "beton"; paint lines get
                // neither.
                if (collide)
                {
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    go.AddComponent<Surface>().kind = "beton";
                }
                c.owned.Add(mesh);
                return go;
            }

            void BoxQ(Vector3 center, Vector3 size, Vector3 fwd)
            {
                // side is fwd turned 90° in the ground plane while lift stays vertical, so on a
                // sloped segment the box is sheared along the grade instead of tilted; corners are
                // stored relative to the chunk origin.
                var side = new Vector3(fwd.z, 0f, -fwd.x) * size.x * .5f; var lift = Vector3.up * size.y * .5f; var along = fwd * size.z * .5f;
                Vector3[] q = { -side - lift - along, side - lift - along, side + lift - along, -side + lift - along, -side - lift + along, side - lift + along, side + lift + along, -side + lift + along };
                int s = vB.Count; foreach (var vtx in q) vB.Add(center - origin + vtx);
                // Twelve triangles, two per face, indexing the eight corners just added.
                foreach (int k in new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 }) tB.Add(s + k);
            }

            // Asfalt, isprekidana sredina, rubne linije i most za svaki dio puta u segmentu.
            foreach (var (ri, k) in refs)
            {
                var road = Roads[ri];
                // Side takes the neighbours i − 1 and i + 1 (clamped at the ends) and drops
                // height, giving a horizontal right-hand normal; segments meeting at a point share
                // it, so their quads join without gaps.
                Vector3 Side(int i)
                {
                    var p0 = road.pts[Mathf.Max(0, i - 1)];
                    var dir = road.pts[Mathf.Min(road.pts.Count - 1, i + 1)] - p0;
                    dir.y = 0f; dir.Normalize();
                    return new Vector3(dir.z, 0f, -dir.x);
                }
                var a = road.pts[k]; var b = road.pts[k + 1];
                var sa = Side(k); var sb = Side(k + 1);
                float hw = road.width * 0.5f;
                // The asphalt floats 0.1 m above the road height while Height pulls nearby terrain
                // to 0.12 m below it, leaving 0.22 m between them.
                const float lift = 0.1f;

                int v = vL.Count;
                vL.Add(a - sa * hw + Vector3.up * lift - origin);
                vL.Add(a + sa * hw + Vector3.up * lift - origin);
                vL.Add(b - sb * hw + Vector3.up * lift - origin);
                vL.Add(b + sb * hw + Vector3.up * lift - origin);
                float len = Vector3.Distance(a, b);
                // UVs repeat every 4 m across and along: a 10 m wide, 40 m long segment spans 2.5
                // by 10.
                uL.Add(new Vector2(0f, 0f)); uL.Add(new Vector2(road.width / 4f, 0f));
                uL.Add(new Vector2(0f, len / 4f)); uL.Add(new Vector2(road.width / 4f, len / 4f));
                tL.AddRange(new[] { v, v + 2, v + 1, v + 1, v + 2, v + 3 });

                var fwd = b - a;
                float fl = fwd.magnitude;
                // The 0.001 floor avoids dividing by zero for duplicate points; the dash loop then
                // does not run at all.
                fwd /= Mathf.Max(0.001f, fl);
                // A 4.5 m dash every 9 m, 0.16 m wide and 0.02 m above the asphalt; u2 stops the
                // last dash at the segment end, so a 40 m segment gets dashes starting at 0, 9,
                // 18, 27 and 36, the last one ending at 40.
                for (float u = 0f; u < fl; u += 9f)
                {
                    float u2 = Mathf.Min(fl, u + 4.5f);
                    var p0 = a + fwd * u + Vector3.up * (lift + 0.02f) - origin;
                    var p1 = a + fwd * u2 + Vector3.up * (lift + 0.02f) - origin;
                    var off = Vector3.Lerp(sa, sb, u / fl) * 0.08f;
                    int s = vLine.Count;
                    vLine.Add(p0 - off); vLine.Add(p0 + off); vLine.Add(p1 - off); vLine.Add(p1 + off);
                    tLine.AddRange(new[] { s, s + 2, s + 1, s + 1, s + 2, s + 3 });
                }

                if (!road.street)
                {
                    foreach (float side in new[] { -1f, 1f })
                    {
                        var e0 = a + sa * side * (hw - 0.45f) + Vector3.up * (lift + 0.02f) - origin;
                        var e1 = b + sb * side * (hw - 0.45f) + Vector3.up * (lift + 0.02f) - origin;
                        int s = vLine.Count;
                        vLine.Add(e0 - sa * 0.08f); vLine.Add(e0 + sa * 0.08f);
                        vLine.Add(e1 - sb * 0.08f); vLine.Add(e1 + sb * 0.08f);
                        tLine.AddRange(new[] { s, s + 2, s + 1, s + 1, s + 2, s + 3 });
                    }
                }

                // A segment is bridged if either end is flagged. The pier runs from −6 m up to the
                // midpoint, so mid.y = 2 gives an 8 m pier centred at y = −2; railings sit 0.15 m
                // beyond each edge and a 1 m deck hangs below the road.
                if (road.bridge[k] || road.bridge[k + 1])
                {
                    var mid = (a + b) * 0.5f;
                    float pier = mid.y - -6f;
                    BoxQ(new Vector3(mid.x, -6f + pier * 0.5f, mid.z), new Vector3(road.width * 0.6f, pier, 2.2f), fwd);
                    foreach (float side in new[] { -1f, 1f })
                        BoxQ(mid + Vector3.Lerp(sa, sb, 0.5f) * side * (hw + 0.15f) + Vector3.up * 0.65f, new Vector3(0.3f, 1.1f, fl + 0.4f), fwd);
                    BoxQ(mid - Vector3.up * 0.45f, new Vector3(road.width, 1f, fl + 0.2f), fwd);
                }
            }

            // Empty buffers create no object, so a chunk without bridges gets no bridge mesh.
            Part("put", vL, tL, _roadMat, uL, true);
            Part("linije", vLine, tLine, _lineMat, null, false);
            Part("most", vB, tB, _bridgeMat, null, true);
        }

        // ---------- Namještaj ----------
        /// <summary>Stavlja u red gradnju namještaja naselja koji leži u ovom segmentu.</summary>
        void QueueProps(Chunk c)
        {
            // A prop belongs to the chunk containing its position (Rect.Contains includes the low
            // edges and excludes the high ones), so it is queued by at most one chunk. Nothing is
            // built here; the actions wait in _buildQueue.
            if (c.go == null) return;
            var seg = new Rect(c.cx * CS, c.cz * CS, CS, CS);
            if (!_townIdx.TryGetValue(Key(c.cx, c.cz), out var list)) return;
            foreach (var t in list)
            {
                // cont and b are shared by every closure for this town in this chunk: the first
                // action to run creates the container and Builder, later ones reuse them.
                Transform cont = null; Builder b = null;
                foreach (var pr in t.props)
                {
                    if (!seg.Contains(new Vector2(pr.p.x, pr.p.z))) continue;
                    var town = t; var prop = pr;
                    _buildQueue.Enqueue(() =>
                    {
                        // The chunk may be unloaded before its action runs; Unity's null check on
                        // the destroyed object then skips the build.
                        if (c.go == null) return;
                        // The container's world position is (0, baseH, 0), so props given in world
                        // x and z land in place and their local y is measured from the town's base
                        // height.
                        if (cont == null) { cont = new GameObject("Naselje_" + town.name).transform; cont.SetParent(c.go.transform, false); cont.position = new Vector3(0, town.baseH, 0); b = new Builder(cont); }
                        BuildProp(c, town, prop, cont, b);
                    });
                }
            }
        }

        void BuildProp(Chunk c, Town t, Prop pr, Transform cont, Builder b)
        {
            string[] facade = { "cigla", "zid", "beton" };
            switch (pr.type)
            {
                case 0: // Zgrada
                    float hw = pr.size.x / 2, hd = pr.size.z / 2;
                    // Facade by style % 3. The dark 3 m box under the footprint runs from −3 m to
                    // 0 m local, filling any gap between the building and sloping ground.
                    b.Building(pr.p.x - hw, pr.p.z - hd, pr.p.x + hw, pr.p.z + hd, pr.size.y, facade[pr.style % 3], null, null, null, null, true);
                    b.Box(new Vector3(pr.p.x, -1.5f, pr.p.z), new Vector3(pr.size.x, 3f, pr.size.z), "beton_tamni", false, "beton");
                    MakeDoor(cont, t, pr);
                    break;
                case 1: // Kuća
                    House(cont, pr);
                    MakeDoor(cont, t, pr);
                    break;
                case 2: // Parkirano vozilo
                    // On mobile only the first four parked cars of a town (index 0 to 3) are
                    // built.
                    if (Settings.IsMobile && pr.index > 3) break;
                    var veh = Vehicles.Build(b, Vector3.zero, 0, "auto", -1, t.id * 1000 + pr.index + 1);
                    // Placed in world space after building, 2 cm above the base height. The
                    // Drivable index 100000 + id·100 + index stays distinct per town while a town
                    // has fewer than 100 cars, and GenProps caps them at 14.
                    veh.position = new Vector3(pr.p.x, t.baseH + 0.02f, pr.p.z);
                    veh.rotation = Quaternion.Euler(0, pr.rot, 0);
                    var dv = veh.GetComponent<Drivable>();
                    if (dv) dv.index = 100000 + t.id * 100 + pr.index;
                    break;
                case 3: // Ulična svjetiljka
                    {
                        // Lamp positions come from road midpoints, so their y is moved into the
                        // container's frame by subtracting baseH.
                        Vector3 lp = new Vector3(pr.p.x, pr.p.y - t.baseH, pr.p.z);
                        // GenProps gives every third lamp style 1, which gets LampPost except on
                        // mobile, where every lamp is the plain pole and box.
                        if (pr.style == 1 && !Settings.IsMobile)
                            b.LampPost(lp, 4.5f, false);
                        else
                        {
                            b.Cylinder(lp + Vector3.up * 2.5f, 0.08f, 5, "metal_tamni", false);
                            b.Box(lp + new Vector3(0, 4.85f, 0), new Vector3(0.35f, 0.08f, 0.35f), "svjetlo", false, "beton");
                        }
                        break;
                    }
                case 4: // Ulični znak s nazivom mjesta
                    {
                        // Znak stoji na terenu, ne na visini naselja.
                        float ground = Height(pr.p.x, pr.p.z) - t.baseH;
                        var sign = new GameObject("znak_" + pr.text).transform;
                        sign.SetParent(cont, false);
                        sign.localPosition = new Vector3(pr.p.x, ground, pr.p.z);
                        sign.localRotation = Quaternion.Euler(0, pr.rot, 0);
                        var s = new Builder(sign);
                        s.Box(new Vector3(-1.6f, 1.3f, 0), new Vector3(0.12f, 2.6f, 0.12f), "metal_tamni", true, "metal");
                        s.Box(new Vector3(1.6f, 1.3f, 0), new Vector3(0.12f, 2.6f, 0.12f), "metal_tamni", true, "metal");
                        s.Box(new Vector3(0, 2.3f, 0), new Vector3(3.8f, 0.9f, 0.08f), "beton", false, "beton").GetComponent<MeshRenderer>().sharedMaterial =
                            Mats.Solid(new Color(0.1f, 0.3f, 0.6f), 0.4f, 0f, false);
                        var tm = new GameObject("natpis_mjesta");
                        tm.transform.SetParent(sign, false);
                        tm.transform.localPosition = new Vector3(0, 2.3f, -0.06f);
                        var txt = tm.AddComponent<TextMesh>();
                        txt.text = pr.text; txt.anchor = TextAnchor.MiddleCenter; txt.fontSize = 64;
                        // Text shrinks only for long names: 2.6 / max(6, length) stays above the
                        // 0.06 cap until the name has more than 43 characters, and 50 characters
                        // give 0.052.
                        txt.characterSize = Mathf.Min(0.06f, 2.6f / Mathf.Max(6, pr.text.Length));
                        txt.color = Color.white;
                        break;
                    }
            }
        }

        static void MakeDoor(Transform cont, Town t, Prop pr)
        {
            // door stays −1 for props AssignDoors does not handle (cars, lamps, signs), so only
            // buildings and houses get an entrance.
            if (pr.door < 0) return;
            var kind = (PlaceKind)pr.door;
            // The id passed is a hash of the door position and town id, so it is the same every
            // time the prop is rebuilt; the last flag is false only for PlaceKind.Dom.
            EnterDoor.Create(cont, new Vector3(pr.doorPos.x, t.baseH, pr.doorPos.z), pr.doorYaw, kind, pr.doorName, (int)WNoise.Hash((int)pr.doorPos.x, (int)pr.doorPos.z, t.id), kind != PlaceKind.Dom);
        }

        /// <summary>
        /// Builds the house as one ProcMesh under its own object rotated by pr.rot, plus a
        /// BoxCollider over the walls only, so the roof has no collision.
        /// </summary>
        static void House(Transform cont, Prop pr)
        {
            var go = new GameObject("kuca");
            go.transform.SetParent(cont, false);
            go.transform.localPosition = new Vector3(pr.p.x, 0, pr.p.z);
            go.transform.localRotation = Quaternion.Euler(0, pr.rot, 0);

            var b = new ProcMesh();
            string[] walls = { "zid", "cigla", "zid", "beton" };
            var wall = Mats.Get(walls[pr.style % 4]);
            float W = pr.size.x, D = pr.size.z, H = 3f;

            // Temelj i zidovi
            b.Box(Mats.Get("beton_tamni"), new Vector3(0, -0.6f, 0), new Vector3(W + 0.3f, 1.6f, D + 0.3f));
            b.Box(wall, new Vector3(0, H / 2 + 0.2f, 0), new Vector3(W, H, D));

            // Krov
            var roofMat = Mats.Solid(pr.style % 2 == 0 ? new Color(0.45f, 0.14f, 0.09f) : new Color(0.25f, 0.22f, 0.22f), 0.3f);
            float rh = 1.8f;
            // Roof slabs tilt by atan2(rh, W/2) and span the slope length. For W = 8 the angle is
            // about 24.2° and the length √(1.8² + 4²) ≈ 4.39 m, lengthened by 0.5 m.
            float ang = Mathf.Atan2(rh, W / 2) * Mathf.Rad2Deg;
            float slopeLen = Mathf.Sqrt(rh * rh + W * W / 4);
            b.Box(roofMat, new Vector3(-W / 4, H + 0.2f + rh / 2, 0), new Vector3(slopeLen + 0.5f, 0.15f, D + 0.6f), Quaternion.Euler(0, 0, ang));
            b.Box(roofMat, new Vector3(W / 4, H + 0.2f + rh / 2, 0), new Vector3(slopeLen + 0.5f, 0.15f, D + 0.6f), Quaternion.Euler(0, 0, -ang));
            // Two gable fills, front and back, at two thirds of the width and of the roof height.
            b.Box(wall, new Vector3(0, H + 0.2f + rh * 0.33f, D / 2 - 0.05f), new Vector3(W * 0.66f, rh * 0.66f, 0.1f));
            b.Box(wall, new Vector3(0, H + 0.2f + rh * 0.33f, -D / 2 + 0.05f), new Vector3(W * 0.66f, rh * 0.66f, 0.1f));

            // Dimnjak i vrata
            b.Box(Mats.Get("cigla"), new Vector3(W * 0.25f, H + rh + 0.4f, D * 0.2f), new Vector3(0.5f, 1.4f, 0.5f));
            b.Box(Mats.Get("drvo"), new Vector3(0, 1.2f, D / 2 + 0.03f), new Vector3(1.0f, 2.0f, 0.06f));

            // Prozori sa svjetlom na nekima
            var lit = Mats.Solid(new Color(1, 0.78f, 0.42f), 0.6f, 0, true);
            var dark = Mats.Solid(new Color(0.05f, 0.06f, 0.08f), 0.9f, 0.2f);
            // Window n is lit when the two hash bits starting at bit n are both zero. The shift
            // moves one bit per window, so neighbouring windows share a bit, and about a quarter
            // are lit.
            uint hw = WNoise.Hash((int)pr.p.x, (int)pr.p.z, 9);
            int n = 0;
            foreach (var (p, s) in new[] {
                (new Vector3(-W * 0.3f, 1.8f, D / 2 + 0.03f), new Vector3(1f, 1f, 0.05f)),
                (new Vector3(W * 0.3f, 1.8f, D / 2 + 0.03f), new Vector3(1f, 1f, 0.05f)),
                (new Vector3(-W * 0.25f, 1.8f, -D / 2 - 0.03f), new Vector3(1, 1f, 0.05f)),
                (new Vector3(W * 0.25f, 1.8f, -D / 2 - 0.03f), new Vector3(1f, 1f, 0.05f)),
                (new Vector3(W / 2 + 0.03f, 1.8f, 0), new Vector3(0.05f, 1f, 1f)),
                (new Vector3(-W / 2 - 0.03f, 1.8f, 0), new Vector3(0.05f, 1, 1)),
            })
                b.Box(((hw >> n++) & 3) == 0 ? lit : dark, p, s);
            b.Build("kuca_mesh", go.transform);

            var col = go.AddComponent<BoxCollider>();
            col.center = new Vector3(0, H / 2 + 0.2f, 0);
            col.size = new Vector3(W, H + 0.4f, D);
            go.AddComponent<Surface>().kind = "beton";
        }

        // ---------- Šuma i kamenje ----------
        void BuildTreeMeshes()
        {
            // Instanced drawing needs materials with enableInstancing, so each shared material is
            // cloned through Inst.
            Material Inst(Material src) { var m = new Material(src); m.enableInstancing = true; return m; }
            var bark = Inst(Mats.Solid(new Color(0.22f, 0.16f, 0.11f), 0.15f));
            var deadWood = Inst(Mats.Solid(new Color(0.16f, 0.14f, 0.13f), 0.1f));
            var conifer = Inst(Mats.Solid(new Color(0.07f, 0.15f, 0.08f), 0.12f));
            var leaf = Inst(Mats.Solid(new Color(0.16f, 0.25f, 0.09f), 0.12f));
            var autumn = Inst(Mats.Solid(new Color(0.42f, 0.11f, 0.05f), 0.15f));

            // For each kind, slot 0 holds the detailed mesh and slot 1 a coarser one that
            // DrawInstanced uses farther out; _treeMats holds two materials per kind, picked by
            // submesh index.
            _treeMesh = new Mesh[4][];
            _treeMats = new Material[4][];

            // 0: bor
            var b1 = new ProcMesh();
            b1.Limb(bark, Vector3.zero, new Vector3(0, 3.2f, 0), 0.26f, 0.12f, 6);
            b1.Cone(conifer, new Vector3(0, 1.4f, 0), 2.3f, 3.6f, 10);
            b1.Cone(conifer, new Vector3(0, 3.0f, 0), 1.8f, 3.4f, 10);
            b1.Cone(conifer, new Vector3(0, 4.6f, 0), 1.2f, 3.2f, 9);
            var b1d = new ProcMesh();
            b1d.Cone(bark, new Vector3(0, -0.2f, 0), 0.3f, 2, 4);
            b1d.Cone(conifer, new Vector3(0, 1.3f, 0), 2.3f, 6.5f, 6);
            _treeMesh[0] = new[] { b1.BuildMesh("bor"), b1d.BuildMesh("bor_d") };
            _treeMats[0] = new[] { bark, conifer };

            // 1: listopadno
            var b2 = new ProcMesh();
            b2.Limb(bark, Vector3.zero, new Vector3(0.1f, 3.4f, 0), 0.32f, 0.18f, 6);
            b2.Limb(bark, new Vector3(0.05f, 2.4f, 0), new Vector3(1.1f, 3.6f, 0.3f), 0.12f, 0.06f, 5);
            b2.Ellipsoid(leaf, new Vector3(0, 4.6f, 0), new Vector3(2.2f, 1.7f, 2.2f), null, 10, 6);
            b2.Ellipsoid(leaf, new Vector3(1.1f, 4.0f, 0.5f), new Vector3(1.5f, 1.2f, 1.5f), null, 9, 6);
            b2.Ellipsoid(leaf, new Vector3(-0.9f, 4.2f, -0.6f), new Vector3(1.5f, 1.3f, 1.4f), null, 9, 6);
            b2.Ellipsoid(leaf, new Vector3(0.2f, 5.6f, -0.2f), new Vector3(1.3f, 1.0f, 1.3f), null, 9, 6);
            var b2d = new ProcMesh();
            b2d.Cone(bark, new Vector3(0, -0.2f, 0), 0.32f, 3.5f, 4);
            b2d.Ellipsoid(leaf, new Vector3(0, 4.5f, 0), new Vector3(2.6f, 2.1f, 2.6f), null, 6, 4);
            _treeMesh[1] = new[] { b2.BuildMesh("listopadno"), b2d.BuildMesh("listopadno_d") };
            _treeMats[1] = new[] { bark, leaf };

            // 2: golo stablo
            var b3 = new ProcMesh();
            b3.Limb(deadWood, Vector3.zero, new Vector3(0, 4.2f, 0.2f), 0.28f, 0.10f, 6);
            b3.Limb(deadWood, new Vector3(0, 2.2f, 0), new Vector3(1.4f, 3.6f, 0.2f), 0.10f, 0.03f, 5);
            b3.Limb(deadWood, new Vector3(0, 2.8f, 0.1f), new Vector3(-1.2f, 4.1f, -0.4f), 0.09f, 0.03f, 5);
            b3.Limb(deadWood, new Vector3(0, 3.5f, 0.15f), new Vector3(0.6f, 4.8f, -0.9f), 0.07f, 0.02f, 5);
            var b3d = new ProcMesh();
            b3d.Cone(deadWood, new Vector3(0, -0.2f, 0), 0.3f, 4.6f, 4);
            _treeMesh[2] = new[] { b3.BuildMesh("suho"), b3d.BuildMesh("suho_d") };
            _treeMats[2] = new[] { deadWood, deadWood };

            // 3: spaljeno narančasto
            var b4 = new ProcMesh();
            b4.Limb(deadWood, Vector3.zero, new Vector3(0, 3, 0), 0.28f, 0.15f, 6);
            b4.Ellipsoid(autumn, new Vector3(0, 4, 0), new Vector3(2, 1.5f, 2), null, 10, 6);
            b4.Ellipsoid(autumn, new Vector3(0.8f, 3.5f, 0.6f), new Vector3(1.3f, 1, 1.3f), null, 9, 6);
            b4.Ellipsoid(autumn, new Vector3(-0.7f, 3.7f, -0.5f), new Vector3(1.3f, 1.1f, 1.2f), null, 9, 6);
            var b4d = new ProcMesh();
            b4d.Cone(deadWood, new Vector3(0, -0.2f, 0), 0.3f, 3, 4);
            b4d.Ellipsoid(autumn, new Vector3(0, 4, 0), new Vector3(2.3f, 1.8f, 2.3f), null, 6, 4);
            _treeMesh[3] = new[] { b4.BuildMesh("crveno"), b4d.BuildMesh("crveno_d") };
            _treeMats[3] = new[] { deadWood, autumn };

            // Three rock variants, indexed 0 to 2 like Integrate's rockSets.
            _rockMesh = new[] { RockMesh.Get(0), RockMesh.Get(1), RockMesh.Get(2) };
            _rockMat = Inst(Mats.Get("kamen"));
        }

        /// <summary>Stabla i kamenje se crtaju izravno kroz GPU instancing —
        /// nema ni jednog objekta u sceni.</summary>
        void DrawInstanced(int px, int pz, bool inHub)
        {
            // Returns before drawing until BuildTreeMeshes has run and a camera exists, preferring
            // the player's camera over Camera.main. RenderMeshInstanced draws for the current
            // frame only, so instances show only while this keeps being called.
            if (_treeMesh == null) return;
            var cam = _player && _player.cam ? _player.cam : Camera.main;
            if (cam == null) return;
            GeometryUtility.CalculateFrustumPlanes(cam, _planes);
            // Ring within which detailed tree meshes are used: 1 on desktop (the 3×3 chunks around
            // the player), 0 on mobile (the player's chunk only).
            int nearR = Settings.IsMobile ? 0 : 1;

            foreach (var c in _chunks.Values)
            {
                if (c.go == null || c.trees == null) continue;
                // Chebyshev distance in chunks from the player's chunk; ring 0 is the player's own
                // chunk.
                int ring = Mathf.Max(Mathf.Abs(c.cx - px), Mathf.Abs(c.cz - pz));
                if (!GeometryUtility.TestPlanesAABB(_planes, c.bounds)) continue;

                int l = ring > nearR ? 1 : 0;
                for (int t = 0; t < c.trees.Length; t++)
                {
                    if (c.treeCount[t] == 0) continue;
                    var mesh = _treeMesh[t][l];
                    var mats = _treeMats[t];
                    for (int s = 0; s < mesh.subMeshCount; s++)
                    {
                        var rp = new RenderParams(mats[Mathf.Min(s, mats.Length - 1)]);
                        rp.worldBounds = c.bounds;
                        // Shadows only in the player's own chunk, outside the hub and with shadows
                        // enabled in Settings.
                        rp.shadowCastingMode = ring == 0 && !inHub && Settings.Shadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                        rp.receiveShadows = true;
                        Graphics.RenderMeshInstanced(rp, mesh, s, c.trees[t], c.treeCount[t]);
                    }
                }

                // Rocks are drawn only up to two chunks away and have no coarse variant.
                if (c.rockCount > 0 && ring <= 2 && c.rockSets != null)
                    for (int k = 0; k < 3; k++)
                    {
                        if (c.rockSets[k].Length == 0) continue;
                        var rp = new RenderParams(_rockMat);
                        rp.worldBounds = c.bounds;
                        rp.receiveShadows = true;
                        rp.shadowCastingMode = ring == 0 && !inHub && Settings.Shadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                        Graphics.RenderMeshInstanced(rp, _rockMesh[k], 0, c.rockSets[k], c.rockSets[k].Length);
                    }
            }
        }

        /// <summary>Kolizija stabala — mali skup kolidera premješta se na najbliža stabla.</summary>
        void UpdateTreeColliders(Vector3 pp)
        {
            // Countdown throttle: the whole collider pass, rocks included, runs at most every 0.25
            // s.
            _treeColT -= Time.deltaTime;
            if (_treeColT > 0f) return;
            _treeColT = 0.25f;

            // The pool of 160 capsules is made once, inactive; each spans 6 m up from the tree
            // base, and its radius is set per tree below.
            if (_treeCols.Count == 0)
            {
                var root = new GameObject("KolizijaStabala").transform;
                root.SetParent(transform, false);
                for (int i = 0; i < 160; i++)
                {
                    var go = new GameObject("stablo");
                    go.transform.SetParent(root, false);
                    var cc = go.AddComponent<CapsuleCollider>();
                    cc.radius = 0.3f; cc.height = 6; cc.center = Vector3.up * 3f;
                    go.AddComponent<Surface>().kind = "drvo";
                    go.SetActive(false);
                    _treeCols.Add(cc);
                }
            }

            _near.Clear();
            int cx = CI(pp.x), cz = CI(pp.z);
            for (int x = cx - 1; x <= cx + 1; x++)
                for (int z = cz - 1; z <= cz + 1; z++)
                {
                    if (!_chunks.TryGetValue(Key(x, z), out var c) || c.trees == null) continue;
                    for (int t = 0; t < c.trees.Length; t++)
                        for (int i = 0; i < c.treeCount[t]; i++)
                        {
                            var m = c.trees[t][i];
                            var p = new Vector3(m.m03, m.m13, m.m23);
                            float d = (p.x - pp.x) * (p.x - pp.x) + (p.z - pp.z) * (p.z - pp.z);
                            // Keeps trees within 45 m horizontally (squared, 2025) from the 3×3
                            // chunks around the player, with the uniform scale read from m11.
                            if (d < 45f * 45f) _near.Add((d, p, m.m11));
                        }
                }

            // Rock colliders follow on the same 0.25 s cadence.
            UpdateRockColliders(pp);

            // Nearest first, so when more than 160 trees are in range the farthest get no
            // collider; unused capsules are switched off.
            _near.Sort((a, b) => a.d.CompareTo(b.d));
            for (int i = 0; i < _treeCols.Count; i++)
            {
                var cc = _treeCols[i];
                if (i < _near.Count)
                {
                    cc.gameObject.SetActive(true);
                    cc.transform.position = _near[i].p;
                    cc.radius = 0.3f * _near[i].s;
                }
                else cc.gameObject.SetActive(false);
            }
        }

        /// <summary>Najbliži učitani kamen točki.</summary>
        public bool TryFindRock(Vector3 from, out Vector3 pos)
        {
            // Scans every loaded chunk by horizontal distance only and returns false with pos at
            // zero when none has rocks. The height returned is the rock's sunk origin.
            pos = Vector3.zero;
            float best = float.MaxValue;
            bool found = false;
            foreach (var c in _chunks.Values)
                if (c.rocks != null)
                    for (int i = 0; i < c.rockCount; i++)
                    {
                        var m = c.rocks[i];
                        float d = (m.m03 - from.x) * (m.m03 - from.x) + (m.m23 - from.z) * (m.m23 - from.z);
                        if (d < best) { best = d; pos = new Vector3(m.m03, m.m13, m.m23); found = true; }
                    }
            return found;
        }

        /// <summary>Kolizija kamenja — ista logika kao za stabla: 90 kolidera
        /// koji se premještaju uz igrača.</summary>
        void UpdateRockColliders(Vector3 pp)
        {
            // Pool of 90 boxes made once; this runs only from UpdateTreeColliders.
            if (_rockCols.Count == 0)
            {
                var root = new GameObject("KolizijaKamenja").transform;
                root.SetParent(transform, false);
                for (int i = 0; i < 90; i++)
                {
                    var go = new GameObject("stijena");
                    go.transform.SetParent(root, false);
                    go.AddComponent<Surface>().kind = "beton";
                    var cc = go.AddComponent<BoxCollider>();
                    go.SetActive(false);
                    _rockCols.Add(cc);
                }
            }

            _nearRocks.Clear();
            int cx = CI(pp.x), cz = CI(pp.z);
            for (int x = cx - 1; x <= cx + 1; x++)
                for (int z = cz - 1; z <= cz + 1; z++)
                {
                    if (!_chunks.TryGetValue(Key(x, z), out var c) || c.rocks == null) continue;
                    for (int i = 0; i < c.rockCount; i++)
                    {
                        var m = c.rocks[i];
                        float d = (m.m03 - pp.x) * (m.m03 - pp.x) + (m.m23 - pp.z) * (m.m23 - pp.z);
                        // Rocks within 50 m horizontally, from the 3×3 chunks around the player.
                        if (d < 50f * 50f) _nearRocks.Add((d, m));
                    }
                }
            _nearRocks.Sort((a, b) => a.d.CompareTo(b.d));

            for (int i = 0; i < _rockCols.Count; i++)
            {
                var cc = _rockCols[i];
                if (i < _nearRocks.Count)
                {
                    var m = _nearRocks[i].m;
                    // Reads the RockTRS layout back: column lengths give sx and sz, m11 is sy, and
                    // atan2(−m20, m00) = atan2(sin·sx, cos·sx) recovers the yaw.
                    float rx = new Vector2(m.m00, m.m20).magnitude;
                    float rz = new Vector2(m.m02, m.m22).magnitude;
                    float s = m.m11;
                    float yaw = Mathf.Atan2(-m.m20, m.m00) * Mathf.Rad2Deg;
                    cc.transform.SetPositionAndRotation(new Vector3(m.m03, m.m13, m.m23), Quaternion.Euler(0, yaw, 0));
                    // The box is 2·sx wide, 1.3·sy tall and 1.7·sz deep, with its centre raised
                    // 0.3·sy; it turns only about Y.
                    cc.size = new Vector3(2f * rx, 1.3f * s, 1.7f * rz);
                    cc.center = new Vector3(0, 0.3f * s, 0);
                    cc.gameObject.SetActive(true);
                }
                else cc.gameObject.SetActive(false);
            }
        }

        // ---------- Život ----------
        /// <summary>Naselje u kojem je igrač sad.</summary>
        public Town CurrentTown { get; private set; }

        /// <summary>
        /// Runs every 0.5 s. Each town moves through states in _live (absent, NavMesh baking, life
        /// spawned); the else-if chain advances a town by at most one step per tick.
        /// </summary>
        void UpdateTowns(Vector3 pp)
        {
            _townT -= Time.deltaTime;
            if (_townT > 0f) return;
            _townT = 0.5f;

            // Margin 1 is stricter than TownAt's default 1.15, so CurrentTown is set only within
            // the town radius itself.
            CurrentTown = TownAt(pp, 1f);
            if (CurrentTown != null && !GameState.Discovered.Contains(CurrentTown.name)) GameState.Discover(CurrentTown.name);

            // Život u naseljima blizu igrača.
            float reach = Settings.IsMobile ? 280f : 420f;
            foreach (var t in Towns)
            {
                float d = Vector2.Distance(t.c, new Vector2(pp.x, pp.z));
                // A town is wanted within 280 m on mobile or 420 m otherwise, plus half its
                // radius; it is removed only 250 m farther out, so standing near the threshold
                // does not rebuild it each tick.
                bool want = d < reach + t.R * 0.5f;
                _live.TryGetValue(t.id, out var lt);

                if (want && lt == null)
                {
                    // Čekaj da je podloga tamo izgrađena — onda se postavlja život
                    if (!_chunks.TryGetValue(Key(CI(t.c.x), CI(t.c.y)), out var c) || c.col == null || !c.props || _buildQueue.Count > 0) continue;
                    lt = new LiveTown { t = t, root = new GameObject("Zivot_" + t.name) };
                    lt.root.transform.SetParent(transform, false);

                    // NavMesh za pješake — okidači, vozila, likovi i životinje se ne računaju.
                    var s = NavMesh.GetSettingsByID(0);
                    // A 0.3 m voxel and 128-voxel tiles override the settings of agent type 0 for
                    // this bake.
                    s.overrideVoxelSize = true; s.voxelSize = .3f;
                    s.overrideTileSize = true; s.tileSize = 128;
                    // Bake volume: a 1.7R square around the centre, 60 m tall, from 20 m below to
                    // 40 m above the base height.
                    var bounds = new Bounds(new Vector3(t.c.x, t.baseH + 10f, t.c.y), new Vector3(t.R * 1.7f, 60f, t.R * 1.7f));
                    var src = new List<NavMeshBuildSource>();
                    NavMeshBuilder.CollectSources(bounds, -1, NavMeshCollectGeometry.PhysicsColliders, 0,
                        new List<NavMeshBuildMarkup>(), src);
                    // Sources without a component are kept; for the rest the parent lookups mean
                    // any collider anywhere under a vehicle, NPC, player or animal is dropped too.
                    src.RemoveAll(x => x.component != null && (
                        (x.component.GetComponent<Collider>() is Collider col && col.isTrigger)
                        || x.component.GetComponentInParent<Drivable>() != null
                        || x.component.GetComponentInParent<NpcBase>() != null
                        || x.component.GetComponentInParent<PlayerController>() != null
                        || x.component.GetComponentInParent<Animal>() != null));

                    lt.data = new NavMeshData(s.agentTypeID);
                    lt.inst = NavMesh.AddNavMeshData(lt.data);
                    // op is polled on later ticks, and life spawns only after it reports done.
                    lt.op = NavMeshBuilder.UpdateNavMeshDataAsync(lt.data, s, src, bounds);
                    _live[t.id] = lt;
                }
                else if (lt != null && !lt.spawned && lt.op != null && lt.op.isDone)
                {
                    // spawned is set first, so SpawnLife runs once per LiveTown.
                    lt.spawned = true;
                    SpawnLife(lt);
                }
                else if (lt != null && d > reach + t.R * 0.5f + 250f)
                {
                    // Removes the life objects and the NavMesh instance; coming back into range
                    // bakes again from the start.
                    lt.Destroy();
                    _live.Remove(t.id);
                }
            }
        }

        void SpawnLife(LiveTown lt)
        {
            var t = lt.t;
            // Up to 12 random tries in a ±r square at base height; a point counts only if the
            // NavMesh has a position within 6 m that is less than 3 m off the base height. Returns
            // null when every try fails, and callers then skip that spawn.
            Vector3? Spot(float r) // točka na navigacijskoj mreži, blizu visine naselja
            {
                for (int k = 0; k < 12; k++)
                {
                    var p = new Vector3(t.c.x + UnityEngine.Random.Range(-r, r), t.baseH, t.c.y + UnityEngine.Random.Range(-r, r));
                    if (NavMesh.SamplePosition(p, out var hit, 6f, NavMesh.AllAreas) && Mathf.Abs(hit.position.y - t.baseH) < 3f)
                        return hit.position;
                }
                return null;
            }

            bool mobile = Settings.IsMobile;
            // People on desktop and mobile: Grad 12 and 5, Varos 6 and 3, others 3 and 2. Animals
            // are 3 in a Grad and 2 elsewhere.
            int people = t.kind == TownKind.Grad ? (mobile ? 5 : 12) : t.kind == TownKind.Varos ? (mobile ? 3 : 6) : (mobile ? 2 : 3);
            int animals = t.kind == TownKind.Grad ? 3 : 2;

            for (int i = 0; i < people; i++)
            {
                var p = Spot(t.R * 0.6f);
                if (p == null) continue;
                // In a Grad the first two spawns are the Prodavac and Prodavacica kinds; if their
                // spot fails they are skipped like anyone else.
                var kind = i == 0 && t.kind == TownKind.Grad ? Pedestrian.Kind.Prodavac : i == 1 && t.kind == TownKind.Grad ? Pedestrian.Kind.Prodavacica : Pedestrian.Kind.Civil;
                Pedestrian.Create(lt.root.transform, p.Value, kind);
            }

            // Službenik koji nudi poslove
            var startP = Spot(t.R * 0.25f);
            if (startP != null)
            {
                string[] clerkNames = { "Hasan", "Emina", "Mujo", "Fata", "Suljo", "Zlata", "Edo", "Dženana" };
                // Picked by town id modulo the list, so each town always gets the same clerk.
                string name = clerkNames[t.id % clerkNames.Length];
                var town = t;
                var clerk = Clerk.Create(lt.root.transform, startP.Value, UnityEngine.Random.Range(0f, 360f), name + " · POSLOVI", "Pitaj za posao",
                     p =>  {
                        // Jobs.Talk gets the clerk name, a seed of id·13 + 5 and the town centre
                        // at base height.
                        Jobs.Talk(name, town.id * 13 + 5, new Vector3(town.c.x, town.baseH, town.c.y));
                    },
                    t.id % 2 == 1);
                clerk.marker = "!"; clerk.tagColor = new Color(1f, 0.85f, .25f);
            }

            // Mačke i psi
            string[] catNames = { "Mrki", "Bijela", "Šarena", "Lija", "Brko" };
            string[] dogNames = { "Lesi", "Rex", "Žuja", "Mrga" };
            // Even indices spawn cats and odd ones dogs, with names chosen by (id + i) modulo each
            // list.
            for (int i = 0; i < animals; i++)
            {
                var p = Spot(t.R * 0.7f);
                if (p == null) continue;
                if (i % 2 == 0) Animal.Spawn(lt.root.transform, Animal.Kind.Macka, p.Value, catNames[(t.id + i) % catNames.Length]);
                else Animal.Spawn(lt.root.transform, Animal.Kind.Pas, p.Value, dogNames[(t.id + i) % dogNames.Length]);
            }

            // Six birds scattered ±2 m around one spot near the centre, only when that spot was
            // found.
            if (t.kind == TownKind.Grad) // Golubovi na trgu
            {
                var p = Spot(t.R * .3f);
                if (p != null)
                    for (int i = 0; i < 6; i++)
                        Animal.Spawn(lt.root.transform, Animal.Kind.Golub, p.Value + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0.02f, UnityEngine.Random.Range(-2f, 2f)), "");
            }
        }
    }
}
