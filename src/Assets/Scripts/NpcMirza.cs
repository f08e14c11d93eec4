/*
 * Runs a camp character who patrols a looping waypoint route, halts to face the player when nearby
 * or talking, and offers a branching conversation. At Start it attaches a MirzaTalk component;
 * that component's Interact calls StartTalk, which locks the player's controls and passes the Hud
 * a dialog tree. The Hud's callback releases the controls again. BuildDialog rebuilds the tree on
 * every conversation from the current GameState quests, flags, decisions and items. Its option
 * actions then change that state, mostly through FinishMain and GiveBatteries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    public class NpcMirza : NpcBase
    {
        /// <summary>
        /// Optional camera point; StartTalk passes it to the player only when it is set.
        /// </summary>
        public Transform cinematic;
        public Hud hud;
        /// <summary>
        /// True from StartTalk until the Hud's closing callback, which keeps the character stopped
        /// and blocks MirzaTalk from starting a second conversation.
        /// </summary>
        public bool talking;
        /// <summary>
        /// Waypoints are visited in order and wrap around; with an empty list the character only
        /// stands and animates.
        /// </summary>
        public List<Vector3> route = new List<Vector3>();

        /// <summary>
        /// _i indexes route; _wait is the seconds of pause left at the waypoint just reached.
        /// </summary>
        int _i;
        float _wait;

        MirzaTalk _talk;

        void Start()
        {
            Setup("Mirza", "Mirza", new Color(0.8f, 1f, 0.8f), "Amar");
            // The component is added at runtime and given a back-reference; until npc is set,
            // CanInteract stays false.
            _talk = gameObject.AddComponent<MirzaTalk>();
            _talk.npc = this;
        }

        void Update()
        {
            // The player is searched for each frame until one is found.
            if (player == null) player = FindAnyObjectByType<PlayerController>();

            // A missing player counts as not near, so patrolling continues.
            bool near = player && Vector3.Distance(transform.position, player.transform.position) < 4f;
            // Talking or proximity overrides patrolling, and the early return also freezes the
            // _wait countdown while the player stands close.
            if (talking || near)
            {
                Stop();
                if (player) FaceTowards(player.transform.position, 6f);
                // A player who is only near gets a facing character without the talk animation.
                anim.SetTalk(talking);
                Animate();
                return;
            }
            anim.SetTalk(false);

            if (route.Count > 0)
            {
                // When MoveTo reports true, the index advances and wraps: with 3 waypoints, _i 2
                // becomes (2+1)%3 = 0. The character then pauses for 2 to 5 seconds.
                if (_wait > 0f) { _wait -= Time.deltaTime; Stop(); }
                else if (MoveTo(route[_i], 1.4f)) { _i = (_i + 1) % route.Count; _wait = Random.Range(2f, 5f); }
            }
            Animate();
        }

        public void StartTalk(PlayerController p)
        {
            talking = true;
            p.controlsLocked = true;
            if (cinematic) p.SetCinematic(cinematic);
            hud.StartDialog("Mirza", BuildDialog(), "start", () =>
            {
                talking = false;
                p.controlsLocked = false;
                // The cinematic is cleared even when none was set at the start.
                p.SetCinematic(null);
            });
        }

        public Dictionary<string, DialogNode> BuildDialog()
        {
            var d = new Dictionary<string, DialogNode>();
            // Quest states are read once here, so a quest accepted mid-conversation only changes
            // the options on the next talk.
            var glavna = GameState.GetQuest("glavna_1");
            var baterije = GameState.GetQuest("sporedna_baterije");

            // The intro flag is added only by the "sta" and "oni" options. Leaving before choosing
            // either of them replays this intro next time.
            if (!GameState.Flag("upoznao_mirzu"))
            {
                d["start"] = new DialogNode("Polako, polako… Ne prilazi brzo, mislio sam da si jedan od njih. Ti si onaj iz hale? Ležao si tamo dva dana. Ja sam Mirza.", new DialogOption("Gdje sam ja? Šta se desilo?", "sta"), new DialogOption("Ko su „oni“?", "oni"));
                d["sta"] = new DialogNode("Ovo je Paklena Bašta. Bila je to fabrika, pa skladište, a onda je ograđeno i niko više nije smio ni blizu. Jedne noći sirena, plavo svjetlo… i grad je utihnuo.", new DialogOption("Dalje.", "posao", () => GameState.Flags.Add("upoznao_mirzu")));
                d["oni"] = new DialogNode("Ljudi u crnom s crvenim trakama. Čuvaju garažu na istoku i nikog ne puštaju. Jedan je i sad tamo, pazi se.", new DialogOption("Razumijem.", "posao", () => GameState.Flags.Add("upoznao_mirzu")));
                d["posao"] = new DialogNode("Slušaj. U skladištu su dokumenti iz projekta zbog kojeg je sve ovo počelo. Ključ drži stražar u garaži. A ako si spretan… na stražnjoj strani skladišta ima otvoren prozor, visoko, iznad sanduka.",
                    new DialogOption("Donijet ću ti te dokumente.", "kraj", () => GameState.SetQuest("glavna_1", QuestState.Aktivna)),
                    new DialogOption("Prvo moram razmisliti.", "kraj"));
                d["kraj"] = new DialogNode("Ovdje sam, kod vatre. I… pokupi baterije ako naiđeš na njih. Radio mi je jedina veza s vanjskim svijetom.", new DialogOption("[Kraj razgovora]", ""));
                return d;
            }

            // Ponovljeni razgovor — tekst ovisi o stanju u kojem je igrač došao.
            var root = new DialogNode(Greeting());
            // Branch options are appended in a fixed order (main quest, batteries, north gate),
            // and "Moram ići." always comes last.
            d["start"] = root;

            // At most one main-quest branch applies; carrying the documents is tested before the
            // plain Aktivna case, so the hand-over wins over the reminder.
            if (glavna == QuestState.Dostupna)
            {
                root.options.Add(new DialogOption("Idem po dokumente iz skladišta.", "prihvati", () => GameState.SetQuest("glavna_1", QuestState.Aktivna)));
                d["prihvati"] = new DialogNode("Ključ je u garaži, na stolu iza stražara. Ili probaj prozor sa stražnje strane. Čuvaj glavu.", new DialogOption("[Kraj razgovora]", ""));
            }
            else if (glavna == QuestState.Aktivna && GameState.Has("dokumenti_projekta", 1))
            {
                root.options.Add(new DialogOption("Našao sam dokumente.", "dokumenti"));
                // Both answers lead to FinishMain; only the argument differs, and it decides
                // whether the documents leave the inventory.
                d["dokumenti"] = new DialogNode("Bože dragi… projekat BAŠTA. Tvoje ime je na prvoj stranici, Amare. Daj mi ih, sakrit ću ih na sigurno. Ili… možda ih je bolje da ih ti čuvaš?",
                    new DialogOption("Uzmi ih, Mirza. Vjerujem ti.", "predao", () => FinishMain(true)),
                    new DialogOption("Zadržat ću ih. Ne znam još kome da vjerujem.", "zadrzao", () => FinishMain(false)));
                d["predao"] = new DialogNode("Hvala ti. Neću te iznevjeriti. Ovo spominje „Laboratoriju 7“ ispod grada. Sjeverna kapija vodi tamo.", new DialogOption("[Kraj razgovora]", ""));
                d["zadrzao"] = new DialogNode("…Razumijem. Pametno, valjda. Pročitaj ih onda dobro: spominju „Laboratoriju 7“ ispod grada. Sjeverna kapija vodi tamo.", new DialogOption("[Kraj razgovora]", ""));
            }
            else if (glavna == QuestState.Aktivna)
            {
                root.options.Add(new DialogOption("Gdje je opet ključ?", "podsjetnik"));
                d["podsjetnik"] = new DialogNode("Garaža na istoku, sto iza stražara. Ako čučneš i ostaneš iza njegovih leđa, možda te ne primijeti. Prozor skladišta je sa stražnje, sjeverne strane.", new DialogOption("Hvala.", ""));
            }

            // The battery branch is checked independently of the main quest, so both can appear
            // together.
            if (baterije == QuestState.Dostupna)
            {
                root.options.Add(new DialogOption("Treba li ti pomoć s radiom?", "radio"));
                d["radio"] = new DialogNode("Trebaju mi tri baterije. Ljudi su ih ostavljali svuda — po halama, autima, kutijama.", new DialogOption("Naći ću ih.", "", () => GameState.SetQuest("sporedna_baterije", QuestState.Aktivna)), new DialogOption("Možda kasnije.", ""));
            }
            else if (baterije == QuestState.Aktivna && GameState.Has("baterija", 3))
            {
                root.options.Add(new DialogOption("Donio sam ti baterije.", "baterije"));
                // GiveBatteries runs as this option's action, removing the same three batteries
                // the condition above checked for.
                d["baterije"] = new DialogNode("E, svaka čast! Da vidimo… [šum] …„ponavljam, zona Bašta je zatvorena, nikome ne…“ [šum]. Dakle, neko je još vani. Evo ti malo hrane, zaslužio si.", new DialogOption("[Kraj razgovora]", "", GiveBatteries));
            }

            // FinishMain sets glavna_2 to Aktivna, so this question first appears in the
            // conversation after the documents are handled.
            if (GameState.GetQuest("glavna_2") == QuestState.Aktivna)
            {
                root.options.Add(new DialogOption("Šta je iza sjeverne kapije?", "kapija"));
                d["kapija"] = new DialogNode("Grad. Ili ono što je ostalo od njega. Za metro ti trebaju tri osigurača: jedan je u kolibi u šumi na zapadu, jedan nosi KOMANDANT u fabrici na istoku — taj je opasan, pazi na njegov udar o tlo — a treći je u gradskoj prodavnici. I čuvaj se sirene: kad zaurla, sakrij se u neku zgradu.", new DialogOption("Razumijem.", ""));
            }

            root.options.Add(new DialogOption("Moram ići.", ""));
            return d;
        }

        string Greeting()
        {
            // A missing "dokumenti" decision leaves dec null, which falls through to the default
            // greeting.
            GameState.Decisions.TryGetValue("dokumenti", out var dec);
            if (dec == "predao") return "Dokumenti su na sigurnom, Amare. Kad budeš spreman, kreni prema sjevernoj kapiji.";
            if (dec == "zadrzao") return "Još uvijek nosiš te papire? Pazi na njih.";
            return "Opet ti. Vatra još gori. Šta trebaš?";
        }

        public void GiveBatteries()
        {
            GameState.RemoveItem("baterija", 3);
            GameState.SetFlag("baterije_predane");
            GameState.SetQuest("sporedna_baterije", QuestState.Zavrsena);
            Audio.I.Play("misija", 1f, 1f);
        }

        /// <summary>
        /// Closes glavna_1, opens glavna_2 and hands over the gate key. It also stores the choice
        /// under Decisions "dokumenti", which Greeting reads later.
        /// </summary>
        public void FinishMain(bool gave)
        {
            GameState.Decisions["dokumenti"] = gave ? "predao" : "zadrzao";
            if (gave) GameState.RemoveItem("dokumenti_projekta", 1);
            GameState.Flags.Add("dokumenti_predani");
            GameState.SetFlag("glavna_1_razgovor");
            GameState.SetQuest("glavna_1", QuestState.Zavrsena);
            GameState.SetQuest("glavna_2", QuestState.Aktivna);
            GameState.AddItem("kljuc_kapije", 1, false);
            GameState.Say("Mirza ti je dao ključ sjeverne kapije.");

            // Side quests are promoted only from Dostupna, so ones already active or finished keep
            // their state.
            if (GameState.GetQuest("sporedna_antene") == QuestState.Dostupna)
                GameState.SetQuest("sporedna_antene", QuestState.Aktivna);
            if (GameState.GetQuest("sporedna_lejla") == QuestState.Dostupna)
            {
                GameState.SetQuest("sporedna_lejla", QuestState.Aktivna);
                GameState.Say("Radio hvata poziv u pomoć: djevojka je zarobljena u stambenom bloku u gradu.");
            }
            Audio.I.Play("misija", 1f, 1f);
        }
    }

    public class MirzaTalk : Interactable
    {
        public NpcMirza npc;
        /// <summary>
        /// The check blocks interaction while a conversation is open, and also when the
        /// back-reference is missing.
        /// </summary>
        public override bool CanInteract => npc != null && !npc.talking;
        public override string Prompt => "Razgovaraj s Mirzom";
        public override void Interact(PlayerController p) => npc.StartTalk(p);
    }
}
