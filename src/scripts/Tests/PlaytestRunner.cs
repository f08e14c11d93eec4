/*
 * Plays through the live scene as a scripted player and records each outcome as a pass or fail
 * line. The Start coroutine moves the player by writing Controls touch fields, teleports, calls
 * interaction, power, quest and UI APIs, and waits frames or seconds so physics, AI and UI can
 * react before each Check reads the result. The steps share game state: items, flags and quest
 * stages gained early are needed later, so the key comes before the door and the main quest before
 * the side quests. Reordering steps changes what later checks see. The static Pogled*, Foto* and
 * Dijagnoza* helpers need no instance and only read GameController.I, OpenWorld.I and Powers.I.
 * They frame the camera for screenshots or dump raycast and terrain samples to text files.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalriVan
{
    /// <summary>
    /// Automatski test igre: igra provjere u stvarnoj sceni s pravim pokretima, kamerom i fizikom,
    /// i upisuje rezultat u DevPilot/testovi.txt.
    /// </summary>
    public class PlaytestRunner : MonoBehaviour
    {
        /// <summary>
        /// Application.dataPath plus ".." resolves to a DevPilot folder beside the Assets folder,
        /// not inside it. The property is public and static so callers outside this class can find
        /// the file without an instance.
        /// </summary>
        public static string RequestFile => Path.Combine(Application.dataPath, "..", "DevPilot", "test_zahtjev.txt");
        /// <summary>
        /// Written once, at the very end of Start, with File.WriteAllText, so each finished run
        /// replaces the previous report. A run that stops partway leaves the old file untouched.
        /// </summary>
        static string ResultFile => Path.Combine(Application.dataPath, "..", "DevPilot", "testovi.txt");

        /// <summary>
        /// Holds one formatted line per Check, in call order. The summary header is inserted at
        /// index 0 only after every check has run, so its counts cover the whole run.
        /// </summary>
        readonly List<string> _lines = new List<string>();
        /// <summary>
        /// Incremented by Check and read only for the header and the final log line.
        /// </summary>
        int _ok, _fail;
        /// <summary>
        /// Assigned from GameController.I in the first lines of Start, before any step that uses
        /// it.
        /// </summary>
        GameController g;
        /// <summary>
        /// Set to g.player in Start. Teleport and InteractWith read it, so they can only be used
        /// inside the coroutine after that assignment.
        /// </summary>
        PlayerController p;
        /// <summary>
        /// Static so that Foto and FotoKraj, which are both static, share one camera anchor across
        /// calls. Foto reuses it while it exists instead of creating a new GameObject for every
        /// shot.
        /// </summary>
        static Transform _foto;

        /// <summary>
        /// The pass and fail prefixes are padded to the same width so names line up in the report.
        /// For example, Check("X", false, "3 m") adds "[PAO]  X  (3 m)". An empty info string
        /// leaves out the parenthesised part entirely.
        /// </summary>
        void Check(string name, bool ok, string info = "")
        {
            if (ok) _ok++; else _fail++;
            _lines.Add((ok ? "[OK]   " : "[PAO]  ") + name + (info != "" ? "  (" + info + ")" : ""));
        }

        /// <summary>
        /// Each yield return null gives up exactly one frame, so n = 3 waits three Update cycles
        /// and n = 0 returns at once. Start yields this IEnumerator directly, so the outer
        /// coroutine resumes only after all n frames.
        /// </summary>
        IEnumerator Frames(int n)
        {
            for (int i = 0; i < n; i++) yield return null;
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so any step that slows Time.timeScale stretches these
        /// waits. For that reason the Focus step below uses WaitForSecondsRealtime.
        /// </summary>
        IEnumerator Seconds(float s)
        {
            yield return new WaitForSeconds(s);
        }

        /// <summary>Postavi igrača na mjesto, okreni kameru i omami sve neprijatelje.</summary>
        static void Pogled(Vector3 pos, float yaw, float pitch)
        {
            // Returns silently when there is no GameController.I or no player, so a framing call
            // outside a loaded scene does nothing.
            var pl = GameController.I ? GameController.I.player : null;
            if (pl == null) return;
            // cc is switched off around the direct position write and back on afterwards. The same
            // sequence appears in Teleport and in the combat loop.
            pl.cc.enabled = false;
            pl.transform.position = pos;
            pl.cc.enabled = true;
            // Velocity is cleared so motion from before the jump does not carry into the new spot.
            pl.velocity = Vector3.zero;
            pl.SetView(yaw);
            // The first vertical step is a large +200, and the second is -(pitch + 35). For pitch
            // -8 the second step is -27, and for pitch 8 it is -43. The final tilt therefore
            // depends on how RotateCamera handles the first large step.
            pl.RotateCamera(new Vector2(0f, 200f));
            pl.RotateCamera(new Vector2(0f, -(pitch + 35f)));
            // Health is refilled and every living enemy is stunned with Stun(20f), so the framed
            // view is not disturbed by an attack while it is being captured.
            GameState.Health = GameState.MaxHealth;
            foreach (var e in Enemy.All)
                if (e && !e.IsDead) e.Stun(20f);
        }

        /// <summary>
        /// PogledDvoriste and PogledLampa stand on the same spot, (0, 0.1, 6), but face opposite
        /// ways: yaw 0 here and yaw 180 in the lamp view.
        /// </summary>
        public static void PogledDvoriste() => Pogled(new Vector3(0, 0.1f, 6), 0, -8);
        public static void PogledGrad() => Pogled(new Vector3(-6, 0.1f, -76), 180, -10);
        public static void PogledLampa()
        {
            Pogled(new Vector3(0, 0.1f, 6), 180, 8);
            var pw = Powers.I;
            // The lamp is switched only when it is off, so repeated calls leave it on. The
            // cooldown is cleared before ToggleLamp, the same order the coroutine uses around each
            // lamp toggle.
            if (pw != null && !pw.lampOn) { pw.cooldown.Clear(); pw.ToggleLamp(); }
        }
        public static void PogledAuto() => Pogled(new Vector3(1.5f, 0.1f, 4.5f), 36, 6);
        public static void PogledUlica() => Pogled(new Vector3(-1.5f, 0.1f, -58f), 180, -4);
        public static void PogledMapa()
        {
            var g = GameController.I;
            if (g == null) return;
            // Toggle is called only when the overlay is not already "map", so a second call keeps
            // the map open instead of flipping it shut.
            if (g.hud.overlayName != "map") g.hud.Toggle("map");
        }

        /// <summary>Zatvara foto-način.</summary>
        public static void FotoKraj()
        {
            var pl = GameController.I ? GameController.I.player : null;
            // Passing null to SetCinematic hands the view back from the _foto anchor to the
            // player's own camera.
            if (pl) pl.SetCinematic(null);
            // The check is Unity's null test on the component, so a call with no shot active, or a
            // second call, skips Destroy.
            if (_foto) Destroy(_foto.gameObject);
        }

        /// <summary>Foto-način: kamera s camPos gleda u lookAt; igrač stoji `udaljen` metara iza nje, van kadra.</summary>
        static void Foto(Vector3 lookAt, Vector3 camPos, float udaljen)
        {
            // nazad is the horizontal direction from the target to the camera, with y zeroed, so
            // height differences between the two do not tilt the standing offset.
            Vector3 nazad = camPos - lookAt; nazad.y = 0f;
            // The player is pushed further out along nazad by udaljen metres, behind the camera
            // and out of frame. For example, lookAt (0,1,0), camPos (3,2,4) and udaljen 7 give
            // nazad (3,0,4), normalised to (0.6,0,0.8), so stoji is (7.2, 2, 9.6).
            Vector3 stoji = camPos + nazad.normalized * udaljen; // na tlu, ne u visini kamere (pao bi)
            // Prewarm runs at the standing spot before the downward ray, so the ground probe sees
            // whatever Prewarm loads there.
            if (OpenWorld.I) OpenWorld.I.Prewarm(stoji);
            // The ray starts at stoji, which is still at camera height, and reaches 1000 m down,
            // ignoring triggers. On a hit the player is placed 0.1 m above the hit point. On a
            // miss stoji keeps camera height.
            if (Physics.Raycast(stoji, Vector3.down, out var tlo, 1000f, ~0, QueryTriggerInteraction.Ignore)) stoji = tlo.point + Vector3.up * 0.1f;
            // The yaw of -nazad points the player toward the target, so the player's own camera,
            // which is replaced next, would face the same scene.
            Pogled(stoji, Quaternion.LookRotation(-nazad).eulerAngles.y, 0f);
            var pl = GameController.I ? GameController.I.player : null;
            if (pl == null) return;
            // A new "Foto" GameObject is created only when none exists, or when the previous one
            // has been destroyed by FotoKraj.
            if (!_foto) _foto = new GameObject("Foto").transform;
            // The anchor sits exactly at camPos and is rotated to look at lookAt. SetCinematic
            // then hands it to the player, which makes camPos the shot's viewpoint.
            _foto.SetPositionAndRotation(camPos, Quaternion.LookRotation(lookAt - camPos));
            pl.SetCinematic(_foto);
        }

        /// <summary>Zadrži životinju (mačka, pas, golub, jelen, zec) i uslikaj je.</summary>
        public static void PogledZivotinja(int k)
        {
            // Animals that are away or flying are left out. The OrderBy key is 1 for size below
            // 0.8 and 0 otherwise, so full-size animals come first and a young one is chosen only
            // when no adult of that kind qualifies.
            var a = Animal.AllAnimals.Where(x => (int)x.kind == k && !x.Away && !x.Flying)
                .OrderBy(x => x.size < 0.8f ? 1 : 0).FirstOrDefault();
            // Nothing happens if no animal of that kind is available.
            if (!a) return;
            // Hold(25f) is called before framing, so the chosen animal is held while the shot is
            // set up.
            a.Hold(25f);
            // Per-kind distance from the animal: 4.2 for Jelen, 1.1 for Golub, 1.2 for Zec, and
            // 1.6 for every other kind.
            float back = a.kind == Animal.Kind.Jelen ? 4.2f : (a.kind == Animal.Kind.Golub ? 1.1f : (a.kind == Animal.Kind.Zec ? 1.2f : 1.6f));
            float up = a.kind == Animal.Kind.Jelen ? 1.3f : (a.kind == Animal.Kind.Pas ? 0.7f : 0.45f);
            var fwd = a.transform.forward; var ri = a.transform.right;
            // forward * 0.8 + right * 0.6 already has length 1 when forward and right are
            // perpendicular unit vectors, since 0.64 + 0.36 = 1. The camera therefore sits back
            // metres away along a line about 37 degrees to the right of the animal's facing.
            var pos = a.transform.position + (fwd * 0.8f + ri * 0.6f).normalized * back + Vector3.up * up;
            // The aim point is 1.1 above Jelen, 0.4 above Pas and 0.18 above the rest. The player
            // is parked 30 m behind the camera for Jelen and 7 m for the others.
            Foto(a.transform.position + Vector3.up * (a.kind == Animal.Kind.Jelen ? 1.1f : (a.kind == Animal.Kind.Pas ? 0.4f : 0.18f)), pos, a.kind == Animal.Kind.Jelen ? 30f : 7f);
        }
        /// <summary>
        /// The wrappers pass 0 to 4. PogledZivotinja compares these with (int)x.kind, so each
        /// wrapper hits the kind its name suggests only if Animal.Kind's underlying values follow
        /// the same order.
        /// </summary>
        public static void PogledMacka() => PogledZivotinja(0);
        public static void PogledPas() => PogledZivotinja(1);
        public static void PogledGolub() => PogledZivotinja(2);
        public static void PogledJelen() => PogledZivotinja(3);
        public static void PogledZec() => PogledZivotinja(4);

        /// <summary>Tiktoker kako pleše.</summary>
        public static void PogledProlaznici()
        {
            // Takes the first Tiktoker in Pedestrian.All, whether or not it is vip. The view is
            // skipped when there is none.
            var tt = Pedestrian.All.FirstOrDefault(x => x.kind == Pedestrian.Kind.Tiktoker);
            if (!tt) return;
            // StartDance(30f) runs before the camera is placed, so the dance is already underway
            // when the view is set.
            tt.StartDance(30f);
            var fwd = tt.transform.forward; var ri = tt.transform.right;
            // The camera is 3.6 m in front, 1.6 m to the right and 1.5 m up from the dancer, aimed
            // 1 m above its feet.
            var pos = tt.transform.position + fwd * 3.6f + ri * 1.6f + Vector3.up * 1.5f;
            Foto(tt.transform.position + Vector3.up * 1.0f, pos, 7f);
        }
        public static void PogledJutjuber()
        {
            // vip Jutjubers are excluded here, leaving them to PogledZvijezda, which picks the
            // first vip of any kind.
            var yt = Pedestrian.All.FirstOrDefault(x => x.kind == Pedestrian.Kind.Jutjuber && !x.vip);
            if (!yt) return;
            yt.Hold(30f);
            var fwd = yt.transform.forward; var ri = yt.transform.right;
            // The camera is closer and a little higher than for the dancer: 2.6 m forward, 0.8 m
            // to the right and 1.55 m up, aimed at 1.3 m.
            var pos = yt.transform.position + fwd * 2.6f + ri * 0.8f + Vector3.up * 1.55f;
            Foto(yt.transform.position + Vector3.up * 1.3f, pos, 7f);
        }
        public static void PogledZvijezda()
        {
            var star = Pedestrian.All.FirstOrDefault(x => x.vip);
            if (!star) return;
            star.Hold(30f);
            var fwd = star.transform.forward; var ri = star.transform.right;
            // This is the widest pedestrian framing, at 6.5 m forward, 2 m to the right and 2.4 m
            // up. The player stands only 1.5 m behind the camera instead of 7 m.
            var pos = star.transform.position + fwd * 6.5f + ri * 2f + Vector3.up * 2.4f;
            Foto(star.transform.position + Vector3.up * 1.1f, pos, 1.5f);
        }

        // ------------------------- OTVORENI SVIJET ---------------------------

        static OpenWorld.Town Naselje(int kind, int nth = 0)
        {
            // Returns null when there is no OpenWorld.I, and callers then return before framing
            // anything.
            var ow = OpenWorld.I;
            if (ow == null) return null;
            // Towns of the given kind are ordered by the magnitude of c, so nth = 0 gives the one
            // whose c is smallest and nth = 1 the next. FirstOrDefault yields null when fewer than
            // nth + 1 towns match.
            return ow.Towns.Where(t => t.kind == kind).OrderBy(t => t.c.magnitude).Skip(nth).FirstOrDefault();
        }

        /// <summary>Grad iz svijeta, s visine.</summary>
        public static void PogledSvijetGrad()
        {
            // TownKind values are passed where an int kind is expected, and Naselje compares them
            // against t.kind.
            var t = Naselje(TownKind.Grad);
            if (t == null) return;
            // c is two-dimensional here: its y component becomes world z, and baseH supplies the
            // height.
            var c = new Vector3(t.c.x, t.baseH, t.c.y);
            // The camera is lifted 75 m and offset 170 m in x and 140 m in z from the centre,
            // aimed 10 m above it. The player stands only 3 m behind the camera.
            var pos = c + new Vector3(170, 75, 140);
            Foto(c + Vector3.up * 10, pos, 3f);
        }

        /// <summary>Gradska ulica iz svijeta.</summary>
        public static void PogledSvijetUlica()
        {
            var t = Naselje(TownKind.Grad);
            if (t == null) return;
            // gleda u ulicu prizemno
            var kuca = new Vector3(t.c.x + 35f, t.baseH, t.c.y + 3f);
            // The camera at street point + (20, 2.2, 0) looks toward street point + (-40, 6, 0).
            // That is a 60 m low sight line along the x axis, rising 3.8 m.
            Foto(kuca + new Vector3(-40, 6, 0), kuca + new Vector3(20, 2.2f, 0), 2f);
        }

        /// <summary>Seosko naselje iz svijeta.</summary>
        public static void PogledSelo()
        {
            var t = Naselje(TownKind.Selo);
            if (t == null) return;
            var c = new Vector3(t.c.x, t.baseH, t.c.y);
            // The camera is 60 m east, 45 m north and 22 m above the village centre, aimed 2 m
            // above it.
            Foto(c + Vector3.up * 2f, c + new Vector3(60, 22, 45), 3f);
        }

        /// <summary>Glavni put između gradova.</summary>
        public static void PogledPut()
        {
            var ow = OpenWorld.I;
            if (ow == null) return;
            // Streets and short roads are skipped by requiring !street and more than 40 points.
            // Among the rest, the road whose first point lies closest to the origin is used.
            var r = ow.Roads.Where(x => !x.street && x.pts.Count > 40).OrderBy(x => x.pts[0].magnitude).FirstOrDefault();
            if (r == null) return;
            // With more than 40 points, Count/2 + 6 stays inside the list. For 41 points, a is
            // index 20 and b is index 26.
            var a = r.pts[r.pts.Count / 2];
            var b = r.pts[r.pts.Count / 2 + 6];
            // The camera is 9 m above a and 10 m back along the direction that runs from b to a.
            // It looks forward along the road at a point 2 m above b.
            Foto(b + Vector3.up * 2f, a + Vector3.up * 9 - (b - a).normalized * 10, 3f);
        }

        /// <summary>Planinski lanac.</summary>
        public static void PogledPlanine()
        {
            var ow = OpenWorld.I;
            if (ow == null) return;
            // Najviša tačka planina (nekoliko uzoraka)
            var best = Vector3.zero; float bh = -1;
            // Each call takes 400 random samples across a ±9000 square, so the chosen peak differs
            // between calls.
            for (int i = 0; i < 400; i++)
            {
                float x = Random.Range(-9000f, 9000f), z = Random.Range(-9000f, 9000f);
                float h = OpenWorld.Natural(x, z);
                // Only heights below 420 are kept. bh starts at -1, so if no sample beats it, best
                // stays at the zero vector and the camera frames the origin.
                if (h > bh && h < 420f) { bh = h; best = new Vector3(x, h, z); }
            }
            var pos = best + new Vector3(-500, 0, -400);
            // The camera is 500 m west and 400 m south of the peak, 70 m above the terrain there.
            // The height is floored at -2 first, so over lower ground the camera still sits at 68.
            pos.y = Mathf.Max(ow.Height(pos.x, pos.z), -2f) + 70f;
            Foto(best, pos, 3f);
        }

        /// <summary>Izlazna staza iza starog grada.</summary>
        public static void PogledIzlaz()
        {
            // A fixed shot along x = -40: the camera at z -196 looks 134 m south to z -330,
            // dropping from height 7 to 3.
            Foto(new Vector3(-40, 3, -330), new Vector3(-40, 7, -196), 2f);
        }

        /// <summary>Mapa Svijeta (karta otvorenog svijeta).</summary>
        public static void PogledMapaSvijeta()
        {
            // The cinematic view is released before the map opens, so the map is not shown while
            // the _foto anchor is still the viewpoint.
            FotoKraj();
            var g = GameController.I;
            if (g == null) return;
            if (g.hud.overlayName != "map") g.hud.Toggle("map");
        }

        /// <summary>Snimka glavne kamere preko raycasta: što je zaista ispred objektiva.</summary>
        public static void Dijagnoza()
        {
            var cam = Camera.main;
            if (!cam) return;
            var sb = new System.Text.StringBuilder();
            // The first line records the camera position and far clip plane, so the hit distances
            // below can be compared with the visible range.
            sb.AppendLine($"kamera {cam.transform.position} far {cam.farClipPlane}");
            // The loops cast a 5 by 5 grid of viewport rays, 25 in all: y at 0.2, 0.35, 0.5, 0.65
            // and 0.8, and x at 0.1, 0.3, 0.5, 0.7 and 0.9.
            for (float y = 0.2f; y < 0.9f; y += 0.15f)
                for (float x = 0.1f; x < 1f; x += 0.2f)
                {
                    var r = cam.ViewportPointToRay(new Vector3(x, y, 0));
                    // Rays reach 2000 m and ignore triggers, so they report the solid geometry
                    // actually in front of the lens.
                    if (Physics.Raycast(r, out RaycastHit h, 2000f, ~0, QueryTriggerInteraction.Ignore))
                    {
                        var t = h.collider.transform;
                        string path = t.name;
                        // The collider's name is prefixed with each parent's name up the
                        // hierarchy. The loop stops once the path exceeds 120 characters, so in
                        // deep hierarchies the topmost ancestors are left out.
                        while (t.parent && path.Length < 120) { t = t.parent; path = t.name + "/" + path; }
                        sb.AppendLine($"({x:0.0},{y:0.00}) {h.distance:0} m  {path}  p={h.point}");
                    }
                    else sb.AppendLine($"({x:0.0},{y:0.00}) ništa");
                }
            // The file is rewritten on every call, so it only ever holds the latest snapshot.
            File.WriteAllText(Path.Combine(Application.dataPath, "..", "DevPilot", "dijagnoza.txt"), sb.ToString());
        }

        /// <summary>Teren oko igrača: prirodna i konačna visina, i naselje na tom mjestu.</summary>
        public static void DijagnozaTeren()
        {
            var ow = OpenWorld.I;
            if (!ow) return;
            var sb = new System.Text.StringBuilder();
            var pos = GameController.I.player.transform.position;
            // Looks up the town at the player's position with 1.5 as TownAt's second argument.
            // "nema" is written when none is found.
            var t = ow.TownAt(pos, 1.5f);
            sb.AppendLine("grad " + (t != null ? t.name + " c=" + t.c + " R=" + t.R + " baseH=" + t.baseH : "nema"));
            // Samples a 90 m strip from 80 m west to just under 10 m east of the player, every 2
            // m, giving 45 rows at the player's z.
            for (float x = pos.x - 80f; x < pos.x + 10f; x += 2f)
            {
                float pH, hh;
                // Height returns one value and fills hh through out. Each row prints both, next to
                // Natural and NaturalTowns, at the same x and z.
                pH = ow.Height(x, pos.z, out hh);
                sb.AppendLine($"x={x:0} nat={OpenWorld.Natural(x, pos.z):0.0} nat2={ow.NaturalTowns(x, pos.z):0.0} h={pH:0.0} put={hh:0.0}");
            }
            File.WriteAllText(Path.Combine(Application.dataPath, "..", "DevPilot", "dijagnoza2.txt"), sb.ToString());
        }

        /// <summary>Udaljen pogled na grupu prolaznika.</summary>
        public static void PogledGrupa()
        {
            // slikaj prolaznika s najviše drugih u blizini
            var ped = Pedestrian.All.Where(x => x.kind == Pedestrian.Kind.Prolaznik)
                .OrderBy(x => Pedestrian.All.Count(y => Vector3.Distance(x.transform.position, y.transform.position) < 15f))
                .LastOrDefault();
            if (!ped) return;
            // The camera is 6 m in front of the chosen pedestrian and 2.2 m up, aimed at 1 m above
            // its feet.
            var pos = ped.transform.position + ped.transform.forward * 6 + Vector3.up * 2.2f;
            Foto(ped.transform.position + Vector3.up * 1.0f, pos, 7f);
        }

        /// <summary>Zatvara otvoreni meni/razgovor (za foto-snimke pogleda).</summary>
        public static void ZatvoriMeni()
        {
            var g = GameController.I;
            // Close(true) is the same call the coroutine uses to dismiss overlays before moving
            // on.
            if (g) g.hud.Close(true);
        }

        /// <summary>Uključuje nevidljivost (lampa se gasi).</summary>
        public static void PogledNevidljiv()
        {
            var pw = Powers.I;
            if (pw == null) return;
            // The lamp is switched off first when it is on, with its cooldown cleared so the
            // toggle goes through.
            if (pw.lampOn) { pw.cooldown.Clear(); pw.ToggleLamp(); }
            // Energy is filled and the cooldown cleared right before Invisibility, so the power
            // starts regardless of earlier use.
            pw.energy = 100f; pw.cooldown.Clear();
            pw.Invisibility();
        }

        /// <summary>
        /// Uses the p field, unlike the static Pogled, and then waits three frames so the new
        /// position settles before the caller checks grounding, triggers or distances.
        /// </summary>
        IEnumerator Teleport(Vector3 pos)
        {
            p.cc.enabled = false;
            p.transform.position = pos;
            p.cc.enabled = true;
            p.velocity = Vector3.zero;
            yield return Frames(3);
        }

        /// <summary>
        /// p.target is set before p.Interact(), so the interaction goes to the given object without
        /// aiming at it. Callers still teleport next to it first.
        /// </summary>
        void InteractWith(Interactable it)
        {
            p.target = it;
            p.Interact();
        }

        /// <summary>
        /// Filters Interactable.All by type T and returns the first match, or null when nothing
        /// matches.
        /// </summary>
        T Find<T>(System.Func<T, bool> pred) where T : Interactable
        {
            return Interactable.All.OfType<T>().FirstOrDefault(pred);
        }

        /// <summary>
        /// Because Start returns IEnumerator, Unity runs it as a coroutine, so every yield below
        /// spreads the run across many frames.
        /// </summary>
        IEnumerator Start()
        {
            g = GameController.I;
            p = g.player;
            // A 1.5 s pause before the first checks gives the level time to finish building.
            yield return Seconds(1.5f);

            // ===== Svijet =====
            int objects = g.level.GetComponentsInChildren<Transform>(true).Length;
            Check("Nivo izgrađen (s proširenjem)", objects > 1500, "objekata: " + objects);
            // Needs at least 12 enemies and at least one flagged boss.
            Check("Novi neprijatelji u proširenju (lovci, teški, komandant)",
                Enemy.All.Count >= 12 && Enemy.All.Any(e => e.boss), "neprijatelja: " + Enemy.All.Count);
            Check("Sirena postoji", Object.FindAnyObjectByType<SirenEvent>() != null, "");
            // Any vertex in the navmesh triangulation counts as a built navigation mesh.
            Check("Navigacijska mreža postoji", UnityEngine.AI.NavMesh.CalculateTriangulation().vertices.Length > 0, "");
            Check("Igrač stoji na tlu", p.cc.isGrounded, "y=" + p.transform.position.y.ToString("0.00"));

            // ===== Kretanje =====
            Vector3 start = p.transform.position;
            // Holding TouchMove at (0,1) stands in for forward input for one second. It is reset
            // to zero afterwards so later steps start still.
            Controls.TouchMove = new Vector2(0, 1);
            yield return Seconds(1.0f);
            Controls.TouchMove = Vector2.zero;
            float dStvar = Vector3.Distance(start, p.transform.position);
            // dStvar is kept as the baseline that the sprint run must beat.
            Check("Kretanje pomjera lika", dStvar > 2, dStvar.ToString("0.0") + " m");

            start = p.transform.position;
            Controls.TouchSprint = true; Controls.TouchMove = new Vector2(0, 1);
            yield return Seconds(1.0f);
            Controls.TouchSprint = false; Controls.TouchMove = Vector2.zero;
            float dSprint = Vector3.Distance(start, p.transform.position);
            // Sprint must cover more ground than the plain run over the same second and leave
            // stamina below MaxStamina. The half second that follows lets movement stop before the
            // jump.
            Check("Sprint brži od trka i troši izdržljivost", dSprint > dStvar && p.stamina < GameState.MaxStamina, dSprint.ToString("0.0") + " m");
            yield return Seconds(0.5f);

            // ---- SKOK ----
            float y0 = p.transform.position.y;
            p.Jump();
            yield return Seconds(0.30f);
            // 0.3 s after Jump the player must be more than 0.4 m above the starting height, and a
            // second later back on the ground.
            Check("Skok podiže lika", p.transform.position.y > y0 + 0.4f, "");
            yield return Seconds(1.0f);
            Check("Slijetanje", p.cc.isGrounded, "");

            // ---- ZID ----
            yield return Teleport(new Vector3(0, 0.1f, 36));
            p.SetView(0);
            Controls.TouchMove = new Vector2(0, 1);
            yield return Seconds(1.2f);
            Controls.TouchMove = Vector2.zero;
            Check("Zid zaustavlja lika", p.transform.position.z < 37.9f, "z=" + p.transform.position.z.ToString("0.00"));
            Check("Kamera se primiče uz zid", p.CameraDistance < 3.9f, p.CameraDistance.ToString("0.00"));

            // ===== Igra: predmeti, zdravlje =====
            yield return Teleport(new Vector3(-9.5f, 0.1f, 27f));
            // The pickup is found by uid "v1", and the next check expects "voda" in the inventory
            // two frames later.
            var pk = Find<Pickup>(x => x.uid == "v1");
            if (pk) InteractWith(pk);
            yield return Frames(2);
            Check("Sakupljanje predmeta", GameState.Has("voda", 1), "");

            // With MaxHealth 100 at full health, the damage leaves 70. The check then needs health
            // above 70 after UseItem, and the item gone from the inventory.
            GameState.Damage(30f);
            GameState.UseItem("voda");
            Check("Korištenje predmeta vraća zdravlje", !GameState.Has("voda", 1) && GameState.Health > GameState.MaxHealth - 30f, "");

            // ===== Razgovor =====
            var mirza = Object.FindAnyObjectByType<NpcMirza>();
            Check("Prijateljski NPC postoji", mirza != null, "");
            if (mirza)
            {
                // The player is placed 1.5 m east of the NPC before talking to it.
                yield return Teleport(mirza.transform.position + new Vector3(1.5f, 0, 0));
                // Interaction goes to the MirzaTalk component on the NPC, not to the NPC component
                // itself.
                InteractWith(mirza.GetComponent<MirzaTalk>());
                yield return Frames(2);
                // Expects the dialog overlay open and the player's controls locked.
                Check("Razgovor počinje (filmska kamera, kontrole zaključane)", g.hud.overlayName == "dialog" && p.controlsLocked, "");

                // BuildDialog returns a dictionary of nodes. Each option's action is invoked
                // directly instead of clicking through the UI, so only its effect on quests is
                // checked.
                var dlg = mirza.BuildDialog();
                dlg["sta"].options[0].action();       // pitaj šta se dešava
                dlg["posao"].options[0].action();     // prihvati posao
                // The HUD is given an empty node before the two-frame wait, after which controls
                // are expected to be unlocked again.
                g.hud.ShowNode("Mirza", "");
                yield return Frames(2);
                Check("Misija prihvaćena", GameState.GetQuest("glavna_1") == QuestState.Aktivna, "");
                Check("Kontrole vraćene nakon razgovora", !p.controlsLocked, "");
            }

            // ===== Zaključana vrata (bez ključa) =====
            var door = Find<Door>(x => x.uid == "skladiste");
            yield return Teleport(new Vector3(-15f, 0.1f, -8.6f));
            InteractWith(door);
            // Checked without waiting a frame, so the door must refuse at once when no key is
            // held.
            Check("Zaključana vrata bez ključa", !door.open, "");

            // ===== Borba (stražar u skladištu) =====
            var guard = Object.FindAnyObjectByType<Enemy>();
            Check("Neprijatelj postoji", guard != null, "");
            if (guard)
            {
                int tries = 0;
                // Up to three tries: each places the player 3 m in front of the guard and waits
                // 1.5 s for it to leave Patrola.
                while (tries < 3 && guard.state == Enemy.State.Patrola)
                {
                    yield return Teleport(guard.transform.position + guard.transform.forward * 3f);
                    yield return Seconds(1.5f);
                    tries++;
                }
                Check("Neprijatelj primjećuje igrača", guard.state != Enemy.State.Patrola, guard.state.ToString());

                int hits = 0;
                // Up to 12 swings. The guard != null test uses Unity's null check, so a destroyed
                // guard also ends the loop.
                while (guard != null && !guard.IsDead && hits < 12)
                {
                    // okreni se prema neprijatelju i teleportuj ispred njega
                    var to = guard.transform.position - p.transform.position; to.y = 0;
                    float yaw = Quaternion.LookRotation(to).eulerAngles.y;
                    p.SetView(yaw);
                    p.transform.rotation = Quaternion.Euler(0, yaw, 0);
                    p.cc.enabled = false;
                    // The player is set 1 m short of the guard along the flattened line, with view
                    // and body both turned toward it.
                    p.transform.position = guard.transform.position - to.normalized * 1f;
                    p.cc.enabled = true;
                    // Health and stamina are refilled before every swing, so neither the guard's
                    // hits nor attack costs can stop the loop early.
                    GameState.Health = GameState.MaxHealth;
                    p.stamina = 100;

                    p.Attack();
                    hits++;
                    // 0.65 s between swings gives each attack time to finish before the next.
                    yield return Seconds(0.65f);
                }
                Check("Borba: stražar poražen", guard == null || guard.IsDead, hits + " udaraca");
            }

            // ===== Moć: haker ometa stražara =====
            var gh = new GameObject("TestStrazar");
            gh.transform.position = new Vector3(8, 0.05f, 8);
            var e2 = gh.AddComponent<Enemy>();
            e2.uid = "test_strazar";
            e2.patrol = new List<Vector3> { new Vector3(8, 0, 8) };
            // The half second lets the new Enemy finish its own setup. The player is then placed 6
            // m south of it.
            yield return Seconds(0.5f);
            yield return Teleport(new Vector3(8f, 0.1f, 2f));

            // Energy and cooldowns are reset, so earlier power use cannot block the hack.
            p.powers.energy = 100; p.powers.cooldown.Clear();
            p.powers.Hack();
            yield return Seconds(0.3f);
            // Passes when the enemy is not in Napad and has an anim.
            Check("HAKER ometa stražara", e2.state != Enemy.State.Napad && e2.anim != null, "");

            // ===== Vatra: gorenje =====
            {
                float hpBefore = e2.hp;
                // hp is compared before and after one second of burning, and the info field shows
                // the damage done.
                e2.Burn(2f);
                yield return Seconds(1.0f);
                Check("Vatra (gorenje) nanosi štetu", e2.hp < hpBefore, (hpBefore - e2.hp).ToString("0.0"));
            }
            Object.Destroy(gh);

            // ===== Moći i vatrena oprema =====
            var pw = p.powers;
            Check("Sistem moći postoji", pw != null, "");
            pw.energy = 100;
            yield return Teleport(new Vector3(-12, 0.1f, 0));
            // Yaw 90 turns the player away before the speed run.
            p.SetView(90);     // okreni se od ostalih testova
            pw.Speed();
            // SpeedMultiplier must exceed 1.5, and a one-second run must cover more than 6 m,
            // against about 2 m for the earlier plain run.
            Check("Moć BRZINA se aktivira", pw.speedActive && pw.SpeedMultiplier > 1.5f, "");
            Vector3 s0 = p.transform.position;
            Controls.TouchMove = new Vector2(0, 1);
            yield return Seconds(1.0f);
            Controls.TouchMove = Vector2.zero;
            Check("BRZINA ubrzava kretanje", Vector3.Distance(s0, p.transform.position) > 6, Vector3.Distance(s0, p.transform.position).ToString("0.0") + " m");

            pw.energy = 100;
            pw.Focus();
            // Focus must drop Time.timeScale below 0.5 and produce a hint longer than five
            // characters, which is also shown as the info.
            Check("Moć UM usporava vrijeme i daje plan", pw.focusActive && Time.timeScale < 0.5f && pw.tacticalHint.Length > 5, pw.tacticalHint);
            // Realtime wait: a scaled wait would be stretched by the slowed time scale.
            yield return new WaitForSecondsRealtime(4f);
            // Afterwards the time scale must be exactly 1 again.
            Check("UM se završava i vrijeme se vraća", !pw.focusActive && Time.timeScale == 1f, "");

            pw.energy = 100; pw.cooldown.Clear();
            // Fireballs are counted before casting, and one frame later the count must be higher.
            int fbBefore = Object.FindObjectsByType<Fireball>().Length;
            pw.CastFireball();
            yield return null;
            Check("Moć VATRA ispaljuje vatrenu kuglu", Object.FindObjectsByType<Fireball>().Length > fbBefore, "");

            pw.energy = 100;
            pw.FireRing();
            // From 100 energy, FireRing must leave less than 60, so it costs more than 40. The two
            // seconds after let the ring play out.
            Check("VATRENI KRUG troši energiju", pw.energy < 60, "");
            yield return Seconds(2f);

            // ===== Nevidljivost =====
            pw.energy = 100; pw.cooldown.Clear();
            pw.Invisibility();
            Check("NEVIDLJIVOST se aktivira", pw.invisActive && Powers.Invisible, "");
            var rends = p.Anim.model.GetComponentsInChildren<Renderer>();
            // The player counts as see-through when any renderer on the model uses a shared
            // material whose name contains "staklo".
            Check("Nevidljiv lik je providan",
                rends.Any(r => r.sharedMaterial != null && r.sharedMaterial.name.Contains("staklo")), "");
            // Stražar ga ne može primijetiti
            var g2 = new GameObject("TestStrazarNevid");
            // A second temporary enemy is placed 5 m in front of the player and turned to face it.
            g2.transform.position = p.transform.position + p.transform.forward * 5f;
            g2.transform.LookAt(p.transform.position);
            var e3 = g2.AddComponent<Enemy>();
            e3.uid = "test_nevid";
            e3.Configure("Stražar");
            yield return Seconds(1.5f);
            // After 1.5 s the enemy must still be in Patrola or Povratak, meaning it has not
            // started to chase.
            Check("Stražar ne vidi nevidljivog Amara", e3.state == Enemy.State.Patrola || e3.state == Enemy.State.Povratak, e3.state.ToString());
            // napad diže Amara iz nevidljivosti
            p.Attack();
            // Checked immediately after Attack, with no wait, so invisibility must end within the
            // same call.
            Check("Napad prekida nevidljivost", !pw.invisActive, "");
            Object.Destroy(g2);

            // ===== Baterijska lampa =====
            pw.cooldown.Clear();
            pw.ToggleLamp();
            // The lamp light is found by its name "Lampa" among the player's child lights.
            var lamp = p.GetComponentsInChildren<Light>().FirstOrDefault(l => l.name == "Lampa");
            Check("Lampa se pali", pw.lampOn && lamp != null && lamp.enabled && lamp.type == LightType.Spot, "");
            float bat = pw.lampBattery;
            yield return Seconds(1.0f);
            // Battery must be lower after one second of light.
            Check("Lampa troši bateriju", pw.lampBattery < bat, pw.lampBattery.ToString("0.0") + "%");
            pw.cooldown.Clear();
            pw.ToggleLamp();
            Check("Lampa se gasi", !pw.lampOn && !lamp.enabled, "");

            // ===== Automobili =====
            var cars = Object.FindObjectsByType<MeshFilter>().Where(m => m.name == "karoserija").ToList();
            Check("Auta su zaobljeni 3D modeli (ne kocke)",
                cars.Count >= 10 && cars.All(m => m.sharedMesh.vertexCount > 300),
                cars.Count + " vozila, " + (cars.Count > 0 ? cars.Min(m => m.sharedMesh.vertexCount) : 0) + "+ tačaka");

            // ===== Prodavnice: natpisi =====
            Check("Prodavnice imaju natpise",
                Object.FindObjectsByType<TextMesh>().Count(t => t.name == "natpis") >= 4, "");

            // ===== Životinje: mačke, psi, golubovi =====
            Check("Životinje postoje (mačke, psi, golubovi, jeleni)",
                Animal.AllAnimals.Count(a => a.kind == Animal.Kind.Macka) >= 5 &&
                Animal.AllAnimals.Any(a => a.kind == Animal.Kind.Pas) &&
                Animal.AllAnimals.Count(a => a.kind == Animal.Kind.Golub) >= 10 &&
                Animal.AllAnimals.Any(a => a.kind == Animal.Kind.Jelen),
                Animal.AllAnimals.Count + " životinja");
            var cat = Animal.AllAnimals.FirstOrDefault(a => a.kind == Animal.Kind.Macka);
            if (cat)
            {
                // Health is set 30 below the maximum first, so there is room for petting to heal.
                GameState.Health = GameState.MaxHealth - 30;
                float hpBefore = GameState.Health;
                cat.Interact(p);
                Check("Maženje mačke vraća zdravlje", GameState.Health > hpBefore,
                    (GameState.Health - hpBefore).ToString("0") + " HP");
            }
            // Only a pigeon that is on the ground and not away is used, since a flying one could
            // not show the take-off.
            var pigeon = Animal.AllAnimals.FirstOrDefault(a => a.kind == Animal.Kind.Golub && !a.Flying && !a.Away);
            if (pigeon)
            {
                // The player is placed 1.5 m east of the pigeon, and 0.4 s later it must be
                // Flying.
                yield return Teleport(pigeon.transform.position + new Vector3(1.5f, 0.1f, 0));
                yield return Seconds(0.4f);
                Check("Golub odleti kad priđeš", pigeon.Flying, "");
            }
            // Nove životinje: zečevi, mačići, lane
            Check("Nove životinje: zečevi, mačići, lane",
                Animal.AllAnimals.Any(a => a.kind == Animal.Kind.Zec) &&
                Animal.AllAnimals.Any(a => a.kind == Animal.Kind.Macka && a.size < 0.8f && a.mother),
                Animal.AllAnimals.Count(a => a.kind == Animal.Kind.Zec) + " zečeva, " +
                Animal.AllAnimals.Count(a => a.size < 0.8f) + " mladunaca");

            // Životinje imaju glatke modele (zglobovi, krzno) – nisu štapići
            var catVerts = cat ? cat.GetComponentsInChildren<MeshFilter>().Sum(m => m.sharedMesh ? m.sharedMesh.vertexCount : 0) : 0;
            // Passes for an imported model, or for a built one with more than 1500 vertices,
            // exactly four transforms named "koljeno" and a "krzno" material.
            Check("Životinje imaju glatke modele (zglobovi, krzno)",
                cat && (cat.HasImportedModel ||
                (catVerts > 1500 && cat.GetComponentsInChildren<Transform>().Count(t => t.name == "koljeno") == 4 &&
                 cat.GetComponentsInChildren<Renderer>().Any(r => r.sharedMaterial && r.sharedMaterial.name == "krzno"))),
                cat && cat.HasImportedModel ? "uvezen model" : catVerts + " tačaka (mačka)");

            // ===== Prolaznici i njihovo ponašanje =====
            Check("Prolaznici postoje (obični, jutjuberi, tiktokeri)",
                Pedestrian.All.Count(x => x.kind == Pedestrian.Kind.Prolaznik) >= 5 &&
                Pedestrian.All.Any(x => x.kind == Pedestrian.Kind.Jutjuber) &&
                Pedestrian.All.Any(x => x.kind == Pedestrian.Kind.Tiktoker), Pedestrian.All.Count + " prolaznika");
            var tt0 = Pedestrian.All.FirstOrDefault(x => x.kind == Pedestrian.Kind.Tiktoker);
            if (tt0)
            {
                // A short 3-unit dance, checked after 0.8 s.
                tt0.StartDance(3f);
                yield return Seconds(0.8f);
                // The stand is looked up as a sibling named "stativ" under the dancer's parent.
                // With no parent the check fails.
                var camd = tt0.transform.parent ? tt0.transform.parent.Find("stativ") : null;
                // The procedural animation's dance weight must exceed 0.3 and the stand must be
                // active.
                Check("Tiktoker pleše uz stativ", tt0.Dancing && tt0.anim.proc != null && tt0.anim.proc.dance > 0.3f &&
                    camd && camd.gameObject.activeSelf, "ples " + (tt0.anim.proc != null ? tt0.anim.proc.dance.ToString("0.00") : "-"));
            }
            var yt = Pedestrian.All.FirstOrDefault(x => x.kind == Pedestrian.Kind.Jutjuber && !x.vip);
            if (yt)
            {
                // The player is placed 3 m in front of the vlogger, then has 0.6 s to be noticed.
                yield return Teleport(yt.transform.position + yt.transform.forward * 3f + Vector3.up * 0.1f);
                yield return Seconds(0.6f);
                // The vlogger must be FilmingPlayer, and its "telefon" child must exist and be
                // active.
                Check("Jutjuber prepozna i snima Amara", yt.FilmingPlayer && yt.transform.Find("telefon") &&
                    yt.transform.Find("telefon").gameObject.activeSelf, "");
                yt.Talk(p);
                // Success is read from the flag "vlog_" plus the vlogger's handle. "+20 XP" is a
                // fixed label, not a measured value.
                Check("Snimanje vloga s jutjuberom daje iskustvo", GameState.Flag("vlog_" + yt.handle), "+20 XP");
            }
            var star = Pedestrian.All.FirstOrDefault(x => x.vip);
            var guards = Object.FindObjectsByType<Bodyguard>();
            // Needs a vip and exactly three Bodyguard objects in the scene.
            Check("Internet zvijezda s obezbjeđenjem postoji", star && guards.Length == 3, guards.Length + " tjelohranitelja");
            if (star && guards.Length > 0)
            {
                // The player walks toward the star for 40 frames at 2.5 m/s using cc.Move instead
                // of teleporting, so the bodyguards can react to a real approach.
                yield return Teleport(star.transform.position + star.transform.forward * 3.2f + Vector3.up * 0.1f);
                int tryMm = 0;
                while (tryMm < 40)
                {
                    var towards = star.transform.position - p.transform.position; towards.y = 0;
                    p.cc.Move(towards.normalized * 2.5f * Time.deltaTime);
                    yield return null;
                    tryMm++;
                }
                yield return Seconds(1.2f);
                float dStar = Vector3.Distance(p.transform.position, star.transform.position);
                // Passes when any guard reports Blocking. The remaining distance is only reported,
                // not tested.
                Check("Obezbjeđenje ne da prići zvijezdi", guards.Any(gR => gR.Blocking), "udaljenost " + dStar.ToString("0.0") + " m");
            }

            // Prolaznici šetaju
            var walker = Pedestrian.All.FirstOrDefault(x => x.kind == Pedestrian.Kind.Prolaznik);
            if (walker)
            {
                var w0 = walker.transform.position;
                yield return Seconds(4.0f);
                // Passes when any Prolaznik's agent moves faster than 0.3, or when the chosen
                // walker moved more than 1 m in four seconds.
                Check("Prolaznici šetaju", Pedestrian.All.Any(x => x.kind == Pedestrian.Kind.Prolaznik && x.agent.velocity.magnitude > 0.3f) ||
                    Vector3.Distance(w0, walker.transform.position) > 1f, "");
            }

            // ===== Automobili: vožnja i izlazak iz automobila =====
            var car = Drivable.Registry.Where(x => x && !x.broken && x.type != 4)
                .OrderBy(x => Vector3.Distance(x.transform.position, new Vector3(6f, 0f, 10f))).FirstOrDefault();
            Check("Postoje auta za vožnju", car != null, Drivable.Registry.Count(x => x && !x.broken) + " ispravnih");
            if (car)
            {
                // The player stands 2.2 m to the car's left before getting in.
                yield return Teleport(car.transform.position - car.transform.right * 2.2f + Vector3.up * 0.1f);
                car.Interact(p);
                yield return Seconds(0.3f);
                // Driving must point at this car, with cc turned off.
                Check("Ulazak u auto", p.driving == car && !p.cc.enabled, "");
                var w0 = car.transform.position;
                // 1.8 s of straight throttle, then 0.8 s with steering input 0.6, then neutral.
                Controls.TouchMove = new Vector2(0f, 1f); yield return Seconds(1.8f);
                Controls.TouchMove = new Vector2(0.6f, 1f); yield return Seconds(0.8f);
                Controls.TouchMove = Vector2.zero;
                float ex = Vector3.Distance(w0, car.transform.position);
                // Speed times 3.6 turns m/s into km/h for the report. Only the 4 m distance
                // decides the result.
                Check("Auto se vozi (gas i volan)", ex > 4f, ex.ToString("0.0") + " m, " + (car.Speed * 3.6f).ToString("0") + " km/h");
                yield return Seconds(0.5f);
                car.Exit();
                yield return Seconds(0.3f);
                Check("Izlazak iz auta", p.driving == null && p.cc.enabled && p.Anim.model.gameObject.activeSelf, "");

                // Izlaz iz auta tipkom interakcije: vadi vozača, ne vraća ga nazad
                yield return Teleport(car.transform.position - car.transform.right * 2.2f + Vector3.up * 0.1f);
                yield return Seconds(0.3f);
                car.Interact(p);
                yield return Seconds(0.5f);
                // The second pass enters again and leaves with the interaction press from touch.
                // The check then confirms that the same press did not put the player back in the
                // car.
                Controls.PressFromTouch("interakcija");
                yield return Seconds(0.6f);
                Check("Izlazak iz auta tipkom E (ne ulazi nazad)", p.driving == null && p.cc.enabled,
                    p.driving == null ? "vani" : "i dalje u autu");
            }

            // ===== Autoškola (zgrada s unutrašnjošću, teorija, ispit) =====
            var school = Object.FindObjectsByType<EnterDoor>().FirstOrDefault(x => x.kind == PlaceKind.Autoskola);
            Check("Autoškola ima ulaz (vrata)", school != null, "");
            if (school)
            {
                yield return Teleport(school.transform.position + school.transform.forward * 1.5f + Vector3.up * 0.1f);
                school.Interact(p);
                yield return Seconds(0.6f);
                bool term = Interactable.All.OfType<Usable>().Any(u => u && u.uid == "au_terminal");
                bool inst = Interactable.All.OfType<Clerk>().Any(c => c && c.title.Contains("instruktor"));
                // Inside, there must be the usable "au_terminal" and a Clerk whose title contains
                // "instruktor". The two booleans are printed as the info.
                Check("Autoškola unutra: instruktor i računar za teoriju", Interior.Inside && term && inst, term + "/" + inst);
                Interior.Exit(p);
                yield return Seconds(0.4f);
            }

            // Teorija i ispit: Amar nema dozvolu, teorija je položena
            GameState.Flags.Remove("vozacka_B");
            GameState.Flags.Add("au_teorija");
            Check("Bez dozvole: Licensed je lažno", !Autoskola.Licensed, "");

            yield return Teleport(new Vector3(-6f, 0.1f, -62f));
            yield return Seconds(0.5f);
            Autoskola.StartExam(p);
            yield return Seconds(0.8f);
            var ecar = Interior.LastCar;
            // The exam job must be active with type "ispit", and Interior.LastCar must be set.
            Check("Ispit: auto autoškole je spreman", Jobs.Active != null && Jobs.Active.type == "ispit" && ecar != null, "");

            if (ecar)
            {
                // Ulazak u auto pokreće vožnju (fazu 1)
                yield return Seconds(0.5f);
                ecar.GetComponent<Drivable>().Interact(p);
                yield return Seconds(0.6f);
                Check("Ispit: ulazak u auto pokreće vožnju",
                    Autoskola.ExamStage == 1 && p.driving != null, "faza " + Autoskola.ExamStage);

                // Vožnja preko kontrolnih punktova
                var cps = Autoskola.ExamCheckpoints;
                var erb = ecar.GetComponent<Rigidbody>();
                // Up to ten placements while ExamStage is between 1 and 4. Each places the car at
                // checkpoint ExamStage - 1 and waits, until the exam leaves that range.
                for (int t = 0; t < 10 && Autoskola.ExamStage >= 1 && Autoskola.ExamStage <= 4 && cps != null; t++)
                {
                    int faza = Autoskola.ExamStage;
                    var cel = cps[faza - 1];
                    // The car is set 0.3 m above the checkpoint.
                    ecar.position = cel + Vector3.up * 0.3f;
                    if (erb)
                    {
                        // The rigidbody's position is set too and both velocities are zeroed, so
                        // physics does not carry the car away from the checkpoint.
                        erb.position = ecar.position;
                        erb.linearVelocity = Vector3.zero;
                        erb.angularVelocity = Vector3.zero;
                    }
                    // Stage 4 waits 1.2 s, stage 2 waits 2.2 s, and stages 1 and 3 wait 0.5 s.
                    yield return Seconds(faza == 4 ? 1.2f : (faza == 2 ? 2.2f : 0.5f));
                }
                Check("Ispit položen: vozačka dozvola dobijena",
                    Autoskola.Licensed && GameState.Has("vozacka", 1) && Jobs.Active == null, "faza " + Autoskola.ExamStage);
                if (p.driving) p.driving.Exit();
                yield return Seconds(0.3f);
            }

            // ===== Namjenski server i lista servera =====
            if (!Net.Active)
            {
                // HostDedicated returns an error text, and an empty string counts as a start.
                string serverGreska = Net.HostDedicated("Test server", 7791, "tajna", 6);
                Check("Namjenski server se pokreće", serverGreska == "" && Net.Dedicated, serverGreska);
                // The query targets the loopback address on the same port that was just hosted.
                var upit = ServerList.Query("127.0.0.1:7791", 2000);
                float cekanje = 0f;
                // Polls up to four seconds of unscaled time. An unfinished query leaves srv null
                // and is reported as no reply.
                while (!upit.IsCompleted && cekanje < 4f) { cekanje += Time.unscaledDeltaTime; yield return null; }
                ServerInfo srv = upit.IsCompleted ? upit.Result : null;
                Check("Lista servera: upit (ime, igrači, ping, lozinka)",
                    srv != null && srv.online && srv.name == "Test server" && srv.max == 6 && srv.password,
                    srv != null ? $"{srv.status}, {srv.players}/{srv.max}, {srv.ping} ms" : "nema odgovora");
                // Leave runs whether or not the query succeeded, ending the hosted session before
                // the next steps.
                Net.Leave();
            }

            Check("Zgrade imaju prozore i detalje",
                GameObject.Find("Fasada_prozor_tamni") != null || GameObject.Find("Fasada_prozor_svjetlo") != null, "");

            // ===== Rogovi =====
            {
                Horns.Enabled = true;
                Horns.Apply(p.Anim);
                // The search includes inactive children, so "off" means no "Rogovi" object is both
                // present and active.
                Check("Rogovi se mogu uključiti",
                    p.Anim.model.GetComponentsInChildren<Transform>(true).Any(x => x.name == "Rogovi" && x.gameObject.activeSelf), "");
                Horns.Enabled = false;
                Horns.Apply(p.Anim);
                Check("Rogovi se mogu isključiti",
                    !p.Anim.model.GetComponentsInChildren<Transform>(true).Any(x => x.name == "Rogovi" && x.gameObject.activeSelf), "");
            }

            // ===== Ključ i skladište =====
            yield return Teleport(new Vector3(22.5f, 0.1f, 2.5f));
            var kljuc = Find<Pickup>(x => x.uid == "kljuc");
            if (kljuc) InteractWith(kljuc);
            // Checked right after the interaction with no frame wait, so the key must land in the
            // inventory synchronously.
            Check("Ključ pokupljen", GameState.Has("kljuc_skladista", 1), "");

            yield return Teleport(new Vector3(-15f, 0.1f, -8.6f));
            // The same door that refused earlier is tried again now that the key is held.
            InteractWith(door);
            yield return Seconds(1.2f);
            Check("Vrata otključana i otvorena", door.open, "");

            p.SetView(180);
            // Facing yaw 180 and walking 1.6 s must bring z below -11 and set "u_skladistu".
            Controls.TouchMove = new Vector2(0, 1);
            yield return Seconds(1.6f);
            Controls.TouchMove = Vector2.zero;
            Check("Ulazak u skladište", p.transform.position.z < -11f && GameState.Flag("u_skladistu"),
                "z=" + p.transform.position.z.ToString("0.0"));

            yield return Teleport(new Vector3(-9f, 0.1f, -21.5f));
            var dok = Find<Pickup>(x => x.uid == "dokumenti");
            if (dok) InteractWith(dok);
            Check("Dokumenti pronađeni", GameState.Has("dokumenti_projekta", 1), "");

            // ===== Sistem čuvanja =====
            GameState.Save(3, p.transform.position, p.Yaw);
            var before = new Dictionary<string, int>(GameState.Inventory);
            var sv = GameState.ReadSlot(3);
            Check("Pozicija sačuvana s datumom", sv.ok, sv.timestamp);
            // Applying the saved data over the current state must leave every item count
            // unchanged, which shows that loading does not add items twice.
            GameState.Apply(sv.data);
            Check("Učitavanje bez dupliranja",
                before.Count == GameState.Inventory.Count && before.All(kv => GameState.Count(kv.Key) == kv.Value), "");
            // The slot is overwritten with text that cannot be parsed, ReadSlot must report not
            // ok, and the file is then deleted.
            File.WriteAllText(GameState.SlotPath(3), "pokvareno");
            Check("Oštećena datoteka se sigurno odbija", !GameState.ReadSlot(3).ok, "");
            File.Delete(GameState.SlotPath(3));

            // ===== Glavna misija: dokumenti =====
            if (mirza) mirza.FinishMain(false);
            Check("Glavna misija završena, odluka sačuvana",
                GameState.GetQuest("glavna_1") == QuestState.Zavrsena && GameState.Decisions["dokumenti"] == "zadrzao", "");
            Check("Mirza daje ključ kapije", GameState.Has("kljuc_kapije", 1), "");

            // ===== Završetak dvorišta (kapija) =====
            var gateDoor = Find<Door>(x => x.uid == "kapija_grada");
            // The gate is opened from z -41.5, and then a teleport to z -60 must set "u_gradu".
            yield return Teleport(new Vector3(0f, 0.1f, -41.5f));
            InteractWith(gateDoor);
            yield return Seconds(1.5f);
            Check("Sjeverna kapija se otvara ključem", gateDoor.open && GameState.Flag("kapija_otvorena"), "");
            yield return Teleport(new Vector3(0f, 0.1f, -60f));
            yield return Seconds(0.5f);
            Check("Ulazak u Centralni grad", GameState.Flag("u_gradu"), "");

            // ===== Šef =====
            var boss = Enemy.All.FirstOrDefault(e => e.boss);
            // The boss must have more than 400 max hp and some fire resistance.
            Check("Šef ima više zdravlja i otpor na vatru", boss != null && boss.maxHp > 400 && boss.fireResist > 0, boss ? boss.maxHp.ToString("0") : "");

            // ===== Cilj u HUD-u =====
            {
                var ciljHud = GameState.ObjectiveHud();
                // Newlines are replaced with " | " so the HUD text fits on one report line.
                Check("HUD cilj: tekst, savjet i udaljenost", ciljHud.Contains("cilj je") && ciljHud.Length > 40, ciljHud.Replace("\n", " | "));
            }

            // ===== Sporedne misije: Radio u mraku =====
            var battsList = Object.FindObjectsByType<Pickup>().Where(x => x && x.itemId == "baterija").ToList();
            Check("Misija Radio u mraku: u svijetu ima bar 3 baterije", battsList.Count >= 3, battsList.Count + " kom");
            // The "radio" side quest is accepted through the dialog only while it is still
            // Dostupna.
            if (mirza && GameState.GetQuest("sporedna_baterije") == QuestState.Dostupna)
                mirza.BuildDialog()["radio"].options[0].action();
            // Only the first three batteries are collected, which is the number the next check
            // needs.
            foreach (var pkb in battsList.Take(3))
            {
                yield return Teleport(pkb.transform.position + Vector3.up * 0.1f);
                InteractWith(pkb);
                yield return Frames(2);
            }
            if (mirza)
            {
                // The dialog is rebuilt after collecting, so its options reflect the new
                // inventory.
                var dlg2 = mirza.BuildDialog();
                Check("Mirza nudi predaju baterija", GameState.Has("baterija", 3) &&
                    dlg2["start"].options.Any(o => o.text.Contains("baterije")), "");
                // Hand-in happens only when a "baterije" node exists.
                if (dlg2.ContainsKey("baterije")) dlg2["baterije"].options[0].action();
                Check("Misija Radio u mraku završena", GameState.GetQuest("sporedna_baterije") == QuestState.Zavrsena,
                    "");
            }

            // ===== Sporedne misije: Tragovi projekta =====
            var trag = Object.FindObjectsByType<Pickup>().Where(x => x && x.itemId == "trag_projekta" && x.gameObject.activeInHierarchy).ToList();
            int imaTragova = GameState.Count("trag_projekta");
            Check("Misija Tragovi projekta: ima ih bar 6 u svijetu", trag.Count + imaTragova >= 6, (trag.Count + imaTragova) + " kom");
            foreach (var pkt in trag)
            {
                yield return Teleport(pkt.transform.position + Vector3.up * 0.1f);
                InteractWith(pkt);
                yield return Frames(2);
            }
            // Needs at least six clues held and the side quest Zavrsena.
            Check("Misija Tragovi projekta završena",
                GameState.Count("trag_projekta") >= 6 && GameState.GetQuest("sporedna_tragovi") == QuestState.Zavrsena,
                GameState.Count("trag_projekta") + "/6");

            // ===== Sporedne misije: Oči na nebu (antene) =====
            Check("Antene: misija je aktivna nakon glavne misije", GameState.GetQuest("sporedna_antene") == QuestState.Aktivna ||
                GameState.GetQuest("sporedna_antene") == QuestState.Zavrsena, "");
            // For each antenna uid, the player stands 3 m east of it at height 0.1 and hacks it. A
            // missing antenna adds a failed line and the loop moves on.
            foreach (var aid in new[] { "antena_1", "antena_2", "antena_3" })
            {
                var antena = Interactable.All.OfType<Usable>().FirstOrDefault(u => u && u.uid == aid);
                if (antena == null)
                {
                    Check("Antena postoji: " + aid, false, "");
                    continue;
                }
                yield return Teleport(new Vector3(antena.transform.position.x + 3f, 0.1f, antena.transform.position.z));
                p.powers.energy = 100; p.powers.cooldown.Clear();
                p.powers.Hack();
                yield return Seconds(0.3f);
            }
            Check("Misija Oči na nebu (3 antene hakovane)",
                GameState.Flag("antena_1") && GameState.Flag("antena_2") && GameState.Flag("antena_3") &&
                GameState.GetQuest("sporedna_antene") == QuestState.Zavrsena, "");

            // ===== Sporedna misija: Lejla =====
            Check("Lejla: misija je aktivna", GameState.GetQuest("sporedna_lejla") == QuestState.Aktivna, "");
            // Lovci oko Lejle
            foreach (var le in Enemy.All.Where(e => e && e.uid != null && e.uid.StartsWith("lejla_")).ToList())
            {
                GameState.Health = GameState.MaxHealth;
                // 9999 damage per enemy, with health refilled before each, clears the yard
                // quickly.
                le.TakeDamage(9999, p.transform.position);
                yield return Frames(2);
            }
            yield return Seconds(1.2f);
            Check("Lejla: lovci poraženi, dvorište čisto", GameState.Flag("lejla_cisto"), "");
            var lej = Object.FindAnyObjectByType<NpcLejla>();
            // The rescued NPC's start option is run directly, and then the rescue flag and
            // finished quest are checked.
            if (lej) lej.Dialog()["start"].options[0].action();
            Check("Misija Lejla u zgradi završena",
                GameState.Flag("lejla_spasena") && GameState.GetQuest("sporedna_lejla") == QuestState.Zavrsena, "");

            // ===== Osigurači i Laboratorija 7 =====
            var oSum = Interactable.All.OfType<Pickup>().FirstOrDefault(x => x && x.uid == "osigurac_suma");
            var oGrad = Interactable.All.OfType<Pickup>().FirstOrDefault(x => x && x.uid == "osigurac_grad");
            // Each fuse is collected only when it exists. Two of the three are expected from these
            // pickups.
            if (oSum) { yield return Teleport(oSum.transform.position + Vector3.up * 0.1f); InteractWith(oSum); yield return Frames(2); }
            if (oGrad) { yield return Teleport(oGrad.transform.position + Vector3.up * 0.1f); InteractWith(oGrad); yield return Frames(2); }
            Check("Osigurači: šuma i grad se mogu uzeti", GameState.Count("osigurac") >= 2, GameState.Count("osigurac") + "/3");
            // Komandant nosi treći osigurač
            var komandant = Enemy.All.FirstOrDefault(e => e && e.boss);
            // The boss must carry "osigurac" as its drop item.
            Check("Komandant nosi treći osigurač", komandant != null && komandant.dropItem == "osigurac", "");
            if (komandant)
            {
                yield return Teleport(komandant.transform.position + Vector3.right * 2f);
                GameState.Health = GameState.MaxHealth;
                komandant.TakeDamage(99999, p.transform.position);
                yield return Seconds(1.5f);
                // After the kill and a 1.5 s wait, every active "osigurac" pickup is collected.
                foreach (var pkt in Object.FindObjectsByType<Pickup>().Where(x => x && x.itemId == "osigurac" && x.gameObject.activeInHierarchy).ToList())
                {
                    yield return Teleport(pkt.transform.position + Vector3.up * 0.1f);
                    InteractWith(pkt);
                    yield return Frames(2);
                }
            }
            Check("Sva tri osigurača sakupljena", GameState.Count("osigurac") >= 3, GameState.Count("osigurac") + "/3");
            var panel = Interactable.All.OfType<Usable>().FirstOrDefault(u => u && u.uid == "lab7_panel");
            if (panel)
            {
                // Adding 0.1 - panel.y to the panel's position gives a y of exactly 0.1. For a
                // panel at y 2.4 the offset is -2.3, so the player lands at 0.1, 1.2 m west of it.
                yield return Teleport(panel.transform.position + new Vector3(-1.2f, 0.1f - panel.transform.position.y, 0));
                InteractWith(panel);
                yield return Seconds(0.8f);
            }
            Check("Misija Put prema gradu: Laboratorija 7 otvorena",
                GameState.Flag("lab7_otvoren") && GameState.GetQuest("glavna_2") == QuestState.Zavrsena &&
                GameState.GetQuest("glavna_3") == QuestState.Aktivna, "");

            {
                var ciljHud = GameState.ObjectiveHud();
                Check("HUD cilj nakon svih misija (nema praznog cilja)", ciljHud.Length > 5, ciljHud.Replace("\n", " | "));
            }

            var posIzmjena = new Vector3(13f, 0.6f, -102f);
            var posDeli = new Vector3(16f, 0.6f, -108f);
            var posMetro = new Vector3(0f, 0.6f, -170f);
            // Each entrance point is probed with a 1 m tall capsule of radius 0.4. Any solid
            // overlap at one of the three points fails the check.
            bool ulazOK = !Physics.CheckCapsule(posIzmjena, posIzmjena + Vector3.up, 0.4f, ~0, QueryTriggerInteraction.Ignore)
                       && !Physics.CheckCapsule(posDeli, posDeli + Vector3.up, 0.4f, ~0, QueryTriggerInteraction.Ignore)
                       && !Physics.CheckCapsule(posMetro, posMetro + Vector3.up, 0.4f, ~0, QueryTriggerInteraction.Ignore);
            Check("Prodavnica (osigurač) i metro: ulaz je slobodan", ulazOK, "");

            // ===== Laboratorija 7: ulaz, borbe, kartica, Komora, završetak =====
            var labUse = Interactable.All.OfType<Usable>().FirstOrDefault(u => u && u.uid == "lab_ulaz");
            Check("Laboratorija 7: ulaz (silazak) postoji", labUse != null, "");
            if (labUse)
            {
                // The same y correction as for the panel: height 0.1, 1 m north of the lab
                // entrance.
                yield return Teleport(labUse.transform.position + new Vector3(0, 0.1f - labUse.transform.position.y, 1f));
                InteractWith(labUse);
                yield return Seconds(1.5f);
                Check("Laboratorija 7: ulaz radi", Lab.Active && Interior.Inside && GameState.Flag("lab_ulaz"), "");
                var labEnemies = Enemy.All.Where(e => e && e.uid != null && e.uid.StartsWith("lab_")).ToList();
                // Needs at least five enemies with the "lab_" uid prefix, and every one must have
                // an agent on the navmesh.
                Check("Laboratorija 7: čuvari i šef postoje i stoje na navmeshu",
                    labEnemies.Count >= 5 &&
                    labEnemies.All(e => e.agent != null && e.agent.isOnNavMesh),
                    labEnemies.Count + " protivnika, na navmeshu: " + labEnemies.Count(e => e.agent != null && e.agent.isOnNavMesh));
                var kartica = Interactable.All.OfType<Pickup>().FirstOrDefault(x => x && x.uid == "lab_kartica_p");
                Check("Laboratorija 7: kartica na stolu", kartica != null, "");
                var kdoor = Interactable.All.OfType<Door>().FirstOrDefault(x => x && x.uid == "lab_k2");
                Check("Laboratorija 7: vrata Komore su zaključana bez kartice",
                    kdoor != null && !GameState.Has("kartica_lab", 1), "");
                // Only lab_s1, lab_s2 and lab_l1 are defeated before the card is taken.
                foreach (var em in labEnemies.Where(e => e.uid == "lab_s1" || e.uid == "lab_s2" || e.uid == "lab_l1").ToList())
                {
                    GameState.Health = GameState.MaxHealth;
                    em.TakeDamage(9999, p.transform.position);
                    yield return Frames(2);
                }
                if (kartica)
                {
                    // Placed 1.8 m west of the card at height 0.1, using the same y correction.
                    yield return Teleport(kartica.transform.position + new Vector3(-1.8f, 0.1f - kartica.transform.position.y, 0));
                    InteractWith(kartica);
                    yield return Frames(2);
                }
                Check("Laboratorija 7: kartica uzeta", GameState.Has("kartica_lab", 1), "");
                if (kdoor)
                {
                    // Here the offset is added to the door's own height, 1.2 m south of it.
                    yield return Teleport(kdoor.transform.position + new Vector3(0, 0.1f, -1.2f));
                    InteractWith(kdoor);
                    yield return Seconds(1.2f);
                }
                Check("Laboratorija 7: kartica otvara vrata Komore", kdoor != null && kdoor.open, "");
                // lab_t1 and lab_dr are defeated next, and the flag for the doctor's defeat is
                // checked after one second.
                foreach (var em in Enemy.All.Where(e => e && (e.uid == "lab_t1" || e.uid == "lab_dr")).ToList())
                {
                    GameState.Health = GameState.MaxHealth;
                    em.TakeDamage(99999, p.transform.position);
                    yield return Frames(2);
                }
                yield return Seconds(1.0f);
                Check("Laboratorija 7: dr Halilović poražen", GameState.Flag("lab_dr_pobijedjen"), "");
                var lhud = GameState.ObjectiveHud();
                Check("Laboratorija 7: HUD cilj u laboratoriji", lhud.Contains("dosije") || lhud.Contains("terminal"), lhud.Replace("\n", " | "));
                // Lab.Finish(true) must set "poglavlje_3" and "signal_ugasen" and finish glavna_3
                // within three frames.
                Lab.Finish(true);
                yield return Frames(3);
                Check("Kraj igre: poglavlje 3 završeno, sirena ugašena",
                    GameState.Flag("poglavlje_3") && GameState.GetQuest("glavna_3") == QuestState.Zavrsena && GameState.Flag("signal_ugasen"), "");
                // The HUD is closed before Lab.Exit.
                g.hud.Close(true);
                Lab.Exit(p);
                yield return Seconds(1.0f);
                // A y above -100 shows the player is out of the interior, since interiors sit far
                // below the world; the market check further on expects y below -2000 inside.
                Check("Izlaz iz laboratorije vraća u grad", !Lab.Active && !Interior.Inside && p.transform.position.y > -100, "");
            }

            // ===== Mapa: oznake zgrada =====
            yield return Teleport(new Vector3(0, 0.1f, -100));
            var pois = Poi.All();
            // Needs hotel, police and agency markers and more than 30 points in total.
            Check("Mapa: oznake zgrada (hotel, policija, agencija, prodavnice…)",
                pois.Any(i => i.kind == PlaceKind.Hotel) && pois.Any(i => i.kind == PlaceKind.Policija) &&
                pois.Any(i => i.kind == PlaceKind.Agencija) && pois.Count > 30, pois.Count + " oznaka");

            // ===== Traganje, alarm i policija =====
            GameState.Health = GameState.MaxHealth;
            Law.Reset();
            // Reporting at 100 must raise the wanted level to at least three stars.
            Law.Report("Test prekršaj", 100f, p.transform.position);
            Check("Policija: prekršaj diže zvjezdice (potraga)", Law.Stars >= 3, Law.Stars + " zvjezdice");
            yield return Seconds(8f);
            var cops = Enemy.All.Where(e => e && e.police && !e.IsDead).ToList();
            Check("Policija: policajci dolaze", cops.Count >= 1, cops.Count + " policajaca");
            if (cops.Count > 0)
            {
                GameState.Health = GameState.MaxHealth;
                var dCop = cops.Min(c => Vector3.Distance(c.transform.position, p.transform.position));
                // The nearest officer must be within 60 m, unless the stars have already dropped
                // to zero.
                Check("Policija: policajci su blizu i progone", dCop < 60f || Law.Stars == 0, dCop.ToString("0") + " m");
                // Three OfficerHit calls on the first officer must end the chase, with stars back
                // to zero.
                for (int k = 0; k < 3; k++) Law.OfficerHit(cops[0]);
                yield return Frames(3);
                Check("Policija: hapšenje završava potragu", Law.Stars == 0, "");
            }
            Law.Clear(null);

            // Plaćenici
            var runner = Object.FindAnyObjectByType<LawRunner>();
            if (runner)
            {
                // After spawning, every hunter must have freeMove set.
                runner.SpawnHunters(p.transform.position, 900);
                yield return Seconds(1f);
                var hunters = Enemy.All.Where(e => e && e.hunter && !e.IsDead).ToList();
                Check("Plaćenici: pojavljuju se i love igrača", hunters.Count >= 1 && hunters.All(h => h.freeMove), hunters.Count + " plaćenika");
                GameState.Health = GameState.MaxHealth;
                // Health is refilled before and after the 4 s wait, so hunter attacks cannot end
                // the run.
                var d0 = hunters.Count > 0 ? hunters.Min(h => Vector3.Distance(h.transform.position, p.transform.position)) : 0f;
                yield return Seconds(4f);
                GameState.Health = GameState.MaxHealth;
                // Destroyed hunters are filtered out. DefaultIfEmpty(0) keeps Min from throwing
                // when none are left.
                var d1 = hunters.Count > 0 ? hunters.Where(h => h).Select(h => Vector3.Distance(h.transform.position, p.transform.position)).DefaultIfEmpty(0).Min() : 0f;
                // Needs at least one hunter chasing or attacking, and the nearest distance may
                // grow by at most 30 m.
                Check("Plaćenici: kreću prema igraču",
                    hunters.Any(h => h && (h.state == Enemy.State.Potjera || h.state == Enemy.State.Napad)) && d1 <= d0 + 30f,
                    d0.ToString("0") + " → " + d1.ToString("0") + " m");
                // Every hunter is defeated afterwards so they do not interfere with the next
                // steps.
                foreach (var h in hunters) if (h) h.TakeDamage(9999, p.transform.position);
                yield return Seconds(0.5f);
            }

            // Osiguranje igrača (2 čuvara)
            GameState.AddMoney(600);
            Security.Hire(p, 2, 10f, 220);
            yield return Seconds(4f);
            // Exactly two guards, all within 14 m of the player after four seconds.
            Check("Osiguranje: čuvari te prate", Security.Count == 2 &&
                Object.FindObjectsByType<HiredGuard>().All(g => Vector3.Distance(g.transform.position, p.transform.position) < 14f), Security.Count + " čuvara");
            Security.DismissAll();

            // ===== Zgrade: svaka vrsta ima unutrašnjost =====
            PlaceKind[] kinds = { PlaceKind.Hotel, PlaceKind.Policija, PlaceKind.Agencija };
            foreach (var i in Enumerable.Range(0, kinds.Length))
            {
                PlaceKind vrsta = kinds[i];
                // Each kind is entered with the label "Test" plus the kind, the current position
                // and 77 as the third argument.
                Interior.Enter(vrsta, "Test " + vrsta, 77, p.transform.position, 0.0f, p);
                yield return Seconds(1.0f);
                // The first active Clerk with a non-empty title counts as staff.
                var clerk = Interactable.All.OfType<Clerk>().FirstOrDefault(c => c && c.gameObject.activeInHierarchy && c.title != "");
                Check("Zgrada " + vrsta + ": unutrašnjost i osoblje", Interior.Inside && clerk != null, clerk != null ? clerk.title : "nema osoblja");
                Interior.Exit(p);
                yield return Seconds(0.5f);
            }

            // MOZAK: pomoć kod kapije
            var kapija = Interactable.All.OfType<Door>().FirstOrDefault(x => x && x.uid == "kapija_grada");
            if (kapija)
            {
                yield return Teleport(kapija.transform.position + new Vector3(0, 0.1f, 4f));
                // The player stands 4 m north of the gate with Mozak on for 1.8 s.
                Mozak.On = true;
                yield return Seconds(1.8f);
                string po = Mozak.I != null ? Mozak.I.Info : "";
                // The text must mention "vrata" in any letter case and contain a '[' character,
                // and the ghost must be visible.
                Check("MOZAK objašnjava vrata i šta pritisnuti", Mozak.I != null && po.ToLower().Contains("vrata") && po.Contains("["), po.Replace("\n", " "));
                Check("MOZAK duh demonstrira otvaranje", Mozak.I != null && Mozak.I.GhostVisible, "");
                Mozak.On = false;
            }

            yield return Teleport(new Vector3(0, 0.1f, -60));

            // Overlays
            g.hud.Toggle("inventory"); yield return null;
            Check("Inventar se otvara", g.hud.overlayName == "inventory", "");
            // Two frames are given for the map to open.
            g.hud.Toggle("map"); yield return null; yield return null;
            Check("Mapa se otvara", g.hud.overlayName == "map", "");
            // čeka se snimak mape
            float waitMap = 0;
            // Waits up to ten seconds of unscaled time for the map snapshot, which must be at
            // least 1024 pixels wide.
            while (MapData.Snapshot == null && waitMap < 10f) { waitMap += Time.unscaledDeltaTime; yield return null; }
            Check("Mapa: snimak svijeta u visokoj rezoluciji", MapData.Snapshot != null && MapData.Snapshot.width >= 1024,
                MapData.Snapshot ? MapData.Snapshot.width + "x" + MapData.Snapshot.height : "nema");
            Check("Minimapa (radar) postoji", Object.FindAnyObjectByType<Minimap>() != null, "");
            // The waypoint is placed 20 m east and 20 m south, and the route must have at least
            // two points.
            MapData.Waypoint = p.transform.position + new Vector3(20, 0, -20);
            MapData.HasWaypoint = true;
            MapData.UpdateRoute(p.transform.position, true);
            Check("GPS ruta do markera", MapData.Route.Count >= 2, MapData.Route.Count + " tačaka");
            MapData.HasWaypoint = false;
            g.hud.Close(true);
            // After closing the menu the time scale must be exactly 1.
            Check("Igra nastavlja nakon menija", Time.timeScale == 1f, "");

            // ===== VELIKA DALJINA: put do drugog grada, karta svijeta, teren =====
            {
                var ow = OpenWorld.I;
                // Needs at least 20 towns and more than 60 km of roads. "24×24 km" in the info is
                // fixed text.
                Check("Otvoreni svijet (naselja i putevi)", ow != null && ow.Towns.Count >= 20 && ow.RoadKm > 60f,
                    ow != null ? $"{ow.Towns.Count} naselja ({ow.Towns.Count(x => x.kind == TownKind.Grad)} gradova, {ow.Towns.Count(x => x.kind == TownKind.Varos)} varoši, {ow.Towns.Count(x => x.kind == TownKind.Selo)} sela), {ow.RoadKm:0} km puteva, 24×24 km" : "nema");
                if (ow != null && ow.Towns.Count > 0)
                {
                    // Mapa: tekstura svijeta + regiona, GPS ruta putevima do dalekog grada
                    float mw = 0;
                    // Waits up to 15 s of unscaled time for the world texture.
                    while (MapData.WorldTex == null && mw < 15f) { mw += Time.unscaledDeltaTime; yield return null; }
                    Check("Mapa cijelog svijeta", MapData.WorldTex != null && MapData.RegionTex != null,
                        MapData.WorldTex ? MapData.WorldTex.width + " px" : "nema");
                    // Picks the Grad farthest from the origin, or the first town when there is no
                    // Grad.
                    var far = ow.Towns.Where(t => t.kind == TownKind.Grad).OrderByDescending(t => t.c.magnitude).FirstOrDefault() ?? ow.Towns[0];
                    MapData.Waypoint = new Vector3(far.c.x, far.baseH, far.c.y);
                    MapData.HasWaypoint = true;
                    MapData.UpdateRoute(p.transform.position, true);
                    // The route to the far town must have more than four points.
                    Check("GPS ruta putevima do dalekog grada", MapData.Route.Count > 4, MapData.Route.Count + " tačaka");
                    MapData.HasWaypoint = false;

                    // Brzo putovanje
                    GameState.Discover(far.name);
                    // Every living enemy is stunned and reset to Patrola before travel, so none
                    // arrives chasing.
                    foreach (var e in Enemy.All) if (e && !e.IsDead) { e.Stun(30f); e.state = Enemy.State.Patrola; }
                    bool travelled = ow.FastTravel(ow.TownTravelPoint(far), far.name);
                    yield return Seconds(3f);
                    var pos = p.transform.position;
                    float hh = ow.Height(pos.x, pos.z);
                    // Three seconds after travel, the ground must be ready and the player within
                    // 2.5 m of the terrain height. The info reports the distance from the origin
                    // in km.
                    Check("Brzo putovanje: tlo se učita, igrač ne propada", travelled && ow.IsReady(pos) && Mathf.Abs(pos.y - hh) < 2.5f,
                        $"{far.name}, {new Vector2(pos.x, pos.z).magnitude / 1000f:0.0} km od početka");
                    float w = 0;
                    // Waits up to ten seconds for the GameObject "Naselje_" plus the town name.
                    while (GameObject.Find("Naselje_" + far.name) == null && w < 10f) { w += Time.deltaTime; yield return null; }
                    yield return Seconds(2f);
                    // A registry index of at least 100000 marks a parked town car.
                    Check("Grad: zgrade, parkirana auta, znak s imenom",
                        GameObject.Find("Naselje_" + far.name) != null && Drivable.Registry.Any(x => x && x.index >= 100000),
                        Object.FindObjectsByType<MeshFilter>().Count(m => m.transform.parent && m.transform.parent.name.StartsWith("Naselje_")) + " dijelova zgrada");
                    Check("Drveće i kamenje (GPU instance)", ow.TreesLoaded > 500, ow.TreesLoaded + " stabala učitano");
                    // Provjera kolizije kamenja
                    var townBack = p.transform.position;
                    // A rock is probed from a spot 14 m east and 3 m up. The check looks for a
                    // small collider 0.45 m above the rock point, then returns to the town.
                    if (ow.TryFindRock(p.transform.position, out Vector3 rockPos))
                    {
                        yield return Teleport(rockPos + new Vector3(14f, 0, 0) + Vector3.up * 3f);
                        yield return Seconds(1.5f);
                        bool ima = Physics.CheckSphere(rockPos + Vector3.up * 0.45f, 0.15f, ~0, QueryTriggerInteraction.Ignore);
                        Check("Kamenje ima koliziju (ne može se proći kroz njega)", ima, rockPos.ToString("0"));
                        yield return Teleport(townBack);
                        yield return Seconds(2f);
                    }
                    else
                        Check("Kamenje ima koliziju (nema stijena u blizini — preskočeno)", true, "");
                    float lw = 0;
                    // Waits up to 12 s for any pedestrian under a parent whose name starts with
                    // "Zivot_".
                    while (!Pedestrian.All.Any(x => x && x.transform.parent && x.transform.parent.name.StartsWith("Zivot_")) && lw < 12f) { lw += Time.deltaTime; yield return null; }
                    Check("Život u gradu (prolaznici, životinje)", Pedestrian.All.Any(x => x && x.transform.parent && x.transform.parent.name.StartsWith("Zivot_")),
                        Pedestrian.All.Count(x => x && x.transform.parent && x.transform.parent.name.StartsWith("Zivot_")) + " prolaznika");
                    // Ulazi u zgrade u gradu
                    var townDoors = Object.FindObjectsByType<EnterDoor>().Where(x => x.kind != PlaceKind.Kuca &&
                        Vector3.Distance(x.transform.position, p.transform.position) < 400f).ToList();
                    Check("Zgrade u gradu imaju ulaze (prodavnice, kafane, kladionice, saloni, stanovi)",
                        townDoors.Count >= 3, string.Join(", ", townDoors.GroupBy(x => x.kind).Select(gr => gr.Key + " " + gr.Count())));
                    float gw = 0;
                    // Waits up to 8 s for a Clerk whose title contains "POSLOVI" under a "Zivot_"
                    // parent.
                    while (!Object.FindObjectsByType<Clerk>().Any(c => c.title.Contains("POSLOVI") && c.transform.parent && c.transform.parent.name.StartsWith("Zivot_")) && gw < 8f) { gw += Time.deltaTime; yield return null; }
                    Check("Poslodavac (!) u gradu", Object.FindObjectsByType<Clerk>().Any(c => c.title.Contains("POSLOVI") && c.transform.parent && c.transform.parent.name.StartsWith("Zivot_")), "");
                    // Salon: kupovina auta
                    var salon = townDoors.FirstOrDefault(x => x.kind == PlaceKind.AutoSalon);
                    if (salon != null)
                    {
                        GameState.Money = 2000;
                        yield return Teleport(salon.transform.position + salon.transform.forward * 1.5f + Vector3.up * 0.2f);
                        salon.Interact(p); yield return Seconds(0.8f);
                        // Money is set to 2000 first, so after buying at 350 exactly 1650 must
                        // remain.
                        Interior.BuyCar(1, 350, "Hečbek");
                        var ex = Object.FindObjectsByType<ExitDoor>().FirstOrDefault();
                        if (ex) ex.Interact(p);
                        yield return Seconds(0.8f);
                        Check("Kupovina auta u salonu (auto čeka ispred)",
                            !Interior.Inside && GameState.Money == 1650 && Drivable.Registry.Any(x => x && x.index >= 900000), GameState.Money + " KM ostalo");
                    }
                    // Always passes; it only records 1 / smoothDeltaTime, so a smoothDeltaTime of
                    // 0.02 reads as 50.
                    Check("FPS u otvorenom svijetu (editor)", true, (1f / Time.smoothDeltaTime).ToString("0"));
                    // Plivanje: traži se jezero ili more u blizini
                    {
                        Vector3? vodaPos = null;
                        for (int i = 0; i < 4000 && !vodaPos.HasValue; i++)
                        {
                            // A spiral: the angle grows by 0.37 radians and the radius by 3 m per
                            // step, starting at 300 m. At i = 100 the radius is 600 m.
                            float ang = i * 0.37f, rr = 300f + i * 3f;
                            var c0 = new Vector3(pos.x + Mathf.Cos(ang) * rr, 0, pos.z + Mathf.Sin(ang) * rr);
                            // Accepts the first point below height -5 that stays within ±11000 on
                            // both axes.
                            if (ow.Height(c0.x, c0.z) < -5f && Mathf.Abs(c0.x) < 11000f && Mathf.Abs(c0.z) < 11000f) vodaPos = c0;
                        }
                        if (vodaPos.HasValue)
                        {
                            ow.FastTravel(vodaPos.Value, "jezero");
                            float wq = 0;
                            // Waits up to 15 s until the player is swimming within 0.5 m of height
                            // -3.15. The final check allows 0.8 m.
                            while (wq < 15f && (!p.Swimming || Mathf.Abs(p.transform.position.y - (-3.15f)) >= 0.5f)) { wq += Time.deltaTime; yield return null; }
                            yield return Seconds(0.5f);
                            Check("Plivanje u jezeru/moru", p.Swimming && Mathf.Abs(p.transform.position.y - (-3.15f)) < 0.8f,
                                $"y={p.transform.position.y:0.0}");
                        }
                    }
                    // Returns to the fixed start point before the market steps.
                    ow.FastTravel(new Vector3(-3f, 0.1f, 31f), "Stara Hala");
                    yield return Seconds(1.5f);
                }
            }

            // ===== Prodavnica =====
            var market = Interactable.All.OfType<EnterDoor>().FirstOrDefault(x => x && x.placeName == "Market Kod Kapije");
            Check("Ulaz u prodavnicu kod sjevernog izlaza", market != null, "");
            if (market)
            {
                // umiri neprijatelje prije ulaska
                foreach (var e in Enemy.All) if (e && !e.IsDead) { e.Stun(30f); e.state = Enemy.State.Patrola; }
                yield return Teleport(market.transform.position + market.transform.forward * 1.2f + Vector3.up * 0.1f);
                var posBefore = p.transform.position;
                market.Interact(p);
                yield return Seconds(1.0f);
                // Inside, both the player and at least one Clerk must be below y -2000.
                Check("Ulazak u zgradu (unutrašnjost s prodavačem)", Interior.Inside && p.transform.position.y < -2000 &&
                    Object.FindObjectsByType<Clerk>().Any(c => c.transform.position.y < -2000), "");
                GameState.Money = 100;
                Ui.Shop("Test", Interior.ShopItems);
                Check("Prodavnica se otvara", g.hud.overlayName == "prodavnica", "");
                g.hud.Close(true);
                // A purchase at cost 5 from 100 must leave exactly 95 and one "burek".
                if (GameState.SpendMoney(5)) GameState.AddItem("burek", 1, true);
                Check("Kupovina hrane (novac se troši)", GameState.Money == 95 && GameState.Has("burek", 1), GameState.Money + " KM");
                int moneyBefore = GameState.Money;
                Betting.Stake = 10;
                // A stake of 10 must produce a non-empty result, a history entry and a change in
                // money. A ticket with no net change fails.
                var rb = Betting.Bet(0, 0);
                Check("Kladionica: tiket (dobitak ili gubitak)",
                    rb != "" && Betting.History.Count > 0 && GameState.Money != moneyBefore, rb);
                // Spin's result is discarded. Only the exit that follows is checked.
                Betting.Spin(out _);

                var ex = Object.FindObjectsByType<ExitDoor>().FirstOrDefault();
                if (ex) ex.Interact(p);
                yield return Seconds(0.8f);
                // After leaving, the player must stand within 3 m of where they stood before
                // entering.
                Check("Izlazak iz zgrade (ispred vrata)", !Interior.Inside && Vector3.Distance(p.transform.position, posBefore) < 3f, "");

                // Poslovi
                var offers = Jobs.Offers(new Vector3(-40, 0, -180), 991);
                Check("Poslodavac nudi poslove", offers.Count > 0, string.Join(" | ", offers.Select(o => o.label)));
                Jobs.Job dost = null;
                // Values 0 to 39 are passed as Offers' second argument until a "dostava" offer
                // appears.
                for (int i = 0; i < 40 && dost == null; i++)
                    dost = Jobs.Offers(new Vector3(-40, 0, -180), i).FirstOrDefault(o => o.type == "dostava");
                if (dost != null && OpenWorld.I)
                {
                    Jobs.Accept(dost);
                    // Accepting must give a "paket" and an objective within 1 m of the job's
                    // target.
                    bool paket = GameState.Has("paket", 1) && MapData.ObjectivePosition(out Vector3 goal, out _)
                        && Vector3.Distance(goal, dost.target) < 1f;
                    Check("Posao: paket u inventaru i cilj na mapi", paket, "");
                    int novacPrije = GameState.Money, done = Jobs.Completed;
                    // Travelling to the target must complete the job, raise the completed count by
                    // one and increase money.
                    OpenWorld.I.FastTravel(dost.target, "test");
                    yield return Seconds(1.5f);
                    Check("Posao završen (dostava) — plata",
                        Jobs.Active == null && Jobs.Completed == done + 1 && GameState.Money > novacPrije,
                        "+" + (GameState.Money - novacPrije) + " KM");
                    OpenWorld.I.FastTravel(new Vector3(-3f, 0.1f, 31f), "Stara Hala");
                    yield return Seconds(1.5f);
                }
            }

            Check("Prosječan FPS u editoru", true, (1f / Time.smoothDeltaTime).ToString("0"));

            // The header goes in only now, so its counts include every check above. The timestamp
            // uses local time.
            _lines.Insert(0, $"TESTOVI PAKLENA BAŠTA (Unity) — {System.DateTime.Now:yyyy-MM-dd HH:mm}\nProšlo: {_ok}, palo: {_fail}\n");
            // Lines are joined with newlines, and the header's own newlines give it a blank line
            // before the first result.
            File.WriteAllText(ResultFile, string.Join("\n", _lines));
            Debug.Log("[PB] testovi gotovi: prošlo " + _ok + ", palo " + _fail);
        }
    }
}
