/*
 * Connects the world to presentation outside the chunks: fog, lighting and camera range follow the
 * player's distance from the hub, TownTravelPoint picks a road point near a town entrance, and the
 * map is rendered into pixel arrays on worker tasks. Finished pixels wait in _worldPx or _regionPx
 * under _mapLock until UpdateRegionMap turns them into textures on the calling thread. The world
 * map is rendered once from StartMapTextures; a 3072 m regional map is rendered again whenever the
 * player is 900 m from the last region centre, with _mapBusy allowing one regional job at a time.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
namespace DalriVan
{
    public partial class OpenWorld
    {
        // ---------- Atmosfera ----------
        void UpdateAtmosphere(Vector3 pp)
        {
            float hub = HubDist(pp.x, pp.z);
            float w = WNoise.Smooth(-20f, 350f, hub); // 0 u hubu, 1 u otvorenom svijetu
            // Fog scale moves from 1 toward fog/0.022 (0.003/0.022 ≈ 0.14 on desktop) and the far
            // clip grows from 300 m to 1000 m, or 650 m on mobile.
            float fog = Settings.IsMobile ? 0.0045f : 0.003f;
            Atmosphere.FogScale = Mathf.Lerp(1f, fog / 0.022f, w);
            Atmosphere.WorldLight = w;
            if (_player.cam) _player.cam.farClipPlane = Mathf.Lerp(300f, Settings.IsMobile ? 650f : 1000f, w);
        }

        /// <summary>Točka na putu malo ispred ulaza u naselje — za putovanje do njega.</summary>
        public Vector3 TownTravelPoint(Town t)
        {
            // Returns on the first road attached to the town's graph node (H + id): the third
            // point from the town's end, raised 0.2 m, or the nearest valid index on a short road.
            // A town with no roads falls back to its centre at base height.
            foreach (var e in _adj[HubExits.Length + t.id])
            {
                var road = Roads[e.road];
                bool atA = road.a == HubExits.Length + t.id;
                return road.pts[atA ? Mathf.Min(2, road.pts.Count - 1) : Mathf.Max(0, road.pts.Count - 3)] + Vector3.up * 0.2f;
            }
            return new Vector3(t.c.x, t.baseH, t.c.y);
        }

        // ---------- Mapa ----------
        void StartMapTextures()
        {
            // WorldRect is copied into a local before the task starts; the result is published
            // under _mapLock, and any exception is queued as text in _errors.
            int size = Settings.IsMobile ? 512 : 1024;
            var rect = WorldRect;
            Task.Run(() =>
            {
                try
                {
                    var px = RenderMap(rect, size, false);
                    lock (_mapLock) _worldPx = (px, size, rect);
                }
                catch (Exception e)
                {
                    _errors.Enqueue(e.ToString());
                }
            });
        }

        /// <summary>
        /// Moves finished pixels into textures while holding _mapLock, destroying the previous
        /// region texture first, and clears _mapBusy so a new region job can start.
        /// </summary>
        void UpdateRegionMap(Vector3 pp)
        {
            lock (_mapLock)
            {
                if (_worldPx.HasValue)
                {
                    // _worldPx is cleared after use, so the world texture is built once per
                    // render.
                    MapData.WorldTex = ToTex(_worldPx.Value.px, _worldPx.Value.size);
                    _worldPx = null;
                }
                if (_regionPx.HasValue)
                {
                    if (MapData.RegionTex) Destroy(MapData.RegionTex);
                    MapData.RegionTex = ToTex(_regionPx.Value.px, _regionPx.Value.size);
                    MapData.RegionRect = _regionPx.Value.rect;
                    _regionPx = null;
                    _mapBusy = false;
                }
            }

            var p = new Vector2(pp.x, pp.z);
            // _regionCenter starts at (99999, 99999), so the first call always starts a job; later
            // jobs start once the player is 900 m from the last centre, which is snapped to a
            // multiple of CS.
            if (_mapBusy || Vector2.Distance(p, _regionCenter) < 900f) return;
            _mapBusy = true;
            _regionCenter = new Vector2(Mathf.Round(pp.x / CS) * CS, Mathf.Round(pp.z / CS) * CS);
            const float span = 3072f;
            var rect = new Rect(_regionCenter.x - span / 2f, _regionCenter.y - span / 2f, span, span);
            int size = Settings.IsMobile ? 512 : 1024;
            Task.Run(() =>
            {
                try
                {
                    var px = RenderMap(rect, size, true);
                    lock (_mapLock) _regionPx = (px, size, rect);
                }
                catch (Exception e)
                {
                    _errors.Enqueue(e.ToString());
                    // A failed job clears _mapBusy so the next call can try again.
                    lock (_mapLock) _mapBusy = false;
                }
            });
        }

        static Texture2D ToTex(Color32[] px, int size)
        {
            // Mipmapped, clamped, and made non-readable by Apply(true, true).
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, anisoLevel = 4 };
            tex.SetPixels32(px);
            tex.Apply(true, true);
            return tex;
        }

        /// <summary>Crta kartu područja: teren sa sjenčanjem, naselja, zgrade (u detalju) i putevi.</summary>
        Color32[] RenderMap(Rect r, int size, bool detail)
        {
            var px = new Color32[size * size];
            // Metres per pixel: 24000 / 1024 ≈ 23.4 for the desktop world map, 3072 / 1024 = 3 for
            // a region.
            float mpp = r.width / size;
            // Index 0 corresponds to xMax and yMax, so pixel indices grow as x and z decrease.
            int ToI(float x) { return Mathf.FloorToInt((r.xMax - x) / mpp); }
            int ToJ(float z) { return Mathf.FloorToInt((r.yMax - z) / mpp); }
            // Writes are bounds-checked, so disks and footprints at the edge are clipped instead
            // of wrapping into other rows.
            void Dot(int i, int j, Color32 col) { if (i >= 0 && j >= 0 && i < size && j < size) px[j * size + i] = col; }
            void Disk(float x, float z, float rad, Color32 col)
            {
                // The radius is rounded up to whole pixels, so any positive radius covers at least
                // one pixel around the centre.
                int ci = ToI(x), cj = ToJ(z), rr = Mathf.CeilToInt(rad / mpp);
                for (int dj = -rr; dj <= rr; dj++)
                    for (int di = -rr; di <= rr; di++)
                        if (di * di + dj * dj <= rr * rr) Dot(ci + di, cj + dj, col);
            }

            var hgt = new float[size * size];
            for (int j = 0; j < size; j++)
                for (int i = 0; i < size; i++)
                {
                    float x = r.xMax - (i + 0.5f) * mpp, z = r.yMax - (j + 0.5f) * mpp;
                    // Heights are computed once into hgt so the colour pass can read neighbours;
                    // the hub is flat at 0.
                    hgt[j * size + i] = HubDist(x, z) <= 0f ? 0f : NaturalTowns(x, z);
                }

            for (int j = 0; j < size; j++)
                for (int i = 0; i < size; i++)
                {
                    float x = r.xMax - (i + 0.5f) * mpp, z = r.yMax - (j + 0.5f) * mpp;
                    float h = hgt[j * size + i];
                    float dx = hgt[j * size + Mathf.Min(i + 1, size - 1)] - h;
                    float dz = hgt[Mathf.Min(j + 1, size - 1) * size + i] - h;
                    // Hillshade from forward differences, clamped at the last column and row: (dx
                    // − dz)/mpp·0.9, limited to ±0.35, scales the colour by 0.65 to 1.35.
                    float shade = Mathf.Clamp((dx - dz) / mpp * 0.9f, -0.35f, 0.35f);

                    Color col;
                    if (h < WaterH)
                    {
                        // Water darkens over the first 30 m below WaterH.
                        float deep = Mathf.Clamp01((WaterH - h) / 30f);
                        col = Color.Lerp(new Color(0.28f, 0.45f, 0.58f), new Color(0.13f, 0.24f, 0.38f), deep);
                    }
                    else
                    {
                        float sc = Scorch(x, z);
                        float fo = Forest(x, z) * (1f - sc * 0.6f);
                        col = Color.Lerp(new Color(0.45f, 0.53f, 0.33f), new Color(0.52f, 0.33f, 0.24f), sc);
                        col = Color.Lerp(col, new Color(0.27f, 0.4f, 0.24f), fo * 0.8f);
                        // The shore band replaces the scorch and forest colour but still gets the
                        // shading.
                        if (h < WaterH + 1.6f) col = new Color(0.75f, 0.7f, 0.55f);
                        col = Color.Lerp(col, new Color(0.62f, 0.6f, 0.57f), WNoise.Smooth(170f, 260f, h));
                        col = Color.Lerp(col, new Color(0.95f, 0.96f, 0.98f), WNoise.Smooth(290f, 330f, h));
                        col *= 1f + shade;
                        // The hub is drawn flat grey, without shading.
                        if (HubDist(x, z) <= 0f) col = new Color(0.38f, 0.4f, 0.36f);
                    }
                    col.a = 1f;
                    px[j * size + i] = col;
                }

            foreach (var t in Towns)
            {
                // Towns whose bounding square misses the map rectangle are skipped; the disk
                // covers 0.85R.
                if (!r.Overlaps(new Rect(t.c.x - t.R, t.c.y - t.R, t.R * 2f, t.R * 2f))) continue;
                Disk(t.c.x, t.c.y, t.R * 0.85f, new Color32(150, 146, 140, 255));
                if (!detail) continue;
                foreach (var pr in t.props)
                {
                    // Only buildings (type 0) and houses (type 1) are drawn, as axis-aligned
                    // footprints with rotation ignored; with the mirrored axes the +size/2 edge
                    // gives the smaller index, so the loops run from i0 to i1.
                    if (pr.type > 1) continue;
                    int i0 = ToI(pr.p.x + pr.size.x / 2f), i1 = ToI(pr.p.x - pr.size.x / 2f);
                    int j0 = ToJ(pr.p.z + pr.size.z / 2f), j1 = ToJ(pr.p.z - pr.size.z / 2f);
                    for (int j = j0; j <= j1; j++)
                        for (int i = i0; i <= i1; i++)
                            Dot(i, j, pr.type == 1 ? new Color32(150, 80, 60, 255) : new Color32(96, 98, 104, 255));
                }
            }

            foreach (var road in Roads)
            {
                // On a region map roads are at least 1.5 pixels wide; on the world map at least
                // 1.2 pixels for streets and 2.2 for other roads.
                float w = detail ? Mathf.Max(road.width, mpp * 1.5f) : Mathf.Max(road.width, mpp * (road.street ? 1.2f : 2.2f));
                var col = road.street ? new Color32(235, 235, 230, 255) : new Color32(250, 215, 120, 255);
                for (int k = 0; k + 1 < road.pts.Count; k++)
                {
                    var a = road.pts[k]; var b = road.pts[k + 1];
                    // Segments whose bounding box, padded by 20 m, misses the rectangle are
                    // skipped.
                    if (!r.Overlaps(new Rect(Mathf.Min(a.x, b.x) - 20f, Mathf.Min(a.z, b.z) - 20f, Mathf.Abs(a.x - b.x) + 40f, Mathf.Abs(a.z - b.z) + 40f))) continue;
                    float len = Vector3.Distance(a, b);
                    // Disks are stamped every half pixel along the segment so the line has no
                    // gaps; steps is at least 1, so both ends are always drawn.
                    int steps = Mathf.Max(1, Mathf.CeilToInt(len / (mpp * 0.5f)));
                    for (int s = 0; s <= steps; s++)
                    {
                        var q = Vector3.Lerp(a, b, s / (float)steps);
                        Disk(q.x, q.z, w * 0.5f, col);
                    }
                }
            }
            return px;
        }
    }
}
