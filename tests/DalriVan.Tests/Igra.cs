// Pomoćnik testova: scene kao u Playeru (stubs/Player), svježe stanje, frameovi s fiksnim korakom.
using System;
using System.IO;
using System.Threading;
using DalriVan;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Igra
{
    /// <summary>
    /// Fixed frame step of 1/60 s, so Sekunde(1f) runs about 60 frames.
    /// </summary>
    public const float Korak = 1f / 60f;

    static Igra()
    {
        // PlayerPrefs i pozicije idu u privremeni dom, ne u korisnikov
        string dom = Path.Combine(Path.GetTempPath(), "dalrivan-testovi-" + Environment.ProcessId);
        Directory.CreateDirectory(dom);
        // This runs in the static constructor, so HOME is redirected before any test reads
        // PlayerPrefs or slot files. The process id keeps concurrent test runs from sharing one
        // directory.
        Environment.SetEnvironmentVariable("HOME", dom);
        // svaka igra računa svijet u bazenu niti, a rad prošlih igara traje i u sljedećem testu:
        // bez čekanja na nove niti mrežni paketi ne stoje iza njega
        ThreadPool.SetMinThreads(32, 32);
        Engine.RegisterScene("Meni", () => new GameObject("Meni").AddComponent<MainMenu>());
        Engine.RegisterScene("Igra", () => new GameObject("Igra").AddComponent<GameController>());
    }

    /// <summary>Sve ispočetka: bez objekata, postavki i pozicija.</summary>
    public static void Cisto()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        // Slots 1 to 3 are removed so no test sees a save left by an earlier one. File.Delete does
        // not throw when the file itself is absent.
        for (int s = 1; s <= 3; s++) File.Delete(GameState.SlotPath(s));
        GameState.NewGame();
    }

    public static void Meni()
    {
        Cisto();
        Engine.LoadScene("Meni");
        Engine.Run(3, Korak);
    }

    /// <summary>Nova igra iz menija, 18+ prihvaćen.</summary>
    public static GameController Nova()
    {
        Meni();
        Klik("NOVA IGRA");
        Engine.Run(3, Korak);
        // The 18+ prompt appears only until it is accepted once, so Click returns null on later
        // games and Nova works either way.
        if (Engine.Click("IMAM 18+") != null) Engine.Run(2, Korak);
        return GameController.I;
    }

    public static void Klik(string tekst)
    {
        // Fails the test when no visible element carries this text.
        Assert.NotNull(Engine.Click(tekst));
        Engine.Run(1, Korak);
    }

    public static void Sekunde(float s) => Engine.RunSeconds(s, Korak);
}
