/*
 * Runs the built game in two ways and checks what it shows. The first test starts the game as a
 * separate `dotnet` process and feeds it a command script on stdin, then checks the text it
 * prints. The second test drives the game inside the test process and checks that the engine logs
 * no errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DalriVan;
using Xunit;

public class PlayerTests
{
    // Player (stubs/Player) kao igrač: meni, NOVA IGRA, 18+, HUD na ekranu.
    [Fact]
    public void OdMenijaDoHudaNoveIgre()
    {
        // A fresh temp directory is used as both the working directory and HOME, so the child
        // process does not share files with other runs.
        string dir = Path.Combine(Path.GetTempPath(), "dalrivan-player-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DalriVan.dll"))
        { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.Environment["HOME"] = dir;
        using var p = Process.Start(psi);
        // The whole script is sent before any output is read. Closing stdin marks the end of the
        // script, and ReadToEnd blocks until the process closes its output.
        p.StandardInput.Write("wait 0.5\nscreen\nclick NOVA IGRA\nwait 1\nclick IMAM 18+\nwait 1\nscreen\n");
        p.StandardInput.Close();
        string izlaz = p.StandardOutput.ReadToEnd();
        // The process gets 120000 ms, two minutes, to exit.
        Assert.True(p.WaitForExit(120000));
        Assert.Contains("scene: Meni", izlaz);
        Assert.Contains("NASTAVI IGRU", izlaz);
        Assert.Contains("clicked: NOVA IGRA", izlaz);
        Assert.Contains("clicked: IMAM 18+", izlaz);
        Assert.Contains("scene: Igra", izlaz);
        Assert.Contains("TRENUTNI CILJ", izlaz);
        Assert.Contains("Pritisni E kod predmeta i ljudi", izlaz);
    }

    // Automatski test (DevPilot/test_zahtjev.txt) ide dalje i kad u igri nema Mirze ni stražara.
    [Fact]
    public void AutomatskiTestIdeDaljeBezMirzeIStrazara()
    {
        // An empty request file exists only while Igra.Nova runs. The finally block deletes it
        // even when Nova throws, so later tests never find it.
        Directory.CreateDirectory(Path.GetDirectoryName(PlaytestRunner.RequestFile));
        File.WriteAllText(PlaytestRunner.RequestFile, "");
        try { Igra.Nova(); }
        finally { File.Delete(PlaytestRunner.RequestFile); }
        UnityEngine.Object.Destroy(UnityEngine.Object.FindAnyObjectByType<NpcMirza>().gameObject);
        // ToList takes a snapshot of Enemy.All before any enemy is destroyed.
        foreach (var e in Enemy.All.ToList()) UnityEngine.Object.Destroy(e.gameObject);
        Igra.Sekunde(30f);
        // The test passes only if the engine logged no error during the 30 seconds. If one was
        // logged, LastError becomes the failure message.
        Assert.True(UnityEngine.Engine.ErrorCount == 0, UnityEngine.Engine.LastError);
    }
}
