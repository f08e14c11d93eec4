/*
 * Builds the open-world expansion of the level on top of an existing Level01: ground, a fenced
 * perimeter with three exits, and then the city, industrial and forest districts, each placed
 * through the level's Builder. Geometry goes through the Builder, while doors, pickups, enemies,
 * usables and trigger zones are parented to the level's transform. Several placements use
 * UnityEngine.Random, so building sizes, car poses and tree positions differ from one build to the
 * next. Persistent GameState flags decide whether defeated enemies reappear and whether the Lab 7
 * door still stands. The three fuses the lab panel needs come from the city shop, the factory
 * commander's drop and the forest cabin.
 */
using System;
using System.Linq;
using UnityEngine;
namespace DalriVan
{
    public static class LevelExpansion
    {
        /// <summary>
        /// Packs its four arguments into a float array in the order c, w, lo, hi. Building receives
        /// arrays of these in different argument positions.
        /// </summary>
        static float[] O(float c, float w, float lo, float hi) => new float[] { c, w, lo, hi };

        /// <summary>
        /// Must run after the level's Builder exists, because it reads L.b before anything else.
        /// The district builders run in a fixed order, and the siren and quest-watcher objects are
        /// created last.
        /// </summary>
        public static void Build(Level01 L)
        {
            // The low flag is set for quality level 0 or on mobile. It lowers the forest's tree
            // and rock counts and is passed to the fire and smoke effects.
            var b = L.b; bool low = Settings.Quality == 0 || Settings.IsMobile;
            b.Box(new Vector3(0, -0.52f, -45f), new Vector3(320, 1, 290), "trava", true, "trava");
            // The south fence is split between x -47 and -33, leaving a gap where the asphalt road
            // at x -40 leaves the map.
            b.Fence(new Vector3(-145, 0, -178), new Vector3(-47, 0, -178)); b.Fence(new Vector3(-33, 0, -178), new Vector3(145, 0, -178));
            b.Fence(new Vector3(-145, 0, 88), new Vector3(145, 0, 88));
            // The west fence skips z 8 to 22, the gap for the dirt path centred at z 15. The east
            // fence below skips z -37 to -23, around the road at z -30.
            b.Fence(new Vector3(-145, 0, -178), new Vector3(-145, 0, 8)); b.Fence(new Vector3(-145, 0, 22), new Vector3(-145, 0, 88));
            b.Fence(new Vector3(145, 0, -178), new Vector3(145, 0, -37)); b.Fence(new Vector3(145, 0, -23), new Vector3(145, 0, 88));
            b.Box(new Vector3(-40, 0.03f, -176), new Vector3(9, 0.04f, 32), "asfalt", true);
            b.Box(new Vector3(74, 0.03f, -15), new Vector3(8, 0.04f, 30), "asfalt", true);
            b.Box(new Vector3(117, 0.03f, -30), new Vector3(94, 0.04f, 8), "asfalt", true);
            b.Box(new Vector3(-133, 0.035f, 15), new Vector3(54, 0.04f, 4), "zemlja", true, "trava");
            // Each tuple gives a sign's base position, its yaw and its text. A thin pole is placed
            // at each fence gap, and the text sits 2.6 units above the base.
            foreach (var (pos, ry, txt) in new (Vector3, float, string)[] { (new Vector3(-33, 0, -170), 0, "OTVORENI SVIJET ↑"), (new Vector3(139, 0, -36), -90, "OTVORENI SVIJET →"), (new Vector3(-139, 0, 8), 90, "OTVORENI SVIJET ←") })
            { b.Box(pos + Vector3.up * 1.2f, new Vector3(0.12f, 2.4f, 0.12f), "metal_tamni", true); Sign(L.transform, txt, pos + Vector3.up * 2.6f, ry, new Color(1, 0.85f, 0.3f), 0.05f); }
            City(L, b, low); Industrial(L, b, low); Forest(L, b, low);
            new GameObject("Sirena").AddComponent<SirenEvent>();
            new GameObject("PratilacMisija").AddComponent<QuestWatcher>();
        }

