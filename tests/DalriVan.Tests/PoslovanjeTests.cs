// Usluge u gradu (JOBS 27: hotel — soba, zdravlje, potraga očišćena, igra sačuvana).
using System.Linq;
using DalriVan;
using UnityEngine;
using Xunit;

public class PoslovanjeTests
{
    [Fact]
    public void SobaUHoteluLijeciBrisePotraguASnimakVracaIspredHotela()
    {
        var gc = Igra.Nova();
        var p = gc.player;
        var vrata = Interactable.All.OfType<EnterDoor>().First(d => d.placeName == "Hotel Bosna");
        vrata.Interact(p);
        // Half a second lets the door transition finish before the location is checked.
        Igra.Sekunde(0.5f);
        Assert.Equal("Hotel Bosna", MapData.LocationName(p.transform.position));
        // Starting state: 100 KM, 50 damage and 3 stars. The 45 KM room leaves 55.
        GameState.Money = 100;
        GameState.Damage(50f);
        Law.Escalate(3);
        Interactable.All.OfType<Clerk>().First(c => c.prompt == "Iznajmi sobu").Interact(p);
        // One frame lets the clerk's menu appear before it is clicked.
        Engine.Run(1, Igra.Korak);
        Igra.Klik("Soba — 45 KM");
        Assert.Equal(55, GameState.Money);
        Assert.Equal(GameState.MaxHealth, GameState.Health);
        Assert.Equal(0, Law.Stars);

        // snimak iz sobe se učitava ispred hotela, na tlu (ne u praznini ispod svijeta)
        gc.LoadSlot(1);
        Igra.Sekunde(1f);
        // The player is fetched again from GameController because loading a slot may replace it.
        p = GameController.I.player;
        Assert.True(Vector3.Distance(p.transform.position, vrata.transform.position) < 4f, p.transform.position.ToString());
        Assert.True(p.cc.isGrounded);
    }
}
