/*
 * Builds the main menu: a small 3D backdrop with an animated character and a slowly swaying
 * camera, plus a canvas with a button column on the left and a container on the right for panels.
 * Start skips all of this when a dedicated server is already running or starts from the command
 * line. In that case _cam stays null and Update does nothing. Each left button clears _panel and
 * fills it, so only one right panel exists at a time, and _focusChar moves the camera closer while
 * the character panel is open. The online panel subscribes to Net events. A successful connection
 * loads the newest save or a fresh game and switches to the "Igra" scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace DalriVan
{
    // Glavni meni: scena Bašte s Amarom u polumraku, dugmad lijevo i paneli desno.
    public class MainMenu : MonoBehaviour
    {
        /// <summary>
        /// Also acts as the "scene was built" flag that Update checks before doing anything.
        /// </summary>
        private Camera _cam;
        private CharacterAnim _lanrorio;
        private Transform _menu;
        private Transform _panel;
        /// <summary>
        /// Total menu time. It drives the camera sway, and values below 0.1 make the camera snap
        /// into place instead of easing.
        /// </summary>
        private float _t;
        /// <summary>
        /// Counts up to 7 seconds between random idle actions, then resets to zero.
        /// </summary>
        private float _animT;
        /// <summary>
        /// True only while the character panel is shown. It switches the camera target, radius and
        /// height.
        /// </summary>
        private bool _focusChar;
        /// <summary>
        /// Stays null until the online panel is opened, which is why OnNetFail checks it before
        /// writing.
        /// </summary>
        private Text _status;

        private void Start()
        {
            // Initialisation must come before the server check, and returning early leaves the
            // scene, UI and Net subscriptions unbuilt.
            Boot.EnsureInit();
            if (DedicatedServer.Running || DedicatedServer.TryStartFromCommandLine())
                return; // batch-server se presreće u Boot+DedicatedServer

            // A time scale of 1 keeps Time.deltaTime moving in Update, and the freed, visible
            // cursor lets the player click the menu.
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            BuildScene();
            BuildUi();
            Audio.I.Music("muzika_meni");
            // Net's events outlive this component, so OnDestroy removes both handlers. Otherwise a
            // later connection result would call into a destroyed menu.
            Net.ConnectionOk += StartOnline;
            Net.ConnectionFailed += OnNetFail;
        }

        private void OnDestroy()
        {
            Net.ConnectionOk -= StartOnline;
            Net.ConnectionFailed -= OnNetFail;
        }

        // ---------------------------------------------------------------
        //  Scena
        // ---------------------------------------------------------------
        private void BuildScene()
        {
            // Every backdrop object is parented under this root.
            var root = new GameObject("MeniScena").transform;
            var b = new Builder(root);
            Atmosphere.Create(root, menu: true);
            b.Box(new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60), "asfalt", true);
            b.Building(-8, -14, 8, -6, 7f, "cigla", windowWalls: new[] { new[] { 8f, 3, 0, 3.2f } }, emissive: true);
            b.Barrel(new Vector3(3, 0, -2), "rdja");
            Atmosphere.Fire(root, new Vector3(3, 1f, -2), Settings.IsMobile);
            b.Crate(new Vector3(-2.5f, 0, -1.5f), 0.9f);
            b.Crate(new Vector3(-3.3f, 0, -0.8f), 0.7f, 25);
            b.Car(new Vector3(-6, 0, 2), 50, "rdja");
            b.Fence(new Vector3(-20, 0, -3), new Vector3(-10, 0, -3), 2.6f);
            foreach (var t in new[] { new Vector3(9, 0, -2), new Vector3(12, 0, 3), new Vector3(-12, 0, 6) })
                b.Tree(t, 7f);
            foreach (var p in new[] { new Vector3(1.5f, 0, 2), new Vector3(-2.5f, 0, 3), new Vector3(0.5f, 0, -2.5f) })
                Atmosphere.Puddle(root, p, Random.Range(0.7f, 1.4f));
            b.PointLight(new Vector3(-1.5f, 3.5f, -2.5f), new Color(0.85f, 0.12f, 0.08f), 6f, 10f, false);

            var lanrorioGo = new GameObject("Lanrorio");
            // A yaw of 200 degrees faces the camera. At its mean angle π+0.35 rad and radius 5.4,
            // the camera sits near (-1.85, 2, -5.07), which lies in the 200 degree direction seen
            // from the origin.
            lanrorioGo.transform.rotation = Quaternion.Euler(0, 200, 0);
            _lanrorio = lanrorioGo.AddComponent<CharacterAnim>();
            _lanrorio.Load("Lanrorio");
            Horns.Apply(_lanrorio);
            _cam = new GameObject("Kamera").AddComponent<Camera>();
            _cam.fieldOfView = 45f;
            _cam.tag = "MainCamera";
            _cam.gameObject.AddComponent<AudioListener>();
            Atmosphere.ConfigureCamera(_cam);
        }

        private void Update()
        {
            if (!_cam) return; // namjenski server ne gradi scenu menija
            _t += Time.deltaTime;
            _animT += Time.deltaTime;
            // Every 7 seconds there is a coin flip between an attack and a use animation. The
            // _lanrorio check covers the case where the character object was destroyed.
            if (_animT > 7f && _lanrorio)
            {
                _animT = 0;
                if (Random.value < 0.5f) _lanrorio.DoAttack(); else _lanrorio.Use();
            }
            if (_lanrorio) _lanrorio.Set(0, true, 0, false);
            // Kamera se polako smjenjuje: konstantna kružna vožnja zamara oči.
            Vector3 target = _focusChar ? new Vector3(0, 1.45f, 0) : new Vector3(1.2f, 1.2f, 0);
            // The framing is wide (radius 5.4, height 2, aimed slightly right of the character) or
            // close (radius 2.4, height 1.6, aimed at head height 1.45).
            float r = _focusChar ? 2.4f : 5.4f;
            // The angle sways ±0.35 rad around π+0.35, so the camera only swings between π and
            // π+0.7 behind the character. One full sway takes 2π/0.12, which is about 52 seconds.
            float ang = Mathf.PI + 0.35f + Mathf.Sin(_t * 0.12f) * 0.35f;
            Vector3 pos = new Vector3(Mathf.Sin(ang) * r, _focusChar ? 1.6f : 2f, Mathf.Cos(ang) * r);
            // During the first 0.1 s the position is set directly so the camera does not glide in
            // from the origin. After that, a Lerp factor of deltaTime×2 eases it toward the goal,
            // which also smooths the jump when _focusChar changes.
            _cam.transform.position = _t < 0.1f ? pos
                : Vector3.Lerp(_cam.transform.position, pos, Time.deltaTime * 2f);
            _cam.transform.LookAt(target);
        }

        // ---------------------------------------------------------------
        //  UI
        // ---------------------------------------------------------------
        private void BuildUi()
        {
            Canvas canvas = UiKit.MakeCanvas("Meni", 10);
            // Tamni prelaz da tekst stoji na polumraku.
            var shade = UiKit.Rect(canvas.transform, "prelaz",
                Vector2.zero, new Vector2(0.55f, 1), Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            // This builds a 64×1 horizontal gradient whose alpha falls from 0.88 at pixel 0 to 0
            // at pixel 63. It is stretched over the left 55% of the screen, and Clamp stops the
            // far edges from wrapping into each other when the texture is filtered.
            var grad = new Texture2D(64, 1);
            grad.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < 64; i++)
                grad.SetPixel(i, 0, new Color(0, 0, 0, 0.88f * (1f - i / 63f)));
            grad.Apply();
            shade.texture = grad;
            // The shade image is not a raycast target, so it does not swallow clicks meant for the
            // buttons on top of it.
            shade.raycastTarget = false;

            var left = UiKit.VBox(canvas.transform, 4, 0, "lijevo");
            var lr = (RectTransform)left.transform;
            // The column is pinned to the top-left corner, offset 60 px right and 20 px down, with
            // a 460×680 size.
            lr.anchorMax = lr.anchorMin = new Vector2(0, 1);
            lr.pivot = new Vector2(0, 1);
            lr.anchoredPosition = new Vector2(60, -20);
            lr.sizeDelta = new Vector2(460, 680);

            Logo(left.transform);
            // Holds only the buttons, so MainButtons can clear and refill them without touching
            // the logo.
            _menu = UiKit.VBox(left.transform, 5, 0, "dugmad").transform;
            MainButtons();

            // Verzija u uglu — da se razazna šta je u igri.
            var ver = UiKit.Label(canvas.transform,
                "v" + Application.version + " · Unity · " + (Application.isMobilePlatform ? "Android" : "PC"), 14,
                UiKit.Muted, TextAnchor.LowerRight);
            var vr = (RectTransform)ver.transform;
            // The label is anchored and pivoted at the bottom-right, 16 px in from the right edge
            // and 10 px up.
            vr.anchorMax = vr.anchorMin = new Vector2(1, 0);
            vr.pivot = new Vector2(1, 0);
            vr.anchoredPosition = new Vector2(-16, 10);
            vr.sizeDelta = new Vector2(400, 24);

            // A full-screen container. Panel, Online and the settings button all clear it and
            // build into it.
            _panel = UiKit.Full(canvas.transform, "paneli");
        }

        private void Logo(Transform parent)
        {
            // A preferred width of 460 matches the left column's width, so the heading lines are
            // centred across it.
            UiKit.Label(parent, "▼", 26, UiKit.Red, TextAnchor.MiddleCenter)
                .GetComponent<LayoutElement>().preferredWidth = 460;
            foreach (string line in new[] { "PAKLENA", "BAŠTA" })
            {
                var t = UiKit.Label(parent, line, 60, UiKit.Red, TextAnchor.MiddleCenter);
                t.fontStyle = FontStyle.Bold;
                var o = t.gameObject.AddComponent<Outline>();
                o.effectColor = new Color(0.15f, 0, 0);
                o.effectDistance = new Vector2(3, -3);
                t.GetComponent<LayoutElement>().preferredWidth = 460;
            }
            UiKit.Label(parent, "— U S K R S N U Ć E —", 22, new Color(0.85f, 0.8f, 0.75f),
                    TextAnchor.MiddleCenter)
                .GetComponent<LayoutElement>().preferredWidth = 460;
        }

        private void MainButtons()
        {
            // Clearing first means a repeated call does not stack a second set of buttons.
            UiKit.Clear(_menu);
            _focusChar = false;
            // A value of 0 or less means there is no save. That disables continue, inventory and
            // missions.
            int latest = GameState.LatestSlot();
            UiKit.Btn(_menu, "NOVA IGRA", NewGame, 320, 38);
            UiKit.Btn(_menu, "IGRAJ ONLINE", Online, 320, 38);
            // The lambda captures latest as it was when the buttons were built.
            UiKit.Btn(_menu, "NASTAVI IGRU", () => Load(latest), 320, 38).interactable = latest > 0;
            UiKit.Btn(_menu, "UČITAJ POZICIJU", Slots, 320, 38);
            UiKit.Btn(_menu, "MOJ LIK", MyCharacter, 320, 38);
            UiKit.Btn(_menu, "INVENTAR", () => Summary(true), 320, 38).interactable = latest > 0;
            UiKit.Btn(_menu, "MISIJE", () => Summary(false), 320, 38).interactable = latest > 0;
            UiKit.Btn(_menu, "POSTAVKE", () =>
            {
                UiKit.Clear(_panel);
                // The settings panel goes into the freshly cleared container and gets a close
                // callback that does nothing.
                SettingsPanel.Open(_panel, () => { });
            }, 320, 38);
            UiKit.Btn(_menu, "ZASLUGE", Credits, 320, 38);
            UiKit.Btn(_menu, "IZLAZ", Application.Quit, 320, 38);
        }

        // ---- Desni paneli --------------------------------------------
        private Transform Panel(Vector2 size, string title)
        {
            // This replaces whatever panel was open. The new rect spans the right half of the
            // screen (x anchors 0.5 to 1), and the window's content transform is returned for
            // callers to fill.
            UiKit.Clear(_panel);
            var rt = UiKit.Rect(_panel, "desno", new Vector2(0.5f, 0), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            return UiKit.Window(rt, size, title, false);
        }

        private void ClosePanel()
        {
            UiKit.Clear(_panel);
            // Closing any panel also returns the camera to the wide framing.
            _focusChar = false;
        }

        private void NewGame()
        {
            // Any connection started from the online panel is dropped before a local game begins.
            Net.Leave();
            GameState.NewGame();
            SceneManager.LoadScene("Igra");
        }

        private void Load(int slot)
        {
            var info = GameState.ReadSlot(slot);
            // A failed read with no error text is treated as an empty slot.
            if (!info.ok)
            { Message("Greška pri učitavanju", info.error ?? "Pozicija je prazna."); return; }
            GameState.Apply(info.data);
            SceneManager.LoadScene("Igra");
        }

        private void Slots()
        {
            var t = Panel(new Vector2(600, 380), "UČITAJ POZICIJU");
            // Slots 1 to 3 are listed. Each iteration copies slot into s because a lambda
            // capturing the for variable would see its final value, 4, when clicked.
            for (int slot = 1; slot <= 3; slot++)
            {
                int s = slot;
                var info = GameState.ReadSlot(slot);
                string text = $"Pozicija {slot} — prazno";
                // Each row shows the timestamp and level for a readable slot, the error for a
                // broken one, and "empty" otherwise.
                if (info.ok) text = $"Pozicija {slot} — {info.timestamp} · nivo {info.data.level}";
                else if (info.error != null) text = $"Pozicija {slot} — {info.error}";
                var b = UiKit.Btn(t, text, () => Load(s), 540, 44, 19);
                // Only readable slots can be clicked.
                b.interactable = info.ok;
            }
            UiKit.Btn(t, "Nazad", ClosePanel);
        }

        private void MyCharacter()
        {
            _focusChar = true;
            var t = Panel(new Vector2(480, 470), "MOJ LIK");
            UiKit.Label(t, "Lanrorio Pritarex — „PRIVIREL“", 24);
            UiKit.Label(t,
                "Probudio se u napuštenoj hali na rubu Paklene Bašte, bez sjećanja na to kako je tamo dospio. Na majici mu piše ime mjesta koje ga ne pušta.",
                17, UiKit.Muted);
            var a = UiKit.HBox(t, 8);
            UiKit.Btn(a.transform, "Udarac", () => _lanrorio.DoAttack(), 140, 40);
            UiKit.Btn(a.transform, "Podigni", () => _lanrorio.Use(), 140, 40);
            // The toggle flips the setting, applies it to the character, then calls MyCharacter
            // again. That rebuilds the panel through Panel's clear, so the label shows the new
            // state.
            UiKit.Btn(t, "Rogovi: " + (Horns.Enabled ? "UKLJUČENI" : "ISKLJUČENI"), () =>
            {
                Horns.Enabled = !Horns.Enabled;
                Horns.Apply(_lanrorio);
                MyCharacter();
            }, 300, 40);
            UiKit.Label(t, "SUPER MOĆI: 1 Haker · 2 Brzina · 3 Um (IQ) · Q Vatrena kugla · R Vatreni krug · pasivno Vatreni štit",
                15, UiKit.Muted);
            UiKit.Btn(t, "Nazad", ClosePanel);
        }

        private void Summary(bool inventory)
        {
            var info = GameState.ReadSlot(GameState.LatestSlot());
            // If the newest save cannot be read, nothing opens and no message is shown.
            if (!info.ok) return;
            var t = Panel(new Vector2(520, 460), inventory ? "INVENTAR" : "MISIJE");
            UiKit.Label(t, "Iz posljednje sačuvane pozicije (" + info.timestamp + "). Tokom igre: TAB / J.",
                15, UiKit.Muted);
            if (inventory)
            {
                if (info.data.inventory.Count == 0) UiKit.Label(t, "Prazno.", 18);
                foreach (var kv in info.data.inventory)
                    if (ItemDB.Items.TryGetValue(kv.k, out var d))
                        UiKit.Label(t, $"• {d.name} x{kv.v}", 19);
            }
            else
            {
                foreach (string id in QuestDB.Order)
                {
                    // A quest with no entry in the save shows as locked, and locked quests hide
                    // their name behind "???".
                    var st = QuestState.Zakljucana;
                    // When a saved entry matches this quest id, TryParse writes its parsed state
                    // into st.
                    foreach (var kv in info.data.quests) if (kv.k == id) System.Enum.TryParse(kv.v, out st);
                    UiKit.Label(t, "• " + (st == QuestState.Zakljucana ? "???" : QuestDB.Quests[id].name)
                        + " — " + QuestDB.StateName(st), 19);
                }
            }
            UiKit.Btn(t, "Nazad", ClosePanel);
        }

        private void Credits()
        {
            var t = Panel(new Vector2(560, 460), "ZASLUGE");
            foreach (string line in new[]
            {
                "PAKLENA BAŠTA: USKRSNUĆE",
                "Ideja, glavni lik i vlasnik projekta: Lanrorio Pritarex „PRIVIREL“",
                "Razvoj, kod, 3D svijet, zvuk i muzika: BelnoZa (Claude)",
                "Engine: Unity 6 (URP)",
                "Svi zvukovi i muzika su originalni i generisani za ovu igru.",
                "Hvala što igraš."
            })
                UiKit.Label(t, line, 18);
            UiKit.Btn(t, "Nazad", ClosePanel);
        }

        private void Message(string title, string text)
        {
            // Reuses Panel, so a message replaces whatever right panel was open.
            var t = Panel(new Vector2(480, 240), title);
            UiKit.Label(t, text, 18);
            UiKit.Btn(t, "U redu", ClosePanel);
        }

        /// <summary>Panel za igru preko mreže: lista sačuvanih servera s igračima i pingom,
        /// pravljenje igre kao domaćin, upute za namjenski server i direktno spajanje na adresu.</summary>
        private void Online()
        {
            UiKit.Clear(_panel);
            // Builds its own right-half window instead of going through Panel, and leaves
            // _focusChar unchanged.
            var t = UiKit.Window(UiKit.Rect(_panel, "desno", new Vector2(0.5f, 0), new Vector2(1, 1),
                Vector2.zero, Vector2.zero), new Vector2(620, 700), "IGRAJ ONLINE", true);
            UiKit.Label(t, "Tvoje ime:", 17);
            var name = UiKit.MakeInput(t, Settings.OnlineName, "Tvoje ime u igri", 560);
            var pass = UiKit.MakeInput(t, "", "Lozinka servera (ako je potrebna)", 560);
            // This label is shared by DoJoin, OnNetFail, the host button and the add-server form
            // for status and errors.
            _status = UiKit.Label(t, "", 17, new Color(1f, 0.75f, 0.3f));

            UiKit.Label(t, "SERVERI", 20, UiKit.Red);
            var list = UiKit.VBox(t, 6, 0, "serveri");
            // Refresh and AddServer are local functions declared below. They capture list, name
            // and pass.
            Refresh();

            var ops = UiKit.HBox(t, 8);
            UiKit.Btn(ops.transform, "Osvježi", Refresh, 140, 38, 16);
            UiKit.Btn(ops.transform, "+ Dodaj server", AddServer, 200, 38, 16);

            UiKit.Label(t, "NAPRAVI IGRU", 20, UiKit.Red);
            UiKit.Label(t, $"Ti si domaćin i igraš (UDP port 7777, do {Net.MaxPlayers} igrača). " +
                           "Lozinka iz polja iznad štiti igru.", 15, UiKit.Muted);
            UiKit.Btn(t, "NAPRAVI IGRU (DOMAĆIN)", () =>
            {
                Remember(name.text, null);
                // An empty string from Host means success, and StartOnline then runs at once
                // without waiting for ConnectionOk. Any other string is shown as the error.
                string err = Net.Host(name.text, Net.DefaultPort, pass.text);
                if (err != "") { _status.text = err; return; }
                StartOnline();
            }, 560, 44);

            UiKit.Label(t, "NAMJENSKI SERVER (24/7)", 20, UiKit.Red);
            UiKit.Label(t, "Server bez igrača koji stalno radi na zakupljenom računaru (VPS) ili na tvom PC-u. " +
                           "Pokreće se ovom komandom iz foldera igre:", 15, UiKit.Muted);
            var cmd = UiKit.MakeInput(t, "DalriVan.exe -batchmode -nographics -server " +
                           "-port 7777 -name \"Moj server\" -password tajna -max 16", "", 560);
            // The command text can be selected for copying but not edited.
            cmd.readOnly = true;
            UiKit.Label(t, "Na serveru otvori UDP port 7777" +
                           " u firewallu. Zatim ovdje klikni „+ Dodaj server“ i upiši njegovu IP adresu. " +
                           "(Uz igru dolazi i PokreniServer.bat.)",
                15, UiKit.Muted);

            UiKit.Label(t, "DIREKTNO NA ADRESU", 20, UiKit.Red);
            var ip = UiKit.MakeInput(t, Settings.OnlineIp, "IP adresa, npr. 192.168.1.20 ili 203.0.113.20:7777", 560);
            UiKit.Btn(t, "PRIDRUŽI SE", () =>
            {
                Remember(name.text, ip.text);
                DoJoin(name.text, ip.text, pass.text);
            }, 560, 44);

            // Going back also leaves any hosted or joined session.
            UiKit.Btn(t, "Nazad", () => { Net.Leave(); ClosePanel(); });

            void Refresh()
            {
                // Rebuilds the whole list from storage. Each row starts its own QueryRow
                // coroutine, so removing a server or pressing refresh queries every server again.
                UiKit.Clear(list.transform);
                var servers = ServerList.Load();
                if (servers.Count == 0)
                    UiKit.Label(list.transform, "Još nema servera. Dodaj server (adresu dobiješ od vlasnika " +
                                                "servera ili je tvoj zakupljeni server).", 15, UiKit.Muted);
                foreach (var (sname, saddr) in servers)
                {
                    var row = UiKit.VBox(list.transform, 2, 6, "server");
                    row.gameObject.AddComponent<Image>().color = new Color(1, 1, 1, 0.05f);
                    UiKit.Label(row.transform, $"<b>{sname}</b>   <color=#9a948e>{saddr}</color>", 17, UiKit.TextC).supportRichText = true;
                    var status = UiKit.Label(row.transform, "provjeravam…", 15, UiKit.Muted);
                    status.supportRichText = true;
                    var ops2 = UiKit.HBox(row.transform, 8);
                    string addr = saddr;
                    UiKit.Btn(ops2.transform, "PRIDRUŽI SE", () => DoJoin(name.text, addr, pass.text), 200, 36, 16);
                    // Removal is done by address, then the list is rebuilt.
                    UiKit.Btn(ops2.transform, "Ukloni", () => { ServerList.Remove(addr); Refresh(); }, 110, 36, 15);
                    StartCoroutine(QueryRow(addr, status));
                }
            }

            void AddServer()
            {
                // The form temporarily replaces the server list. Both Sačuvaj and Odustani restore
                // it through Refresh.
                UiKit.Clear(list.transform);
                UiKit.Label(list.transform, "Naziv servera:", 16);
                var nm = UiKit.MakeInput(list.transform, "", "npr. Bašta EU #1", 540);
                UiKit.Label(list.transform, "Adresa (IP ili domena, opciono :port):", 16);
                var sa = UiKit.MakeInput(list.transform, "", "npr. 203.0.113.20:7777", 540);
                var row = UiKit.HBox(list.transform, 8);
                UiKit.Btn(row.transform, "Sačuvaj", () =>
                {
                    // Only a blank address is rejected, while a blank name is accepted.
                    if (sa.text.Trim() == "")
                    { _status.text = "Upiši adresu servera."; return; }
                    ServerList.Add(nm.text, sa.text);
                    _status.text = "Server dodan.";
                    Refresh();
                }, 160, 38, 16);
                UiKit.Btn(row.transform, "Odustani", Refresh, 140, 38, 16);
            }
        }

        private void DoJoin(string name, string address, string password)
        {
            // Passing null keeps the stored IP, so joining from the server list does not overwrite
            // the direct-address field.
            Remember(name, null);
            string err = Net.Join(name, address, password);
            // An empty return only means the attempt started. The final outcome arrives later
            // through ConnectionOk or ConnectionFailed.
            _status.text = err != "" ? err : "Spajam se na " + address.Trim() + "…";
        }

        /// <summary>Popunjava jednu liniju liste statusom servera kad upit završi.</summary>
        private IEnumerator QueryRow(string address, Text label)
        {
            var task = ServerList.Query(address);
            while (!task.IsCompleted) yield return null;
            // Unity's == treats a destroyed Text as null, which happens when Refresh or Clear
            // removed the row first.
            if (label == null) yield break;        // panel je zatvoren u međuvremenu
            var info = task.Result;
            if (!info.online)
            {
                label.text = "<color=#d05040>● " + info.status + "</color>";
                yield break;
            }
            // The dot is amber for a version mismatch or a full server (players ≥ max, e.g. 16/16)
            // and green otherwise. An offline server gets the red dot above.
            string dot = !info.versionOk ? "#d0a040" : info.players >= info.max ? "#d0a040" : "#60c060";
            label.text = $"<color={dot}>● {info.status}</color> · {info.name} · " +
                         $"{info.players}/{info.max} igrača · {info.ping} ms" +
                         (info.password ? " · [lozinka]" : "") +
                         (info.dedicated ? " · server 24/7" : " · domaćin-igrač");
        }

        private void Remember(string name, string ip)
        {
            Settings.OnlineName = name.Trim();
            // A null ip means "leave the stored address unchanged".
            if (ip != null) Settings.OnlineIp = ip.Trim();
            Settings.Save();
        }

        private void OnNetFail(string reason)
        {
            // _status may be null, or destroyed because the online panel was closed, and then the
            // reason is dropped.
            if (_status) _status.text = reason;
        }

        private void StartOnline()
        {
            int latest = GameState.LatestSlot();
            // The newest readable save is applied if there is one; otherwise, or if reading fails,
            // a new game state is created before the game scene loads.
            if (latest > 0 && GameState.ReadSlot(latest) is { ok: true } r) GameState.Apply(r.data);
            else GameState.NewGame();
            SceneManager.LoadScene("Igra");
        }
    }
}