        static void City(Level01 L, Builder b, bool low)
        {
            var T = L.transform;
            b.Box(new Vector3(0, 0.02f, -110), new Vector3(10, 0.04f, 130), "asfalt", true);
            foreach (float zz in new float[] { -80, -120, -160 })
                b.Box(new Vector3(0, 0.025f, zz), new Vector3(140, 0.04f, 10), "asfalt", true);
            foreach (float side in new float[] { -6.5f, 6.5f }) b.Box(new Vector3(side, 0.08f, -110), new Vector3(3, 0.16f, 130), "beton", true);

            var sides = new (float x, float s)[] { (-65, -8), (8, 65) };
            var blocks = new (float zs, float ze)[] { (-76, -50), (-116, -86), (-156, -126) };
            // n numbers the block/side pairs 1 to 6: block one gives n 1 and 2, block two gives 3
            // and 4, block three gives 5 and 6.
            int n = 0;
            foreach (var (zs, ze) in blocks)
            foreach (var (ox, s) in sides)
            {
                n++;
                // The whole middle block (z -116 to -86) is skipped on both sides, because the
                // shop and the house are built there by hand further down.
                if (n == 3 || n == 4) continue;
                float zc = (zs + ze) / 2f; float x0 = ox, x1 = 0, firstLineX = 0; bool first = false;
                // Buildings are laid west to east until fewer than 8 units remain before the
                // side's end. Example, left side: x starts at -65 and the loop stops once x
                // reaches -16 or more.
                for (float x = ox; x < s - 8; )
                {
                    // The length is clamped so a row never passes the street-side limit s. Each
                    // building is 2 units shorter than its step, which leaves a gap between
                    // neighbours.
                    float len = UnityEngine.Random.Range(12f, 20f); if (x + len > s) len = s - x;
                    float h = UnityEngine.Random.Range(8f, 24f);
                    string[] mats = { "cigla", "zid", "beton" };
                    b.Building(x, zs + 2, x + len - 2, ze - 2, h, mats[UnityEngine.Random.Range(0, 3)]);
                    // Records the centre of the first building's front face, used for the front
                    // door. x1 keeps the east end of the last building placed.
                    if (!first) { first = true; firstLineX = x + (len - 2) / 2f; }
                    x1 = x + len - 2; x += len;
                }
                // bočna vrata prema ulici i prednja vrata prve zgrade u nizu
                Vector3 sidePos = ox < 0f ? new Vector3(x1 + 0.32f, 0, zc) : new Vector3(x0 - 0.32f, 0, zc);
                // Left-side doors face +90 and sit just east of the last building. Right-side
                // doors use x0 (the row start, for example 8 - 0.32 = 7.68) and face -90, so both
                // open toward the central avenue.
                float sideRot = ox < 0f ? 90f : -90f;
                // The front door sits 0.32 outside the face at zs + 2, which is the face that
                // building uses.
                Vector3 frontPos = new Vector3(firstLineX, 0, zs + 2 - 0.32f);
                if (n == 1)
                {
                    EnterDoor.Create(T, sidePos, sideRot, PlaceKind.Autoskola, "Autoškola „Sigurni put“", 7101);
                    EnterDoor.Create(T, frontPos, 180f, PlaceKind.Kladionica, "Kladionica Centar", 7102);
                    EnterDoor.Create(T, new Vector3(x1 - 5f, 0, zs + 2 - 0.32f), 180f, PlaceKind.Policija, "Policijska stanica Centar", 7108);
                }
                else if (n == 2)
                {
                    EnterDoor.Create(T, sidePos, sideRot, PlaceKind.Hotel, "Hotel Bosna", 7107);
                    EnterDoor.Create(T, frontPos, 180f, PlaceKind.Agencija, "Agencija Čuvar", 7109);
                }
                else if (n == 5)
                {
                    EnterDoor.Create(T, sidePos, sideRot, PlaceKind.Kafana, "Kafana Avenija", 7103);
                    EnterDoor.Create(T, frontPos, 180f, PlaceKind.Prodavnica, "Pekara Avenija", 7104);
                }
                else if (n == 6)
                {
                    EnterDoor.Create(T, sidePos, sideRot, PlaceKind.Prodavnica, "Market 24h", 7105);
                    EnterDoor.Create(T, frontPos, 180f, PlaceKind.AutoSalon, "Auto salon Centar", 7106);
                }
            }

            // PRODAVNICA + pult
            b.Building(10, -116, 34, -88, 6, "zid", null, null, null, new[] { O(14, 3, 0, 2.6f) });
            Sign(T, "PRODAVNICA", new Vector3(9.8f, 5, -102), 90, new Color(0.9f, 0.85f, 0.3f), 0.08f);
            for (int i = 0; i < 4; i++)
                b.Box(new Vector3(18 + i * 4, 1, -100), new Vector3(1, 2, 8), "metal_tamni", true);
            b.Box(new Vector3(30, 0.5f, -112), new Vector3(4, 1, 1.2f), "drvo", true);
            Pickup.Create(T, "osigurac", "osigurac_grad", new Vector3(30, 1f, -112));
            Pickup.Create(T, "konzerva", "k_grad", new Vector3(20, 0, -95));
            Pickup.Create(T, "energetski_napitak", "en_grad", new Vector3(26, 0, -108));
            // Every Spawn passes the start point again as the first patrol point, so patrols begin
            // where the enemy stands.
            Spawn(T, "Teški", "tezak_prodavnica", new Vector3(22, 0, -104), new Vector3(22, 0, -104), new Vector3(28, 0, -94), new Vector3(16, 0, -94));

            // Kuća Lejle
            b.Building(-58, -116, -24, -88, 15, "cigla", null, null, new[] { O(14, 2, 0, 2.4f) });
            b.Box(new Vector3(-41, 7.5f, -87.9f), new Vector3(30, 0.3f, 0.3f), "beton_tamni", false);
            var lejla = new GameObject("Lejla"); lejla.transform.SetParent(T, false); lejla.transform.position = new Vector3(-30, 0.05f, -100);
            lejla.AddComponent<NpcLejla>();
            // Three hunters placed diagonally, 3 units apart in x and 6 in z, all patrolling
            // between (-12, -86) and (-12, -114).
            for (int i = 0; i < 3; i++)
            {
                var start = new Vector3(-18 + i * 3, 0, -95 - i * 6);
                Spawn(T, "Lovac", "lejla_" + i, start, start, new Vector3(-12, 0, -86), new Vector3(-12, 0, -114));
            }

            // Gradska straža
            Spawn(T, "Stražar", "grad_1", new Vector3(3, 0, -70), new Vector3(3, 0, -70), new Vector3(3, 0, -118), new Vector3(30, 0, -120));
            Spawn(T, "Stražar", "grad_2", new Vector3(-3, 0, -140), new Vector3(-3, 0, -140), new Vector3(-40, 0, -120), new Vector3(-3, 0, -122));
            Spawn(T, "Teški", "metro_cuvar", new Vector3(0, 0, -158), new Vector3(-6, 0, -158), new Vector3(6, 0, -158));

            // Metro stanica M7 + ulaz u lab
            b.Building(-8, -176, 8, -166, 4.5f, "beton", null, new[] { O(8, 4, 0, 3) });
            Sign(T, "METRO  ·  M7", new Vector3(0f, 4f, -165.7f), 0, new Color(0.3f, 0.7f, 1f), 0.09f);
            // Six steps, each 0.3 lower and 0.6 further south, form the stairwell down from the
            // metro entrance.
            for (int i = 0; i < 6; i++)
                b.Box(new Vector3(0, -0.15f - i * 0.3f, -168 - i * 0.6f), new Vector3(4, 0.3f, 0.6f), "beton_tamni", false);
            // The lab door starts locked. Its locked text and the non-hackable setting leave the
            // panel below as the only way to open it.
            var labDoor = Door.Create(T, "lab7", new Vector3(0, 0, -175.5f), 3f, 3f, "nema_kljuca", false, new Color(0.2f, 0.25f, 0.3f));
            labDoor.lockedText = "Vrata Laboratorije 7 nemaju struju. Ugradi osigurače u panel.";
            labDoor.hackable = false;
            // Needs three fuses. On success it spends them, sets both lab flags, opens the door
            // and removes labDoor after 1.3 seconds. glavna_2 is completed only if it was active,
            // but glavna_3 is made active either way.
            Usable.Create(T, "lab7_panel", new Vector3(2.6f, 1.2f, -174), "Ugradi osigurače (panel L7)", p =>
            {
                if (!GameState.Has("osigurac", 3)) { GameState.Say($"Panel traži 3 osigurača. Imaš: {GameState.Count("osigurac")}."); return false; }
                GameState.RemoveItem("osigurac", 3);
                GameState.SetFlag("lab7_otvoren");
                GameState.Flags.Add("otkljucano_lab7");
                labDoor.SetOpen(true);
                UnityEngine.Object.Destroy(labDoor, 1.3f);
                if (GameState.GetQuest("glavna_2") == QuestState.Aktivna) GameState.SetQuest("glavna_2", QuestState.Zavrsena);
                GameState.SetQuest("glavna_3", QuestState.Aktivna);
                GameState.Say("Struja je vraćena. Vrata Laboratorije 7 se otvaraju… (Poglavlje 3 je u razvoju)");
                return true;
            }, true);
            // On a later build with the flag already set, the door is removed at once, so the
            // opened state persists without running the panel again.
            if (GameState.Flag("lab7_otvoren"))
            {
                UnityEngine.Object.Destroy(labDoor);
            }
            Usable.Create(T, "lab_ulaz", new Vector3(0, 1, -174.6f), "Siđi u Laboratoriju 7", p =>
            {
                // Until the panel has been used, the prompt lists the fuse count and the three
                // fuse locations. Both branches return false, whether or not Lab.Enter is called.
                if (!GameState.Flag("lab7_otvoren"))
                { GameState.Say($"Vrata nemaju struju. Treba 3 osigurača u panel desno od vrata (imaš {GameState.Count("osigurac")}/3): šuma (kolibica), fabrika (Komandant), grad (prodavnica na aveniji)."); return false; }
                Lab.Enter(p); return false;
            });

            // Zgrada kod kapije: market, kladionica i poslovi
            b.Building(-70, -177, -49, -167, 4.5f, "zid");
            EnterDoor.Create(T, new Vector3(-48.68f, 0, -174.5f), 90f, PlaceKind.Prodavnica, "Market Kod Kapije", 7001);
            EnterDoor.Create(T, new Vector3(-48.68f, 0, -169.5f), 90f, PlaceKind.Kladionica, "Kladionica Zadnja Šansa", 7002);
            // The clerk's action calls Jobs.Talk with the clerk's name, the number 991 and a
            // position just south of the gate building.
            var clerk = Clerk.Create(T, new Vector3(-46.30f, 0, -166.2f), 210f, "Haris · POSLOVI", "Pitaj za posao", p => Jobs.Talk("Haris", 991, new Vector3(-40, 0, -180)));
            clerk.marker = "!"; clerk.tagColor = new Color(1, 0.85f, 0.25f);

            Antenna(L, b, "antena_3", new Vector3(45, 0, -100), 20f);

            // Parkirani automobili, rasvjeta i betonske barijere
            for (int i = 0; i < 9; i++)
                b.Car(new Vector3(UnityEngine.Random.value < 0.5f ? -3.5f : 3.5f, 0, -55 - i * 13), UnityEngine.Random.Range(-20f, 20f) + (UnityEngine.Random.value < 0.5f ? 0 : 180), UnityEngine.Random.value < 0.5f ? "rdja" : "auto", -1);
            b.Car(new Vector3(-30, 0, -80), 85f, "auto", 4);
            // Lamps alternate sides: the east post is at lz and the west post 15 units further
            // south. Only east posts can get the random 30% true flag.
            foreach (float lz in new float[] { -60, -95, -130, -150 })
            {
                b.LampPost(new Vector3(7.5f, 0, lz), 5, UnityEngine.Random.value < 0.3f);
                b.LampPost(new Vector3(-7.5f, 0, lz - 15), 5, false);
            }
            // Eight randomly rotated concrete barriers scattered along the line z -160, each
            // within ±3 of it.
            for (int i = 0; i < 8; i++)
                b.Box(new Vector3(UnityEngine.Random.Range(-60f, 60f), 0.5f, -160f + UnityEngine.Random.Range(-3f, 3f)), new Vector3(2, 1, 0.5f), "beton", true, "beton", UnityEngine.Random.Range(-30f, 30f));

            Pickup.Create(T, "trag_projekta", "trag_grad1", new Vector3(-6, 0.2f, -128), 1);
            Pickup.Create(T, "trag_projekta", "trag_grad2", new Vector3(-48, 0.2f, -100), 1);

            // This zone covers the avenue and blocks and also sets the u_gradu value. The metro
            // zone passes empty strings for both extra arguments.
            TriggerZone.Create(T, new Vector3(0, 3, -110f), new Vector3(140, 8, 125), "Centralni grad", "u_gradu", "");
            TriggerZone.Create(T, new Vector3(0, 2, -170f), new Vector3(16, 6, 12), "Metro stanica M7", "", "");
        }

