/*
 * Static lookup tables for the game's items, quests and skills. Each table is filled once, in
 * code, the first time its class is touched. Quests refer to items by their item ids and track
 * progress with flag strings. A quest also names the quests it unlocks, so the ids in these tables
 * must match one another. Two fixed lists give the quest order, one by progression and one grouped
 * by kind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    // ---------------- Stvari ----------------

    public class ItemDef
    {
        /// <summary>
        /// The id is the key in ItemDB.Items and the name other tables use to refer to this item.
        /// </summary>
        public string id, name, type, desc;
        public float weight;
        public int value;
        /// <summary>
        /// Only set for entries marked usable.
        /// </summary>
        public int heal;      // za jela/pića/ljekove
        public bool usable;
        /// <summary>
        /// Set only for the storage key, the project documents, the gate key, the fuses, the lab
        /// card and the licence.
        /// </summary>
        public bool story;
        public Color color;
    }

    public static class ItemDB
    {
        public static readonly Dictionary<string, ItemDef> Items = new Dictionary<string, ItemDef>();

        /// <summary>
        /// The dictionary indexer overwrites, so a second Add with the same id silently replaces
        /// the first entry.
        /// </summary>
        static void Add(string id, string name, string type, float weight, int value, string desc, Color color, bool usable = false, int heal = 0, bool story = false)
        {
            Items[id] = new ItemDef { id = id, name = name, type = type, weight = weight, value = value, desc = desc, color = color, usable = usable, heal = heal, story = story };
        }

        /// <summary>
        /// Runs once, before the first access to Items. The heal values match the amounts stated in
        /// each description.
        /// </summary>
        static ItemDB()
        {
            Add("kljuc_skladista", "Ključ skladišta", "ključ", 0.1f, 0, "Težak, zarđao ključ s privjeskom „SKL-3“. Otvara skladište u dvorištu.", new Color(0.85f, 0.7f, 0.2f), story: true);
            Add("dokumenti_projekta", "Dokumenti projekta BAŠTA", "misija", 0.3f, 0, "Fascikla s pečatom „STROGO POVJERLJIVO — PROJEKAT BAŠTA“. Na prvoj stranici je tvoje ime.", new Color(0.9f, 0.85f, 0.7f), story: true);
            Add("konzerva", "Konzerva graha", "hrana", 0.4f, 3, "Hladan, ali jestiv. Vraća 20 zdravlja.", new Color(0.6f, 0.6f, 0.65f), usable: true, heal: 20);
            Add("voda", "Flaša vode", "piće", 0.5f, 2, "Čista voda. Vraća 10 zdravlja.", new Color(0.4f, 0.7f, 1f), usable: true, heal: 10);
            Add("zavoj", "Sanitetski paket", "lijek", 0.2f, 8, "Zavoji i antiseptik. Vraća 45 zdravlja.", new Color(0.95f, 0.95f, 0.95f), usable: true, heal: 45);
            Add("baterija", "Baterija", "materijal", 0.2f, 4, "Još ima malo struje. Mirzi trebaju za radio.", new Color(0.3f, 0.8f, 0.3f));
            Add("klijesta", "Kliješta", "alat", 0.8f, 6, "Stara, ali čvrsta kliješta.", new Color(0.7f, 0.2f, 0.2f));
            Add("kljuc_kapije", "Ključ sjeverne kapije", "ključ", 0.1f, 0, "Mirzin stari ključ od lanca na sjevernoj kapiji.", new Color(0.7f, 0.7f, 0.75f), story: true);
            Add("osigurac", "Industrijski osigurač", "materijal", 0.6f, 15, "Teški osigurač s oznakom „L7“. Ulaz u Laboratoriju 7 traži tri ovakva.", new Color(0.95f, 0.75f, 0.2f), story: true);
            Add("kartica_lab", "Pristupna kartica L7", "misija", 0.05f, 0, "Plastična kartica s oznakom „L7 · NIVO 2“. Otvara vrata Komore subjekta.", new Color(0.3f, 0.8f, 1f), story: true);
            Add("trag_projekta", "Trag projekta BAŠTA", "kolekcionarski", 0.05f, 5, "Istrgnuta stranica iz izvještaja projekta BAŠTA.", new Color(0.8f, 0.2f, 0.2f));
            // The 50 energy in the description has no field in ItemDef; only heal is stored.
            Add("energetski_napitak", "Energetski napitak", "piće", 0.3f, 6, "Vraća 25 zdravlja i 50 energije za moći.", new Color(1f, 0.5f, 0.1f), usable: true, heal: 25);
            // Neither usable nor marked as a story item, with a value of 0.
            Add("paket", "Paket za dostavu", "misija", 1f, 0, "Zapakovana kutija s adresom. Odnesi je na odredište posla.", new Color(0.75f, 0.55f, 0.3f));
            Add("burek", "Burek", "hrana", 0.4f, 5, "Topao burek iz pekare. Vraća 35 zdravlja.", new Color(0.9f, 0.7f, 0.35f), usable: true, heal: 35);
            Add("sendvic", "Sendvič", "hrana", 0.3f, 4, "Sendvič sa sirom. Vraća 20 zdravlja.", new Color(0.95f, 0.85f, 0.5f), usable: true, heal: 20);
            Add("cevapi", "Ćevapi", "hrana", 0.5f, 9, "Porcija ćevapa u somunu sa lukom. Vraća 55 zdravlja.", new Color(0.8f, 0.5f, 0.3f), usable: true, heal: 55);
            Add("pizza", "Pizza", "hrana", 0.5f, 8, "Vruća pizza. Vraća 45 zdravlja.", new Color(0.95f, 0.65f, 0.25f), usable: true, heal: 45);
            Add("hamburger", "Hamburger", "hrana", 0.4f, 7, "Sočan hamburger. Vraća 40 zdravlja.", new Color(0.85f, 0.6f, 0.3f), usable: true, heal: 40);
            Add("sok", "Sok od narandže", "hrana", 0.3f, 3, "Hladan sok. Vraća 10 zdravlja.", new Color(1f, 0.6f, 0.15f), usable: true, heal: 10);
            // The age notice exists only in the name and description text. The entry itself
            // differs from other drinks only in its numbers.
            Add("pivo", "Pivo (18+)", "piće", 0.5f, 3, "Hladno pivo. Malo liječi, ali te zanese. Samo za punoljetne.", new Color(0.85f, 0.6f, 0.1f), usable: true, heal: 5);
            Add("rakija", "Rakija (18+)", "piće", 0.4f, 5, "Domaća šljivovica. Jaka! Samo za punoljetne.", new Color(0.9f, 0.75f, 0.35f), usable: true, heal: 8);
            Add("kafa", "Bosanska kafa", "piće", 0.2f, 2, "Vruća kafa iz džezve. Vraća 15 zdravlja.", new Color(0.35f, 0.2f, 0.1f), usable: true, heal: 15);
            Add("vozacka", "Vozačka dozvola B", "dokument", 0.05f, 0, "Vozačka dozvola B kategorije. Izdata nakon položenog teorijskog i praktičnog ispita.", new Color(0.85f, 0.9f, 1f), story: true);
            Add("tablica", "Registarska tablica", "kolekcionarski", 0.5f, 10, "Tablica „PB-666-A“. Neko je urezao: „ne vjeruj sireni“.", new Color(0.9f, 0.9f, 0.9f));
        }
    }

    // ---------------- Misije ----------------

    public class Objective
    {
        /// <summary>
        /// Text shown for the objective.
        /// </summary>
        public string text;
        /// <summary>
        /// Item id from ItemDB. When set, count says how many are needed.
        /// </summary>
        public string item;     // ciljni predmet
        /// <summary>
        /// Defaults to 1, so single-item objectives can leave it out.
        /// </summary>
        public int count = 1;
        public string flag;     // ciljni zastavica (za ne-predmetne ciljeve)
        /// <summary>
        /// Flag raised once the item part of the objective has been met.
        /// </summary>
        public string doneFlag; // zastavica koja se postavi kad je ovaj cilj MATERIJALNO ispunjen (predmet uzet)
        /// <summary>
        /// Defaults to an empty string, not null, so an objective without a hint can be shown as
        /// is.
        /// </summary>
        public string hint = ""; // savjet gdje neki cilj naći/odraditi — prikazuje se ispod cilja u Misijama
    }

    /// <summary>
    /// One quest. Objectives are kept in the order they are listed.
    /// </summary>
    public class QuestDef
    {
        public string id, name, kind, location, giver, desc;
        public int chapter;
        public int rewardXp;
        /// <summary>
        /// Maps item id to the quantity granted when the quest completes.
        /// </summary>
        public Dictionary<string, int> rewardItems = new Dictionary<string, int>();
        public List<Objective> objectives = new List<Objective>();
        /// <summary>
        /// Ids of quests listed as unlocked by this one. In the table below, those quests start as
        /// Zakljucana.
        /// </summary>
        public List<string> unlocks = new List<string>(); // misije koje se otključavaju
        /// <summary>
        /// Starting state. Of the quests below, two start locked, one starts active and the rest
        /// start available.
        /// </summary>
        public QuestState start;
    }

    public static class QuestDB
    {
        // Redoslijed objektivnih misija je HRONOLOŠKI (dokle igrač mora svaka da stigne).
        public static readonly List<string> ObjOrder = new List<string> { "glavna_1", "glavna_2", "sporedna_baterije", "sporedna_lejla", "sporedna_antene", "sporedna_tragovi", "glavna_3" };
        // Redoslijed za pregledanje — grupisan po vrsti: prvo glavne, pa sporedne.
        public static readonly List<string> Order = new List<string> { "glavna_1", "glavna_2", "glavna_3", "sporedna_baterije", "sporedna_lejla", "sporedna_antene", "sporedna_tragovi" };

        /// <summary>
        /// Display label for a quest state. Any value other than the four listed cases falls to the
        /// "Neuspješna" label.
        /// </summary>
        public static string StateName(QuestState s)
        {
            switch (s)
            {
                case QuestState.Zakljucana: return "Nije otključana";
                case QuestState.Dostupna: return "Dostupna";
                case QuestState.Aktivna: return "Aktivna";
                case QuestState.Zavrsena: return "Završena";
                default: return "Neuspješna";
            }
        }
        /// <summary>
        /// Quests keyed by id. Static field initializers run before the static constructor body, so
        /// the dictionary exists before it is filled.
        /// </summary>
        public static readonly Dictionary<string, QuestDef> Quests = new Dictionary<string, QuestDef>();

        /// <summary>
        /// One variable, q, is reused. Each block builds a new QuestDef and stores it under its id,
        /// giving seven quests, the same ids as both order lists.
        /// </summary>
        static QuestDB()
        {
            // P1 — Ključ skladišta
            var q = new QuestDef
            {
                id = "glavna_1", name = "Ključ skladišta", kind = "GLAVNA", chapter = 1,
                location = "Dvorište Stare Hale", giver = "Mirza", start = QuestState.Dostupna, rewardXp = 120,
                desc = "Mirza tvrdi da se u skladištu nalaze dokumenti koji objašnjavaju šta se desilo s gradom. Ključ je kod stražara u garaži. Možda postoji i drugi put unutra…"
            };
            // An item objective that also carries a doneFlag, so the flag can record progress
            // beyond holding the item.
            q.objectives.Add(new Objective { item = "kljuc_skladista", doneFlag = "u_skladistu", text = "Pronađi ključ skladišta (garaža na istoku) — ili nađi drugi ulaz", hint = "Garaža je istočno od vatre. Ključ SKL-3 leži na stolu u garaži (čučni i prikradi se stražaru iza leđa) ili ga uzmi od stražara." });
            q.objectives.Add(new Objective { item = "dokumenti_projekta", doneFlag = "dokumenti_predani", text = "Uđi u skladište i pronađi dokumente", hint = "Skladište je s druge strane dvorišta od garaže. Otključaj željezna vrata (E) i pretraži police u dnu hale." });
            q.objectives.Add(new Objective { flag = "glavna_1_razgovor", text = "Vrati se Mirzi kod vatre", hint = "Mirza je kod vatre u dvorištu. Priđi mu i pritisni E za razgovor." });
            q.rewardItems["zavoj"] = 1;
            // Lists glavna_2, which starts locked.
            q.unlocks.Add("glavna_2");
            Quests[q.id] = q;

            // P1 — Radio u mraku
            q = new QuestDef
            {
                id = "sporedna_baterije", name = "Radio u mraku", kind = "SPOREDNA", chapter = 1,
                location = "Dvorište Stare Hale", giver = "Mirza", start = QuestState.Dostupna, rewardXp = 60,
                desc = "Mirzin radio je jedini kontakt s vanjskim svijetom. Treba mu nekoliko baterija."
            };
            // The doneFlag here is the same string the next objective waits on, so one flag
            // completes both.
            q.objectives.Add(new Objective { item = "baterija", count = 3, doneFlag = "baterije_predane", text = "Sakupi 3 baterije", hint = "Baterije leže po dvorištu i u prostorijama (sjajni zeleni predmeti). Pritisni E da ih uzmeš." });
            q.objectives.Add(new Objective { flag = "baterije_predane", text = "Odnesi baterije Mirzi", hint = "Mirza je kod vatre. Razgovaraj s njim (E) da predaš baterije." });
            q.rewardItems["konzerva"] = 2;
            Quests[q.id] = q;

            // P2 — Put prema gradu
            q = new QuestDef
            {
                id = "glavna_2", name = "Put prema gradu", kind = "GLAVNA", chapter = 2,
                location = "Centralni grad", giver = "Mirza", start = QuestState.Zakljucana, rewardXp = 250,
                desc = "Dokumenti spominju „Laboratoriju 7“ ispod grada. Ulaz je u staroj metro stanici, ali vrata traže struju — tri industrijska osigurača. Jedan je u šumskoj kolibi, jedan kod KOMANDANTA u fabrici, jedan u gradskoj prodavnici."
            };
            q.objectives.Add(new Objective { flag = "kapija_otvorena", text = "Otvori sjevernu kapiju (ključ od Mirze ili HAKER)", hint = "Kapija na sjeveru dvorišta je zaključana. Ključ dobiješ od Mirze, ili je hakuj moći HAKER." });
            q.objectives.Add(new Objective { flag = "u_gradu", text = "Uđi u Centralni grad", hint = "Prođi kroz kapiju i prati zlatnu zvjezdicu i GPS liniju na mapi (M) do grada." });
            // Same pattern: the doneFlag equals the flag of the following objective, lab7_otvoren.
            q.objectives.Add(new Objective { item = "osigurac", count = 3, doneFlag = "lab7_otvoren", text = "Sakupi 3 osigurača (šuma, fabrika, grad)", hint = "Jedan osigurač je u šumskoj kolibi, jedan nosi KOMANDANT u fabrici (pobijedi ga), a treći leži na drvenom stolu u gradskoj PRODAVNICI: avenija desno (istok), zgrada sa žutim natpisom PRODAVNICA, ulaz sa strane avenije; unutra čuva Teški." });
            q.objectives.Add(new Objective { flag = "lab7_otvoren", text = "Ugradi osigurače na ulazu u metro (Laboratorija 7)", hint = "Metro M7 je na kraju avenije (sjever grada). Uđi kroz otvor, siđi do željeznih vrata i koristi panel pored njih (E)." });
            q.rewardItems["energetski_napitak"] = 2;
            // Lists glavna_3, which is also locked at start.
            q.unlocks.Add("glavna_3");
            Quests[q.id] = q;

            // P3 — Laboratorija 7
            q = new QuestDef
            {
                id = "glavna_3", name = "Laboratorija 7", kind = "GLAVNA", chapter = 3,
                location = "Laboratorija 7", giver = "—", start = QuestState.Zakljucana, rewardXp = 500,
                desc = "Vrata Laboratorije 7 su otvorena. Ispod grada čeka odgovor na pitanje ko je Amar zapravo."
            };
            q.objectives.Add(new Objective { flag = "lab_ulaz", text = "Uđi u Laboratoriju 7 (metro, sjever grada)", hint = "Vrata su otvorena. Priđi im i pritisni E da siđeš stepenicama." });
            q.objectives.Add(new Objective { item = "kartica_lab", doneFlag = "lab_kartica", text = "Nađi pristupnu karticu u serverskoj sobi", hint = "Prođi kroz hodnik; u serverskoj sobi (čuvari!) kartica leži na stolu uz terminal." });
            q.objectives.Add(new Objective { flag = "lab_dr_pobijedjen", text = "Pobijedi doktora Halilovića u Komori subjekta", hint = "Iza vrata na karticu je Komora. Čuvar projekta te čeka — pazi na njegove udarce." });
            q.objectives.Add(new Objective { flag = "poglavlje_3", text = "Pročitaj dosije „A.K.“ na glavnom terminalu", hint = "Terminal je na kraju Komore. Pritisni E." });
            // Has no reward items and no unlocks.
            Quests[q.id] = q;

            // P2 — Lejla u zgradi
            q = new QuestDef
            {
                id = "sporedna_lejla", name = "Lejla u zgradi", kind = "SPOREDNA", chapter = 2,
                location = "Centralni grad — stambeni blok", giver = "Radio poruka", start = QuestState.Dostupna, rewardXp = 150,
                desc = "Preko Mirzinog radija čuje se djevojka: zarobljena je u stambenom bloku u gradu, lovci kruže oko zgrade."
            };
            q.objectives.Add(new Objective { flag = "lejla_cisto", text = "Očisti dvorište stambenog bloka od lovaca", hint = "Stambeni blok je u zapadnom dijelu grada. Pobijedi tri lovca u dvorištu (prikradanje ili borba)." });
            q.objectives.Add(new Objective { flag = "lejla_spasena", text = "Razgovaraj s Lejlom", hint = "Lejla je u dvorištu stambenog bloka. Priđi joj i pritisni E." });
            q.rewardItems["zavoj"] = 2;
            Quests[q.id] = q;

            // P2 — Oči na nebu
            q = new QuestDef
            {
                id = "sporedna_antene", name = "Oči na nebu", kind = "SPOREDNA", chapter = 2,
                location = "Grad, fabrika, šuma", giver = "Mirza", start = QuestState.Dostupna, rewardXp = 180,
                desc = "Tri radio antene ometaju signal. HAKUJ ih (moć 1) da Mirza ponovo uhvati vanjski svijet — i da otkriješ cijelu mapu."
            };
            q.objectives.Add(new Objective { flag = "antena_1", text = "Hakuj antenu u šumi", hint = "Priđi anteni i koristi moć HAKER na njoj. Prati zvjezdicu na mapi (M)." });
            q.objectives.Add(new Objective { flag = "antena_2", text = "Hakuj antenu u industrijskoj zoni", hint = "Antena je u industrijskoj zoni, istočno od grada. Koristi moć HAKER." });
            q.objectives.Add(new Objective { flag = "antena_3", text = "Hakuj antenu na krovu u gradu", hint = "Antena je na krovu u gradu. Popni se i koristi moć HAKER." });
            // Has XP only; no reward items are set.
            Quests[q.id] = q;

            // P2 — Tragovi
            q = new QuestDef
            {
                id = "sporedna_tragovi", name = "Tragovi projekta", kind = "SPOREDNA", chapter = 2,
                location = "Cijela mapa", giver = "—", start = QuestState.Aktivna, rewardXp = 200,
                desc = "Po cijeloj Paklenoj Bašti razbacane su istrgnute stranice izvještaja. Pronađi svih 6."
            };
            // The only quest that starts active. It needs 6 of the collectible page item.
            q.objectives.Add(new Objective { item = "trag_projekta", count = 6, doneFlag = "tragovi_svi", text = "Pronađi 6 tragova projekta", hint = "Crvene stranice su rasute po mapi (E za uzimanje). Otvori mapu (M) i istraži zgrade i kutove." });
            Quests[q.id] = q;
        }
    }

    // ---------------- Vještine ----------------

    public class SkillDef
    {
        /// <summary>
        /// The id is used as the lookup key, and branch groups skills for display.
        /// </summary>
        public string id, branch, name, desc;
        /// <summary>
        /// The id of the prerequisite skill, or an empty string for a root skill.
        /// </summary>
        public string req;
    }

    public static class SkillDB
    {
        /// <summary>
        /// Three branches of two skills each. In every branch, the second skill requires the first.
        /// </summary>
        public static readonly List<SkillDef> Skills = new List<SkillDef>
        {
            new SkillDef { id="istrazivanje_1", branch="ISTRAŽIVANJE", name="Oštro oko", desc="Veći domet interakcije i lakše uočavanje predmeta.", req=""},
            new SkillDef { id="istrazivanje_2", branch="ISTRAŽIVANJE", name="Lagan korak", desc="+10% brzina kretanja.", req="istrazivanje_1"},
            new SkillDef { id="kondicija_1", branch="KONDICIJA", name="Izdržljivost", desc="+30% izdržljivosti (duži sprint).", req=""},
            new SkillDef { id="kondicija_2", branch="KONDICIJA", name="Brzi oporavak", desc="+50% brži oporavak izdržljivosti.", req="kondicija_1"},
            new SkillDef { id="tehnika_1", branch="TEHNIKA", name="Obijanje brava", desc="Možeš otvoriti jednostavne brave bez ključa.", req=""},
            new SkillDef { id="tehnika_2", branch="TEHNIKA", name="Snažan udarac", desc="+40% štete u borbi.", req="tehnika_1"},
        };

        /// <summary>
        /// Linear search by id. List.Find returns null for an unknown id. For example,
        /// Get("tehnika_2").req is "tehnika_1".
        /// </summary>
        public static SkillDef Get(string id) => Skills.Find(s => s.id == id);
    }
}
