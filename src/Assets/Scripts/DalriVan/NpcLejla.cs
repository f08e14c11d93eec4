/*
 * Gives the NPC Lejla a dialog tree whose branch depends on game-state flags, plus an interactable
 * that opens it while locking player controls. A watcher polls flags every half second to mark the
 * courtyard clear once three hunters are defeated, and to mirror the city-gate door flag. A siren
 * event repeatedly makes nearby non-police enemies hunt the player while outdoors, until a signal
 * flag ends it. A fixed-seed Perlin noise and integer hash library supplies repeatable terrain
 * values. GameState flags and quests are the state these parts share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    // ---------- Lejla ----------
    public class NpcLejla : NpcBase
    {
        /// <summary>
        /// Set by LejlaTalk while a conversation is open; Update passes it to the animator, and
        /// CanInteract refuses a second conversation while it is true.
        /// </summary>
        public bool talking;
        void Start()
        {
            Setup("Lejla", "Lejla", new Color(1, .85f, .95f), "Amar");
            gameObject.AddComponent<LejlaTalk>().npc = this;
            agent.enabled = false;
            // Checked only in Start, so a rescue during play moves her to this spot only after the
            // object starts again.
            if (GameState.Flag("lejla_spasena"))
                transform.position = new Vector3(-7, .05f, 9);
        }
        void Update()
        {
            // Retried every frame until a player exists.
            if (player == null) player = FindAnyObjectByType<PlayerController>();
            if (player) FaceTowards(player.transform.position, 3f);
            anim.Set(0, true);
            anim.SetTalk(talking);
        }
        /// <summary>
        /// Builds a fresh tree on each call, so the branch reflects the flags when the talk begins.
        /// Branches are tested in order: rescued, courtyard not yet clear, cleared. Each returns a
        /// "start" node, the key LejlaTalk opens.
        /// </summary>
        public Dictionary<string, DialogNode> Dialog()
        {
            var d = new Dictionary<string, DialogNode>();
            if (GameState.Flag("lejla_spasena"))
            {
                d["start"] = new DialogNode("Hvala ti još jednom, Amare. Mirza i ja držimo radio upaljen. Ako nađeš put u Laboratoriju 7… vrati se živ.",
                    new DialogOption("Hoću.", ""));
                return d;
            }
            if (!GameState.Flag("lejla_cisto"))
            {
                d["start"] = new DialogNode("Šššš! Lovci su još vani, u dvorištu. Ne mogu izaći dok ih ima. Možeš li ih ti srediti?",
                    new DialogOption("Sredit ću ih.", "", () => GameState.SetQuest("sporedna_lejla", QuestState.Aktivna)),
                    new DialogOption("Ko si ti?", "ko"));
                d["ko"] = new DialogNode("Lejla. Radila sam u laboratoriji kao tehničarka… dok nije zaurlala sirena. Znam šifre za neka vrata — ali prvo me izvuci odavde.",
                    new DialogOption("Idem po lovce.", "", () => GameState.SetQuest("sporedna_lejla", QuestState.Aktivna)));
                return d;
            }
            // Reached only when the courtyard is clear but she is not yet rescued; picking the
            // option sets lejla_spasena, so later talks get the thank-you branch.
            d["start"] = new DialogNode("Dvorište je čisto?! Ne mogu vjerovati. Evo — uzmi ovo, meni više ne treba. I zapamti: KOMANDANT u fabrici je otporan na vatru, kombinuj moći.",
                new DialogOption("Idi kod Mirze, kod vatre u dvorištu Stare Hale. Tamo si sigurna.", "", () =>
                {
                    GameState.SetFlag("lejla_spasena");
                    GameState.SetQuest("sporedna_lejla", QuestState.Zavrsena);
                    Audio.I.Play("misija");
                }));
            return d;
        }
    }

    public class LejlaTalk : Interactable
    {
        public NpcLejla npc;
        public override bool CanInteract => npc != null && !npc.talking;
        public override string Prompt => "Razgovaraj s Lejlom";
        public override void Interact(PlayerController p)
        {
            npc.talking = true; p.controlsLocked = true;
            // The callback undoes both locks set on the line above.
            GameController.I.hud.StartDialog("Lejla", npc.Dialog(), "start", () => { npc.talking = false; p.controlsLocked = false; });
        }
    }

    // ---------- Nadzor napretka + sporedni zadaci ----------
    public class QuestWatcher : MonoBehaviour
    {
        /// <summary>
        /// Starts at 0, so the first check runs on the first frame, then every 0.5 s.
        /// </summary>
        float _t;
        void Update()
        {
            _t -= Time.deltaTime;
            if (_t > 0) return;
            _t = .5f;
            // Lejla: 3 lovca u dvorištu
            if (!GameState.Flag("lejla_cisto"))
                if (Enumerable.Range(0, 3).All(i => GameState.Flag("porazen_lejla_" + i)))
                { GameState.SetFlag("lejla_cisto"); GameState.Say("Dvorište stambenog bloka je čisto. Lejla te čeka unutra."); }
            if (!GameState.Flag("kapija_otvorena") && GameState.Flag("vrata_kapija_grada")) GameState.SetFlag("kapija_otvorena");
        }
    }

    // ---------- Događaji okoline: Sirena ----------
    public class SirenEvent : MonoBehaviour
    {
        /// <summary>
        /// _next counts down only while no siren runs; if the quest gate is unmet at 0 it keeps
        /// going negative, so the siren starts as soon as the gate opens. _active is the seconds
        /// left in the current siren.
        /// </summary>
        float _next = 240f, _active;
        public static bool Active;
        void Update()
        {
            var p = GameController.I ? GameController.I.player : null; if (!p) return;
            // Cancels a running siren and blocks all later ones.
            if (GameState.Flag("signal_ugasen")) { _active = 0; Active = false; return; }
            if (_active > 0)
            {
                _active -= Time.deltaTime;
                // agresivni su stalno dok je na otvorenom
                var open = !Physics.Raycast(p.transform.position + Vector3.up * 2.1f, Vector3.up, 25f, ~0, QueryTriggerInteraction.Ignore);
                // True on the frame _active sits within one frame's time above a multiple of 3, so
                // alerts pulse near 24, 21 … 3 s remaining.
                if (open && Mathf.Repeat(_active, 3f) < Time.deltaTime)
                    foreach (var e in Enemy.All.Where(e => e && !e.IsDead && !e.police && Vector3.Distance(e.transform.position, p.transform.position) < 60f))
                        e.Alert(p.transform.position);
                if (_active <= 0) { Active = false; GameState.Say("Sirena je utihnula."); }
                return;
            }
            _next -= Time.deltaTime;
            if (_next <= 0 && GameState.Chapter >= 1 && GameState.GetQuest("glavna_1") == QuestState.Zavrsena)
            {
                // Next siren 300–420 s later; each lasts 25 s.
                _next = UnityEngine.Random.Range(300f, 420f); _active = 25f; Active = true;
                GameState.Say("SIRENA! Svi neprijatelji u blizini te traže — sakrij se pod krov!");
                // Three wails at 0, 1.4 and 2.8 s.
                for (int i = 0; i < 3; i++) Invoke(nameof(Wail), i * 1.4f);
            }
        }
        void Wail() { Audio.I.Play("uzbuna", 1, .55f); }
    }

    // ---------- Perlin šum (deterministički) za teren ----------
    public static class WNoise
    {
        /// <summary>
        /// The 256-entry permutation is stored twice so P[P[X+1]+Y+1] can reach index 255+255+1 =
        /// 511 without wrapping.
        /// </summary>
        static readonly int[] P = new int[512];
        static WNoise()
        {
            var rng = new System.Random(1666);
            var p = new int[256]; for (int i = 0; i < 256; i++) p[i] = i;
            // Fisher–Yates shuffle; the fixed seed makes the table, and so the terrain, identical
            // every run.
            for (int i = 255; i > 0; i--) { int j = rng.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            for (int i = 0; i < 512; i++) P[i] = p[i & 255];
        }
        /// <summary>
        /// Quintic 6t⁵−15t⁴+10t³, flat in first and second derivative at 0 and 1.
        /// </summary>
        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float L(float a, float b, float t) => a + (b - a) * t;
        static float Grad(int h, float x, float y)
        {
            // The low three bits pick one of eight gradient directions, dotted with the offset.
            switch (h & 7)
            {
                case 0: return x + y; case 1: return -x + y; case 2: return x - y; case 3: return -x - y;
                case 4: return x; case 5: return -x; case 6: return y; default: return -y;
            }
        }
        public static float Noise(float x, float y)
        {
            // Floor keeps negatives right: x = −0.3 gives xi = −1, xf = 0.7; & 255 turns −1 into
            // 255, so the pattern tiles every 256 units.
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float xf = x - xi, yf = y - yi;
            int X = xi & 255, Y = yi & 255;
            float u = Fade(xf), v = Fade(yf);
            int aa = P[P[X] + Y], ab = P[P[X] + Y + 1], ba = P[P[X + 1] + Y], bb = P[P[X + 1] + Y + 1];
            float r = L(L(Grad(aa, xf, yf), Grad(ba, xf - 1, yf), u), L(Grad(ab, xf, yf - 1), Grad(bb, xf - 1, yf - 1), u), v);
            // The blended value is mapped from roughly −1..1 to 0..1 and clamped.
            return Mathf.Clamp01(r * .5f + .5f);
        }
        public static float Fbm(float x, float y, int oct)
        {
            float sum = 0, amp = .5f, norm = 0;
            // Each octave multiplies frequency by 2.03 and halves amplitude; dividing by norm
            // (0.875 for three octaves) keeps the result in 0..1. oct = 0 gives 0/0.
            for (int i = 0; i < oct; i++) { sum += Noise(x, y) * amp; norm += amp; x = x * 2.03f + 17.1f; y = y * 2.03f - 9.3f; amp *= .5f; }
            return sum / norm;
        }
        public static float Ridged(float x, float y, int oct)
        {
            float sum = 0, amp = .5f, norm = 0;
            // Folding at 0.5 makes mid-values peak at 1; squaring sharpens the ridges.
            for (int i = 0; i < oct; i++) { float n = 1f - Math.Abs(Noise(x, y) * 2 - 1); sum += n * n * amp; norm += amp; x = x * 2.1f + 5.3f; y = y * 2.1f - 1.7f; amp *= .5f; }
            return sum / norm;
        }
        // visokokvalitetan hash po celobrojnim koordinatama (deterministički)
        public static uint Hash(int a, int b, int c = 0)
        {
            unchecked
            {
                // Wrapping multiplies spread each coordinate; the xor-shift and multiply below mix
                // high bits into low ones.
                uint h = (uint)(a * 374761393) + (uint)(b * 668265263) + (uint)(c * 1442695041) + 1013904223u;
                h = (h ^ (h >> 13)) * 1274126177u;
                return h ^ (h >> 16);
            }
        }
        /// <summary>
        /// The low 24 bits over 2^24 give [0, 1) exactly in float; 0xFFFFFF yields 0.99999994.
        /// </summary>
        public static float Rand(int a, int b, int c = 0) => (Hash(a, b, c) & 0xFFFFFF) / (float)0x1000000;
        /// <summary>
        /// Smoothstep: 0 at or below e0, 1 at or above e1, 0.5 halfway; e0 equal to e1 divides by
        /// zero.
        /// </summary>
        public static float Smooth(float e0, float e1, float x) { float t = Mathf.Clamp01((x - e0) / (e1 - e0)); return t * t * (3 - 2 * t); }
    }
}
