// Glavni meni (scena "Meni"): postavke, moj lik, zasluge i izlaz, lista servera — klikom kao igrač.
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Settings are static and outlive each test, so every test that changes them puts them back in a
/// finally block.
/// </summary>
public class MeniTests
{
    /// <summary>
    /// A single press followed by two fixed steps, so the next assertion sees its effect.
    /// </summary>
    static void Tipka(Key k) { Engine.PressKey(k); Engine.Run(2, Igra.Korak); }

    [Fact]
    public void PostavkeNazadSpremaKlizacIPrekidac()
    {
        Igra.Meni();
        // The values read here are the ones the finally block restores.
        float muzika = Settings.VolMusic; bool obrnuto = Settings.InvertY;
        try
        {
            Igra.Klik("POSTAVKE");
            Igra.Klik("Zvuk");
            // Slide returns the label of the slider it moved.
            Assert.Equal("Muzika", Engine.Slide("Muzika", 0.25f));
            Assert.Equal(0.25f, Settings.VolMusic);
            Assert.False(PlayerPrefs.HasKey("vol_muzika"));   // sprema tek NAZAD
            Igra.Klik("Kontrole");
            Igra.Klik("Obrnuta vertikalna osa");
            Assert.Equal(!obrnuto, Settings.InvertY);
            Igra.Klik("NAZAD");
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("vol_muzika"));
            // The inverted axis is stored as 1 or 0.
            Assert.Equal(obrnuto ? 0 : 1, PlayerPrefs.GetInt("obrnuto_y"));
            Assert.DoesNotContain("Kontrole", Engine.ScreenText());
            // sljedeće pokretanje čita sačuvano
            Settings.VolMusic = 0.6f; Settings.InvertY = obrnuto;
            // The in-memory values are overwritten first, so after Load they can only have come
            // from PlayerPrefs.
            Settings.Load();
            Assert.Equal(0.25f, Settings.VolMusic);
            Assert.Equal(!obrnuto, Settings.InvertY);
        }
        finally { Settings.VolMusic = muzika; Settings.InvertY = obrnuto; }
    }

    [Fact]
    public void PostavkeIzPauzeSpremajuIVracajuUPauzu()
    {
        var igra = Igra.Nova();
        try
        {
            Tipka(Key.Escape);
            Igra.Klik("POSTAVKE");
            Igra.Klik("Sjene");
            Assert.False(Settings.Shadows);
            Igra.Klik("NAZAD");
            // The default of 1 in GetInt makes a missing key fail the check, so 0 must have been
            // saved.
            Assert.Equal(0, PlayerPrefs.GetInt("sjene", 1));
            // Once the quality change is applied, the moon casts no shadows.
            Assert.Equal(LightShadows.None, igra.level.atmosphere.moon.shadows);   // game.ApplyQuality
            Assert.Contains("PAUZA", Engine.ScreenText());
        }
        finally { Settings.Shadows = true; Settings.Quality = 1; }
    }

    [Fact]
    public void PromjenaTipkeZauzetaTipkaOdustajanjeIZadaneTipke()
    {
        Igra.Meni();
        try
        {
            Igra.Klik("POSTAVKE");
            Igra.Klik("Kontrole");
            // Clicking the button for W puts the menu into waiting for a key.
            Igra.Klik("W");
            Assert.Contains("… pritisni tipku …", Engine.ScreenText());
            Tipka(Key.K);
            Assert.Equal(Key.K, Settings.Binding("naprijed"));
            // The binding is saved as the int value of the Key.
            Assert.Equal((int)Key.K, PlayerPrefs.GetInt("tipka_naprijed"));
            // zauzeta tipka: ništa se ne mijenja, samo upozorenje
            Igra.Klik("S");
            Tipka(Key.E);
            Assert.Equal(Key.S, Settings.Binding("nazad"));
            // E is already bound to another action, so the change is refused and only a warning is
            // shown.
            Assert.Contains("Tipka E je već zauzeta za „Interakcija“", Engine.ScreenText());
            // Escape odustaje od promjene
            Igra.Klik("A");
            Tipka(Key.Escape);
            Assert.Equal(Key.A, Settings.Binding("lijevo"));
            Assert.DoesNotContain("… pritisni tipku …", Engine.ScreenText());
            Igra.Klik("Vrati zadane tipke");
            Assert.Equal(Key.W, Settings.Binding("naprijed"));
            // Resetting the bindings writes -1 for the forward binding.
            Assert.Equal(-1, PlayerPrefs.GetInt("tipka_naprijed"));
        }
        finally { Settings.ResetBindings(); }
    }

    [Fact]
    public void RogoviSePaleIGaseIPamte()
    {
        Igra.Meni();
        Igra.Klik("MOJ LIK");
        Igra.Klik("Udarac");
        Igra.Klik("Podigni");
        Igra.Klik("Rogovi: ISKLJUČENI");
        Assert.True(Horns.Enabled);
        Assert.Equal(1, PlayerPrefs.GetInt("rogovi"));
        Assert.NotNull(GameObject.Find("Rogovi"));
        foreach (var rog in GameObject.Find("Rogovi").GetComponentsInChildren<MeshFilter>())
        {
            // oba roga: lica gledaju van, kamo i normale
            var m = rog.sharedMesh; var v = m.vertices; var n = m.normals; var t = m.triangles;
            float van = 0f;
            // For each triangle, the face normal (the cross product of two edges, taken in winding
            // order) is dotted with the stored normal of its first corner. Example: corners
            // (0,0,0), (0,1,0) and (1,0,0) give a cross product of (0,0,-1), so a stored normal of
            // (0,0,-1) adds +1. A positive total means winding and normals mostly agree.
            for (int i = 0; i < t.Length; i += 3) van += Vector3.Dot(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]), n[t[i]]);
            Assert.True(van > 0f, rog.name);
        }
        Igra.Klik("Rogovi: UKLJUČENI");
        Assert.Equal(0, PlayerPrefs.GetInt("rogovi"));
        Assert.Null(GameObject.Find("Rogovi"));
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void ZasluzePaIzlazGasiIgru()
    {
        Igra.Meni();
        Igra.Klik("ZASLUGE");
        Assert.Contains("Hvala što igraš.", Engine.ScreenText());
        Igra.Klik("IZLAZ");
        // The engine only records the request to quit.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void DodajServerTraziAdresuPaPrikazujeStatusIUklanja()
    {
        Igra.Meni();
        // An empty string means hosting started, here with 16 slots.
        Assert.Equal("", Net.HostDedicated("Moj server", 47834, "", 16));
        try
        {
            Igra.Klik("IGRAJ ONLINE");
            Igra.Klik("+ Dodaj server");
            Igra.Klik("Sačuvaj");
            Assert.Contains("Upiši adresu servera.", Engine.ScreenText());
            // Saving the empty form shows a warning and stores nothing.
            Assert.Empty(ServerList.Load());

            // Type finds each input field by its placeholder text.
            Assert.True(Engine.Type("npr. Bašta", "Kod Mirze"));
            Assert.True(Engine.Type("npr. 203.0.113.20:7777", "127.0.0.1:47834"));
            Igra.Klik("Sačuvaj");
            Assert.Contains(("Kod Mirze", "127.0.0.1:47834"), ServerList.Load());
            var sat = Stopwatch.StartNew();
            // upit ide preko UDP-a u pozadini; frameovi idu dok ne stigne odgovor
            while (Engine.ScreenText().Contains("provjeravam…") && sat.ElapsedMilliseconds < 10000)
            { Engine.Frame(Igra.Korak); Thread.Sleep(2); }
            string ekran = Engine.ScreenText();
            Assert.Contains("<b>Kod Mirze</b>", ekran);
            // The status line must show online, the server's name, 0 of 16 players and a numeric
            // ping in ms.
            Assert.Matches(@"● online</color> · Moj server · 0/16 igrača · \d+ ms", ekran);

            Igra.Klik("Ukloni");
            Assert.Empty(ServerList.Load());
            Assert.Contains("Još nema servera", Engine.ScreenText());
        }
        finally { Net.Leave(); Net.MaxPlayers = 8; }
    }
}
