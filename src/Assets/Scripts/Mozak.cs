/*
 * Runs an optional in-game guide that the "mozak" binding toggles, with its on/off state kept in
 * PlayerPrefs. While it is on, Update runs Analyze every quarter second of unscaled time. Analyze
 * picks the object in focus, fills the shared text fields, works out the objective position and
 * builds a step plan for one active quest. AnimateGhost runs every frame and reads the _focus,
 * _hasGoal and _goalPos that Analyze left behind. Depending on those, it has a blue primitive
 * figure act out the interaction, walk the map route toward the objective, or hide. OnGUI draws
 * the text fields into a scaled panel at the bottom-left of the screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>
    /// MOZAK — opcioni vodič. Uključuje ga i isključuje tipka „mozak“.
    /// Ispisuje šta je u blizini, kako se s tim radi, tvoj trenutni cilj i plan tekuće misije korak po korak.
    /// Mali plavi „duh“ pokazuje kako se to radi:
    ///   • priđe stvari i mahne rukom
    ///   • kod vrata pokaže kako se otvaraju
    ///   • kod predmeta pokaže kako ide u torbu
    ///   • kod ulaza u zgradu uđe i nestane
    /// Kad u blizini nema ničega, duh vodi prema cilju misije.
    /// </summary>
    public class Mozak : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; OnDestroy clears it only if it still points at this instance.
        /// </summary>
        public static Mozak I;
        /// <summary>
        /// Static, so the toggle state is shared by every reader; only a stored value of 1 counts
        /// as on, and a missing key reads as 0, which means off.
        /// </summary>
        public static bool On;

        PlayerController _p;
        Interactable _focus;
        /// <summary>
        /// Counts down in unscaled seconds and is refilled to 0.25 after each Analyze; toggling
        /// sets it to 0 so the next frame analyzes immediately.
        /// </summary>
        float _scan;          // ponovna analiza 4× u sekundi
        /// <summary>
        /// Advances with scaled time and wraps at 7.5 s, so one demo cycle lasts 7.5 s and freezes
        /// while time is scaled to zero.
        /// </summary>
        float _demoT;         // hronometar „pokazivanja“
        /// <summary>
        /// Seconds left for the key legend: 6 when starting already on, 8 after switching on.
        /// </summary>
        float _toast;         // koliko još dugo se prikazuju tipke nakon uključivanja
        bool _hasGoal;        // postoji li cilj na mapi
        Vector3 _goalPos;

        // --- duh ---
        GameObject _ghost, _beam, _keyTxt, _labelTxt, _prop;
        Transform _arm;
        Vector3 _ghostPos;
        Light _ghostLight;

        // --- tekst na ekranu ---
        string _what = "", _how = "", _goal = "", _tip = "", _plan = "";
        string _goalLabel = "";
        GUIStyle _box, _title, _body, _small;
        Texture2D _bg;

        /// <summary>
        /// Joins the three texts from the latest Analyze; all three are empty before the first run.
        /// </summary>
        public string Info => _what + " | " + _how + " | " + _goal;
        /// <summary>
        /// Stays false both before the first BuildGhost and after Kill has nulled the ghost.
        /// </summary>
        public bool GhostVisible => _ghost != null && _ghost.activeSelf;

        void Awake()
        {
            I = this;
            On = PlayerPrefs.GetInt("mozak_on", 0) == 1;
        }
        /// <summary>
        /// Kill removes the ghost parts that are not children of this object, and the 1×1 panel
        /// texture made in InitStyles is destroyed here because this component created it.
        /// </summary>
        void OnDestroy() { if (I == this) I = null; Kill(); if (_bg) Destroy(_bg); }

        void Start()
        {
            // The player may not exist yet; Update keeps retrying until it does.
            _p = GameController.I ? GameController.I.player : null;
            if (On) _toast = 6f;
        }

        // ----------------------------------------------------------- TIPKA

        static string KeyName()
        {
            // Mobile always shows E; on other platforms an empty binding name also falls back to
            // E.
            if (Settings.IsMobile) return "E";
            string k = Settings.Binding("interakcija").ToString();
            return k.Length > 0 ? k : "E";
        }

        void Update()
        {
            // Until a player is found, every frame only retries the lookup, so toggle presses are
            // ignored in the meantime.
            if (_p == null) { _p = GameController.I ? GameController.I.player : null; return; }
            Hud hud = GameController.I.hud;
            // Toggling is blocked while a HUD menu is open, so the same key cannot act in both
            // places.
            if (Controls.Pressed("mozak") && (hud == null || !hud.MenuOpen))
            {
                On = !On;
                PlayerPrefs.SetInt("mozak_on", On ? 1 : 0);
                GameState.Say(On
                    ? "MOZAK uključen — objašnjava šta radiš i pokazuje kako. Isključi ga istom tipkom."
                    : "MOZAK isključen.");
                // Switching off destroys the ghost objects at once; AnimateGhost rebuilds them the
                // next time it runs.
                if (On) _toast = 8f; else Kill();
                _scan = 0f;
            }
            if (!On) return;
            // Unscaled time keeps the legend timer and the refresh rate going even when game time
            // is paused.
            if (_toast > 0f) _toast -= Time.unscaledDeltaTime;
            _scan -= Time.unscaledDeltaTime;
            if (_scan <= 0f) { _scan = 0.25f; Analyze(); }
            AnimateGhost();
        }

        // --------------------------------------------------- ŠTA SMO NAŠLI

        void Analyze()
        {
            // Clearing first keeps a previous focus or tip from lingering when this run no longer
            // sets it; _plan is cleared separately further down.
            _what = _how = _goal = _tip = "";
            Vector3 pos = _p.transform.position;
            _focus = _p.target;
            if (_focus == null)
            {
                // igrač ništa ne gleda: uzmi najbližu stvar u krugu
                float best = 196f;
                foreach (Interactable it in Interactable.All)
                {
                    if (it == null || !it.CanInteract) continue;
                    // Objects more than 4.5 m above or below the player are skipped.
                    if (Mathf.Abs(it.Point.y - pos.y) > 4.5f) continue;
                    Vector3 d = it.Point - pos; d.y = 0f;
                    float sq = d.sqrMagnitude;
                    if (sq < best) { best = sq; _focus = it; }
                }
            }

            string k = "[" + KeyName() + "]";
            if (_focus != null)
            {
                // Projects the focus point to the player's height, so the distance is purely
                // horizontal.
                float dist = Vector3.Distance(new Vector3(_focus.Point.x, pos.y, _focus.Point.z), pos);
                Describe(_focus, k, dist);
            }
            else
            {
                _what = "U blizini nema ničega s čim možeš raditi.";
                _how = "Šetaj (W A S D), pogledaj okolo mišem. Predmeti slabo svijetle, a ljudi s uzvičnikom (!) daju poslove.";
            }

            // When this returns false, _goalPos and _goalLabel are ignored, and the fallback goal
            // text is set further down.
            _hasGoal = MapData.ObjectivePosition(out _goalPos, out _goalLabel);
            if (_hasGoal)
            {
                Vector3 d = _goalPos - pos; d.y = 0f;
                float m = d.magnitude;
                // Horizontal distance formatting: 1530 m shows as "1.5 km", and 640.4 m rounds to
                // "640 m".
                _goal = _goalLabel + "  ·  " + (m >= 1000f ? (m / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(m) + " m");
                // dodaj hint misije
                string goal = GameState.ObjectiveHud();
                // The hint is the text after the first newline, between the first
                // "<color=#BDB5A8>" tag (15 characters, hence the offset) and the next "</color>";
                // an empty first line or an empty hint adds nothing.
                int nl = goal.IndexOf('\n');
                if (nl > 0)
                {
                    string rest = goal.Substring(nl + 1);
                    int col = rest.IndexOf("<color=#BDB5A8>");
                    if (col >= 0) { rest = rest.Substring(col + 15); int end = rest.IndexOf("</color>"); if (end > 0) _goal += "\n" + rest.Substring(0, end); }
                }
            }

            // ---- POTPUN PLAN: šta korak po korak radiš u svakoj misiji što si primio
            _plan = "";
            // Walks quests in ObjOrder; the first active quest with a non-negative current
            // objective fills _plan, and the break then stops the loop, so at most one quest is
            // shown.
            foreach (string qid in QuestDB.ObjOrder)
            {
                if (GameState.GetQuest(qid) != QuestState.Aktivna) continue;
                QuestDef q = QuestDB.Quests[qid];
                int cur = GameState.CurrentObjective(qid);
                if (cur < 0) continue;
                _plan = "<b>" + q.name + "</b>\n";
                for (int j = 0; j < q.objectives.Count; j++)
                {
                    Objective o = q.objectives[j];
                    bool done = GameState.ObjectiveDone(o);
                    // Done is tested before current, so a current objective that is already done
                    // gets the green tick instead of the arrow.
                    string c = done ? "<color=#7CFF9A>✔ " : (j == cur ? "<color=#FFD24A>→ " : "<color=#9AA6AE>· ");
                    _plan += c + o.text + "</color>\n";
                    if (j == cur)
                    {
                        // Only the current objective is expanded into steps. A done step shows
                        // only its text before the first em dash; a pending step shows its full
                        // text plus a compass direction and the rounded horizontal distance.
                        List<Guide.Step> steps = Guide.Steps(o);
                        foreach (Guide.Step st in steps)
                        {
                            Vector3 d = st.pos - pos; d.y = 0f;
                            _plan += st.done ? "     <color=#7CFF9A>✔ " + st.text.Split('—')[0].Trim() + "</color>\n"
                                : "     <color=#FFFFFF>• " + st.text + "</color>\n       <color=#8CCBFF>" + Guide.Compass(pos, st.pos) + ", ~" + Mathf.RoundToInt(d.magnitude) + " m</color>\n";
                        }
                        // The objective's own hint is used only when Guide returns no steps.
                        if (steps.Count == 0 && !string.IsNullOrEmpty(o.hint)) _plan += "     <color=#FFFFFF>" + o.hint + "</color>\n";
                    }
                }
                break; // prikazuj samo TEKUĆU misiju cjelovito
            }

            if (!_hasGoal)
                _goal = "Trenutno nemaš glavni cilj. Razgovaraj s ljudima s uzvičnikom (!) ili otvori mapu (M).";

            // Tips are exclusive and checked in priority order. With MaxHealth 100, health 34
            // gives the health tip even if stamina is also below 15. The vehicle tip needs no
            // licence and any registered vehicle within 12 m.
            if (GameState.Health < GameState.MaxHealth * 0.35f)
                _tip = "Zdravlje ti je nisko! Otvori torbu (Tab), odaberi hranu ili zavoj i potroši ga.";
            else if (_p.stamina < 15f)
                _tip = "Umoran si — prestani trčati (Shift) da se izdržljivost oporavi.";
            else if (Interior.Inside && !Lab.Active)
                _tip = "Izlaz je na vratima kod kojih si ušao: priđi im i pritisni " + k + ".";
            else if (!Autoskola.Licensed && Drivable.Registry.Any(v => v && Vector3.Distance(v.transform.position, pos) < 12f))
                _tip = "Za vožnju trebaš vozačku dozvolu: autoškola je u gradu (Autoškola „Sigurni put“).";
        }

        void Describe(Interactable it, string k, float dist)
        {
            // Appears only when out of range. With InteractRange 2 and dist 5.3, CeilToInt(3.8)
            // gives "~4 m"; the +0.5 pushes the shown figure up.
            string near = dist > GameState.InteractRange
                ? "Priđi bliže (još ~" + Mathf.CeilToInt(dist - GameState.InteractRange + 0.5f) + " m), zatim "
                : "";

            // Door cases are tried in order: open, unlocked, locked with the required item in
            // hand, and locked without it.
            if (it is Door dr)
            {
                bool locked = dr.IsLocked;
                if (dr.open) { _what = "Otvorena vrata."; _how = near + "pritisni " + k + " da ih zatvoriš."; }
                else if (!locked) { _what = "Vrata."; _how = near + "pritisni " + k + " — vrata se otvore."; }
                else if (dr.requiredItem != "" && GameState.Has(dr.requiredItem))
                { _what = "Zaključana vrata, a imaš ključ!"; _how = near + "pritisni " + k + " da otključaš i otvoriš."; }
                else
                {
                    // The item's display name comes only from ItemDB; an id it does not know
                    // yields "", and the door is then treated as needing no item.
                    string need = dr.requiredItem != "" && ItemDB.Items.TryGetValue(dr.requiredItem, out ItemDef nd) ? nd.name : "";
                    _what = "Zaključana vrata" + (need != "" ? " — treba: " + need : "") + ".";
                    List<string> alt = new List<string>();
                    if (need != "") alt.Add("nađi: " + need);
                    if (dr.lockpickable) alt.Add("nauči vještinu Obijanje brava (Tab → Vještine)");
                    if (dr.hackable) alt.Add("hakuj bravu moći HAKER [1] dok si blizu");
                    // With no item, lockpick or hack option, the door's own lockedText is shown
                    // instead.
                    _how = alt.Count > 0 ? "Probaj: " + string.Join("; ili ", alt) + "." : dr.lockedText;
                }
            }
            else if (it is Pickup pk && ItemDB.Items.TryGetValue(pk.itemId, out ItemDef def))
            {
                _what = "Predmet: " + def.name + (pk.amount > 1 ? " ×" + pk.amount : "") + ". " + def.desc;
                _how = near + "pritisni " + k + " da ga uzmeš u torbu (Tab otvara torbu).";
            }
            else if (it is EnterDoor ed)
            {
                // Any kind not listed here gets the resting text.
                string inside = ed.kind == PlaceKind.Prodavnica ? "Unutra prodavač prodaje hranu i piće (pritisni " + k + " na njemu)."
                    : ed.kind == PlaceKind.Kladionica ? "Unutra se klade na fudbal i boks."
                    : ed.kind == PlaceKind.Kafana ? "Unutra konobar nudi jelo i piće."
                    : ed.kind == PlaceKind.AutoSalon ? "Unutra se kupuju auta (treba vozačka)."
                    : ed.kind == PlaceKind.Autoskola ? "Unutra instruktor vodi: ljekarski → upis → teorija → vožnja."
                    : "Unutra se možeš odmoriti.";
                // An empty placeName falls back to the enum's name.
                _what = "Ulaz u zgradu: " + (ed.placeName != "" ? ed.placeName : ed.kind.ToString()) + ". " + inside;
                _how = near + "pritisni " + k + " da uđeš. Izlaz je na vratima unutra.";
            }
            else if (it is Clerk cl)
            {
                _what = "Osoba: " + cl.title + ".";
                _how = near + "pritisni " + k + " za razgovor (" + cl.prompt + ").";
            }
            else if (it is ExitDoor)
            {
                _what = "Izlaz iz zgrade."; _how = near + "pritisni " + k + " da izađeš napolje.";
            }
            else if (it is Drivable)
            {
                _what = "Vozilo.";
                // Without a licence, the hint carries neither the approach prefix nor the key.
                _how = Autoskola.Licensed ? near + "pritisni " + k + " da uđeš. Vozi W A S D, Shift = brže; " + k + " za izlaz."
                    : "Za vožnju trebaš vozačku dozvolu (autoškola u gradu). Samo auto autoškole smiješ voziti na ispitu.";
            }
            else
            {
                // Any other interactable is described only by its own Prompt.
                _what = it.Prompt + ".";
                _how = near + "pritisni " + k + ".";
            }
        }

        // ------------------------------------------------ PLAVI DUH

        void BuildGhost()
        {
            // The torso, head, arm, light and label become children of this root. The beam, key
            // text and prop stay top-level world objects, which is why Kill destroys them one by
            // one.
            _ghost = new GameObject("MOZAK_duh");
            Material mat = Mats.Solid(new Color(0.3f, 0.9f, 1f), 0.4f, 0f, true);

            GameObject torso = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            // Colliders are removed from every part so the figure and its props never collide with
            // the player or the world.
            Object.Destroy(torso.GetComponent<Collider>());
            torso.transform.SetParent(_ghost.transform, false);
            torso.transform.localPosition = Vector3.up * 0.95f;
            torso.transform.localScale = new Vector3(0.55f, 0.8f, 0.4f);
            torso.GetComponent<MeshRenderer>().sharedMaterial = mat;

            GameObject head = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.Destroy(head.GetComponent<Collider>());
            head.transform.SetParent(_ghost.transform, false);
            head.transform.localPosition = Vector3.up * 1.85f;
            head.transform.localScale = Vector3.one * 0.32f;
            head.GetComponent<MeshRenderer>().sharedMaterial = mat;

            GameObject arm = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            Object.Destroy(arm.GetComponent<Collider>());
            arm.transform.SetParent(_ghost.transform, false);
            arm.transform.localPosition = new Vector3(0.38f, 1.25f, 0.1f);
            arm.transform.localScale = new Vector3(0.14f, 0.38f, 0.14f);
            arm.GetComponent<MeshRenderer>().sharedMaterial = mat;
            // Kept so AnimateGhost can rotate and shift the arm for the wave.
            _arm = arm.transform;

            _ghostLight = new GameObject("sjaj").AddComponent<Light>();
            _ghostLight.transform.SetParent(_ghost.transform, false);
            _ghostLight.transform.localPosition = Vector3.up * 1.3f;
            _ghostLight.color = new Color(0.3f, 0.9f, 1f);
            _ghostLight.intensity = 2.2f;
            _ghostLight.range = 5f;

            _labelTxt = MakeText("MOZAK", new Color(0.4f, 0.95f, 1f), 0.06f);
            _labelTxt.transform.SetParent(_ghost.transform, false);
            _labelTxt.transform.localPosition = Vector3.up * 2.4f;

            // Left unparented, because it floats over the focus or the goal rather than over the
            // ghost.
            _keyTxt = MakeText("", new Color(1f, 0.9f, 0.3f), 0.1f);

            _beam = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Object.Destroy(_beam.GetComponent<Collider>());
            _beam.transform.localScale = new Vector3(0.12f, 1.8f, 0.12f);
            _beam.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(1f, 0.85f, 0.2f), 0.4f, 0f, true);

            _prop = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.Destroy(_prop.GetComponent<Collider>());
            _prop.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.3f, 0.9f, 1f), 0.4f, 0f, true);
            // Hidden until a door or pickup demo needs it.
            _prop.SetActive(false);
        }

        /// <summary>
        /// Builds a centred world-space TextMesh; the caller parents, positions and rotates it.
        /// </summary>
        static GameObject MakeText(string txt, Color c, float size)
        {
            GameObject g = new GameObject("tekst");
            TextMesh tm = g.AddComponent<TextMesh>();
            tm.text = txt; tm.characterSize = size; tm.fontSize = 64;
            tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center;
            tm.color = c;
            return g;
        }

        void Kill()
        {
            // _labelTxt is not listed because it is a child of the ghost and is destroyed with it.
            foreach (GameObject g in new[] { _ghost, _beam, _keyTxt, _prop })
                if (g) Destroy(g);
            // Nulling _ghost is what makes AnimateGhost call BuildGhost again on its next run.
            _ghost = _beam = _keyTxt = _prop = null;
        }

        static Vector3 Ground(Vector3 p)
        {
            // Casts from 3 m above straight down for 8 m on all layers, ignoring triggers, so
            // ground between 3 m above and 5 m below p is found; on a miss p is returned
            // unchanged.
            if (Physics.Raycast(p + Vector3.up * 3f, Vector3.down, out RaycastHit h, 8f, ~0, QueryTriggerInteraction.Ignore))
                p.y = h.point.y;
            return p;
        }

        void AnimateGhost()
        {
            // Builds lazily on the first animated frame after switching on or after Kill.
            if (_ghost == null) BuildGhost();
            Vector3 pp = _p.transform.position;        // uvijek od igrača, neovisno o kameri
            Camera cam = Camera.main;

            // što pokazujemo i kako je pozicioniran
            bool hasFocus = _focus != null && Vector3.Distance(new Vector3(_focus.Point.x, pp.y, _focus.Point.z), pp) < 13f;
            // Everything optional is reset every frame, and each branch re-enables only the parts
            // it uses.
            _beam.SetActive(false);
            _keyTxt.SetActive(false);
            _prop.SetActive(false);
            _arm.localRotation = Quaternion.identity;

            if (hasFocus)
            {
                // 7.5 s demo: duh priđe stvari, zatim mahne rukom i pokaže radnju
                _demoT += Time.deltaTime;
                // Cycle: 0–2.4 s walk in; 2.4–4.6 s stand and act (key turns green and arm rises
                // after 2.6 s); from 4.6 s the ghost stays full size until 6.5 s, then shrinks
                // away by 7.5 s.
                if (_demoT > 7.5f) _demoT = 0f;
                Vector3 fp = _focus.Point; fp.y = Ground(fp).y;
                Vector3 dir = pp - fp; dir.y = 0f;
                // If the player stands on the point, the direction would be zero, so a fixed
                // direction keeps Normalize and the approach points valid.
                if (dir.sqrMagnitude < 0.01f) dir = Vector3.back;
                dir.Normalize();
                // Both approach points lie on the player's side of the object, 5.5 m and 1 m out.
                Vector3 intA = fp + dir * 5.5f, intB = fp + dir * 1.0f;

                float t = _demoT;
                Vector3 target; float bob = 0f; bool inArms = false;
                if (t < 2.4f)
                {
                    // SmoothStep eases the walk; at t = 1.2 the ghost is halfway, bobbing by up to
                    // 8 cm.
                    target = Vector3.Lerp(intA, intB, Mathf.SmoothStep(0, 1, t / 2.4f));
                    bob = Mathf.Abs(Mathf.Sin(t * 9f)) * 0.08f;
                }
                else
                {
                    target = intB;              // čeka ispred stvari i mahne rukom
                    // True from 2.4 s up to 4.6 s.
                    inArms = t < 4.6f;
                }
                _ghostPos = Ground(target);
                _ghost.SetActive(true);
                _ghost.transform.position = _ghostPos + Vector3.up * bob;
                Vector3 toward = fp - _ghostPos; toward.y = 0f;
                if (toward.sqrMagnitude > 0.01f) _ghost.transform.rotation = Quaternion.LookRotation(toward);

                // tipka
                _keyTxt.SetActive(true);
                _keyTxt.transform.position = fp + Vector3.up * 1.0f + Vector3.up * Mathf.Sin(Time.time * 3f) * 0.05f;
                TextMesh kt = _keyTxt.GetComponent<TextMesh>();
                // From 2.6 s while acting, the key label gets a tick, turns green and grows to
                // 1.4× scale.
                kt.text = inArms && t > 2.6f ? "[" + KeyName() + "]  ✔" : "[" + KeyName() + "]";
                kt.color = inArms && t > 2.6f ? new Color(0.4f, 1f, 0.5f) : new Color(1f, 0.9f, 0.3f);
                _keyTxt.transform.localScale = Vector3.one * (inArms && t > 2.6f ? 1.4f : 1f);
                if (cam) _keyTxt.transform.rotation = cam.transform.rotation;

                // zraka iznad stvari
                _beam.SetActive(true);
                _beam.transform.position = fp + Vector3.up * 0.9f;

                if (inArms && t > 2.6f)
                {
                    // ruka se podiže
                    float wave = Mathf.Clamp01((t - 2.6f) / 0.5f);
                    _arm.localRotation = Quaternion.Euler(-80f * wave, 0f, 0f);
                    _arm.localPosition = new Vector3(0.38f, 1.25f, 0.1f + 0.2f * wave);

                    if (_focus is Door)
                    {
                        // vrata se okreću oko šarke
                        _prop.SetActive(true);
                        // The door swings over 2.9–4.1 s by up to −95°. The hinge sits 0.75 m to
                        // the side of the point, and placing the panel centre half its 1.5 m width
                        // from the hinge keeps its edge on the hinge.
                        float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 2.9f) / 1.2f));
                        Vector3 hinge = fp - (Quaternion.LookRotation(toward.sqrMagnitude > 0.01f ? toward : Vector3.forward) * Vector3.right) * 0.75f;
                        _prop.transform.localScale = new Vector3(1.5f, 2.2f, 0.07f);
                        Quaternion rot = Quaternion.LookRotation(toward.sqrMagnitude > 0.01f ? toward : Vector3.forward)
                                         * Quaternion.Euler(0f, -95f * fade, 0f);
                        _prop.transform.rotation = rot;
                        _prop.transform.position = hinge + rot * Vector3.right * 0.75f + Vector3.up * 1.1f;
                    }
                    else if (_focus is Pickup)
                    {
                        // predmet se smanjuje i odlazi u torbu duha
                        _prop.SetActive(true);
                        // Over 2.8–4.0 s the cube shrinks from 0.18 to 0.072 and travels to the
                        // ghost's chest height.
                        float into = Mathf.Clamp01((t - 2.8f) / 1.2f);
                        _prop.transform.localScale = Vector3.one * 0.18f * (1f - into * 0.6f);
                        _prop.transform.rotation = Quaternion.identity;
                        _prop.transform.position = Vector3.Lerp(fp, _ghostPos + Vector3.up * 1.3f, into);
                    }
                    else if (_focus is EnterDoor)
                    {
                        // duh uđe u zgradu i nestane
                        float go = Mathf.Clamp01((t - 3.0f) / 1.2f);
                        _ghost.transform.position = Vector3.Lerp(_ghostPos, fp, go);
                        _ghost.transform.localScale = Vector3.one * (1f - go * 0.9f);
                    }
                }
                // Restores full scale unless the enter-door shrink is under way; from 4.6 s inArms
                // is false, so full size returns here.
                if (!inArms || t <= 3.0f || !(_focus is EnterDoor)) _ghost.transform.localScale = Vector3.one;
                // Fade-out: full size until 6.5 s, then linearly to zero at 7.5 s, so t = 7.0
                // gives 0.5.
                if (t > 4.6f) _ghost.transform.localScale = Vector3.one * Mathf.Clamp01(1f - (t - 6.5f));
            }
            else if (_hasGoal)
            {
                // ---- duh vodi prema CILJU
                Vector3 goal = _goalPos;
                Vector3 anchor;
                List<Vector3> route = MapData.Route;
                // Within 7 m horizontally of the goal, the ghost stands on the goal itself.
                if (Vector2.Distance(new Vector2(pp.x, pp.z), new Vector2(goal.x, goal.z)) < 7f)
                    anchor = goal;                        // blizu cilja: stoji na samom cilju
                else if (route != null && route.Count > 1)
                {
                    // najbliža tačka rute, pa ~10 m dalje duž rute
                    int near = 0; float nd = float.MaxValue;
                    for (int i = 0; i < route.Count; i++)
                    {
                        Vector3 e = route[i] - pp;
                        float m = e.sqrMagnitude;
                        if (m < nd) { nd = m; near = i; }
                    }
                    anchor = route[Mathf.Min(route.Count - 1, near)];
                    float walk = 0f;
                    for (int i = near; i < route.Count - 1 && walk < 10f; i++)
                    {
                        walk += (route[i + 1] - route[i]).magnitude;
                        anchor = route[i + 1];
                    }
                }
                else { Vector3 q = goal - pp; q.y = 0f; anchor = pp + q.normalized * Mathf.Min(10f, q.magnitude); }
                anchor = Ground(anchor);

                // A ghost that was hidden appears directly at its anchor instead of sliding in.
                if (!_ghost.activeSelf) _ghostPos = anchor;       // pri pojavljivanju duh je odmah na mjestu
                _ghost.SetActive(true);
                Vector3 prev = _ghostPos;
                // Moves at most 12 m per second of scaled time.
                _ghostPos = Vector3.MoveTowards(_ghostPos, anchor, 12f * Time.deltaTime);   // puna brzina hoda
                // More than 25 m from the player (compared squared), the ghost snaps straight to
                // the anchor.
                if ((_ghostPos - pp).sqrMagnitude > 25f * 25f) _ghostPos = anchor;  // predaleko od igrača: odmah na mjesto
                float bob = Mathf.Abs(Mathf.Sin(Time.time * 9f)) * 0.08f;
                _ghost.transform.position = _ghostPos + Vector3.up * bob;
                _ghost.transform.localScale = Vector3.one;
                Vector3 step = _ghostPos - prev; step.y = 0f;
                // Faces its movement direction, or the anchor when standing still, and turns
                // smoothly through Slerp.
                Vector3 face = step.sqrMagnitude > 1e-6f ? step : anchor - _ghostPos; face.y = 0f;
                if (face.sqrMagnitude > 0.001f)
                    _ghost.transform.rotation = Quaternion.Slerp(_ghost.transform.rotation, Quaternion.LookRotation(face), 8f * Time.deltaTime);

                _beam.SetActive(true);
                // The beam and the "CILJ" label mark the ground below the goal, not the ghost.
                _beam.transform.position = Ground(goal) + Vector3.up * 1.2f;
                _keyTxt.SetActive(true);
                _keyTxt.GetComponent<TextMesh>().text = "CILJ";
                _keyTxt.GetComponent<TextMesh>().color = new Color(1f, 0.85f, 0.2f);
                _keyTxt.transform.localScale = Vector3.one;
                _keyTxt.transform.position = Ground(goal) + Vector3.up * 3.4f;
                if (cam) _keyTxt.transform.rotation = cam.transform.rotation;
            }
            else _ghost.SetActive(false);

            // Copying the camera rotation billboards the label toward the view.
            if (_labelTxt && cam) _labelTxt.transform.rotation = cam.transform.rotation;
        }

        // ------------------------------------------------ CRTANJE TEKSTA

        void InitStyles()
        {
            // Built once, and from inside OnGUI, because Unity allows GUI.skin to be read only
            // there.
            if (_box != null) return;
            _bg = new Texture2D(1, 1);
            _bg.SetPixel(0, 0, new Color(0.04f, 0.09f, 0.12f, 0.86f));
            _bg.Apply();
            _box = new GUIStyle(GUI.skin.box) { normal = { background = _bg } };
            _title = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.4f, 0.95f, 1f) } };
            _body = new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true, richText = true, normal = { textColor = Color.white } };
            _small = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = true, richText = true, normal = { textColor = new Color(0.75f, 0.8f, 0.85f) } };
        }

        void OnGUI()
        {
            if (!On || _p == null) return;
            Hud hud = GameController.I ? GameController.I.hud : null;
            if (hud != null && hud.MenuOpen) return;
            InitStyles();

            // Scales against a 1080-pixel reference height times UiScale, clamped to 0.6–2; 720p
            // at UiScale 1 gives about 0.67, and 2160p gives 2.
            float s = Mathf.Clamp(Screen.height / 1080f * Settings.UiScale, 0.6f, 2f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            // Because GUI.matrix scales everything, rects are in unscaled units; dividing by s
            // gives the height that anchors the panel 18 units above the bottom.
            float screenH = Screen.height / s;               // koordinate poslije skaliranja
            float panelW = 600f, pad = 18f;
            string main = "<b><color=#7FE9FF>ŠTA JE OVO?</color></b>\n" + _what +
                          "\n\n<b><color=#FFD24A>KAKO:</color></b>\n" + _how;
            string cel = "<b><color=#8CFFA0>MOJ CILJ:</color></b>\n" + _goal +
                         (_plan != "" ? "\n\n<b><color=#8CFFA0>PLAN KORAK PO KORAK:</color></b>\n" + _plan : "");
            string tip = !string.IsNullOrEmpty(_tip) ? "\n\n<b><color=#FF8A6A>SAVJET:</color></b> " + _tip : "";
            // The key legend is added only while the _toast countdown lasts.
            string what = _toast > 0f ? "\n\n<color=#BDC7CF>Tipke: W A S D hodanje · Shift trčanje · Space skok · " + KeyName() + " interakcija · M mapa · J misije · Tab torba · " + Settings.Binding("mozak") + " MOZAK uklj/isklj</color>" : "";

            // Measures the same text at the label's width, 12 units of padding per side, so the
            // box fits it; 50 covers the title area and 10 the bottom margin.
            float h1 = _body.CalcHeight(new GUIContent(main + "\n\n" + cel + tip + what), panelW - 24f);
            float panelH = 50f + h1 + 10f;
            Rect panel = new Rect(pad, screenH - panelH - 18f, panelW, panelH);
            GUI.Box(panel, GUIContent.none, _box);
            GUI.Label(new Rect(panel.x + 12f, panel.y + 6f, panelW - 24f, 30f), "MOZAK  ·  vodič", _title);
            GUI.Label(new Rect(panel.x + 12f, panel.y + 42f, panelW - 24f, h1 + 6f), main + "\n\n" + cel + tip + what, _body);

            // Resets the matrix so later GUI drawing in the frame is not scaled.
            GUI.matrix = Matrix4x4.identity;
        }
    }
}