        // ===================== FABRIKA BAŠTA =====================
        static void Industrial(Level01 L, Builder b, bool low)
        {
            var T = L.transform;
            b.Box(new Vector3(92f, 0.01f, 10), new Vector3(100, 0.04f, 100), "beton_tamni", true);
            b.Box(new Vector3(60f, 0.02f, 0), new Vector3(40, 0.04f, 8), "asfalt", true);

            // Fabrička hala
            b.Building(80f, -20f, 125f, 15f, 12f, "lim", null, new[] { O(30f, 1.4f, 0, 2.3f) }, null, new[] { O(17f, 8f, 0, 6f) });
            Sign(T, "FABRIKA „BAŠTA“", new Vector3(79.8f, 9, -2.5f), 90, new Color(0.9f, 0.2f, 0.15f), 0.12f);
            for (int i = 0; i < 4; i++) b.Box(new Vector3(92 + i * 8, 1.5f, -12), new Vector3(4, 3, 3), "metal_tamni", true);
            b.Box(new Vector3(105, 0.6f, 6), new Vector3(30, 1.2f, 2), "rdja", true, "metal");
            b.Box(new Vector3(102, 10.5f, -2), new Vector3(42, 0.6f, 1), "crvena", false);
            b.PointLight(new Vector3(95, 10, -5), new Color(1f, 0.6f, 0.3f), 4f, 20f, false);
            // Only the red point light flickers. The orange one beside it stays steady.
            b.PointLight(new Vector3(115f, 10f, 5f), new Color(1f, 0.3f, 0.2f), 4f, 20f, true).gameObject.AddComponent<Flicker>();

            // KOMANDANT NA FABRICI: čuva osigurač (ključ Laboratorije 7)
            var kom = Spawn(T, "Komandant", "komandant", new Vector3(110, 0, -2), new Vector3(110, 0, -2), new Vector3(95, 0, 8), new Vector3(90, 0, -8));
            // Spawn returns null when the commander was already defeated, so the fuse drop is only
            // assigned to a live enemy.
            if (kom) kom.dropItem = "osigurac";
            Spawn(T, "Stražar", "fabrika_1", new Vector3(88, 0, 10), new Vector3(88, 0, 10), new Vector3(120, 0, 10));
            Pickup.Create(T, "trag_projekta", "trag_fabrika", new Vector3(122, 0.2f, -17), 1);
            Pickup.Create(T, "zavoj", "z_fabrika", new Vector3(83, 0, 12), 1);

            // Betonski zidovi oko kampa
            foreach (var (a0, a1) in new[] { (new Vector3(52, 0, 28), new Vector3(80, 0, 28)), (new Vector3(52, 0, 58), new Vector3(80, 0, 58)),
                (new Vector3(80, 0, 28), new Vector3(80, 0, 40)), (new Vector3(80, 0, 46), new Vector3(80, 0, 58)) })
            {
                var mid = (a0 + a1) / 2; var d = a1 - a0;
                b.Box(mid + Vector3.up * 0.6f, Mathf.Abs(d.x) > 0.1f ? new Vector3(d.magnitude, 1.2f, 0.6f) : new Vector3(0.6f, 1.2f, d.magnitude), "beton", true);
            }

            // Kamp
            for (int i = 0; i < 3; i++)
                b.Box(new Vector3(58 + i * 7, 1.1f, 50), new Vector3(5, 2.2f, 4), "tkanina", true);
            b.Barrel(new Vector3(66, 0, 40), "rdja");
            // The fire is placed at the barrel, and the low flag is passed to the effect.
            Atmosphere.Fire(T, new Vector3(66, 1f, 40), low);

            // Osmatračka kula + ANTENA (hakovanje)
            foreach (float xx in new float[] { 54, 57 })
                foreach (float zz in new float[] { 32, 35 })
                    b.Box(new Vector3(xx, 3, zz), new Vector3(0.3f, 6, 0.3f), "drvo", true);
            b.Box(new Vector3(55.5f, 6.1f, 33.5f), new Vector3(4, 0.2f, 4), "drvo", true);
            Antenna(L, b, "antena_2", new Vector3(55.5f, 6.2f, 33.5f), 6f);
            Spawn(T, "Stražar", "kamp_1", new Vector3(62, 0, 36), new Vector3(62, 0, 36), new Vector3(75, 0, 52));
            Spawn(T, "Stražar", "kamp_2", new Vector3(70, 0, 45), new Vector3(70, 0, 45), new Vector3(56, 0, 54));
            Spawn(T, "Lovac", "kamp_3", new Vector3(76, 0, 32), new Vector3(76, 0, 32), new Vector3(90, 0, 40), new Vector3(76, 0, 55));
            Pickup.Create(T, "energetski_napitak", "en_kamp", new Vector3(60, 0, 52), 1);
            Pickup.Create(T, "trag_projekta", "trag_kamp", new Vector3(73, 0.2f, 53), 1);

            // Kontejneri + magacin
            for (int i = 0; i < 10; i++)
                b.Box(new Vector3(95 + i % 5 * 7, 1.3f + (i >= 5 ? 2.6f : 0), 35 + i % 2 * 3), new Vector3(6, 2.6f, 2.4f), i % 3 == 0 ? "crvena" : "rdja", true, "metal");
            b.Building(100, 45, 130, 60, 8, "lim", null, new[] { O(15, 4, 0, 3) });

            b.LampPost(new Vector3(60, 0, 5), 5, false); b.LampPost(new Vector3(90, 0, 25), 5, true); b.LampPost(new Vector3(120, 0, 25), 5, false);
            Atmosphere.Smoke(T, new Vector3(120, 14, -15), low, 2.5f);
            // The chimney cylinder is centred at height 8, with smoke emitted at its top (height
            // 14).
            b.Cylinder(new Vector3(120, 8, -15), 1f, 16, "cigla", true);

            TriggerZone.Create(T, new Vector3(92f, 3, 10), new Vector3(100, 8, 100), "Industrijska zona", "", "");
            TriggerZone.Create(T, new Vector3(102f, 3, -2f), new Vector3(44, 8, 34), "Fabrika „Bašta“", "", "");
            TriggerZone.Create(T, new Vector3(66f, 3, 43), new Vector3(28, 8, 30), "Neprijateljski kamp", "", "");
        }

