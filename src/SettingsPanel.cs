/*
 * Builds a full-screen settings window with graphics, sound and controls tabs, and rebuilds all of
 * its UI whenever a value changes, so the "●" and "▸" markers always match the current settings.
 * Open creates the object and calls Build. Build clears the children, draws the tab bar, fills the
 * scroll list through the method for the chosen tab, then adds the warning label and the back
 * button. Rebinding a key takes two steps: a button click stores the action name in _rebind, and
 * Update then polls the keyboard every frame, checks the pressed key for conflicts and rebuilds.
 * The back button saves the settings, invokes onClose and destroys the panel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;

namespace DalriVan
{
    // Postavke: grafika, zvuk, kontrole. Dostupne iz glavnog menija i iz igre (pauza).
    public class SettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// Invoked by the back button after Settings.Save and before the panel destroys itself. The
        /// null-conditional call means it may be left unset.
        /// </summary>
        public Action onClose;
        /// <summary>
        /// While this is non-null, Update waits for a key, and Build shows the waiting text on that
        /// action's button.
        /// </summary>
        string _rebind; // ime akcije čija se tipka upravo mijenja
        /// <summary>
        /// Recreated on every Build, so any message must be assigned after the rebuild, not before.
        /// </summary>
        Text _warning;

        /// <summary>
        /// Stretches the panel over its parent: anchors run 0 to 1 and both offsets are zero.
        /// </summary>
        public static SettingsPanel Open(Transform parent, Action onClose)
        {
            var go = new GameObject("Postavke", typeof(RectTransform)); go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform; rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
            var p = go.AddComponent<SettingsPanel>(); p.onClose = onClose; p.Build();
            return p;
        }

        /// <summary>
        /// Tab index: 0 is graphics, 1 is sound, and any other value is controls. It is a field, so
        /// it survives the rebuilds that Build triggers on itself.
        /// </summary>
        int _tab;

        void Build()
        {
            // Clearing first lets Build be called again and again without stacking duplicate
            // widgets.
            UiKit.Clear(transform);
            var win = UiKit.Window(transform, new Vector2(820, 600), "POSTAVKE");

            var tabBar = UiKit.HBox(win, 8);
            string[] tabs = { "Grafika", "Zvuk", "Kontrole" };
            for (int i = 0; i < tabs.Length; i++)
            {
                // The for-loop variable is shared across iterations, so the lambda would otherwise
                // see 3 after the loop ends. Each click stores its own copy and rebuilds to move
                // the "▸" marker.
                int ti = i;
                UiKit.Btn(tabBar.transform, (_tab == i ? "▸ " : "") + tabs[i], () => { _tab = ti; Build(); }, 180f, 38);
            }

            // Must be assigned before the tab methods run, because they all add their rows here.
            _list = UiKit.ScrollArea(win, 390f);

            // The switch runs only the method for the selected tab.
            switch (_tab)
            {
                case 0: Graphics(); break;
                case 1: Sound(); break;
                default: ControlsTab(); break;
            }

            _warning = UiKit.Label(win, "", 17, new Color(1f, 0.75f, 0.3f));
            // Save runs before onClose, so the caller sees the settings already persisted.
            UiKit.Btn(win, "NAZAD", () => { Settings.Save(); onClose?.Invoke(); Destroy(gameObject); }, 200f);
        }

        Transform _list;

        void Graphics()
        {
            // kvalitet
            var qr = UiKit.Row(_list, "Kvalitet grafike", 300f);
            string[] names = { "Niska", "Srednja", "Visoka" };
            for (int i = 0; i < 3; i++)
            { int q = i; UiKit.Btn(qr, (Settings.Quality == i ? "● " : "") + names[i], () => { Settings.SetQuality(q); Build(); }, 130f, 36); }

            // rezolucija prikaza
            var rr = UiKit.Row(_list, "Rezolucija prikaza", 300f);
            foreach (float s in new[] { 0.75f, 1f, 1.25f, 1.5f })
            { float v = s; UiKit.Btn(rr, (Mathf.Approximately(Settings.RenderScale, s) ? "● " : "") + Mathf.RoundToInt(s * 100) + "%", () => { Settings.RenderScale = v; Settings.Apply(); Build(); }, 90f, 36); }

            // antialiasing
            var aa = UiKit.Row(_list, "Zaglađivanje ivica (AA)", 300f);
            foreach (int m in new[] { 1, 2, 4, 8 })
            { int v = m; UiKit.Btn(aa, (Settings.Msaa == m ? "● " : "") + (m == 1 ? "Isklj." : m + "x"), () => { Settings.Msaa = v; Settings.Apply(); Build(); }, 90f, 36); }

            // Toggling shadows or fog sets Quality to 3, outside the 0–2 range of the preset
            // buttons, so none of them is marked after the next rebuild. These toggles do not call
            // Build themselves.
            UiKit.MakeToggle(UiKit.Row(_list, "Sjene", 300f), Settings.Shadows, v => { Settings.Shadows = v; Settings.Quality = 3; Settings.Apply(); });
            UiKit.MakeToggle(UiKit.Row(_list, "Magla", 300f), Settings.Fog, v => { Settings.Fog = v; Settings.Quality = 3; Settings.Apply(); });

            // ograničenje sličica
            var fr = UiKit.Row(_list, "Ograničenje sličica (FPS)", 300f);
            // A value of 0 is labelled "Bez" and is the unlimited option.
            foreach (int f in new[] { 30, 60, 120, 0 })
            { int v = f; UiKit.Btn(fr, (Settings.FpsLimit == f ? "● " : "") + (f == 0 ? "Bez" : f.ToString()), () => { Settings.FpsLimit = v; Settings.Apply(); Build(); }, 90f, 36); }

            // Fullscreen and display resolution controls appear only on non-mobile platforms.
            if (!Application.isMobilePlatform)
            {
                UiKit.MakeToggle(UiKit.Row(_list, "Cijeli ekran", 300f), Settings.Fullscreen, v => { Settings.Fullscreen = v; Settings.Apply(); });

                UiKit.Label(_list, "Rezolucija ekrana", 19);
                var list = UiKit.HBox(_list, 8).transform;
                // Duplicate width×height pairs collapse into one, so 1920×1080 at two refresh
                // rates becomes a single entry. Pairs under 720 px tall are dropped, the rest are
                // sorted by area, largest first, and the top four are kept.
                var all = Screen.resolutions.Select(r => (r.width, r.height))
                                            .Distinct().Where(r => r.height >= 720)
                                            .OrderByDescending(r => r.width * r.height).Take(4).ToList();
                // izvorna rezolucija na početku
                all.Insert(0, (0, 0));
                foreach (var r in all)
                {
                    // The (0,0) entry is labelled with the display's system size, and its button
                    // stores zeros in ResW and ResH.
                    int w = r.width, h = r.height;
                    // Unlike the other graphics buttons, this one also saves immediately.
                    UiKit.Btn(list,
                        (Settings.ResW == w && Settings.ResH == h ? "● " : "") +
                        (w == 0 ? $"Izvorna ({Display.main.systemWidth}×{Display.main.systemHeight})" : $"{w}×{h}"),
                        () => { Settings.ResW = w; Settings.ResH = h; Settings.Apply(); Settings.Save(); Build(); },
                        w == 0 ? 230f : 120f, 36, 15);
                }
            }

            // The slider writes UiScale without calling Apply, which is why the label below it is
            // needed.
            UiKit.MakeSlider(UiKit.Row(_list, "Veličina interfejsa", 300f), 0.75f, 1.5f, Settings.UiScale, v => Settings.UiScale = v);
            UiKit.Label(_list, "Veličina interfejsa se primjenjuje pri sljedećem otvaranju ekrana.", 15, UiKit.Muted);
        }

        void Sound()
        {
            // Each volume slider writes its value and calls Audio.ApplyVolumes, so changes are
            // heard while dragging.
            UiKit.MakeSlider(UiKit.Row(_list, "Glavna glasnoća", 300f), 0, 1, Settings.VolMaster, v => { Settings.VolMaster = v; Audio.ApplyVolumes(); });
            UiKit.MakeSlider(UiKit.Row(_list, "Muzika", 300f), 0, 1, Settings.VolMusic, v => { Settings.VolMusic = v; Audio.ApplyVolumes(); });
            UiKit.MakeSlider(UiKit.Row(_list, "Efekti", 300f), 0, 1, Settings.VolSfx, v => { Settings.VolSfx = v; Audio.ApplyVolumes(); });
            UiKit.MakeSlider(UiKit.Row(_list, "Govor", 300f), 0, 1, Settings.VolVoice, v => { Settings.VolVoice = v; Audio.ApplyVolumes(); });
        }

        void ControlsTab()
        {
            UiKit.MakeSlider(UiKit.Row(_list, "Osjetljivost kamere", 300f), 0.03f, 0.6f, Settings.Sensitivity, v => Settings.Sensitivity = v);
            UiKit.MakeToggle(UiKit.Row(_list, "Obrnuta vertikalna osa", 300f), Settings.InvertY, v => Settings.InvertY = v);

            UiKit.MakeToggle(UiKit.Row(_list, "Pogled iz prvog lica (V)", 300f), Settings.FirstPerson, v => Settings.FirstPerson = v);

            // On mobile the tab ends after the help text, with no rebinding rows.
            if (Settings.IsMobile)
            {
                UiKit.Label(_list, "Na mobitelu: lijevi joystick za kretanje, prevlačenje desne strane ekrana za kameru, dugmad za akcije.", 17, UiKit.Muted);
                return;
            }

            UiKit.Label(_list, "Klikni tipku pa pritisni novu. Miš: kamera · lijevi klik: napad · točkić: zum.", 16, UiKit.Muted);

            // The keys are copied to a list so the loop does not enumerate the dictionary directly
            // while bindings change.
            foreach (var a in Settings.Actions.Keys.ToList())
            {
                string key = a;
                var row = UiKit.Row(_list, Settings.Actions[a].label, 300f);
                // Declared first so the click lambda can refer to its own button. A click only
                // changes this button's text, without a rebuild.
                Button b = null;
                b = UiKit.Btn(row, _rebind == a ? "… pritisni tipku …" : Settings.Binding(a).ToString(),
                              () => { _rebind = key; UiKit.SetText(b, "… pritisni tipku …"); }, 220f, 36, 19);
            }
            // Resetting rebuilds so every row shows the restored keys.
            UiKit.Btn(_list, "Vrati zadane tipke", () => { Settings.ResetBindings(); Build(); }, 260f);
        }

        void Update()
        {
            // Does nothing unless a rebind is pending and a keyboard is present.
            if (_rebind == null || Keyboard.current == null) return;
            foreach (var k in Keyboard.current.allKeys)
            {
                // The first key found pressed this frame wins, and every branch returns after
                // handling it.
                if (k.wasPressedThisFrame)
                {
                    var pressed = k.keyCode;
                    // Escape cancels the rebind, except when the action being bound is "pauza",
                    // where Escape falls through and is bound like any other key.
                    if (pressed == Key.Escape && _rebind != "pauza")
                    { _rebind = null; Build(); return; }

                    // Returns the name of another action already using this key, or null when the
                    // key is free.
                    string taken = Settings.Conflict(_rebind, pressed);
                    if (taken != null)
                    {
                        // tipka je već zauzeta za drugu radnju — ne mijenjaj ništa
                        string msg = $"Tipka {pressed} je već zauzeta za „{Settings.Actions[taken].label}“. Odaberi drugu.";
                        // Build runs before the text is set because Build replaces _warning with a
                        // new empty label.
                        _rebind = null; Build(); _warning.text = msg;
                        return;
                    }

                    // After storing the binding, clearing _rebind and rebuilding shows the new key
                    // name.
                    Settings.SetBinding(_rebind, pressed);
                    _rebind = null; Build();
                    return;
                }
            }
        }
    }
}
