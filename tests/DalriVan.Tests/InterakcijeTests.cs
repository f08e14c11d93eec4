// Interakcija tipkom E (JOBS.md 13, 22): predmeti, mjesta, vrata, ulaz i izlaz iz zgrade; gradnja nivoa.
using System.Linq;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Each test builds a level from scratch with Igra.Nova, or with Igra.Cisto followed by
/// Level01.Build. Interaction always goes through PritisniEKod, which places the player and presses
/// E.
/// </summary>
public class InterakcijeTests
{
    /// <summary>
    /// Read from GameController.I on every use, so the getter always returns the current player.
    /// </summary>
    static PlayerController Igrac => GameController.I.player;

    // igrač stane 1,3 m ispred tačke, okrenut prema njoj, i pritisne E
    static void PritisniEKod(Vector3 tacka, float yaw, float tlo = 0f)
    {
        var p = Igrac;
        // The standing point is 1.3 m back from the target along the yaw. With yaw 0 that is 1.3 m
        // toward -z, and with yaw 180 it is 1.3 m toward +z.
        var pos = tacka - Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * 1.3f;
        p.cc.enabled = false;
        // The player is set 0.1 m above the floor height given by tlo, for example the lab's or an
        // interior's floor.
        p.transform.position = new Vector3(pos.x, tlo + 0.1f, pos.z);
        p.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        p.cc.enabled = true;
        p.SetView(yaw);
        // Three steps before E so the player settles and finds the target, and two steps after E
        // so its effect is applied.
        Engine.Run(3, Igra.Korak);
        Engine.PressKey(Key.E);
        Engine.Run(2, Igra.Korak);
    }

    /// <summary>
    /// First throws if no Usable has the given uid.
    /// </summary>
    static Vector3 Mjesto(string uid) => Object.FindObjectsByType<Usable>().First(u => u.uid == uid).transform.position;

    [Fact]
    public void NivoSeGradiSaZidovimaKutijamaISvjetlimaIPamtiZastavice()
    {
        Igra.Cisto();
        // The flags are set before Build, so the level is built as if this pickup, door and
        // generator had already been used.
        GameState.SetFlag("uzeto_v1");
        GameState.SetFlag("vrata_skladiste");
        GameState.SetFlag("iskoristeno_generator");
        var nivo = Level01.Build(null);

        // zid hale na x = -12 i sanduk na (8, 0, 35) su prepreke
        Assert.True(Physics.Raycast(new Vector3(0, 1, 30), Vector3.left, out var zid, 20f));
        // A ray cast from (0, 1, 30) toward -x must hit the hall wall between -12.2 and -11.8.
        Assert.InRange(zid.point.x, -12.2f, -11.8f);
        Assert.True(Physics.Raycast(new Vector3(8, 5, 35), Vector3.down, out var sanduk, 10f));
        // A ray cast down from a height of 5 m must hit the top of the crate between 0.85 and
        // 0.95.
        Assert.InRange(sanduk.point.y, 0.85f, 0.95f);
        Assert.Equal(3, nivo.warehouseLights.Count);
        Assert.All(nivo.warehouseLights, l => // svjetla skladišta su u nivou i gore, generator je već upaljen
        {
            Assert.True(l.transform.IsChildOf(nivo.transform));
            Assert.Equal(5f, l.intensity);
        });

        // uzet predmet se ne pravi ponovo, otvorena vrata ostaju otvorena
        Assert.Null(GameObject.Find("predmet_v1"));
        Assert.NotNull(GameObject.Find("predmet_k1"));
        // Pickup.Create returns null for the id v1, which was already taken.
        Assert.Null(Pickup.Create(nivo.transform, "voda", "v1", Vector3.zero));
        Assert.True(GameObject.Find("vrata_skladiste").GetComponent<Door>().open);
    }

    [Fact]
    public void NaEPredmetIdeUTorbuBiljeskaSeCitaKrevetLijeciAGeneratorRadiJednom()
    {
        Igra.Nova();
        var voda = GameObject.Find("predmet_v1");
        PritisniEKod(voda.transform.position, 0f);
        Assert.Equal(1, GameState.Count("voda"));
        Assert.True(GameState.Flag("uzeto_v1"));
        Assert.Null(GameObject.Find("predmet_v1"));

        PritisniEKod(Mjesto("biljeska_hala"), -90f);
        Assert.Contains("DOKUMENT", Engine.ScreenText());
        Assert.Contains("Ne sjećaš se da si ovo napisao.", Engine.ScreenText());
        Igra.Klik("Zatvori");

        GameState.Damage(50f);
        PritisniEKod(Mjesto("krevet"), 0f);
        // After 50 damage, using the bed restores full health.
        Assert.Equal(GameState.MaxHealth, GameState.Health);

        // jednokratna radnja: poslije prve upotrebe se više ne nudi
        int xp = GameState.Xp;
        var generator = Object.FindObjectsByType<Usable>().First(u => u.uid == "generator");
        PritisniEKod(generator.transform.position, -90f);
        // The generator gives 15 XP on its first use.
        Assert.Equal(xp + 15, GameState.Xp);
        Assert.True(GameState.Flag("iskoristeno_generator"));
        Engine.Run(2, Igra.Korak);
        Assert.False(generator.CanInteract);
        // Two steps later the generator is no longer usable and is not the player's target.
        Assert.NotSame(generator, Igrac.target);
    }