        // ===================== ŠUMA =====================
        static void Forest(Level01 L, Builder b, bool low)
        {
            var T = L.transform;
            // trees is the number of attempts, not the number placed, because rejected positions
            // are skipped rather than redrawn.
            int trees = low ? 70 : 170;
            for (int i = 0; i < trees; i++)
            {
                var p = new Vector3(UnityEngine.Random.Range(-140f, -46f), 0, UnityEngine.Random.Range(-60f, 84));
                // The band |z − 15| < 3 for x > -100 matches the forest path box (x -100.5 to
                // -45.5).
                if (Mathf.Abs(p.z - 15) < 3 && p.x > -100) continue;          // šumska staza
                // Rect(-106, 16, 18, 16) covers x -106 to -88 and z 16 to 32, the cabin's
                // footprint plus a margin.
                if (new Rect(-106, 16, 18, 16).Contains(new Vector2(p.x, p.z))) continue; // kolibica: bez drveća
                if (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(-80f, 60f)) < 8) continue; // antena: bez drveća oko nje
                b.Tree(p, UnityEngine.Random.Range(6f, 11f));
            }
            // Rocks use the same area as trees but skip every exclusion, so they can land on the
            // path or near the cabin.
            for (int i = 0; i < (low ? 20 : 45); i++)
                b.Rock(new Vector3(UnityEngine.Random.Range(-140f, -46f), 0, UnityEngine.Random.Range(-60f, 84)), UnityEngine.Random.Range(0.6f, 2.2f));

