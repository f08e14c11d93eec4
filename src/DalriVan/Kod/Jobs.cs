/*
 * Hands out and tracks one street job at a time. Talk builds a dialog whose options come from
 * Offers, which picks up to two job types and has Make place each one in the open world. Accept
 * stores the chosen Job in the shared static Active. Tick, called with the player, checks the
 * finish condition for that job's type and spawns the cat or the bandits only once the player is
 * near their spot. Complete pays money and XP, increments Completed and calls Cleanup, while
 * Cancel and a lost package end the job without pay. OnPet finishes the cat job from outside, and
 * the driving exam runs through the same Active slot via Autoskola.Tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    /// <summary>
    ///  POSLOVI — zadaci koje nude ljudi na ulici:
    ///   1. Dostava paketa  — uzmi paket i nosi u drugo mjesto pješke
    ///   2. Vožnja robe     — prevezi robu autom do drugog mjesta (treba vozačka)
    ///   3. Otjeraj razbojnike — stvarna ekipa kod puta, treba ih pobijediti
    ///   4. Nađi mačku      — mačka je izgubljena u mjestu, nađi je i pomazi
    ///   5. Popni se        — popni se na vidikovac (najvišu tačku u okolini)
    ///  Vozački ispit iz autoškole ide kroz isti aktivni posao.
    ///  Svaki posao ima cilj na mapi, isplatu novca i XP.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// One job instance; type selects the branch in Make and Tick, and several of the fields
        /// below matter only for some types.
        /// </summary>
        public class Job
        {
            /// <summary>
            /// One of dostava, vozac, razbojnici, macka, vidikovac or ispit; Tick switches on this
            /// exact string.
            /// </summary>
            public string type;
            public string label;
            /// <summary>
            /// Point whose horizontal distance to the player Tick compares against radius.
            /// </summary>
            public Vector3 target;
            /// <summary>
            /// Spawn centre for the cat and the bandits; the other types leave it at zero.
            /// </summary>
            public Vector3 spot;
            public int reward, xp;
            /// <summary>
            /// Reach in metres around target; Make overrides it for every type it builds.
            /// </summary>
            public float radius = 25f;
            /// <summary>
            /// Set once the cat or bandits exist, so Tick does not spawn them again.
            /// </summary>
            public bool spawned;
            public Animal cat;                                // macka
            public string catName = "";
            public readonly List<Enemy> bandits = new List<Enemy>();  // razbojnici
            /// <summary>
            /// Parent of everything spawned for the job; Cleanup destroys it together with its
            /// children.
            /// </summary>
            public GameObject root;
            /// <summary>
            /// Handle to the temporary navmesh added for the bandits; navOp is its async build, and
            /// a non-null navOp blocks a second build.
            /// </summary>
            public NavMeshDataInstance nav;                   // razbojnici: privremena navigacija
            public AsyncOperation navOp;
        }

        /// <summary>
        /// The single job in progress, or null; Accept refuses a new one while this is set.
        /// </summary>
        public static Job Active;
        /// <summary>
        /// Count of finished jobs; it feeds the offer seed and the bandit ids, so offers change
        /// after each completion.
        /// </summary>
        public static int Completed;

        private static readonly string[] CatNames = { "Mrvica", "Tigar", "Pahulja", "Garo", "Mica", "Snježa" };

        public static void Reset()
        {
            Active = null;
            Autoskola.Reset();
        }

        /// <summary>
        /// Follows the live cat once it is spawned; the Unity bool check on cat falls back to
        /// target if the cat object has been destroyed. With no job it yields Vector3.zero.
        /// </summary>
        public static Vector3 Target =>
            Active != null ? (Active.type == "macka" && Active.cat ? Active.cat.transform.position : Active.target) : Vector3.zero;

        /// <summary>
        /// The same seed and Completed give the same offers: seed 2 with Completed 1 gives
        /// generator seed 2*31 + 1*7 + 3 = 72. Types are drawn without repetition until two jobs
        /// are built or the list runs out, so a type whose Make returns null is skipped and there
        /// are at most five attempts.
        /// </summary>
        public static List<Job> Offers(Vector3 from, int seed)
        {
            var w = OpenWorld.I;
            var offers = new List<Job>();
            // With no world or no towns no job can be placed, so the list comes back empty.
            if (w == null || w.Towns.Count == 0) return offers;
            var rnd = new System.Random(seed * 31 + Completed * 7 + 3);
            var types = new List<string> { "dostava", "vozac", "razbojnici", "macka", "vidikovac" };
            // here is null outside any town, which rules out the cat job.
            var here = w.TownAt(from, 1.4f);                  // u kakvom smo mjestu trenutno
            if (here == null) types.Remove("macka");          // macka je izgubljena U mjestu
            if (!Autoskola.Licensed) types.Remove("vozac");
            while (offers.Count < 2 && types.Count > 0)
            {
                var attempt = types[rnd.Next(types.Count)];
                types.Remove(attempt);
                var job = Make(attempt, from, here, rnd);
                if (job != null) offers.Add(job);
            }
            return offers;
        }

        /// <summary>
        /// Returns null when the type cannot be placed near from, which Offers treats as a skipped
        /// type.
        /// </summary>
        private static Job Make(string type, Vector3 from, OpenWorld.Town here, System.Random rnd)
        {
            var w = OpenWorld.I;
            var f2 = new Vector2(from.x, from.z);
            switch (type)
            {
                case "dostava":
                case "vozac":
                {
                    // The destination must be another town between 1.1 and 6.5 km away in the XZ
                    // plane; the current town is excluded.
                    var dest = w.Towns.Where(t => t != here && Vector2.Distance(t.c, f2) > 1100 && Vector2.Distance(t.c, f2) < 6500).ToList();
                    if (dest.Count == 0) return null;
                    var town = dest[rnd.Next(dest.Count)];
                    float dist = Vector2.Distance(town.c, f2);
                    bool car = type == "vozac";
                    // Pay grows with distance: at 3000 m a delivery pays round(45 + 3000/40) = 120
                    // and a car haul round(70 + 3000/28) = round(177.1) = 177.
                    return new Job
                    {
                        type = type,
                        target = w.TownTravelPoint(town),
                        radius = car ? 30f : 22f,
                        reward = Mathf.RoundToInt(car ? 70f + dist / 28f : 45f + dist / 40f),
                        xp = car ? 60 : 40,
                        label = car ? $"Prevezi robu autom do mjesta {town.name} ({dist / 1000f:0.0} km)"
                                    : $"Odnesi paket u {town.name} ({dist / 1000f:0.0} km)",
                    };
                }
                case "razbojnici":
                {
                    var spots = new List<Vector3>();
                    foreach (var r in w.Roads)
                    {
                        if (r.street) continue;
                        // Every third road point is a candidate, skipping the first two and the
                        // last two points of the road.
                        for (int i = 2; i < r.pts.Count - 2; i += 3)
                        {
                            float dd = Vector2.Distance(new Vector2(r.pts[i].x, r.pts[i].z), f2);
                            // Keeps points 450 to 950 m away horizontally that are not on a
                            // bridge.
                            if (dd > 450 && dd < 950 && !r.bridge[i]) spots.Add(r.pts[i]);
                        }
                    }
                    if (spots.Count == 0) return null;
                    var s = spots[rnd.Next(spots.Count)];
                    // 18 m od tačke na putu, u nasumičnom pravcu
                    var away = new Vector3((float)rnd.NextDouble() - 0.5f, 0f, (float)rnd.NextDouble() - 0.5f);
                    // The camp is pushed 18 m off the road and set to terrain height.
                    var spot = s + away.normalized * 18f;
                    spot.y = w.Height(spot.x, spot.z);
                    return new Job
                    {
                        type = type,
                        target = spot,
                        spot = spot,
                        radius = 40f,
                        reward = 160,
                        xp = 80,
                        label = "Rastjeraj razbojnike koji pljačkaju putnike kod puta",
                    };
                }
                case "macka":
                {
                    if (here == null) return null;
                    // MAČKA JE IZGUBLJENA U TOM MJESTU — pojavi se kad igrač priđe centru mjesta.
                    var nm = CatNames[rnd.Next(CatNames.Length)];
                    // Target and spot both sit at the town centre at its base height, and the
                    // finish radius is the town's R.
                    return new Job
                    {
                        type = type,
                        target = new Vector3(here.c.x, here.baseH, here.c.y),
                        spot = new Vector3(here.c.x, here.baseH, here.c.y),
                        radius = here.R,
                        reward = 55,
                        xp = 45,
                        catName = nm,
                        label = $"Pronađi izgubljenu mačku {nm} u mjestu {here.name} i pomazi je",
                    };
                }
                case "vidikovac":
                {
                    // najviša tačka u okolini (uskoči na planinu)
                    Vector3 best = Vector3.zero;
                    // Starting far below any terrain makes the first accepted sample win.
                    float bestH = -999;
                    // 80 random samples in a ring 300 to 1800 m around from; samples beyond 11000
                    // on either axis are discarded.
                    for (int i = 0; i < 80; i++)
                    {
                        var a = (float)rnd.NextDouble() * Mathf.PI * 2f;
                        float d = 300f + (float)rnd.NextDouble() * 1500f;
                        float wx = from.x + Mathf.Cos(a) * d, wz = from.z + Mathf.Sin(a) * d;
                        if (Mathf.Abs(wx) > 11000 || Mathf.Abs(wz) > 11000) continue;
                        float h = w.Height(wx, wz);
                        if (h > bestH) { bestH = h; best = new Vector3(wx, h, wz); }
                    }
                    // If every sample was discarded, bestH stays at -999 and this check also
                    // rejects the job.
                    if (bestH < 25f) return null;   // nema dovoljno visoko (ravničar svijet)
                    return new Job
                    {
                        type = type,
                        target = best,
                        radius = 22f,
                        reward = 70,
                        xp = 60,
                        label = $"Popni se na vidikovac ({bestH:0} m nadmorske visine)",
                    };
                }
            }
            // Unknown type names yield no job.
            return null;
        }

        // ------------------------------------------------------------- dijalog i prihvat

        public static void Talk(string giver, int seed, Vector3 from)
        {
            // Without a HUD there is nowhere to show the dialog, so nothing happens.
            var hud = GameController.I ? GameController.I.hud : null;
            if (hud == null) return;
            var nodes = new Dictionary<string, DialogNode>();
            // With a job already running, the giver only offers to keep or cancel it; the cancel
            // option runs Cancel.
            if (Active != null)
            {
                nodes["start"] = new DialogNode(
                    $"Već imaš posao: „{Active.label}“. Završi ga pa dođi po novi.",
                    new DialogOption("Važi, idem.", null),
                    new DialogOption("Odustajem od tog posla.", "otkazano", Cancel));
                nodes["otkazano"] = new DialogNode("Šteta. Kad budeš spreman, imam ja još posla.",
                    new DialogOption("Doviđenja.", null));
            }
            else
            {
                var offers = Offers(from, seed);
                var opts = new List<DialogOption>();
                foreach (var o in offers)
                {
                    // Copied per iteration so each option's callback accepts its own job.
                    var j = o;
                    opts.Add(new DialogOption($"{o.label}  — {o.reward} KM", "prihvaceno", () => Accept(j)));
                }
                // The decline option has no next node.
                opts.Add(new DialogOption("Ne sad, hvala.", null));
                nodes["start"] = new DialogNode(
                    offers.Count > 0 ? "Treba mi neko pouzdan. Imam ovo — šta ćeš uzeti?" : "Trenutno nemam ništa za tebe. Navrati kasnije.",
                    opts.ToArray());
                nodes["prihvaceno"] = new DialogNode(
                    "Dogovoreno! Cilj ti je na mapi i na radaru. Plaćam kad završiš.",
                    new DialogOption("Krećem.", null));
            }
            // The dialog opens at the start node; options point at otkazano or prihvaceno by key.
            hud.StartDialog(giver, nodes, "start");
        }

        public static void Accept(Job j)
        {
            // Ignored while another job is active, so a second accepted offer is dropped.
            if (Active != null) return;
            // The licence is checked again at acceptance, not only when the offers were built.
            if (j.type == "vozac" && !Autoskola.Licensed)
            {
                GameState.Say("Za prevoz robe autom treba vozačka dozvola (autoškola u gradu).");
                return;
            }
            Active = j;
            // A delivery gives the player the package that Tick later checks for at the
            // destination.
            if (j.type == "dostava") GameState.AddItem("paket");
            MapData.HasWaypoint = false;
            GameState.Say("Novi posao: " + j.label);
            GameState.RaiseQuests();
        }

        public static void Cancel()
        {
            if (Active == null) return;
            // Removes every package the player holds, not just one.
            if (Active.type == "dostava") GameState.RemoveItem("paket", GameState.Count("paket"));
            Cleanup(Active);
            Active = null;
            GameState.Say("Posao otkazan.");
            GameState.RaiseQuests();
        }

        private static void Cleanup(Job j)
        {
            if (j.root) UnityEngine.Object.Destroy(j.root);
            if (j.nav.valid) j.nav.Remove();
        }

        private static void Complete()
        {
            // Active is cleared before paying out; Cleanup then removes spawned objects and the
            // temporary navmesh.
            var j = Active;
            Active = null;
            // Incrementing here changes the seed of the next Offers call.
            Completed++;
            GameState.Say("POSAO ZAVRŠEN: " + j.label);
            GameState.AddMoney(j.reward, "plata za posao");
            GameState.AddXp(j.xp, "posao");
            Audio.I.Play("klik", 0.8f, 1.3f);
            Cleanup(j);
            GameState.RaiseQuests();
        }

        /// <summary>Životinja je pomažena — provjeri da li je to tražena mačka.</summary>
        public static void OnPet(Animal a)
        {
            // Only the exact cat spawned for this job counts; petting any other animal does
            // nothing.
            if (Active != null && Active.type == "macka" && Active.cat == a) Complete();
        }

        // ------------------------------------------------------------- napredak

        public static void Tick(PlayerController p)
        {
            var j = Active;
            if (j == null || p == null) return;
            var pos = p.transform.position;
            // Distance is horizontal and measured to the stored target, not the Target property,
            // so for the cat it is the town centre.
            float d = Vector2.Distance(new Vector2(pos.x, pos.z), new Vector2(j.target.x, j.target.z));
            switch (j.type)
            {
                case "ispit":
                    // The driving exam keeps its own logic in Autoskola.
                    Autoskola.Tick(j, p);
                    break;
                case "dostava":
                    if (d < j.radius)
                    {
                        if (GameState.Has("paket"))
                        {
                            GameState.RemoveItem("paket");
                            Complete();
                        }
                        else
                        {
                            // Reaching the town without the package fails the job, with no pay and
                            // no increment of Completed.
                            GameState.Say("Izgubio si paket! Posao je propao.");
                            Cleanup(j);
                            Active = null;
                            GameState.RaiseQuests();
                        }
                    }
                    break;
                case "vozac":
                    if (d < j.radius)
                    {
                        // Counts only if the player is driving inside the radius; on foot a
                        // reminder shows once every 300 frames.
                        if (p.driving) Complete();
                        else if (Time.frameCount % 300 == 0) GameState.Say("Robu moraš dovesti autom — uzmi bilo koje auto (E).");
                    }
                    break;
                case "vidikovac":
                    // The player must also be within 15 m vertically of the peak, so standing
                    // below it inside the radius does not count.
                    if (d < j.radius && Mathf.Abs(pos.y - j.target.y) < 15f)
                    {
                        GameState.Say("Kakav pogled! Vidi se pola svijeta.");
                        Complete();
                    }
                    break;
                case "macka":
                    // izgubljena macka — pojavi se kad igrač priđe mjestu; ako je nestala, pojavi se ponovo.
                    if (j.cat == null && j.spawned) j.spawned = false;
                    // The 3D distance to the town centre must be under 260 m before the cat
                    // appears.
                    if (!j.spawned && Vector3.Distance(pos, j.spot) < 260f)
                    {
                        var town = OpenWorld.I ? OpenWorld.I.TownAt(j.spot, 1.2f) : null;
                        // The cat is placed within 60% of the town radius, or within 60 m when no
                        // town is found at spot.
                        float r = town != null ? town.R * 0.6f : 60f;
                        // Up to six random points per tick; each must be within 5 m of the
                        // navmesh, and the loop stops at the first success.
                        for (int attempt = 0; attempt < 6 && !j.spawned; attempt++)
                            if (NavMesh.SamplePosition(j.spot + new Vector3(UnityEngine.Random.Range(-r, r), 0, UnityEngine.Random.Range(-r, r)), out var nh, 5f, -1))
                            {
                                // root is reused across respawns.
                                if (!j.root) j.root = new GameObject("Posao_macka");
                                j.cat = Animal.Spawn(j.root.transform, Animal.Kind.Macka, nh.position, j.catName, 1f);
                                j.spawned = j.cat != null;
                                if (j.spawned) GameState.Say("Neko kaže da je vidio mačku " + j.catName + " u blizini. Prati zvjezdicu!");
                            }
                    }
                    break;
                case "razbojnici":
                    // The navmesh build starts when the player is within 230 m and the world
                    // reports the spot ready; a set navOp keeps it from restarting.
                    if (!j.spawned && j.navOp == null && Vector3.Distance(pos, j.spot) < 230f && OpenWorld.I && OpenWorld.I.IsReady(j.spot))
                    {
                        var settings = NavMesh.GetSettingsByID(0);
                        settings.overrideVoxelSize = true;
                        settings.voxelSize = 0.3f;
                        // A 110 × 60 × 110 m box centred 5 m above the camp, built at 0.3 m
                        // voxels.
                        var area = new Bounds(j.spot + Vector3.up * 5f, new Vector3(110, 60, 110));
                        var sources = new List<NavMeshBuildSource>();
                        NavMeshBuilder.CollectSources(area, ~0, NavMeshCollectGeometry.PhysicsColliders, 0, new List<NavMeshBuildMarkup>(), sources);
                        // Drops trigger colliders and anything under a vehicle, the player or an
                        // NPC, so those objects do not shape the bandits' navmesh.
                        sources.RemoveAll(s =>
                        {
                            if (s.component == null) return false;
                            var col = s.component.GetComponent<Collider>();
                            if (col != null && col.isTrigger) return true;
                            return s.component.GetComponentInParent<Drivable>() != null
                                || s.component.GetComponentInParent<PlayerController>() != null
                                || s.component.GetComponentInParent<NpcBase>() != null;
                        });
                        var data = new NavMeshData(settings.agentTypeID);
                        // Registered before the async build fills it; Cleanup removes it through
                        // nav.
                        j.nav = NavMesh.AddNavMeshData(data);
                        j.navOp = NavMeshBuilder.UpdateNavMeshDataAsync(data, settings, sources, area);
                    }
                    // Bandits appear only after the async build finishes.
                    if (!j.spawned && j.navOp != null && j.navOp.isDone)
                    {
                        j.spawned = true;
                        j.root = new GameObject("Posao_razbojnici");
                        var b = new Builder(j.root.transform);
                        // kolica i vatra na putu (vizualni orijentir)
                        b.Box(j.spot + new Vector3(4, 1.1f, 3), new Vector3(3.5f, 2.2f, 3f), "tkanina", true);
                        Atmosphere.Fire(j.root.transform, j.spot + Vector3.up * 0.3f, Settings.IsMobile);
                        for (int i = 0; i < 3; i++)
                        {
                            // Three positions 6 m from the camp at angles 0, 2.1 and 4.2 radians;
                            // each is snapped to the navmesh within 8 m or skipped.
                            var start = j.spot + new Vector3(Mathf.Cos(i * 2.1f) * 6f, 0f, Mathf.Sin(i * 2.1f) * 6f);
                            if (!NavMesh.SamplePosition(start, out var nh, 8f, -1)) continue;
                            var go = new GameObject("Razbojnik_" + i);
                            go.transform.SetParent(j.root.transform, false);
                            go.transform.position = nh.position + Vector3.up * 0.05f;
                            var en = go.AddComponent<Enemy>();
                            // The uid mixes Completed, the index and a random number, so each
                            // spawn gets its own id.
                            en.uid = $"posao_{Completed}_{i}_{UnityEngine.Random.Range(0, 99999)}";
                            // The patrol runs from the spawn point to a random point within 10 m
                            // of the camp, then to the camp itself.
                            en.patrol = new List<Vector3> { nh.position, j.spot + new Vector3(UnityEngine.Random.Range(-10f, 10f), 0, UnityEngine.Random.Range(-10f, 10f)), j.spot };
                            en.Configure(i == 0 ? "Teški" : i == 1 ? "Lovac" : "Stražar");
                            j.bandits.Add(en);
                        }
                        // If no bandit could be placed, the state resets and Cleanup removes root
                        // and the navmesh, so a later tick rebuilds.
                        if (j.bandits.Count == 0) { j.spawned = false; j.navOp = null; Cleanup(j); }
                        else GameState.Say("Razbojnici su ispred tebe!");
                    }
                    // The job completes when every bandit is destroyed or dead; the count check
                    // stops an empty list from passing All.
                    if (j.spawned && j.bandits.Count > 0 && j.bandits.All(e => e == null || e.IsDead)) Complete();
                    break;
            }
        }
    }
}
