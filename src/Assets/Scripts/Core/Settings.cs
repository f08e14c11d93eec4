/*
 * Holds game settings as static fields with built-in defaults, plus the action-to-key table that
 * Controls uses. Load reads every value from PlayerPrefs, with some defaults differing on mobile,
 * reads key overrides and the --touch switch, then calls Apply. Apply pushes the values to the
 * engine: frame rate, window size, quality level, shadows, texture and LOD settings, URP render
 * scale and MSAA, and audio volumes. Save writes all fields back. Key overrides live only in
 * _bind, and Binding falls back to each action's default, so clearing _bind restores the default
 * layout. SetQuality, SetBinding and ResetBindings save at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DalriVan
{
    /// <summary>
    /// Postavke igre (spremaju se u PlayerPrefs). Sve ima fiksne zadane vrijednosti
    /// koje djeluju i na prvom pokretanju, a mijenjaju se u izborniku Postavke.
    /// </summary>
    public static class Settings
    {
        // Tipkovnica i miš — akcija -> oznaka + zadana tipka.
        public static readonly System.Collections.Generic.Dictionary<string, (string label, Key Default)> Actions =
            new()
            {
                ["naprijed"]  = ("Naprijed", Key.W),
                ["nazad"]     = ("Nazad", Key.S),
                ["lijevo"]    = ("Lijevo", Key.A),
                ["desno"]     = ("Desno", Key.D),
                ["sprint"]    = ("Sprint", Key.LeftShift),
                ["skok"]      = ("Skok", Key.Space),
                ["cucanj"]    = ("Čučanje", Key.LeftCtrl),
                ["interakcija"] = ("Interakcija", Key.E),
                ["inventar"]  = ("Inventar", Key.Tab),
                ["mapa"]      = ("Mapa", Key.M),
                ["misije"]    = ("Misije", Key.J),
                ["pauza"]     = ("Pauza", Key.Escape),
                ["kamera"]    = ("Prvo/treće lice", Key.V),
                ["chat"]      = ("Chat (online)", Key.T),
                ["mozak"]     = ("MOZAK (vodič)", Key.G),
                ["moc_haker"]   = ("Moć: Haker", Key.Digit1),
                ["moc_brzina"]  = ("Moć: Brzina", Key.Digit2),
                ["moc_um"]      = ("Moć: Um (IQ)", Key.Digit3),
                ["moc_vatra"]   = ("Moć: Vatrena kugla", Key.Q),
                ["moc_krug"]    = ("Moć: Vatreni krug", Key.R),
                ["moc_nevidljivost"] = ("Moć: Nevidljivost", Key.Digit4),
                ["moc_lampa"]        = ("Lampa", Key.F),
            };

        /// <summary>
        /// Only actions the player rebound appear here; a missing entry means the default key from
        /// Actions.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Key> _bind = new();

        // Upravljanje i zvuk
        public static float Sensitivity = 0.15f;
        public static bool InvertY;
        public static float VolMaster = 0.8f, VolMusic = 0.6f, VolSfx = 0.8f, VolVoice = 0.8f;

        // Testni prekidač za mobilni raspored upravljanja na PC-u
        public static bool ForceTouch;
        /// <summary>
        /// True on mobile platforms, or on any platform when Load found --touch on the command
        /// line.
        /// </summary>
        public static bool IsMobile => Application.isMobilePlatform || ForceTouch;

        // Grafika
        public static int Quality = 1; // 0 nizak | 1 srednji | 2 visok | 3 najviši
        public static bool Shadows = true;
        public static bool Fog = true;
        public static bool Fullscreen = true;
        public static bool FirstPerson;
        public static int FpsLimit = 60; // 0 = bez limita

        // Kako stvari izgledaju
        public static float UiScale = 1f, RenderScale = 1.25f;
        public static int Msaa = 4; // 0 / 2 / 4 / 8

        // Veličina prozora (PC): 0 = izvorna rezolucija zaslona.
        public static int ResW, ResH;

        // Online
        public static string OnlineName = "Anons";
        /// <summary>
        /// Empty until the player enters an address.
        /// </summary>
        public static string OnlineIp = "";

        /// <summary>
        /// Fields whose fallback is their own current value keep that value when nothing is stored.
        /// The first run therefore uses the defaults declared above, and on mobile, quality 0,
        /// render scale 0.85 and MSAA 2.
        /// </summary>
        public static void Load()
        {
            Sensitivity = PlayerPrefs.GetFloat("osjetljivost", Sensitivity);
            // Booleans are stored as 1/0 ints; any stored value other than 1 reads as false.
            InvertY = PlayerPrefs.GetInt("obrnuto_y", 0) == 1;
            VolMaster = PlayerPrefs.GetFloat("vol_glavna", VolMaster);
            VolMusic = PlayerPrefs.GetFloat("vol_muzika", VolMusic);
            VolSfx = PlayerPrefs.GetFloat("vol_efekti", VolSfx);
            VolVoice = PlayerPrefs.GetFloat("vol_govor", VolVoice);
            Quality = PlayerPrefs.GetInt("kvalitet", Application.isMobilePlatform ? 0 : 1);
            Shadows = PlayerPrefs.GetInt("sjene", 1) == 1;
            Fog = PlayerPrefs.GetInt("magla", 1) == 1;
            Fullscreen = PlayerPrefs.GetInt("cijeli_ekran", 1) == 1;
            FirstPerson = PlayerPrefs.GetInt("prvo_lice", 0) == 1;
            FpsLimit = PlayerPrefs.GetInt("fps", 60);
            UiScale = PlayerPrefs.GetFloat("ui_skala", 1f);
            RenderScale = PlayerPrefs.GetFloat("rezolucija", Application.isMobilePlatform ? 0.85f : 1.25f);
            Msaa = PlayerPrefs.GetInt("msaa", Application.isMobilePlatform ? 2 : 4);
            ResW = PlayerPrefs.GetInt("res_w", 0);
            ResH = PlayerPrefs.GetInt("res_h", 0);
            // Rezolucija renderiranja je znala ostati ispod 100%;
            // jednokratno vrati na oštru zadanu vrijednost.
            if (PlayerPrefs.GetInt("rez_v2", 0) == 0)
            {
                // The flag is set even when the scale needs no change, so this runs once per
                // device. A desktop value such as 0.85 is raised to 1 and stored; values of 1 or
                // above are untouched.
                PlayerPrefs.SetInt("rez_v2", 1);
                if (!Application.isMobilePlatform && RenderScale < 1f) PlayerPrefs.SetFloat("rezolucija", RenderScale = 1f);
            }
            OnlineName = PlayerPrefs.GetString("online_ime", OnlineName);
            OnlineIp = PlayerPrefs.GetString("online_ip", "");
            // Cleared first so a repeated Load does not keep overrides that are no longer stored.
            _bind.Clear();
            foreach (var a in Actions.Keys)
            {
                // Only positive codes become overrides. The -1 written by Save, or a missing key,
                // means the default.
                int c = PlayerPrefs.GetInt("tipka_" + a, -1);
                if (c > 0) _bind[a] = (Key)c;
            }
            // Testni prekidač: pokreće mobilni raspored upravljanja na PC-u (--touch)
            ForceTouch = System.Environment.GetCommandLineArgs().Contains("--touch");
            // One Load at startup both reads and applies the settings.
            Apply();
        }

        public static void Save()
        {
            PlayerPrefs.SetFloat("osjetljivost", Sensitivity);
            PlayerPrefs.SetInt("obrnuto_y", InvertY ? 1 : 0);
            PlayerPrefs.SetFloat("vol_glavna", VolMaster);
            PlayerPrefs.SetFloat("vol_muzika", VolMusic);
            PlayerPrefs.SetFloat("vol_efekti", VolSfx);
            PlayerPrefs.SetFloat("vol_govor", VolVoice);
            PlayerPrefs.SetInt("kvalitet", Quality);
            PlayerPrefs.SetInt("sjene", Shadows ? 1 : 0);
            PlayerPrefs.SetInt("magla", Fog ? 1 : 0);
            PlayerPrefs.SetInt("cijeli_ekran", Fullscreen ? 1 : 0);
            PlayerPrefs.SetInt("prvo_lice", FirstPerson ? 1 : 0);
            PlayerPrefs.SetInt("fps", FpsLimit);
            PlayerPrefs.SetFloat("ui_skala", UiScale);
            PlayerPrefs.SetFloat("rezolucija", RenderScale);
            PlayerPrefs.SetInt("msaa", Msaa);
            PlayerPrefs.SetString("online_ime", OnlineName);
            PlayerPrefs.SetString("online_ip", OnlineIp);
            PlayerPrefs.SetInt("res_w", ResW);
            PlayerPrefs.SetInt("res_h", ResH);
            foreach (var a in Actions.Keys)
                PlayerPrefs.SetInt("tipka_" + a, _bind.TryGetValue(a, out var k) ? (int)k : -1);
            PlayerPrefs.Save();
        }

        /// <summary>Primjeni grafiku/sjene/kameru na trenutnu scenu.</summary>
        public static void Apply()
        {
            // Zero or negative becomes -1, the engine's value for no explicit frame-rate target.
            Application.targetFrameRate = FpsLimit <= 0 ? -1 : FpsLimit;

            // vSync is forced off because targetFrameRate is ignored while vSyncCount is above 0.
            QualitySettings.vSyncCount = 0;
            // Window size is set only in desktop players, not in the editor or on mobile.
            if (!Application.isMobilePlatform && !Application.isEditor)
            {
                int w = ResW > 0 ? ResW : Display.main.systemWidth;
                int h = ResH > 0 ? ResH : Display.main.systemHeight;
                if (!Fullscreen) // u prozoru nikad ne veće od ekrana (inače traka pomiče prozor izvan zaslona)
                {
                    // On a 1920×1080 display, a stored 1920×1080 in windowed mode becomes
                    // 1840×960.
                    w = Mathf.Min(w, Display.main.systemWidth - 80);
                    h = Mathf.Min(h, Display.main.systemHeight - 120);
                }
                Screen.SetResolution(w, h, Fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
            }
            int n = QualitySettings.names.Length;
            // Quality 0, 1 and 2 map to the lowest, middle and highest engine levels; 3 leaves the
            // engine level unchanged. With 6 levels: 0→0, 1→3, 2→5. With one level, n/2 is 0 and
            // the clamp keeps it valid.
            if (n > 0 && Quality < 3)
                QualitySettings.SetQualityLevel(
                    Mathf.Clamp(Quality == 0 ? 0 : (Quality == 1 ? n / 2 : n - 1), 0, n - 1), true);
            QualitySettings.shadows = Shadows ? ShadowQuality.All : ShadowQuality.Disable;
            // A mipmap limit of 1 halves texture resolution, used only on mobile at the lowest
            // quality.
            QualitySettings.globalTextureMipmapLimit = Application.isMobilePlatform && Quality == 0 ? 1 : 0;
            QualitySettings.anisotropicFiltering = Application.isMobilePlatform ? AnisotropicFiltering.Enable : AnisotropicFiltering.ForceEnable;
            QualitySettings.lodBias = Application.isMobilePlatform ? 1f : 2f;
            // Only under URP; another pipeline skips render scale and MSAA. Render scale is
            // clamped to 0.5–2 here, while the stored value is not.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                urp.renderScale = Mathf.Clamp(RenderScale, 0.5f, 2f);
                urp.msaaSampleCount = Msaa;
                urp.upscalingFilter = UpscalingFilterSelection.Auto;
            }
            Audio.ApplyVolumes();
        }

        /// <summary>
        /// 0 turns shadows and fog off, 1 and 2 turn them on, and 3 keeps the player's own choices.
        /// Then it applies and saves.
        /// </summary>
        public static void SetQuality(int q)
        {
            Quality = q;
            if (q == 0) { Shadows = false; Fog = false; }
            else if (q < 3) { Shadows = true; Fog = true; }
            Apply();
            Save();
        }

        /// <summary>
        /// An unknown action with no override throws from the dictionary indexer; Controls.KeyOf
        /// checks ContainsKey first.
        /// </summary>
        public static Key Binding(string action) =>
            _bind.TryGetValue(action, out var k) ? k : Actions[action].Default;

        /// <summary>Akcija koja već koristi tu tipku (za upozorenje).</summary>
        public static string Conflict(string action, Key key)
        {
            // Compares effective bindings, override or default, and returns the first other action
            // found in dictionary order, or null.
            foreach (var a in Actions.Keys)
                if (a != action && Binding(a) == key)
                    return a;
            return null;
        }

        /// <summary>
        /// Stores the key as given, even if another action already uses it, and saves at once.
        /// </summary>
        public static void SetBinding(string action, Key key)
        {
            _bind[action] = key;
            Save();
        }

        /// <summary>
        /// Clearing the overrides and saving writes -1 for every action, so the defaults persist
        /// across restarts.
        /// </summary>
        public static void ResetBindings()
        {
            _bind.Clear();
            Save();
        }
    }
}