            // Šumska staza
            b.Box(new Vector3(-73f, 0.03f, 15), new Vector3(55, 0.04f, 3), "zemlja", true, "trava");

            // Kolibica
            b.Building(-104f, 18f, -90f, 30f, 3.6f, "drvo", null, null, new[] { O(6f, 1.2f, 0, 2.2f) });
            b.Box(new Vector3(-100f, 0.45f, 26f), new Vector3(2, 0.9f, 1), "drvo", true);
            Pickup.Create(T, "osigurac", "osigurac_suma", new Vector3(-100f, 0.9f, 26), 1);
            Pickup.Create(T, "trag_projekta", "trag_suma", new Vector3(-95f, 0.2f, 21f), 1);
            b.PointLight(new Vector3(-97f, 3, 24), new Color(1f, 0.6f, 0.3f), 2f, 7f);

            Spawn(T, "Lovac", "suma_1", new Vector3(-85, 0, 30), new Vector3(-85, 0, 30), new Vector3(-110, 0, 40), new Vector3(-110, 0, 10));
            Spawn(T, "Lovac", "suma_2", new Vector3(-88, 0, 10), new Vector3(-88, 0, 10), new Vector3(-70, 0, 0), new Vector3(-60, 0, 20));

            Antenna(L, b, "antena_1", new Vector3(-80, 0f, 60), 12f);

