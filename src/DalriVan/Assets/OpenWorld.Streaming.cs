/*
 * Streams the open world around the player in square chunks. Each frame, Update starts background
 * tasks to compute missing chunks within _radius, tracking keys in flight in _pending. It then
 * integrates at most two finished results from the _ready queue on the main thread, sets the level
 * of detail by ring distance, queues props once per chunk, and destroys chunks more than one ring
 * beyond _radius. Background tasks only write to the _ready and _errors queues; every other
 * collection is touched only from Update. TerrainMesh turns a chunk's height samples into a mesh,
 * and FastTravel moves the player after building the terrain at the target.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
namespace DalriVan
{
    public partial class OpenWorld
    {
        /// <summary>Udaljenost od huba: ≤ 0 unutra, inače metri od ruba <see cref="HubRect"/>.</summary>
        public static float HubDist(float x, float z)
        {
            // For (110, 50) with a hub spanning 0..100 on both axes, dx = 10 and dz = -50, giving
            // 10 m outside. For (10, 50), max(-10, -50) = -10: ten metres inside from the nearest
            // edge.
            float dx = Mathf.Max(HubRect.xMin - x, x - HubRect.xMax);
            float dz = Mathf.Max(HubRect.yMin - z, z - HubRect.yMax);
            if (dx <= 0f && dz <= 0f) return Mathf.Max(dx, dz);
            dx = Mathf.Max(dx, 0f); dz = Mathf.Max(dz, 0f);
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        // ---------- Učitavanje oko igrača ----------
        void Update()
        {
            // The player is looked up lazily until the game controller has one.
            if (!_player) { _player = GameController.I ? GameController.I.player : null; if (!_player) return; }
            while (_errors.TryDequeue(out var err)) Debug.LogError("[PB] Otvoreni svijet: " + err);

            // unutra (zgrada, laboratorija) svijet ostaje oko vrata
            var pp = Interior.Inside ? Interior.ReturnPos : _player.transform.position;
            int px = CI(pp.x), pz = CI(pp.z);

            // segmenti u krugu se računaju u pozadini
            for (int x = px - _radius; x <= px + _radius; x++)
                for (int z = pz - _radius; z <= pz + _radius; z++)
                {
                    long k = Key(x, z);
                    // _pending.Add returns false for a chunk already being computed, so each chunk
                    // has at most one task running.
                    if (!InWorld(x, z) || _chunks.ContainsKey(k) || !_pending.Add(k)) continue;
                    // A for loop shares one variable across iterations, so the task needs its own
                    // copy of the coordinates.
                    int cx = x, cz = z;
                    Task.Run(() =>
                    {
                        try { _ready.Enqueue(Compute(cx, cz)); }
                        catch (Exception e) { _errors.Enqueue(e.ToString()); _ready.Enqueue(new ChunkData { cx = cx, cz = cz }); }
                    });
                }

            // najviše dva gotova segmenta po sličici; zakašnjeli daleki se odbacuju
            for (int n = 0; n < 2 && _ready.TryDequeue(out var d);)
            {
                long k = Key(d.cx, d.cz);
                _pending.Remove(k);
                // Results for chunks already built, or now beyond _radius, are dropped without
                // counting toward the two per frame; with the key out of _pending, they are
                // computed again if the player returns.
                if (_chunks.ContainsKey(k) || Mathf.Max(Mathf.Abs(d.cx - px), Mathf.Abs(d.cz - pz)) > _radius) continue;
                Integrate(d);
                n++;
            }

            // puna rezolucija i kolizija u 3x3 oko igrača, dalje pola; daleki segmenti se brišu
            var far = new List<long>();
            foreach (var kv in _chunks)
            {
                var c = kv.Value;
                int ring = Mathf.Max(Mathf.Abs(c.cx - px), Mathf.Abs(c.cz - pz));
                // Chunks are unloaded only beyond _radius + 1, one ring past where they load, so
                // chunks at the edge do not load and unload as the player moves back and forth.
                if (ring > _radius + 1) { far.Add(kv.Key); continue; }
                SetLod(c, ring <= 1 ? 0 : 1);
                if (!c.props) { c.props = true; QueueProps(c); }
            }
            // Removal waits until after the loop because a dictionary cannot change while it is
            // being enumerated.
            foreach (var k in far) { _chunks[k].Destroy(); _chunks.Remove(k); }

            // Runs at most four queued build actions per frame.
            for (int n = 0; n < 4 && _buildQueue.Count > 0; n++) _buildQueue.Dequeue()();

            DrawInstanced(px, pz, HubDist(pp.x, pp.z) <= 0f);
            UpdateTreeColliders(pp); // pokreće i kolidere kamenja
            UpdateTowns(pp);
            UpdateAtmosphere(pp);
            UpdateRegionMap(pp);

            // rub svijeta
            _edgeMsgT -= Time.deltaTime;
            // While the player is outside the world, the warning repeats every 6 seconds at most.
            if (!WorldRect.Contains(new Vector2(pp.x, pp.z)) && _edgeMsgT <= 0f)
            {
                _edgeMsgT = 6f;
                GameState.Say("Kraj svijeta — dalje je samo otvoreno more. Vrati se.");
            }
        }

        /// <summary>Mreža terena segmenta (lokalno); step 1 = ćelije od 4 m, 2 = od 8 m. Bez rupe za hub.</summary>
        Mesh TerrainMesh(ChunkData d, int step)
        {
            // The height array has one extra sample on each side (rows of N+3), so index k starts
            // at 1 and normals can read neighbours at chunk edges.
            const int V = N + 3;
            int n = N / step + 1;
            float cell = CS / N, q = cell * step, ox = d.cx * CS, oz = d.cz * CS;
            var verts = new List<Vector3>(n * n);
            var norms = new List<Vector3>(n * n);
            var uvs = new List<Vector2>(n * n);
            var tris = new List<int>();
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    int k = (1 + j * step) * V + 1 + i * step;
                    verts.Add(new Vector3(i * q, d.h[k], j * q));
                    // The normal comes from a central difference of the immediate neighbours and
                    // uses cell, not q, so it stays correct at half resolution.
                    norms.Add(new Vector3(d.h[k - 1] - d.h[k + 1], 2f * cell, d.h[k - V] - d.h[k + V]).normalized); // iz susjeda, i na rubu
                    uvs.Add(new Vector2(i / (float)(n - 1), j / (float)(n - 1)));
                }
            for (int j = 0; j < n - 1; j++)
                for (int i = 0; i < n - 1; i++)
                {
                    // u rupi je hubov vlastiti nivo
                    float x0 = ox + i * q, z0 = oz + j * q;
                    // Only cells lying entirely inside HubHole are left out; cells the hole only
                    // partly covers keep their triangles.
                    if (x0 >= HubHole.xMin && x0 + q <= HubHole.xMax && z0 >= HubHole.yMin && z0 + q <= HubHole.yMax) continue;
                    int a = j * n + i;
                    // Two triangles per cell, wound so they face up in Unity's clockwise
                    // front-face order.
                    tris.Add(a); tris.Add(a + n + 1); tris.Add(a + 1);
                    tris.Add(a); tris.Add(a + n); tris.Add(a + n + 1);
                }
            var m = new Mesh { name = "teren" };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Brzo putovanje: izlazi iz auta, gradi teren i stavlja igrača na tlo.</summary>
        public bool FastTravel(Vector3 pos, string name)
        {
            var p = GameController.I ? GameController.I.player : null;
            if (p == null || p.dead) { GameState.Say("Brzo putovanje sada nije moguće."); return false; }
            if (Interior.Inside) { GameState.Say("Brzo putovanje radi samo napolju — prvo izađi."); return false; }
            if (p.driving) p.driving.Exit();

            Prewarm(pos);
            float y = Height(pos.x, pos.z);
            // Casts down 60 m from 2 m above the higher of the terrain and the requested height,
            // ignoring triggers, so the player lands on roofs or props instead of inside them.
            if (Physics.Raycast(new Vector3(pos.x, Mathf.Max(y, pos.y) + 2f, pos.z), Vector3.down, out var hit, 60f, ~0, QueryTriggerInteraction.Ignore))
                y = hit.point.y;
            // An enabled CharacterController would override a direct position change, so it is
            // turned off during the move.
            p.cc.enabled = false;
            p.transform.position = new Vector3(pos.x, y + 0.1f, pos.z);
            p.velocity = Vector3.zero;
            p.cc.enabled = true;
            GameState.Say("Brzo putovanje: " + name);
            return true;
        }
    }
}
