/*
 * Gathers gameplay helpers for places, rocks, bodyguards and town services. Poi merges enterable
 * hub doors with door props from OpenWorld towns and gives each place kind a map letter, colour
 * and label. RockMesh builds three cached boulder meshes. Security.Hire pays, spawns HiredGuard
 * objects into the shared Guards list and sets an expiry time. Security.Tick has to be called
 * regularly to drop destroyed guards, end the contract and hide or show guards around interiors,
 * while each HiredGuard steers and fights in its own Update. Services opens hotel and police
 * windows that spend money and change GameState and Law.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVan
{
    public static class Poi
    {
        /// <summary>
        /// Lists the eight kinds that Letter, Col and Label give their own marker data; any other
        /// kind falls to the default branch of each switch.
        /// </summary>
        public static readonly PlaceKind[] Shown =
        {
            PlaceKind.Prodavnica, PlaceKind.Kafana, PlaceKind.Hotel, PlaceKind.Policija,
            PlaceKind.Agencija, PlaceKind.Autoskola, PlaceKind.AutoSalon, PlaceKind.Kladionica
        };

        /// <summary>
        /// townKind holds a TownKind value, and hub doors from All are always tagged TownKind.Grad.
        /// </summary>
        public struct Item { public string name; public Vector3 pos; public PlaceKind kind; public int townKind; }

        /// <summary>
        /// Returns a one-letter map marker, except Policija, which gets three letters. Unlisted
        /// kinds get an empty string.
        /// </summary>
        public static string Letter(PlaceKind k)
        {
            switch (k)
            {
                case PlaceKind.Prodavnica: return "P";
                case PlaceKind.Kladionica: return "K";
                case PlaceKind.Kafana: return "F";
                case PlaceKind.AutoSalon: return "A";
                case PlaceKind.Autoskola: return "V";
                case PlaceKind.Hotel: return "H";
                case PlaceKind.Policija: return "POL";
                case PlaceKind.Agencija: return "S";
                default: return "";
            }
        }

        /// <summary>
        /// Returns the marker colour for a kind. Kinds not listed fall back to white.
        /// </summary>
        public static Color Col(PlaceKind k)
        {
            switch (k)
            {
                case PlaceKind.Prodavnica: return new Color(1f, 0.85f, 0.25f);
                case PlaceKind.Kladionica: return new Color(0.35f, 0.95f, 0.45f);
                case PlaceKind.Kafana:     return new Color(1f, 0.6f, 0.25f);
                case PlaceKind.AutoSalon:  return new Color(0.4f, 0.75f, 1f);
                case PlaceKind.Autoskola:  return new Color(1f, 0.45f, 0.45f);
                case PlaceKind.Hotel:      return new Color(0.8f, 0.55f, 1f);
                case PlaceKind.Policija:   return new Color(0.35f, 0.5f, 1f);
                case PlaceKind.Agencija:   return new Color(0.75f, 0.75f, 0.8f);
                default: return Color.white;
            }
        }

        /// <summary>
        /// Returns the readable name for a kind, or an empty string for kinds not listed.
        /// </summary>
        public static string Label(PlaceKind k)
        {
            switch (k)
            {
                case PlaceKind.Prodavnica: return "Prodavnica / pekara";
                case PlaceKind.Kladionica: return "Kladionica";
                case PlaceKind.Kafana:     return "Kafana / restoran";
                case PlaceKind.AutoSalon:  return "Auto salon";
                case PlaceKind.Autoskola:  return "Autoškola";
                case PlaceKind.Hotel:      return "Hotel";
                case PlaceKind.Policija:   return "Policijska stanica";
                case PlaceKind.Agencija:   return "Agencija za osiguranje";
                default: return "";
            }
        }

        /// <summary>
        /// Rejects only None and Stan, so kinds outside Shown still pass.
        /// </summary>
        private static bool Wanted(PlaceKind k)
        {
            return k != PlaceKind.None && k != PlaceKind.Stan;
        }

        /// <summary>Ulazi u zgrade: vrata u centru (hub) i vrata svih naselja.</summary>
        public static List<Item> All()
        {
            // Hub doors are live EnterDoor components whose HubDist is at or below zero.
            var list = Interactable.All.OfType<EnterDoor>()
                .Where(d => Wanted(d.kind) && OpenWorld.HubDist(d.transform.position.x, d.transform.position.z) <= 0f)
                .Select(d => new Item { name = d.placeName, pos = d.transform.position, kind = d.kind, townKind = TownKind.Grad }).ToList();
            // Without an OpenWorld instance the result holds only hub doors. Town doors come from
            // prop data: a negative door value means the prop has no door, a non-negative one is
            // cast to PlaceKind, and y is set to the town's base height.
            if (OpenWorld.I != null)
                foreach (var t in OpenWorld.I.Towns)
                    foreach (var pr in t.props)
                        if (pr.door >= 0 && Wanted((PlaceKind)pr.door))
                            list.Add(new Item { name = pr.doorName, pos = new Vector3(pr.doorPos.x, t.baseH, pr.doorPos.z), kind = (PlaceKind)pr.door, townKind = t.kind });
            // A new list is built on every call, so each caller rescans the scene and all towns.
            return list;
        }

        /// <summary>Nearest place of one kind: name, position and neighbourhood.</summary>
        public static bool Nearest(PlaceKind k, Vector3 from, out Item it)
        {
            // Compares squared distances, which avoids square roots and keeps the same ordering.
            // The strict less-than keeps the first of several equally near places. If nothing
            // matches, it stays default and the method returns false.
            it = default; float best = float.MaxValue; bool any = false;
            foreach (var c in All())
            {
                if (c.kind != k) continue;
                float d = (c.pos - from).sqrMagnitude;
                if (d < best) { best = d; it = c; any = true; }
            }
            // The 0.1 lift is applied only to the returned copy, never to the place itself.
            if (any) it.pos += Vector3.up * 0.1f;
            return any;
        }
    }

    /// <summary>Boulder generator: an icosphere pushed out and inwards by seeded multi-octave noise
    /// into lumpy, half-buried blocks with a straight face, each shape cached and shared.</summary>
    public static class RockMesh
    {
        /// <summary>
        /// Filled on the first Get call, using seeds 11, 37 and 73.
        /// </summary>
        private static Mesh[] _meshes;
        /// <summary>
        /// The double modulo keeps negative indices in range. For example, Get(-1) gives ((-1 % 3)
        /// + 3) % 3 = 2.
        /// </summary>
        public static Mesh Get(int i) { if (_meshes == null) _meshes = new[] { Make(11), Make(37), Make(73) }; return _meshes[((i % 3) + 3) % 3]; }

        /// <summary>
        /// Averages three 2D Perlin samples taken over the axis pairs xy, yz and zx, each offset by
        /// the seed. This gives a smooth value that varies over the sphere direction.
        /// </summary>
        private static float N3(Vector3 d, float s)
        {
            float a = Mathf.PerlinNoise(d.x * 1.9f + s, d.y * 1.9f + s * 0.7f);
            float b = Mathf.PerlinNoise(d.y * 2.3f + s * 1.3f, d.z * 2.3f + s);
            float c = Mathf.PerlinNoise(d.z * 2.1f + s * 0.4f, d.x * 2.1f + s * 1.9f);
            return (a + b + c) / 3f;
        }

        private static Mesh Make(int seed)
        {
            // t is the golden ratio, about 1.618. The (±1, ±t, 0) permutations are the 12
            // icosahedron corners, and they are normalised onto the unit sphere.
            float t = (1f + Mathf.Sqrt(5f)) / 2f;
            var v = new List<Vector3>
            {
                new Vector3(-1,t,0), new Vector3(1,t,0), new Vector3(-1,-t,0), new Vector3(1,-t,0),
                new Vector3(0,-1,t), new Vector3(0,1,t), new Vector3(0,-1,-t), new Vector3(0,1,-t),
                new Vector3(t,0,-1), new Vector3(t,0,1), new Vector3(-t,0,-1), new Vector3(-t,0,1)
            };
            for (int i = 0; i < v.Count; i++) v[i] = v[i].normalized;
            // These are the 20 icosahedron faces as index triples into v.
            var faces = new List<int[]>
            {
                new[]{0,11,5},new[]{0,5,1},new[]{0,1,7},new[]{0,7,10},new[]{0,10,11},
                new[]{1,5,9},new[]{5,11,4},new[]{11,10,2},new[]{10,7,6},new[]{7,1,8},
                new[]{3,9,4},new[]{3,4,2},new[]{3,2,6},new[]{3,6,8},new[]{3,8,9},
                new[]{4,9,5},new[]{2,4,11},new[]{6,2,10},new[]{8,6,7},new[]{9,8,1}
            };
            // Caches edge midpoints by unordered edge, so two triangles sharing an edge reuse one
            // vertex. The key packs the smaller index into the high 32 bits. Edge (5,0) and edge
            // (0,5) both give key 5.
            var mid = new Dictionary<long, int>();
            int Mid(int a, int b)
            {
                long key = a < b ? ((long)a << 32 | (uint)b) : ((long)b << 32 | (uint)a);
                if (mid.TryGetValue(key, out int m)) return m;
                v.Add(((v[a] + v[b]) * 0.5f).normalized); m = v.Count - 1; mid[key] = m; return m;
            }
            // One subdivision splits each of the 20 faces into four, giving 80 triangles on 42
            // vertices (12 corners plus 30 edge midpoints).
            var subdiv = new List<int[]>();
            foreach (var fa in faces)
            {
                int a = fa[0], b = fa[1], c = fa[2];
                int ab = Mid(a, b), bc = Mid(b, c), ca = Mid(c, a);
                subdiv.Add(new[] { a, ab, ca }); subdiv.Add(new[] { b, bc, ab });
                subdiv.Add(new[] { c, ca, bc }); subdiv.Add(new[] { ab, bc, ca });
            }
            // Pushes each unit direction out by a radius o, then stretches it 1.25 in x and 0.85
            // in y. With both noise terms at 0.5, o = 0.62 + 0.375 + 0.06 = 1.055.
            for (int i = 0; i < v.Count; i++)
            {
                Vector3 d = v[i];
                float o = 0.62f + 0.75f * N3(d, seed) + 0.12f * Mathf.PerlinNoise(d.x * 7f + seed, d.z * 7f + d.y * 3f);
                Vector3 p = new Vector3(d.x * o * 1.25f, d.y * o * 0.85f, d.z * o);
                if (p.y < -0.30f) p.y = -0.30f;   // flat, half-buried bottom
                v[i] = p;
            }
            // Each triangle gets its own three vertices, 240 in all, so RecalculateNormals
            // produces flat faceted shading instead of smooth shading.
            var verts = new List<Vector3>(); var tris = new List<int>(); var uvs = new List<Vector2>();
            foreach (var fa in subdiv)
            {
                int ai = fa[0], bi = fa[1], ci = fa[2];
                Vector3 A = v[ai], B = v[bi], C = v[ci];
                int i0 = verts.Count; verts.Add(A); verts.Add(B); verts.Add(C);
                tris.Add(i0); tris.Add(i0 + 1); tris.Add(i0 + 2);
                Vector3 n = Vector3.Cross(B - A, C - A).normalized;
                // UVs are planar projections along the normal's dominant axis: xz for mostly
                // vertical normals, (z, y) when x dominates, and xy otherwise.
                var an = new Vector3(Mathf.Abs(n.x), Mathf.Abs(n.y), Mathf.Abs(n.z));
                foreach (var w in new[] { A, B, C })
                    uvs.Add(an.y > an.x && an.y > an.z ? new Vector2(w.x, w.z)
                          : an.x > an.z ? new Vector2(w.z, w.y) : new Vector2(w.x, w.y));
            }
            Mesh m = new Mesh { name = "kamen_" + seed };
            m.SetVertices(verts); m.SetTriangles(tris, 0); m.SetUVs(0, uvs);
            m.RecalculateNormals(); m.RecalculateBounds();
            // Checks winding by counting triangles whose first vertex normal points toward the
            // centre. verts.Count / 6 is half the triangle count, 40 of 80 here. If more than half
            // the triangles face inward, the second and third indices are swapped and the normals
            // recalculated.
            var ns = m.normals; int inward = 0;
            for (int i = 0; i < verts.Count; i += 3)
                if (Vector3.Dot(ns[i], verts[i]) < 0f) inward++;
            if (inward > verts.Count / 6)
            {
                for (int i = 0; i < tris.Count; i += 3) { int t2 = tris[i + 1]; tris[i + 1] = tris[i + 2]; tris[i + 2] = t2; }
                m.SetTriangles(tris, 0); m.RecalculateNormals();
            }
            return m;
        }
    }

    /// <summary>A hired bodyguard following the player, fighting off anyone who attacks (plaćenik
    /// or redar — never the police).</summary>
    public class HiredGuard : NpcBase
    {
        /// <summary>
        /// _cd is the attack cooldown in seconds. slot is the index given by Hire, and it spreads
        /// guards to different offsets.
        /// </summary>
        private float _cd, _t;
        public int slot;

        /// <summary>
        /// Darkens the model after setup and enables free movement at base speed 5.
        /// </summary>
        private void Start()
        {
            Setup("Strazar", "Čuvar", new Color(0.55f, 1f, 0.6f), "Strazar");
            Pedestrian.TintModel(anim.model, new Color(0.08f, 0.08f, 0.1f), new Color(0.1f, 0.1f, 0.1f));
            freeMove = true;
            agent.speed = 5f;
        }

        /// <summary>
        /// Finds the player lazily. When the guard is more than 38 m from the player it teleports
        /// near them and skips the rest of the frame.
        /// </summary>
        private void Update()
        {
            if (anim == null) return;
            if (player == null) { player = GameController.I ? GameController.I.player : null; if (player == null) return; }
            _cd -= Time.deltaTime;
            Vector3 pp = player.transform.position;
            float dToPlayer = Vector3.Distance(transform.position, pp);
            if (dToPlayer > 38f) { Warp(NearPlayer()); return; }

            // nearest hostile, not the police
            Enemy target = null; float best = float.MaxValue;
            // Candidates must be alive, not police, and within 18 m of the player. Among them, the
            // one nearest the guard wins.
            foreach (var e in Enemy.All)
            {
                if (!e || e.IsDead || e.police) continue;
                if ((e.transform.position - pp).sqrMagnitude > 18f * 18f) continue;
                float dd = (e.transform.position - transform.position).sqrMagnitude;
                if (dd < best) { best = dd; target = e; }
            }

            if (target != null)
            {
                Vector3 away = target.transform.position - transform.position; away.y = 0;
                // Within 1.8 m horizontally the guard stops and strikes at most every 0.85 s.
                // Damage is 16 + 1.5 per level, so at level 4 it deals 22.
                if (away.magnitude < 1.8f)
                {
                    Stop(); FaceTowards(target.transform.position, 12f);
                    if (_cd <= 0f) { _cd = 0.85f; anim.DoAttack(); target.TakeDamage(16f + GameState.Level * 1.5f, transform.position); }
                }
                else MoveTo(target.transform.position, 5.4f);
            }
            else
            {
                // keep a protective spot near the player, slightly off to her side-back
                float side = slot % 2 == 0 ? 1f : -1f;
                // The follow spot sits behind the player at 2.2 + 0.8·slot and to the side at 1.4
                // + 0.4·slot, right for even slots and left for odd ones. For slot 1 that is 3.0 m
                // back and 1.8 m left.
                Vector3 spot = pp - player.transform.forward * (2.2f + slot * 0.8f) + player.transform.right * side * (1.4f + slot * 0.4f);
                // Movement is gated on distance to the player, not to the spot. The guard idles
                // within 3.6 m and runs faster beyond 10 m.
                if (dToPlayer > 3.6f) MoveTo(spot, dToPlayer > 10f ? 6.2f : 3.4f);
                else { Stop(); FaceTowards(pp + player.transform.forward * 5f, 3f); }
            }
            Animate();
        }

        /// <summary>
        /// Returns a point 3 m behind the player, shifted 1.5 + slot to the right for even slots or
        /// to the left for odd ones. It falls back to the guard's own position and world forward
        /// when there is no player. A 12 m downward ray from 5 m above snaps the point to the
        /// ground; on a miss, y is kept.
        /// </summary>
        public Vector3 NearPlayer()
        {
            Vector3 p = (player ? player.transform.position : transform.position)
                      - (player ? player.transform.forward : Vector3.forward) * 3f
                      + (slot % 2 == 0 ? Vector3.right : Vector3.left) * (1.5f + slot);
            if (Physics.Raycast(p + Vector3.up * 5f, Vector3.down, out RaycastHit h, 12f, ~0, QueryTriggerInteraction.Ignore))
                p.y = h.point.y + 0.05f;
            return p;
        }

        /// <summary>
        /// Uses the agent's Warp while it is on a NavMesh so the agent and transform stay in step.
        /// Otherwise it moves the transform directly.
        /// </summary>
        public void Warp(Vector3 p)
        {
            if (agent && agent.enabled && agent.isOnNavMesh) agent.Warp(p);
            else transform.position = p;
        }
    }

    public static class Security
    {
        /// <summary>
        /// Shared across the game. Destroyed guards compare equal to null, which is why Count
        /// filters with the implicit bool.
        /// </summary>
        public static readonly List<HiredGuard> Guards = new List<HiredGuard>();
        /// <summary>
        /// Holds the Time.time value at which the current contract ends.
        /// </summary>
        private static float _until;

        public static int Count => Guards.Count(g => g);

        /// <summary>
        /// Shows remaining time as minutes:seconds, rounded up. With 125.2 s left, s is 126 and the
        /// text shows 2:06. Returns empty when no guards remain.
        /// </summary>
        public static string Status()
        {
            int n = Count;
            if (n == 0) return "";
            int s = Mathf.Max(0, Mathf.CeilToInt(_until - Time.time));
            return $"Osiguranje: {n} {(n == 1 ? "čuvar" : "čuvara")} — još {s / 60}:{s % 60:00}";
        }

        /// <summary>
        /// Payment comes first, and a failed payment changes nothing. A successful hire replaces
        /// any current guards and restarts the timer instead of extending it.
        /// </summary>
        public static bool Hire(PlayerController p, int n, float minutes, int price)
        {
            if (!GameState.SpendMoney(price)) { GameState.Say("Nemaš dovoljno novca za osiguranje."); return false; }
            DismissAll();
            for (int i = 0; i < n; i++)
            {
                var go = new GameObject("Cuvar_" + i);
                var root = GameController.I && GameController.I.level ? GameController.I.level.transform : null;
                if (root) go.transform.SetParent(root, true);
                var g = go.AddComponent<HiredGuard>();
                g.slot = i;
                // Guards start on alternating sides of the player, each one further back: 1.5 m
                // for index 0, 2.5 m for index 1.
                go.transform.position = p.transform.position + p.transform.right * (i % 2 == 0 ? 1.5f : -1.5f) - p.transform.forward * (1.5f + i);
                Guards.Add(g);
            }
            _until = Time.time + minutes * 60f;
            GameState.Say($"Angažovao si {n} čuvara na {minutes:0} min. Prate te i brane od napadača.");
            return true;
        }

        public static void DismissAll()
        {
            foreach (var g in Guards) if (g) Object.Destroy(g.gameObject);
            Guards.Clear();
        }

        /// <summary>
        /// Drops destroyed guards and dismisses everyone once time is up. Guards are hidden while
        /// inside an interior or the lab.
        /// </summary>
        public static void Tick(float dt, PlayerController p)
        {
            if (Guards.Count == 0) return;
            Guards.RemoveAll(g => g == null);
            if (Guards.Count == 0) return;
            if (Time.time > _until) { DismissAll(); GameState.Say("Ugovor s osiguranjem je istekao."); return; }
            bool hide = Interior.Inside || Lab.Active;
            foreach (var g in Guards)
            {
                // activeSelf equal to hide means the guard's state is wrong for the current place.
                // A guard that reappears is warped next to the player.
                if (g.gameObject.activeSelf == hide)
                {
                    g.gameObject.SetActive(!hide);
                    if (!hide) g.Warp(g.NearPlayer());
                }
            }
        }

        // ---------------- agency UI (in person or ordered online) ----------------

        public static void Talk(PlayerController p, bool online)
        {
            var h = GameController.I ? GameController.I.hud : null; if (h == null) return;
            // Buying online adds 20 KM to every offer. A successful purchase reopens the window so
            // the status line is refreshed.
            var w = h.OpenWindow("osiguranje", new Vector2(720f, 600f), online ? "OSIGURANJE (online narudžba)" : "AGENCIJA „ČUVAR“", true);
            int fee = online ? 20 : 0;
            UiKit.Label(w, $"Novac: {GameState.Money} KM   ·   " + (Count > 0 ? Status() : "nemaš angažovanih čuvara"), 19, new Color(0.5f, 1f, 0.6f));
            UiKit.Label(w, "Čuvari te prate, brane od plaćenika i stražara, ali ne diraju policiju. Ugovor ističe nakon zadanog vremena.", 16, UiKit.Muted);
            Offer(w, "1 čuvar, 10 min", 1, 10f, 120);
            Offer(w, "2 čuvara, 10 min", 2, 10f, 220);
            Offer(w, "3 čuvara, 15 min", 3, 15f, 420);
            // The dismiss button appears only while at least one live guard exists.
            if (Count > 0) UiKit.Btn(w, "Otpusti čuvare", () => { DismissAll(); h.Close(true); }, 260f, 38f, 17);
            UiKit.Btn(w, "Zatvori", () => h.Close(true), 200f, 44f, 19);
            // This local function captures p, online and fee, so every offer button charges price
            // plus fee.
            void Offer(Transform par, string text, int n, float min, int price)
                => UiKit.Btn(par, $"{text} — {price + fee} KM", () => { if (Hire(p, n, min, price + fee)) Talk(p, online); }, 560f, 44f, 19);
        }
    }

    public static class Services
    {
        /// <summary>
        /// Green used for money lines in the service windows.
        /// </summary>
        private static readonly Color Money = new Color(0.5f, 1f, 0.6f);

        /// <summary>
        /// Each room button charges its price, then refills health and stamina. The apartment also
        /// adds a bandage and a burek.
        /// </summary>
        public static void HotelTalk(PlayerController p, string name)
        {
            var h = GameController.I ? GameController.I.hud : null; if (h == null) return;
            var w = h.OpenWindow("hotel", new Vector2(720f, 600f), name.ToUpperInvariant(), true);
            UiKit.Label(w, $"Novac: {GameState.Money} KM   ·   Zdravlje: {GameState.Health:0}/{GameState.MaxHealth:0}", 19, Money);
            UiKit.Label(w, "Dobrodošli! U sobi se odmorite, sakrijete od policije i plaćenika, a igra se sačuva.", 16, UiKit.Muted);
            Room("Soba", 45, false);
            Room("Apartman s doručkom", 90, true);
            UiKit.Btn(w, "Zatvori", () => h.Close(true), 200f, 44f, 19);

            void Room(string text, int price, bool apartment)
                => UiKit.Btn(w, $"{text} — {price} KM", () =>
                {
                    if (!GameState.SpendMoney(price)) { GameState.Say("Nemaš dovoljno novca."); return; }
                    GameState.Health = GameState.MaxHealth;
                    p.stamina = GameState.MaxStamina;
                    if (apartment) { GameState.AddItem("zavoj", 1, false); GameState.AddItem("burek", 1, false); }

                    // Pursuit is cleared before saving, so slot 1 is written without police or
                    // hunter enemies.
                    Law.Clear();   // hide and clean up
                    foreach (var e in Enemy.All.Where(x => x && x.hunter).ToList()) Object.Destroy(e.gameObject);
                    GameController.I.SaveToSlot(1);

                    h.Close(true);
                    GameState.Say(apartment
                        ? "Odmorio si se u apartmanu, doručkovao i sačuvao igru. Policija i plaćenici su izgubili trag."
                        : "Odmorio si se, zdravlje je puno, igra je sačuvana. Policija i plaćenici su izgubili trag.");
                }, 560f, 44f, 19);
        }

        /// <summary>
        /// Bounty and stars are read once when the window opens. Each paid button reopens the
        /// window to show the new values.
        /// </summary>
        public static void PoliceTalk(PlayerController p)
        {
            var h = GameController.I ? GameController.I.hud : null; if (h == null) return;
            var w = h.OpenWindow("policija", new Vector2(740f, 620f), "POLICIJSKA STANICA", true);
            int bounty = Law.Bounty;
            int stars = Law.Stars;
            UiKit.Label(w, $"Novac: {GameState.Money} KM", 19, Money);
            UiKit.Label(w, "Dežurni: " + ((bounty > 0 || stars > 0) ? "Imaš dosije, momče. Riješimo to kako treba." : "Čist si. Drži se zakona i vozi polahko."),
                18, Color.white);
            UiKit.Label(w, $"Tjeralica na tebe: {bounty} KM   ·   Potraga: {(stars > 0 ? new string('★', stars) : "nema")}", 17, new Color(1f, 0.75f, 0.5f));
            UiKit.Label(w, "Vozačka dozvola B: " + (Autoskola.Licensed ? "imaš ✔" : "nemaš (autoškola u gradu)"), 17, Autoskola.Licensed ? Money : new Color(1f, 0.75f, 0.5f));
            if (bounty > 0)
                UiKit.Btn(w, $"Plati tjeralicu — {bounty} KM (plaćenici prestaju)", () =>
                {
                    // Paying the bounty only zeroes Law.Bounty; the wanted stars stay as they are.
                    if (GameState.SpendMoney(bounty)) { Law.Bounty = 0; GameState.Say("Tjeralica je plaćena. Plaćenici te više ne traže."); PoliceTalk(p); }
                    else GameState.Say("Nemaš dovoljno novca za tjeralicu.");
                }, 600f, 44f, 18);
            if (stars > 0)
            {
                // The fine grows with stars, for example 3 stars cost 40 + 180 = 220 KM.
                int fine = 40 + stars * 60;
                UiKit.Btn(w, $"Predaj se i plati kaznu — {fine} KM", () =>
                {
                    if (GameState.SpendMoney(fine)) { Law.Clear("Kazna plaćena. Potraga je završena."); PoliceTalk(p); }
                    else GameState.Say("Nemaš dovoljno novca za kaznu.");
                }, 600f, 44f, 18);
            }
            UiKit.Btn(w, "Zatvori", () => h.Close(true), 200f, 44f, 19);
        }
    }
}
