/*
 * Runs in-game betting on made-up football matches and boxing fights plus a three-reel slot
 * machine, and builds the windows for these and for the item and car shops. Betting keeps shared
 * static lists of open matches, open fights and the latest ticket lines. Each bet spends money
 * through GameState, draws a random result from the stored probabilities, pays stake times odds on
 * a hit, records the line and replaces the played entry with a fresh one. Each Ui button action
 * ends by calling its own window method again, so balance, odds and history are redrawn from
 * current state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalriVan
{
    /// <summary>
    /// Fiktivno klađenje na fudbalske mečeve i boks, te aparat. Klađenje je samo dio igre:
    /// izmišljeni klubovi i borci, a ulaže se isključivo novac iz igre.
    /// </summary>
    public static class Betting
    {
        public class Match
        {
            public string a, b;
            /// <summary>
            /// Chances of home win, draw and away win; NewMatch makes them sum to 1, and Bet treats
            /// them as consecutive intervals of one uniform roll.
            /// </summary>
            public float p1, px, p2;
            /// <summary>
            /// Decimal odds paid on a winning pick: 0.9 divided by the matching probability, but
            /// never below 1.05.
            /// </summary>
            public float o1, ox, o2;
        }

        public class Fight
        {
            public string a, b;
            /// <summary>
            /// pa + pb is 1; a fight has no draw.
            /// </summary>
            public float pa, pb;
            public float oa, ob;
        }

        /// <summary>
        /// Filled to four entries by the static constructor; Bet replaces entries in place, so the
        /// count stays four.
        /// </summary>
        public static readonly List<Match> Matches = new List<Match>();
        /// <summary>
        /// Newest first, capped at five lines; match and fight tickets share it.
        /// </summary>
        public static readonly List<string> History = new List<string>();
        /// <summary>
        /// Applies to match and fight tickets only; the slot machine always charges 5.
        /// </summary>
        public static int Stake = 10;

        static readonly string[] Teams = {
            "FK Plamen", "NK Žarograd", "FK Kamengrad", "Sloga Pepeljevo", "FK Gavrani",
            "Iskra Iskrograd", "Olimpija Sumračje", "Rudar Mrkograd", "FK Grom", "Sokolovi",
            "Zvijezda Paklena", "NK Olujni"
        };
        public static readonly List<Fight> Fights = new List<Fight>();
        static readonly string[] Boxers = {
            "Munja Mujić", "Čelični Ćamil", "Kamena Šaka", "Divlji Dino", "Brzi Bero",
            "Teški Tomo", "Crni Kobac", "Lavlji Luka", "Gvozdeni Gane", "Ludi Ibro"
        };
        public static readonly string[] Symbols = { "7", "BAR", "★", "♦", "♣" };

        /// <summary>
        /// Tops the fight list up to three, so callers can index it before any fight exists.
        /// </summary>
        public static void EnsureFights()
        {
            while (Fights.Count < 3) Fights.Add(NewFight());
        }

        static Betting()
        {
            while (Matches.Count < 4) Matches.Add(NewMatch());
        }

        static Match NewMatch()
        {
            int i = Random.Range(0, Teams.Length);
            int j;
            // Redraws until the second team differs from the first, so a team never plays itself.
            do { j = Random.Range(0, Teams.Length); } while (j == i);
            float sa = Random.Range(0.6f, 1.6f), sb = Random.Range(0.6f, 1.6f);
            float margin = 0.24f + Random.Range(-0.04f, 0.05f);
            // Home strength gets a 10% boost. With sa = sb = 1.0 and margin 0.24: skew 1.1, left
            // 0.76, p1 = 0.836 / 2.1 ≈ 0.398, px = 0.24, p2 ≈ 0.362.
            float skew = sa * 1.1f;
            float left = 1 - margin;
            float p1 = left * skew / (skew + sb);
            float px = margin;
            float p2 = 1 - margin - p1;
            // Odds are 0.9 / p, so a fair pick returns about 0.9 per unit staked unless the 1.05
            // floor lifts it. For the example above: o1 ≈ 2.26, ox = 3.75, o2 ≈ 2.49.
            const float payout = 0.9f;
            return new Match
            {
                a = Teams[i], b = Teams[j],
                p1 = p1, px = px, p2 = p2,
                o1 = Mathf.Max(1.05f, payout / p1), ox = Mathf.Max(1.05f, payout / px), o2 = Mathf.Max(1.05f, payout / p2),
            };
        }

        /// Poslije tiketa na mjesto odigranog meča dolazi novi — broj mečeva u listi se nikad ne mijenja.
        public static string Bet(int matchIndex, int pick)
        {
            Match m = Matches[matchIndex];
            // Without enough money, nothing changes and the empty string is returned.
            if (!GameState.SpendMoney(Stake)) return "";
            float roll = Random.value;
            // Roll 0.5 with p1 0.398 and px 0.24 falls below 0.638, so the result is a draw (1).
            int res = roll < m.p1 ? 0 : roll < m.p1 + m.px ? 1 : 2;
            int ga, gb;
            if (res == 1)
            {
                // A draw shows the same score for both sides, from 0:0 to 2:2.
                ga = gb = Random.Range(0, 3);
            }
            else
            {
                int win = Random.Range(1, 4);
                // The loser gets fewer goals than the winner (0 to win − 1), so the score always
                // matches the drawn result.
                int lose = Random.Range(0, win);
                if (res == 0) { ga = win; gb = lose; } else { ga = lose; gb = win; }
            }
            float odd = pick == 0 ? m.o1 : pick == 1 ? m.ox : m.o2;
            string score = $"{m.a} {ga}:{gb} {m.b}";
            string line;
            if (pick == res)
            {
                // Stake 10 at odds 2.26 gives 22.6, which rounds to 23.
                int win = Mathf.RoundToInt(Stake * odd);
                GameState.AddMoney(win, "tiket je prošao");
                line = $"✔ {score} — DOBITAK {win} KM";
            }
            else
            {
                line = $"✘ {score} — tiket nije prošao (−{Stake} KM)";
            }
            History.Insert(0, line);
            // After inserting at the front, dropping index 5 keeps the five newest lines.
            if (History.Count > 5) History.RemoveAt(5);
            // Replacing in place keeps indices stable, so the index each button captured still
            // points at a valid slot.
            Matches[matchIndex] = NewMatch();
            return line;
        }

        static Fight NewFight()
        {
            int i = Random.Range(0, Boxers.Length);
            int j;
            do { j = Random.Range(0, Boxers.Length); } while (j == i);
            float sa = Random.Range(0.6f, 1.6f), sb = Random.Range(0.6f, 1.6f);
            // Plain strength ratio with no home bias. sa 1.2, sb 0.8 gives pa 0.6, pb 0.4, oa 1.5,
            // ob 2.25.
            float pa = sa / (sa + sb);
            float pb = 1f - pa;
            return new Fight
            {
                a = Boxers[i], b = Boxers[j], pa = pa, pb = pb,
                oa = Mathf.Max(1.05f, 0.9f / pa), ob = Mathf.Max(1.05f, 0.9f / pb),
            };
        }

        public static string BetFight(int index, int pick)
        {
            EnsureFights();
            Fight f = Fights[index];
            if (!GameState.SpendMoney(Stake)) return "";
            // Only this roll decides the winner. The knockout roll and its round (1 to 11) are
            // separate and only affect the text.
            bool aWins = Random.value < f.pa;
            int winner = aWins ? 0 : 1;
            string how = Random.value < 0.45f ? "nokautom u " + Random.Range(1, 12) + ". rundi" : "po bodovima";
            string name = (winner == 0 ? f.a : f.b);
            string line;
            if (pick == winner)
            {
                int win = Mathf.RoundToInt(Stake * (pick == 0 ? f.oa : f.ob));
                GameState.AddMoney(win, "boks tiket");
                line = $"✔ {name} pobjeđuje {how} — DOBITAK {win} KM";
            }
            else
            {
                line = $"✘ {name} pobjeđuje {how} — tiket nije prošao (−{Stake} KM)";
            }
            History.Insert(0, line);
            if (History.Count > 5) History.RemoveAt(5);
            Fights[index] = NewFight();
            return line;
        }

        /// <summary>Zavrti aparat. Vraća tekst sa simbolima i ažurira saldo.</summary>
        public static string Spin(out int win)
        {
            win = 0;
            if (!GameState.SpendMoney(5)) return "";
            int a = Random.Range(0, 5), b = Random.Range(0, 5), c = Random.Range(0, 5);
            // Each reel is uniform over five symbols, and index 0 is "7". Three sevens occur 1 in
            // 125 spins, and any other triple 4 in 125. A pair pays back the 5 stake in 60 of 125
            // spins. The expected win is 520 / 125 = 4.16 per spin.
            if (a == b && b == c) win = (a == 0 ? 100 : 30);
            else if (a == b || b == c || a == c) win = 5;
            if (win > 0) GameState.AddMoney(win, "aparat");
            return $"[ {Symbols[a]} | {Symbols[b]} | {Symbols[c]} ]";
        }
    }

    /// <summary>Otvara prozore za prodavnicu, kladionicu (mečevi i boks), aparat i salon automobila.</summary>
    public static class Ui
    {
        /// <summary>
        /// Null when no controller exists; every window method then returns without opening
        /// anything.
        /// </summary>
        static Hud H { get { return GameController.I ? GameController.I.hud : null; } }

        public static void Shop(string title, (string item, int price)[] items)
        {
            var hud = H; if (hud == null) return;
            var p = hud.OpenWindow("prodavnica", new Vector2(640, 600), title.ToUpperInvariant(), true);
            UiKit.Label(p, $"Novac: {GameState.Money} KM   ·   Inventar: {GameState.InventoryWeight:0.0}/{GameState.MaxTezina:0} kg", 19, Money);
            foreach (var e in items)
            {
                // Entries missing from ItemDB get no row.
                if (!ItemDB.Items.TryGetValue(e.item, out var it)) continue;
                var row = UiKit.Row(p, $"{it.name}  —  {e.price} KM");
                int pr = e.price;
                string iid = e.item;
                UiKit.Btn(row, "Kupi", () =>
                {
                    // If the price was taken but AddItem reports failure, the price is refunded.
                    // If the money cannot be spent, nothing happens.
                    if (GameState.SpendMoney(pr) && !GameState.AddItem(iid)) GameState.AddMoney(pr);
                    // Calling Shop again with the same arguments redraws the balance and inventory
                    // weight.
                    Shop(title, items); // osvježi prikaz
                }, 110, 36, 16);
            }
            UiKit.Btn(p, "Zatvori", () => hud.Close(), 200, 44, 19);
        }

        public static void Bets(string title)
        {
            var hud = H; if (hud == null) return;
            var p = hud.OpenWindow("kladionica", new Vector2(860, 760), title.ToUpperInvariant(), true);
            UiKit.Label(p, $"Novac: {GameState.Money} KM   ·   Ulog po tiketu:", 19, Money);
            var stakeRow = UiKit.HBox(p, 8);
            foreach (int s in new[] { 5, 10, 20, 50, 100 })
            {
                int ss = s;
                // The "● " marker shows the current stake. Picking a stake redraws the window so
                // the marker moves.
                UiKit.Btn(stakeRow.transform, (Betting.Stake == s ? "● " : "") + s + " KM",
                          () => { Betting.Stake = ss; Bets(title); }, 100, 34, 15);
            }
            for (int i = 0; i < Betting.Matches.Count; i++)
            {
                var m = Betting.Matches[i];
                // The closures need this copy. The for loop's i is a single variable, and by click
                // time it would equal Count.
                int mi = i;
                UiKit.Label(p, $"{m.a}  –  {m.b}", 19);
                var row = UiKit.HBox(p, 8);
                UiKit.Btn(row.transform, $"1  ({m.o1:0.00})", () => { Betting.Bet(mi, 0); Bets(title); }, 170, 34, 15);
                UiKit.Btn(row.transform, $"X  ({m.ox:0.00})", () => { Betting.Bet(mi, 1); Bets(title); }, 170, 34, 15);
                UiKit.Btn(row.transform, $"2  ({m.o2:0.00})", () => { Betting.Bet(mi, 2); Bets(title); }, 170, 34, 15);
            }
            // Called before listing so that three fight rows exist even if no fight bet has been
            // made yet.
            Betting.EnsureFights();
            UiKit.Label(p, "BOKS", 19, new Color(1f, 0.85f, 0.3f));
            for (int i = 0; i < Betting.Fights.Count; i++)
            {
                var f = Betting.Fights[i];
                int fi = i;
                var fRow = UiKit.HBox(p, 8);
                UiKit.Btn(fRow.transform, $"{f.a}  ({f.oa:0.00})", () => { Betting.BetFight(fi, 0); Bets(title); }, 270, 34, 15);
                UiKit.Btn(fRow.transform, $"{f.b}  ({f.ob:0.00})", () => { Betting.BetFight(fi, 1); Bets(title); }, 270, 34, 15);
            }
            if (Betting.History.Count > 0)
            {
                UiKit.Label(p, "Posljednji tiketi:", 16, UiKit.Muted);
                // Lines starting with "✔" are wins and use the money colour; losses are shown
                // reddish.
                foreach (var line in Betting.History)
                    UiKit.Label(p, line, 16, line.StartsWith("✔") ? Money : new Color(1f, 0.6f, 0.55f));
            }
            UiKit.Label(p, "Klađenje je ovdje samo dio igre (izmišljeni klubovi, novac iz igre).", 13, UiKit.Muted);
            UiKit.Btn(p, "Zatvori", () => hud.Close(), 200, 44, 19);
        }

        public static void Slot()
        {
            var hud = H; if (hud == null) return;
            var p = hud.OpenWindow("aparat", new Vector2(560, 400), "APARAT „SRETNA ZVIJEZDA“");
            UiKit.Label(p, $"Novac: {GameState.Money} KM   ·   Igra: 5 KM", 19, Money);
            UiKit.Label(p, "Tri ista: 30 KM (tri sedmice: 100 KM) · dva ista: 5 KM", 15, UiKit.Muted);
            // An empty _slotLast means no successful spin yet, so placeholder reels are shown.
            UiKit.Label(p, _slotLast == "" ? "[ ? | ? | ? ]" : _slotLast, 34, new Color(1f, 0.85f, 0.3f), TextAnchor.MiddleCenter);
            UiKit.Btn(p, "ZAVRTI", () =>
            {
                string s = Betting.Spin(out int win);
                // A spin refused for lack of money returns "", leaving the previous result on
                // screen.
                if (s != "") _slotLast = s + (win > 0 ? $"   +{win} KM" : "");
                Slot();
            }, 260, 46, 20);
            UiKit.Btn(p, "Zatvori", () => hud.Close(), 200, 44, 19);
        }

        public static void CarShop(string title)
        {
            var hud = H; if (hud == null) return;
            var p = hud.OpenWindow("salon", new Vector2(640, 520), title.ToUpperInvariant(), true);
            UiKit.Label(p, $"Novac: {GameState.Money} KM", 19, Money);
            foreach (var e in Interior.Cars)
            {
                var row = UiKit.Row(p, $"{e.name}  —  {e.price} KM");
                // Per-row copies captured by the buy closure.
                int t = e.type, pr = e.price;
                string nm = e.name;
                UiKit.Btn(row, "Kupi", () =>
                {
                    // The outcome is handled by Interior.BuyCar; this window only redraws
                    // afterwards.
                    Interior.BuyCar(t, pr, nm);
                    CarShop(title); // osvježi prikaz
                }, 110, 36, 16);
            }
            UiKit.Label(p, "Kupljeno auto čeka ispred salona, a pri sljedećem učitavanju igre parkirano je kod sjevernog izlaza iz početne zone.", 14, UiKit.Muted);
            UiKit.Btn(p, "Zatvori", () => hud.Close(), 200, 44, 19);
        }

        /// <summary>
        /// Colour for the balance line and winning ticket lines.
        /// </summary>
        static readonly Color Money = new Color(0.5f, 1f, 0.6f);
        /// <summary>
        /// Static, so the last spin stays visible when the slot window is reopened.
        /// </summary>
        static string _slotLast = "";
    }
}
