// Zakon (JOBS 28: prekršaj → zvjezdice → policija → hapšenje) i autoškola (JOBS 24: ljekarsko, upis, teorija, vožnja).
using System.Linq;
using DalriVan;
using UnityEngine;
using Xunit;

public class ZakonTests
{
    /// <summary>
    /// The CharacterController is disabled during the move, since while enabled it would override a
    /// direct position change.
    /// </summary>
    static void Stavi(PlayerController p, Vector3 pos)
    {
        p.cc.enabled = false; p.transform.position = pos; p.cc.enabled = true;
    }

    [Fact]
    public void PrekrsajSeVidiUGraduINaseljuAUDvoristuSamoKadJePolicijaBlizu()
    {
        Igra.Nova();
        Vector3 dvoriste = new Vector3(0f, 0f, 6f);
        // neviđen prekršaj prolazi s 35 %: sjeme čiji je prvi Random.value > 0.35 (prekršaj ostaje neprijavljen)
        int s = 0;
        // Finds the smallest seed s ≥ 1 whose first Random.value is above 0.35. Re-seeding before
        // each Report makes it draw that same value.
        do Random.InitState(++s); while (Random.value <= 0.35f);
        Random.InitState(s);
        Law.Report("Krađa", 30f, dvoriste);
        // With no one nearby, that roll leaves heat at 0.
        Assert.Equal(0f, Law.Heat);

        // A police enemy 40 units away sees the same unlucky roll and gives one star. It is
        // destroyed at once so later reports cannot see it.
        var cop = LawRunner.SpawnEnemy("Policajac", dvoriste + new Vector3(0f, 0f, 40f));
        Random.InitState(s);
        Law.Report("Krađa", 30f, dvoriste);
        Assert.Equal(1, Law.Stars);
        Object.DestroyImmediate(cop.gameObject);

        var t = OpenWorld.I.Towns[0];
        foreach (var mjesto in new[] { new Vector3(0f, 0f, -100f), new Vector3(t.c.x, t.baseH, t.c.y) })
        {
            // Clear resets the law state before each place: a spot at z = −100 and the first
            // town's centre at its base height. Both give one star despite the same roll.
            Law.Clear();
            Random.InitState(s);
            Law.Report("Krađa", 30f, mjesto);
            Assert.Equal(1, Law.Stars);
        }
    }

    [Fact]
    public void KradjaAutaUGraduDovodiPolicijuIHapsenjeSKaznom()
    {
        var p = Igra.Nova().player;
        GameState.Money = 500;
        // The car must be unbroken, have index below 900000 and stand in a settlement. The player
        // is placed 2.5 units to its right.
        var auto = Drivable.Registry.First(d => !d.broken && d.index < 900000 && Law.InSettlement(d.transform.position));
        Stavi(p, auto.transform.position + auto.transform.right * 2.5f);
        Igra.Sekunde(0.2f);
        auto.Interact(p);
        Igra.Sekunde(0.6f);
        Assert.Equal(1, Law.Stars);
        // One star puts the bounty at 80.
        Assert.Equal(80, Law.Bounty);
        Assert.Contains("POLICIJA: Krađa automobila!", Engine.ScreenText());
        Assert.Contains("TRAŽEN  ★☆☆☆☆", Engine.ScreenText());

        // After 3 s there must be a living police enemy at about the player's height, between 10
        // and 45 units away.
        Igra.Sekunde(3f);
        var cop = Enemy.All.FirstOrDefault(e => e && e.police && !e.IsDead);
        Assert.NotNull(cop);
        Assert.True(Mathf.Abs(cop.transform.position.y - p.transform.position.y) < 1f);
        Assert.InRange(Vector3.Distance(cop.transform.position, p.transform.position), 10f, 45f);

        // tri udarca policajca (Enemy.Strike) = hapšenje: kazna 40 + 60 po zvjezdici, igrač ispred stanice
        for (int i = 0; i < 3; i++) Law.OfficerHit(cop);
        // With one star the fine is 40 + 60 = 100, so money goes from 500 to 400, matching the
        // "Kazna 100 KM" message.
        Engine.Run(1, Igra.Korak);
        Assert.Equal(0, Law.Stars);
        Assert.Equal(400, GameState.Money);
        Assert.Null(p.driving);
        // Unity's bool conversion makes a destroyed object false, so the officer must be gone.
        Assert.False(cop);
        // The player must end up within 1 unit of the nearest police station.
        Assert.True(Poi.Nearest(PlaceKind.Policija, p.transform.position, out var stanica));
        Assert.True(Vector3.Distance(stanica.pos, p.transform.position) < 1f);
        Assert.Contains("UHAPŠEN! Kazna 100 KM", Engine.ScreenText());
    }

