/*
 * Tracks police pursuit as a single heat value that maps to 0–5 stars through fixed thresholds.
 * Report adds heat for witnessed offences, or with a 35 % chance when unwitnessed, and Escalate
 * forces a minimum star level. Tick lowers heat each frame at a rate that depends on the player's
 * situation, and Clear and Arrest reset it. Gaining stars adds to a bounty stored as a string in
 * GameState.Decisions, and StarsChanged reports changes. Officer hits fill an arrest meter, and a
 * full meter triggers Arrest.
 */
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>
    /// Sistem policijskih zvjezdica (0 do 5★).
    /// Prekršaji povećavaju toplinu potjere; s vremenom se smiruje,
    /// najbrže kad je igrač skriven, a najsporije pod nadzorom policije.
    /// </summary>
    public static class Law
    {
        /// <summary>
        /// Only Report checks this switch.
        /// </summary>
        public static bool Enabled = true;
        public static float Drunk;     // sekunde pijanstva
        public static float Heat;      // ukupna toplina potjere
        /// <summary>
        /// Stars count the thresholds reached: heat 50 passes 15 and 45, giving 2 stars.
        /// </summary>
        static readonly float[] Thr = { 15f, 45f, 90f, 150f, 230f };  // prag za 1..5★
        /// <summary>
        /// Each officer hit adds 0.34, so the third hit (1.02) arrests. Tick drains the meter by
        /// 0.25 per second.
        /// </summary>
        static float _arrest;
        static string _lastWhat = "";
        /// <summary>
        /// Starts far in the past so the first report always shows a message.
        /// </summary>
        static float _lastMsg = -99f;

        public static event System.Action<int> StarsChanged;

        public static int Stars
        {
            get
            {
                int s = 0;
                for (int i = 0; i < Thr.Length; i++) if (Heat >= Thr[i]) s = i + 1;
                return s;
            }
        }

        public static void Reset()
        {
            Heat = 0f;
            _arrest = 0f;
            _lastWhat = "";
        }

        /// <summary>Ima li svjedoka: gradski dio huba i naselja (ne dvorište ni stara hala).</summary>
        public static bool InSettlement(Vector3 p)
        {
            // Requires an area named "Centralni grad" in MapData.Areas, because First throws when
            // none matches.
            return MapData.Areas.First(a => a.name == "Centralni grad").r.Contains(new Vector2(p.x, p.z))
                || (OpenWorld.I != null && OpenWorld.I.TownAt(p) != null);
        }

        // ---------------- prekršaji ----------------
        public static void Report(string what, float heat, Vector3 pos)
        {
            if (!Enabled) return;
            // There is a witness when the spot is in a settlement or a living officer is within 70
            // m; the squared distance avoids a square root.
            bool witness = InSettlement(pos) || Enemy.All.Any(e => e && e.police && !e.IsDead &&
                (e.transform.position - pos).sqrMagnitude < 70f * 70f);
            // An unwitnessed offence still counts 35 % of the time.
            if (!witness && Random.value > 0.35f) return;
            int before = Stars;
            // Heat is capped at 300, above the 5-star threshold of 230.
            Heat = Mathf.Min(300f, Heat + heat);
            // The same offence repeated within 6 s shows no new message; a different offence
            // always shows one.
            if (what != _lastWhat || Time.time - _lastMsg > 6f)
            {
                GameState.Say("POLICIJA: " + what + "!");
                _lastMsg = Time.time; _lastWhat = what;
            }
            int now = Stars;
            // Bounty grows by 80 per star gained: heat 10 → 50 goes from 0 to 2 stars, adding 160.
            if (now > before) { Bounty += 80 * (now - before); StarsChanged?.Invoke(now); }
        }

        /// <summary>Podiže potjeru barem na zadani broj zvjezdica.</summary>
        public static void Escalate(int minStars)
        {
            minStars = Mathf.Clamp(minStars, 1, 5);
            // Heat is only ever raised here: Escalate(3) sets it to 91 unless it is already at
            // least 91.
            if (Heat < Thr[minStars - 1] + 1f)
            {
                int before = Stars;
                Heat = Thr[minStars - 1] + 1f;
                if (Stars > before) { Bounty += 80 * (Stars - before); StarsChanged?.Invoke(Stars); }
            }
        }

        public static void Clear(string msg = null)
        {
            bool had = Heat > 0f;
            Heat = 0f; _arrest = 0f;
            // The event fires only when there was heat to clear.
            if (had) StarsChanged?.Invoke(0);
            if (msg != null) GameState.Say(msg);
        }

        // ---------------- napadaj i hapšenje ----------------
        public static void OfficerHit(Enemy e)
        {
            var p = GameController.I ? GameController.I.player : null;
            if (p == null || p.dead) return;
            p.TakeDamage(e.damage, e.transform.position);
            _arrest += 0.34f;
            if (_arrest >= 1f) Arrest(p);
        }

        public static void Arrest(PlayerController p)
        {
            // The fine is 40 + 60 per star, capped at the player's money: 3 stars and 500 KM costs
            // 220.
            int fine = Mathf.Min(GameState.Money, 40 + Stars * 60);
            if (fine > 0) GameState.SpendMoney(fine);
            if (p.driving) p.driving.Exit();
            // Health is raised to at least 40 % of the maximum, never lowered.
            GameState.Health = Mathf.Max(GameState.Health, GameState.MaxHealth * 0.4f);
            // Stars are read before Clear zeroes them, so the message can mention a serious
            // offence.
            int had = Stars;
            Clear();
            // ToList takes a copy of the list before temporary officers are destroyed.
            foreach (var e in Enemy.All.Where(x => x && x.police).ToList())
                if (!e.IsDead && e.isTemp) Object.Destroy(e.gameObject);
            if (Poi.Nearest(PlaceKind.Policija, p.transform.position, out var kp))
            {
                p.cc.enabled = false;
                p.transform.position = kp.pos + Vector3.up * 0.2f;
                p.velocity = Vector3.zero;
                p.cc.enabled = true;
            }
            GameState.Say($"UHAPŠEN! Kazna {fine} KM{(had >= 3 ? " (teški prekršaj)" : "")}. Pušten si — drži se zakona.");
        }

        public static void HunterKilled(Enemy e)
        {
            // A bounty hunter pays 120 and any other hunter 40; the bounty drops by half the
            // payout, and the setter clamps it at 0.
            int b = e.kind == "Lovac na glave" ? 120 : 40;
            GameState.AddMoney(b, "nagrada za plaćenika");
            if (Bounty > 0) Bounty -= b / 2;
        }

        public static int Bounty
        {
            // A missing or unparsable entry reads as 0.
            get => GameState.Decisions.TryGetValue("tjeralica", out var s) && int.TryParse(s, out var v) ? v : 0;
            // Stored clamped to 0–9000.
            set => GameState.Decisions["tjeralica"] = Mathf.Clamp(value, 0, 9000).ToString();
        }

        // ---------------- po okviru ----------------
        public static void Tick(float dt, bool seenByPolice, bool hidden)
        {
            // With no heat, the arrest meter is not drained either.
            if (Heat <= 0f) return;
            _arrest = Mathf.Max(0f, _arrest - dt * 0.25f);
            // smirivanje: skriven najbrže, pod nadzorom policije najsporije
            float decay = hidden ? 14f : seenByPolice ? 0.3f : 3.5f;
            int before = Stars;
            Heat = Mathf.Max(0f, Heat - decay * dt);
            if (before > 0 && Stars == 0) GameState.Say("Policija je izgubila trag. Potraga je gotova.");
            if (Stars < before) StarsChanged?.Invoke(Stars);
        }
    }
}
