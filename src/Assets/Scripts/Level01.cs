/*
 * Builds the first playable level in code. Build creates a root object with this component and
 * clears static registries. It then calls a fixed sequence of section methods that place geometry
 * through a Builder, along with interactive objects, lights, signs and trigger zones. The layout
 * runs under a fixed random seed, so ground stains, trees and lit windows come out the same on
 * every load; the generator is reseeded from the tick count before navigation and population.
 * Navigation is baked from the physics colliders that exist once all geometry is placed, and NPCs,
 * animals and pedestrians are added only after that. Notes and the generator read and set
 * GameState flags, and PowerWarehouse switches the lights that Warehouse collects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace DalriVan
{
    /// <summary>Nivo 01: stara hala, dvorište, garaža, skladište i okolina.</summary>
    public class Level01 : MonoBehaviour
    {
        /// <summary>
        /// Geometry helper created in Build around the static parent. The section methods place
        /// their boxes, buildings and props through it, so it must exist before any of them run.
        /// </summary>
        [NonSerialized] public Builder b;
        public Hud hud;
        public Atmosphere atmosphere;
        public Vector3 spawnPoint = new Vector3(-3f, 0.1f, 31f);
        public float spawnYaw = 180f;
        /// <summary>
        /// Set in Courtyard and handed to the Mirza NPC in Npcs, so Courtyard has to run before
        /// Npcs.
        /// </summary>
        public Transform cinematicMirza;
        /// <summary>
        /// Filled in Warehouse with three lights created at zero intensity; PowerWarehouse is the
        /// only code here that changes them.
        /// </summary>
        public readonly List<Light> warehouseLights = new List<Light>();
        /// <summary>
        /// True on quality level 0 or on mobile. It is passed to the fire and smoke effects and
        /// picks the smallest grass count.
        /// </summary>
        bool _low;
        /// <summary>
        /// Handle of the baked navigation data. It stays default, and so invalid, if the bake
        /// returns null, which is why OnDestroy checks valid before removing it.
        /// </summary>
        NavMeshDataInstance _nav;

        /// <summary>
        /// Static factory: the whole level is produced by this one call, and the order of the steps
        /// below matters.
        /// </summary>
        public static Level01 Build(Hud hud)
        {
            var root = new GameObject("Nivo01");
            var lvl = root.AddComponent<Level01>();
            lvl.hud = hud;
            // Only geometry built through b goes under this child. Objects made on transform
            // (usables, signs, zones, mountains) sit on the root and are left out of the static
            // batching at the end.
            var staticParent = new GameObject("StatickaGeometrija").transform;
            staticParent.SetParent(root.transform, false);
            lvl.b = new Builder(staticParent);
            // Static registries from a previous level are cleared before anything new registers
            // with them.
            Drivable.Registry.Clear(); Interior.Reset(); Jobs.Reset(); Builder.ResetRegistry();
            lvl._low = Settings.Quality == 0 || Settings.IsMobile;
            // A fixed seed makes every Random call from here until the reseed below return the
            // same sequence, so the layout, including LevelExpansion, is identical on each load.
            // Adding or reordering random calls in this span shifts everything generated after
            // them.
            UnityEngine.Random.InitState(1666);
            lvl.atmosphere = Atmosphere.Create(root.transform, menu: false);
            // Courtyard must precede Npcs because it creates the cinematic camera, and all
            // geometry must exist before BakeNavigation collects colliders.
            lvl.Ground(); lvl.StartHall(); lvl.Courtyard(); lvl.Garage(); lvl.Warehouse();
            lvl.OtherBuildings(); lvl.NorthRoad(); lvl.Perimeter(); lvl.Nature();
            lvl.Items(); lvl.Zones(); lvl.Details();
            LevelExpansion.Build(lvl);
            // Reseeding from the tick count lets the NPCs, animals and pedestrians placed after
            // this point vary between runs.
            UnityEngine.Random.InitState(Environment.TickCount);
            // The bake runs after all level geometry and before the population steps, so agents
            // created there have a mesh to stand on.
            lvl.BakeNavigation(); lvl.Npcs();
            Animal.PopulateWorld(root.transform);
            Pedestrian.PopulateWorld(root.transform);
            OpenWorld.Create(root.transform);
            Interior.SpawnOwnedCars();
            // Combining last merges the meshes collected under the static parent; anything added
            // to it afterwards would not be batched.
            StaticBatchingUtility.Combine(staticParent.gameObject);
            return lvl;
        }

        /// <summary>
        /// Removes the navigation data this level added so it does not outlive the level object.
        /// </summary>
        void OnDestroy() { if (_nav.valid) _nav.Remove(); }

        // --- Tlo ---
        void Ground()
        {
            // A 140×1 slab centered at y −0.5 puts the grass top at y 0, the level the other
            // ground layers sit just above.
            b.Box(new Vector3(0, -0.5f, 0), new Vector3(140, 1, 140), "trava", collider: true, surface: "trava");
            // The concrete slab spans x −27..25 and z −20..20, the same area Details later
            // excludes from grass.
            b.Box(new Vector3(-1, 0.01f, 0), new Vector3(52, 0.04f, 40), "beton", collider: true, surface: "beton");
            b.Box(new Vector3(0, 0.02f, -32), new Vector3(7, 0.04f, 26), "asfalt", collider: true, surface: "beton"); // put do grada
            b.Box(new Vector3(0, 0.02f, 21), new Vector3(6, 0.04f, 4), "beton", collider: true, surface: "beton"); // prag kapije
            // mrlje
            for (int i = 0; i < 14; i++) b.Box(new Vector3(UnityEngine.Random.Range(-24, 24f), 0.035f, UnityEngine.Random.Range(-18, 18f)),
                new Vector3(UnityEngine.Random.Range(0.8f, 3f), 0.01f, UnityEngine.Random.Range(0.5f, 2f)), "beton_tamni", surface: "", rotY: UnityEngine.Random.Range(0f, 180f));
        }

        // [center, width, doorLo, doorHi]
        static float[] O(float c, float w, float lo, float hi) => new[] { c, w, lo, hi };

        // --- Zgrade: Stara hala ---
        void StartHall()
        {
            // The same window row is passed for two walls. Each opening is 2 wide, spans heights 4
            // to 5.5, and sits at offset 3, 9, 15 or 21.
            var backOpen = new[] { O(3, 2, 4f, 5.5f), O(9, 2, 4f, 5.5f), O(15, 2, 4f, 5.5f), O(21, 2, 4f, 5.5f) };
            // Corners (−12,22) and (12,38) give a 24×16 hall centered at (0,30), the same
            // footprint as its trigger zone and its roof. The 3-wide opening at offset 12, from
            // height 0 to 3.2, is the walk-through toward the courtyard.
            b.Building(-12, 22, 12, 38, 7f, "cigla",
                new[] { O(12, 3, 0f, 3.2f), O(3, 2, 4f, 5.5f), O(21, 2, 4f, 5.5f) }, // prolaz na dvorište i prozori
                null, backOpen, backOpen);
            // stubovi unutra
            foreach (float x in new[] { -6f, 0f, 6f })
                foreach (float z in new[] { 27f, 33f })
                    b.Box(new Vector3(x, 3.5f, z), new Vector3(0.5f, 7f, 0.5f), "beton", collider: true, surface: "beton");
            // ležaj + stvari
            b.Box(new Vector3(-7, 0.3f, 32), new Vector3(1, 0.25f, 2.1f), "metal_tamni", collider: true, surface: "beton");
            b.Box(new Vector3(-7, 0.5f, 32), new Vector3(0.9f, 0.15f, 2f), "tkanina");
            b.Box(new Vector3(-7, 0.62f, 32.8f), new Vector3(0.6f, 0.1f, 0.35f), "tkanina");
            // The bed restores health to GameState.MaxHealth every time it is used, since it is
            // not created as one-time.
            Usable.Create(transform, "krevet", new Vector3(-7, 0.5f, 32), "Odmori se (vraća zdravlje)", p =>
            { GameState.Heal(GameState.MaxHealth); GameState.Say("Odmorio si se. Zdravlje je puno."); return false; });
            // The third crate position sits 0.9 above the first two, stacked between them.
            foreach (var p in new[] { new Vector3(8, 0, 35), new Vector3(9, 0, 35), new Vector3(8.5f, 0.9f, 35), new Vector3(9.5f, 0, 25), new Vector3(-10, 0, 24) })
                b.Crate(p);
            b.Barrel(new Vector3(10.5f, 0, 31), "rdja");
            b.Barrel(new Vector3(10.2f, 0, 32), "rdja");
            // šalter prema dvorištu (prepreka sa okvirom)
            b.Box(new Vector3(0, 1.0f, 37.4f), new Vector3(8f, 2.0f, 0.8f), "metal_tamni", collider: true, surface: "beton");
            // unutrašnje svjetlo pulsira (neispravna instalacija)
            var bulb = b.PointLight(new Vector3(-3, 6f, 30), new Color(0.9f, 0.95f, 1f), 5f, 13f, shadow: true); bulb.gameObject.AddComponent<Flicker>();
            b.PointLight(new Vector3(-7, 1.5f, 33), new Color(1f, 0.6f, 0.3f), 2f, 7f);
            // bilješka na stolu (značka)
            Note(new Vector3(-6.2f, 0.5f, 33.2f), "biljeska_hala", "Pročitaj bilješku",
                "Na papiru, tvojim rukopisom:\n\n„Ako ovo čitaš, Amare — uspjelo je. Ne vjeruj sireni. Ne vjeruj ljudima s crvenim trakama. Dokumenti su u skladištu SKL-3.“\n\nNe sjećaš se da si ovo napisao.");
        }

        // --- Dvorište sredina ---
        void Courtyard()
        {
            // vatra u bačvi
            b.Barrel(new Vector3(-5, 0, 6), "rdja");
            b.Box(new Vector3(-5, 0.92f, 6), new Vector3(0.5f, 0.06f, 0.5f), "svjetlo"); // zarjavjela rešetka
            // Placed just above the grate box at 0.92; _low is passed so the effect can be scaled
            // down.
            Atmosphere.Fire(transform, new Vector3(-5, 1f, 6), _low);
            // stolovi / drveni sto + klupa
            b.Box(new Vector3(-7, 0.25f, 6), new Vector3(0.5f, 0.5f, 2f), "drvo", collider: true);
            b.Box(new Vector3(-5, 0.25f, 8.2f), new Vector3(2f, 0.5f, 0.5f), "drvo", collider: true);
            // šator iznad sto-platforme
            b.Box(new Vector3(-9, 1.2f, 9), new Vector3(3, 0.05f, 3), "tkanina");
            // Four thin posts stand at ±1.4 around the 3×3 cloth roof centered at (−9,9), each 1.2
            // tall so it reaches the roof at y 1.2.
            foreach (var p in new[] { new Vector3(-10.4f, 0.6f, 7.6f), new Vector3(-7.6f, 0.6f, 7.6f), new Vector3(-10.4f, 0.6f, 10.4f), new Vector3(-7.6f, 0.6f, 10.4f) })
                b.Box(p, new Vector3(0.08f, 1.2f, 0.08f), "drvo");
            // kutije / oprema
            b.Crate(new Vector3(-8.5f, 0, 4.8f), 0.6f);
            b.Box(new Vector3(-8.5f, 0.72f, 4.8f), new Vector3(0.4f, 0.25f, 0.2f), "metal_tamni"); // radio
            // filmska kamera prema MIRZI
            cinematicMirza = new GameObject("FilmskaKamera_Mirza").transform;
            cinematicMirza.SetParent(transform, false);
            cinematicMirza.position = new Vector3(-2.5f, 2.1f, 3.5f);
            // Aimed at a point 1.4 above ground next to Mirza's start at (−6.5, 7.5), which is set
            // in Npcs.
            cinematicMirza.LookAt(new Vector3(-6, 1.4f, 6.5f));
            // vozila - auto
            b.Car(new Vector3(6, 0, 10), 23, "auto");
            // One-time search of the car placed just before it: gives one battery, one plate and
            // 10 XP, and returns true unlike the repeatable bed and notes.
            Usable.Create(transform, "auto_pretraga", new Vector3(6.6f, 0.8f, 10.3f), "Pretraži auto", p =>
            { GameState.AddItem("baterija", 1); GameState.AddItem("tablica", 1); GameState.AddXp(10, "pretraga"); return true; }, oneTime: true);
            b.Car(new Vector3(-18, 0, -4), -69, "rdja");
            // svjetla
            b.LampPost(new Vector3(4, 0, 4), 6f, true);
            b.LampPost(new Vector3(-14, 0, 14), 5f, broken: false);
            b.LampPost(new Vector3(10, 0, -10), 5f);
            b.LampPost(new Vector3(-3, 0, -18), 5f);
            // bačve, paleta, drvlje
            foreach (var p in new[] { new Vector3(12, 0, 14), new Vector3(12.7f, 0, 14.4f), new Vector3(-20, 0, 16) }) b.Barrel(p, "rdja");
            b.Box(new Vector3(18, 1.3f, 15), new Vector3(6, 2.6f, 2.4f), "rdja", collider: true, surface: "metal"); // kontejner
            b.Box(new Vector3(2, 0.08f, -4), new Vector3(1.2f, 0.16f, 1.2f), "drvo", collider: true); // palet
        }

        // --- Garaža sektor B ---
        void Garage()
        {
            // Corners (14,−6) and (26,6) give a 12×12 garage centered at (20,0), matching its
            // trigger zone. One wall gets a 1.2-wide door opening and another a 4-wide, 2.6-high
            // opening at offset 6.
            b.Building(14, -6, 26, 6, 4.5f, "lim",
                null, new[] { O(9, 1.2f, 0f, 2.2f) },
                null, new[] { O(6, 4f, 0f, 2.6f) });
            // This panel is 1.9 tall centered at 3.55, so it spans heights 2.6 to 4.5. That fills
            // from the top of the 4-wide opening, centered at z 0, up to the 4.5 wall height.
            b.Box(new Vector3(14, 3.55f, 0), new Vector3(0.2f, 1.9f, 4), "rdja", collider: true, surface: "metal");
            // Items puts the warehouse key at (23.6, 0.9, 3.5), on top of this 0.9-high pile.
            b.Box(new Vector3(23.5f, 0.45f, 3.5f), new Vector3(2.5f, 0.9f, 1f), "drvo", collider: true, surface: "beton"); // hrpa
            // The cabinet top is at 2.4, where Items places the pliers at (24.8, 2.4, −2.5).
            b.Box(new Vector3(24.8f, 1.2f, -3), new Vector3(0.6f, 2.4f, 4), "metal_tamni", collider: true, surface: "beton"); // ormar
            b.Car(new Vector3(19, 0, -2), 90, "auto");
            b.Barrel(new Vector3(25, 0, 5), "rdja");
            var bulb = b.PointLight(new Vector3(21, 4, 1), new Color(0.7f, 0.85f, 1f), 4f, 10f);
            bulb.gameObject.AddComponent<Flicker>();
            // raspored straže - bilješka
            Note(new Vector3(22.6f, 0.92f, 3.3f), "biljeska_garaza", "Pročitaj raspored straže",
                "RASPORED STRAŽE — SEKTOR B\n\nGaraža: 1 čovjek, obilazak svakih 5 min.\nKljuč SKL-3 ostaje na stolu. NIKO ne ulazi u skladište bez odobrenja Komande.\n\n— K.");
        }

        // --- Skladište SKL-3 ---
        void Warehouse()
        {
            // Corners (−24,−24) and (−6,−10) give an 18×14 building centered at (−15,−17),
            // matching its roof and zone. The 2×2.4 opening at offset 9 from x −24 lands at x −15,
            // exactly where the locked Door below is placed.
            b.Building(-24, -24, -6, -10f, 6f, "zid",
                new[] { O(10, 1.4f, 2.5f, 3.8f) },
                new[] { O(9, 2, 0f, 2.4f) });
            // natpis
            b.Box(new Vector3(-15, 4.6f, -9.8f), new Vector3(5f, 0.8f, 0.15f), "crvena");
            // Placed 0.1 in front of the red plate at z −9.8 so the text is not hidden inside it.
            Sign("SKL-3", new Vector3(-15f, 4.6f, -9.7f), 0, Color.white, 0.12f);
            // metalna vrata (zaključana)
            var door = Door.Create(transform, "skladiste", new Vector3(-15, 0, -10), 2, 2.4f, "kljuc_skladista", true, new Color(0.3f, 0.32f, 0.34f));
            door.lockedText = "Zaključano. Na bravi piše SKL-3. Ključ je možda u garaži.";
            // hrpe u dvorištu
            b.Box(new Vector3(-11, 0.4f, -25.2f), new Vector3(1.6f, 0.8f, 1.6f), "drvo", collider: true);
            b.Box(new Vector3(-12.6f, 0.8f, -25.2f), new Vector3(1.6f, 1.6f, 1.6f), "drvo", collider: true);
            b.Box(new Vector3(-14, 1.2f, -25), new Vector3(1.4f, 2.4f, 1.4f), "drvo", collider: true);
            // regali s kutijama
            void Shelf(float x, float z)
            {
                // The shelf body spans heights 0 to 3.2, so the three crates at x−2.5, x and x+2.5
                // rest on its top.
                b.Box(new Vector3(x, 1.6f, z), new Vector3(7f, 3.2f, 1f), "metal_tamni", collider: true, surface: "beton");
                foreach (float j in new[] { -2.5f, 0f, 2.5f })
                    b.Crate(new Vector3(x + j, 3.2f, z), 0.7f);
            }
            Shelf(-19, -21); Shelf(-19, -17);
            b.Box(new Vector3(-14, 1f, -22.5f), new Vector3(1.4f, 2f, 1.4f), "drvo", collider: true, surface: "beton");
            // pregrada
            b.Wall(new Vector3(-12, 0, -24), 7, 3f, thick: 0.15f, mat: "beton", holes: new[] { O(4.5f, 1.2f, 0f, 2.2f) });
            b.Box(new Vector3(-8.5f, 0.45f, -22.5f), new Vector3(2f, 0.9f, 1f), "drvo", collider: true);
            b.Box(new Vector3(-7, 1.0f, -19), new Vector3(0.6f, 2f, 1.4f), "metal_tamni", collider: true, surface: "beton");
            // generator
            b.Box(new Vector3(-22.5f, 0.6f, -12), new Vector3(1.4f, 1.2f, 0.9f), "crvena", collider: true, surface: "beton");
            // One-time: powers the lights through PowerWarehouse and grants 15 XP.
            Usable.Create(transform, "generator", new Vector3(-22f, 0.9f, -12), "Pokreni generator", p =>
            { PowerWarehouse(true); GameState.AddXp(15, "zagonetka"); GameState.Say("Generator radi. Svjetla u skladištu su upaljena."); return true; }, oneTime: true);
            // mrtva svjetla
            foreach (var p in new[] { new Vector3(-19, 5.5f, -14), new Vector3(-11, 5.5f, -18), new Vector3(-19, 5.5f, -22) })
                warehouseLights.Add(b.PointLight(p, new Color(1f, 0.95f, 0.85f), 0f, 11f));
            b.PointLight(new Vector3(-14, 3.5f, -21), new Color(0.5f, 0.55f, 0.8f), 1.5f, 10f); // hladnjača plavo
            // Applies the iskoristeno_generator flag at build time, so the lights come back on
            // after a reload when GameState already holds it. Without this call they would stay at
            // their created intensity of 0.
            PowerWarehouse(GameState.Flag("iskoristeno_generator"));
            // dokument
            Note(new Vector3(-9f, 0.92f, -22.6f), "biljeska_skladiste", "Pročitaj izvještaj",
                "PROJEKAT BAŠTA — Izvještaj br. 14\n\nSubjekt A.K. pokazuje potpunu otpornost na signal. Preporuka: premjestiti subjekta u Laboratoriju 7 prije aktivacije sirene.\n\nNapomena rukom: „Subjekt je pobjegao iz hale B.“");
        }

        /// <summary>
        /// Switches every light in warehouseLights between intensity 5 and 0; range and colour stay
        /// as created.
        /// </summary>
        public void PowerWarehouse(bool on)
        { foreach (var l in warehouseLights) l.intensity = on ? 5f : 0f; }

        // --- Zgrade Centralnog grada (fasade) ---
        void OtherBuildings()
        {
            // Stambena zgrada
            b.Building(8, -30, 22, -18, 9f, "cigla");
            // x runs 10, 13, 16, 19 over three floors, so 12 windows and balconies are placed on
            // the z −18 face of the x 8..22, z −30..−18 block.
            for (int x = 10; x <= 19; x += 3)
                foreach (float y in new[] { 1.8f, 4.8f, 7.6f })
                {
                    // About 15% of windows get the lit material; because this runs under the fixed
                    // seed, the same windows are lit on every load.
                    b.Box(new Vector3(x, y, -17.84f), new Vector3(1.2f, 1.4f, 0.05f), Random.value < 0.15f ? "svjetlo" : "staklo");
                    // The balcony ledge sits 0.78 below the window center, just under its 1.4-high
                    // pane.
                    b.Box(new Vector3(x, y - 0.78f, -17.8f), new Vector3(1.45f, 0.12f, 0.25f), "beton"); // balkončić
                }
            b.Box(new Vector3(15, 1.1f, -17.9f), new Vector3(1.6f, 2.2f, 0.1f), "metal_tamni", collider: true); // ulaz zazidan
            Usable.Create(transform, "stambena_vrata", new Vector3(15, 1, -17.4f), "Pokušaj otvoriti ulaz", p =>
            { GameState.Say("Ulaz je zazidan iznutra. Neko se ovdje zabarikadirao…"); return false; });
            // Magacin
            b.Building(-30, -2f, -22, 10f, 5f, "cigla", null, null, new[] { O(6, 1.4f, 0f, 2.2f) });
            // A chimney of height 9 centered at y 9 spans 4.5 to 13.5, which is why Details puts
            // its smoke at 13.6.
            b.Cylinder(new Vector3(-28, 9f, 8), 0.7f, 9f, "cigla", true);
            b.Barrel(new Vector3(-24, 0, 1), "rdja");
            b.Box(new Vector3(-27, 1.2f, 4), new Vector3(3, 2.4f, 2), "rdja", collider: true, surface: "metal"); // kontejner
            b.PointLight(new Vector3(-26, 2.5f, 4), new Color(1f, 0.4f, 0.2f), 3f, 6f);
        }

        // --- Sjeverni put + kapija ---
        void NorthRoad()
        {
            // Posts at x ±3.6 are 0.4 thick, leaving 6.8 between their inner faces, the gate width
            // passed to Door.Create below.
            b.Box(new Vector3(-3.6f, 1.6f, -44), new Vector3(0.4f, 3.2f, 0.4f), "beton", collider: true, surface: "beton");
            b.Box(new Vector3(3.6f, 1.6f, -44), new Vector3(0.4f, 3.2f, 0.4f), "beton", collider: true, surface: "beton");
            var kap = Door.Create(transform, "kapija_grada", new Vector3(0, 0, -44), 6.8f, 2.6f, "kljuc_kapije", false, new Color(0.18f, 0.19f, 0.2f));
            kap.lockedText = "Kapija je zaključana lancem. Mirza ima ključ — ili je otvori moću HAKER (1).";
            Sign("GRAD ↑\nZONA ZATVORENA", new Vector3(0, 3.3f, -43.8f), 0, new Color(0.9f, 0.2f, 0.15f), 0.06f);
            b.LampPost(new Vector3(4.5f, 0, -40), 5f, true);
            b.Car(new Vector3(-2.5f, 0, -33), 160, "rdja");
        }

        // --- Perimetarska ograda ---
        void Perimeter()
        {
            // zapadna, istočna i južna ograda; severna ima otvor za kapiju (-3.8..3.8)
            b.Fence(new Vector3(-40, 0, -44), new Vector3(-3.8f, 0, -44), 2.6f);
            // Together with the segment above, this leaves a gap from x −3.8 to 3.8 on the z −44
            // line, where the gate posts stand.
            b.Fence(new Vector3(3.8f, 0, -44), new Vector3(40, 0, -44), 2.6f);
            b.Fence(new Vector3(-40, 0, 44), new Vector3(40, 0, 44), 2.6f);
            // The x −40 side is split into two segments with a gap between z 11 and 19; the x 40
            // side below likewise has a gap from z −4 to 4.
            b.Fence(new Vector3(-40, 0, -44), new Vector3(-40, 0, 11), 2.6f);
            b.Fence(new Vector3(-40, 0, 19), new Vector3(-40, 0, 44), 2.6f);
            b.Fence(new Vector3(40, 0, -44), new Vector3(40, 0, -4), 2.6f);
            b.Fence(new Vector3(40, 0, 4), new Vector3(40, 0, 44), 2.6f);
        }

        // --- Priroda: drveće, stijene, planine ---
        void Nature()
        {
            // Iteration i picks one of four bands by i % 4, so bands 0 and 1 get 9 attempts and
            // bands 2 and 3 get 8.
            for (int i = 0; i < 34; i++)
            {
                Vector3 p;
                int side = i % 4;
                if (side == 0) p = new Vector3(Random.Range(-38f, -26f), 0, Random.Range(-40f, 40f));
                else if (side == 1) p = new Vector3(Random.Range(28f, 38f), 0, Random.Range(-40f, 40f));
                else if (side == 2) p = new Vector3(Random.Range(-36f, 36f), 0, Random.Range(30f, 42f));
                else p = new Vector3(Random.value < 0.5f ? Random.Range(-36f, -8f) : Random.Range(8f, 36f), 0, Random.Range(-42f, -36f)); // sjever mimo grada
                // izbjegni unutrašnjost grada
                if (p.x > -14 && p.x < 14 && p.z > 20) continue;
                // Only band 2 (z 30..42) can fall in the skipped rectangle x −14..14, z > 20.
                // Fewer than 34 trees may therefore be placed, and any missing ones come from that
                // band.
                b.Tree(p, Random.Range(5f, 8f));
            }
            // Rocks get no exclusion test and can land anywhere in x −38..38, z −42..42.
            for (int i = 0; i < 18; i++)
                b.Rock(new Vector3(Random.Range(-38f, 38f), 0, Random.Range(-42f, 42f)), Random.Range(0.5f, 1.4f));
            // udaljene planine
            for (int i = 0; i < 7; i++)
            {
                // Mountains are plain spheres parented to the root, so they sit outside the static
                // parent and are not batched.
                var m = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // DestroyImmediate removes the collider at once. A deferred Destroy would leave it
                // in place when BakeNavigation collects physics colliders later in the same call.
                UnityEngine.Object.DestroyImmediate(m.GetComponent<Collider>());
                m.transform.SetParent(transform, false);
                float h = Random.Range(18f, 32f), rr = Random.Range(40f, 60f);
                // x steps from −90 to 90 across the seven spheres. Centering each stretched sphere
                // at 0.2·h puts its bottom at −0.3·h, so about 30% of its height is below ground.
                m.transform.localPosition = new Vector3(-90 + i * 30, h * 0.2f, -100 - Random.value * 15f);
                m.transform.localScale = new Vector3(rr, h, rr * 0.6f);
                m.GetComponent<MeshRenderer>().sharedMaterial = Mats.Get("kamen");
            }
        }

        // --- Korisni predmeti ---
        void Items()
        {
            (string, string, Vector3)[] data = {
                ("konzerva", "k1", new Vector3(9, 0.9f, 35)), ("baterija", "b1", new Vector3(0, 2, 37.3f)),
                ("voda", "v1", new Vector3(-9.5f, 0, 26)), ("kljuc_skladista", "kljuc", new Vector3(23.6f, 0.9f, 3.5f)),
                ("klijesta", "alat1", new Vector3(24.8f, 2.4f, -2.5f)), ("baterija", "b2", new Vector3(-27, 0, 7.5f)),
                ("zavoj", "z1", new Vector3(-8.2f, 0.9f, -22.5f)), ("dokumenti_projekta", "dokumenti", new Vector3(-8.8f, 0.9f, -22.4f)),
                ("baterija", "b3", new Vector3(-21.5f, 0, -14)), ("konzerva", "k2", new Vector3(17.5f, 0, 12.8f)),
                ("voda", "v2", new Vector3(-2, 0, -36))
            };
            // Each tuple is an item id, a per-pickup unique id and a position; the same item id
            // appears several times, such as three batteries, with a different second field each
            // time.
            foreach (var (item, uid, p) in data) Pickup.Create(transform, item, uid, p);
        }

        /// <summary>
        /// Places a paper sheet 0.01 above pos and a repeatable reader. The first read of each uid
        /// adds the flag procitano_&lt;uid&gt; and 5 XP; later reads only show the text again.
        /// </summary>
        void Note(Vector3 pos, string uid, string prompt, string text)
        {
            b.Box(pos + Vector3.up * 0.01f, new Vector3(0.22f, 0.01f, 0.3f), "papir");
            Usable.Create(transform, uid, pos, prompt, p =>
            { hud.ShowDocument(text); if (!GameState.Flag("procitano_" + uid)) { GameState.Flags.Add("procitano_" + uid); GameState.AddXp(5, "trag"); } return false; });
        }

        /// <summary>
        /// Creates a TextMesh on the root. The 180° plus rotY turn makes text with rotY 0 read from
        /// the +z side, as with the SKL-3 sign just in front of the wall at z −10.
        /// </summary>
        void Sign(string text, Vector3 pos, float rotY, Color c = default, float size = 0.1f)
        {
            var go = new GameObject("natpis"); go.transform.SetParent(transform, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0, 180 + rotY, 0);
            // A large fontSize with a small characterSize keeps the glyphs sharp, while size sets
            // the world scale.
            var tm = go.AddComponent<TextMesh>(); tm.text = text; tm.characterSize = size; tm.fontSize = 64;
            tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center; tm.color = c;
        }

        // --- Zone: promjena naziva lokacije ---
        void Zones()
        {
            // Each zone takes a center and size that match the footprints built above, for example
            // the hall at (0,30) with 24×16.
            TriggerZone.Create(transform, new Vector3(0, 2, 30), new Vector3(24, 4, 16), "Stara Hala");
            TriggerZone.Create(transform, new Vector3(-2, 2, 4), new Vector3(20, 4, 16), "Dvorište");
            TriggerZone.Create(transform, new Vector3(20, 2, 0), new Vector3(12, 4, 12), "Garaža sektora B");
            // Entering the warehouse zone also passes u_skladistu as flagOnEnter.
            TriggerZone.Create(transform, new Vector3(-15, 2, -17), new Vector3(18, 4, 14), "Skladište SKL-3", flagOnEnter: "u_skladistu");
            TriggerZone.Create(transform, new Vector3(-25, 2, 4), new Vector3(8, 4, 12), "Kotlovnica");
            var kap = TriggerZone.Create(transform, new Vector3(0, 2, -41), new Vector3(8, 4, 4), "Sjeverna kapija", flagOnEnter: "kapija_grada");
            // The hint is shown only while kapija_otvorena is not set.
            kap.Entered += () => { if (!GameState.Flag("kapija_otvorena")) GameState.Say("Iza kapije je Centralni grad. Ključ ima Mirza — ili je HAKUJ (1)."); };
        }

        // --- Details: puddles, kabeli, znaci ---
        void Details()
        {
            // Lokve u asfaltnim udubinama
            foreach (var p in new[] { new Vector3(2, 0, 6), new Vector3(-10, 0, -2), new Vector3(8, 0, -6), new Vector3(-1, 0, -26), new Vector3(1.5f, 0, -36), new Vector3(14, 0, 12), new Vector3(-16, 0, 10), new Vector3(5, 0, 15), new Vector3(-6, 0, -12), new Vector3(0, 0, 18) })
                Atmosphere.Puddle(transform, p, Random.Range(0.8f, 2.2f));
            // Trava van asfalta i betona
            int grassN = _low ? 3000 : Settings.Quality == 1 ? 12000 : 25000;
            // Isključene oblasti: hala, dvorište, garaža, skladište, zgrade i sjeverni put.
            Atmosphere.Grass(transform, new Rect(-40, -44, 80, 88), grassN, new List<Rect>
            {
                new Rect(-27, -20, 52, 40),     // hala + dvorište + garaža
                new Rect(-4, -45, 8, 26),       // sjeverni put
                new Rect(-12.5f, 21.5f, 25, 17),// prag do hale
                new Rect(-24.5f, -24.5f, 19, 15),// skladište
                new Rect(7.5f, -30.5f, 15, 13), // stambena zgrada
                new Rect(-30.5f, -2.5f, 9, 13), // magacin
                new Rect(13.5f, -6.5f, 13, 13), // put ispred garaže
            });
            // Dim iz kotlovnice
            Atmosphere.Smoke(transform, new Vector3(-28, 13.6f, 8), _low, 2.2f);
            // Drainpipes at x 8.15 and 21.85 hug the residential block's x 8 and 22 edges on its z
            // −18 face and run the full 9 height.
            foreach (float rx in new[] { 8.15f, 21.85f })
                b.Cylinder(new Vector3(rx, 4.5f, -17.75f), 0.07f, 9f, "metal_tamni"); // cijevi na fasadi
            // The roof is 0.6 larger than the 14×12 footprint and centered at 9.35, just above the
            // 9-high walls.
            b.Box(new Vector3(15, 9.35f, -24), new Vector3(14.6f, 0.4f, 12.6f), "beton_tamni"); // krov stambene zgrade
            // Krov skladišta
            b.Box(new Vector3(-15, 6.35f, -17), new Vector3(18.6f, 0.4f, 14.6f), "beton_tamni");
            b.Box(new Vector3(-15, 2.6f, -9.75f), new Vector3(2.8f, 0.15f, 0.5f), "lim"); // nadstrešnica iznad vrata skladišta
            // Krov hale
            b.Box(new Vector3(0, 7.4f, 30), new Vector3(24.6f, 0.5f, 16.6f), "beton_tamni");
            // Stubovi sa žicama
            var poles = new[] { new Vector3(5, 0, 18), new Vector3(5, 0, 2), new Vector3(5, 0, -14), new Vector3(5, 0, -30) };
            // Poles stand 16 apart along x 5, from z 18 to −30.
            for (int i = 0; i < poles.Length; i++)
            {
                b.Cylinder(poles[i] + Vector3.up * 4.5f, 0.12f, 9f, "drvo", true);
                b.Box(poles[i] + Vector3.up * 8.4f, new Vector3(1.6f, 0.1f, 0.1f), "drvo");
                // Wires start from the second pole and connect each pole to the previous one.
                if (i > 0) // žice između stubova
                    foreach (float dx in new[] { -0.7f, 0.7f })
                    {
                        var pa = poles[i - 1] + new Vector3(dx, 8.45f, 0); var pb = poles[i] + new Vector3(dx, 8.45f, 0);
                        // Wire length is the pole distance laid along z, which works because every
                        // pole shares x 5. Between z 18 and 2 the wire is 16 long, centered at z
                        // 10 and dropped 0.35 to y 8.1.
                        b.Box((pa + pb) / 2f - Vector3.up * 0.35f, new Vector3(0.02f, 0.02f, Vector3.Distance(pa, pb)), "metal_tamni");
                    }
            }
            // Placed 0.17 in front of the warehouse's z −10 wall, near its west end.
            Sign("BAŠTA ŽIVI", new Vector3(-22.4f, 1.8f, -9.83f), 0, new Color(0.85f, 0.1f, 0.05f), 0.09f);
            // rotY 90 turns this sign and the next to face along x, onto the garage wall at x 26
            // and the hall wall at x −12.
            Sign("NE VJERUJ SIRENI", new Vector3(26.17f, 2, 2), 90, new Color(0.9f, 0.9f, 0.85f), 0.07f);
            Sign("ANONS", new Vector3(-11.83f, 1.6f, 26), 90, new Color(0.95f, 0.6f, 0.1f), 0.12f);
            Sign("Lab 7 →", new Vector3(-3, 1.5f, -43.8f), 0, new Color(0.3f, 0.8f, 0.9f), 0.07f);
        }

        // --- NavMesh ---
        void BakeNavigation()
        {
            // Starts from the settings of agent type ID 0 and overrides its radius, height, climb
            // and slope.
            var settings = NavMesh.GetSettingsByID(0);
            settings.agentRadius = 0.45f; settings.agentHeight = 1.8f; settings.agentClimb = 0.4f; settings.agentSlope = 45;
            // The voxel size is set explicitly instead of the value Unity derives from the agent
            // radius.
            settings.overrideVoxelSize = true; settings.voxelSize = 0.25f;
            settings.overrideTileSize = true; settings.tileSize = 128;
            // The bounds span x −146..146, y −12..28 and z −179..89, covering the fenced area and
            // its surroundings.
            var bounds = new Bounds(new Vector3(0, 8, -45), new Vector3(292, 40, 268));
            var src = new List<NavMeshBuildSource>();
            // Gathers physics colliders on all layers (mask −1) with default area 0; render meshes
            // are not collected.
            NavMeshBuilder.CollectSources(bounds, -1, NavMeshCollectGeometry.PhysicsColliders, 0, new List<NavMeshBuildMarkup>(), src);
            // Sources without a component are kept; the filter only drops triggers and anything
            // under a Drivable.
            src.RemoveAll(s => s.component != null
                && ((s.component.TryGetComponent<Collider>(out var c) && c.isTrigger) // triggeri nisu fizičke prepreke
                || s.component.GetComponentInParent<Drivable>() != null)); // vozila se pomjeraju
            var data = NavMeshBuilder.BuildNavMeshData(settings, src, bounds, Vector3.zero, Quaternion.identity);
            // If building returns null, _nav stays invalid and no navigation data is added.
            if (data != null) _nav = NavMesh.AddNavMeshData(data);
        }

        // --- NPC ---
        void Npcs()
        {
            // Mirza starts at the first point of its route, beside the courtyard fire.
            var mirzaGo = new GameObject("Mirza"); mirzaGo.transform.SetParent(transform, false);
            mirzaGo.transform.position = new Vector3(-6.5f, 0.05f, 7.5f);
            var m = mirzaGo.AddComponent<NpcMirza>();
            m.route = new List<Vector3> { new Vector3(-6.5f, 0, 7.5f), new Vector3(-3.5f, 0, 3.5f), new Vector3(-8, 0, 3) };
            // Receives the camera transform built in Courtyard.
            m.hud = hud; m.cinematic = cinematicMirza;
            // The guard is created only while GameState lacks porazen_strazar_garaza, so it does
            // not reappear once that flag is set.
            if (!GameState.Flag("porazen_strazar_garaza")) // prvi čuvar garaže je pobijediv
            {
                var g = new GameObject("Strazar"); g.transform.SetParent(transform, false);
                g.transform.position = new Vector3(16, 0.05f, 2);
                var e = g.AddComponent<Enemy>();
                e.uid = "strazar_garaza"; e.dropItem = "zavoj";
                // The first patrol point equals the guard's spawn position.
                e.patrol = new List<Vector3> { new Vector3(16, 0, 2), new Vector3(22, 0, 1), new Vector3(12, 0, 8), new Vector3(9, 0, -3) };
            }
        }
    }
}
