/*
 * Builds an underground level far below the other maps, and tears it down again; all of its
 * positions are offsets from Origin. Enter clears any previous instance and builds the rooms,
 * props, pickups, notes, locked door, enemies and a runtime NavMesh under one root object. It then
 * switches the interior and atmosphere state, subscribes OnDied and teleports the player in.
 * Progress runs on GameState flags: the boss's death sets the defeated flag, Terminal requires
 * that flag, and Finish records the chosen ending. Exit and Reset remove the subscription, the
 * NavMesh data and the root.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    /// <summary>
    /// LABORATORIJA 7 (poglavlje 3) — tajni podzemni kompleks ispod grada.
    /// Proceduralno se gradi u zasebnom "svijetu" daleko ispod svih ostalih
    /// karata.
    /// Cilj: pribaviti karticu NIVO 2, proći serversku sobu, razbiti
    /// zaključana vrata Komore, pobijediti dr Halilovića i očitati
    /// terminal — koji nudi da se Master signal zauvijek ugasi
    /// (ili zadrži).
    /// </summary>
    public static class Lab
    {
        /// <summary>
        /// Origin sits 3500 m down, so the level never overlaps other geometry. The root is placed
        /// here, so builder coordinates are local, while Target, Spawn and the NavMesh bounds add
        /// Origin explicitly.
        /// </summary>
        public static readonly Vector3 Origin = new Vector3(0f, -3500f, 0f);
        // sve relativno na Origin (ispod grada je daleko od ostalih karata)
        static readonly Vector3 CardPos = new Vector3(7.2f, 1.0f, 38f);       // kartica NIVO 2 (stol)
        static readonly Vector3 TermPos = new Vector3(0f, 1.2f, 72f);          // terminal
        static readonly Vector3 BossPos = new Vector3(0f, 0.05f, 62f);         // dr Halilović
        /// <summary>
        /// Unlike the other offsets, SurfaceExit is a world position: Tp and Interior.ReturnPos use
        /// it without adding Origin.
        /// </summary>
        static readonly Vector3 SurfaceExit = new Vector3(0f, 0.1f, -171.5f);

        /// <summary>
        /// Active blocks a second Enter while the lab exists and lets Exit do nothing when the
        /// player is outside.
        /// </summary>
        public static bool Active;
        static GameObject _root;
        static NavMeshDataInstance _nav;
        /// <summary>
        /// Records whether _nav was actually added, so Reset removes the NavMesh data only once and
        /// skips it when the build produced nothing.
        /// </summary>
        static bool _hasNav;

        /// <summary>
        /// Reset can be called repeatedly: removing a handler that is not subscribed does nothing,
        /// and each other step is guarded.
        /// </summary>
        public static void Reset()
        {
            Active = false;
            Enemy.Died -= OnDied;
            if (_hasNav) { NavMesh.RemoveNavMeshData(_nav); _hasNav = false; }
            // Object.Destroy completes at the end of the frame, but _root is cleared immediately
            // so the next Build starts from a new root.
            if (_root) Object.Destroy(_root);
            _root = null;
        }

        /// <summary>Ciljne pozicije u laboratoriji prema ključu zadatka.</summary>
        public static bool Target(string key, out Vector3 pos)
        {
            // Every key returns true. An unknown key falls to the entrance point 8 m inside the
            // hall, e.g. Origin + (0,0,8) = (0,-3500,8).
            pos = Origin;
            switch (key)
            {
                case "lab_kartica": pos = Origin + CardPos; return true;
                // The defeated-boss marker stands at z 56, in front of the boss's start at z 62.
                case "lab_dr_pobijedjen": pos = Origin + new Vector3(0f, 0f, 56f); return true;
                case "poglavlje_3": pos = Origin + TermPos; return true;
                default: pos = Origin + new Vector3(0f, 0f, 8f); return true; // lab_ulaz
            }
        }

        // ---------------- ulazak/izlazak ----------------
        static void Tp(PlayerController p, Vector3 pos, float yaw)
        {
            // The CharacterController is switched off while the transform is moved, because an
            // enabled controller can override a direct position change.
            p.cc.enabled = false;
            p.transform.position = pos;
            p.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            p.velocity = Vector3.zero;
            p.cc.enabled = true;
            p.SetView(yaw);
        }

        public static void Enter(PlayerController p)
        {
            // Entry is refused while driving or when the lab is already built.
            if (p == null || p.driving != null || Active) return;
            // Reset runs before Build so that geometry or NavMesh left from an earlier visit is
            // not duplicated.
            Reset(); Build(); Active = true;
            Interior.Inside = true; Interior.Name = "Laboratorija 7";
            Interior.ReturnPos = SurfaceExit; Interior.ReturnYaw = 180f;
            Atmosphere.Indoors = true;
            // This subscribes after Reset has unsubscribed, so OnDied is attached exactly once per
            // visit.
            Enemy.Died += OnDied;
            // The player lands 2.2 m into the hall, facing +z toward the corridor; yaw 0 looks
            // along +z.
            Tp(p, Origin + new Vector3(0f, 0.1f, 2.2f), 0f);
            GameState.SetFlag("lab_ulaz");
            GameState.Say("Siđeš stepenicama u Laboratoriju 7. Hladan zrak, zujanje servera…");
            Audio.I.Play("vrata", 0.6f, 1f);
        }

        public static void Exit(PlayerController p)
        {
            if (!Active || p == null) return;
            // The player is moved to the surface before Reset removes the lab's floors and
            // NavMesh.
            Tp(p, SurfaceExit, 180f);
            Reset();
            Interior.Inside = false;
            Atmosphere.Indoors = false;
            Audio.I.Play("vrata", 0.6f, 1f);
        }

        static void OnDied(Enemy e)
        {
            // The Unity bool conversion skips destroyed enemies. Only the boss uid sets the
            // defeated flag that Terminal checks.
            if (e && e.uid == "lab_dr")
            {
                GameState.SetFlag("lab_dr_pobijedjen");
                GameState.Say("Dr Halilović je poražen. Terminal na kraju Komore je slobodan.");
            }
        }

        // ---------------- izgradnja ----------------
        // Soba u lokalnim koordinatama (y od poda)
        static void Room(Builder b, float x0, float z0, float x1, float z1, float h, string mat,
                          float[][] south = null, float[][] north = null, bool endWalls = true)
        {
            // Floor and ceiling are 0.6 m larger than the room so they overlap the walls. For the
            // hall (-8..8, 0..12), the floor is 16.6 × 12.6 centred at (0,-0.1,6), with its top at
            // y 0.
            float cx = (x0 + x1) / 2f, cz = (z0 + z1) / 2f;
            b.Box(new Vector3(cx, -0.1f, cz), new Vector3(x1 - x0 + 0.6f, 0.2f, z1 - z0 + 0.6f), "beton_tamni", true, surface: "beton"); // pod
            b.Box(new Vector3(cx, h + 0.1f, cz), new Vector3(x1 - x0 + 0.6f, 0.2f, z1 - z0 + 0.6f), "beton", true, surface: "beton"); // plafon
            if (endWalls)
            {
                // The opening arrays for the south and north walls are passed unchanged to
                // Builder.Wall. With endWalls false, corridors get only side walls, and their ends
                // open into the adjoining rooms.
                b.Wall(new Vector3(x0, 0f, z0), x1 - x0, h, horiz: true, mat, south); // južni zid
                b.Wall(new Vector3(x0, 0f, z1), x1 - x0, h, horiz: true, mat, north); // sjeverni zid
            }
            b.Wall(new Vector3(x0, 0f, z0), z1 - z0, h, horiz: false, mat);            // zapadni zid
            b.Wall(new Vector3(x1, 0f, z0), z1 - z0, h, horiz: false, mat);            // istočni zid
        }

        // mala neonska lampa koja osvjetljuje prostoriju
        static void Lamp(Builder b, Vector3 pos, Color c, float intensity, float range)
        {
            // The fixture box sits 0.15 m above the light source, so the light is not placed
            // inside the mesh.
            b.Box(pos + Vector3.up * 0.15f, new Vector3(1.2f, 0.06f, 0.4f), "svjetlo", false, surface: "beton");
            b.PointLight(pos, c, intensity, range);
        }

        // server-ormar uz zid
        static void Rack(Builder b, Vector3 pos, bool faceEast)
        {
            // Width and depth swap with orientation so the 0.9 m side always spans the room axis.
            // The LED is offset 0.47 m toward the room: half depth 0.45 plus half its 0.04
            // thickness puts it flush on the front face.
            b.Box(pos + Vector3.up * 1.2f, new Vector3(faceEast ? 0.9f : 1f, 2.4f, faceEast ? 1f : 0.9f), "metal_tamni", true, surface: "beton");
            var led = b.Box(pos + Vector3.up * 1.6f + (faceEast ? Vector3.right : Vector3.left) * 0.47f,
                new Vector3(0.04f, 0.5f, 0.5f), "svjetlo", false, surface: "beton");
            // The shared material is replaced with an emissive cyan so the strip glows without its
            // own light.
            led.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.1f, 0.7f, 1f), 0.2f, 0f, emissive: true);
        }

        static void Build()
        {
            // Every object is parented under this root at Origin, so Reset needs to destroy only
            // this one object.
            _root = new GameObject("Laboratorija7");
            _root.transform.position = Origin;
            Transform R = _root.transform;
            Builder b = new Builder(R);
            Color coldLight = new Color(0.7f, 0.85f, 1f);
            // This is the default height for the hall and server room. Corridors use 3.2 m and the
            // chamber uses 5 m, which is why the lamp heights vary below.
            float h = 4.0f;

            // ====== 1) ULAZNI HOLJ ======
            Room(b, -8f, 0f, 8f, 12f, h, "beton", null, new float[][] { new float[] { 8f, 3f, 0f, 3f } });
            // hodnik prema serverskoj sobi
            Room(b, -2f, 12f, 2f, 22f, 3.2f, "beton_tamni", null, null, endWalls: false);

            // ====== 2) SERVERSKA SOBA ======
            Room(b, -10f, 22f, 10f, 42f, h, "beton", new float[][] { new float[] { 10f, 3f, 0f, 3f } },
                new float[][] { new float[] { 10f, 3f, 0f, 3f } });
            // 2. hodnik prema komori
            Room(b, -2f, 42f, 2f, 50f, 3.2f, "beton_tamni", null, null, endWalls: false);

            // ====== 3) KOMORA SUBJEKTA ======
            Room(b, -12f, 50f, 12f, 76f, 5f, "beton", new float[][] { new float[] { 12f, 3f, 0f, 3f } });   // južni zid

            // lampe
            Lamp(b, new Vector3(0f, h - 0.4f, 6f), coldLight, 2.4f, 14f);
            // Corridor lamps hang at 2.8 m, under the 3.2 m corridor ceiling.
            Lamp(b, new Vector3(0f, 2.8f, 17f), coldLight, 1.6f, 8f);
            Lamp(b, new Vector3(-5f, h - 0.4f, 28f), coldLight, 2.4f, 13f);
            Lamp(b, new Vector3(5f, h - 0.4f, 36f), coldLight, 2.4f, 13f);
            // The red tint marks the corridor leading to the locked chamber door at z 42.
            Lamp(b, new Vector3(0f, 2.8f, 46f), new Color(1f, 0.5f, 0.4f), 1.6f, 8f);   // crveno svjetlo u hodniku
            // Chamber lamps hang at 4.4 m, under the 5 m ceiling.
            Lamp(b, new Vector3(-6f, 4.4f, 58f), new Color(0.6f, 0.9f, 1f), 2.8f, 16f);
            Lamp(b, new Vector3(6f, 4.4f, 68f), new Color(0.6f, 0.9f, 1f), 2.8f, 16f);

            // natpisi na zidovima
            Sign(R, "LABORATORIJA 7", new Vector3(0f, 3.3f, 11.6f), new Color(0.4f, 0.85f, 1f), 0.1f);
            // Signs sit 0.4 m off a wall: this one is just inside the server room's south wall at
            // z 22.
            Sign(R, "SERVERSKA · NIVO 1", new Vector3(0f, 3.3f, 22.4f), new Color(0.4f, 0.85f, 1f), 0.08f);
            Sign(R, "KOMORA SUBJEKTA · NIVO 2", new Vector3(0f, 2.7f, 42.4f), new Color(1f, 0.45f, 0.4f), 0.07f);

            // stolovi u holu i izlaz u grad
            b.Box(new Vector3(-6f, 0.45f, 6f), new Vector3(1.4f, 0.9f, 3f), "drvo", true, surface: "beton");
            b.Box(new Vector3(6f, 0.45f, 3f), new Vector3(2.4f, 0.9f, 1f), "drvo", true, surface: "beton");
            // The exit is placed right behind the arrival point (z 2.2) and calls Exit with the
            // clicking player.
            Usable.Create(R, "lab_izlaz", new Vector3(0f, 1f, 0.9f), "Popni se u grad",
                (PlayerController p) => { Exit(p); return false; }, false);

            // bilješka na stolu
            Note(b, R, new Vector3(-6f, 0.93f, 6f), "lab_bilj_1", "Pročitaj dnevnik osoblja",
                "DNEVNIK OSOBLJA — L7\n\nDan 212. Signal radi bolje nego što smo planirali. Sirena „vodi“ ljude kao stoku. Samo je Subjekt A.K. ostao neosjetljiv — hoda kroz sirenu kao kroz tišinu.\n\nDr Halilović traži da se Subjekt vrati u Komoru. „Bez njega Master signal nema ključ.“");

            // The pickup's y 0.95 puts it just above the 0.9 m tabletop of the table at (6, 3).
            Pickup.Create(R, "zavoj", "lab_zavoj_1", new Vector3(5.5f, 0.95f, 3f), 1);

            // serverski ormari uz zapadni i istočni zid
            for (int i = 0; i < 5; i++)
            {
                // Five racks per side, 3.4 m apart: z 25, 28.4, 31.8, 35.2 and 38.6, all inside
                // the room's 22–42 span.
                Rack(b, new Vector3(-9f, 0f, 25f + i * 3.4f), true);   // lijevi red (okrenut ka sredini)
                Rack(b, new Vector3(9f, 0f, 25f + i * 3.4f), false);   // desni red
            }
            // stol kartice i stolovi u serverskoj
            b.Box(new Vector3(7.2f, 0.45f, 38f), new Vector3(2f, 0.9f, 1.2f), "drvo", true, surface: "beton");
            b.Box(new Vector3(-3f, 0.45f, 33f), new Vector3(3f, 0.9f, 1.2f), "drvo", true, surface: "beton");
            b.Box(new Vector3(-3f, 0.45f, 27f), new Vector3(3f, 0.9f, 1.2f), "drvo", true, surface: "beton");

            // KARTICA NIVO 2 je na stolu uz desni zid
            Pickup.Create(R, "kartica_lab", "lab_kartica_p", CardPos, 1);
            // energetski napitak na stolu
            Pickup.Create(R, "energetski_napitak", "lab_en_1", new Vector3(-3f, 0.95f, 33f), 1);

            // dodatna bilješka u serverskoj (poruka osoblju)
            Note(b, R, new Vector3(-3f, 0.93f, 27f), "lab_bilj_2", "Pročitaj internu prepisku",
                "INTERNO — Halilović → osiguranje\n\nKartica NIVO 2 ostaje na stolu u serverskoj samo dok sam ja u zgradi. Ako Subjekt dođe do Komore, pustite ga. Želim da vidi sam.\n\nP.S. Sirenu ne gasiti. Niko ne smije znati da se može ugasiti.");

            // vrata Komore — zaključana bez NIVO 2 kartice
            var komoraDoor = Door.Create(R, "lab_k2", new Vector3(0f, 0f, 42f), 3f, 3f, "kartica_lab", false, new Color(0.45f, 0.1f, 0.1f));
            // The door at z 42 needs the "kartica_lab" item, the same id as the card pickup in the
            // server room.
            komoraDoor.lockedText = "Vrata traže pristupnu karticu NIVO 2. Potraži je u serverskoj sobi (stol uz desni zid).";

            // SERVERSKA: stražari + lovac
            Spawn(R, "Stražar", "lab_s1", new Vector3(-4f, 0f, 30f),
                new Vector3[] { new Vector3(-4f, 0f, 30f), new Vector3(4f, 0f, 30f), new Vector3(4f, 0f, 38f) });
            Spawn(R, "Stražar", "lab_s2", new Vector3(4f, 0f, 26f),
                new Vector3[] { new Vector3(4f, 0f, 26f), new Vector3(-4f, 0f, 38f), new Vector3(0f, 0f, 40f) });
            // The server-room enemies are created before the NavMesh is built; the chamber enemies
            // are created after it.
            Spawn(R, "Lovac", "lab_l1", new Vector3(0f, 0f, 34f),
                new Vector3[] { new Vector3(0f, 0f, 34f), new Vector3(-6f, 0f, 24f), new Vector3(6f, 0f, 24f) });

            // ====== 3) KOMORA SUBJEKTA ======
            // dva velika staklena cilindra sa svjetlom
            b.Cylinder(new Vector3(-7f, 2f, 66f), 1.4f, 4f, "staklo", true);
            b.Cylinder(new Vector3(7f, 2f, 66f), 1.4f, 4f, "staklo", true);
            // The lights share the cylinders' centres, so each glass tube appears lit from inside.
            b.PointLight(new Vector3(-7f, 2f, 66f), new Color(0.3f, 0.9f, 1f), 2f, 6f);
            b.PointLight(new Vector3(7f, 2f, 66f), new Color(0.3f, 0.9f, 1f), 2f, 6f);
            // terminal na kraju komore
            b.Box(new Vector3(0f, 0.55f, 73.4f), new Vector3(6f, 1.1f, 1.4f), "metal_tamni", true, surface: "beton"); // sto OD ZIDA na kraju
            var termSc = b.Box(new Vector3(0f, 2f, 74.6f), new Vector3(5f, 1.6f, 0.1f), "svjetlo", false, surface: "beton");
            // The terminal screen also gets an emissive material, like the rack LEDs.
            termSc.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.15f, 0.8f, 1f), 0.3f, 0f, emissive: true);

            // zavoj + energetski napitak u komori
            Pickup.Create(R, "zavoj", "lab_zavoj_2", new Vector3(-9f, 0.2f, 54f), 1);
            // These chamber pickups stand by the side walls at x ±9, just inside the chamber
            // entrance.
            Pickup.Create(R, "energetski_napitak", "lab_en_2", new Vector3(9f, 0.2f, 54f), 1);

            // terminal (klik → dosije)
            Usable.Create(R, "lab_terminal", TermPos, "Glavni terminal — dosije „A.K.“",
                (PlayerController p) => { Terminal(p); return false; }, false);

            // ====== NavMesh zone (zasebna zona, destroy pri izlasku) ======
            Physics.SyncTransforms();
            // The settings for agent type 0 are copied and tuned only for this build; the stored
            // defaults are not changed.
            var bs = NavMesh.GetSettingsByID(0);
            bs.agentRadius = 0.45f;
            bs.agentHeight = 1.8f;
            bs.agentClimb = 0.4f;
            bs.agentSlope = 45f;
            bs.overrideVoxelSize = true;
            bs.voxelSize = 0.2f;   // finije — ulazi su 3 m
            // Centre z 38 with size 90 spans local z -7..83, covering the rooms' 0..76. x ±15
            // covers the chamber's ±12, and y -3..7 (world -3503..-3493) covers the floor and the
            // 5 m ceiling.
            Bounds bnd = new Bounds(Origin + new Vector3(0f, 2f, 38f), new Vector3(30f, 10f, 90f));
            var srcs = new List<NavMeshBuildSource>();
            // ~0 selects every layer. Only physics colliders inside the bounds become sources,
            // which is why transforms were synced first.
            NavMeshBuilder.CollectSources(bnd, ~0, NavMeshCollectGeometry.PhysicsColliders, 0, new List<NavMeshBuildMarkup>(), srcs);
            // isključi triggere (ulaz, vrata)
            srcs.RemoveAll(s => s.component != null && s.component.GetComponent<Collider>()?.isTrigger == true);
            // Sources are already in world space, so the NavMesh is built with zero offset and
            // identity rotation.
            NavMeshData data = NavMeshBuilder.BuildNavMeshData(bs, srcs, bnd, Vector3.zero, Quaternion.identity);
            // When the build returns null, nothing is added and _hasNav stays false, so Reset does
            // not try to remove it.
            if (data != null) { _nav = NavMesh.AddNavMeshData(data); _hasNav = true; }

            // ====== DR HALILOVIĆ (Teški, model Komandant) ======
            Spawn(R, "Teški", "lab_t1", new Vector3(-5f, 0f, 56f),
                new Vector3[] { new Vector3(-5f, 0f, 56f), new Vector3(5f, 0f, 56f) });
            // Spawn returns null when the boss was already defeated, so the stat overrides below
            // run only for a live boss.
            var boss = Spawn(R, "Teški", "lab_dr", BossPos, new Vector3[] { BossPos, BossPos + new Vector3(3f, 0f, 2f) });
            if (boss)
            {
                boss.modelName = "Komandant";
                // HP grows 8 % per level above 1: level 1 gives 650, level 6 gives 650 × 1.4 =
                // 910.
                boss.maxHp = 650f * (1 + (GameState.Level - 1) * 0.08f);
                boss.hp = boss.maxHp;
                boss.damage = 22f;
                boss.chaseSpeed = 4.3f;
                boss.xpReward = 350;
                boss.transform.localScale = Vector3.one * 1.15f;
            }
        }

        static Enemy Spawn(Transform parent, string type, string uid, Vector3 localPos, Vector3[] patrol)
        {
            // An enemy whose "porazen_" flag is set is not recreated on later visits.
            if (GameState.Flag("porazen_" + uid)) return null;
            var go = new GameObject(type + "_" + uid);
            go.transform.SetParent(parent, false);
            // Parenting with worldPositionStays false and then setting the world position gives
            // Origin + localPos, lifted 0.05 m off the floor.
            go.transform.position = Origin + localPos + Vector3.up * 0.05f;
            var e = go.AddComponent<Enemy>();
            e.uid = uid;
            // Patrol points are given in lab-local coordinates and are converted to world space
            // here.
            e.patrol = patrol.Select(v => Origin + v).ToList();
            e.Configure(type);
            return e;
        }

        static void Sign(Transform t, string text, Vector3 pos, Color c, float size)
        {
            var go = new GameObject("natpis");
            go.transform.SetParent(t, false);
            go.transform.localPosition = pos;
            // Signs keep the root's orientation; the fixed fontSize and the characterSize argument
            // together set the text scale.
            go.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            var tm = go.AddComponent<TextMesh>();
            tm.text = text;
            tm.characterSize = size;
            tm.fontSize = 64;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.color = c;
        }

        static void Note(Builder b, Transform t, Vector3 pos, string uid, string prompt, string text)
        {
            b.Box(pos + Vector3.up * 0.01f, new Vector3(0.22f, 0.01f, 0.3f), "papir", false, surface: "beton");
            Usable.Create(t, uid, pos, prompt, (PlayerController p) =>
            {
                // With no HUD the note is not shown, but the XP step below still runs.
                var h = GameController.I ? GameController.I.hud : null;
                if (h != null) h.ShowDocument(text);
                // The flag is added on the first read only, so the 10 XP reward is granted once
                // per note.
                if (!GameState.Flag("procitano_" + uid)) { GameState.Flags.Add("procitano_" + uid); GameState.AddXp(10, "dokument"); }
                return false;
            }, false);
        }

        static void Terminal(PlayerController p)
        {
            var h = GameController.I ? GameController.I.hud : null;
            // Without a HUD, the terminal does nothing and shows no message.
            if (h == null) return;
            // The terminal opens only after OnDied has set the boss-defeated flag.
            if (!GameState.Flag("lab_dr_pobijedjen"))
            {
                GameState.Say("Terminal je zaključan. Dr Halilović ga čuva — pobijedi ga.");
                return;
            }
            var c = h.OpenWindow("lab_dosije", new Vector2(820, 640), "DOSIJE: SUBJEKT A.K.", true);
            UiKit.Label(c, "Ime: AMAR KARAVDIĆ („ANONS“)\nStatus: IMUN NA SIGNAL\n\nProjekat BAŠTA je svaku sirenu pretvarao u naredbu. Ti si bio prvi test — i jedini koji nije poslušao. Pobjegao si iz hale B s dokumentima koje si kasnije sakrio u skladištu.\n\nUnutar Komore stoji Master predajnik: sirena nad cijelom Paklenom Baštom. Dr Halilović ga nije htio ugasiti jer bi tada izgubio vlast nad ljudima.", 19, Color.white);
            UiKit.Label(c, "Šta ćeš uraditi?", 20, new Color(1f, 0.85f, 0.3f));
            // Both choices lead to Finish and differ only in the off argument.
            UiKit.Btn(c, "UGASI Signal zauvijek (sirena prestaje)", () => Finish(true), 700f, 46f, 19);
            UiKit.Btn(c, "ZADRŽI Signal, kopiraj podatke (sirena ostaje)", () => Finish(false), 700f, 46f, 19);
        }

        public static void Finish(bool off)
        {
            var h = GameController.I ? GameController.I.hud : null;
            // Choosing to keep the signal removes "signal_ugasen", so a later Finish can reverse
            // an earlier choice.
            GameState.Decisions["signal"] = off ? "ugasen" : "zadrzan";
            if (off) GameState.SetFlag("signal_ugasen"); else GameState.Flags.Remove("signal_ugasen");
            GameState.SetFlag("poglavlje_3");
            // The 500 reward is checked before "kraj_igre" is added, so it is paid only on the
            // first Finish.
            if (!GameState.Flag("kraj_igre")) GameState.AddMoney(500, "Laboratorija 7");
            GameState.Flags.Add("kraj_igre");
            // All state changes above happen even when no HUD exists; only the ending window is
            // skipped.
            if (h == null) return;
            var c = h.OpenWindow("kraj", new Vector2(760, 560), "KRAJ POGLAVLJA", true);
            UiKit.Label(c, off
                ? "Predajnik utihne. Prvi put poslije mnogo godina Paklena Bašta čuje samo vjetar. Ljudi se bude. Amar izlazi na svjetlo — tamo gdje ga čeka Mirza s pitanjem: „Pa, šta sad?“"
                : "Podaci su kopirani. Sirena ostaje — ali sada je ti kontrolišeš. Amar izlazi na svjetlo s moći koju niko nije smio imati. Ostaje pitanje: za koga je ti zapravo koristiš?", 20, Color.white);
            UiKit.Label(c, "Čestitamo! Završio si glavnu priču PAKLENE BAŠTE: USKRSNUĆE. Svijet ostaje otvoren — vozi, radi, klađenje, istraži sva naselja i završi sporedne misije.", 18, new Color(0.6f, 1f, 0.7f));
            UiKit.Btn(c, "Nastavi igru (izlaz u grad)", () =>
            {
                // The window closes first, then the current player is sent to the surface through
                // Exit.
                h.Close(true);
                var p = GameController.I.player;
                if (p) Exit(p);
            }, 420f, 48f, 20);
        }
    }
}