    [Fact]
    public void TerminalLaboratorijePlacaJednomIPamtiPosljednjuOdluku()
    {
        Igra.Nova();
        GameState.SetFlag("lab_dr_pobijedjen");
        int km = GameState.Money;
        // The lab is entered twice. The first time the signal is shut off, the second time it is
        // kept.
        foreach (var izbor in new[] { "UGASI Signal", "ZADRŽI Signal" })
        {
            Lab.Enter(Igrac);
            // The floor height passed in is Lab.Origin.y.
            PritisniEKod(Mjesto("lab_terminal"), 0f, Lab.Origin.y);
            Igra.Klik(izbor);
            Igra.Klik("Nastavi igru");
        }
        // Over both visits the money goes up by 500 only once. The stored decision follows the
        // last choice, and the shut-off flag stays unset.
        Assert.Equal(km + 500, GameState.Money);
        Assert.Equal("zadrzan", GameState.Decisions["signal"]);
        Assert.False(GameState.Flag("signal_ugasen"));
    }

    [Fact]
    public void ZakljucanaVrataOdbijajuBezKljucaAOtvarajuSeSKljucem()
    {
        Igra.Nova();
        var vrata = GameObject.Find("vrata_skladiste").GetComponent<Door>();
        // Yaw 180 puts the player on the +z side of the door, facing -z.
        PritisniEKod(vrata.Point, 180f);
        Assert.False(vrata.open);
        Assert.Contains(vrata.lockedText, Engine.ScreenText());

        GameState.AddItem("kljuc_skladista");
        PritisniEKod(vrata.Point, 180f);
        Assert.True(vrata.open);
        Assert.True(GameState.Flag("vrata_skladiste"));

        // obijanje brava ne otvara kapiju, koja se ne može obiti
        GameState.AddXp(GameState.XpForNext, "test");
        Assert.True(GameState.UnlockSkill("tehnika_1"));
        var kapija = GameObject.Find("vrata_kapija_grada").GetComponent<Door>();
        PritisniEKod(kapija.Point, 180f);
        Assert.False(kapija.open);
    }

    [Fact]
    public void KrozVrataUKucuIIzlazomNazadIspredVrata()
    {
        Igra.Nova();
        // The entrance is at (2, 0, 0) with interior number 7. The uids used below (fr7, kr7, pc7)
        // carry the same 7.
        var ulaz = EnterDoor.Create(GameController.I.level.transform, new Vector3(2, 0, 0), 0f, PlaceKind.Kuca, "Kuća", 7);
        PritisniEKod(ulaz.Point, 180f);
        Assert.True(Interior.Inside);
        float pod = Interior.Origin.y;
        // After entering, the player's height must be within -0.5 to +1 of the interior floor.
        Assert.InRange(Igrac.transform.position.y, pod - 0.5f, pod + 1f);

        // frižider daje hranu jednom, krevet liječi, računar otvara vježbu teorije
        PritisniEKod(Mjesto("fr7"), 90f, pod);
        Assert.Equal(1, GameState.Count("sendvic") + GameState.Count("burek"));
        PritisniEKod(Mjesto("fr7"), 90f, pod);
        // Counting both foods together shows that the fridge gives exactly one item, and that a
        // second use adds nothing.
        Assert.Equal(1, GameState.Count("sendvic") + GameState.Count("burek"));
        GameState.Damage(50f);
        PritisniEKod(Mjesto("kr7"), 90f, pod);
        Assert.Equal(GameState.MaxHealth, GameState.Health);
        PritisniEKod(Mjesto("pc7"), 0f, pod);
        Assert.Contains("VJEŽBA: SAOBRAĆAJNI PROPISI", Engine.ScreenText());
        Igra.Klik("Odustani");

        PritisniEKod(Object.FindAnyObjectByType<ExitDoor>().Point, 180f, pod);
        Assert.False(Interior.Inside);
        var ispred = ulaz.transform.position + ulaz.transform.forward * 1.3f;
        // Leaving puts the player within 0.5 m of the point 1.3 m in front of the entrance. The
        // exit door must be gone afterward.
        Assert.True(Vector3.Distance(Igrac.transform.position, ispred) < 0.5f, Igrac.transform.position.ToString());
        Assert.Null(Object.FindAnyObjectByType<ExitDoor>());
    }
}
