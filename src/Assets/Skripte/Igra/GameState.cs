/*
 * Holds the whole game session in static members: health, money, XP and skills, an inventory with
 * a weight limit, flags, decisions, discoveries and quest states, and raises events the UI listens
 * to. NewGame builds a starting save record and passes it through Apply, so starting a game and
 * loading one share the same code path. Adding an item or setting a flag calls ProvjeriMisije,
 * which completes every active quest whose objectives are all met; completing a quest grants XP
 * and items and unlocks follow-up quests, and these can in turn complete further quests. Save and
 * ReadSlot move this state to and from JSON files in persistentDataPath through the serializable
 * SacuvanaIgra record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    // ---------------- Stanje igre ----------------

    public static class GameState
    {
        /// <summary>
        /// Carries every player-facing message; Say does nothing when no one is subscribed.
        /// </summary>
        public static event Action<string> Notify;
        public static event Action StatsChanged, QuestsChanged;

        public static void Say(string tekst) => Notify?.Invoke(tekst);

        /// <summary>
        /// Static field initializers run before this body, so the collections already exist when
        /// NewGame fills them.
        /// </summary>
        static GameState() => NewGame();

        // ---- Zdravlje i osobine (vještine ih podižu) ----
        public const float MaxHealth = 100f;
        static float _zdravlje;
        public static float Health
        {
            get => _zdravlje;
            // Clamped to 0..MaxHealth, and StatsChanged fires on every set, even when the value
            // does not change.
            set { _zdravlje = Mathf.Clamp(value, 0f, MaxHealth); StatsChanged?.Invoke(); }
        }
        /// <summary>
        /// Stamina, regeneration, speed, damage and reach are recomputed on each read from the
        /// skills currently owned.
        /// </summary>
        public static float MaxStamina => HasSkill("kondicija_1") ? 130f : 100f;
        public static float StaminaRegen => HasSkill("kondicija_2") ? 22.5f : 15f;
        public static float SpeedMultiplier => HasSkill("istrazivanje_2") ? 1.1f : 1f;
        public static float AttackDamage => HasSkill("tehnika_2") ? 28f : 20f;
        public static float InteractRange => HasSkill("istrazivanje_1") ? 4f : 3f;

        /// <summary>
        /// Damage and Heal go through the setter, so health never leaves 0..100.
        /// </summary>
        public static void Damage(float iznos) => Health -= iznos;
        public static void Heal(float iznos) => Health += iznos;

        // ---- Novac ----
        static int _novac;
        public static int Money
        {
            get => _novac;
            // Unlike health, money is not clamped here; only SpendMoney refuses to go below zero.
            set { _novac = value; StatsChanged?.Invoke(); }
        }

        /// <summary>
        /// An empty reason adds the money without a message.
        /// </summary>
        public static void AddMoney(int iznos, string razlog = "")
        {
            Money += iznos;
            if (razlog != "") Say($"+{iznos} KM — {razlog}");
        }

        /// <summary>
        /// With 40 KM and a price of 50, this says so and returns false, leaving money unchanged.
        /// </summary>
        public static bool SpendMoney(int iznos)
        {
            if (Money < iznos) { Say($"Nemaš dovoljno novca (treba {iznos} KM)."); return false; }
            Money -= iznos;
            return true;
        }

        // ---- Iskustvo, nivo i vještine ----
        public static int Xp { get; private set; }
        public static int Level { get; private set; }
        public static int SkillPoints { get; private set; }
        /// <summary>
        /// Level 1 needs 100 XP, level 2 needs 200, and so on.
        /// </summary>
        public static int XpForNext => Level * 100;
        static readonly HashSet<string> Vjestine = new HashSet<string>();

        /// <summary>
        /// Leftover XP carries over and several levels can be gained at once. From level 1 with 50
        /// XP, gaining 300 gives 350 → 250 (level 2) → 50 (level 3), and two skill points.
        /// </summary>
        public static void AddXp(int iznos, string razlog)
        {
            Xp += iznos;
            Say($"+{iznos} XP — {razlog}");
            while (Xp >= XpForNext)
            {
                Xp -= XpForNext;
                Level++;
                SkillPoints++;
                Say($"NOVI NIVO {Level}! Dobio si bod vještine (TAB).");
            }
            StatsChanged?.Invoke();
        }

        public static bool HasSkill(string id) => Vjestine.Contains(id);

        public static bool CanUnlock(string id)
        {
            string req = SkillDB.Get(id).req;
            // Needs a free point and the skill not yet owned; an empty requirement means no
            // prerequisite.
            return SkillPoints > 0 && !HasSkill(id) && (req == "" || HasSkill(req));
        }

        public static bool UnlockSkill(string id)
        {
            if (!CanUnlock(id)) return false;
            Vjestine.Add(id);
            SkillPoints--;
            Say("Nova vještina: " + SkillDB.Get(id).name);
            StatsChanged?.Invoke();
            return true;
        }

        // ---- Inventar ----
        public const float MaxTezina = 25f;
        public static readonly Dictionary<string, int> Inventory = new Dictionary<string, int>();
        /// <summary>
        /// Total weight is each item's unit weight times its count.
        /// </summary>
        public static float InventoryWeight => Inventory.Sum(kv => ItemDB.Items[kv.Key].weight * kv.Value);

        // provjeriTezinu = false za poklone i nagrade: ne smiju propasti zbog težine
        public static bool AddItem(string id, int kolicina = 1, bool provjeriTezinu = true)
        {
            // Unknown item ids are refused without a message.
            if (!ItemDB.Items.TryGetValue(id, out var d)) return false;
            // The whole stack is refused if it would go over 25 kg; with 24 kg carried, two items
            // of 0.8 kg make 25.6 and fail.
            if (provjeriTezinu && InventoryWeight + d.weight * kolicina > MaxTezina)
            { Say($"Preteško! Ne možeš nositi više od {MaxTezina:0} kg."); return false; }
            Inventory[id] = Count(id) + kolicina;
            Say($"+{kolicina} {d.name}");
            // Checking quests after each pickup lets collecting the last needed item finish its
            // quest at once.
            ProvjeriMisije();
            return true;
        }

        public static void RemoveItem(string id, int kolicina = 1)
        {
            int n = Count(id) - kolicina;
            // Removing as many or more than is held deletes the entry, so counts stored are always
            // positive.
            if (n > 0) Inventory[id] = n; else Inventory.Remove(id);
        }

        public static bool Has(string id, int kolicina = 1) => Count(id) >= kolicina;
        public static int Count(string id) => Inventory.TryGetValue(id, out int n) ? n : 0;

        /// <summary>
        /// Unknown ids throw from the dictionary indexer. One item is consumed, its heal value goes
        /// through the clamped Heal, and a few ids have extra effects.
        /// </summary>
        public static string UseItem(string id)
        {
            var d = ItemDB.Items[id];
            RemoveItem(id);
            Heal(d.heal);
            // posebni učinci iz opisa predmeta
            if (id == "energetski_napitak" && Powers.I) Powers.I.energy = Mathf.Min(Powers.I.maxEnergy, Powers.I.energy + 50f);
            if (id == "pivo") Law.Drunk += 30f;
            if (id == "rakija") Law.Drunk += 60f;
            return $"Iskoristio si: {d.name} (+{d.heal} zdravlja).";
        }

        public static string DropItem(string id)
        {
            var d = ItemDB.Items[id];
            // Story and mission items stay in the inventory.
            if (d.story || d.type == "misija") return "Ovo ti treba za misiju — ne može se odbaciti.";
            RemoveItem(id);
            return "Odbacio si: " + d.name;
        }

        // ---- Zastavice, odluke, otkrića ----
        public static readonly HashSet<string> Flags = new HashSet<string>();
        public static readonly Dictionary<string, string> Decisions = new Dictionary<string, string>();
        public static readonly HashSet<string> Discovered = new HashSet<string>();
        public static float PlayTime;

        public static bool Flag(string f) => Flags.Contains(f);

        /// <summary>
        /// Quests are checked even if the flag was already set.
        /// </summary>
        public static void SetFlag(string f)
        {
            Flags.Add(f);
            ProvjeriMisije();
        }

        public static void Discover(string ime)
        {
            // HashSet.Add returns false for a known name, so each discovery is announced only
            // once.
            if (Discovered.Add(ime)) Say("Otkriveno: " + ime);
        }

        // poglavlje = najveće poglavlje započete glavne misije
        public static int Chapter => QuestDB.Quests.Values
            .Where(q => q.kind == "GLAVNA" && (GetQuest(q.id) == QuestState.Aktivna || GetQuest(q.id) == QuestState.Zavrsena))
            .Select(q => q.chapter).DefaultIfEmpty(1).Max();

        // ---- Misije ----
        static readonly Dictionary<string, QuestState> Misije = new Dictionary<string, QuestState>();

        /// <summary>
        /// Quests with no recorded state count as locked.
        /// </summary>
        public static QuestState GetQuest(string id) => Misije.TryGetValue(id, out var s) ? s : QuestState.Zakljucana;

        public static void SetQuest(string id, QuestState stanje)
        {
            // Returning early on an unchanged state keeps a finished quest from paying out twice.
            // The state is written before the rewards, so nested completions started by AddItem
            // stop here for this quest.
            if (GetQuest(id) == stanje) return;
            Misije[id] = stanje;
            if (stanje == QuestState.Zavrsena)
            {
                var q = QuestDB.Quests[id];
                AddXp(q.rewardXp, "misija završena: " + q.name);
                // Reward items skip the weight check so they are never lost.
                foreach (var kv in q.rewardItems) AddItem(kv.Key, kv.Value, false);
                foreach (string u in q.unlocks) SetQuest(u, QuestState.Dostupna);
            }
            RaiseQuests();
        }

        public static void RaiseQuests() => QuestsChanged?.Invoke();

        /// <summary>
        /// Without a flag, an objective is met by holding item × count or by its doneFlag; with a
        /// flag, only that flag counts.
        /// </summary>
        public static bool ObjectiveDone(Objective o) =>
            string.IsNullOrEmpty(o.flag) ? Has(o.item, o.count) || Flag(o.doneFlag) : Flag(o.flag);

        /// <summary>
        /// Returns -1 when every objective is met, which marks the quest as ready to finish.
        /// </summary>
        public static int CurrentObjective(string id) =>
            QuestDB.Quests[id].objectives.FindIndex(o => !ObjectiveDone(o));

        // aktivna misija kojoj su svi ciljevi ispunjeni se završava
        static void ProvjeriMisije()
        {
            // Walks quests in QuestDB.Order; completing one changes Misije, not the list being
            // walked.
            foreach (string id in QuestDB.Order)
                if (GetQuest(id) == QuestState.Aktivna && CurrentObjective(id) < 0) SetQuest(id, QuestState.Zavrsena);
            RaiseQuests();
        }

        // prvi neispunjeni cilj aktivnih misija, hronološki
        static Objective TekuciCilj()
        {
            // Uses ObjOrder so the objective shown is the chronologically first one still open.
            foreach (string id in QuestDB.ObjOrder)
            {
                if (GetQuest(id) != QuestState.Aktivna) continue;
                int i = CurrentObjective(id);
                if (i >= 0) return QuestDB.Quests[id].objectives[i];
            }
            return null;
        }

        public static string ActiveObjectiveText() => TekuciCilj()?.text ?? "";

        // cilj, pa savjet (Mozak ga čita iz boje #BDB5A8), pa udaljenost
        public static string ObjectiveHud()
        {
            // While a job or exam is active, its own target replaces the quest objective.
            Objective o = Jobs.Active != null ? null : TekuciCilj(); // posao/ispit je trenutni cilj
            bool ima = MapData.ObjectivePosition(out Vector3 poz, out string naziv);
            // Priority is the quest objective text, then the map target's name, then a default
            // prompt.
            string s = o != null ? o.text : ima ? naziv : "Nemaš aktivan cilj. Razgovaraj s ljudima s uzvičnikom (!) ili otvori mapu (M).";
            if (o != null && o.hint != "") s += "\n<color=#BDB5A8>" + o.hint + "</color>";
            // Distance is shown only when the map target belongs to the shown objective, or when
            // there is no objective.
            if (ima && (o == null || naziv == o.text))
            {
                // Height is dropped, so only ground distance counts.
                Vector3 d = poz - GameController.I.player.transform.position; d.y = 0f;
                float m = d.magnitude;
                // From 1000 m on, kilometres are shown with one decimal (1530 m → 1.5 km), using
                // the current culture's decimal mark.
                s += "\n<color=#FFD24A>cilj je " + (m >= 1000f ? (m / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(m) + " m") + " daleko</color>";
            }
            return s;
        }

        // ---- Pozicije (snimci) ----
        public static bool HasSavedPosition;
        public static Vector3 SavedPosition;
        public static float SavedYaw;

        public static string SlotPath(int slot) => Path.Combine(Application.persistentDataPath, $"pozicija_{slot}.json");

        public static void Save(int slot, Vector3 pos, float yaw)
        {
            // Inside a building, the save stores the spot in front of its door.
            if (Interior.Inside) { pos = Interior.ReturnPos; yaw = Interior.ReturnYaw; } // u zgradi (hotel, lab) se snima mjesto ispred vrata
            var d = new SacuvanaIgra
            {
                vrijeme = DateTime.Now.ToString("dd.MM.yyyy. HH:mm"),
                level = Level, xp = Xp, bodovi = SkillPoints, novac = Money, zdravlje = Health, vrijemeIgre = PlayTime,
                x = pos.x, y = pos.y, z = pos.z, ugao = yaw,
                inventory = Inventory.Select(kv => new StavkaBroj { k = kv.Key, v = kv.Value }).ToList(),
                quests = Misije.Select(kv => new StavkaTekst { k = kv.Key, v = kv.Value.ToString() }).ToList(),
                odluke = Decisions.Select(kv => new StavkaTekst { k = kv.Key, v = kv.Value }).ToList(),
                zastavice = Flags.ToList(), vjestine = Vjestine.ToList(), otkriveno = Discovered.ToList(),
            };
            // JsonUtility cannot serialize dictionaries or hash sets, which is why they are stored
            // as lists of key/value pairs and strings.
            File.WriteAllText(SlotPath(slot), JsonUtility.ToJson(d));
        }

        /// <summary>
        /// Looks at slots 1 to 3 by file write time and returns 0 when none exist.
        /// </summary>
        public static int LatestSlot()
        {
            int naj = 0;
            DateTime t = DateTime.MinValue;
            for (int s = 1; s <= 3; s++)
                if (File.Exists(SlotPath(s)) && File.GetLastWriteTime(SlotPath(s)) > t) { t = File.GetLastWriteTime(SlotPath(s)); naj = s; }
            return naj;
        }

        /// <summary>
        /// A missing file gives ok = false with no error text; unreadable JSON gives ok = false
        /// with an error.
        /// </summary>
        public static InfoPozicije ReadSlot(int slot)
        {
            var info = new InfoPozicije();
            if (!File.Exists(SlotPath(slot))) return info;
            try
            {
                info.data = JsonUtility.FromJson<SacuvanaIgra>(File.ReadAllText(SlotPath(slot)));
                info.timestamp = info.data.vrijeme;
                info.ok = true;
            }
            catch { info.error = "datoteka je oštećena"; }
            return info;
        }

        public static void Apply(SacuvanaIgra d)
        {
            // Everything is cleared first, so nothing from the previous session survives a load.
            Inventory.Clear(); Flags.Clear(); Decisions.Clear(); Discovered.Clear(); Vjestine.Clear(); Misije.Clear();
            Level = d.level; Xp = d.xp; SkillPoints = d.bodovi; PlayTime = d.vrijemeIgre;
            foreach (var s in d.inventory) Inventory[s.k] = s.v;
            // States are stored by enum name; a name that is not a QuestState makes Enum.Parse
            // throw.
            foreach (var s in d.quests) Misije[s.k] = (QuestState)Enum.Parse(typeof(QuestState), s.v);
            foreach (var s in d.odluke) Decisions[s.k] = s.v;
            Flags.UnionWith(d.zastavice); Vjestine.UnionWith(d.vjestine); Discovered.UnionWith(d.otkriveno);
            // Money and Health are set through their setters, which raises StatsChanged after the
            // rest of the state is in place; health is also clamped on load.
            Money = d.novac;
            Health = d.zdravlje;
            // Marks that the record carries a position; NewGame clears this again.
            HasSavedPosition = true;
            SavedPosition = new Vector3(d.x, d.y, d.z);
            SavedYaw = d.ugao;
            RaiseQuests();
        }

        // nova igra = početno stanje, svaka misija na svom početku
        public static void NewGame()
        {
            // Every quest starts in its own start state, with level 1, full health and everything
            // else zero or empty.
            Apply(new SacuvanaIgra
            {
                level = 1, zdravlje = MaxHealth,
                quests = QuestDB.Quests.Values.Select(q => new StavkaTekst { k = q.id, v = q.start.ToString() }).ToList(),
            });
            HasSavedPosition = false;
        }
    }

    // ---------------- Snimak ----------------

    [Serializable]
    public class StavkaBroj { public string k; public int v; }

    [Serializable]
    public class StavkaTekst { public string k, v; }

    [Serializable]
    public class SacuvanaIgra
    {
        public string vrijeme;
        public int level, xp, bodovi, novac;
        public float zdravlje, vrijemeIgre;
        public float x, y, z, ugao;
        /// <summary>
        /// Lists start empty, so a record that sets only some of them, as NewGame's does, still
        /// gives Apply something to iterate.
        /// </summary>
        public List<StavkaBroj> inventory = new List<StavkaBroj>();
        public List<StavkaTekst> quests = new List<StavkaTekst>();
        public List<StavkaTekst> odluke = new List<StavkaTekst>();
        public List<string> zastavice = new List<string>();
        public List<string> vjestine = new List<string>();
        public List<string> otkriveno = new List<string>();
    }

    /// <summary>
    /// Default is ok = false with null data; data is valid only when ok is true.
    /// </summary>
    public struct InfoPozicije
    {
        public bool ok;
        public string error, timestamp;
        public SacuvanaIgra data;
    }
}