            // ===== SKRIVENA PEĆINA =====
            var cave = new Vector3(-128, 0, -40);
            b.Box(cave + new Vector3(0, 2.5f, 0), new Vector3(14, 5, 0.8f), "kamen", true);
            b.Box(cave + new Vector3(0, 2.5f, 10), new Vector3(14, 5, 0.8f), "kamen", true);
            b.Box(cave + new Vector3(-7, 2.5f, 5), new Vector3(0.8f, 5, 10), "kamen", true);
            // The east wall is split. The upper box covers heights 1.3 to 5, and two low boxes
            // fill z 0–3 and 7–10. That leaves a hidden entrance 4 wide and 1.3 high between z 3
            // and 7.
            b.Box(cave + new Vector3(7, 3.15f, 5), new Vector3(0.8f, 3.7f, 10), "kamen", true);
            b.Box(cave + new Vector3(7, 0.65f, 1.5f), new Vector3(0.8f, 1.3f, 3), "kamen", true);
            b.Box(cave + new Vector3(7, 0.65f, 8.5f), new Vector3(0.8f, 1.3f, 3), "kamen", true);
            b.Box(cave + new Vector3(0, 5.2f, 5), new Vector3(14.5f, 0.6f, 10.5f), "kamen", true);
            b.PointLight(cave + new Vector3(0, 2, 5), new Color(0.4f, 0.8f, 1f), 2f, 8f);
            Pickup.Create(T, "trag_projekta", "trag_pecina", cave + new Vector3(-4, 0.2f, 5), 1);
            Pickup.Create(T, "energetski_napitak", "en_pecina", cave + new Vector3(-3, 0, 7), 1);
            Pickup.Create(T, "zavoj", "z_pecina", cave + new Vector3(-3, 0, 3), 1);
            TriggerZone.Create(T, cave + new Vector3(0, 2, 5), new Vector3(12, 4, 9), "Skrivena pećina", "", "");
            // The forest zone is large enough to enclose the cave zone above.
            TriggerZone.Create(T, new Vector3(-93.0f, 4, 12), new Vector3(94, 10, 144), "Šuma", "", "");
        }

