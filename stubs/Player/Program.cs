// Stand-in for the Unity player (DalriVan.exe): registers the game's two scenes, starts with "Meni",
// runs frames paced to real time and takes typed commands, one a line, on standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using DalriVan;
using UnityEngine;
using UnityEngine.InputSystem;

static class Program
{
    static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
    static bool _inputEnded;

    static int Main(string[] args)
    {
        Engine.RegisterScene("Meni", () => new GameObject("Meni").AddComponent<MainMenu>());
        Engine.RegisterScene("Igra", () => new GameObject("Igra").AddComponent<GameController>());
        new Thread(ReadInput) { IsBackground = true }.Start();

        Engine.LoadScene("Meni");
        var clock = Stopwatch.StartNew();
        double last = 0;
        Func<bool> busy = null; // naredba koja još traje
        while (!Engine.QuitRequested)
        {
            // A targetFrameRate of zero or below paces frames at 60 per second in this stub,
            // whereas the Unity desktop player with its default of -1 renders as fast as it can.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double now = clock.Elapsed.TotalSeconds, wait = last + 1.0 / fps - now;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)Math.Min(now - last, 1.0 / 3));
            last = now;
            if (busy == null || !busy())
            {
                busy = null;
                if (Lines.TryTake(out var line)) busy = Command(line.Trim());
                else if (_inputEnded && Lines.Count == 0 && !Application.isBatchMode) Application.Quit();
            }
        }
        return Engine.ExitCode;
    }

    static void ReadInput()
    {
        string l;
        while ((l = Console.ReadLine()) != null) Lines.Add(l);
        _inputEnded = true;
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Izvrši naredbu; vraća uslov koji drži sljedeću naredbu dok traje, ili null.
    static Func<bool> Command(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return null;
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        var a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            case "wait":
                float until = Time.unscaledTime + Num(rest);
                return () => Time.unscaledTime < until;
            case "click":
                int nth = 1, hash = rest.LastIndexOf(" #");   // "click Kupi #3": treće dugme s tim natpisom
                if (hash > 0 && int.TryParse(rest.Substring(hash + 2), out nth)) rest = rest.Substring(0, hash);
                else nth = 1;
                var label = Engine.Click(rest, nth);
                Console.WriteLine(label != null ? "clicked: " + label : "no button: " + rest);
                return null;
            case "slide":
                int at = rest.LastIndexOf('=');
                var row = at < 0 ? null : Engine.Slide(rest.Substring(0, at), Num(rest.Substring(at + 1)));
                Console.WriteLine(row != null ? "slid: " + row : "no slider: " + rest);
                return null;
            case "touch":
                if (a.Length < 4) { Console.WriteLine("touch X Y DX DY [S]"); return null; }
                return Swipe(new Vector2(Num(a[0]), Num(a[1])), new Vector2(Num(a[2]), Num(a[3])), a.Length > 4 ? Num(a[4]) : 0f);
            case "type":
                int eq = rest.IndexOf('=');
                if (eq < 0 || !Engine.Type(rest.Substring(0, eq), rest.Substring(eq + 1))) Console.WriteLine("no field: " + rest);
                return null;
            case "key":
                if (!Enum.TryParse(a[0], true, out Key key)) { Console.WriteLine("no key: " + a[0]); return null; }
                if (a.Length < 2) { Engine.PressKey(key); return null; }
                return Hold(Num(a[1]), down => Engine.HoldKey(key, down));
            case "mouse":
                if (a.Length > 0 && a[0] == "left")
                    return Hold(a.Length < 2 ? 0 : Num(a[1]), down => Engine.MouseButton(0, down));
                if (a.Length == 2) Engine.MoveMouse(Num(a[0]), Num(a[1]));
                return null;
            case "screen":
                Console.WriteLine(Engine.ScreenText());
                return null;
            case "quit":
                Application.Quit();
                return null;
        }
        Console.WriteLine("unknown command: " + line);
        return null;
    }

    // Prst dolje na tački, pomjeren za offset kroz S sekundi, pa podignut (Began, Moved…, Ended).
    static Func<bool> Swipe(Vector2 from, Vector2 by, float seconds)
    {
        Engine.Finger(0, from, true);
        float start = Time.unscaledTime;
        int step = 0;   // 0 pomjera se, 1 podignut, 2 gotovo
        return () =>
        {
            if (step == 2) return false;
            float k = seconds > 0f ? Mathf.Clamp01((Time.unscaledTime - start) / seconds) : 1f;
            Engine.Finger(0, from + by * k, step == 0);
            if (step == 1 || k >= 1f) step++;
            return true;
        };
    }

    // Drži tipku ili dugme S sekundi (bar jedan frame), pa ga pusti.
    static Func<bool> Hold(float seconds, Action<bool> set)
    {
        set(true);
        float until = Time.unscaledTime + seconds;
        int frame = Time.frameCount;
        return () =>
        {
            if (Time.unscaledTime < until || Time.frameCount == frame) return true;
            set(false);
            return false;
        };
    }
}
