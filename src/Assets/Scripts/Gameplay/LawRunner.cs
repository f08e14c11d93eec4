/*
 * Runs the wanted-level loop twice a second. Driving offences near a settlement go to Law.Report.
 * Law.Tick learns whether an alerted cop is near the player. While Law.Stars is above zero, police
 * come on foot and by car, and hunters appear once quest glavna_1 is Zavrsena or a bounty exists.
 * Every enemy comes from the static SpawnEnemy and is tracked in _cops or _hunters, which are
 * pruned each tick. PoliceCar calls back into SpawnOfficer so its officers join _cops. OnGUI draws
 * the drunk tint, the star row and the status lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    // Zakon: zvijezde tjeralice, potjere, plaćenici, lovac na glave i pijanstvo.
    public class LawRunner : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Start and fetched again in Update for as long as it is null.
        /// </summary>
        private PlayerController _p;
        /// <summary>
        /// Countdown to the next half-second tick. It starts at 0, so the first Update already runs
        /// a full tick.
        /// </summary>
        private float _t;
        /// <summary>
        /// Counts down by 0.5 per tick only while stars are shown. The first officer therefore
        /// arrives after six starred ticks, about 3 seconds.
        /// </summary>
        private float _spawnT = 3f;
        /// <summary>
        /// The first police car can come no sooner than about 20 starred seconds. After each car
        /// the timer resets to 30.
        /// </summary>
        private float _carT = 20f;
        private float _hunterT;
        /// <summary>
        /// Accumulated time that drives the blink of the star row.
        /// </summary>
        private float _flash;
        /// <summary>
        /// Makes the theft check fire only when the player gets into a different car, not on every
        /// tick spent driving it.
        /// </summary>
        private Drivable _lastCar;
        private readonly List<Enemy> _cops = new List<Enemy>();
        private readonly List<Enemy> _hunters = new List<Enemy>();
        /// <summary>
        /// Static, so every LawRunner shares one counter and dynamic enemy names never repeat.
        /// </summary>
        private static int _uid;
        private GameObject _root;

        void Start()
        {
            _p = GameController.I != null ? GameController.I.player : null;
            Law.Reset();
            _hunterT = Random.Range(70f, 130f);
            _root = new GameObject("Zakon");
            // Law.StarsChanged is static, so this subscription must be removed in OnDestroy.
            Law.StarsChanged += OnStars;
        }
        void OnDestroy()
        {
            Law.StarsChanged -= OnStars;
            if (_root) Destroy(_root);
        }
        /// <summary>
        /// When stars drop to zero, each living cop drops its target and is destroyed 10 seconds
        /// later. The list is cleared so the spawn cap starts from zero.
        /// </summary>
        void OnStars(int s)
        {
            if (s == 0)
            {
                foreach (var c in _cops)
                    if (c) { c.LoseTarget(); Destroy(c.gameObject, 10f); }
                _cops.Clear();
            }
        }

        public static Enemy SpawnEnemy(string type, Vector3 pos, string title = "")
        {
            var p = GameController.I != null && GameController.I.level != null
                ? GameController.I.level.transform : null;
            // The counter is incremented before use, so name and uid share a number: the first
            // call yields object Policajac_dyn1 with uid dyn1.
            var go = new GameObject(type + "_dyn" + (++_uid));
            // The level parent is optional, and world position is kept when it is set.
            if (p) go.transform.SetParent(p, true);
            go.transform.position = pos;
            var e = go.AddComponent<Enemy>();
            e.uid = "dyn" + _uid;
            e.isTemp = true;
            e.title = title;
            e.Configure(type);
            return e;
        }

        void Update()
        {
            // Drunkenness wears off every frame, even while the player is missing or dead.
            if (Law.Drunk > 0) Law.Drunk -= Time.deltaTime;
            if (_p == null)
            {
                _p = GameController.I != null ? GameController.I.player : null;
                return;
            }
            if (_p.dead) return;
            float dt = Time.deltaTime;
            _flash += dt;

            bool inside = Interior.Inside;
            _t -= dt;
            // Security gets real frame time every frame, ahead of the half-second throttle below.
            Security.Tick(dt, _p);
            if (_t > 0f) return;
            _t = 0.5f;

            Vector3 at = _p.transform.position;
            bool settlement = Law.InSettlement(at);

            // krađa vozila / krivično vožnje
            var car = _p.driving;
            if (car != null && car != _lastCar)
            {
                bool exam = Autoskola.IsExamCar(car);
                // A car counts as stolen when its index is below 900000, it is not an exam car,
                // and no active job of type vozac exists. Police cars get indexes 800000–800998,
                // so entering one also counts.
                bool stolen = car.index < 900000 && !exam
                              && (Jobs.Active == null || Jobs.Active.type != "vozac");
                if (stolen && settlement) Law.Report("Krađa automobila", 30f, at);
            }
            _lastCar = car;
            if (car != null && settlement)
            {
                // Speed is treated as metres per second. For example, 25 m/s becomes 90 km/h,
                // which is above 78 and gets reported.
                float kmh = Mathf.Abs(car.Speed) * 3.6f;
                // These three checks report again on every tick while the condition lasts, so each
                // is sent twice per second.
                if (kmh > 78f) Law.Report("Prebrza vožnja", 3.5f, at);
                if (Law.Drunk > 0.0f && kmh > 15f) Law.Report("Vožnja pod gutljajem", 4f, at);
                if (!Autoskola.Licensed && !Autoskola.IsExamCar(car) && kmh > 6f)
                    Law.Report("Vožnja bez vozačke dozvole", 2.5f, at);
            }
            // Destroyed enemies compare equal to null, so pruning here keeps the cap and the seen
            // check from counting them.
            _cops.RemoveAll(c => c == null || c.IsDead);
            _hunters.RemoveAll(c => c == null || c.IsDead);

            // Distance is compared squared (28 × 28 = 784). A cop still in Patrola state does not
            // count as seeing the player.
            bool seen = _cops.Any(c => c && (c.transform.position - at).sqrMagnitude < 28f * 28f
                        && c.state != Enemy.State.Patrola);
            // The 0.5 passed in matches the tick interval. The third argument is true when the
            // player is inside or Lab.Active is set.
            Law.Tick(0.5f, seen, inside || Lab.Active);

            // Nothing spawns while the player is inside or in the lab, but the offence reports and
            // Law.Tick above still run.
            if (inside || Lab.Active) return;
            int stars = Law.Stars;
            if (stars > 0)
            {
                // policijska jedinica
                _spawnT -= 0.5f;
                // Cap per star count: 1 star gives 3, 2 gives 5, 3 gives 7, 4 or more give 8.
                int cap = Mathf.Min(8, 1 + stars * 2);
                if (_cops.Count < cap && _spawnT <= 0)
                {
                    // Officers spawn 32 units away inside a settlement and 42 outside, using the
                    // looser on-foot ground rules.
                    if (Ground(at, settlement ? 32f : 42f, out var sp, true))
                    {
                        var cop = SpawnEnemy("Policajac", sp, "POLICAJAC");
                        _cops.Add(cop);
                        cop.Alert(at);
                        // Delay until the next officer: 1 star gives Lerp(5, 2, 0.2) = 4.4
                        // seconds, 5 stars give 2 seconds.
                        _spawnT = Mathf.Lerp(5f, 2f, stars / 5f);
                        // The alarm plays only when the first cop of a chase appears.
                        if (_cops.Count == 1) Audio.I.Play("uzbuna", 0.7f);
                    }
                }
                // policijski auto
                _carT -= 0.5f;
                // Ground is evaluated last, so the 80-unit flat-ground search runs only when the
                // star, timer and count checks pass.
                if (stars >= 3 && _carT <= 0f && _cops.Count < cap + 2
                    && Ground(at, 80f, out var csp, false))
                {
                    PoliceCar.Spawn(csp, at, this);
                    _carT = 30f;
                }
                // From 2 stars up, any patrolling cop is re-alerted to the player's current
                // position on every tick.
                foreach (var c in _cops)
                    if (c && c.state == Enemy.State.Patrola && stars >= 2) c.Alert(at);
            }

            // plaćenici / lovac na glavu
            bool huntOn = GameState.GetQuest("glavna_1") == QuestState.Zavrsena || Law.Bounty > 0;
            if (huntOn)
            {
                _hunterT -= 0.5f;
                if (_hunterT <= 0f)
                {
                    int bounty = Law.Bounty;
                    // With bounty 1500 the base is Lerp(190, 70, 0.5) = 130 seconds, randomised to
                    // 104–156. With no bounty it is 190.
                    _hunterT = Mathf.Lerp(190f, 70f, Mathf.Clamp01(bounty / 3000f)) * Random.Range(0.8f, 1.2f);
                    if (_hunters.Count < 4) SpawnHunters(at, bounty);
                }
                // odbaci udaljene
                foreach (var h in _hunters.ToList())
                    if (h && (h.transform.position - at).sqrMagnitude > 160f * 160f) Destroy(h.gameObject);
            }
        }

        /// <summary>Mjesto na tlu otprilike `dist` od tačke: pješak smije na neravno, auto treba ravno.</summary>
        static bool Ground(Vector3 around, float dist, out Vector3 pos, bool pjesak)
        {
            // Up to 12 random tries on a ring of dist × 0.85–1.15. For dist 32 that is 27.2 to
            // 36.8 units out.
            for (int i = 0; i < 12; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                pos = around + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * dist * Random.Range(0.85f, 1.15f);
                // Casts from 60 units above the candidate, 200 units down, on all layers, ignoring
                // triggers.
                if (!Physics.Raycast(pos + Vector3.up * 60f, Vector3.down, out var hit, 200f, -1, QueryTriggerInteraction.Ignore)) continue;
                if (hit.normal.y < (pjesak ? 0.7f : 0.9f) || hit.point.y < OpenWorld.WaterLevel + 0.3f) continue; // ni zid ni voda
                // On foot the spot may be 6 units above or below the centre; a car allows only 3.
                if (Mathf.Abs(hit.point.y - around.y) > (pjesak ? 6f : 3f)) continue;                            // ni krov
                pos = hit.point + Vector3.up * 0.1f;
                return true;
            }
            // On failure pos falls back to the centre and the callers skip that spawn.
            pos = around;
            return false;
        }

        public void SpawnHunters(Vector3 around, int bounty)
        {
            // Integer division: with bounty 3200 at level 6 this is 1 + 2 + 1 = 4, clamped to 3.
            int n = Mathf.Clamp(1 + bounty / 1500 + (GameState.Level >= 6 ? 1 : 0), 1, 3);
            // Only iteration 0 can become the marshal, and only with a 30% roll once bounty
            // reaches 800 or level reaches 5.
            bool marshal = (bounty >= 800 || GameState.Level >= 5) && Random.value < 0.3f;
            string[] names = { "Rade", "Zlatan", "Džemo", "Bobo", "Sulejman", "Vlado" };
            int made = 0;
            // Stops early once _hunters holds 4, even if fewer than n were made.
            for (int i = 0; i < n && _hunters.Count < 4; i++)
            {
                if (Ground(around, Random.Range(36f, 52f), out var sp, true))
                {
                    bool m = marshal && i == 0;
                    var h = SpawnEnemy(m ? "Lovac na glave" : "Plaćenik", sp,
                        m ? "LOVAC NA GLAVE " + names[Random.Range(0, names.Length)] : "PLAĆENIK");
                    _hunters.Add(h);
                    h.Alert(around);
                    made++;
                }
            }
            // The message shows only if at least one hunter spawned. The mercenary text shows at
            // least 300 KM.
            if (made > 0)
                GameState.Say(marshal
                    ? $"LOVAC NA GLAVE te je pronašao! Tjeralica: {bounty} KM."
                    : $"Plaćenici su te pronašli! ({made}) — tjeralica na tebe: {Mathf.Max(bounty, 300)} KM.");
        }

        /// <summary>
        /// Called from PoliceCar. Officers it adds count against the foot-cop cap.
        /// </summary>
        public Enemy SpawnOfficer(Vector3 pos)
        {
            var e = SpawnEnemy("Policajac", pos, "POLICAJAC");
            _cops.Add(e);
            if (_p) e.Alert(_p.transform.position);
            return e;
        }

        // --- efekti + zvijezde ---
        private GUIStyle _st, _small;
        /// <summary>
        /// Stars and status wait for a player, but the drunk tint is drawn even while a menu is
        /// open.
        /// </summary>
        void OnGUI()
        {
            if (_p == null) return;
            if (Law.Drunk > 0)
            {
                // Drunk at 30 or more pulses alpha between 0.07 and 0.21. Drunk 15 halves that
                // range.
                float a = Mathf.Clamp01(Law.Drunk / 30f) * (0.14f + 0.07f * Mathf.Sin(Time.time * 2.3f));
                GUI.color = new Color(0.9f, 0.7f, 0.2f, a);
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
                GUI.color = Color.white;
            }
            var hud = GameController.I != null ? GameController.I.hud : null;
            if (hud != null && hud.MenuOpen) return;
            // Styles are built lazily here because GUI.skin can only be read inside OnGUI.
            if (_st == null)
            {
                _st = new GUIStyle(GUI.skin.label)
                { fontSize = 30, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperCenter };
                _small = new GUIStyle(GUI.skin.label)
                { fontSize = 15, alignment = TextAnchor.UpperCenter, normal = { textColor = new Color(1f, 0.85f, 0.85f) } };
            }
            // Scale is screen height / 1080 times UiScale, clamped to 0.6–2. Width is divided back
            // so centring works in scaled units.
            float scale = Mathf.Clamp(Screen.height / 1080f * Settings.UiScale, 0.6f, 2f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            float w = Screen.width / scale;
            int s = Law.Stars;
            float y = 8f;
            if (s > 0)
            {
                // Alternates 0.3 seconds blue and 0.3 seconds red.
                bool blink = Mathf.Repeat(_flash, 0.6f) < 0.3f;
                _st.normal.textColor = blink ? new Color(0.35f, 0.55f, 1f) : new Color(1f, 0.25f, 0.2f);
                // Needs Stars to be at most 5; otherwise the count of hollow stars would be
                // negative.
                string stars = "TRAŽEN  " + new string('★', s) + new string('☆', 5 - s);
                GUI.Label(new Rect(w / 2f - 220f, y, 440f, 40f), stars, _st);
                y += 34f;
            }
            var lines = new List<string>();
            if (s > 0) lines.Add("Pobjegni iz vida policije ili se sakrij u zgradu/hotel");
            int b = Law.Bounty;
            if (b > 0) lines.Add($"Tjeralica na tebe: {b} KM (plati u policijskoj stanici)");
            string sec = Security.Status();
            // An empty status string means no line is shown.
            if (sec != "") lines.Add(sec);
            foreach (var l in lines)
            {
                GUI.Label(new Rect(w / 2f - 330f, y, 660f, 22f), l, _small);
                y += 20f;
            }
            // Resets the matrix so later OnGUI drawing is not scaled.
            GUI.matrix = Matrix4x4.identity;
        }
    }
}