        /// <summary>
        /// Returns null, and creates nothing, when the flag "porazen_" + uid is set, so callers
        /// must null-check. uid must stay stable for that flag to match. The enemy is raised 0.05
        /// above pos, and the patrol points are copied into a list before Configure(type) runs.
        /// </summary>
        static Enemy Spawn(Transform parent, string type, string uid, Vector3 pos, params Vector3[] patrol)
        {
            if (GameState.Flag("porazen_" + uid)) return null;
            var go = new GameObject(type + "_" + uid); go.transform.SetParent(parent, false);
            go.transform.position = pos + Vector3.up * 0.05f;
            var e = go.AddComponent<Enemy>(); e.uid = uid; e.patrol = patrol.ToList(); e.Configure(type);
            if (type == "Komandant") e.modelName = "Komandant";
            return e;
        }

        /// <summary>
        /// The pole cylinder is centred at half height, so it rises from basePos. A crossbar sits
        /// at the top, with a flickering red light 0.3 above it.
        /// </summary>
        static void Antenna(Level01 L, Builder b, string id, Vector3 basePos, float height)
        {
            b.Cylinder(basePos + Vector3.up * height / 2, 0.15f, height, "metal_tamni", true);
            b.Box(basePos + Vector3.up * height, new Vector3(1.6f, 0.08f, 0.08f), "metal_tamni", false);
            b.PointLight(basePos + Vector3.up * (height + 0.3f), new Color(1f, 0.1f, 0.05f), 3f, 6f).gameObject.AddComponent<Flicker>();
            // The usable only reports the antenna's state from the flag named by id and always
            // returns false. It never sets that flag itself.
            Usable.Create(L.transform, id, basePos + Vector3.up * 1f, "Antena (hakuj moću 1 — HAKER)", p =>
            { GameState.Say(GameState.Flag(id) ? "Antena je već hakovana." : "Antena je zaključana. Iskoristi moć HAKER (1) u blizini."); return false; });
        }

        /// <summary>
        /// pos is local to t. The extra 180° yaw turns the TextMesh so rotY gives the direction the
        /// readable side faces, and the fixed fontSize of 64 with a small characterSize keeps the
        /// text sharp at world scale.
        /// </summary>
        static void Sign(Transform t, string text, Vector3 pos, float rotY, Color c, float size)
        {
            var pnl = new GameObject("natpis"); pnl.transform.SetParent(t, false); pnl.transform.localPosition = pos;
            pnl.transform.localRotation = Quaternion.Euler(0, 180f + rotY, 0);
            var tm = pnl.AddComponent<TextMesh>(); tm.text = text; tm.characterSize = size; tm.fontSize = 64; tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center; tm.color = c;
        }
    }
}
