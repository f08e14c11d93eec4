/*
 * Runs one procedurally built interior at a time and moves the player in and out of it. Enter
 * stores where the player stood outside, then Build creates the room under a single root object at
 * a fixed point far below the world, seeded so a given seed gives the same layout, and teleports
 * the player to the door. Build sizes and lights the room by its PlaceKind and hands off to one
 * furnishing method per kind, which places furniture, Usable objects and Clerk characters wired to
 * shop, service and dialogue calls. Exit destroys the root, teleports the player back and spawns
 * any car that BuyCar or QueueCar left pending. Bought cars are also recorded as flags, which
 * SpawnOwnedCars reads to rebuild them.
 */
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    public static class Interior
    {
        /// <summary>
        /// Fixed world position 3000 units below the origin where every interior is built: Build
        /// puts the room root here, and Clerk positions add it to their room offsets.
        /// </summary>
        public static readonly Vector3 Origin = new Vector3(0f, -3000f, 0f);
        /// <summary>
        /// True only between Enter and Exit or Reset, and always set together with
        /// Atmosphere.Indoors.
        /// </summary>
        public static bool Inside;
        public static string Name = "";
        /// <summary>
        /// Kind, Name and Seed record the last place entered; Build receives the same values as
        /// arguments.
        /// </summary>
        public static PlaceKind Kind;
        /// <summary>
        /// ReturnPos and ReturnYaw hold the outside spot passed to Enter; Exit teleports the player
        /// back there and uses it to place a pending car.
        /// </summary>
        public static Vector3 ReturnPos;
        public static float ReturnYaw;
        public static int Seed;
        /// <summary>
        /// Root of the current interior; every piece Build makes is parented under it, so
        /// destroying it removes the whole room.
        /// </summary>
        static GameObject _root;
        /// <summary>
        /// Vehicle type to spawn on the next Exit, or -1 for none; Exit resets it to -1 after
        /// spawning so the car appears only once.
        /// </summary>
        static int _pendingCar = -1;
        /// <summary>
        /// Transform of the car Exit last spawned from the pending slot; QueueCar clears it so it
        /// reads null until that spawn happens.
        /// </summary>
        public static Transform LastCar;
        /// <summary>
        /// Name pools for clerks and hosts; each furnishing method picks one with the room's seeded
        /// generator, so the same seed gives the same name.
        /// </summary>
        static readonly string[] MaleNames = { "Mujo", "Suljo", "Hasan", "Edo", "Kemal", "Mirsad", "Haris", "Damir", "Emir", "Senad" };
        static readonly string[] FemaleNames = { "Fata", "Emina", "Zlata", "Dženana", "Amra", "Lejla", "Selma", "Merima", "Alma", "Ajla" };
        /// <summary>
        /// Item id and price pairs passed to Ui.Shop for shops; CafeItems below is the café's menu
        /// in the same format.
        /// </summary>
        public static readonly (string item, int price)[] ShopItems = { ("voda", 2), ("sok", 3), ("sendvic", 4), ("burek", 5), ("hamburger", 7), ("pizza", 8), ("konzerva", 4), ("kafa", 2), ("energetski_napitak", 8), ("zavoj", 12) };
        public static readonly (string item, int price)[] CafeItems = { ("kafa", 2), ("sok", 3), ("burek", 5), ("sendvic", 4), ("hamburger", 7), ("pizza", 8), ("cevapi", 9), ("voda", 2), ("pivo", 3), ("rakija", 5) };

        /// <summary>
        /// Showroom stock as (vehicle type, display name, price); the order sets each car's slot in
        /// Dealer, and the type value is what Vehicles.Build and BuyCar receive.
        /// </summary>
        public static readonly (int type, string name, int price)[] Cars = {
            (1, "Hečbek", 350), (0, "Limuzina", 650), (3, "Kombi", 800), (2, "Džip", 1200)
        };

        /// <summary>
        /// Queues a car of the given type to appear in front of the door on the next Exit, as
        /// BuyCar does, without spending money or adding an ownership flag.
        /// </summary>
        public static void QueueCar(int type)
        {
            _pendingCar = type;
            LastCar = null;
        }

        /// <summary>
        /// Returns everything to the outdoor state: clears Lab and the indoor flags, drops any
        /// pending car and destroys the current room.
        /// </summary>
        public static void Reset()
        {
            Lab.Reset();
            Inside = false;
            Atmosphere.Indoors = false;
            _pendingCar = -1;
            // Unity's overloaded bool test is false for a destroyed object as well as for null, so
            // a root that is already gone is skipped.
            if (_root) Object.Destroy(_root);
            _root = null;
        }

        /// <summary>
        /// Moves the player to a position and heading in one step. The cc component is off while
        /// the transform is written and back on afterwards, and velocity is zeroed so no motion
        /// from before the move carries over.
        /// </summary>
        static void Teleport(PlayerController p, Vector3 pos, float yaw)
        {
            p.cc.enabled = false;
            p.transform.position = pos;
            p.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            p.velocity = Vector3.zero;
            p.cc.enabled = true;
            // Passes the yaw to the player's own view handling as well as setting the transform
            // rotation.
            p.SetView(yaw);
        }

        public static void Enter(PlaceKind k, string name, int seed, Vector3 outside, float outYaw, PlayerController p)
        {
            // Entering is refused without a player or while the player is driving, and the
            // existing state is left unchanged.
            if (p == null || p.driving) return;
            // Removes a room that is still open, because Build overwrites _root with the new one.
            if (_root) Object.Destroy(_root);
            Kind = k; Name = name; Seed = seed;
            ReturnPos = outside; ReturnYaw = outYaw;
            // Build returns the world position just inside the door, where the player is placed.
            Vector3 door = Build(k, name, seed);
            Inside = true;
            Atmosphere.Indoors = true;
            // Yaw 0 faces +Z, and the door sits on the -Z wall, so the player faces into the room.
            Teleport(p, door, 0f);
            // Houses and flats get fixed messages; every other kind gets a message ending in the
            // place name.
            GameState.Say(k == PlaceKind.Kuca ? "Ušao si u kuću." : k == PlaceKind.Stan ? "Ušao si u stan." : "Ušao si: " + name);
            Audio.I.Play("vrata", 0.6f);
        }

        public static void Exit(PlayerController p)
        {
            if (_root) Object.Destroy(_root);
            _root = null;
            Inside = false;
            Atmosphere.Indoors = false;
            // The player is set 0.1 units above the stored outside spot.
            Teleport(p, ReturnPos + Vector3.up * 0.1f, ReturnYaw);
            if (_pendingCar >= 0) // kupljeno auto ili auto za ispit čeka ispred vrata
            {
                // The car goes 4 units ahead of the player's return heading and is turned 90°
                // across it; with ReturnYaw 0 it lands at ReturnPos + (0, 0, 4) with yaw 90.
                LastCar = SpawnCar(_pendingCar, ReturnPos + Quaternion.Euler(0f, ReturnYaw, 0f) * Vector3.forward * 4f, ReturnYaw + 90f, true);
                _pendingCar = -1;
            }
            Audio.I.Play("vrata", 0.6f);
        }

        /// <summary>
        /// Builds a car, places it on the ground at pos, and returns its transform, or null when no
        /// parent is available.
        /// </summary>
        public static Transform SpawnCar(int type, Vector3 pos, float yaw, bool persistentRoot)
        {
            // Cars go under the open world's vehicle root if that exists, otherwise under the
            // current level; with neither, nothing is built.
            Transform parent = OpenWorld.I != null ? OpenWorld.I.VehiclesRoot : (GameController.I ? GameController.I.level.transform : null);
            if (parent == null) return null;
            // Built at the parent's zero point with a random variant seed of 1 to 99998 (Unity's
            // int Range excludes the maximum), then moved into place below.
            Transform car = Vehicles.Build(new Builder(parent), Vector3.zero, 0f, "auto", type, Random.Range(1, 99999));
            float groundY = pos.y;
            // The ray starts 5 units above pos and reaches 20 units, so it finds ground from 5
            // above to 15 below pos and ignores triggers; on a miss, pos.y is used as it stands.
            if (Physics.Raycast(pos + Vector3.up * 5f, Vector3.down, out RaycastHit gh, 20f, ~0, QueryTriggerInteraction.Ignore))
                groundY = gh.point.y;
            // The car is placed 0.05 units above the hit point.
            car.position = new Vector3(pos.x, groundY + 0.05f, pos.z);
            car.rotation = Quaternion.Euler(0f, yaw, 0f);
            Drivable d = car.GetComponent<Drivable>();
            // Index ranges for these cars: type 2 gives 902000 to 902998, because Random.Range(0,
            // 999) yields 0 to 998.
            if (d) d.index = 900000 + type * 1000 + Random.Range(0, 999);
            return car;
        }

        /// <summary>
        /// Respawns every car recorded by BuyCar's flags in a row of parking slots.
        /// </summary>
        public static void SpawnOwnedCars()
        {
            int n = 0;
            // The flag query is turned into a list before the loop, so the loop walks a fixed
            // snapshot.
            foreach (string f in GameState.Flags.Where(f => f.StartsWith("auto_vlasnik_")).ToList())
            {
                string[] parts = f.Split('_');
                // A flag such as "auto_vlasnik_2_0" splits into four parts, and parts[2] gives
                // type 2; flags with fewer parts or a non-numeric type are skipped and do not use
                // a slot.
                if (parts.Length >= 4 && int.TryParse(parts[2], out int t))
                {
                    // Slots are 5.5 units apart along X starting at -24, so the first three cars
                    // stand at x = -24, -18.5 and -13, all at z = -186 and yaw 0.
                    SpawnCar(t, new Vector3(-24f + n * 5.5f, 0f, -186f), 0f, true);
                    n++;
                }
            }
        }

        /// <summary>
        /// Creates the shell shared by all kinds (floor, ceiling, four walls, two windows, two
        /// lights, door, exit trigger), furnishes it by kind, and returns the player's spawn point.
        /// </summary>
        static Vector3 Build(PlaceKind k, string name, int seed)
        {
            _root = new GameObject("Unutrasnjost_" + name);
            _root.transform.position = Origin;
            Builder b = new Builder(_root.transform);
            // A System.Random seeded from the place, so furniture colours, names and host chances
            // repeat for the same seed. UnityEngine.Random calls elsewhere are not covered by this
            // seed.
            System.Random rnd = new System.Random(seed);

            // W is the width along X, D the depth along Z and H the height; only the car showroom
            // raises H from 3.2 to 6.
            float W, D, H = 3.2f;
            switch (k)
            {
                case PlaceKind.Stan: W = 10f; D = 8f; break;
                case PlaceKind.Prodavnica: W = 14f; D = 11f; break;
                case PlaceKind.Kafana: W = 14f; D = 11f; break;
                case PlaceKind.Kladionica: W = 12f; D = 10f; break;
                case PlaceKind.AutoSalon: W = 22f; D = 16f; H = 6f; break;
                case PlaceKind.Autoskola: W = 12f; D = 10f; break;
                case PlaceKind.Hotel: W = 15f; D = 11f; break;
                case PlaceKind.Policija: W = 14f; D = 10f; break;
                case PlaceKind.Agencija: W = 12f; D = 10f; break;
                // Any kind not listed, including Kuca, uses an 11 by 9 room.
                default: W = 11f; D = 9f; break;
            }

            // Kuca, Stan and Kafana get a wooden floor and the rest concrete; only Kafana gets
            // brick walls.
            string floorMat = (k == PlaceKind.Kuca || k == PlaceKind.Stan || k == PlaceKind.Kafana) ? "drvo" : "beton";
            string wallMat = k == PlaceKind.Kafana ? "cigla" : "zid";

            // Floor and ceiling are 0.6 wider and deeper than the room, so they run under and over
            // the 0.3 thick walls on each side.
            b.Box(new Vector3(0, -0.1f, 0), new Vector3(W + 0.6f, 0.2f, D + 0.6f), floorMat, true, floorMat == "drvo" ? "drvo" : "beton");
            b.Box(new Vector3(0, H + 0.1f, 0), new Vector3(W + 0.6f, 0.2f, D + 0.6f), "beton");
            // The far (+Z) and door (-Z) walls span the full W + 0.6 and are centred 0.15 outside
            // the room edge.
            b.Box(new Vector3(0, H / 2, D / 2 + 0.15f), new Vector3(W + 0.6f, H, 0.3f), wallMat);
            b.Box(new Vector3(0, H / 2, -D / 2 - 0.15f), new Vector3(W + 0.6f, H, 0.3f), wallMat);
            // The side walls are only D long because they fit between the far and door walls.
            b.Box(new Vector3(W / 2 + 0.15f, H / 2, 0), new Vector3(0.3f, H, D), wallMat);
            b.Box(new Vector3(-W / 2 - 0.15f, H / 2, 0), new Vector3(0.3f, H, D), wallMat);

            Material winMat = Mats.Solid(new Color(0.03f, 0.05f, 0.09f), 0.95f, 0.2f);
            // Two dark window panes sit just inside the far wall at 30% of the width either side
            // of centre, without colliders.
            foreach (float x in new[] { -W * 0.3f, W * 0.3f })
                b.Box(new Vector3(x, 1.7f, D / 2 - 0.01f), new Vector3(1.4f, 1.2f, 0.04f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = winMat;

            Color lightCol = k == PlaceKind.Kladionica ? new Color(0.85f, 0.95f, 1f) : new Color(1f, 0.85f, 0.65f);
            // Two ceiling lights at ±22% of the width. Their range is 0.9 of the larger room side,
            // so a 14 by 11 room gets 12.6. The betting shop's light is cooler than the warm light
            // used elsewhere.
            b.PointLight(new Vector3(-W * 0.22f, H - 0.4f, 0), lightCol, 2.6f, Mathf.Max(W, D) * 0.9f, false);
            b.PointLight(new Vector3(W * 0.22f, H - 0.4f, 0), lightCol, 2.6f, Mathf.Max(W, D) * 0.9f, false);
            foreach (float x in new[] { -W * 0.22f, W * 0.22f })
                b.Box(new Vector3(x, H - 0.05f, 0), new Vector3(0.8f, 0.06f, 0.8f), "svjetlo", false);

            // Door panel on the inner face of the -Z wall; the ExitDoor trigger sits 0.5 into the
            // room in front of it.
            b.Box(new Vector3(0, 1.15f, -D / 2 + 0.02f), new Vector3(1.4f, 2.3f, 0.08f), "drvo", false);
            GameObject exitTrig = new GameObject("izlaz");
            exitTrig.transform.SetParent(_root.transform, false);
            exitTrig.transform.localPosition = new Vector3(0, 0, -D / 2 + 0.5f);
            exitTrig.AddComponent<ExitDoor>();

            // Furnishing happens after the shell; a kind with no case here keeps only the shell.
            Transform t = _root.transform;
            switch (k)
            {
                case PlaceKind.Kuca:
                case PlaceKind.Stan: Home(b, t, rnd, W, D, seed); break;
                case PlaceKind.Prodavnica: Shop(b, t, rnd, W, D, name); break;
                case PlaceKind.Kafana: Cafe(b, t, rnd, W, D, name); break;
                case PlaceKind.Kladionica: Bookie(b, t, rnd, W, D, name); break;
                case PlaceKind.AutoSalon: Dealer(b, t, rnd, W, D, name); break;
                case PlaceKind.Autoskola: School(b, t, rnd, W, D, name); break;
                case PlaceKind.Hotel: Hotel(b, t, rnd, W, D, name); break;
                case PlaceKind.Policija: Station(b, t, rnd, W, D, name); break;
                case PlaceKind.Agencija: Agency(b, t, rnd, W, D, name); break;
            }

            // The spawn point is 1.6 from the door wall, 1.1 further in than the exit trigger; for
            // a Stan (D = 8) it works out to (0, -2999.9, -2.4).
            return Origin + new Vector3(0, 0.1f, -D / 2 + 1.6f);
        }

        /// <summary>
        /// Adds a wooden box with a flat colour, solid by default; most interior props go through
        /// this helper.
        /// </summary>
        static void Furniture(Builder b, Vector3 pos, Vector3 size, Color c, bool collide = true)
        {
            b.Box(pos, size, "drvo", collide).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(c, 0.3f);
        }

        /// <summary>
        /// Living room, TV, kitchen, bed and computer for houses and flats, plus a host who appears
        /// for 75% of seeds. Usable ids and flags include the seed, so each home keeps its own.
        /// </summary>
        static void Home(Builder b, Transform t, System.Random rnd, float W, float D, int seed)
        {
            Color sofaCol = new Color(0.35f + (float)rnd.NextDouble() * 0.3f, 0.2f, 0.18f);
            Furniture(b, new Vector3(-W / 2 + 1.2f, 0.25f, 0.5f), new Vector3(1f, 0.5f, 2.6f), sofaCol);
            Furniture(b, new Vector3(-W / 2 + 0.75f, 0.65f, 0.5f), new Vector3(0.25f, 0.8f, 2.6f), sofaCol);
            Furniture(b, new Vector3(-W / 2 + 2.6f, 0.22f, 0.5f), new Vector3(0.9f, 0.44f, 1.4f), new Color(0.4f, 0.28f, 0.16f));
            // Thin rug 0.01 above the floor, without a collider so it does not block movement.
            b.Box(new Vector3(-W / 2 + 2.4f, 0.01f, 0.5f), new Vector3(3f, 0.02f, 3.4f), "drvo", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.55f, 0.12f, 0.1f), 0.1f, 0);

            // TV cabinet, a dark frame and a lit screen just in front of it, all at the same
            // depth, 4.6 from the left wall.
            Furniture(b, new Vector3(-W / 2 + 4.6f, 0.3f, 0.5f), new Vector3(0.5f, 0.6f, 1.8f), new Color(0.15f, 0.12f, 0.1f));
            b.Box(new Vector3(-W / 2 + 4.6f, 1.15f, 0.5f), new Vector3(0.08f, 0.7f, 1.3f), "metal_tamni", false);
            b.Box(new Vector3(-W / 2 + 4.55f, 1.15f, 0.5f), new Vector3(0.02f, 0.62f, 1.2f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.35f, 0.55f, 0.9f), 0.9f, 0, true);

            Furniture(b, new Vector3(W / 2 - 0.4f, 0.45f, D / 2 - 2.2f), new Vector3(0.7f, 0.9f, 3f), new Color(0.85f, 0.85f, 0.82f));
            Furniture(b, new Vector3(W / 2 - 0.45f, 0.95f, D / 2 - 4.2f), new Vector3(0.8f, 1.9f, 0.8f), new Color(0.92f, 0.92f, 0.94f));
            // One flag per home seed, so each home's fridge gives food only once; after that it
            // reports empty.
            string fk = "frizider_" + seed;
            Usable.Create(t, "fr" + seed, new Vector3(W / 2 - 1.1f, 1f, D / 2 - 4.2f), "Otvori frižider", p =>
            {
                if (GameState.Flag(fk)) { GameState.Say("Frižider je prazan."); return false; }
                GameState.Flags.Add(fk);
                // Uses the same seeded generator as the build, called at the moment the fridge is
                // opened, so the item depends on how many draws came before.
                GameState.AddItem(rnd.NextDouble() < 0.5 ? "sendvic" : "burek", 1, false);
                return false;
            });

            Furniture(b, new Vector3(W / 2 - 1.3f, 0.3f, -D / 2 + 1.6f), new Vector3(1.8f, 0.5f, 2.2f), new Color(0.3f, 0.25f, 0.2f));
            Furniture(b, new Vector3(W / 2 - 1.3f, 0.6f, -D / 2 + 1.7f), new Vector3(1.7f, 0.12f, 2f), new Color(0.85f, 0.85f, 0.9f), false);
            // Bed use fully restores health and, if a player is passed, stamina as well; it can be
            // repeated without limit.
            Usable.Create(t, "kr" + seed, new Vector3(W / 2 - 2.4f, 0.6f, -D / 2 + 1.6f), "Lezi i odmori se", p =>
            {
                GameState.Heal(GameState.MaxHealth);
                if (p) p.stamina = GameState.MaxStamina;
                GameState.Say("Odmorio si se. Zdravlje i snaga su puni.");
                return false;
            });

            Furniture(b, new Vector3(0.5f, 0.38f, D / 2 - 0.6f), new Vector3(1.6f, 0.76f, 0.7f), new Color(0.35f, 0.24f, 0.15f));
            b.Box(new Vector3(0.5f, 1.05f, D / 2 - 0.75f), new Vector3(0.7f, 0.42f, 0.05f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.35f, 0.6f, 1f), 0.9f, 0, true);
            // Computer desk against the far wall; using it only calls Pc.Open.
            Usable.Create(t, "pc" + seed, new Vector3(0.5f, 1f, D / 2 - 1.5f), "Koristi računar", p => { Pc.Open(); return false; });

            // The host roll and gender roll come from the seeded generator, so a given home always
            // has the same host or none.
            if (rnd.NextDouble() < 0.75)
            {
                bool fem = rnd.NextDouble() < 0.5;
                string name = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
                // The first talk in each home gives one coffee and sets the flag; later talks show
                // a random line picked with UnityEngine.Random, so the lines are not seeded.
                string kk = "kafa_" + seed;
                string[] lines = {
                    "Dobro došao, sjedi! Šta te dovodi?",
                    "Ne viđa se često gost u ovo doba.",
                    "Pazi se vani, stražari svuda kruže.",
                    "Moj komšija kaže da je u kladionici dobio 200 KM. Ne vjerujem mu."
                };
                Clerk.Create(t, Origin + new Vector3(-W / 2 + 2.6f, 0, -0.9f), 0f, name, "Razgovaraj: " + name, p =>
                {
                    if (!GameState.Flag(kk))
                    {
                        GameState.Flags.Add(kk);
                        GameState.Say(name + ": Evo ti kafa, taman skuhana!");
                        GameState.AddItem("kafa");
                    }
                    else GameState.Say(name + ": " + lines[Random.Range(0, lines.Length)]);
                }, fem);
            }
        }

        /// <summary>
        /// Classroom with six desk stations, a board with sign labels, a theory exam terminal and
        /// the instructor.
        /// </summary>
        static void School(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 3; col++)
                {
                    // Stations form 3 columns 2.4 apart and 2 rows 2.2 apart; for W = 12 the
                    // columns are at x = -3.8, -1.4 and 1.0 and the rows at z = 0.6 and 2.8.
                    Vector3 p = new Vector3(-W / 2 + 2.2f + col * 2.4f, 0, 0.6f + row * 2.2f);
                    Furniture(b, p + Vector3.up * 0.72f, new Vector3(1.5f, 0.06f, 0.8f), new Color(0.55f, 0.4f, 0.25f));
                    Furniture(b, p + new Vector3(-0.65f, 0.36f, 0), new Vector3(0.08f, 0.72f, 0.7f), new Color(0.2f, 0.2f, 0.22f));
                    Furniture(b, p + new Vector3(0.65f, 0.36f, 0), new Vector3(0.08f, 0.72f, 0.7f), new Color(0.2f, 0.2f, 0.22f));
                    b.Box(p + new Vector3(0, 1f, 0.18f), new Vector3(0.6f, 0.38f, 0.04f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.3f, 0.55f, 0.95f), 0.9f, 0, true);
                }
            // Green board on the far wall, centred at x = -1; the four sign labels below are
            // spread across it 2.2 apart from x = -3.4.
            b.Box(new Vector3(-1f, 1.9f, D / 2 - 0.05f), new Vector3(7f, 1.7f, 0.05f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.12f, 0.3f, 0.2f), 0.2f, 0f);
            string[] signs = { "STOP", "50", "USTUPI", "PJEŠACI" };
            Color[] cols = { new Color(1, 0.25f, 0.2f), new Color(1, 1, 1), new Color(1, 0.85f, 0.3f), new Color(0.4f, 0.75f, 1) };
            // The signs array and the cols array are matched by index, so both need the same
            // length of four.
            for (int i = 0; i < 4; i++)
            {
                GameObject o = new GameObject("znak");
                o.transform.SetParent(t, false);
                o.transform.localPosition = new Vector3(-3.4f + i * 2.2f, 1.9f, D / 2 - 0.1f);
                TextMesh tm = o.AddComponent<TextMesh>();
                tm.text = signs[i];
                tm.anchor = TextAnchor.MiddleCenter;
                tm.fontSize = 48;
                tm.characterSize = 0.045f;
                tm.color = cols[i];
            }
            // The terminal stands by the first desk column and hands off to
            // Autoskola.TheoryTerminal.
            Usable.Create(t, "au_terminal", new Vector3(-W / 2 + 2.2f, 1, -0.3f), "Teorijski ispit na računaru", p =>
            {
                Autoskola.TheoryTerminal();
                return false;
            });
            Furniture(b, new Vector3(W / 2 - 1.2f, 0.5f, -1f), new Vector3(1.4f, 1f, 0.8f), new Color(0.3f, 0.25f, 0.2f));
            // The instructor stands behind his desk facing -Z, with a "!" marker, and hands talk
            // to Autoskola.Talk.
            Clerk tnr = Clerk.Create(t, Origin + new Vector3(W / 2 - 1.2f, 0, 0.1f), 180f, "Senad (instruktor)", "Razgovaraj s instruktorom", p => Autoskola.Talk(p));
            tnr.marker = "!";
        }

        /// <summary>
        /// Hotel lobby with a front desk, sofas, numbered room doors, plants, a name sign and a
        /// receptionist who rents rooms through Services.HotelTalk.
        /// </summary>
        static void Hotel(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            Furniture(b, new Vector3(W / 2 - 2.2f, 0.55f, 0.5f), new Vector3(1.2f, 1.1f, 4f), new Color(0.35f, 0.22f, 0.15f));
            Furniture(b, new Vector3(W / 2 - 2.2f, 1.2f, 0.5f), new Vector3(0.5f, 0.2f, 0.7f), new Color(0.12f, 0.12f, 0.14f), false);
            // Two sofa sets 3.4 apart, each with a seat, a backrest and a low table in front.
            for (int i = 0; i < 2; i++)
            {
                Vector3 p = new Vector3(-W / 2 + 2.6f + i * 3.4f, 0, 2.5f);
                Furniture(b, p + Vector3.up * 0.28f, new Vector3(2.2f, 0.56f, 0.9f), new Color(0.55f, 0.18f, 0.2f));
                Furniture(b, p + new Vector3(0, 0.7f, 0.4f), new Vector3(2.2f, 0.7f, 0.2f), new Color(0.5f, 0.15f, 0.18f));
                Furniture(b, p + new Vector3(0, 0.2f, -1.1f), new Vector3(1f, 0.4f, 0.6f), new Color(0.3f, 0.22f, 0.15f));
            }
            // Four door panels on the left wall 2.2 apart from z = -3.5, each labelled 101 to 104
            // and turned 90° to face into the room.
            for (int i = 0; i < 4; i++)
            {
                Furniture(b, new Vector3(-W / 2 + 0.06f, 1.1f, -3.5f + i * 2.2f), new Vector3(0.06f, 2.2f, 1f), new Color(0.35f, 0.22f, 0.12f), false);
                GameObject o = new GameObject("broj");
                o.transform.SetParent(t, false);
                o.transform.localPosition = new Vector3(-W / 2 + 0.12f, 1.8f, -3.5f + i * 2.2f);
                o.transform.localRotation = Quaternion.Euler(0, 90, 0);
                TextMesh tm = o.AddComponent<TextMesh>();
                tm.text = (101 + i).ToString();
                tm.anchor = TextAnchor.MiddleCenter;
                tm.fontSize = 48;
                tm.characterSize = 0.04f;
                tm.color = new Color(1f, 0.9f, 0.5f);
            }
            for (int i = 0; i < 2; i++)
                Furniture(b, new Vector3(-W / 2 + 1.2f + i * 6f, 0.5f, -D / 2 + 1f), new Vector3(0.5f, 1f, 0.5f), new Color(0.2f, 0.45f, 0.2f));
            GameObject sign = new GameObject("natpis_hotela");
            sign.transform.SetParent(t, false);
            sign.transform.localPosition = new Vector3(0, 2.6f, D / 2 - 0.1f);
            TextMesh stm = sign.AddComponent<TextMesh>();
            // The sign shows the place name in upper case, using invariant casing.
            stm.text = name.ToUpperInvariant();
            stm.anchor = TextAnchor.MiddleCenter;
            stm.fontSize = 64;
            stm.characterSize = 0.07f;
            stm.color = new Color(0.9f, 0.7f, 1f);
            // The receptionist's gender comes from the seeded roll, with 60% odds of female; the
            // title gets a feminine ending when it is female.
            bool fem = rnd.NextDouble() < 0.6;
            string cname = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
            Clerk cl = Clerk.Create(t, Origin + new Vector3(W / 2 - 3.2f, 0, 0.5f), 90f, cname + " (recepcioner" + (fem ? "ka" : "") + ")", "Iznajmi sobu", p => Services.HotelTalk(p, name), fem);
            cl.marker = "H";
        }

        /// <summary>
        /// Police front room with a counter, a desk, a row of posts, a bench, a sign and a duty
        /// officer.
        /// </summary>
        static void Station(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            Furniture(b, new Vector3(2f, 0.55f, 1.5f), new Vector3(4f, 1.1f, 1f), new Color(0.2f, 0.25f, 0.4f));
            Furniture(b, new Vector3(-W / 2 + 2f, 0.4f, -1f), new Vector3(1.6f, 0.8f, 0.8f), new Color(0.3f, 0.3f, 0.34f));
            // Nine thin 2.4-high posts 0.3 apart form a 2.4-wide row near the door-side right
            // corner.
            for (int i = 0; i < 9; i++)
                Furniture(b, new Vector3(W / 2 - 3.2f + i * 0.3f, 1.2f, -D / 2 + 3.2f), new Vector3(0.05f, 2.4f, 0.05f), new Color(0.15f, 0.15f, 0.17f));
            Furniture(b, new Vector3(W / 2 - 1.6f, 0.3f, -D / 2 + 1.4f), new Vector3(1.8f, 0.6f, 0.8f), new Color(0.35f, 0.35f, 0.38f));
            GameObject sign = new GameObject("natpis_stanice");
            sign.transform.SetParent(t, false);
            sign.transform.localPosition = new Vector3(0, 2.5f, D / 2 - 0.1f);
            TextMesh stm = sign.AddComponent<TextMesh>();
            stm.text = "POLICIJA";
            stm.anchor = TextAnchor.MiddleCenter;
            stm.fontSize = 64;
            stm.characterSize = 0.09f;
            stm.color = new Color(0.4f, 0.6f, 1f);
            // The officer stands behind the counter facing -Z, dressed in blue, with a "!" marker,
            // and hands talk to Services.PoliceTalk.
            Clerk pol = Clerk.Create(t, Origin + new Vector3(2f, 0, 2.4f), 180f, "Dežurni policajac", "Razgovaraj s dežurnim", p => Services.PoliceTalk(p));
            pol.marker = "!";
            pol.cloth = new Color(0.12f, 0.2f, 0.5f);
        }

        /// <summary>
        /// Security agency office with three guard posters, a sign and a manager who hands talk to
        /// Security.Talk with false.
        /// </summary>
        static void Agency(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            Furniture(b, new Vector3(2f, 0.5f, 1.2f), new Vector3(3.6f, 1f, 1f), new Color(0.15f, 0.15f, 0.18f));
            for (int i = 0; i < 3; i++)
            {
                b.Box(new Vector3(-W / 2 + 2f + i * 2.2f, 1.2f, D / 2 - 0.08f), new Vector3(1.1f, 1.9f, 0.04f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.08f, 0.08f, 0.1f), 0.2f);
                GameObject o = new GameObject("cuvar");
                o.transform.SetParent(t, false);
                o.transform.localPosition = new Vector3(-W / 2 + 2f + i * 2.2f, 2.3f, D / 2 - 0.12f);
                TextMesh tm = o.AddComponent<TextMesh>();
                // The labels read 1, 2 and 3, with the singular form only for the first.
                tm.text = (i + 1) + (i == 0 ? " ČUVAR" : " ČUVARA");
                tm.anchor = TextAnchor.MiddleCenter;
                tm.fontSize = 48;
                tm.characterSize = 0.04f;
                tm.color = new Color(0.9f, 0.9f, 0.5f);
            }
            GameObject sign = new GameObject("natpis_agencije");
            sign.transform.SetParent(t, false);
            // Unlike the other signs, this one is placed near the door wall and turned 180°, so it
            // faces the far end of the room.
            sign.transform.localPosition = new Vector3(0, 2.7f, -D / 2 + 0.2f);
            sign.transform.localRotation = Quaternion.Euler(0, 180f, 0);
            TextMesh stm = sign.AddComponent<TextMesh>();
            stm.text = "AGENCIJA ČUVAR\nosiguranje · tjelohranitelji";
            stm.anchor = TextAnchor.MiddleCenter;
            stm.fontSize = 48;
            stm.characterSize = 0.06f;
            stm.color = new Color(0.85f, 0.85f, 0.9f);
            Clerk ag = Clerk.Create(t, Origin + new Vector3(2f, 0, 2.1f), 180f, "Menadžer agencije", "Iznajmi osiguranje", p => Security.Talk(p, false));
            ag.marker = "!";
            ag.cloth = new Color(0.1f, 0.1f, 0.12f);
        }

        /// <summary>
        /// Builds one shelf unit plus rows of product boxes on both faces; alongX picks whether its
        /// length runs along X or Z.
        /// </summary>
        static void Shelf(Builder b, Vector3 pos, float len, System.Random rnd, bool alongX)
        {
            Furniture(b, pos + Vector3.up * 0.9f, alongX ? new Vector3(len, 1.8f, 0.5f) : new Vector3(0.5f, 1.8f, len), new Color(0.75f, 0.75f, 0.78f));
            ProcMesh pm = new ProcMesh();
            Color[] pal = { new Color(0.9f, 0.2f, 0.15f), new Color(0.2f, 0.5f, 0.9f), new Color(0.95f, 0.8f, 0.2f), new Color(0.3f, 0.75f, 0.35f), new Color(0.95f, 0.95f, 0.95f), new Color(0.6f, 0.35f, 0.15f) };
            // Three levels at 0.45, 0.95 and 1.45, with boxes 0.28 apart along the shelf; a 4.5
            // shelf gets about 15 per level, each 0.18 to 0.33 tall and sitting on its level.
            for (int row = 0; row < 3; row++)
                for (float s = -len / 2 + 0.2f; s < len / 2 - 0.1f; s += 0.28f)
                {
                    Color c = pal[rnd.Next(pal.Length)];
                    float h = 0.18f + (float)rnd.NextDouble() * 0.15f;
                    Vector3 p = pos + (alongX ? new Vector3(s, 0.45f + row * 0.5f + h / 2, 0.28f) : new Vector3(0.28f, 0.45f + row * 0.5f + h / 2, s));
                    pm.Box(Mats.Solid(c, 0.4f), p, new Vector3(0.2f, h, 0.14f));
                    // Each box is mirrored 0.56 back through the shelf, so the second face is
                    // stocked with the same colour and height.
                    pm.Box(Mats.Solid(c, 0.4f), p - (alongX ? new Vector3(0, 0, 0.56f) : new Vector3(0.56f, 0, 0)), new Vector3(0.2f, h, 0.14f));
                }
            // All product boxes are collected in one ProcMesh and built once under the room root,
            // not as one object per box.
            pm.Build("proizvodi", b.root, false);
        }

        /// <summary>
        /// Shop with three shelves, a counter with a till, a cooler and a clerk who opens Ui.Shop
        /// with ShopItems.
        /// </summary>
        static void Shop(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            // Shelves run along Z, 3.2 apart; for W = 14 they stand at x = -4, -0.8 and 2.4,
            // centred at z = 1.
            for (int i = 0; i < 3; i++)
                Shelf(b, new Vector3(-W / 2 + 3 + i * 3.2f, 0, 1f), 4.5f, rnd, false);
            Furniture(b, new Vector3(W / 2 - 2f, 0.5f, -1), new Vector3(1.2f, 1f, 3f), new Color(0.35f, 0.25f, 0.18f));
            Furniture(b, new Vector3(W / 2 - 2f, 1.15f, -1.6f), new Vector3(0.5f, 0.3f, 0.4f), new Color(0.15f, 0.15f, 0.17f), false);
            Furniture(b, new Vector3(W / 2 - 0.5f, 1f, D / 2 - 2f), new Vector3(0.8f, 2f, 2.5f), new Color(0.85f, 0.9f, 0.95f));
            bool fem = rnd.NextDouble() < 0.6;
            string cname = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
            Clerk.Create(t, Origin + new Vector3(W / 2 - 1f, 0, -1), -90f, cname + " (prodavač" + (fem ? "ica" : "") + ")", "Kupi nešto", p => Ui.Shop(name, ShopItems), fem);
        }

        /// <summary>
        /// Café with a bar, five bottles on the wall, four tables with stools, a waiter who opens
        /// Ui.Shop with CafeItems, and two chatting guests.
        /// </summary>
        static void Cafe(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            Furniture(b, new Vector3(0, 0.55f, D / 2 - 1.2f), new Vector3(W * 0.6f, 1.1f, 0.8f), new Color(0.3f, 0.18f, 0.1f));
            // Bottles are spaced at 12% of the width from -25%, and each one has more red in its
            // colour than the one before.
            for (int i = 0; i < 5; i++)
                Furniture(b, new Vector3(-W * 0.25f + i * W * 0.12f, 1.6f, D / 2 - 0.25f), new Vector3(0.3f, 0.5f, 0.2f), new Color(0.2f + i * 0.12f, 0.4f, 0.2f), false);
            for (int i = 0; i < 4; i++)
            {
                // i % 2 picks the column and i / 2 (integer division) the row, giving a 2 by 2
                // grid of tables 4 apart on X and 3 apart on Z.
                Vector3 p = new Vector3(-W / 2 + 2.5f + i % 2 * 4f, 0, -1f + i / 2 * 3f);
                Furniture(b, p + Vector3.up * 0.38f, new Vector3(1f, 0.06f, 1f), new Color(0.45f, 0.3f, 0.18f));
                Furniture(b, p + Vector3.up * 0.18f, new Vector3(0.15f, 0.36f, 0.15f), new Color(0.2f, 0.15f, 0.1f));
                Furniture(b, p + new Vector3(-0.85f, 0.25f, 0f), new Vector3(0.45f, 0.5f, 0.45f), new Color(0.35f, 0.22f, 0.12f));
                Furniture(b, p + new Vector3(0.85f, 0.25f, 0f), new Vector3(0.45f, 0.5f, 0.45f), new Color(0.35f, 0.22f, 0.12f));
            }
            bool fem = rnd.NextDouble() < 0.4;
            string cname = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
            Clerk.Create(t, Origin + new Vector3(0, 0, D / 2 - 2f), 180f, cname + " (konobar" + (fem ? "ica" : "") + ")", "Naruči", p => Ui.Shop(name, CafeItems), fem);
            for (int i = 0; i < 2; i++)
            {
                bool chatF = rnd.NextDouble() < 0.5;
                // Guests stand 0.9 right of each first-row table and 0.6 nearer the door. Their
                // gender comes from the seeded roll, and their line from UnityEngine.Random.
                Clerk ch = Clerk.Create(t, Origin + new Vector3(-W / 2 + 2.5f + i * 4 + 0.9f, 0, -1.6f), 0f, "", "Razgovaraj", p =>
                {
                    string[] lines = { "Gost: Čuo si za onu zvijezdu s obezbjeđenjem? Ne daju nikom blizu!", "Gost: Najbolji burek je u pekari kod kapije.", "Gost: Ako tražiš posao, pitaj ljude s uzvičnikom iznad glave." };
                    GameState.Say(lines[Random.Range(0, lines.Length)]);
                }, chatF);
                ch.chatting = true;
            }
        }

        /// <summary>
        /// Betting shop with a counter, three match screens, two slot machines, a clerk who opens
        /// Ui.Bets, and a cheering fan.
        /// </summary>
        static void Bookie(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            Furniture(b, new Vector3(W / 2 - 1.8f, 0.55f, 0), new Vector3(1f, 1.1f, 3.4f), new Color(0.15f, 0.35f, 0.2f));
            for (int i = 0; i < 3; i++)
            {
                b.Box(new Vector3(-W / 2 + 2.2f + i * 2.6f, 2.1f, D / 2 - 0.05f), new Vector3(2.2f, 1.25f, 0.06f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.15f, 0.55f, 0.25f), 0.9f, 0, true);
                GameObject o = new GameObject("ekran");
                o.transform.SetParent(t, false);
                o.transform.localPosition = new Vector3(-W / 2 + 2.2f + i * 2.6f, 2.1f, D / 2 - 0.1f);
                o.transform.localRotation = Quaternion.Euler(0, 0, 0);
                TextMesh tm = o.AddComponent<TextMesh>();
                tm.anchor = TextAnchor.MiddleCenter;
                tm.fontSize = 48;
                tm.characterSize = 0.022f;
                tm.color = Color.white;
                // Screen i shows Betting.Matches[i] as it stands when the room is built, with odds
                // to two decimals; when there are fewer matches, it shows "UŽIVO". The text is set
                // only here.
                Betting.Match mt = Betting.Matches.Count > i ? Betting.Matches[i] : null;
                tm.text = mt != null ? $"{mt.a}\n– {mt.b} –\n1 {mt.o1:0.00}  X {mt.ox:0.00}  2 {mt.o2:0.00}" : "UŽIVO";
            }
            for (int i = 0; i < 2; i++)
            {
                Vector3 p = new Vector3(-W / 2 + 0.6f, 0, -1.5f + i * 1.6f);
                Furniture(b, p + Vector3.up * 0.9f, new Vector3(0.7f, 1.8f, 1f), new Color(0.5f, 0.1f, 0.4f));
                b.Box(p + new Vector3(0.36f, 1.25f, 0), new Vector3(0.02f, 0.5f, 0.7f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(1f, 0.75f, 0.2f), 0.9f, 0, true);
                // Each machine's Usable has an id made from its index and calls Ui.Slot; its
                // position is 0.9 in front of the cabinet.
                Usable.Create(t, "aparat" + i, p + new Vector3(0.9f, 1, 0), "Igraj na aparatu (5 KM)", _ => { Ui.Slot(); return false; });
            }
            bool fem = rnd.NextDouble() < 0.5;
            string cname = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
            Clerk.Create(t, Origin + new Vector3(W / 2 - 0.9f, 0, 0), -90f, cname + " (kladioničar" + (fem ? "ka" : "") + ")", "Uplati tiket", p => Ui.Bets(name), fem);
            // The fan has an empty name and a fixed line, and is marked as chatting like the café
            // guests.
            Clerk nav = Clerk.Create(t, Origin + new Vector3(-0.5f, 0, 1.5f), 0f, "", "Razgovaraj", p =>
            {
                GameState.Say("Navijač: Ajmooo! Samo još jedan gol i tiket je prošao!");
            });
            nav.chatting = true;
        }

        /// <summary>
        /// Car showroom: one static display car per Cars entry with a price label, a floor pad, a
        /// sales desk and a seller who opens Ui.CarShop.
        /// </summary>
        static void Dealer(Builder b, Transform t, System.Random rnd, float W, float D, string name)
        {
            int i = 0;
            foreach ((int type, string cname, int price) in Cars)
            {
                // Cars are 4.8 apart from 3.5 in from the left wall; for W = 22 they stand at x =
                // -7.5, -2.7, 2.1 and 6.9, all turned 25°.
                Vector3 p = new Vector3(-W / 2 + 3.5f + i * 4.8f, 0, 1.5f);
                // The variant seed is 1000 plus the slot index, so each slot looks the same on
                // every visit.
                Transform car = Vehicles.Build(new Builder(t), Vector3.zero, 0f, "auto", type, 1000 + i);
                car.SetParent(t, false);
                car.localPosition = p;
                car.localRotation = Quaternion.Euler(0, 25f, 0);
                // The component list is copied before Destroy runs. Removing Drivable,
                // NavMeshObstacle and the Rigidbody leaves a static model; Unity applies these
                // removals at the end of the frame.
                foreach (Component c in car.GetComponents<Component>().ToList())
                    if (c is Drivable || c is UnityEngine.AI.NavMeshObstacle) Object.Destroy(c);
                Rigidbody rb = car.GetComponent<Rigidbody>();
                if (rb) Object.Destroy(rb);
                GameObject o = new GameObject("cijena");
                o.transform.SetParent(t, false);
                o.transform.localPosition = p + new Vector3(0, 2.6f, 0);
                TextMesh tm = o.AddComponent<TextMesh>();
                tm.text = $"{cname}\n{price} KM";
                tm.anchor = TextAnchor.MiddleCenter;
                tm.fontSize = 48;
                tm.characterSize = 0.04f;
                tm.color = new Color(0.5f, 0.85f, 1f);
                // The price label carries a Billboard component.
                o.AddComponent<Billboard>();
                i++;
            }
            // Light floor pad under the car row, 2 narrower than the room and 5 deep, without a
            // collider.
            b.Box(new Vector3(0, 0.01f, 1.5f), new Vector3(W - 2f, 0.02f, 5f), "beton", false).GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.85f, 0.85f, 0.88f), 0.85f);
            Furniture(b, new Vector3(W / 2 - 2.5f, 0.5f, -D / 2 + 3f), new Vector3(2.4f, 1f, 1f), new Color(0.2f, 0.25f, 0.35f));
            bool fem = rnd.NextDouble() < 0.4;
            string sellerName = fem ? FemaleNames[rnd.Next(FemaleNames.Length)] : MaleNames[rnd.Next(MaleNames.Length)];
            Clerk.Create(t, Origin + new Vector3(W / 2 - 2.5f, 0, -D / 2 + 3.8f), 180f, sellerName + " (prodavač auta)", "Kupi auto", p => Ui.CarShop(name), fem);
        }

        /// <summary>
        /// Sells a car, but only to a licensed player who can pay. On success it queues the car for
        /// the next Exit and records ownership as a flag.
        /// </summary>
        public static void BuyCar(int type, int price, string name)
        {
            if (!Autoskola.Licensed)
            {
                GameState.Say("Bez vozačke dozvole ne možemo registrovati auto na tebe. Upiši autoškolu (u gradu).");
                return;
            }
            // SpendMoney decides whether the price can be paid; when it returns false, nothing is
            // queued or recorded.
            if (!GameState.SpendMoney(price)) return;
            _pendingCar = type;
            // The suffix is the count of existing ownership flags, so the first purchase ends in
            // _0 and a second car of the same type still gets a different flag.
            int num = GameState.Flags.Count(x => x.StartsWith("auto_vlasnik_"));
            GameState.Flags.Add($"auto_vlasnik_{type}_{num}");
            GameState.Say("Kupio si: " + name + "! Čeka te ispred salona kad izađeš.");
        }
    }
}
