// Stand-in for the Unity engine: Application (a desktop player: paths, command line, frame rate, Quit).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_persistent;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        static int s_batch = -1;
        public static bool isBatchMode
        {
            get
            {
                if (s_batch < 0) s_batch = Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0 ? 1 : 0;
                return s_batch == 1;
            }
        }
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Built from the working directory, while Unity's player places the _Data folder beside
        /// its executable, so the two differ when the game is started from elsewhere.
        /// </summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "DalriVan_Data");

        /// <summary>$HOME/.config/unity3d/DalriVan/DalriVan, created when first asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string p = Path.Combine(home, ".config", "unity3d", "DalriVan", "DalriVan");
                if (p != s_persistent) { Directory.CreateDirectory(p); s_persistent = p; }
                return p;
            }
        }

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.ExitCode = exitCode;
            Engine.SendQuit();
        }

        public static event Action quitting;
        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Engine.ReportException(e); } }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
        internal static void Reset() { lockState = CursorLockMode.None; visible = true; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>The screen is 1920x1080; SetResolution records the request (window mode) but the surface keeps that size.</summary>
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920×1080 in this stub, whereas Unity reports the current window size, which
        /// follows SetResolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        /// <summary>
        /// A fixed list of four modes, whereas Unity lists what the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout { get; set; }
        /// <summary>The last size asked for by SetResolution (0 when never asked).</summary>
        internal static int s_requestedWidth, s_requestedHeight;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_requestedWidth = width; s_requestedHeight = height;
            fullScreenMode = fullscreenMode;
        }

        internal static void Reset() { fullScreenMode = FullScreenMode.FullScreenWindow; s_requestedWidth = s_requestedHeight = 0; sleepTimeout = 0; }
    }

    public sealed class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
