/*
 * Builds and drives the in-game 2D interface in code: the stat bars, objective, prompt,
 * notifications, power buttons, online status and chat, plus one swappable full-screen overlay for
 * menus, dialog, documents and the death screen. Create makes the canvas and calls Build, which
 * lays out the fixed elements and subscribes to static GameState and Net events; OnDestroy removes
 * those subscriptions. Update polls every frame to refresh bars, the speedometer and powers, and
 * turns control presses into menu toggles. At most one overlay exists at a time, tracked by
 * _overlay and overlayName. Opening one replaces the previous one and pauses the world, and Close
 * undoes that. The chat input is separate from the overlay and blocks menu keys while it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalriVan
{
    /// Sve 2D stanje igre: HUD, meniji, dnevnik misija, inventar, dijalog, obavijesti, mape.
    public class Hud : MonoBehaviour
    {
        /// <summary>
        /// Used by the pause, settings, save-slot and death menus for saving, loading, respawning,
        /// quality and returning to the main menu.
        /// </summary>
        public GameController game;
        /// <summary>
        /// Not set by Create; while it is null, Update skips stamina and the minimap, and the
        /// speedometer stays hidden.
        /// </summary>
        public PlayerController player;
        /// <summary>
        /// The canvas transform; every HUD element and every overlay is parented here.
        /// </summary>
        public Transform root;

        // HUD
        Image _hp, _st, _en;
        /// <summary>
        /// Top-centre line that shows the focus hint or the invisibility notice; UpdatePowers
        /// rewrites it every frame.
        /// </summary>
        Text _hintIq;
        Text _xp;
        Text _objective;
        Text _prompt;
        Text _online;
        Text _hint;
        /// <summary>
        /// Container for notification lines; Notify trims it from the oldest end.
        /// </summary>
        Transform _notes;
        /// <summary>
        /// Container for chat lines; AddChat trims it from the oldest end.
        /// </summary>
        Transform _chatLog;
        /// <summary>
        /// Hidden until OpenChat; while it is active, Update handles no menu keys.
        /// </summary>
        InputField _chatInput;
        /// <summary>
        /// One entry per Powers.Defs item, in the same order; UpdatePowers rewrites each background
        /// colour and label every frame.
        /// </summary>
        readonly List<(string id, Image bg, Text txt)> _powerUi = new List<(string, Image, Text)>();

        // Overlay
        GameObject _overlay;
        /// <summary>
        /// Empty when nothing is open; otherwise the overlay's name, e.g. "dialog", "death",
        /// "journal" or "settings", which Update, Toggle and RefreshObjective check.
        /// </summary>
        public string overlayName = "";

        // Dijalog
        Dictionary<string, DialogNode> _dialog;
        /// <summary>
        /// Callback run when ShowNode reaches an empty or unknown node id.
        /// </summary>
        Action _dialogEnd;

        /// <summary>
        /// Static, so one sprite is shared by every bar of every Hud instance.
        /// </summary>
        static Sprite _white;

        /// <summary>
        /// Created lazily in Update once a player exists.
        /// </summary>
        Minimap _minimap;

        /// <summary>
        /// Build runs before Create returns, so all HUD fields are set once the caller has the
        /// instance.
        /// </summary>
        public static Hud Create(GameController g)
        {
            var canvas = UiKit.MakeCanvas("HUD", 10);
            var h = canvas.gameObject.AddComponent<Hud>();
            h.game = g;
            h.root = canvas.transform;
            h.Build();
            return h;
        }

        /// <summary>
        /// Lays out the fixed HUD pieces. It then hooks the events and refreshes once, because the
        /// events only fire on later changes.
        /// </summary>
        void Build()
        {
            // Statistike gore lijevo
            var left = UiKit.VBox(root, 5, 0, "statistike");
            // Anchor and pivot are both the top-left corner, so the anchored position is a plain
            // offset: 24 px right and 18 px down.
            var lr = (RectTransform)left.transform;
            lr.anchorMax = lr.anchorMin = new Vector2(0, 1);
            lr.pivot = new Vector2(0, 1);
            lr.anchoredPosition = new Vector2(24, -18);
            lr.sizeDelta = new Vector2(320, 100);
            UiKit.Label(left.transform, "AMAR „ANONS“ KARAVDIĆ", 15, UiKit.Muted);
            // Health is the widest and tallest bar (280×14); stamina (220×8) and energy (240×8)
            // are thinner.
            _hp = Bar(left.transform, 280, 14, UiKit.Red);
            _st = Bar(left.transform, 220, 8, new Color(0.85f, 0.75f, 0.3f));
            _en = Bar(left.transform, 240, 8, new Color(1f, 0.45f, 0.1f));
            _xp = UiKit.Label(left.transform, "", 15, UiKit.Muted);
            // The power box is parented to root, not to this column; it is only built at this
            // point in the sequence.
            BuildPowers();

            // Cilj desno gore
            var right = UiKit.VBox(root, 2, 0, "cilj");
            var rr = (RectTransform)right.transform;
            rr.anchorMax = rr.anchorMin = new Vector2(1, 1);
            rr.pivot = new Vector2(1, 1);
            rr.anchoredPosition = new Vector2(-24, -18);
            rr.sizeDelta = new Vector2(500, 120);
            right.childAlignment = TextAnchor.UpperRight;
            UiKit.Label(right.transform, "TRENUTNI CILJ", 14, UiKit.Red, TextAnchor.UpperRight);
            _objective = UiKit.Label(right.transform, "", 19, UiKit.TextC, TextAnchor.UpperRight);
            // Rich text lets markup in the objective string render as formatting instead of
            // showing literally.
            _objective.supportRichText = true;

            // Prompt (kontekstualni)
            _prompt = UiKit.Label(root, "", 22, UiKit.TextC, TextAnchor.MiddleCenter);
            var pr = (RectTransform)_prompt.transform;
            // Anchored to the bottom centre and raised 150 px, above the power row and the hint
            // line.
            pr.anchorMin = pr.anchorMax = new Vector2(0.5f, 0);
            pr.sizeDelta = new Vector2(700, 40);
            pr.anchoredPosition = new Vector2(0, 150);

            // Obavijesti — lijevo ispod statistike (da ne zaklanjaju pomjeranje)
            var notesBox = UiKit.VBox(root, 4, 0, "obavijesti");
            var nr = (RectTransform)notesBox.transform;
            // Anchored to the middle of the left edge and shifted 40 px up, so it sits below the
            // stats column.
            nr.anchorMax = nr.anchorMin = new Vector2(0, 0.5f);
            nr.pivot = new Vector2(0, 0.5f);
            nr.anchoredPosition = new Vector2(24, 40);
            nr.sizeDelta = new Vector2(480, 220);
            _notes = notesBox.transform;

            // Online info + chat log lijevo dolje
            _online = UiKit.Label(root, "", 15, new Color(0.6f, 0.9f, 1f), TextAnchor.UpperLeft);
            var or = (RectTransform)_online.transform;
            or.anchorMax = or.anchorMin = new Vector2(0, 1);
            or.pivot = new Vector2(0, 1);
            // At y −125 it starts just under the stats box, which spans −18 to −118.
            or.anchoredPosition = new Vector2(24, -125);
            or.sizeDelta = new Vector2(520, 40);

            var chatBox = UiKit.VBox(root, 2, 0, "chat");
            var cr = (RectTransform)chatBox.transform;
            cr.anchorMax = cr.anchorMin = new Vector2(0, 0);
            cr.pivot = new Vector2(0, 0);
            cr.anchoredPosition = new Vector2(24, 150);
            cr.sizeDelta = new Vector2(520, 160);
            // Lower-left alignment makes new lines stack up from the bottom of the box.
            chatBox.childAlignment = TextAnchor.LowerLeft;
            _chatLog = chatBox.transform;

            // Placed at y 100, directly under the chat log, which starts at 150; it stays inactive
            // until OpenChat.
            _chatInput = UiKit.MakeInput(root, "", "Poruka… (Enter šalje, Esc zatvara)", 520);
            var ir = (RectTransform)_chatInput.transform;
            ir.anchorMax = ir.anchorMin = new Vector2(0, 0);
            ir.pivot = new Vector2(0, 0);
            ir.anchoredPosition = new Vector2(24, 100);
            ir.sizeDelta = new Vector2(520, 40);
            _chatInput.characterLimit = 140;
            // onEndEdit fires whenever editing ends, so SendChat both sends non-blank text and
            // hides the field.
            _chatInput.onEndEdit.AddListener(SendChat);
            _chatInput.gameObject.SetActive(false);

            // Hint dole
            _hint = UiKit.Label(root, Settings.IsMobile
                ? ""
                : "WASD kretanje · Miš kamera · SHIFT sprint · SPACE skok · CTRL čučanj · E interakcija · Lijevi klik napad · TAB inventar · J misije · M mapa · ESC pauza", 14, UiKit.Muted);
            var hr = (RectTransform)_hint.transform;
            // Stretched across the bottom edge with 24 px side margins, between 8 and 30 px above
            // the bottom.
            hr.anchorMin = new Vector2(0, 0); hr.anchorMax = new Vector2(1, 0);
            hr.pivot = new Vector2(0, 0);
            hr.offsetMin = new Vector2(24, 8); hr.offsetMax = new Vector2(-24, 30);

            // These are static events, so a destroyed Hud would keep receiving them; OnDestroy
            // removes exactly these five handlers.
            GameState.Notify += Notify;
            GameState.StatsChanged += RefreshStats;
            GameState.QuestsChanged += RefreshObjective;
            Net.ChatReceived += AddChat;
            Net.PlayersChanged += RefreshOnline;
            // Fills the labels once, since the events only fire on later changes.
            RefreshStats();
            RefreshObjective();
            RefreshOnline();
        }

        void OnDestroy()
        {
            GameState.Notify -= Notify;
            GameState.StatsChanged -= RefreshStats;
            GameState.QuestsChanged -= RefreshObjective;
            Net.ChatReceived -= AddChat;
            Net.PlayersChanged -= RefreshOnline;
        }

        /// <summary>
        /// Builds a right-aligned row of power tiles in the bottom-right corner. On mobile the row
        /// is raised to y 420 and the tiles are narrower (88 instead of 112 px).
        /// </summary>
        void BuildPowers()
        {
            var box = UiKit.HBox(root, 6);
            var r = (RectTransform)box.transform;
            r.anchorMax = r.anchorMin = new Vector2(1, 0);
            r.pivot = new Vector2(1, 0);
            r.anchoredPosition = Settings.IsMobile ? new Vector2(-24, 420) : new Vector2(-24, 40);
            r.sizeDelta = new Vector2(880, 54);
            box.childAlignment = TextAnchor.MiddleRight;

            foreach (var (id, key, name, c, e) in Powers.Defs)
            {
                var go = new GameObject("moc_" + id, typeof(RectTransform));
                go.transform.SetParent(box.transform, false);
                var le = go.AddComponent<LayoutElement>();
                le.preferredWidth = Settings.IsMobile ? 88 : 112;
                le.preferredHeight = 50;
                var bg = go.AddComponent<Image>();
                bg.color = new Color(0.10f, 0.05f, 0.05f, 0.75f);
                var txt = Settings.IsMobile
                    ? ""
                    : "[" + key + "] ";
                // The initial label uses the key from Defs; UpdatePowers later replaces it with
                // the current binding.
                var label = UiKit.Label(go.transform, txt + name, 13, UiKit.TextC, TextAnchor.MiddleCenter);
                var rr = (RectTransform)label.transform;
                rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one; rr.offsetMax = rr.offsetMin = Vector2.zero;
                if (Settings.IsMobile)
                {
                    // Each button captures its own id, so every tap reports its own power.
                    var rid = id;
                    var btn = go.AddComponent<Button>();
                    // On mobile the tile becomes a button that reports a touch press of the "moc_"
                    // + id control.
                    btn.onClick.AddListener(() => Controls.PressFromTouch("moc_" + rid));
                }
                // Stored in Defs order; UpdatePowers reads this list instead of searching the
                // hierarchy.
                _powerUi.Add((id, bg, label));
            }

            // Centred near the top, 90 px below the top edge.
            _hintIq = UiKit.Label(root, "", 20, new Color(0.5f, 0.9f, 1f), TextAnchor.MiddleCenter);
            var ihr = (RectTransform)_hintIq.transform;
            ihr.anchorMax = ihr.anchorMin = new Vector2(0.5f, 1);
            ihr.pivot = new Vector2(0.5f, 1);
            ihr.anchoredPosition = new Vector2(0, -90);
            ihr.sizeDelta = new Vector2(820, 60);
        }

        /// <summary>
        /// Runs every frame from Update. If Powers.I is null it returns before touching anything,
        /// so the energy bar and tiles keep their last state.
        /// </summary>
        void UpdatePowers()
        {
            var P = Powers.I;
            if (P == null) return;
            // Energy shown as a fraction; for example 30 of 100 fills 0.3 of the bar.
            _en.fillAmount = P.energy / P.maxEnergy;
            foreach (var (id, bg, txt) in _powerUi)
            {
                float cd = P.Cooldown(id);
                bool ready = P.Ready(id);
                // Only these four ids can show as active; every other power is shown only as ready
                // or not ready.
                bool active = (id == "brzina" && P.speedActive) || (id == "um" && P.focusActive) || (id == "nevidljivost" && P.invisActive) || (id == "lampa" && P.lampOn);
                // Colour priority: active is bright orange, then ready is dark red, and anything
                // else is dim and translucent.
                bg.color = active ? new Color(0.9f, 0.35f, 0.05f, 0.9f) : (ready ? new Color(0.35f, 0.06f, 0.04f, 0.85f) : new Color(0.08f, 0.06f, 0.06f, 0.6f));
                txt.color = (ready || active) ? UiKit.TextC : UiKit.Muted;
                // Every id in _powerUi came from Defs, so this lookup always finds the definition.
                var def = System.Array.Find(Powers.Defs, x => x.id == id);
                // Rebuilt every frame from the current binding, so rebinding shows at once;
                // removing "Digit" turns a binding named Digit2 into "[2] ".
                string key = "[" + Settings.Binding("moc_" + id).ToString().Replace("Digit", "") + "] ";
                // The lamp shows battery percent, plus a marker when it is lit. Other powers show
                // the remaining cooldown while it is above 0.05 s (e.g. 2.34 → "2.3s"), or
                // otherwise their energy cost.
                string extra = id == "lampa"
                    ? $"\n{P.lampBattery:0}% {(P.lampOn ? "UPALJ." : "")}"
                    : (cd > 0.05f ? $"\n{cd:0.0}s" : $"\n{def.cost:0}⚡");
                txt.text = (Settings.IsMobile ? "" : key) + def.name + extra;
            }
            // Focus wins over invisibility when both are active; with neither, the line is
            // cleared.
            _hintIq.text = P.focusActive ? "UM: " + P.tacticalHint : (P.invisActive ? "NEVIDLJIV — stražari te ne vide" : "");
        }

        /// <summary>
        /// Makes a layout-sized dark box with a child image inset 2 px that fills horizontally.
        /// Callers set fillAmount from 0 to 1 on the returned image.
        /// </summary>
        Image Bar(Transform parent, float w, float h, Color c)
        {
            var go = new GameObject("traka", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var le = go.AddComponent<LayoutElement>();
            le.preferredWidth = w;
            le.preferredHeight = h;
            le.minHeight = h;
            var bg = go.AddComponent<Image>();
            bg.color = new Color(0, 0, 0, 0.6f);
            var fillRT = UiKit.Full(go.transform, "punjenje");
            fillRT.offsetMin = new Vector2(2, 2);
            fillRT.offsetMax = new Vector2(-2, -2);
            var fill = fillRT.gameObject.AddComponent<Image>();
            fill.color = c;
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Horizontal;
            // The filled type needs a sprite to crop; the shared white sprite lets the colour tint
            // show through.
            fill.sprite = WhiteSprite();
            return fill;
        }

        /// <summary>
        /// Built once, on first use, from the engine's built-in white texture, with a centred
        /// pivot.
        /// </summary>
        static Sprite WhiteSprite()
        {
            if (_white == null)
                _white = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
            return _white;
        }

        Text _speedo;
        /// <summary>
        /// Builds the speedometer the first time the player is driving and afterwards only toggles
        /// it. It is never built if the player never drives.
        /// </summary>
        void UpdateSpeedo()
        {
            bool show = player != null && player.driving != null;
            if (_speedo == null)
            {
                if (!show) return;
                _speedo = UiKit.Label(root, "", 34, Color.white, TextAnchor.LowerRight);
                _speedo.fontStyle = FontStyle.Bold;
                var shd = _speedo.gameObject.AddComponent<Outline>();
                shd.effectColor = new Color(0f, 0f, 0f, 0.9f);
                shd.effectDistance = new Vector2(2, -2);
                var sr = (RectTransform)_speedo.transform;
                sr.anchorMax = sr.anchorMin = new Vector2(1, 0);
                sr.pivot = new Vector2(1, 0);
                sr.anchoredPosition = Settings.IsMobile ? new Vector2(-30, 480) : new Vector2(-30, 100);
                sr.sizeDelta = new Vector2(360, 90);
                _speedo.supportRichText = true;
            }
            _speedo.gameObject.SetActive(show);
            if (show)
            {
                // Speed in m/s times 3.6 gives km/h, using the absolute value; a speed of −5 shows
                // 18 km/h with an "R · " prefix, because it is below −0.5.
                float kmh = Mathf.Abs(player.driving.Speed) * 3.6f;
                _speedo.text = $"{kmh:0}<size=18> km/h</size>\n<size=15>{(player.driving.Speed < -0.5f ? "R · " : "")}{(Settings.IsMobile ? "dugme E = izlaz" : "[E] izađi · [SPACE] ručna")}</size>";
            }
        }

        /// <summary>
        /// Countdown for the periodic objective refresh. It uses unscaled time, so it keeps running
        /// while the world is paused.
        /// </summary>
        float _objT;
        void Update()
        {
            _objT -= Time.unscaledDeltaTime;
            if (_objT <= 0 && _objective != null)
            {
                // Re-reads the objective every 0.4 s, on top of the QuestsChanged event.
                _objT = 0.4f;
                _objective.text = GameState.ObjectiveHud();
            }
            // Created once, on the first frame where a player exists.
            if (_minimap == null && player != null) _minimap = Minimap.Create(root, player);
            UpdateSpeedo();
            UpdatePowers();
            if (player != null)
            {
                _st.fillAmount = player.stamina / GameState.MaxStamina;
                // The stamina bar's background dims to 0.2 alpha when the bar is at least 99%
                // full, and goes back to 0.6 otherwise.
                _st.transform.parent.GetComponent<Image>().color = new Color(0, 0, 0, _st.fillAmount < 0.99f ? 0.6f : 0.2f);
            }
            // Ulaz u chat i menije
            if (_chatInput.gameObject.activeSelf) return;
            if (overlayName == "dialog") return;
            // Chat opens only during a network session; the return keeps another menu from
            // toggling in the same frame.
            if (Controls.Pressed("chat") && Net.Active) { OpenChat(); return; }
            if (Controls.Pressed("pauza"))
            {
                // Pause closes any open overlay except the death screen. On the death screen it
                // falls through to Toggle, which refuses to open anything.
                if (_overlay != null && overlayName != "death") Close();
                else Toggle("pause");
            }
            else if (Controls.Pressed("inventar")) Toggle("inventory");
            else if (Controls.Pressed("misije")) Toggle("journal");
            else if (Controls.Pressed("mapa")) Toggle("map");
        }

        // ---------- HUD ažuriranje ----------
        public void RefreshStats()
        {
            // Returns until Build has created the bars, because the method is public and can be
            // called early.
            if (_hp == null) return;
            _hp.fillAmount = GameState.Health / GameState.MaxHealth;
            // Example: "Nivo 3 · 120/300 XP · 50 KM". The skill-point note is added only when
            // points are above zero.
            _xp.text = $"Nivo {GameState.Level} · {GameState.Xp}/{GameState.XpForNext} XP  ·  <color=#7CFC9A>{GameState.Money} KM</color>" +
                       (GameState.SkillPoints > 0 ? $"  · {GameState.SkillPoints} bod vještine (TAB)" : "");
            // Needed for the colour tag around the money amount to render.
            _xp.supportRichText = true;
        }
        /// <summary>
        /// Besides updating the HUD line, it rebuilds the journal if it is open, so quest changes
        /// appear at once.
        /// </summary>
        void RefreshObjective()
        {
            if (_objective == null) return;
            _objective.text = GameState.ObjectiveHud();
            if (overlayName == "journal") OpenJournal();   // osvježi dnevnik ako je otvoren
        }

        /// <summary>
        /// An empty string clears the prompt; on desktop, other text gets the "[E] " key prefix.
        /// </summary>
        public void SetPrompt(string text)
        {
            _prompt.text = text == "" ? "" : (Settings.IsMobile ? "" : "[E] ") + text;
        }

        /// <summary>
        /// Ignores empty text, which lets callers pass action results straight through. Each line
        /// fades after a 4 s delay.
        /// </summary>
        public void Notify(string text)
        {
            if (string.IsNullOrEmpty(text) || _notes == null) return;
            var t = UiKit.Label(_notes, text, 18);
            // When the new line pushes the count past six, the oldest line (the first child) is
            // destroyed.
            if (_notes.childCount > 6)
                Destroy(_notes.GetChild(0).gameObject);
            var f = t.gameObject.AddComponent<FadeOut>();
            f.delay = 4f;
        }

        // ---------- Overlay menu system ----------
        public bool MenuOpen => _overlay != null || _chatInput.gameObject.activeSelf;

        /// Otvara prazan okvir iz eksternog kôda (npr. pikado arkada).
        public Transform OpenWindow(string name, Vector2 size, string title, bool scroll = false)
        {
            // Lets other code open an empty window with the same pause and cursor handling; the
            // caller fills in the returned content transform.
            return Open(name, size, title, scroll);
        }
        public void RefreshObjectivePublic() { RefreshObjective(); }

        /// <summary>
        /// Close(false) drops the previous overlay without unpausing, so switching menus never
        /// briefly resumes the world. The new root stretches over the whole canvas. The returned
        /// transform is the window's content area.
        /// </summary>
        Transform Open(string name, Vector2 size, string title, bool scroll = false)
        {
            Close(false);
            overlayName = name;
            _overlay = new GameObject("meni_" + name, typeof(RectTransform));
            _overlay.transform.SetParent(root, false);
            var rr = (RectTransform)_overlay.transform;
            rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one;
            rr.offsetMin = rr.offsetMax = Vector2.zero;
            PauseWorld(true);
            return UiKit.Window(_overlay.transform, size, title, scroll);
        }

        /// <summary>
        /// Offline, opening a menu freezes time; online, time stays at 1 so the session keeps
        /// running. In both cases the player's menuOpen flag follows the state.
        /// </summary>
        void PauseWorld(bool on)
        {
            if (Net.Active)
            {
                Time.timeScale = 1f;          // u mreži igra nastavlja
                if (player) player.menuOpen = on;
            }
            else
            {
                Time.timeScale = on ? 0f : 1f;
                if (player) player.menuOpen = on;
            }
            // The cursor is freed when a menu opens. It is locked again only on desktop, with a
            // player present whose controls are not locked.
            if (on)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else if (!Settings.IsMobile && player != null && !player.controlsLocked)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        /// <summary>
        /// Pass resume = false when another overlay will open straight away, so time and the cursor
        /// stay in menu mode.
        /// </summary>
        public void Close(bool resume = true)
        {
            if (_overlay != null) Destroy(_overlay);
            _overlay = null;
            overlayName = "";
            if (resume) PauseWorld(false);
        }

        /// <summary>
        /// Pressing the key of the open menu closes it. Dialog and death screens block all others,
        /// and unknown names do nothing.
        /// </summary>
        public void Toggle(string name)
        {
            if (overlayName == name) { Close(); return; }
            if (overlayName == "dialog" || overlayName == "death") return;
            switch (name)
            {
                case "inventory": OpenInventory(0); break;
                case "journal": OpenJournal(); break;
                case "map": OpenMap(); break;
                case "pause": OpenPause(); break;
            }
        }

        // ---------- Dijalog ----------
        public void StartDialog(string speaker, Dictionary<string, DialogNode> nodes, string start, Action onEnd = null)
        {
            _dialog = nodes;
            _dialogEnd = onEnd;
            Close(false);
            overlayName = "dialog";
            _overlay = new GameObject("dijalog", typeof(RectTransform));
            _overlay.transform.SetParent(root, false);
            var rr = (RectTransform)_overlay.transform;
            rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one;
            rr.offsetMin = rr.offsetMax = Vector2.zero;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SetPrompt("");
            ShowNode(speaker, start);
        }

        /// <summary>
        /// Rebuilds the panel for node id. An empty or unknown id ends the dialog: the overlay
        /// closes, the cursor is locked again on desktop, and the end callback runs.
        /// </summary>
        public void ShowNode(string speaker, string id)
        {
            // Does nothing if the dialog overlay has already been closed or replaced.
            if (_overlay == null) return;
            UiKit.Clear(_overlay.transform);
            if (string.IsNullOrEmpty(id) || !_dialog.ContainsKey(id))
            {
                Close(false);
                if (!Settings.IsMobile)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                _dialogEnd?.Invoke();
                return;
            }
            var node = _dialog[id];
            // A 920 px wide panel anchored to the bottom centre, spanning 30 to 330 px up.
            var panel = UiKit.Rect(_overlay.transform, "okvir", new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-460, 30), new Vector2(460, 330));
            panel.gameObject.AddComponent<Image>().color = UiKit.Bg;
            var v = UiKit.VBox(panel, 8, 18);
            var vr = (RectTransform)v.transform;
            vr.anchorMin = Vector2.zero; vr.anchorMax = Vector2.one; vr.offsetMin = vr.offsetMax = Vector2.zero;
            v.childForceExpandWidth = true;
            UiKit.Label(v.transform, speaker.ToUpper(), 17, UiKit.Red);
            UiKit.Label(v.transform, node.text, 21);
            // Options are numbered from 1 in the order of node.options.
            int i = 1;
            foreach (var opt in node.options)
            {
                var o = opt;
                UiKit.Btn(v.transform, $"{i}. {o.text}", () =>
                {
                    // The option's action runs before moving on, so its effects are in place when
                    // the next node is shown.
                    o.action?.Invoke();
                    ShowNode(speaker, o.next);
                }, 860, 42, 19);
                i++;
            }
        }

        /// <summary>
        /// Shows text in a paused window with a close button.
        /// </summary>
        public void ShowDocument(string text)
        {
            var t = Open("document", new Vector2(720, 440), "DOKUMENT");
            UiKit.Label(t, text, 20);
            UiKit.Btn(t, "Zatvori", () => Close(), 200, 44, 19);
        }

        // ---------- Inventar ----------
        public void OpenInventory(int tab)
        {
            var t = Open("inventory", new Vector2(920, 620), "INVENTAR");
            var tabs = UiKit.HBox(t, 8);
            string[] names = { "Predmeti", "Vještine", "Moj lik" };
            for (int i = 0; i < 3; i++)
            {
                int ii = i;
                // The selected tab gets a "▸ " marker; each button reopens the window on its own
                // tab.
                UiKit.Btn(tabs.transform, (i == tab ? "▸ " : "") + names[i], () => OpenInventory(ii), 200, 38, 19);
            }
            var body = UiKit.ScrollArea(t, 430);

            if (tab == 0)
            {
                UiKit.Label(body, $"Težina: {GameState.InventoryWeight:0.0} / {GameState.MaxTezina:0} kg", 16, UiKit.Muted);
                if (GameState.Inventory.Count == 0)
                    UiKit.Label(body, "Inventar je prazan. Predmeti u svijetu slabo svijetle — priđi i pritisni E.", 18, UiKit.Muted);
                // Loops over a copy of the keys.
                foreach (var id in GameState.Inventory.Keys.ToList())
                {
                    // Every inventory id must exist in ItemDB.Items, because this indexer is used
                    // without a check.
                    var it = ItemDB.Items[id];
                    var row = UiKit.HBox(body, 10);
                    var ico = new GameObject("ikona", typeof(RectTransform));
                    ico.transform.SetParent(row.transform, false);
                    ico.AddComponent<Image>().color = it.color;
                    var le = ico.AddComponent<LayoutElement>();
                    le.preferredWidth = 28; le.preferredHeight = 28;
                    var info = UiKit.VBox(row.transform, 2);
                    var col = info.gameObject.AddComponent<LayoutElement>();
                    col.preferredWidth = 540;
                    UiKit.Label(info.transform, $"{it.name}  x{GameState.Count(id)}", 20, UiKit.TextC);
                    UiKit.Label(info.transform, $"{it.type} · {it.weight:0.0} kg · vrijednost {it.value} — {it.desc}", 15, UiKit.Muted);
                    string key = id;
                    if (it.usable)
                        UiKit.Btn(row.transform, "Koristi", () => { Notify(GameState.UseItem(key)); OpenInventory(0); }, 110, 36, 19);
                    var dd = UiKit.Btn(row.transform, "Odbaci", () => { Notify(GameState.DropItem(key)); OpenInventory(0); }, 110, 36, 19);
                    // Dropping is disabled for story items and items of type "misija".
                    dd.interactable = !it.story && it.type != "misija";
                }
            }
            else if (tab == 1)
            {
                UiKit.Label(body, $"Bodovi vještina: {GameState.SkillPoints} (dobijaš ih novim nivoom)", 19, UiKit.Red);
                string[] branches = { "ISTRAŽIVANJE", "KONDICIJA", "TEHNIKA" };
                foreach (var branch in branches)
                {
                    UiKit.Label(body, branch, 18, UiKit.Muted);
                    // Skills are grouped under the three branch headings in this fixed order.
                    foreach (var s in SkillDB.Skills.Where(x => x.branch == branch))
                    {
                        string sid = s.id;
                        bool have = GameState.HasSkill(sid);
                        var b = UiKit.Btn(body, (have ? "✔ " : "") + s.name + " — " + s.desc, () =>
                        {
                            // The tab is redrawn only when unlocking succeeds.
                            if (GameState.UnlockSkill(sid)) OpenInventory(1);
                        }, 800, 40, 17);
                        // Enabled for skills already owned or ones that can be unlocked now; the
                        // rest are greyed out.
                        b.interactable = have || GameState.CanUnlock(sid);
                    }
                }
            }
            else
            {
                UiKit.Label(body, "Amar Karavdić — „ANONS“", 24);
                foreach (var l in new[]
                {
                    $"Zdravlje: {GameState.Health:0} / {GameState.MaxHealth:0}",
                    $"Izdržljivost: {GameState.MaxStamina:0}",
                    $"Nivo: {GameState.Level}   Iskustvo: {GameState.Xp} / {GameState.XpForNext}",
                    $"Brzina kretanja: {GameState.SpeedMultiplier * 100f:0}%",
                    $"Šteta udarca: {GameState.AttackDamage:0}",
                    $"Otkrivene lokacije: {(GameState.Discovered.Count > 0 ? string.Join(", ", GameState.Discovered) : "—")}",
                    $"Poglavlje: {GameState.Chapter}",
                    $"Vrijeme igranja: {(int)(GameState.PlayTime / 60f)} min",
                })
                    UiKit.Label(body, l, 19);
                // Flips the horns setting, applies it to the player's animator, and redraws the
                // tab to show the new state; this needs player to be set.
                UiKit.Btn(body, "Rogovi: " + (Horns.Enabled ? "UKLJUČENI" : "ISKLJUČENI"), () =>
                {
                    Horns.Enabled = !Horns.Enabled;
                    Horns.Apply(player.Anim);
                    OpenInventory(2);
                }, 300, 40, 19);
                UiKit.Label(body, "SUPER MOĆI (troše energiju — narandžasta traka):", 18, UiKit.Red);
                foreach (var l in new[]
                {
                    "1 — HAKER: ometa stražara 4 s, na daljinu probija elektronske brave i pali generatore.",
                    "2 — BRZINA: 6 s brže kretanje, duplo brži udarci i dupli skok.",
                    "3 — UM (IQ): vrijeme se usporava, neprijatelji se označe i dobiješ najbolji plan u sekundi.",
                    "Q — VATRENA KUGLA (glavna moć): šteta i gorenje.  R — VATRENI KRUG: eksplozija oko tebe.",
                    "Pasivno — VATRENI ŠTIT: kad te neko udari, vatra ga odbije i primiš manje štete.",
                })
                    UiKit.Label(body, l, 16, UiKit.Muted);
            }
            UiKit.Btn(t, "Zatvori (TAB)", () => Close(), 220, 44, 19);
        }

        // ---------- Dnevnik misija ----------
        public void OpenJournal()
        {
            var t = Open("journal", new Vector2(880, 600), "DNEVNIK MISIJA");
            var body = UiKit.ScrollArea(t, 440);
            foreach (var id in QuestDB.Order)
            {
                var q = QuestDB.Quests[id];
                var st = GameState.GetQuest(id);
                if (st == QuestState.Zakljucana)
                {
                    UiKit.Label(body, "??? — " + QuestDB.StateName(st), 19, UiKit.Muted);
                    continue;
                }
                var col = st == QuestState.Aktivna ? UiKit.Red : (st == QuestState.Zavrsena ? new Color(0.5f, 0.8f, 0.4f) : UiKit.TextC);
                UiKit.Label(body, $"[{q.kind}] {q.name} — {QuestDB.StateName(st)}", 21, col);
                UiKit.Label(body, q.desc, 16, UiKit.Muted);
                UiKit.Label(body, $"Lokacija: {q.location} · Zadaje: {q.giver} · Nagrada: {q.rewardXp} XP", 15, UiKit.Muted);
                if (st == QuestState.Aktivna || st == QuestState.Zavrsena)
                {
                    // An objective counts as done if the quest is finished, if cur is −1, or if
                    // its index is before cur. With cur = 2, objectives 0 and 1 are ticked and the
                    // rest get arrows.
                    int cur = GameState.CurrentObjective(id);
                    for (int i = 0; i < q.objectives.Count; i++)
                    {
                        bool done = st == QuestState.Zavrsena || cur == -1 || i < cur;
                        UiKit.Label(body, (done ? "   ✔ " : "   ▸ ") + q.objectives[i].text, 18, done ? UiKit.Muted : UiKit.TextC);
                    }
                }
            }
            // Shown only once the "dokumenti" decision exists. Any value other than "predao" reads
            // as keeping the documents.
            if (GameState.Decisions.TryGetValue("dokumenti", out var d))
                UiKit.Label(body, "Odluka: dokumente si " + (d == "predao" ? "predao Mirzi." : "zadržao za sebe."), 17, UiKit.Red);
            UiKit.Btn(t, "Zatvori (J)", () => Close(), 220, 44, 19);
        }

        // ---------- Mapa ----------
        void OpenMap()
        {
            var t = Open("map", new Vector2(1240, 700), "MAPA");
            var go = new GameObject("mapa", typeof(RectTransform));
            go.transform.SetParent(t, false);
            var le = go.AddComponent<LayoutElement>();
            le.preferredHeight = 560; le.preferredWidth = 1200;
            var mv = go.AddComponent<MapView>();
            mv.player = player;
            UiKit.Btn(t, "Zatvori (M)", () => Close(), 220, 44, 19);
        }

        // ---------- Pauza ----------
        void OpenPause()
        {
            var t = Open("pause", new Vector2(460, 600), "PAUZA");
            UiKit.Btn(t, "NASTAVI", () => Close(), 300, 44, 19);
            UiKit.Btn(t, "SAČUVAJ IGRU", () => OpenSlots(true), 300, 44, 19);
            UiKit.Btn(t, "UČITAJ POZICIJU", () => OpenSlots(false), 300, 44, 19);
            UiKit.Btn(t, "INVENTAR", () => OpenInventory(0), 300, 44, 19);
            UiKit.Btn(t, "MISIJE", OpenJournal, 300, 44, 19);
            UiKit.Btn(t, "POSTAVKE", () =>
            {
                // The settings overlay is built by hand instead of through Open. Close(false)
                // keeps the world paused, so PauseWorld is not needed again.
                Close(false);
                overlayName = "settings";
                _overlay = new GameObject("postavke", typeof(RectTransform));
                _overlay.transform.SetParent(root, false);
                var rr = (RectTransform)_overlay.transform;
                rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one; rr.offsetMin = rr.offsetMax = Vector2.zero;
                // When the settings panel finishes, quality is applied and the pause menu reopens.
                SettingsPanel.Open(_overlay.transform, () => { game.ApplyQuality(); OpenPause(); });
            }, 300, 44, 19);
            // Restores time before leaving, since the pause menu may have frozen it.
            UiKit.Btn(t, "GLAVNI MENI", () => { Time.timeScale = 1f; game.GoToMenu(); }, 300, 44, 19);
            UiKit.Btn(t, "IZLAZ IZ IGRE", () => Application.Quit(), 300, 44, 19);
        }

        /// <summary>
        /// Lists slots 1 to 3. A readable slot shows its timestamp and level, otherwise any read
        /// error is shown, otherwise "prazno".
        /// </summary>
        void OpenSlots(bool saving)
        {
            var t = Open("slots", new Vector2(640, 460), saving ? "SAČUVAJ IGRU" : "UČITAJ POZICIJU");
            for (int i = 1; i <= 3; i++)
            {
                int slot = i;
                var info = GameState.ReadSlot(i);
                string desc = $"Pozicija {i} — prazno";
                if (info.ok) desc = $"Pozicija {i} — {info.timestamp} (nivo {info.data.level})";
                else if (info.error != null) desc = $"Pozicija {i} — {info.error}";
                var b = UiKit.Btn(t, desc, () =>
                {
                    // Saving reopens the list so the new timestamp appears; loading hands control
                    // to the game.
                    if (saving) { game.SaveToSlot(slot); OpenSlots(true); }
                    else game.LoadSlot(slot);
                }, 580, 44, 19);
                // Any slot can be saved to, but only readable slots can be loaded.
                b.interactable = saving || info.ok;
            }
            UiKit.Btn(t, "Nazad", OpenPause, 200, 44, 19);
        }

        /// <summary>
        /// The "death" overlay cannot be closed with pause or replaced through Toggle; only its
        /// buttons lead on.
        /// </summary>
        public void ShowDeath()
        {
            var t = Open("death", new Vector2(540, 340), "PAO SI…");
            UiKit.Label(t, "Paklena Bašta ne prašta. Ali još nije gotovo.", 19, UiKit.Muted);
            int latest = GameState.LatestSlot();
            // The load button appears only when LatestSlot returns a positive slot number.
            if (latest > 0)
                UiKit.Btn(t, "Učitaj posljednju poziciju", () => game.LoadSlot(latest), 300, 44, 19);
            UiKit.Btn(t, "Probudi se ponovo u hali", game.Respawn, 300, 44, 19);
            UiKit.Btn(t, "Glavni meni", () => { Time.timeScale = 1f; game.GoToMenu(); }, 300, 44, 19);
        }

        // ---------- Naslovni tekst ----------
        public void ShowIntro()
        {
            var greeting = UiKit.Panel(root, Color.black, "uvod");
            var t0 = UiKit.Label(greeting.transform, "PAKLENA BAŠTA\n\nPoglavlje 1 — Buđenje\n\nGlava ti puca. Ne sjećaš se kako si dospio ovdje.", 28, UiKit.TextC, TextAnchor.MiddleCenter);
            var r = (RectTransform)t0.transform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero;
            greeting.raycastTarget = false;
            var f = greeting.gameObject.AddComponent<FadeOut>();
            // Starts fading after 3.5 s over 2 s; KillAfter removes it at 7 s.
            f.delay = 3.5f; f.duration = 2f;
            StartCoroutine(KillAfter(greeting.gameObject, 7f));
        }
        /// <summary>
        /// Uses real time so the delay still passes while timeScale is 0; the check skips an object
        /// that is already gone.
        /// </summary>
        System.Collections.IEnumerator KillAfter(GameObject go, float t)
        {
            yield return new WaitForSecondsRealtime(t);
            if (go) Destroy(go);
        }

        // ---------- Mreža ----------
        void RefreshOnline()
        {
            if (_online == null) return;
            if (!Net.Active) { _online.text = ""; return; }
            _online.text = $"ONLINE ({(Net.IsHost ? "domaćin" : "gost")}) · {Net.Players.Count} igrača: {string.Join(", ", Net.Players.Values)}" + (Settings.IsMobile ? "" : "  · T = chat");
        }
        /// <summary>
        /// An empty sender marks a system line, shown with "» " in muted colour. Adding past seven
        /// lines destroys the oldest, and each line fades after 12 s.
        /// </summary>
        public void AddChat(string from, string text)
        {
            if (_chatLog == null) return;
            var t = UiKit.Label(_chatLog, from != "" ? from + ": " + text : "» " + text, 17,
                from != "" ? new Color(0.85f, 0.95f, 1f) : UiKit.Muted);
            if (_chatLog.childCount > 7) Destroy(_chatLog.GetChild(0).gameObject);
            var f = t.gameObject.AddComponent<FadeOut>();
            f.delay = 12f;
        }
        /// <summary>
        /// Refuses while an overlay is open or outside a network session. It sets menuOpen and
        /// frees the cursor but leaves timeScale alone.
        /// </summary>
        public void OpenChat()
        {
            if (!Net.Active || _overlay != null) return;
            _chatInput.gameObject.SetActive(true);
            _chatInput.text = "";
            _chatInput.ActivateInputField();
            if (player) player.menuOpen = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        /// <summary>
        /// Only non-blank text is sent; in every case the field hides, menuOpen is cleared, and on
        /// desktop the cursor is locked again.
        /// </summary>
        void SendChat(string text)
        {
            if (!string.IsNullOrWhiteSpace(text)) Net.SendChat(text);
            _chatInput.gameObject.SetActive(false);
            if (player) player.menuOpen = false;
            if (!Settings.IsMobile)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }
}
