/*
 * Builds one procedural parked vehicle (a car of one of four bodies, a bus or a police car) from
 * box and loft primitives, then adds its collider, rigidbody, navigation obstacle and Drivable
 * component. A seeded random generator picks the body type and paint, and for rusty vehicles also
 * the suspension sag and the final tilt, so the same position and rotation give the same vehicle.
 * Shape sizes chosen per type (length, width, ride, axle) drive every later placement, so each
 * body branch must assign all four. Every built vehicle is appended to Drivable.Registry.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalriVan
{
    public static class Vehicles
    {
        /// <summary>
        /// Palette for the random paint pick; police cars, buses and rusty vehicles never use it.
        /// </summary>
        static readonly Color[] Paints = new Color[]
        {
            new Color(0.62f,0.05f,0.04f), new Color(0.85f,0.85f,0.87f), new Color(0.04f,0.04f,0.05f),
            new Color(0.08f,0.18f,0.42f), new Color(0.5f,0.52f,0.55f), new Color(0.12f,0.28f,0.16f),
            new Color(0.9f,0.68f,0.08f), new Color(0.3f,0.12f,0.05f)
        };

        static PhysicsMaterial _noFriction;
        /// <summary>
        /// Created once and shared by all vehicle colliders; Unity's null check on the cached field
        /// rebuilds it if it was destroyed. Minimum combine makes contacts with any surface
        /// frictionless.
        /// </summary>
        public static PhysicsMaterial NoFriction
            => _noFriction ? _noFriction : (_noFriction = new PhysicsMaterial("bez_trenja")
            { dynamicFriction = 0f, staticFriction = 0f, frictionCombine = PhysicsMaterialCombine.Minimum, bounciness = 0.05f });

        // karoserija: rđa ili boja sa malo blještanja
        static Material Paint(Color c, bool rusty)
            => rusty ? Mats.Get("rdja") : Mats.Solid(c, 0.78f, 0.45f);

        // type: -1 = nasumičan (40% tip 0, 30% tip 1, 20% tip 2, 10% tip 3), 4 autobus, 5 policijski auto
        public static Transform Build(Builder b, Vector3 pos, float rotY, string mat, int type = -1, int seed = 0)
        {
            // With no explicit seed the seed comes from placement, e.g. pos (10, 0, 2) and rotY 90
            // give 730 + 382 + 630 = 1742, so a vehicle rebuilt at the same spot comes out
            // identical.
            var rng = new System.Random(seed != 0 ? seed : Mathf.RoundToInt(pos.x * 73f + pos.z * 191f + rotY * 7f));
            // One draw from 0..9: 0-3 give type 0, 4-6 type 1, 7-8 type 2 and 9 type 3; a roll of
            // 5, for example, gives type 1.
            if (type < 0) { int roll = rng.Next(10); type = roll < 4 ? 0 : (roll < 7 ? 1 : (roll < 9 ? 2 : 3)); }
            bool rusty = mat == "rdja";
            // A police car reuses the type 0 body; the police flag is turned back into type 5 only
            // on the Drivable component.
            bool police = type == 5; if (police) type = 0;

            var root = new GameObject(type == 4 ? "autobus" : "auto").transform;
            // Vehicles are grouped under the builder root's parent, or under the root itself when
            // it has none, so pos is read in that space.
            Transform parent = b.root.parent != null ? b.root.parent : b.root;
            // The group is looked up by name first, so every vehicle built under the same parent
            // shares one group.
            var vg = parent.Find("Vozila"); if (vg == null) { vg = new GameObject("Vozila").transform; vg.SetParent(parent, false); }
            root.SetParent(vg, false);
            root.localPosition = pos;
            root.localRotation = Quaternion.Euler(0f, rotY, 0f);

            // Paint returns the shared rusty material whenever rusty is set, so the colour chosen
            // here is then ignored. The palette draw happens only for ordinary cars, which shifts
            // every later draw for them.
            var paint = Paint(police ? new Color(0.93f, 0.94f, 0.96f) :
                              type == 4 ? new Color(0.75f, 0.12f, 0.06f) : Paints[rng.Next(Paints.Length)], rusty);
            // {lokalna pozicija, da li skreće}
            var wheels = new List<(Vector3 local, bool steer)>();
            var glass = Mats.Solid(new Color(0.05f, 0.07f, 0.09f), 0.95f, 0.3f);
            var dark = Mats.Solid(new Color(0.06f, 0.06f, 0.065f), 0.35f, 0.0f);
            var chrome = Mats.Solid(new Color(0.7f, 0.72f, 0.75f), 0.9f, 0.95f);
            var rubber = Mats.Get("guma");
            var head = Mats.Solid(new Color(1f, 0.95f, 0.80f), 0.9f, 0.0f, !rusty);
            var tail = Mats.Solid(new Color(0.75f, 0.03f, 0.02f), 0.8f, 0.0f, !rusty);

            var car = new ProcMesh();
            // ride is used both as the wheel-centre height and as the value passed to Drivable as
            // wheelR; axle is the distance from the centre to each axle along z.
            float length, width, ride, axle;

            // Each branch sets the four sizes and lofts its body; any type value not handled by
            // 1-4, including 0, falls through to the last branch.
            if (type == 1)
            {
                length = 3.9f; width = 1.76f; ride = 0.31f; axle = 1.25f;
                car.Loft(paint, new[]{
                    (-1.95f,0.36f,0.80f,0.80f),(-1.88f,0.30f,1.00f,0.86f),(-1.40f,0.28f,1.02f,0.88f),
                    ( 1.00f,0.28f,0.98f,0.88f),( 1.65f,0.30f,0.86f,0.86f),( 1.95f,0.36f,0.72f,0.78f)},
                    20, 3.2f, true);
                car.Loft(glass, new[]{
                    (-1.82f,1.00f,1.00f,0.76f),(-1.72f,0.99f,1.48f,0.72f),(0.15f,0.99f,1.50f,0.73f),(0.95f,0.97f,0.98f,0.80f)},
                    18, 4.0f, true);
                car.Loft(paint, new[]{(-1.68f,1.44f,1.52f,0.66f),(0.12f,1.46f,1.54f,0.67f)}, 16, 4.0f, true);
            }
            else if (type == 2)
            {
                length = 4.6f; width = 1.95f; ride = 0.42f; axle = 1.50f;
                car.Loft(paint, new[]{
                    (-2.30f,0.45f,0.95f,0.88f),(-2.22f,0.40f,1.18f,0.96f),(-1.60f,0.38f,1.20f,0.98f),
                    ( 1.20f,0.38f,1.18f,0.98f),( 2.00f,0.40f,1.08f,0.96f),( 2.30f,0.45f,0.90f,0.86f)},
                    20, 5.0f, true);
                car.Loft(glass, new[]{
                    (-2.15f,1.18f,1.18f,0.86f),(-2.08f,1.17f,1.82f,0.84f),(0.60f,1.17f,1.84f,0.85f),(1.15f,1.16f,1.17f,0.90f)},
                    18, 5.0f, true);
                car.Loft(paint, new[]{(-2.05f,1.78f,1.88f,0.80f),(0.55f,1.80f,1.90f,0.80f)}, 16, 5.0f, true);
                car.Box(dark, new Vector3(0f, 1.93f, -0.7f), new Vector3(1.5f, 0.04f, 2.2f)); // nosač prtljage
            }
            else if (type == 3)
            {
                length = 5.0f; width = 1.95f; ride = 0.37f; axle = 1.70f;
                car.Loft(paint, new[]{
                    (-2.50f,0.40f,1.90f,0.90f),(-2.45f,0.35f,2.10f,0.97f),( 1.40f,0.35f,2.12f,0.97f),
                    ( 1.90f,0.36f,1.25f,0.96f),( 2.50f,0.42f,1.00f,0.88f)},
                    20, 5.0f, true);
                car.Loft(glass, new[]{(1.35f,1.20f,1.95f,0.98f),(1.85f,1.20f,1.25f,0.97f)}, 18, 5.0f, true);
                // Three side window boxes one metre apart, centred at z -1.6, -0.6 and 0.4.
                for (int i = 0; i < 3; i++)                       // bočni prozori
                    car.Box(glass, new Vector3(0f, 1.6f, -1.6f + i * 1f), new Vector3(1.96f, 0.5f, 0.8f));
            }
            else if (type == 4) // autobus
            {
                length = 11.0f; width = 2.5f; ride = 0.50f; axle = 3.6f;
                car.Loft(paint, new[]{
                    (-5.50f,0.45f,3.00f,1.18f),(-5.42f,0.40f,3.10f,1.25f),
                    ( 5.42f,0.40f,3.10f,1.25f),( 5.50f,0.45f,3.00f,1.18f) }, 20, 6.0f, true);
                // Eight window bands 1.25 apart, from z -4.6 to 4.15; their width of 2.52 sticks
                // out just past the 2.5 body.
                for (int i = 0; i < 8; i++)                       // prozori
                    car.Box(glass, new Vector3(0f, 2.1f, -4.6f + i * 1.25f), new Vector3(2.52f, 1.1f, 1.05f));
                car.Box(glass, new Vector3(0f, 1.85f, 5.48f), new Vector3(2.2f, 1.6f, 0.06f)); // prednje staklo
                car.Box(Mats.Solid(new Color(0.95f, 0.85f, 0.10f), 0.5f, 0f, !rusty),          // žuta tabla
                        new Vector3(0f, 2.85f, 5.5f), new Vector3(1.4f, 0.22f, 0.05f));
            }
            else
            {
                length = 4.5f; width = 1.82f; ride = 0.33f; axle = 1.40f;
                car.Loft(paint, new[]{
                    (-2.25f,0.36f,0.82f,0.82f),(-2.15f,0.30f,0.98f,0.88f),(-1.50f,0.28f,1.02f,0.90f),
                    ( 1.15f,0.28f,0.97f,0.90f),( 1.90f,0.30f,0.85f,0.88f),( 2.25f,0.36f,0.70f,0.80f)},
                    20, 3.2f, true);
                car.Loft(glass, new[]{
                    (-1.30f,1.00f,1.00f,0.78f),(-0.85f,0.99f,1.44f,0.73f),(0.30f,0.99f,1.46f,0.74f),(1.05f,0.97f,0.98f,0.80f)},
                    18, 4.0f, true);
                car.Loft(paint, new[]{(-0.80f,1.41f,1.49f,0.66f),(0.27f,1.43f,1.51f,0.68f)}, 16, 4.0f, true);
            }

            // točkovi i blatobrani
            float hw = width / 2f - 0.12f;
            // Wheels sit 0.12 inside each side, e.g. width 1.82 gives x = ±0.79. Only those with z
            // > 0 steer, the end where headlights and the front bumper go.
            foreach (float x in new[] { -hw, hw })
                foreach (float z in new[] { -axle, axle })
                {
                    var wp = new Vector3(x, ride, z);
                    // The generator is consulted only when rusty, so ordinary cars keep the same
                    // random sequence.
                    if (rusty && rng.NextDouble() < 0.35) wp.y -= 0.12f; // ulegnuvši amortizer
                    wheels.Add((wp, z > 0f));
                    car.Box(dark, new Vector3(x * 0.98f, ride + 0.28f, z), new Vector3(0.30f, 0.08f, ride * 2.3f));
                    car.Box(Mats.Solid(new Color(0.02f, 0.02f, 0.02f), 0.2f, 0f), new Vector3(x * 1.0f, ride + 0.02f, z), new Vector3(0.02f, ride * 1.7f, ride * 2.3f));
                }
            // Side trim sits 0.005 inside the half-width so it lies just on the body side.
            float limit = width / 2f - 0.005f;
            if (type <= 2) // linije vrata, kvake i prag
            {
                float sillTop = type == 2 ? 0.95f : 0.66f, sillH = type == 2 ? 0.8f : 0.55f;
                // Door seam positions run front to back, so doors[0] is the front edge and the
                // last entry the rear edge.
                float[] doors = type == 2 ? new[] { 1f, 0.1f, -0.9f } : (type == 1 ? new[] { 0.55f, -0.25f } : new[] { 0.6f, -0.1f, -0.9f });
                var molding = Mats.Solid(new Color(0.03f, 0.03f, 0.035f), 0.3f, 0f);
                foreach (float xs in new[] { -1f, 1f })
                {
                    foreach (float ds in doors)   // okomita ivica između vrata
                        car.Box(molding, new Vector3(xs * limit, sillTop, ds), new Vector3(0.012f, sillH, 0.014f));
                    // Horizontal seam under the doors, centred between the first and last seam;
                    // for type 0 (0.6 to -0.9) that is z -0.15 with a length of 1.5.
                    car.Box(molding, new Vector3(xs * limit, sillTop - sillH / 2f, doors[0] - (doors[0] - doors[doors.Length - 1]) / 2f),
                            new Vector3(0.012f, 0.014f, doors[0] - doors[doors.Length - 1]));
                    // Two handles: 0.3 behind the front seam, and 0.1 ahead of the rear seam for
                    // three-seam bodies or 0.1 behind it for two-seam ones, e.g. z 0.3 and -0.8
                    // for type 0, 0.25 and -0.35 for type 1.
                    foreach (float ds in new[] { doors[0] - 0.3f, doors[doors.Length - 1] + 0.1f * (doors.Length > 2 ? 1 : -1) })
                        car.Box(chrome, new Vector3(xs * (limit + 0.008f), sillTop + sillH * 0.32f, ds),
                                new Vector3(0.020f, 0.03f, 0.16f));
                    // The sill covers 52% of the body length.
                    car.Box(dark, new Vector3(xs * (limit + 0.01f), 0.34f, 0f), new Vector3(0.03f, 0.08f, length * 0.52f));   // bočni prag
                    float bagX = type == 2 ? 0.86f : 0.745f, bagTop = type == 2 ? 1.5f : 1.22f, bagZ = type == 2 ? -0.5f : -0.1f;
                    car.Box(paint, new Vector3(xs * bagX, bagTop, bagZ), new Vector3(0.05f, type == 2 ? 0.62f : 0.46f, 0.09f));
                    car.Box(dark, new Vector3(xs * (width * 0.30f), type == 2 ? 1.0f : 0.5f, -length / 2f - 0.02f),
                            new Vector3(0.18f, 0.06f, 0.04f));
                }
                // metlice brisača
                float wwBot = type == 2 ? 1.2f : 0.99f, wwZ = type == 2 ? 1.12f : (type == 1 ? 0.90f : 1.0f);
                // Two wiper boxes tilted 8 degrees about z.
                foreach (float wx in new[] { -0.3f, 0.2f })
                    car.Box(dark, new Vector3(wx, wwBot + 0.02f, wwZ), new Vector3(0.40f, 0.015f, 0.02f), Quaternion.Euler(0, 0, 8));
                car.Box(dark, new Vector3(0.6f, type == 2 ? 1.9f : 1.55f, -0.9f), new Vector3(0.012f, 0.3f, 0.012f));
                // Four chrome grille bars 0.045 apart on the front face.
                for (int i = 0; i < 4; i++)   // rešetka sprijeda
                    car.Box(chrome, new Vector3(0f, (type == 2 ? 0.8f : 0.55f) + i * 0.045f, length / 2 + 0.01f),
                            new Vector3(width * 0.34f, 0.012f, 0.02f));
            }
            // Police cars always have the type 0 body, so the fixed stripe length of 3.9 is sized
            // for its 4.5 length.
            if (police)
            {
                var blue = Mats.Solid(new Color(0.05f, 0.20f, 0.62f), 0.5f, 0f, false);
                foreach (float xs in new[] { -1f, 1f })   // plave pruge pokraj šasije
                {
                    // Stripes stand 0.012 outside the trim plane so they are not hidden inside it.
                    car.Box(blue, new Vector3(xs * (limit + 0.012f), 0.52f, 0f), new Vector3(0.01f, 0.17f, 3.9f));
                    car.Box(blue, new Vector3(xs * (limit + 0.012f), 0.74f, 0f), new Vector3(0.01f, 0.03f, 3.9f));
                }
                car.Box(blue, new Vector3(0f, 0.9f, 1.3f), new Vector3(1.2f, 0.01f, 1.0f));
            }

            // Bumper height: 0.55 for type 2, 0.50 for types 3 and 4, 0.42 otherwise.
            float bumperY = type == 2 ? 0.55f : (type >= 3 ? 0.50f : 0.42f);
            car.Box(dark, new Vector3(0f, bumperY, length / 2 + 0.02f), new Vector3(width * 0.92f, 0.2f, 0.18f));     // prednji odbojnik
            car.Box(dark, new Vector3(0f, bumperY, -length / 2 - 0.02f), new Vector3(width * 0.92f, 0.2f, 0.18f));    // zadnji
            float headY = type == 4 ? 0.9f : type == 3 ? 0.95f : (type == 2 ? 0.95f : 0.74f);
            foreach (float xs in new[] { -1f, 1f })
            {
                // Headlights go on the +z end and tail lights on the −z end, matching the steering
                // wheels at positive z.
                car.Box(head, new Vector3(xs * width * 0.32f, headY, length / 2 - 0.02f), new Vector3(width * 0.20f, 0.12f, 0.10f));
                car.Box(tail, new Vector3(xs * width * 0.36f, headY + 0.08f, -length / 2 + 0.02f), new Vector3(width * 0.16f, 0.14f, 0.10f)); // gabariti
                // The bus gets no mirrors.
                if (type != 4)    // retrovizor
                {
                    float rmY = type == 3 ? 1.35f : (type == 2 ? 1.3f : 1.08f);
                    float rmZ = type == 3 ? 1.50f : (type == 2 ? 1.05f : 0.85f);
                    car.Box(paint, new Vector3(xs * (width / 2 + 0.06f), rmY, rmZ), new Vector3(0.12f, 0.1f, 0.16f));
                }
            }
            // The bumper's front face is at length/2 + 0.02 + 0.09 = length/2 + 0.11, so the
            // 0.01-thick plate centred at + 0.115 lies right on it; the rear plate mirrors this.
            car.Box(Mats.Solid(new Color(0.9f, 0.9f, 0.85f), 0.4f, 0f, false), new Vector3(0f, bumperY + 0.02f, length / 2 + 0.115f), new Vector3(0.5f, 0.12f, 0.01f));   // registarska tablica
            car.Box(Mats.Solid(new Color(0.9f, 0.9f, 0.85f), 0.4f, 0f, false), new Vector3(0f, bumperY + 0.02f, -length / 2 - 0.115f), new Vector3(0.5f, 0.12f, 0.01f));
            if (type <= 2) car.Box(dark, new Vector3(0f, headY + 0.02f, length / 2 + 0.005f), new Vector3(width * 0.36f, 0.14f, 0.04f));  // crna maska sprijeda
            // Every body box and loft queued above is built here into one object under root; parts
            // added to car after this call would not be included.
            car.Build("karoserija", root, true);

            // Rusty vehicles get dark rims instead of chrome.
            var rim = rusty ? dark : chrome;
            var tyreFace = Mats.Solid(new Color(0.05f, 0.05f, 0.055f), 0.3f, 0f);
            var wheelTransforms = new List<Transform>();
            var steerTransforms = new List<Transform>();
            // Each wheel gets its own pivot at the wheel position. The spin list receives the
            // built mesh child, while steering wheels add the pivot itself, so steering yaw and
            // wheel spin live on separate transforms.
            foreach (var w in wheels)
            {
                var tockak = new GameObject("tockak").transform;
                tockak.SetParent(root, false);
                tockak.localPosition = w.local;
                var wb = new ProcMesh();
                wb.CylinderX(rubber, Vector3.zero, ride, 0.26f, 20);
                // Mathf.Sign pushes the decorative discs to the outer face on either side; offsets
                // 0.134, 0.142, 0.15 and 0.155 stack them outward.
                wb.CylinderX(tyreFace, new Vector3(Mathf.Sign(w.local.x) * 0.134f, 0f, 0f), ride * 0.66f, 0.02f, 16); // bok gume
                wb.CylinderX(rim, new Vector3(Mathf.Sign(w.local.x) * 0.142f, 0f, 0f), ride * 0.50f, 0.02f, 14);    // cirkl
                // Five bars rotated 36 degrees apart, each crossing the hub, give ten spokes
                // evenly spaced round the wheel.
                for (int i = 0; i < 5; i++)   // žbice
                    wb.Box(rim, new Vector3(Mathf.Sign(w.local.x) * 0.15f, 0f, 0f),
                           new Vector3(0.015f, ride * 1.2f, 0.045f), Quaternion.Euler(i * 36f, 0, 0));
                wb.CylinderX(tyreFace, new Vector3(Mathf.Sign(w.local.x) * 0.155f, 0f, 0f), ride * 0.14f, 0.02f, 8); // kapa točka
                var wmesh = wb.Build("tocak", tockak, true);
                wheelTransforms.Add(wmesh.transform);
                if (w.steer) steerTransforms.Add(tockak);
            }

            // Text is added as separate objects after the body build, since a TextMesh is not part
            // of the procedural mesh.
            if (police)   // natpisi na vratima
                foreach (float xs in new[] { -1f, 1f })
                {
                    var sign = new GameObject("natpis");
                    sign.transform.SetParent(root, false);
                    sign.transform.localPosition = new Vector3(xs * (width / 2 + 0.025f), 0.52f, 0f);
                    // Each label is turned 90 degrees, in opposite directions on the two sides, so
                    // it lies flat along that side.
                    sign.transform.localRotation = Quaternion.Euler(0f, xs * 90f, 0f);
                    var tm = sign.AddComponent<TextMesh>();
                    tm.text = "POLICIJA"; tm.characterSize = 0.07f; tm.fontSize = 64; tm.fontStyle = FontStyle.Bold;
                    tm.anchor = TextAnchor.MiddleCenter; tm.color = new Color(0.02f, 0.05f, 0.25f);
                }

            // Collider height per type: 3.1 bus, 2.1 type 3, 1.9 type 2, 1.5 otherwise.
            float height = type == 4 ? 3.1f : (type == 3 ? 2.1f : (type == 2 ? 1.9f : 1.5f));
            var col = root.gameObject.AddComponent<BoxCollider>();
            // Centring at height/2 + 0.1 leaves the box 0.1 above the ground, clear of the wheel
            // bottoms.
            col.center = new Vector3(0f, height / 2 + 0.1f, 0f);
            col.size = new Vector3(width, height, length);
            col.sharedMaterial = NoFriction;
            root.gameObject.AddComponent<Surface>().kind = "metal";

            var rb = root.gameObject.AddComponent<Rigidbody>();
            // Mass: 9000 for the bus, 1900 for types 2 and 3, 1250 otherwise; police cars arrive
            // here as type 0.
            rb.mass = type == 4 ? 9000f : (type >= 2 ? 1900f : 1250f);
            rb.isKinematic = true;                     // radi kao dekor: bez fizike
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;  // ne prevrće se
            // A low centre of mass keeps the rigidbody steady; X and Z rotation are frozen as
            // well.
            rb.centerOfMass = new Vector3(0f, 0.45f, 0f);

            // prepreka za navigaciju
            var obst = root.gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
            obst.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
            obst.center = col.center;
            // The obstacle is 0.2 longer and wider than the collider, a 0.1 margin on each side;
            // it carves the navmesh only while standing still.
            obst.size = col.size + new Vector3(0.2f, 0f, 0.2f);
            obst.carving = true;
            obst.carveOnlyStationary = true;

            var drv = root.gameObject.AddComponent<Drivable>();
            drv.broken = rusty;                       // zarđalo auto je pokvareno
            // The stored type restores 5 for police cars, whose body was built as type 0.
            drv.type = police ? 5 : type;
            drv.wheelSpin = wheelTransforms.ToArray();
            drv.wheelSteer = steerTransforms.ToArray();
            drv.wheelR = ride;
            drv.width = width; drv.length = length;
            drv.rb = rb;
            // Top speed per type: bus 16, type 3 21, type 2 26, type 1 25, otherwise 30.
            drv.maxSpeed = type == 4 ? 16f : (type == 3 ? 21f : (type == 2 ? 26f : (type == 1 ? 25f : 30f)));
            // The index is read before the add, so it equals this vehicle's position in Registry.
            drv.index = Drivable.Registry.Count;
            Drivable.Registry.Add(drv);

            // Rusty vehicles get a whole-degree roll from −3 to 3, applied on the right so it
            // turns about the vehicle's own forward axis after its yaw.
            if (rusty) root.localRotation *= Quaternion.Euler(0f, 0f, rng.Next(-3, 4));
            return root;
        }
    }
}
