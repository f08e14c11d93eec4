/*
 * Runs the driving-school progression as a chain of game-state flags. Paying for the medical sets
 * au_ljekarski and enrolling sets au_upisan. A graded theory test sets au_teorija or
 * au_teorija_pao, and a passed drive sets vozacka_B and grants the license item. The theory test
 * draws ten shuffled questions from the bank and redraws its window after each answer, keeping
 * progress in static fields. The practical exam takes the Jobs.Active slot, and Tick, which
 * accumulates Time.deltaTime and so expects per-frame calls, moves the shared Exam record from
 * boarding the car through four checkpoints until Pass or Fail clears both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>
    /// Autoškola: ljekarsko → upis+školarina → teorija na terminalu (poligon pitanja) →
    /// praktična vožnja s instruktorom (brzina -> STOP -> parkiranje) → vozačka dozvola B.
    /// </summary>
    public static class Autoskola
    {
        /// <summary>
        /// Prices in KM, charged through GameState.SpendMoney; the two retake prices are charged
        /// only once the matching failure flag has been set.
        /// </summary>
        public const int PriceMedical = 30;
        public const int PriceSchool = 250;
        public const int PriceRetakeTheory = 10;
        public const int PriceRetakeDrive = 40;

        static readonly Color Money = new Color(0.5f, 1f, 0.6f);
        static readonly Color Gold = new Color(1f, 0.85f, 0.3f);

        /// <summary>
        /// Set only by Pass, so it stays false until the practical exam succeeds.
        /// </summary>
        public static bool Licensed => GameState.Flag("vozacka_B");
        /// <summary>
        /// Null when there is no GameController instance; the window-building methods return early
        /// in that case.
        /// </summary>
        static Hud H => GameController.I ? GameController.I.hud : null;

        /// <summary>
        /// Each entry's ok is a zero-based index into its answers, e.g. the first question has ok =
        /// 1, which selects "50 km/h".
        /// </summary>
        public static readonly Question[] Bank = {
            new Question("Najveća dopuštena brzina u naselju (ako znak ne kaže drugačije) je:", 1, "40 km/h","50 km/h","60 km/h","70 km/h"),
            new Question("Najveća dopuštena brzina na putu izvan naselja je:", 2, "60 km/h","70 km/h","80 km/h","100 km/h"),
            new Question("Najveća dopuštena brzina na autoputu je:", 3, "100 km/h","110 km/h","120 km/h","130 km/h"),
            new Question("Dopuštena koncentracija alkohola u krvi za iskusnog vozača je do:", 1, "0,0 ‰","0,3 ‰","0,8 ‰","1,2 ‰"),
            new Question("Crveno svjetlo na semaforu znači:", 0, "Stani i čekaj zeleno","Uspori i prođi ako je slobodno","Prođi uz trubljenje","Samo skreni desno"),
            new Question("Znak STOP obavezuje vozača da:", 2, "uspori na 10 km/h","pogleda lijevo i prođe","se potpuno zaustavi i propusti vozila","upali žmigavac"),
            new Question("Sigurnosni pojas je obavezan:", 3, "samo vozaču","vozaču i suvozaču","samo van naselja","svim putnicima u vozilu"),
            new Question("Na raskrsnici bez znakova prednost ima vozilo koje dolazi:", 1, "s lijeve strane","s desne strane","najbrže","iz veće ulice"),
            new Question("Telefon tokom vožnje smiješ koristiti:", 2, "ako je razgovor kratak","u gradskoj vožnji","samo s handsfree uređajem","kad nema saobraćaja"),
            new Question("Pješak je stupio na obilježeni pješački prijelaz. Vozač mora:", 0, "propustiti pješaka","pritisnuti sirenu","ubrzati da prođe prvi","prijeći preko znaka"),
            new Question("Zbog magle ili noći obavezno je:", 1, "dugo svjetlo uvijek","upaljena odgovarajuća svjetla","samo pozicijska svjetla","vožnja bez svjetala"),
            new Question("Kad ti se vozilo pokvari na putu, prvo:", 2, "izađeš i odeš po pomoć","ostaneš u vozilu","upališ sva četiri žmigavca i postaviš sigurnosni trougao","upališ samo kratka svjetla"),
            new Question("Najmanja dopuštena dubina šare ljetne gume je:", 1, "0,5 mm","1,6 mm","3 mm","5 mm"),
            new Question("Vozačku dozvolu B kategorije možeš dobiti najranije sa:", 3, "15 godina","16 godina","17 godina","18 godina"),
            new Question("Sigurnosni razmak prema vozilu ispred treba biti takav da:", 0, "možeš bezbjedno zaustaviti vozilo","vidiš samo registarsku tablicu","je manji od 5 metara","ne zavisi od brzine"),
            new Question("Znak „Ustupanje prvenstva prolaza“ (obrnuti trougao) znači da moraš:", 2, "stati uvijek","ubrzati","propustiti vozila na glavnom putu","skrenuti desno"),
        };
        /// <summary>
        /// The params array lets the answers follow the correct index inline in the constructor
        /// call.
        /// </summary>
        public class Question { public string q; public string[] a; public int ok; public Question(string q,int ok,params string[] a){this.q=q;this.a=a;this.ok=ok;} }

        /// <summary>
        /// State of the single running theory test; calling OpenTheory again overwrites it, so only
        /// one test can be in progress.
        /// </summary>
        static List<Question> _test; static int _qi, _score; static bool _graded;

        public static void OpenTheory(bool graded)
        {
            // Sorting on random keys shuffles the bank, and Take(10) keeps ten distinct questions
            // out of the sixteen.
            var rnd = new System.Random();
            _test = Bank.OrderBy(_ => rnd.Next()).Take(10).ToList();
            _qi = 0; _score = 0; _graded = graded;
            TheoryQuestion();
        }
        static void TheoryQuestion()
        {
            // Without a HUD nothing is shown, and the test state simply stays where it is.
            var h = H; if (h == null) return;
            // Called again after every answer, so the window is rebuilt for each question; once
            // _qi reaches the count, the same window shows the result instead.
            Transform w = h.OpenWindow("teorija", new Vector2(780, 600), _graded ? "TEORIJSKI ISPIT" : "VJEŽBA: SAOBRAĆAJNI PROPISI", true);
            if (_qi >= _test.Count) { TheoryResult(w); return; }
            var q = _test[_qi];
            UiKit.Label(w, $"Pitanje {_qi + 1} / {_test.Count}   ·   tačnih: {_score}", 16, UiKit.Muted);
            UiKit.Label(w, q.q, 22, Color.white);
            for (int i = 0; i < q.a.Length; i++)
            {
                // The for-loop variable is shared by all the closures, so each button needs its
                // own copy of the index.
                int pick = i;
                // Every click advances to the next question whether or not it was right, so an
                // answer cannot be revised.
                UiKit.Btn(w, q.a[i], () => { if (pick == q.ok) _score++; _qi++; TheoryQuestion(); }, 620);
            }
            // Quitting closes the window without grading, so no pass or fail flag is set for an
            // abandoned exam.
            UiKit.Btn(w, "Odustani", () => h.Close(), 200, 36, 16);
        }
        static void TheoryResult(Transform w)
        {
            // Passing needs 8 correct answers, which is 80% of a ten-question test.
            var h = H; bool pass = _score >= 8;
            UiKit.Label(w, $"Rezultat: {_score} / {_test.Count}", 28, pass ? Money : new Color(1f, 0.6f, 0.55f));
            if (_graded)
            {
                if (pass)
                {
                    // This flag unlocks the driving step in Talk and makes TheoryTerminal refuse
                    // another test.
                    GameState.SetFlag("au_teorija"); GameState.AddXp(60, "teorijski ispit");
                    UiKit.Label(w, "POLOŽIO/LA SI TEORIJU! Idi kod instruktora Senada na praktični dio (vožnja).", 20, Gold);
                }
                else
                {
                    // Once set, this flag is never cleared here, so every later graded attempt
                    // before a pass costs PriceRetakeTheory.
                    GameState.SetFlag("au_teorija_pao");
                    UiKit.Label(w, $"Nisi prošao/la (potrebno je 8 tačnih). Ponovni pokušaj košta {PriceRetakeTheory} KM.", 19);
                }
            }
            else UiKit.Label(w, pass ? "Odlično, spreman/na si za pravi ispit!" : "Za prolaz treba 8 tačnih. Probaj opet.", 19);
            UiKit.Btn(w, "Zatvori", () => h.Close(), 200, 44);
        }

        // teorija odvija se na računaru u učionici autoškole
        public static void TheoryTerminal()
        {
            // Checks run in progression order, so each message names the first step that is still
            // missing.
            if (Licensed) { GameState.Say("Već imaš vozačku dozvolu."); return; }
            if (!GameState.Flag("au_upisan")) { GameState.Say("Prvo se upiši kod instruktora i uplati školarinu."); return; }
            if (GameState.Flag("au_teorija")) { GameState.Say("Teoriju si već položio/la. Javi se instruktoru za vožnju."); return; }
            // The fee applies only after a failure; if SpendMoney returns false, the test does not
            // open.
            if (GameState.Flag("au_teorija_pao") && !GameState.SpendMoney(PriceRetakeTheory))
            { GameState.Say($"Ponovni pokušaj košta {PriceRetakeTheory} KM."); return; }
            OpenTheory(true);
        }

        // razgovor s instruktorom
        public static void Talk(PlayerController p)
        {
            // Button callbacks call Talk again, so the window is rebuilt with fresh flags and
            // money after each purchase.
            var h = H; if (h == null) return;
            Transform w = h.OpenWindow("autoskola", new Vector2(760, 640), "AUTOŠKOLA „SIGURNI PUT“", true);
            UiKit.Label(w, $"Novac: {GameState.Money} KM", 19, Money);
            if (Licensed)
            {
                UiKit.Label(w, "Instruktor Senad: Čestitam, vozač B kategorije! Vozi pažljivo i drži se ograničenja.", 20, Gold);
                UiKit.Btn(w, "Zatvori", () => h.Close(), 200, 44);
                return;
            }
            // The flags are read once per render; the rows and buttons below reflect them only
            // until the next Talk call.
            bool med = GameState.Flag("au_ljekarski"), sch = GameState.Flag("au_upisan");
            bool th = GameState.Flag("au_teorija");
            UiKit.Label(w, "Instruktor Senad: Za B kategoriju treba: ljekarsko, upis, teorija i vožnja. Idemo redom.", 18, UiKit.Muted);
            UiKit.Label(w, (med ? "✔ " : "1. ") + "Ljekarsko uvjerenje (pregled u domu zdravlja)", 20, med ? Money : Color.white);
            // The callback refreshes the window even when SpendMoney fails, leaving the button in
            // place.
            if (!med) UiKit.Btn(w, $"Obavi ljekarski pregled — {PriceMedical} KM", () =>
            {
                if (GameState.SpendMoney(PriceMedical)) { GameState.SetFlag("au_ljekarski"); GameState.Say("Ljekarsko uvjerenje: sposoban za upravljanje vozilom."); }
                Talk(p);
            }, 520, 42, 18);
            UiKit.Label(w, (sch ? "✔ " : "2. ") + "Upis u autoškolu i školarina", 20, sch ? Money : Color.white);
            // Enrollment is offered only once the medical is done, which keeps the steps in order.
            if (!sch && med) UiKit.Btn(w, $"Upiši se i uplati školarinu — {PriceSchool} KM", () =>
            {
                if (GameState.SpendMoney(PriceSchool)) { GameState.SetFlag("au_upisan"); GameState.Say("Upisan/a si u autoškolu. Teoriju polažeš na računaru u učionici."); }
                Talk(p);
            }, 520, 42, 18);
            UiKit.Label(w, (th ? "✔ " : "3. ") + "Teorijski ispit — računar u učionici (10 pitanja, prolaz 8)", 20, th ? Money : Color.white);
            if (sch && !th) UiKit.Label(w, "Priđi računaru u učionici (E) i riješi test. Možeš prvo vježbati na kućnom računaru.", 16, UiKit.Muted);
            UiKit.Label(w, "4. Praktični ispit — vožnja s instruktorom (ograničenje 50 km/h, STOP znak, parkiranje)", 20, th ? Color.white : UiKit.Muted);
            if (th)
            {
                // Captured when the window is drawn: 40 after a failed drive, otherwise 0.
                int fee = GameState.Flag("au_voznja_pao") ? PriceRetakeDrive : 0;
                UiKit.Btn(w, fee > 0 ? $"Kreni na vožnju (ponovno) — {fee} KM" : "Kreni na praktični ispit", () =>
                {
                    // Charging is skipped while another job is active, because StartExam would
                    // then refuse to start; a failed payment returns early and leaves the window
                    // open.
                    if (fee > 0 && Jobs.Active == null && !GameState.SpendMoney(fee)) return;
                    StartExam(p); h.Close();
                }, 520, 42, 18);
            }
            UiKit.Label(w, "Savjet: izađi iz zgrade — auto autoškole čeka ispred vrata. Instruktor sjedi pored tebe.", 15, UiKit.Muted);
            UiKit.Btn(w, "Zatvori", () => h.Close(), 200, 44);
        }

        // ---------- vožnja: posao + praćenje ruta ----------
        class Exam
        {
            /// <summary>
            /// Resolved from Interior.LastCar on the first Tick after the player is outside; it
            /// stays null until then.
            /// </summary>
            public Transform car;
            public Drivable drv;
            /// <summary>
            /// The four route points; stage s targets cps[s - 1].
            /// </summary>
            public List<Vector3> cps = new List<Vector3>();
            public int stage;            // 0 = dođi do auta, 1..4 = GPS tačke
            /// <summary>
            /// Violation count; the exam fails when it exceeds 3.
            /// </summary>
            public int viol;
            /// <summary>
            /// t is elapsed driving time, speedT is time spent over the limit, stopT is time held
            /// still in the STOP zone, and msgT is the cooldown between speeding warnings.
            /// </summary>
            public float t, speedT, stopT, msgT;
            public bool routeBuilt;
            /// <summary>
            /// The current checkpoint marker; it is replaced at every stage.
            /// </summary>
            public GameObject beacon;
        }
        /// <summary>
        /// The single active exam, or null when none is running.
        /// </summary>
        static Exam E;

        public static void Reset() { E = null; }
        /// <summary>
        /// True only for the Drivable captured by the running exam.
        /// </summary>
        public static bool IsExamCar(Drivable d) { return E != null && E.drv == d; }
        /// <summary>
        /// Returns -1 when no exam is running.
        /// </summary>
        public static int ExamStage => E != null ? E.stage : -1;
        public static List<Vector3> ExamCheckpoints => E != null ? E.cps : null;

        public static void StartExam(PlayerController p)
        {
            // The exam itself occupies Jobs.Active, so it cannot run alongside another job.
            if (Jobs.Active != null) { GameState.Say("Prvo završi ili otkaži trenutni posao (kod poslodavca)."); return; }
            E = new Exam();
            Jobs.Active = new Jobs.Job
            {
                type = "ispit",
                label = "Praktični ispit: izađi iz zgrade i uđi u auto autoškole (parkiran ispred vrata)",
                target = Interior.Inside ? Interior.ReturnPos : (p ? p.transform.position : Vector3.zero),
                radius = 999f,
            };
            // ispit nema start oznaku — vodi do auta koji čeka ispred
            MapData.HasWaypoint = false;

            // When the player is indoors, the car is only queued, and Tick waits for
            // Interior.LastCar to be set. Outdoors, it spawns 5 m ahead, turned 90° from the
            // player's heading.
            if (Interior.Inside)
                Interior.QueueCar(1);
            else
            {
                Vector3 pos = p.transform.position + p.transform.forward * 5f;
                Interior.LastCar = Interior.SpawnCar(1, pos, p.transform.eulerAngles.y + 90f, true);
            }
            GameState.Say("Instruktor Senad: Auto te čeka ispred. Uđi (E), mirno kreni i prati žutu zvjezdicu.");
            GameState.RaiseQuests();
        }

        // spušta tačku na tlo (zanemaruje triggere)
        static Vector3 Ground(Vector3 p)
        {
            // Casts down from 60 m above the point over 200 m, covering surfaces from 60 m above
            // to 140 m below; on a miss, the point is returned unchanged.
            if (Physics.Raycast(p + Vector3.up * 60f, Vector3.down, out var hit, 200f, -1, QueryTriggerInteraction.Ignore))
                p.y = hit.point.y;
            return p;
        }
        // ruta ispita niz ulicu uz koju auto stoji: oznaka, STOP, nazad do oznake, parking kraj polazišta
        static List<Vector3> MakeRoute(Vector3 s)
        {
            // The forward vector is flattened so that the route stays level before Ground drops
            // each point.
            Vector3 f = E.car.forward; f.y = 0f; f.Normalize();
            // Points at 50 m and 100 m ahead (the STOP point), back to 50 m, then 4 m from the
            // start for parking.
            return new List<Vector3> { Ground(s + f * 50f), Ground(s + f * 100f), Ground(s + f * 50f), Ground(s + f * 4f) };
        }
        static string StageLabel(Exam e)
        {
            // The default branch covers stage 4, the parking step.
            switch (e.stage)
            {
                case 0: return "Praktični ispit: uđi u auto autoškole (E) — parkiran je ispred vrata";
                case 1: return "Ispit: vozi do prve oznake, najviše 50 km/h";
                case 2: return "Ispit: STOP znak! Zaustavi se potpuno na oznaci (brzina 0)";
                case 3: return "Ispit: vozi do treće oznake, najviše 50 km/h";
                default: return "Ispit: vrati se na polazište i parkiraj se (stani na oznaci)";
            }
        }
        static void Beacon(Exam e, Jobs.Job j, Vector3 pos)
        {
            // Destroying the previous marker keeps only one beacon in the scene.
            if (e.beacon) Object.Destroy(e.beacon);
            e.beacon = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            e.beacon.name = "ispit_oznaka";
            // Without a collider, the car can drive straight through the marker.
            Object.Destroy(e.beacon.GetComponent<Collider>());
            // Parenting to the job root lets Pass and Fail remove the beacon by destroying the
            // root.
            e.beacon.transform.SetParent(j.root.transform, true);
            // A Unity cylinder is 2 units tall, so a y scale of 6 makes it 12 m tall; centred 6 m
            // up, it stands on the ground point.
            e.beacon.transform.position = pos + Vector3.up * 6f;
            e.beacon.transform.localScale = new Vector3(5f, 6f, 5f);
            // Semi-transparent emissive yellow; Mats.Solid shares one material instance for this
            // colour key.
            e.beacon.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(1f, .85f, .2f, .5f), .9f, 0, true);
        }
        static void SetStage(Exam e, Jobs.Job j, int s)
        {
            e.stage = s;
            j.label = StageLabel(e);
            // Stage 0 has no checkpoint, so only stages 1 to 4 move the target and the beacon.
            if (s >= 1 && s <= 4) { j.target = e.cps[s - 1]; Beacon(e, j, j.target); }
            GameState.RaiseQuests();
        }
        static void Fail(Jobs.Job j, string why)
        {
            // Destroying the root also removes the beacon.
            if (j.root) Object.Destroy(j.root);
            Jobs.Active = null; E = null;
            // This flag makes the next drive attempt cost PriceRetakeDrive in Talk.
            GameState.SetFlag("au_voznja_pao");
            GameState.Say("Instruktor Senad: " + why + $" Ispit nije položen. Ponovni pokušaj košta {PriceRetakeDrive} KM.");
            GameState.RaiseQuests();
        }
        static void Pass(Jobs.Job j)
        {
            if (j.root) Object.Destroy(j.root);
            Jobs.Active = null;
            // The violation count is read before E is cleared, for the message.
            int v = E != null ? E.viol : 0; E = null;
            GameState.SetFlag("vozacka_B");
            // The item is granted only if it is not already held, so there is never a duplicate
            // license.
            if (!GameState.Has("vozacka", 1)) GameState.AddItem("vozacka", 1);
            GameState.AddXp(220, "vozačka dozvola");
            GameState.Say(v == 0 ? "ČESTITAMO! Savršena vožnja — dobio/la si vozačku dozvolu B kategorije!"
                                 : $"ČESTITAMO! Položio/la si vožnju ({v} greška/e) — vozačka dozvola B kategorije je tvoja!");
            Audio.I.Play("klik", 0.9f, 1.4f);
            GameState.RaiseQuests();
        }

        public static void Tick(Jobs.Job j, PlayerController p)
        {
            // If the exam record was dropped, for example by Reset, the job is released too.
            if (E == null) { Jobs.Active = null; return; }
            Exam e = E;
            // The root is created lazily so that Beacon always has a parent to attach to.
            if (j.root == null) j.root = new GameObject("Posao_ispit");

            // faza 0: čeka se da učenik uđe u auto autoškole (parkiran ispred zgrade)
            if (e.car == null)
            {
                // Nothing happens while the player is indoors or before a car exists.
                if (Interior.Inside || Interior.LastCar == null) return;
                e.car = Interior.LastCar;
                e.drv = e.car.GetComponent<Drivable>();
                if (e.drv == null) { Fail(j, "Auto nije dostupan."); return; }
                // The route is built from where the car stands when picked up, before the player
                // moves it.
                Vector3 s = e.car.position;
                e.cps = MakeRoute(s);
                e.stage = 0;
                j.label = StageLabel(e);
                j.target = s;
                GameState.RaiseQuests();
                return;
            }
            // Unity's null check also catches a destroyed Drivable component.
            if (e.drv == null) { Fail(j, "Auto je nestao."); return; }
            float dt = Time.deltaTime;

            if (e.stage == 0)
            {
                // Before the player boards, the target follows the car wherever it is.
                j.target = e.car.position;
                if (p.driving == e.drv)
                {
                    // The timer starts only once the player is driving.
                    e.t = 0;
                    SetStage(e, j, 1);
                    GameState.Say("Instruktor Senad: Ruke na volan, kreni. Ograničenje je 50 km/h, prati žutu oznaku.");
                }
                return;
            }

            // Leaving the car at any stage after boarding fails the exam.
            if (p.driving != e.drv) { Fail(j, "Izašao/la si iz auta tokom ispita."); return; }
            e.t += dt; e.msgT -= dt;
            // 480 s, which is eight minutes of driving.
            if (e.t > 480f) { Fail(j, "Isteklo je vrijeme ispita."); return; }

            // prekoračenje brzine (traje 1.2 s + propisne tolerancije)
            float spd = Mathf.Abs(e.drv.Speed) * 3.6f;
            // Speed is converted from m/s to km/h, and Abs means reversing counts too.
            if (spd > 62f) // 50 + 12 km/h tolerancija na ispitu
            {
                e.speedT += dt;
                // speedT decays while under the limit, so brief spikes don't count; a violation
                // needs more than 1.2 s of net time over 62 km/h, then a 4 s cooldown follows.
                if (e.speedT > 1.2f && e.msgT <= 0f)
                {
                    e.viol++; e.msgT = 4f; e.speedT = 0f;
                    GameState.Say($"Instruktor Senad: Uspori! Ograničenje je 50, voziš {spd:0}. (greška {e.viol}/3)");
                }
            }
            else e.speedT = Mathf.Max(0f, e.speedT - dt);
            // With the check at > 3, the fourth violation is the one that fails.
            if (e.viol > 3) { Fail(j, "Previše grešaka u vožnji."); return; }

            // Stage is at least 1 here, so the index is valid.
            Vector3 tgt = e.cps[e.stage - 1];
            Vector3 from = e.car.position;
            // Horizontal distance only, so differences in height don't matter.
            float d2h = Vector2.Distance(new Vector2(from.x, from.z), new Vector2(tgt.x, tgt.z));

            switch (e.stage)
            {
                case 2: // STOP znak: mora stati potpuno na oznaci
                    // A full stop means staying under 3 km/h for more than 1.2 s within 11 m of
                    // the point.
                    if (d2h < 11f)
                    {
                        if (spd < 3f)
                        {
                            e.stopT += dt;
                            if (e.stopT > 1.2f) { e.stopT = 0; GameState.Say("Instruktor Senad: Dobro, tako se staje na STOP-u. Nastavi."); SetStage(e, j, 3); }
                        }
                        else
                        {
                            // Moving resets the hold timer, so the stop must be continuous.
                            e.stopT = 0;
                            // prošao/la prebrzo kroz zonu
                            if (d2h < 4f && spd > 12f)
                            { e.viol++; GameState.Say($"Instruktor Senad: Nisi stao/la na STOP znaku! (greška {e.viol}/3)"); SetStage(e, j, 3); }
                        }
                    }
                    break;
                case 4: // parkiranje na oznaci
                    // Parking passes on the first frame within 8 m and under 4 km/h; there is no
                    // hold time.
                    if (d2h < 8f && spd < 4f) { Pass(j); return; }
                    break;
                default:
                    // Stages 1 and 3 advance within 9 m at any speed.
                    if (d2h < 9f) SetStage(e, j, e.stage + 1);
                    break;
            }
        }
    }
}
