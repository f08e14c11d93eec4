/*
 * Builds the data behind the full map, the minimap and objective markers. It converts world XZ
 * positions to map UV and back, places map texture layers, and finds the current target point from
 * jobs, quests or a fixed fallback. It also routes a path to that target over open-world roads and
 * draws the marker sprites and the hub snapshot texture in code. A set of static fields carries
 * the waypoint, route and textures between calls, so the Route list and the textures are only
 * filled after UpdateRoute and Build (or OpenWorld) have run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVan
{
    /// <summary>
    /// Велика карта игре и збирне функције за менија и HUD-ове — оно што показује мапа,
    /// миник-мапа и услови мисија/осталих циљева. Све се црта кодом (без додатних текстура).
    /// </summary>
    public static class MapData
    {
        /// <summary>
        /// Fixed hub bounds in world XZ, with x in x/xMax and world z in y/yMax, as throughout this
        /// class; World falls back to this when there is no OpenWorld instance.
        /// </summary>
        public static readonly Rect Hub = OpenWorld.HubRect;
        /// <summary>
        /// Route points from the last UpdateRoute call: start, any road points, then the target. It
        /// is cleared and left empty when there is no target.
        /// </summary>
        public static readonly List<Vector3> Route = new List<Vector3>();

        /// <summary>
        /// Named hub and world areas as XZ rectangles. Some rectangles overlap or nest, which is
        /// why LocationName picks the smallest one containing the point.
        /// </summary>
        public static readonly (string name, Rect r)[] Areas =
        {
            ("Dvorište",            new Rect(-26f, -20f, 52f, 40f)),
            ("Stara Hala",          new Rect(-12f, 22f, 24f, 16f)),
            ("Garaža sektora B",    new Rect(14f, -6f, 12f, 12f)),
            ("Skladište SKL-3",     new Rect(-24f, -24f, 18f, 14f)),
            ("Kotlovnica",          new Rect(-30f, -2f, 8f, 12f)),
            ("Stambena zgrada",     new Rect(8f, -30f, 14f, 12f)),
            ("Sjeverna kapija",     new Rect(-3.5f, -45f, 7f, 26f)),
            ("Centralni grad",      new Rect(-70f, -176f, 140f, 130f)),
            ("Industrijska zona",   new Rect(42f, -40f, 100f, 100f)),
            ("Šuma",                new Rect(-140f, -60f, 94f, 144f)),
            ("Fabrika „Bašta“",     new Rect(80f, -20f, 45f, 35f)),
            ("Neprijateljski kamp", new Rect(52f, 28f, 28f, 30f)),
            ("Metro stanica M7",    new Rect(-8f, -176f, 16f, 10f)),
            ("Skrivena pećina",     new Rect(-135f, -40f, 14f, 10f)),
        };

        public static Rect World => OpenWorld.I != null ? OpenWorld.WorldRect : Hub;

        public static readonly Color RouteWaypoint = new Color(0.72f, 0.35f, 1f); // виолетска
        public static readonly Color RouteObjective = new Color(1f, 0.82f, 0.15f); // жута
        public static readonly Color Friend = new Color(0.3f, 0.65f, 1f);    // пријатељи
        public static readonly Color EnemyC = new Color(1f, 0.22f, 0.18f);   // црвена — непријатељ

        // Област је позната ако је међу прве две, ако је истражена или ако су укључене све три антене.
        public static bool Known(string area, int index) =>
            index < 2 || GameState.Discovered.Contains(area)
            || (GameState.Flag("antena_1") && GameState.Flag("antena_2") && GameState.Flag("antena_3"));

        /// <summary>
        /// The axes are mirrored, so u grows as x falls and v grows as z falls. With a world
        /// spanning x from -100 to 100, p.x = 50 gives u = (100 - 50) / 200 = 0.25. FromUv is the
        /// exact inverse, with y set to 0.
        /// </summary>
        public static Vector2 ToUv(Vector3 p) =>
            new Vector2((World.xMax - p.x) / World.width, (World.yMax - p.z) / World.height);
        public static Vector3 FromUv(Vector2 uv) =>
            new Vector3(World.xMax - uv.x * World.width, 0, World.yMax - uv.y * World.height);

        public static Texture2D Snapshot;
        public static Texture2D WorldTex;   // цела земља
        public static Texture2D RegionTex;
        public static Rect RegionRect;
        public static bool Building;
        public static bool HasWaypoint;
        public static Vector3 Waypoint;
        public static bool RouteToWaypoint;
        static float _routeT;

        /// <summary>
        /// Stretches a RawImage over the part of the map covered by world rect r. Because of the
        /// mirroring in ToUv, the rect's max corner gives the lower anchor and its min corner the
        /// upper one. A null texture just hides the image.
        /// </summary>
        public static void PlaceLayer(RawImage img, Texture tex, Rect r)
        {
            img.texture = tex;
            img.enabled = tex != null;
            if (tex == null) return;

            var rt = img.rectTransform;
            rt.anchorMin = ToUv(new Vector3(r.xMax, 0, r.yMax));
            rt.anchorMax = ToUv(new Vector3(r.xMin, 0, r.yMin));
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Creates a full-stretch RawImage under content. It ignores raycasts and stays hidden
        /// until PlaceLayer or UpdateLayers gives it a texture.
        /// </summary>
        public static RawImage Layer(Transform content, string name)
        {
            var img = UiKit.Rect(content, name, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero)
                .gameObject.AddComponent<RawImage>();
            img.raycastTarget = false;
            img.enabled = false;
            return img;
        }

        public static void UpdateLayers(RawImage world, RawImage region, RawImage hub)
        {
            // Without a world texture, the layer shows a flat tint, the same colour Build uses as
            // the hub background.
            if (world) { world.texture = WorldTex;
                world.color = WorldTex ? Color.white : new Color(0.30f, 0.36f, 0.26f); }
            if (region) PlaceLayer(region, RegionTex, RegionRect);
            if (hub) PlaceLayer(hub, Snapshot, Hub);
        }

        /// <summary>
        /// Any NPC counts as a friend unless it is an Enemy, Pedestrian or Bodyguard; a destroyed
        /// or null NPC is not.
        /// </summary>
        public static bool IsFriend(NpcBase n) => n && !(n is Enemy) && !(n is Pedestrian) && !(n is Bodyguard);

        /// <summary>
        /// Map heading in degrees, with 0 facing world -z. For example, dir (0,0,-1) gives 0 and
        /// dir (1,0,0) gives 90.
        /// </summary>
        public static float MapAngle(Vector3 dir) => Mathf.Atan2(dir.x, -dir.z) * Mathf.Rad2Deg;

        /// <summary>
        /// Checks sources in priority order and returns on the first hit: the active job target,
        /// then the current objective of each active quest in ObjOrder order, then the Mirza NPC
        /// while glavna_1 is only available. With no player, it returns false before checking
        /// anything.
        /// </summary>
        public static bool ObjectivePosition(out Vector3 pos, out string label)
        {
            pos = Vector3.zero; label = "";
            var p = GameController.I ? GameController.I.player : null;
            if (p == null) return false;

            if (Jobs.Active != null) { pos = Jobs.Target; label = Jobs.Active.label; return true; }

            foreach (var id in QuestDB.ObjOrder)
            {
                if (GameState.GetQuest(id) != QuestState.Aktivna) continue;
                int i = GameState.CurrentObjective(id); if (i < 0) continue;
                var o = QuestDB.Quests[id].objectives[i];
                if (!Resolve(o, p.transform.position, out pos)) continue;
                label = o.text; return true;
            }

            if (GameState.GetQuest("glavna_1") == QuestState.Dostupna && Object.FindAnyObjectByType<NpcMirza>() is NpcMirza m)
            { pos = m.transform.position; label = "Pronađi Mirzu"; return true; }
            return false;
        }

        /// <summary>
        /// Tries strategies from most to least specific. For an item objective it first asks Guide,
        /// then uses the nearest active Pickup with that item id. Otherwise it matches the
        /// objective's flag against known places and scene objects.
        /// </summary>
        static bool Resolve(Objective o, Vector3 from, out Vector3 pos)
        {
            pos = Vector3.zero;
            if (!string.IsNullOrEmpty(o.item) && Guide.Next(o, from, out pos, out _)) return true;

            if (!string.IsNullOrEmpty(o.item))
                if (Interactable.All.OfType<Pickup>()
                        .Where(x => x && x.itemId == o.item && x.gameObject.activeInHierarchy)
                        .OrderBy(x => (x.transform.position - from).sqrMagnitude)
                        .FirstOrDefault() is Pickup k)
                { pos = k.transform.position; return true; }

            // The flag wins over doneFlag, and a null doneFlag becomes "" so the check below ends
            // the search.
            string key = string.IsNullOrEmpty(o.flag) ? (o.doneFlag ?? "") : o.flag;
            if (key == "") return false;

            if (key.StartsWith("lab_") || key == "poglavlje_3")
            { if (Lab.Active) return Lab.Target(key, out pos); pos = new Vector3(0, 0, -172); return true; }

            if (key.Contains("razgovor") || key.Contains("predan"))
                if (Object.FindAnyObjectByType<NpcMirza>() is NpcMirza mir) { pos = mir.transform.position; return true; }

            if (key.Contains("kapija"))
                if (Interactable.All.OfType<Door>().FirstOrDefault(x => x && x.uid.Contains("kapija")) is Door gat)
                { pos = gat.transform.position; return true; }

            if (Object.FindObjectsByType<TriggerZone>().FirstOrDefault(t => t.flag == key) is TriggerZone tr)
            { pos = tr.transform.position; return true; }

            // Loose match in both directions, so a key such as "x_otvoren" still finds a Usable
            // whose uid is "x".
            if (Interactable.All.OfType<Usable>().FirstOrDefault(u => u && (u.uid == key || key.Contains(u.uid) || u.uid.Contains(key.Replace("_otvoren", "")))) is Usable us)
            { pos = us.transform.position; return true; }

            if (key == "u_gradu") { pos = new Vector3(0, 0, -80); return true; }
            return false;
        }

        static Sprite _circle, _ring, _dot, _arrow, _star, _diamond;

        /// <summary>
        /// Each sprite is built once on first access and cached; the null check also rebuilds it if
        /// Unity has destroyed the sprite. Circle is fully opaque up to radius 0.98 and fades to
        /// zero at the edge.
        /// </summary>
        public static Sprite Circle => _circle ? _circle
            : (_circle = MakeSprite(128, (x, y, r) => r < 0.98f ? 1f : Mathf.Clamp01((1f - r) * 50f)));

        /// <summary>
        /// A thin ring peaking at radius 0.94 that fades to zero within about 0.033 on either side.
        /// </summary>
        public static Sprite Ring => _ring ? _ring
            : (_ring = MakeSprite(128, (x, y, r) => Mathf.Clamp01(1f - Mathf.Abs(r - 0.94f) * 30f)));

        /// <summary>
        /// A soft dot: alpha (1 - r) * 6 is full up to r ≈ 0.83 and fades to zero at r = 1.
        /// </summary>
        public static Sprite Dot => _dot ? _dot
            : (_dot = MakeSprite(32, (x, y, r) => Mathf.Clamp01((1f - r) * 6f)));

        public static Sprite Arrow => _arrow ? _arrow
            : (_arrow = MakeSprite(64, (x, y, r) =>
            {
                // Arrow pointing toward +y: the tip triangle, minus a notch cut from its base
                // corners up to (0, -0.38), leaves a chevron-style head.
                bool tip = InTri(x, y, 0f, 0.95f, -0.72f, -0.8f, 0.72f, -0.8f);
                bool notch = InTri(x, y, -0.72f, -0.8f, 0f, -0.38f, 0.72f, -0.8f);
                return tip && !notch ? 1f : 0f;
            }));

        /// <summary>
        /// Sign test on three edge cross products. The point is inside when none of them have
        /// opposite signs, so points on an edge count as inside.
        /// </summary>
        static bool InTri(float px, float py, float ax,float ay, float bx, float by, float cx, float cy)
        {
            float d1 = (px - bx) * (ay - by) - (ax - bx) * (py - by), d2 = (px - cx) * (by - cy) - (bx - cx) * (py - cy), d3 = (px - ax) * (cy - ay) - (cx - ax) * (py - ay);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0; return !(neg && pos);
        }

        public static Sprite Star => _star ? _star
            : (_star = MakeSprite(64, (x, y, r) =>
            {
                float a = Mathf.Atan2(y, x);
                // k peaks at the top (angle π/2) and repeats five times around, so the outline
                // swings between radius 0.45 and 0.98 and forms a five-pointed star.
                float k = Mathf.Cos(5f * (a - Mathf.PI / 2)) * 0.5f + 0.5f;
                return Mathf.Clamp01((Mathf.Lerp(0.45f, 0.98f, k) - r) * 30f);
            }));

        public static Sprite Diamond => _diamond ? _diamond
            : (_diamond = MakeSprite(48, (x, y, r) => Mathf.Clamp01((0.95f - Mathf.Abs(x) - Mathf.Abs(y)) * 25f)));

        /// <summary>
        /// Renders a white square texture whose alpha comes from the callback. The callback gets
        /// pixel-centre coordinates in [-1, 1] and their distance from the centre. For size 32,
        /// column 0 maps to x = 0.5 / 32 * 2 - 1 = -0.96875.
        /// </summary>
        static Sprite MakeSprite(int size, System.Func<float, float, float, float> alpha)
        {
            var texture2D = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color32[size * size];
            for (int row = 0; row < size; row++)
                for (int col = 0; col < size; col++)
                {
                    float x = (col + 0.5f) / size * 2f - 1f;
                    float y = (row + 0.5f) / size * 2f - 1f;
                    float a = alpha(x, y, Mathf.Sqrt(x * x + y * y));
                    pixels[row * size + col] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(a) * 255f));
                }
            texture2D.SetPixels32(pixels);
            texture2D.Apply();
            texture2D.filterMode = FilterMode.Bilinear;
            texture2D.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(texture2D, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A centred square Image of size × size under parent that ignores raycasts.
        /// </summary>
        public static UnityEngine.UI.Image Icon(Transform parent, Sprite s, Color c, float size, string name = "ikona")
        {
            var img = UiKit.Rect(parent, name, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(-size / 2, -size / 2), new Vector2(size / 2, size / 2)).gameObject.AddComponent<UnityEngine.UI.Image>();
            img.sprite = s; img.color = c; img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Draws a line from a to b as a rotated rectangle centred at their midpoint. The extra 0.6
        /// × width of length makes neighbouring segments overlap at their joints.
        /// </summary>
        public static void Segment(RectTransform seg, Vector2 a, Vector2 b, float width)
        {
            var d = b - a;
            seg.anchorMin = seg.anchorMax = Vector2.one * 0.5f;
            seg.pivot = Vector2.one * 0.5f;
            seg.sizeDelta = new Vector2(d.magnitude + width * 0.6f, width);
            seg.anchoredPosition = (a + b) / 2;
            seg.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        }

        // Ime mjesta: u zgradi njeno ime; inače najmanje imenovano područje huba koje sadrži tačku, inače ime iz otvorenog svijeta.
        public static string LocationName(Vector3 p) => Interior.Inside ? Interior.Name :
            Areas.Where(a => a.r.Contains(new Vector2(p.x, p.z))).OrderBy(a => a.r.width * a.r.height).Select(a => a.name).FirstOrDefault()
            ?? (OpenWorld.I != null ? OpenWorld.I.LocationName(p) : "Divljina");

        // Ruta do markera, inače do cilja; preračunava se svakih pola sekunde ili odmah kad se traži.
        public static void UpdateRoute(Vector3 from, bool force)
        {
            // Uses unscaled time, so the half-second throttle still runs while the game is paused.
            // Passing force skips it.
            if (!force && Time.unscaledTime < _routeT) return;
            _routeT = Time.unscaledTime + 0.5f;
            Route.Clear();
            RouteToWaypoint = HasWaypoint;
            Vector3 to = Waypoint;
            // A placed waypoint takes priority over the objective; with neither, Route stays
            // empty.
            if (!HasWaypoint && !ObjectivePosition(out to, out _)) return;
            Route.Add(from);
            if (OpenWorld.I != null && RoadPath(from, to) is List<Vector3> road) Route.AddRange(road);
            Route.Add(to);
        }

        // Najkraći put cestama (Dijkstra po naseljima i izlazima iz huba); null kad ceste ne skraćuju put.
        static List<Vector3> RoadPath(Vector3 from, Vector3 to)
        {
            // Only roads with both endpoint ids set become graph edges; each id maps to the first
            // or last point of its road.
            var roads = OpenWorld.I.Roads.Where(r => r.a >= 0 && r.b >= 0).ToList();
            var node = new Dictionary<int, Vector3>();
            foreach (var r in roads) { node[r.a] = r.pts[0]; node[r.b] = r.pts[r.pts.Count - 1]; }
            if (node.Count == 0) return null;
            float Flat(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
            int s = node.Keys.OrderBy(k => Flat(node[k], from)).First();
            int t = node.Keys.OrderBy(k => Flat(node[k], to)).First();
            // Roads are skipped when start and end snap to the same node, or when walking to and
            // from the nodes already exceeds the straight line. For example, 30 + 80 > 100 returns
            // null.
            if (s == t || Flat(node[s], from) + Flat(node[t], to) > Flat(from, to)) return null;

            var dist = node.Keys.ToDictionary(k => k, k => float.MaxValue);
            var prev = new Dictionary<int, OpenWorld.Road>();
            var open = new HashSet<int>(node.Keys);
            dist[s] = 0f;
            while (open.Count > 0)
            {
                // Picks the closest unvisited node by a linear scan, which is Dijkstra without a
                // priority queue. It stops at the target or when the remaining nodes are
                // unreachable.
                int u = open.OrderBy(k => dist[k]).First();
                if (u == t || dist[u] == float.MaxValue) break;
                open.Remove(u);
                foreach (var r in roads)
                {
                    if (r.a != u && r.b != u) continue;
                    int v = r.a == u ? r.b : r.a;
                    if (dist[u] + r.length < dist[v]) { dist[v] = dist[u] + r.length; prev[v] = r; }
                }
            }
            // With no predecessor, the target was never reached.
            if (!prev.ContainsKey(t)) return null;

            // unazad od cilja do starta, pa okrenuti
            var path = new List<Vector3>();
            for (int v = t; v != s; )
            {
                var r = prev[v];
                // Road points run from a to b. When walking backwards, a road entered at its b end
                // is added reversed, so the final Reverse yields points in start-to-target order.
                path.AddRange(r.b == v ? Enumerable.Reverse(r.pts) : r.pts);
                v = r.a == v ? r.b : r.a;
            }
            path.Reverse();
            return path;
        }

        // Snimak početne zone odozgo, nacrtan kodom iz renderera u hubu: niži prvo, viši svjetliji.
        // Karte svijeta i regije (WorldTex, RegionTex) pravi OpenWorld.
        public static System.Collections.IEnumerator Build()
        {
            // The Building flag keeps a second run from starting while one is in progress. The
            // first yield defers the work by one frame.
            if (Building) yield break;
            Building = true;
            yield return null;
            // The height follows the hub's aspect ratio. For example, a 200 × 100 hub gives h =
            // 512 and mpp ≈ 0.195 metres per pixel.
            int w = 1024, h = Mathf.RoundToInt(w * Hub.height / Hub.width);
            float mpp = Hub.width / w;
            var px = Enumerable.Repeat((Color32)new Color(0.30f, 0.36f, 0.26f), w * h).ToArray();
            // Only enabled renderers whose bounds lie fully inside the hub in XZ are used. Sorting
            // by top height means taller objects are painted last and cover lower ones.
            var parts = Object.FindObjectsByType<MeshRenderer>().Select(r => (r, b: r.bounds))
                .Where(x => x.r.enabled && x.b.max.y > -10f   // enterijeri su duboko ispod huba
                    && Hub.Contains(new Vector2(x.b.min.x, x.b.min.z)) && Hub.Contains(new Vector2(x.b.max.x, x.b.max.z)))
                .OrderBy(x => x.b.max.y);
            foreach (var (r, b) in parts)
            {
                // Brightness scales from 0.75 at height 0 to 1.2 at height 12 and above; renderers
                // without a material use gray.
                Color c = (r.sharedMaterial ? r.sharedMaterial.color : Color.gray) * Mathf.Lerp(0.75f, 1.2f, Mathf.InverseLerp(0f, 12f, b.max.y));
                c.a = 1f;
                Color32 c32 = c;
                // Pixel indices count from the hub's max corner, matching the mirroring in ToUv.
                // The upper bounds are clamped to the image size.
                int i0 = (int)((Hub.xMax - b.max.x) / mpp), i1 = Mathf.Min(w - 1, (int)((Hub.xMax - b.min.x) / mpp));
                int j0 = (int)((Hub.yMax - b.max.z) / mpp), j1 = Mathf.Min(h - 1, (int)((Hub.yMax - b.min.z) / mpp));
                for (int j = j0; j <= j1; j++)
                    for (int i = i0; i <= i1; i++) px[j * w + i] = c32;
            }
            // The snapshot is assigned only after all pixels are written; UpdateLayers then places
            // it over the Hub rect.
            Snapshot = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            Snapshot.SetPixels32(px);
            Snapshot.Apply();
            Building = false;
        }
    }
}