    [Fact]
    public void VozackiIspitSeLazeNaIzlaskuIzAutaIPolazeSaStopom()
    {
        var p = Igra.Nova().player;
        GameState.Money = 400;
        var skola = Object.FindObjectsByType<EnterDoor>().First(x => x.kind == PlaceKind.Autoskola);
        // Opens the clerk whose title contains "instruktor" and steps once so the dialog appears.
        System.Action instruktor = () =>
        {
            Interactable.All.OfType<Clerk>().First(c => c.title.Contains("instruktor")).Interact(p);
            Engine.Run(1, Igra.Korak);
        };
        skola.Interact(p);
        Engine.Run(1, Igra.Korak);
        instruktor();
        Igra.Klik("Obavi ljekarski pregled — 30 KM");
        Igra.Klik("Upiši se i uplati školarinu — 250 KM");
        Igra.Klik("Zatvori");
        // 400 − 30 − 250 = 120.
        Assert.Equal(120, GameState.Money);

        // teorija na računaru u učionici: 10 nasumičnih pitanja, tačan odgovor iz banke pitanja
        Interactable.All.OfType<Usable>().First(u => u.uid == "au_terminal").Interact(p);
        // For each of the 10 questions, exactly one bank entry's text must be on screen, and its
        // answer a[ok] is clicked.
        Engine.Run(1, Igra.Korak);
        for (int i = 0; i < 10; i++)
        {
            string ekran = Engine.ScreenText();
            var q = Autoskola.Bank.Single(x => ekran.Contains(x.q));
            Igra.Klik(q.a[q.ok]);
        }
        Assert.Contains("POLOŽIO/LA SI TEORIJU", Engine.ScreenText());
        Igra.Klik("Zatvori");

        // The first attempt is failed by leaving the car. The second is first tried with another
        // job active, then started for real.
        for (int pokusaj = 0; pokusaj < 2; pokusaj++)
        {
            if (pokusaj == 1)
            {
                // uz drugi posao ispit ne počinje i ponovna vožnja se ne naplaćuje
                Jobs.Active = new Jobs.Job { type = "dostava", label = "Dostava", target = Vector3.one * 9999f };
                instruktor();
                Igra.Klik("Kreni na vožnju (ponovno) — 40 KM");
                Assert.Equal(120, GameState.Money);
                Assert.Contains("Prvo završi ili otkaži trenutni posao", Engine.ScreenText());
                Jobs.Active = null;
            }
            instruktor();
            Igra.Klik(pokusaj == 0 ? "Kreni na praktični ispit" : "Kreni na vožnju (ponovno) — 40 KM");
            Interactable.All.OfType<ExitDoor>().First().Interact(p);
            Engine.Run(1, Igra.Korak);
            var auto = Interior.LastCar;
            // The stage is 0 until the player enters the exam car and 1 after.
            Assert.Equal(0, Autoskola.ExamStage);
            auto.GetComponent<Drivable>().Interact(p);
            Igra.Sekunde(0.2f);
            Assert.Equal(1, Autoskola.ExamStage);
            if (pokusaj == 1) break;
            // izlazak iz auta (E) obara ispit; ponovna vožnja košta 40 KM
            Engine.PressKey(UnityEngine.InputSystem.Key.E);
            // Pressing E leaves the car, which fails the exam, clears the job and sets the fail
            // flag.
            Igra.Sekunde(0.2f);
            Assert.Null(Jobs.Active);
            Assert.True(GameState.Flag("au_voznja_pao"));
            skola.Interact(p);
            Engine.Run(1, Igra.Korak);
        }
        // 120 − 40 = 80: only the one real retake was charged.
        Assert.Equal(80, GameState.Money);

        // četiri oznake na tlu; auto prolazi kroz njih redom, na STOP-u stoji duže od 1.2 s
        var cps = Autoskola.ExamCheckpoints;
        // Each checkpoint must have ground under it, hit by a 2-unit downward ray. The car is
        // placed just above it with zero velocity.
        Assert.Equal(4, cps.Count);
        var rb = Interior.LastCar.GetComponent<Rigidbody>();
        for (int i = 0; i < 4; i++)
        {
            Assert.True(Physics.Raycast(cps[i] + Vector3.up, Vector3.down, 2f, -1, QueryTriggerInteraction.Ignore));
            rb.position = cps[i] + Vector3.up * 0.3f;
            rb.linearVelocity = Vector3.zero;
            Igra.Sekunde(0.4f);
            // Checkpoint 1 is the STOP. After 0.4 s the stage is 2, and one more second makes the
            // stop about 1.4 s, over the 1.2 s rule.
            if (i == 1)
            {
                Assert.Equal(2, Autoskola.ExamStage);
                Assert.Contains("Ispit: STOP znak!", Engine.ScreenText()); // trenutni cilj na HUD-u
                Igra.Sekunde(1f);
            }
            // Passing checkpoint i moves the stage to i + 2. After the last one the licence flag,
            // the licence item and the cleared job are checked.
            if (i < 3) Assert.Equal(i + 2, Autoskola.ExamStage);
        }
        Assert.True(GameState.Flag("vozacka_B"));
        Assert.True(GameState.Has("vozacka"));
        Assert.Null(Jobs.Active);
        Assert.Contains("ČESTITAMO! Savršena vožnja", Engine.ScreenText());
    }
}
