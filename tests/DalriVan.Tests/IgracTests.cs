// Igrač: kretanje, 18+, borba, smrt, moći, vožnja, mačka, dodirne kontrole (JOBS 10, 12, 18, 20, 21, 30, 35).
using System.Linq;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Each test starts a fresh game through Igra.Nova, which runs Igra.Cisto, and then drives it with
/// simulated keys, mouse and fingers at a fixed step of 1/60 s. The assembly attribute in Igra
/// turns off test parallelization, so these tests use the static Engine, GameState and Settings one
/// after another.
/// </summary>
public class IgracTests
{
    /// <summary>
    /// A single press followed by two fixed steps, so the following assertions see what the press
    /// did.
    /// </summary>
    static void Tipka(Key k) { Engine.PressKey(k); Engine.Run(2, Igra.Korak); }

    // Postavi igrača na tačku, licem prema cilju.
    static void Stavi(PlayerController p, Vector3 pos, Vector3 cilj)
    {
        // The CharacterController is switched off around the teleport because Unity lets an
        // enabled controller override a direct write to transform.position.
        p.cc.enabled = false; p.transform.position = pos; p.cc.enabled = true;
        Vector3 d = cilj - pos;
        // Atan2(x, z) gives a yaw measured from +z toward +x, which is Unity's convention. A
        // target straight along +x gives 90°, and one along -z gives 180°.
        p.SetView(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
        // The body is turned to the same yaw as the view, so both agree before the next frame
        // runs.
        p.transform.rotation = Quaternion.Euler(0, p.Yaw, 0);
    }

    [Fact]
    public void IgracHodaTrciSkaceCuciIZidGaZaustavlja()
    {
        var p = Igra.Nova().player;
        Igra.Sekunde(0.2f);
        Assert.True(p.cc.isGrounded);
        Vector3 start = p.transform.position;          // hala, licem prema južnom zidu (z = 22)

        Engine.HoldKey(Key.W, true);
        Igra.Sekunde(1f);
        // Holding W for one second must move the player more than 1.5 m toward -z, that is south
        // toward the wall.
        Assert.True(start.z - p.transform.position.z > 1.5f);
        Assert.Equal(GameState.MaxStamina, p.stamina);  // hod ne troši snagu
        Engine.HoldKey(Key.LeftShift, true);
        Igra.Sekunde(1f);
        // One second of sprinting must drain more than 10 stamina.
        Assert.True(p.stamina < GameState.MaxStamina - 10f);
        Igra.Sekunde(2.5f);
        float z = p.transform.position.z;
        Igra.Sekunde(0.3f);
        // After 2.5 s more of sprinting the wall has been reached. z stays the same to 3 decimals
        // over a further 0.3 s, and it stays above 22.3, which means the capsule is held on the
        // inner side of the wall.
        Assert.Equal(z, p.transform.position.z, 3);     // zid ga drži
        Assert.True(z > 22.3f);
        Engine.HoldKey(Key.W, false); Engine.HoldKey(Key.LeftShift, false);
        // Two steps after letting go of the keys, so the releases are applied before V is pressed.
        Engine.Run(2, Igra.Korak);

        Tipka(Key.V);
        Assert.True(p.firstPerson);
        // In first person the camera must be within 0.3 m of eye height, 1.65 m above the player's
        // position.
        Assert.True(Vector3.Distance(p.cam.transform.position, p.transform.position + Vector3.up * 1.65f) < 0.3f);
        Tipka(Key.V);
        Assert.False(p.firstPerson);

        float snaga = p.stamina;
        Engine.PressKey(Key.Space); Engine.Run(10, Igra.Korak);
        // Ten steps (1/6 s) after Space the player must be higher than 0.3 m, and the jump must
        // have cost stamina.
        Assert.True(p.transform.position.y > 0.3f);
        Assert.True(p.stamina < snaga);
        Igra.Sekunde(1f);
        Assert.True(p.cc.isGrounded);

        Engine.HoldKey(Key.LeftCtrl, true); Engine.Run(2, Igra.Korak);
        Assert.True(p.crouching);
        // Crouching sets the controller height to exactly 1.1.
        Assert.Equal(1.1f, p.cc.height);
        Engine.HoldKey(Key.LeftCtrl, false); Engine.Run(2, Igra.Korak);
        Assert.False(p.crouching);

        // more na jugu svijeta: pliva na površini, sporije
        var more = new Vector3(-200, 0, -8600);
        // The chosen point must lie more than 2 m below water level, so the player swims there
        // instead of wading.
        Assert.True(OpenWorld.I.Height(more.x, more.z) < OpenWorld.WaterLevel - 2f);
        Assert.True(OpenWorld.I.FastTravel(more, "more"));
        Igra.Sekunde(1.5f);
        Assert.True(p.Swimming);
        Assert.Equal("swim", p.animState);
        // The swimmer floats 1.15 m below water level, checked to one decimal.
        Assert.Equal(OpenWorld.WaterLevel - 1.15f, p.transform.position.y, 1);
        z = p.transform.position.z;
        Engine.HoldKey(Key.W, true); Engine.HoldKey(Key.LeftShift, true);
        Igra.Sekunde(1f);
        Engine.HoldKey(Key.W, false); Engine.HoldKey(Key.LeftShift, false);
        // Abs is used because the heading after FastTravel is not set. One second of swim-sprint
        // must cover between 1 and 2.7 m.
        Assert.InRange(Mathf.Abs(p.transform.position.z - z), 1f, 2.7f);
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void IgracPlivaDoObaleIIzlaziNaTlo()
    {
        var p = Igra.Nova().player;
        // od mora na jugu prema sjeveru: obala je gdje je tlo iznad visine plivanja
        float z = -8600f;
        while (OpenWorld.I.Height(-200, z) < OpenWorld.WaterLevel - 1.15f) z += 1f;
        // The player starts 12 m south of that shore point.
        Assert.True(OpenWorld.I.FastTravel(new Vector3(-200, 0, z - 12f), "more"));
        Igra.Sekunde(1.5f);
        Assert.True(p.Swimming);

        // Yaw 0 faces +z, which is north toward the shore.
        p.SetView(0f);                                  // licem prema obali
        Engine.HoldKey(Key.W, true);
        Igra.Sekunde(8f);
        Engine.HoldKey(Key.W, false);
        Engine.Run(2, Igra.Korak);
        Vector3 q = p.transform.position;
        Assert.False(p.Swimming);
        Assert.True(p.cc.isGrounded);
        // After 8 s of walking the player must be more than 5 m past the shoreline, out of the
        // water and standing on the ground.
        Assert.True(q.z > z + 5f, q.ToString());        // hoda dalje po obali
        // The player's height must match the terrain height at that spot, to one decimal.
        Assert.Equal(OpenWorld.I.Height(q.x, q.z), q.y, 1);
    }

    [Fact]
    public void Upozorenje18ZaustavljaVrijemeDokSeNePrihvati()
    {
        Igra.Meni();
        Igra.Klik("NOVA IGRA");
        Engine.Run(3, Igra.Korak);
        var p = GameController.I.player;
        // While the warning is on screen, timeScale is 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("UPOZORENJE  18+", Engine.ScreenText());
        Vector3 pos = p.transform.position;
        Engine.HoldKey(Key.W, true);
        Igra.Sekunde(0.5f);
        // Even with W held for 0.5 s, the position must stay exactly the same.
        Assert.Equal(pos, p.transform.position);        // vrijeme stoji

        Igra.Klik("IMAM 18+");
        Assert.Equal(1f, Time.timeScale);
        Igra.Sekunde(0.5f);
        Assert.NotEqual(pos, p.transform.position);
        Assert.DoesNotContain("IMAM 18+", Engine.ScreenText());
        Engine.HoldKey(Key.W, false);

        // sljedeća nova igra ga više ne pita
        Tipka(Key.Escape);
        Igra.Klik("GLAVNI MENI");
        Engine.Run(2, Igra.Korak);
        Assert.Equal("Meni", Engine.SceneName);
        Igra.Klik("NOVA IGRA");
        Engine.Run(3, Igra.Korak);
        Assert.Equal("Igra", Engine.SceneName);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("IMAM 18+", Engine.ScreenText());
    }

    [Fact]
    public void StrazarPrimjecujeGoniIPadaOdUdaracaZaXp()
    {
        var p = Igra.Nova().player;
        var e = Enemy.All.First(x => x.uid == "strazar_garaza");
        // The player is placed 3 m in front of the guard along the guard's forward axis, facing
        // the guard.
        Stavi(p, e.transform.position + e.transform.forward * 3f, e.transform.position);
        var stanja = new System.Collections.Generic.HashSet<Enemy.State>();
        // Records the guard's state on each of 90 frames (1.5 s). The chase state must appear at
        // least once.
        for (int i = 0; i < 90; i++) { Engine.Frame(Igra.Korak); stanja.Add(e.state); }
        Assert.Contains(Enemy.State.Potjera, stanja);

        int xp = GameState.Xp, km = GameState.Money;
        bool hoda = false;
        // Up to 900 frames (15 s) of the player following the guard and hitting him.
        for (int i = 0; i < 900 && !e.IsDead; i++)
        {
            // prati stražara i udara lijevim klikom kad je blizu
            Vector3 d = e.transform.position - p.transform.position; d.y = 0;
            p.SetView(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
            bool daleko = d.magnitude > 1.4f;
            // W is held only while the player is farther than 1.4 m from the guard. HoldKey is
            // called only when that changes, and the same call updates hoda.
            if (daleko != hoda) Engine.HoldKey(Key.W, hoda = daleko);
            // Close in, the button is down on every tenth frame and up on all the others. That
            // makes separate clicks, 6 per second.
            Engine.MouseButton(0, !daleko && i % 10 == 0);
            Engine.Frame(Igra.Korak);
            stanja.Add(e.state);
        }
        Assert.True(e.IsDead);
        Assert.Contains(Enemy.State.Napad, stanja);
        Assert.True(GameState.Health < GameState.MaxHealth);   // i on je udarao
        // Beating this guard gives exactly 40 XP, and money must go up.
        Assert.Equal(xp + 40, GameState.Xp);
        Assert.True(GameState.Money > km);
        Assert.Contains("pobijeđen stražar", Engine.ScreenText());
        Assert.Contains("porazen_strazar_garaza", GameState.Flags);
    }

    [Fact]
    public void KomandantovUdarPogadjaSamoUCrvenomKrugu()
    {
        var p = Igra.Nova().player;
        var k = Enemy.All.First(x => x.boss);
        // The player is placed 1.5 m in front of the boss, facing him.
        Stavi(p, k.transform.position + k.transform.forward * 1.5f, k.transform.position);
        // Waits up to 600 frames (10 s) for the wind-up message. Health is refilled on every frame
        // so earlier hits cannot kill the player first.
        for (int i = 0; i < 600 && !Engine.ScreenText().Contains("KOMANDANT sprema udar"); i++)
        { GameState.Health = GameState.MaxHealth; Engine.Frame(Igra.Korak); }
        Assert.Equal(Enemy.State.Napad, k.state);
        // igrač izađe iz kruga, a Komandant krene za njim
        var krug = k.transform.position;
        // Every enemy is stunned for 3 s. The player is then put 6 m from the spot where the
        // strike was aimed, with the boss only 1.5 m away from him. For the test to pass, health
        // must still be full after 1.3 s.
        foreach (var e in Enemy.All) e.Stun(3f);
        Stavi(p, krug + Vector3.right * 6f, krug);
        k.agent.Warp(krug + Vector3.right * 4.5f);
        GameState.Health = GameState.MaxHealth;
        Igra.Sekunde(1.3f);
        Assert.Equal(GameState.MaxHealth, GameState.Health);
    }

    [Fact]
    public void SmrtNudiUcitavanjeBudjenjeUHaliIMeni()
    {
        var gc = Igra.Nova();
        // Saving to slot 1 is what makes a load option appear on the death screen.
        gc.SaveToSlot(1);
        // Damage equal to MaxHealth takes health from full down to zero.
        GameState.Damage(GameState.MaxHealth);
        Igra.Sekunde(2f);
        Assert.True(gc.player.dead);
        string ekran = Engine.ScreenText();
        Assert.Contains("PAO SI…", ekran);
        Assert.Contains("Učitaj posljednju poziciju", ekran);
        // Escape must not hide the death screen.
        Tipka(Key.Escape);                              // pauza ne zatvara ekran smrti
        Assert.Contains("PAO SI…", Engine.ScreenText());

        Igra.Klik("Probudi se ponovo u hali");
        Engine.Run(2, Igra.Korak);
        var p = GameController.I.player;
        // Waking up builds a new GameController, so the player is read again from
        // GameController.I.
        Assert.NotSame(gc, GameController.I);
        Assert.False(p.dead);
        // Waking up restores 60% of max health, checked to one decimal, and places the player
        // within 1 m of (-3, 0, 31).
        Assert.Equal(GameState.MaxHealth * 0.6f, GameState.Health, 1);
        Assert.True(Vector3.Distance(new Vector3(-3, 0, 31), p.transform.position) < 1f);

        GameState.Damage(GameState.MaxHealth);
        Igra.Sekunde(2f);
        Igra.Klik("Glavni meni");
        Engine.Run(2, Igra.Korak);
        Assert.Equal("Meni", Engine.SceneName);
    }

    [Fact]
    public void MociTroseEnergijuIImajuPauzu()
    {
        var p = Igra.Nova().player;
        var m = p.powers;
        Assert.Equal(100f, m.energy);

        Tipka(Key.Q);                                   // vatrena kugla
        // The fireball costs roughly 16 to 19 energy from 100. The range leaves room for the
        // refill during the two steps.
        Assert.InRange(m.energy, 81f, 84f);
        Assert.Single(Object.FindObjectsByType<Fireball>());
        float en = m.energy;
        Tipka(Key.Q);                                   // još u pauzi
        // The check is >= because a press during cooldown spends nothing, while energy can still
        // refill.
        Assert.True(m.energy >= en);
        Assert.Single(Object.FindObjectsByType<Fireball>());

        Tipka(Key.Digit2);
        Assert.True(m.speedActive);
        Tipka(Key.R);
        // After speed and the fire ring, less than 5 energy is left. That is too little for the
        // next power.
        Assert.True(m.energy < 5f);
        Assert.Contains("VATRENI KRUG!", Engine.ScreenText());
        Tipka(Key.Digit3);                              // nema energije
        Assert.False(m.focusActive);
        Assert.Contains("Nema dovoljno energije.", Engine.ScreenText());
        Tipka(Key.Digit1);
        Assert.Contains("HAKER: nema uređaja u dometu.", Engine.ScreenText());
        Tipka(Key.F);
        Assert.True(m.lampOn);

        Igra.Sekunde(5f);                               // energija se puni
        // Five seconds of refill must bring energy back to at least 40.
        Assert.True(m.energy >= 40f);
        Tipka(Key.Digit4);
        Assert.True(Powers.Invisible);
        Tipka(Key.Digit4);                              // gasi se bez troška
        Assert.False(Powers.Invisible);
        Igra.Sekunde(4f);
        Tipka(Key.Digit3);
        Assert.True(m.focusActive);
        // While the focus power is active, time runs at a quarter of normal speed.
        Assert.Equal(0.25f, Time.timeScale);
        // The wait is 0.1 s longer than the power lasts. After it, timeScale must be back to 1.
        Igra.Sekunde(3.6f);                             // UM traje 3.5 s stvarnog vremena
        Assert.False(m.focusActive);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void AutoSeVoziVolanomRucnomIIzlaziNaE()
    {
        var p = Igra.Nova().player;
        // Picks the unbroken car parked within 0.5 m of (6, 0, 10).
        var auto = Drivable.Registry.First(d => !d.broken && Vector3.Distance(d.transform.position, new Vector3(6, 0, 10)) < 0.5f);
        // The player stands 2.2 m to the car's left side (-right), facing the car, which puts the
        // enter prompt in reach.
        Stavi(p, auto.transform.position - auto.transform.right * 2.2f, auto.transform.position);
        Engine.Run(3, Igra.Korak);
        Assert.Contains("[E] Uđi u auto", Engine.ScreenText());
        Tipka(Key.E);
        Assert.Same(auto, p.driving);

        Engine.HoldKey(Key.W, true);
        Igra.Sekunde(1f);
        Assert.True(auto.Speed > 5f);
        Assert.Contains(" km/h", Engine.ScreenText());
        float brzina = auto.Speed, smjer = auto.transform.eulerAngles.y;
        Engine.HoldKey(Key.Space, true); Engine.HoldKey(Key.D, true);
        Igra.Sekunde(0.5f);
        // Space is the handbrake, pulled while W is still held and D steers.
        Assert.True(auto.Speed < brzina);               // ručna koči i uz gas
        // Holding D must raise the car's yaw by more than 3° in 0.5 s.
        Assert.True(auto.transform.eulerAngles.y > smjer + 3f);
        Engine.HoldKey(Key.W, false); Engine.HoldKey(Key.Space, false); Engine.HoldKey(Key.D, false);
        Engine.HoldKey(Key.S, true);
        Igra.Sekunde(1.5f);
        // Holding S first brakes, then drives backward, so Speed ends up negative.
        Assert.True(auto.Speed < 0f);                   // kočnica, pa nazad
        Engine.HoldKey(Key.S, false);
        Igra.Sekunde(1.5f);

        Tipka(Key.E);
        Assert.Null(p.driving);
        Assert.True(p.cc.enabled);
        Assert.DoesNotContain(" km/h", Engine.ScreenText());
        Igra.Sekunde(1f);
        Assert.True(p.cc.isGrounded);
        // After leaving the car, the player must be beside it, less than 0.5 m above the car's
        // origin.
        Assert.True(p.transform.position.y < auto.transform.position.y + 0.5f, p.transform.position.ToString());   // pored auta, ne na krovu

        // auto koji pomjera mreža navigacija ne zaobilazi; kad pozicije prestanu, opet je prepreka
        var prepreka = auto.GetComponent<UnityEngine.AI.NavMeshObstacle>();
        // A remote position update turns off the car's NavMeshObstacle. After 1.5 s with no
        // further updates the obstacle must be on again.
        auto.ApplyRemote(auto.transform.position, auto.transform.eulerAngles.y);
        Assert.False(prepreka.enabled);
        Igra.Sekunde(1.5f);
        Assert.True(prepreka.enabled);
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void MackaSeMaziIVracaZdravlje()
    {
        var p = Igra.Nova().player;
        var macka = Animal.AllAnimals.First(a => a.name == "Macka_Tigrić");
        // Health is set to 50 so the healing can be seen.
        GameState.Health = 50;
        Stavi(p, macka.transform.position + Vector3.right, macka.transform.position);
        Engine.Run(3, Igra.Korak);
        Assert.Contains("[E] Pomazi mačku", Engine.ScreenText());
        Tipka(Key.E);
        // Petting adds 8 health, from 50 to 58.
        Assert.Equal(58f, GameState.Health);
        Assert.Contains("prede", Engine.ScreenText());
        Engine.Run(3, Igra.Korak);
        Tipka(Key.E);                                   // ponovo tek za minut
        // A second petting inside the cooldown adds nothing and shows a different message.
        Assert.Equal(58f, GameState.Health);
        Assert.Contains("se protegla", Engine.ScreenText());
    }

    // prst dolje, pomjeren kroz sekundu, podignut
    static void Prst(Vector2 od, Vector2 pomak)
    {
        // Finger 0 goes down for one step, jumps by pomak and is held there for a second, then
        // lifts for one more step.
        Engine.Finger(0, od, true); Engine.Run(1, Igra.Korak);
        Engine.Finger(0, od + pomak, true); Igra.Sekunde(1f);
        Engine.Finger(0, od + pomak, false); Engine.Run(1, Igra.Korak);
    }

    [Fact]
    public void DodirneKontrolePokazujuDugmadKojaRade()
    {
        Boot.EnsureInit();                              // postavke učitane, pa --touch
        // Touch mode is on for this test only. The finally block turns it off again and clears the
        // touch crouch and sprint toggles, so later tests run with the keyboard.
        Settings.ForceTouch = true;
        try
        {
            var p = Igra.Nova().player;
            string ekran = Engine.ScreenText();
            foreach (var d in new[] { "SKOK", "UDARAC", "SPRINT", "ČUČNI", "TORBA", "MAPA", "MOZAK" })
                Assert.Contains(d, ekran);
            Assert.DoesNotContain("CHAT", ekran);           // samo online

            Igra.Klik("SKOK");
            Engine.Run(8, Igra.Korak);
            // Eight steps after the jump button is pressed, the player must be above 0.3 m.
            Assert.True(p.transform.position.y > 0.3f);
            Igra.Sekunde(1f);
            Igra.Klik("ČUČNI");
            Engine.Run(2, Igra.Korak);
            Assert.True(p.crouching);
            // ČUČNI is a toggle: the first tap crouches and the second stands up.
            Igra.Klik("ČUČNI");
            Engine.Run(2, Igra.Korak);
            Assert.False(p.crouching);
            Igra.Klik("UDARAC");
            Assert.Equal(1, p.attackCount);
            Igra.Klik("VATRA");                             // pločica moći
            // The VATRA tile must spend energy, bringing it below 90.
            Assert.True(p.powers.energy < 90f);

            // palac lijevo, pomjeren gore: igrač hoda naprijed; prevlačenje desno okreće kameru
            Vector3 od = p.transform.position, naprijed = p.transform.forward, pogled = Camera.main.transform.forward;
            // The left thumb starts at (400, 300) and is dragged up 150 px. The player must move
            // more than 1 m along the heading he had before the drag.
            Prst(new Vector2(400, 300), new Vector2(0, 150));
            Assert.True(Vector3.Dot(p.transform.position - od, naprijed) > 1f, p.transform.position.ToString());
            Assert.Equal(Vector2.zero, Controls.TouchMove);     // prst podignut: stoji
            Prst(new Vector2(1400, 500), new Vector2(300, 0));
            // The right-side drag is 300 px to the right. A dot product below 0.98 means the
            // camera turned by more than about 11.5°.
            Assert.True(Vector3.Dot(pogled, Camera.main.transform.forward) < 0.98f);
            Igra.Klik("TORBA");
            Assert.True(GameController.I.hud.MenuOpen);
        }
        finally { Settings.ForceTouch = false; Controls.TouchCrouch = Controls.TouchSprint = false; }
    }
}
