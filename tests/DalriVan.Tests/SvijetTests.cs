// Otvoreni svijet, poslovi i mapa (JOBS.md 16, 25, 31): kroz igru pokrenutu kao iz menija.
using System.Linq;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SvijetTests
{
    /// <summary>
    /// Both properties read the singletons on every access, so after each Igra.Nova they return the
    /// new game's objects.
    /// </summary>
    static OpenWorld Svijet => OpenWorld.I;
    static PlayerController Igrac => GameController.I.player;

    /// <summary>
    /// Projects a point onto the XZ ground plane, dropping height, so distance checks are
    /// horizontal only.
    /// </summary>
    static Vector2 Ravno(Vector3 p) => new Vector2(p.x, p.z);

    // Prvo selo na spisku; brzo putovanje vodi do tačke na putu kod njegovog ulaza.
    static OpenWorld.Town Selo() => Svijet.Towns.First(t => t.kind == TownKind.Selo);

    /// <summary>
    /// Sends a full left click: the press and the release are each followed by one engine step, so
    /// they arrive on separate frames.
    /// </summary>
    static void Klikni()
    {
        Engine.MouseButton(0, true); Engine.Run(1, Igra.Korak);
        Engine.MouseButton(0, false); Engine.Run(1, Igra.Korak);
    }

    [Fact]
    public void SvijetImaSelaVarosiGradoveIPuteveDoSvakogNaselja()
    {
        Igra.Nova();
        Assert.Contains(Svijet.Towns, t => t.kind == TownKind.Selo);
        Assert.Contains(Svijet.Towns, t => t.kind == TownKind.Varos);
        Assert.Contains(Svijet.Towns, t => t.kind == TownKind.Grad);
        var putevi = Svijet.Roads.Where(r => !r.street).ToList();
        // Each town must be the first or last point of some non-street road, within 1 unit of the
        // town centre.
        foreach (var t in Svijet.Towns)
            Assert.Contains(putevi, r => Vector2.Distance(Ravno(r.pts[0]), t.c) < 1f || Vector2.Distance(Ravno(r.pts[^1]), t.c) < 1f);
        // ulice u varoši i gradu
        Assert.Contains(Svijet.Roads, r => r.street);
    }

    [Fact]
    public void BrzoPutovanjeStavljaIgracaNaTloINaseljeSeOtkriva()
    {
        Igra.Nova();
        var selo = Selo();
        var cilj = Svijet.TownTravelPoint(selo);
        // The travel point is not ready before the trip; FastTravel makes it ready.
        Assert.False(Svijet.IsReady(cilj));

        Assert.True(Svijet.FastTravel(cilj, selo.name));
        Assert.True(Svijet.IsReady(cilj));
        // After 0.6 s of settling, the player must be within 3 units horizontally and grounded.
        // Height must be between 0.5 below and 1.5 above the terrain.
        Igra.Sekunde(0.6f);
        var p = Igrac.transform.position;
        Assert.True(Vector2.Distance(Ravno(p), Ravno(cilj)) < 3f, p.ToString());
        Assert.True(Igrac.cc.isGrounded, "igrač ne stoji na tlu " + p);
        Assert.InRange(p.y, Svijet.Height(p.x, p.z) - 0.5f, Svijet.Height(p.x, p.z) + 1.5f);
        Assert.Contains(selo.name, GameState.Discovered);

        // iz zgrade nema brzog putovanja
        Interior.Enter(PlaceKind.Kafana, "Kafana Žar", 1, p, 0f, Igrac);
        // While inside an interior, FastTravel returns false and the player stays inside.
        Assert.False(Svijet.FastTravel(Vector3.zero, "Stara Hala"));
        Assert.True(Interior.Inside);
    }

    [Fact]
    public void DostavaPaketaSeIsplatiNaCiljuABezPaketaPropada()
    {
        Igra.Nova();
        var selo = Selo();
        Svijet.FastTravel(Svijet.TownTravelPoint(selo), selo.name);
        var od = Igrac.transform.position;
        // Offers depend on the seed argument. Seeds 0 to 49 are searched for the first delivery
        // job, and First throws if there is none.
        var posao = Enumerable.Range(0, 50).SelectMany(s => Jobs.Offers(od, s)).First(j => j.type == "dostava");

        Jobs.Accept(posao);
        Assert.Same(posao, Jobs.Active);
        Assert.True(GameState.Has("paket"));
        int novac = GameState.Money;
        Svijet.FastTravel(posao.target, "cilj");
        // Two engine steps at the target are enough for the job to finish: the package is removed
        // and the reward is paid.
        Engine.Run(2, Igra.Korak);
        Assert.Null(Jobs.Active);
        Assert.False(GameState.Has("paket"));
        Assert.Equal(novac + posao.reward, GameState.Money);

        // bez paketa posao propada bez plate
        var drugi = Enumerable.Range(0, 50).SelectMany(s => Jobs.Offers(Igrac.transform.position, s)).First(j => j.type == "dostava");
        Jobs.Accept(drugi);
        // Removing the package before arriving makes the job end with no pay.
        GameState.RemoveItem("paket");
        novac = GameState.Money;
        Svijet.FastTravel(drugi.target, "cilj");
        Engine.Run(2, Igra.Korak);
        Assert.Null(Jobs.Active);
        Assert.Equal(novac, GameState.Money);
    }

    /// <summary>
    /// Clears the waypoint first, so the next click on the map sets a marker instead of removing
    /// one.
    /// </summary>
    static void Mapa()
    {
        MapData.HasWaypoint = false;
        Engine.PressKey(Key.M);
        Engine.Run(3, Igra.Korak);
        Assert.NotNull(Object.FindAnyObjectByType<MapView>());
    }

    [Fact]
    public void KlikNaMapuPostavljaMarkerIRutuDrugiGaUklanja()
    {
        Igra.Nova();
        Mapa();
        // The first click sets a waypoint under the mouse. The route must start within 0.5 of the
        // player and end at the waypoint. More than two points means it follows roads.
        Klikni();
        Assert.True(MapData.HasWaypoint);
        Assert.True(MapData.RouteToWaypoint);
        Assert.Equal(Ravno(MapData.Waypoint), Ravno(MapData.Route[^1]));
        Assert.True(Vector2.Distance(Ravno(Igrac.transform.position), Ravno(MapData.Route[0])) < 0.5f);
        Assert.True(MapData.Route.Count > 2, "ruta ne ide putevima");

        // A second click at the same spot removes the marker.
        Klikni();
        Assert.False(MapData.HasWaypoint);
    }

    [Fact]
    public void PrevlacenjePomjeraKartuATockicZumiraOkoMisa()
    {
        Igra.Nova();
        Mapa();
        // miš u sredinu pogleda na kartu
        var ugl = new Vector3[4];
        // Corners 0 and 2 are bottom-left and top-right. The mouse moves by the delta from its
        // current position to their midpoint.
        Object.FindObjectsByType<RectTransform>().First(r => r.name == "pogled").GetWorldCorners(ugl);
        var m = Mouse.current.position.ReadValue();
        Engine.MoveMouse((ugl[0].x + ugl[2].x) / 2f - m.x, (ugl[0].y + ugl[2].y) / 2f - m.y);
        Engine.Run(1, Igra.Korak);
        // 24000 / 540 ≈ 44.4 world units per pixel.
        const float MPoPikselu = 24000f / 540f;   // cijeli svijet na 540 px pri zumu 1

        // Records the waypoint at the centre, then clears it with a second click.
        Klikni();
        var w1 = MapData.Waypoint;
        Klikni();

        // prevlačenje ne postavlja marker, a karta se pomjeri s mišem
        Engine.MouseButton(0, true); Engine.Run(1, Igra.Korak);
        // A 40 px drag up with the button held must not set a marker.
        Engine.MoveMouse(0, 40); Engine.Run(1, Igra.Korak);
        Engine.MouseButton(0, false); Engine.Run(1, Igra.Korak);
        Assert.False(MapData.HasWaypoint);
        // Moving back 40 px returns to the same pixel. Because the map moved, the click lands
        // about 40 × 44.4 ≈ 1778 units further in z, within 30.
        Engine.MoveMouse(0, -40); Engine.Run(1, Igra.Korak);
        Klikni();
        var w2 = MapData.Waypoint;
        Assert.Equal(w1.x, w2.x, 1f);
        Assert.Equal(40f * MPoPikselu, w2.z - w1.z, 30f);

        // zum ostavlja tačku pod mišem na mjestu: klik sad skida marker
        Engine.Scroll(1f); Engine.Run(1, Igra.Korak);
        // After one scroll notch, a click at the same pixel removes the marker, so that world
        // point stayed under the mouse.
        Klikni();
        Assert.False(MapData.HasWaypoint);
        // 54 px at the new zoom is expected to equal −54 × 44.4 / 1.2 ≈ −2000 units in z, so one
        // notch is taken as a 1.2× zoom.
        Engine.MoveMouse(0, 54); Engine.Run(1, Igra.Korak);
        Klikni();
        Assert.Equal(w2.x, MapData.Waypoint.x, 1f);
        Assert.Equal(-54f * MPoPikselu / 1.2f, MapData.Waypoint.z - w2.z, 30f);
    }

    [Fact]
    public void BrzoPutovanjeSMapeNudiHaluIOtkrivenaNaseljaIZatvaraMapu()
    {
        Igra.Nova();
        var selo = Selo();
        var neotkriveno = Svijet.Towns.First(t => t != selo);
        GameState.Discover(selo.name);
        Mapa();
        // The dropdown lists the starting hall and the discovered village. No other town may
        // appear as "name (".
        Igra.Klik("Brzo putovanje ▾");
        var ekran = Engine.ScreenText();
        Assert.Contains("Stara Hala (početak)", ekran);
        Assert.DoesNotContain(neotkriveno.name + " (", ekran);

        // Picking the village closes the map and the menu, then moves the player to its travel
        // point.
        Igra.Klik(selo.name + " (selo)");
        Assert.Null(Object.FindAnyObjectByType<MapView>());
        Assert.False(GameController.I.hud.MenuOpen);
        Assert.True(Vector2.Distance(Ravno(Igrac.transform.position), Ravno(Svijet.TownTravelPoint(selo))) < 3f);
        // radar pokazuje ime mjesta
        Igra.Sekunde(0.6f);
        // After 0.6 s the minimap shows the village name as one of its texts.
        Assert.Contains(Object.FindAnyObjectByType<Minimap>().GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == selo.name);
    }

    [Fact]
    public void ImeMjestaZaPodrucjaHubaNaseljaIMore()
    {
        Igra.Nova();
        Assert.Equal("Stara Hala", MapData.LocationName(new Vector3(0, 0, 30)));
        Assert.Equal("Dvorište", MapData.LocationName(Vector3.zero));
        Assert.Equal("Kotlovnica", MapData.LocationName(new Vector3(-26, 0, 3)));   // najmanje područje koje je sadrži
        var grad = Svijet.Towns.First(t => t.kind == TownKind.Grad);
        Assert.Equal(grad.name, MapData.LocationName(new Vector3(grad.c.x, 0, grad.c.y)));
        // u gradu su prodavci obični prolaznici, ne influenceri bez imena
        Svijet.FastTravel(new Vector3(grad.c.x, 0, grad.c.y), grad.name);
        Igra.Sekunde(1.5f);
        // Only pedestrians whose parent object is named "Zivot_" plus the town name are checked.
        // Each must have a non-empty Who.
        var ljudi = Object.FindObjectsByType<Pedestrian>(FindObjectsSortMode.None).Where(x => x.transform.parent.name == "Zivot_" + grad.name).ToArray();
        Assert.NotEmpty(ljudi);
        Assert.All(ljudi, x => Assert.False(string.IsNullOrEmpty(x.Who)));
        // The test expects the point (11800, 11800) to lie in open sea.
        Assert.Equal("Otvoreno more", MapData.LocationName(new Vector3(11800, 0, 11800)));
    }
}
