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
    public const float Korak = 1f / 60f;

    static Igra()
    {
        // PlayerPrefs i pozicije idu u privremeni dom, ne u korisnikov
        string dom = Path.Combine(Path.GetTempPath(), "dalrivan-testovi-" + Environment.ProcessId);
        Directory.CreateDirectory(dom);
        Environment.SetEnvironmentVariable("HOME", dom);
        Engine.RegisterScene("Meni", () => new GameObject("Meni").AddComponent<MainMenu>());
        Engine.RegisterScene("Igra", () => new GameObject("Igra").AddComponent<GameController>());
    }

    /// <summary>Sve ispočetka: bez objekata, postavki i pozicija.</summary>
    public static void Cisto()
    {
        Engine.Reset();
        Pozadina();
        PlayerPrefs.DeleteAll();
        for (int s = 1; s <= 3; s++) File.Delete(GameState.SlotPath(s));
        GameState.NewGame();
    }

    /// <summary>Čeka da se pozadinski rad igre (segmenti svijeta, karta) završi: zauzima bazen niti, pa i mrežne pakete.</summary>
    public static void Pozadina()
    {
        while (ThreadPool.PendingWorkItemCount > 0) Thread.Sleep(10);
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
        if (Engine.Click("IMAM 18+") != null) Engine.Run(2, Korak);
        return GameController.I;
    }

    public static void Klik(string tekst)
    {
        Assert.NotNull(Engine.Click(tekst));
        Engine.Run(1, Korak);
    }

    public static void Sekunde(float s) => Engine.RunSeconds(s, Korak);
}
