// Stanje igre: misije, nivo i vještine, novac i težina, predmeti, pozicije (snimci).
using System.IO;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class GameStateTests
{
    [Fact]
    public void NovaIgraPocinjeSaPocetnimMisijama()
    {
        // The state is dirtied first, with a finished quest and 50 money, so the asserts below
        // show that NOVA IGRA resets it rather than merely finding it fresh.
        Igra.Meni();
        GameState.SetQuest("glavna_1", QuestState.Zavrsena); // nagrade, otključana glavna_2
        GameState.AddMoney(50);
        Assert.NotNull(Engine.Click("NOVA IGRA")); // scena "Igra" se ne mora graditi
        // Every quest in QuestDB must return to its own start state, not to one shared value.
        foreach (var q in QuestDB.Quests.Values) Assert.Equal(q.start, GameState.GetQuest(q.id));
        Assert.Equal((1, 0, 0, 100f), (GameState.Level, GameState.Xp, GameState.Money, GameState.Health));
        Assert.Empty(GameState.Inventory);
    }

    [Fact]
    public void IspunjeniCiljeviZavrsavajuMisijuJednom()
    {
        Igra.Cisto();
        GameState.SetQuest("glavna_1", QuestState.Aktivna);
        GameState.AddItem("kljuc_skladista");
        GameState.AddItem("dokumenti_projekta");
        // Holding both items reaches objective index 2 before the flag is set.
        Assert.Equal(2, GameState.CurrentObjective("glavna_1"));
        GameState.SetFlag("glavna_1_razgovor");
        GameState.SetQuest("glavna_1", QuestState.Zavrsena); // ponovo: bez nove nagrade
        Assert.Equal(QuestState.Zavrsena, GameState.GetQuest("glavna_1"));
        // Level 2 with 20 XP left from 120 means level 1 needs 100.
        Assert.Equal((2, 20), (GameState.Level, GameState.Xp)); // 120 XP
        // The completion reward also holds one zavoj.
        Assert.Equal(1, GameState.Count("zavoj"));
        Assert.Equal(QuestState.Dostupna, GameState.GetQuest("glavna_2"));
    }

    [Fact]
    public void NoviNivoDajeBodZaVjestinu()
    {
        Igra.Cisto();
        Assert.False(GameState.UnlockSkill("tehnika_1")); // nema boda
        // XpForNext plus 50 crosses exactly one level, keeps the 50 over and grants one skill
        // point.
        GameState.AddXp(GameState.XpForNext + 50, "test");
        Assert.Equal((2, 50, 1), (GameState.Level, GameState.Xp, GameState.SkillPoints));
        Assert.False(GameState.UnlockSkill("tehnika_2")); // treba tehnika_1
        Assert.True(GameState.UnlockSkill("tehnika_1"));
        Assert.Equal(0, GameState.SkillPoints);
        Assert.False(GameState.UnlockSkill("kondicija_1")); // bod potrošen
    }

    [Fact]
    public void NovacITezinaOdbijajuKadNijeDovoljno()
    {
        Igra.Cisto();
        GameState.AddMoney(10);
        Assert.False(GameState.SpendMoney(11));
        Assert.True(GameState.SpendMoney(10));
        Assert.Equal(0, GameState.Money);
        Assert.True(GameState.AddItem("klijesta", 31)); // 24,8 kg
        // 31 at 0.8 kg each is 24.8 kg; a 32nd, making 25.6 kg, is refused and the count stays 31.
        Assert.False(GameState.AddItem("klijesta"));
        Assert.Equal(31, GameState.Count("klijesta"));
        // With the third argument false the weight check is skipped.
        Assert.True(GameState.AddItem("klijesta", 1, false)); // poklon ne propada zbog težine
        // An unknown item id is refused.
        Assert.False(GameState.AddItem("nema_ga"));
    }

    [Fact]
    public void PredmetLijeci()
    {
        Igra.Cisto();
        GameState.Health = 30;
        GameState.AddItem("zavoj", 2);
        // Each zavoj heals 45: 30 becomes 75, then 75 + 45 = 120 is capped at 100, and both are
        // used up.
        GameState.UseItem("zavoj");
        Assert.Equal(75f, GameState.Health);
        GameState.UseItem("zavoj");
        Assert.Equal(100f, GameState.Health);
        Assert.False(GameState.Has("zavoj"));
    }

    // pauza → SAČUVAJ IGRU → Pozicija 2, glavni meni (INVENTAR, MISIJE), NASTAVI IGRU vraća stanje
    [Fact]
    public void SacuvanaPozicijaSeVracaIzGlavnogMenija()
    {
        var g = Igra.Nova();
        // 150 XP at level 1 gives level 2 with 50 over and one skill point, which tehnika_1 then
        // spends, as the restored tuple below expects.
        GameState.AddXp(150, "test");
        GameState.UnlockSkill("tehnika_1");
        GameState.AddMoney(42);
        GameState.AddItem("zavoj", 2);
        GameState.SetQuest("glavna_1", QuestState.Aktivna);
        GameState.SetFlag("kapija_otvorena");
        GameState.Decisions["lab7"] = "unisti";
        GameState.Health = 70;
        Vector3 poz = g.player.transform.position;
        // Escape opens the pause menu once the two frames below have run.
        Engine.PressKey(Key.Escape);
        Engine.Run(2, Igra.Korak);
        Igra.Klik("SAČUVAJ IGRU");
        Igra.Klik("Pozicija 2");
        // LatestSlot reports the slot just written.
        Assert.Equal(2, GameState.LatestSlot());
        Igra.Klik("Nazad");
        Igra.Klik("GLAVNI MENI");
        Engine.Run(3, Igra.Korak);
        GameState.NewGame(); // meni čita s diska, ne iz memorije
        Igra.Klik("INVENTAR");
        Assert.Contains("• Sanitetski paket x2", Engine.ScreenText());
        Igra.Klik("MISIJE");
        Assert.Contains("• Ključ skladišta — Aktivna", Engine.ScreenText());
        Assert.NotNull(Engine.Click("NASTAVI IGRU")); // stanje se vraća prije učitavanja scene
        Assert.Equal((2, 50, 0, 42, 70f), (GameState.Level, GameState.Xp, GameState.SkillPoints, GameState.Money, GameState.Health));
        Assert.Equal(2, GameState.Count("zavoj"));
        Assert.Equal(QuestState.Aktivna, GameState.GetQuest("glavna_1"));
        Assert.True(GameState.HasSkill("tehnika_1") && GameState.Flag("kapija_otvorena"));
        Assert.Equal("unisti", GameState.Decisions["lab7"]);
        Assert.True(GameState.HasSavedPosition && Vector3.Distance(poz, GameState.SavedPosition) < 0.01f);
    }

    [Fact]
    public void OstecenaPozicijaJavljaGreskuAPraznaNe()
    {
        Igra.Meni();
        Assert.Null(Engine.Click("NASTAVI IGRU")); // nema snimka
        // Slot 1 gets text that is not JSON while slot 2 stays unwritten, so the two failures can
        // be told apart by their error.
        File.WriteAllText(GameState.SlotPath(1), "{ nije json");
        var los = GameState.ReadSlot(1);
        Assert.False(los.ok);
        Assert.NotNull(los.error);
        var prazna = GameState.ReadSlot(2);
        Assert.False(prazna.ok);
        Assert.Null(prazna.error);
        Igra.Klik("UČITAJ POZICIJU");
        // The load list shows the read error for the broken slot and prazno for the empty one.
        Assert.Contains("Pozicija 1 — " + los.error, Engine.ScreenText());
        Assert.Contains("Pozicija 2 — prazno", Engine.ScreenText());
        Assert.Null(Engine.Click("Pozicija 1")); // ne može se učitati
    }
}
