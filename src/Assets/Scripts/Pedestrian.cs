/*
 * Drives a single city pedestrian NPC: an ordinary passerby, a vlogger with a selfie stick, or a
 * dancer with a tripod, picked by `kind`. PopulateWorld and Create spawn and randomise them, Start
 * builds the props and speech bubble, and Update runs a per-frame state machine over `_mode`.
 * Static state is shared by every instance: the `All` registry, the last `Bang`, the HUD shout
 * cooldown and the handle counter. Update always ends in Finish, which blends the film and dance
 * weights into the procedural animator, and PlaceProps runs as the animator's afterTick to pin
 * phone, stick and bag to the bones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    /// <summary>
    /// Prolaznici u nekoliko vrsta: obični šetaju (neki s telefonom ili kesom),
    /// jutjuberi snimaju vlog selfie štapom, tiktokeri plešu trend uz stativ.
    /// Influenceri snimaju igrača i opasnost, a svi bježe od neprijatelja i auta.
    /// </summary>
    public class Pedestrian : NpcBase
    {
        /// <summary>
        /// Prodavac, Prodavacica and Civil are aliases with the same value as Prolaznik, so every
        /// `kind != Kind.Prolaznik` test treats them as ordinary passersby.
        /// </summary>
        public enum Kind { Prolaznik, Jutjuber, Tiktoker, Prodavac = Prolaznik, Prodavacica = Prolaznik, Civil = Prolaznik }
        public Kind kind = Kind.Prolaznik;
        /// <summary>
        /// phoneUser and bagCarrier only control props and film blending, and Create never sets
        /// both on the same pedestrian; vip disables noticing the player, narrows wandering and
        /// changes Talk and Prompt.
        /// </summary>
        public bool phoneUser, bagCarrier, vip;
        /// <summary>
        /// Centre of the wander square; Create and SpawnStar set it to the spawn point.
        /// </summary>
        public Vector3 home;
        enum Mode { Hodanje, Cekanje, Bijeg, SnimaIgraca, SnimaOpasnost, Ples, Pao, Razgovor }
        Mode _mode = Mode.Cekanje;
        /// <summary>
        /// `_timer` is shared by the timed modes (fallen, car dodge, filming, talking, dancing),
        /// while `_wait` only counts down the idle pause; `_film` and `_dance` are the blended
        /// animation weights Finish moves toward their goals.
        /// </summary>
        float _wait, _timer, _noticeCd, _bubbleT, _lodT, _film, _dance;
        Vector3 _filmTarget, _tripodPos;
        Transform _hand, _lhand, _headBone, _phone, _stick, _bag, _tripod;
        TextMesh _bubble;
        Renderer[] _rends;
        bool _visible = true;

        /// <summary>
        /// Registry of enabled pedestrians, kept in sync by OnEnable/OnDisable, so disabled ones
        /// drop out of it.
        /// </summary>
        public static readonly List<Pedestrian> All = new List<Pedestrian>();
        public bool Dancing => _mode == Mode.Ples;
        public bool FilmingPlayer => _mode == Mode.SnimaIgraca;
        /// <summary>Da li je oboren automobilom.</summary>
        public bool KnockedDown => _mode == Mode.Pao;
        public bool Fleeing => _mode == Mode.Bijeg;
        /// <summary>
        /// Influencers and the star are shown by their handle; plain passersby by a gendered
        /// generic word.
        /// </summary>
        public string Who => kind != Kind.Prolaznik ? handle : (male ? "Prolaznik" : "Prolaznica");

        /// <summary>
        /// Starts at -99 so that `Time.time - _bangTime &lt; 6` is false until the first Bang call.
        /// </summary>
        static float _bangTime = -99f;
        /// <summary>Prasak u blizini: ljudi bježe, a influenceri izdaleka snimaju.</summary>
        public static void Bang(Vector3 at) { _bangPos = at; _bangTime = Time.time; }
        public string handle = "";
        void OnEnable() => All.Add(this);
        void OnDisable() => All.Remove(this);

        static readonly string[] Lines = { "Dobar dan! Pazi se stražara, svuda su.", "Jesi li ti onaj ANONS? Svaka čast, care!",
            "Ne mogu sad, kasnim na posao.", "Kažu da u šumi ima jelena. Nisam vjerovao dok nisam vidio.",
            "Čuvaj se, sinko. Ovaj grad nije što je bio.", "Mačke ovdje vole kad ih pomaziš. Probaj!",
            "Ako uzmeš auto, vozi polahko, ovdje ima djece.", "Gdje si krenuo? Pazi, kod kapije su lovci.",
            "Burek ili pita? Ma, burek, šta pitaš." };
        static readonly string[] Fear = { "Upomoć!", "Bježite!", "Jao, šta je ovo?!", "Sklanjajte se!", "Mama mia!" };
        static readonly string[] InfluencerFilm = { "Ovo snimam, ovo ide viralno!", "Ekipa, gledate li ovo?!", "Uživo smo, ljudi!" };
        static readonly string[] YtHandles = { "@AjlaVlogira", "@KenoUživo", "@PaklenaKamera", "@DžanaDnevnik", "@PutnikBH", "@VlogSaCeste" };
        static readonly string[] TtHandles = { "@Plesačica.Mia", "@TrendTarik", "@Lana.Vibe", "@ĐurinaTrend", "@Hana.Pleše", "@SelfieSejo" };
        static readonly Color[] Palette =
        {
            new Color(0.95f, 0.35f, 0.3f), new Color(0.3f, 0.55f, 0.95f), new Color(0.35f, 0.8f, 0.45f),
            new Color(0.95f, 0.8f, 0.3f), new Color(0.7f, 0.45f, 0.9f), new Color(0.95f, 0.6f, 0.75f),
            new Color(0.45f, 0.45f, 0.5f), new Color(0.95f, 0.95f, 0.95f), new Color(0.55f, 0.4f, 0.3f),
            new Color(0.3f, 0.75f, 0.8f),
        };
        static readonly Color[] Hairs =
        {
            new Color(0.35f, 0.3f, 0.28f), new Color(0.75f, 0.55f, 0.4f), new Color(1f, 0.9f, 0.6f),
            new Color(1f, 0.6f, 0.45f), new Color(0.85f, 0.85f, 0.88f), Color.white,
        };
        public Color cloth = Color.white, hair = Color.white;
        public bool male = true;

        void Start()
        {
            // The second argument is empty for plain passersby, otherwise the handle prefixed by a
            // star for the vip or a dot for other influencers; the colour is gold for vip, red for
            // vloggers and cyan for dancers.
            Setup(male ? "Mirza" : "Lejla",
                kind == Kind.Prolaznik ? "" : (vip ? "★ " : "● ") + handle,
                vip ? new Color(1f, 0.85f, 0.3f) : kind == Kind.Jutjuber ? new Color(1f, 0.45f, 0.45f) : new Color(0.45f, 1f, 0.95f), "Amar");
            var nm = transform.Find("ime");
            // Only adjusts the child called "ime" when one exists, making the vip label larger.
            if (nm) { nm.GetComponent<TextMesh>().characterSize = vip ? 0.045f : 0.035f; nm.localPosition = Vector3.up * 2f; }
            // A notice cooldown of 1e9 seconds means the noticing branch in Update never fires for
            // the vip.
            if (vip) _noticeCd = 1e9f; // zvijezda ne juri igrača za selfie
            agent.speed = Random.Range(1.05f, 1.45f);
            agent.avoidancePriority = Random.Range(40, 60);
            agent.radius = 0.3f;
            if (anim.model) anim.model.localScale = Vector3.one * Random.Range(0.93f, 1.04f);
            Tint();
            _hand = FindBone("J_Bip_R_Hand");
            _lhand = FindBone("J_Bip_L_Hand");
            _headBone = FindBone("J_Bip_C_Head");
            BuildProps();
            // PlaceProps is handed to the animator as its afterTick callback, so prop placement
            // happens after each animation tick rather than in Update.
            anim.afterTick = PlaceProps;
            var go = new GameObject("govor");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.up * 2.3f;
            _bubble = go.AddComponent<TextMesh>();
            _bubble.characterSize = 0.03f;
            _bubble.fontSize = 48;
            _bubble.anchor = TextAnchor.LowerCenter;
            _bubble.color = Color.white;
            // The bubble text is emptied by Update once `_bubbleT` runs out.
            go.AddComponent<Billboard>();
            gameObject.AddComponent<PedestrianTalk>().ped = this;
            // Collected after BuildProps so the phone, stick and bag renderers are included in the
            // LOD toggling; the tripod is parented elsewhere and is not.
            _rends = GetComponentsInChildren<Renderer>(true);
            // A random initial pause of 0–2 s staggers when pedestrians first start walking.
            _wait = Random.Range(0f, 2f);
        }

        /// <summary>
        /// Boja odjeće/kose po imenu materijala (CLOTH/HAIR); postavlja se na sva
        /// poznata svojstva boje (glTF baseColorFactor, URP _BaseColor, _Color).
        /// </summary>
        static void TintOne(Material mt, Color cloth, Color hair)
        {
            if (!mt) return;
            // A material is tinted by substring of its name; anything that is neither cloth nor
            // hair is left alone.
            Color c = mt.name.Contains("CLOTH") ? cloth : mt.name.Contains("HAIR") ? hair : Color.white;
            // White doubles as "no change", so a cloth or hair colour of exactly white leaves the
            // material untouched; the default field values are white.
            if (c == Color.white) return;
            foreach (string p in new[] { "baseColorFactor", "_BaseColor", "_Color" })
                if (mt.HasProperty(p)) mt.SetColor(p, c);
        }

        Transform FindBone(string n)
        {
            if (!anim.model) return null;
            // Searches inactive children too and returns the first exact or suffix match in
            // hierarchy order, so a prefixed rig name still matches.
            foreach (var t in anim.model.GetComponentsInChildren<Transform>(true))
                if (t.name == n || t.name.EndsWith(n)) return t;
            return null;
        }

        void Tint()
        {
            TintModel(anim.model, cloth, hair);
        }

        /// <summary>
        /// Svaki Renderer dobiva INSTANCU materijala: renderer.materials pravi kopiju,
        /// pa zajednički materijal ostaje netaknut.
        /// </summary>
        public static void TintModel(Transform model, Color cloth, Color hair)
        {
            if (!model) return;
            foreach (var r in model.GetComponentsInChildren<Renderer>(true))
            {
                // The array is written back after tinting so the renderer uses the modified
                // instances.
                var mats = r.materials;
                foreach (var mt in mats)
                    if (mt) TintOne(mt, cloth, hair);
                r.materials = mats;
            }
        }

        void BuildProps()
        {
            var solid = Mats.Solid(new Color(0.05f, 0.05f, 0.06f), 0.8f, 0.3f);
            // Every influencer gets a phone; among plain passersby only phone users do.
            if (kind != Kind.Prolaznik || phoneUser)
            {
                var pm = new ProcMesh();
                pm.Box(solid, Vector3.zero, new Vector3(0.072f, 0.150f, 0.009f));
                // The screen sits on the +z face and the small dark ellipsoid on the −z face,
                // which is what PlaceProps relies on when it orients the phone.
                pm.Box(Mats.Solid(new Color(0.55f, 0.78f, 1f), 0.9f, 0, true),
                    new Vector3(0, 0, 0.0048f), new Vector3(0.064f, 0.135f, 0.001f));
                if (kind != Kind.Prolaznik) // influenceri imaju crveno REC dugme
                    pm.Ellipsoid(Mats.Solid(new Color(1f, 0.10f, 0.08f), 0.5f, 0, true),
                        new Vector3(0.021f, 0.056f, 0.0058f), new Vector3(0.006f, 0.006f, 0.0015f), null, 8, 4);
                pm.Ellipsoid(Mats.Solid(new Color(0.15f, 0.20f, 0.30f), 1f, 0.5f),
                    new Vector3(-0.022f, 0.058f, -0.0055f), new Vector3(0.008f, 0.008f, 0.002f), null, 8, 4);
                _phone = pm.Build("telefon", transform, false).transform;
            }
            if (kind == Kind.Jutjuber)
            {
                var sm = new ProcMesh();
                // A 0.55 m rod along local +z; PlaceProps points that axis along the selfie
                // direction.
                sm.Limb(solid, Vector3.zero, new Vector3(0, 0, 0.55f), 0.011f, 0.007f);
                _stick = sm.Build("selfie_stap", transform, false).transform;
            }
            if (kind == Kind.Tiktoker)
            {
                // Stativ sa prstenastim svjetlom i telefonom.
                _tripod = new GameObject("stativ").transform;
                // Parented to the pedestrian's parent, not the pedestrian, so the tripod stays
                // where StartDance put it while the dancer moves.
                _tripod.SetParent(transform.parent, false);
                var m = new ProcMesh();
                for (int i = 0; i < 3; i++)
                {
                    float a = i * Mathf.PI * 2 / 3;
                    // Three legs spaced 120° apart, running from 1.15 m high down to a 0.3 m
                    // radius on the ground.
                    m.Limb(solid, new Vector3(0, 1.15f, 0), new Vector3(Mathf.Cos(a) * .3f, .01f, Mathf.Sin(a) * .3f), .012f, .008f, 6);
                }
                m.Limb(solid, new Vector3(0, 1.1f, 0), new Vector3(0, 1.30f, 0), .012f, .012f, 6);
                var light = Mats.Solid(new Color(1f, .95f, .88f), .6f, 0, true);
                // prsten svjetlo od 20 sfera, telefon u sredini
                for (int i = 0; i < 20; i++)
                {
                    float a = i * Mathf.PI * 2 / 20;
                    // Twenty spheres at 18° steps on a 0.17 m circle centred 1.32 m high, in the
                    // tripod's local XY plane.
                    m.Ellipsoid(light, new Vector3(Mathf.Cos(a) * .17f, 1.32f + Mathf.Sin(a) * .17f, 0), new Vector3(.025f, .025f, .012f));
                }
                m.Box(solid, new Vector3(0, 1.32f, -0.004f), new Vector3(0.072f, 0.150f, 0.009f));
                m.Box(Mats.Solid(new Color(0.55f, 0.78f, 1f), 0.9f, 0, true),
                    new Vector3(0, 1.32f, -0.0095f), new Vector3(0.064f, 0.135f, 0.001f));
                m.Build("stativ_mesh", _tripod, false);
                // The real point light is skipped on mobile; the glowing mesh ring remains.
                if (!Settings.IsMobile)
                {
                    var ring = new GameObject("prsten_svjetlo").AddComponent<Light>();
                    ring.transform.SetParent(_tripod, false);
                    ring.transform.localPosition = new Vector3(0, 1.32f, -0.15f);
                    ring.type = LightType.Point; ring.range = 3.5f; ring.intensity = 1.6f;
                    ring.color = new Color(1f, .95f, .9f);
                    ring.shadows = LightShadows.None;
                }
                // Hidden until StartDance shows it; every interruption (danger, car, end of dance)
                // hides it again.
                _tripod.gameObject.SetActive(false);
            }
            if (bagCarrier)
            {
                var m = new ProcMesh();
                // Each bag gets a random hue at fixed saturation and brightness.
                var cloth = Mats.Solid(Color.HSVToRGB(Random.value, 0.5f, 0.85f), 0.2f);
                m.Box(cloth, new Vector3(0f, -0.16f, 0f), new Vector3(0.26f, 0.30f, 0.11f));
                m.Limb(cloth, new Vector3(-0.07f, 0f, 0f), new Vector3(0.07f, 0f, 0f), 0.008f, 0.008f, 4);
                _bag = m.Build("kesa", transform, true).transform;
            }
        }

        /// <summary>Telefon u ruci (ili na selfie štapu), kesa u lijevoj ruci.</summary>
        void PlaceProps()
        {
            Vector3 up = Vector3.up, fwd = transform.forward;
            // Falls back to a point in front of the right shoulder when the model has no hand
            // bone; the name says chest but it is the hand position when one exists.
            Vector3 chest = _hand ? _hand.position : transform.position + up * 1.2f + fwd * 0.35f + transform.right * 0.18f;
            Vector3 head = _headBone ? _headBone.position + up * 0.07f : transform.position + up * 1.55f;
            if (_phone)
            {
                // The phone is hidden while dancing or lying on the ground.
                bool show = _mode != Mode.Ples && _mode != Mode.Pao;
                _phone.gameObject.SetActive(show);
                if (show)
                {
                    bool filming = _mode == Mode.SnimaIgraca || _mode == Mode.SnimaOpasnost;
                    if (kind == Kind.Jutjuber && !filming)
                    {
                        // Selfie snima NJEGA: štap ispružen gore-naprijed, telefon na vrhu
                        // štapa okrenut ka licu.
                        Vector3 dir = (fwd * 0.75f + up * 0.62f).normalized;
                        // The direction (0.75 forward, 0.62 up) puts the phone about 40° above
                        // horizontal; 0.58 m along it is just past the 0.55 m stick tip.
                        _stick.position = chest; _stick.rotation = Quaternion.LookRotation(dir);
                        _phone.position = chest + dir * 0.58f;
                        _phone.rotation = Quaternion.LookRotation(head - _phone.position);
                    }
                    else if (filming) { _phone.position = chest + fwd * 0.07f + up * 0.03f; _phone.rotation = Quaternion.LookRotation(_phone.position - _filmTarget); }
                    else { _phone.position = chest + fwd * 0.05f; _phone.rotation = Quaternion.LookRotation(head - _phone.position) * Quaternion.Euler(-20, 0, 0); }
                    // The stick is only shown for vloggers while they are not filming the player
                    // or danger.
                    if (_stick) _stick.gameObject.SetActive(kind == Kind.Jutjuber && !filming);
                }
                else if (_stick) _stick.gameObject.SetActive(false);
            }
            if (_bag)
            {
                _bag.gameObject.SetActive(_mode != Mode.Pao);
                // Hangs 0.02 m above the left hand, or beside the left hip when no hand bone was
                // found.
                _bag.position = (_lhand ? _lhand.position : transform.position + up * 0.85f - transform.right * 0.3f) + up * 0.02f;
                _bag.rotation = Quaternion.Euler(0, transform.eulerAngles.y + 90f, 0);
            }
        }

        public void Say(string text, float time = 3.5f, bool hud = false)
        {
            // A new line overwrites whatever the bubble showed and restarts its timer.
            if (_bubble) { _bubble.text = text; _bubbleT = time; }
            // The HUD copy is independent of the bubble and is shown even if this pedestrian has
            // no bubble.
            if (hud) GameState.Say(Who + ": " + text);
        }

        /// <summary>
        /// Kratak uzvik iznad glave; ako je igrač blizu, povremeno i u HUD-u.
        /// </summary>
        static float _sayT;
        /// <summary>
        /// `_sayT` is static, so at most one HUD shout per 7 s goes out for the whole crowd, and
        /// only from pedestrians within 16 m of the player.
        /// </summary>
        void Shout(string text)
        {
            // Shout never overwrites running speech, whereas Say does.
            if (_bubbleT > 0) return; // ne prekida govor koji još traje
            Say(text, 2.5f);
            if (player && Time.time > _sayT && Vector3.Distance(player.transform.position, transform.position) < 16f)
            {
                _sayT = Time.time + 7f;
                GameState.Say(Who + ": " + text);
            }
        }

        void Update()
        {
            // Order each frame: timers, LOD, fallen state, car checks, danger, end of dodge,
            // noticing the player, then the mode switch; every early return still goes through
            // Finish so the blends keep moving.
            if (agent == null) return;
            float dt = Time.deltaTime;
            // Paused frames (dt of zero) skip the whole update.
            if (dt <= 0f) return;
            // The player is looked up lazily because it may not exist when this pedestrian starts.
            if (player == null) player = GameController.I ? GameController.I.player : null;
            _noticeCd -= dt;
            if (_bubbleT > 0f) { _bubbleT -= dt; if (_bubbleT <= 0f && _bubble) _bubble.text = ""; }
            // LOD: daleki prolaznici se ne crtaju i ne animiraju.
            _lodT -= dt;
            if (_lodT <= 0f && _rends != null)
            {
                // Rechecked every 0.5–0.7 s with a random offset so pedestrians do not all toggle
                // on the same frame.
                _lodT = 0.5f + Random.value * 0.2f;
                Camera cam = Camera.main;
                // Squared distances are compared, for example 75 × 75 = 5625 on desktop; with no
                // main camera the distance counts as 0 and the pedestrian stays visible.
                bool v = (cam ? (cam.transform.position - transform.position).sqrMagnitude : 0f)
                         < (Settings.IsMobile ? 45f : 75f) * (Settings.IsMobile ? 45f : 75f);
                if (v != _visible) { _visible = v; foreach (var r in _rends) if (r) r.enabled = v; }
                // Freezing the animator also makes Finish skip Animate for hidden pedestrians.
                anim.frozen = !v;
            }
            // Without a player the position 9999 units away keeps `dist` far above every range
            // check.
            Vector3 playerPos = player ? player.transform.position : Vector3.one * 9999f;
            float dist = Vector3.Distance(playerPos, transform.position);
            float filmGoal = 0f, danceGoal = 0f;

            // Oboren: leži neko vrijeme, pa ustane i nastavi.
            if (_mode == Mode.Pao)
            {
                _timer -= dt;
                // After four seconds on the ground (set in the car branch) the pedestrian stands
                // up and pauses for one second.
                if (_timer <= 0f)
                {
                    anim.SetDead(false);
                    _mode = Mode.Cekanje; _wait = 1f;
                    Say("Uh… sve me boli.", 2.5f);
                }
                Finish(dt, 0f, 0f);
                return;
            }

            // Brz auto preblizu obori pješaka; auto koji juri pravo na njega — pješak se skloni u stranu.
            if (player && player.driving)
            {
                var w = player.driving;
                // Flattened so that height difference does not affect the hit or dodge distance.
                Vector3 dir = transform.position - w.transform.position; dir.y = 0;
                float carSpeed = Mathf.Abs(w.Speed);
                // Knocked down when the car moves faster than 5 speed units and its origin is
                // under 2.1 m away horizontally; above 12 the report text changes.
                if (carSpeed > 5f && dir.magnitude < 2.1f)
                {
                    _mode = Mode.Pao; _timer = 4f;
                    anim.SetDead(true);
                    Stop();
                    Law.Report(carSpeed > 12f ? "Udario si pješaka velikom brzinom" : "Udario si pješaka", 45f, transform.position);
                    // Odgurne ga od auta.
                    if (agent.isOnNavMesh) agent.Warp(transform.position + dir.normalized * 1.2f);
                    Shout("Ej! Pazi kako voziš!!");
                    if (_tripod) _tripod.gameObject.SetActive(false);
                    Finish(dt, 0, 0);
                    return;
                }
                // Sign(Speed) flips the heading when reversing; a dot above 0.55 means the
                // pedestrian lies within about 57° of the car's travel direction and within 10 m.
                bool headOn = carSpeed > 3f && dir.magnitude < 10f && Vector3.Dot(w.transform.forward * Mathf.Sign(w.Speed), dir.normalized) > 0.55f;
                if (headOn)
                {
                    // The car's right-hand axis, flipped when needed so the sidestep goes toward
                    // the side the pedestrian is already on.
                    Vector3 to = Vector3.Cross(Vector3.up, w.transform.forward).normalized;
                    if (Vector3.Dot(to, dir) < 0) to = -to;
                    // Dodges 4 m sideways to a NavMesh point found within 3 m; if none is found,
                    // it still enters flee mode for 1.5 s without a new destination.
                    if (NavMesh.SamplePosition(transform.position + to * 4f, out NavMeshHit hit, 3f, -1)) MoveTo(hit.position, 4.5f);
                    _mode = Mode.Bijeg;
                    _timer = 1.5f;
                    if (_tripod) _tripod.gameObject.SetActive(false);
                    Shout(Fear[Random.Range(0, Fear.Length)]);
                    Finish(dt, 0, 0);
                    return;
                }
            }

            bool danger = false;
            Vector3 from = Vector3.zero;
            // Prasak u blizini ili neprijatelj u napadu/potjeri.
            if (Time.time - _bangTime < 6f && Vector3.Distance(_bangPos, transform.position) < 25f)
            { danger = true; from = _bangPos; }
            if (!danger) foreach (var e in Enemy.All)
            {
                if (e && !e.IsDead && (e.state == Enemy.State.Napad || e.state == Enemy.State.Potjera)
                    && Vector3.Distance(e.transform.position, transform.position) < 14f)
                { danger = true; from = e.transform.position; break; }
            }

            if (danger)
            {
                if (_tripod) _tripod.gameObject.SetActive(false);
                float de = Vector3.Distance(from, transform.position);
                // Influenceri izdaleka snimaju opasnost (viral!).
                if (kind != Kind.Prolaznik && de > 7f)
                {
                    _mode = Mode.SnimaOpasnost;
                    Stop();
                    FaceTowards(from, 8f);
                    _filmTarget = from + Vector3.up;
                    filmGoal = 1f;
                    // A 1% chance per frame, so roughly one line every couple of seconds at 60
                    // fps.
                    if (Random.value < 0.01f) Shout(InfluencerFilm[Random.Range(0, InfluencerFilm.Length)]);
                }
                else
                {
                    // `_timer` is zeroed so that when the danger ends the flight stops on the next
                    // frame; only the car dodge keeps a countdown.
                    _mode = Mode.Bijeg; _timer = 0f;
                    Vector3 away = transform.position - from; away.y = 0;
                    // When the source is at the pedestrian's own position, it runs forward instead
                    // of normalising a near-zero vector.
                    if (away.sqrMagnitude < 0.01f) away = transform.forward;
                    // The escape point is 9 m away and accepted within 5 m of the NavMesh; the
                    // speed argument is faster than walking.
                    if (NavMesh.SamplePosition(transform.position + away.normalized * 9f, out NavMeshHit hit, 5f, -1)) MoveTo(hit.position, 4.3f);
                    if (Random.value < 0.01f) Shout(Fear[Random.Range(0, Fear.Length)]);
                }
                Finish(dt, filmGoal, 0);
                return;
            }

            // Still dodging a car: keep running until the 1.5 s timer ends.
            if (_mode == Mode.Bijeg && (_timer -= dt) > 0f) { Finish(dt, 0, 0); return; }   // sklanja se od auta
            // Once the danger or dodge is over, the pedestrian pauses for 1–3 s before wandering
            // again.
            if (_mode == Mode.Bijeg || _mode == Mode.SnimaOpasnost) { _mode = Mode.Cekanje; _wait = Random.Range(1f, 3f); }

            // Influenceri izvlače telefon čim ugledaju igrača.
            if (player && kind != Kind.Prolaznik &&
                !Powers.Invisible && !player.driving && dist < 9f && _noticeCd <= 0f &&
                _mode != Mode.Ples && _mode != Mode.Razgovor)
            {
                _noticeCd = 45f;
                _mode = Mode.SnimaIgraca;
                _timer = 5f;
                Shout(kind == Kind.Jutjuber ? "Jao, pa to je ANONS! Snimam!" :
                               "OMG, ANONS! Ovo ide na moj profil!");
            }

            switch (_mode)
            {
                // Talking shares the filming behaviour: stop, turn to the player and aim the
                // phone.
                case Mode.SnimaIgraca:
                case Mode.Razgovor:
                    // Zaustavi se i okreće telefon ka igraču.
                    Stop();
                    if (player)
                    {
                        // The target is `player.transform.position` plus 1.4 m when the player has
                        // a model and `playerPos` plus 1 m otherwise; both start from the same
                        // position.
                        FaceTowards(playerPos, 6f);
                        // Cilja u lice igrača kad ima model.
                        _filmTarget = (player.Anim && player.Anim.model)
                            ? player.transform.position + Vector3.up * 1.4f
                            : playerPos + Vector3.up;
                    }
                    // Filming and influencers raise the phone fully; a talking phone user holds it
                    // halfway (0.45), and other passersby lower it.
                    filmGoal = (_mode == Mode.SnimaIgraca || kind != Kind.Prolaznik) ? 1f : (phoneUser ? 0.45f : 0f);
                    _timer -= dt;
                    // When filming or talking ends, a one-second pause follows.
                    if (_timer <= 0) { _mode = Mode.Cekanje; _wait = 1f; }
                    break;
                case Mode.Ples:
                    Stop();
                    // Turns toward the tripod while dancing.
                    FaceTowards(_tripodPos, 6f);
                    danceGoal = 1f;
                    _timer -= dt;
                    if (_timer <= 0)
                    {
                        _mode = Mode.Cekanje; _wait = 1.5f;
                        if (_tripod) _tripod.gameObject.SetActive(false);
                        Say("Hvala što gledate! ♥", 2.5f);
                    }
                    break;
                case Mode.Hodanje:
                    filmGoal = kind == Kind.Jutjuber ? 1f : (phoneUser ? 0.45f : 0f);
                    // Arrival is when no path is being computed and either there is no path or
                    // under 0.6 m remains.
                    if (!agent.pathPending && (!agent.hasPath || agent.remainingDistance < 0.6f))
                    {
                        _mode = Mode.Cekanje; _wait = Random.Range(1f, 5f);
                        if (kind == Kind.Tiktoker && Random.value < 0.5f) StartDance(9f);
                        else if (kind == Kind.Jutjuber && Random.value < 0.4f) Say(VlogLine());
                    }
                    break;
                default:
                    // Default covers the idle pause: vloggers keep the phone raised and phone
                    // users hold it at 0.45.
                    filmGoal = kind == Kind.Jutjuber ? 1f : (phoneUser ? 0.45f : 0f);
                    Stop();
                    _wait -= dt;
                    if (_wait <= 0f)
                    {
                        // vip se drži blizu kuće
                        float r = vip ? 8f : 22f;
                        // samo tačke približno na visini kuće
                        if (NavMesh.SamplePosition(home + new Vector3(Random.Range(-r, r), 0f, Random.Range(-r, r)),
                            out NavMeshHit hit, 3f, -1) && hit.position.y < home.y + 0.8f && hit.position.y > home.y - 6f)
                        { MoveTo(hit.position, vip ? 0.95f : Random.Range(1.05f, 1.45f)); _mode = Mode.Hodanje; }
                        else _wait = 0.5f;
                    }
                    break;
            }
            Finish(dt, filmGoal, danceGoal);
        }

        void Finish(float dt, float filmGoal, float danceGoal)
        {
            // At 3 units per second a full change from 0 to 1 takes about 0.33 s; the dance weight
            // needs 0.4 s at 2.5.
            _film = Mathf.MoveTowards(_film, filmGoal, dt * 3f);
            _dance = Mathf.MoveTowards(_dance, danceGoal, dt * 2.5f);
            // The weights are pushed even when frozen, so the pose is current when the pedestrian
            // becomes visible again.
            if (anim.proc != null) { anim.proc.film = _film; anim.proc.dance = _dance; }
            if (!anim.frozen) Animate();
        }

        /// <summary>Šta jutjuber priča dok snima vlog.</summary>
        static readonly string[] VlogStuff = { "Ćao ekipa, danas istražujemo grad!", "Ne zaboravite se pretplatiti!", "Pogledajte ovaj pogled!" };
        /// <summary>
        /// Picks one of the vlog lines at random.
        /// </summary>
        static string VlogLine() => VlogStuff[Random.Range(0, VlogStuff.Length)];

        /// <summary>Kratko stoji na mjestu.</summary>
        public void Hold(float t) { _mode = Mode.Cekanje; _wait = t; Stop(); }

        /// <summary>TikToker postavi stativ i zapleše svoj trend.</summary>
        public void StartDance(float time)
        {
            // Only dancers build a tripod, so for any other kind this call does nothing.
            if (!_tripod) return;
            _tripodPos = transform.position + transform.forward * 1.8f;
            // The tripod goes 1.8 m ahead, snapped to the NavMesh if a point is within 1 m,
            // otherwise left at the raw spot.
            if (NavMesh.SamplePosition(_tripodPos, out NavMeshHit hit, 1f, -1)) _tripodPos = hit.position;
            _tripod.position = _tripodPos;
            // Yaw only, facing the dancer, so the tripod's phone and light point back at them.
            _tripod.rotation = Quaternion.LookRotation(new Vector3(transform.position.x - _tripodPos.x, 0f, transform.position.z - _tripodPos.z));
            _tripod.gameObject.SetActive(true);
            _mode = Mode.Ples;
            _timer = time;
            Say(new[] { "Novi trend! 3, 2, 1…", "Ovaj ples je sad hit!", "Snimam, ne gledaj u kameru!" }[Random.Range(0, 3)]);
        }

        public string Prompt
        {
            get
            {
                // The vip prompt takes precedence over kind, since the star is also a vlogger.
                if (vip) return "Traži selfie od " + handle;
                switch (kind)
                {
                    case Kind.Jutjuber: return "Snimi vlog s " + handle;
                    case Kind.Tiktoker: return "Zapleši trend s " + handle;
                }
                return male ? "Pozdravi prolaznika" : "Pozdravi prolaznicu";
            }
        }

        public void Talk(PlayerController p)
        {
            // A fallen pedestrian ignores conversation.
            if (_mode == Mode.Pao) return;
            // Puts the pedestrian into the talking branch of Update for 4 s, unless a car or
            // danger overrides it.
            _mode = Mode.Razgovor; _timer = 4f;
            if (vip)
            {
                // nagrada samo za prvi selfie
                if (!GameState.Flag("selfie_zvijezda"))
                {
                    GameState.SetFlag("selfie_zvijezda");
                    Say("Kako si prošao obezbjeđenje?! Ajde, jedan selfie!", 4f, true);
                    GameState.AddXp(50, "selfie sa zvijezdom");
                }
                else Say("Opet ti? Selfie ti je već na mom profilu!", 3.5f, true);
                return;
            }
            switch (kind)
            {
                case Kind.Jutjuber:
                    // Flags are keyed by handle, so each vlogger gives XP once; handles repeat
                    // only when Create wraps around the handle lists.
                    if (!GameState.Flag("vlog_" + handle))
                    {
                        GameState.SetFlag("vlog_" + handle);
                        Say("Ekipa, ANONS je u mom vlogu! Lajk i pretplata!", 4f, true);
                        GameState.AddXp(20, "gostovao si u vlogu");
                    }
                    else Say("Video s tobom već ima 10 hiljada pregleda! Hvala!", 3.5f, true);
                    break;
                case Kind.Tiktoker:
                    // XP is given once per dancer, but the dance itself repeats on every talk.
                    if (!GameState.Flag("ples_" + handle)) { GameState.SetFlag("ples_" + handle); GameState.AddXp(20, "plesni trend"); }
                    StartDance(6f);
                    Say("Hajmo trend, ANONS! 3, 2, 1…", 3f, true);
                    // The player's dance runs in parallel for the same 6 s as the dancer's.
                    StartCoroutine(PlayerDance(p, 6f));
                    break;
                default:
                    // A fresh copy each call so the optional line is never added to the static
                    // array.
                    var lines = new List<string>(Lines);
                    if (Horns.Enabled) lines.Add("Hej, kakvi su to rogovi? Baš ti stoje!");
                    Say(lines[Random.Range(0, lines.Count)], 4f, true);
                    break;
            }
        }

        /// <summary>Igrač pleše zajedno sa TikTokerom dok stoji na mjestu i trend traje.</summary>
        IEnumerator PlayerDance(PlayerController p, float time)
        {
            // Gives up at once when the player has no procedural animator.
            var proc = p && p.Anim ? p.Anim.proc : null;
            if (proc == null) yield break;
            float t = 0;
            // Ends early if the player moves faster than 0.5 horizontally, starts driving or is
            // destroyed.
            while (t < time && p && new Vector3(p.velocity.x, 0f, p.velocity.z).magnitude < 0.5f && !p.driving)
            {
                t += Time.deltaTime;
                // Ramps in and out over 0.4 s: for time 6, t = 0.2 gives 0.5, t = 3 gives 1 and t
                // = 5.8 gives 0.5.
                proc.dance = Mathf.Clamp01(Mathf.Min(t * 2.5f, (time - t) * 2.5f));
                yield return null;
            }
            // The weight is reset to 0 on every loop exit, including an early one.
            proc.dance = 0f;
        }

        // ----- Spawn -----
        static Vector3 _bangPos;
        /// <summary>
        /// A single counter is used for both handle lists; PopulateWorld resets it to 0 before
        /// spawning.
        /// </summary>
        static int _handleN;

        /// <summary>
        /// Jednom u gradu: zvijezda i troje obezbjeđenja oko nje.
        /// </summary>
        static void SpawnStar(Transform root)
        {
            // The star is placed only if the NavMesh has a point within 12 m of this fixed spot;
            // otherwise no star or guards are created.
            if (!NavMesh.SamplePosition(new Vector3(8f, 0f, -100f), out NavMeshHit st, 12f, -1)) return;
            var go = new GameObject("Zvijezda");
            go.transform.SetParent(root, false);
            go.transform.position = st.position;
            var star = go.AddComponent<Pedestrian>();
            // As a vip vlogger the star gets a phone and selfie stick, stays near home and never
            // runs after the player.
            star.kind = Kind.Jutjuber; star.vip = true; star.handle = "@KraljStrima";
            star.home = st.position; star.male = true;
            star.cloth = new Color(1f, 0.82f, 0.35f); // zlatna
            star.hair = new Color(1f, 0.92f, 0.65f);

            // Two guards in front to the sides and one behind; the same offsets are passed to each
            // Bodyguard.
            Vector3[] pos = { new Vector3(-1.3f, 0, 0.6f), new Vector3(1.3f, 0, 0.6f), new Vector3(0, 0, -1.6f) };
            for (int i = 0; i < 3; i++)
            {
                var o = new GameObject("Obezbjedjenje_" + i);
                o.transform.SetParent(root, false);
                o.transform.position = st.position + pos[i];
                var b = o.AddComponent<Bodyguard>();
                b.star = star; b.offset = pos[i]; b.index = i;
            }
        }

        public static Pedestrian Create(Transform parent, Vector3 pos, Kind kind)
        {
            var go = new GameObject("Prolaznik_" + kind);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            var p = go.AddComponent<Pedestrian>();
            p.kind = kind; p.home = pos;
            // Dancers are male 35% of the time and other kinds 50%.
            p.male = kind == Kind.Tiktoker ? Random.value < 0.35f : Random.value < 0.5f;
            p.cloth = Palette[Random.Range(0, Palette.Length)];
            // Half of the dancers get pink hair; everyone else draws from the hair list.
            p.hair = kind == Kind.Tiktoker && Random.value < 0.5f
                ? new Color(1f, 0.55f, 0.85f) : Hairs[Random.Range(0, Hairs.Length)];
            p.phoneUser = kind == Kind.Prolaznik && Random.value < 0.35f;
            // Only plain passersby get props, and a phone user never also carries a bag: overall
            // 35% phone and 26% bag (0.65 × 0.4).
            p.bagCarrier = kind == Kind.Prolaznik && !p.phoneUser && Random.value < 0.4f;
            // Handles cycle through the list by the shared counter; with 3 vloggers then 3
            // dancers, the vloggers take slots 0–2 and the dancers slots 3–5 of their list.
            if (kind == Kind.Jutjuber) p.handle = YtHandles[_handleN++ % YtHandles.Length];
            if (kind == Kind.Tiktoker) p.handle = TtHandles[_handleN++ % TtHandles.Length];
            return p;
        }

        public static void PopulateWorld(Transform parent)
        {
            var root = new GameObject("Prolaznici").transform;
            root.SetParent(parent, false);
            // Na mobilnom: manje prolaznika.
            bool m = Settings.IsMobile;
            // Desktop wants 12 + 3 + 3 = 18 spots, mobile 6 + 2 + 2 = 10.
            int n = m ? 6 : 12, yt = m ? 2 : 3, tt = m ? 2 : 3;
            _handleN = 0;
            var spots = new List<Vector3>();
            // At most 40 attempts, so fewer spots than wanted are possible.
            for (int a = 0; a < 40 && spots.Count < n + yt + tt; a++)
            {
                // Svaki peti pokušaj je u centru, ostali na glavnom trotoaru.
                Vector3 c = a % 5 == 4
                    ? new Vector3(Random.Range(-18f, 18f), 0f, Random.Range(-14f, 14f))
                    : new Vector3(Random.Range(-55f, 55f), 0f, Random.Range(-165f, -60f));
                // Spots higher than 0.8 m are rejected, keeping pedestrians near ground level.
                if (NavMesh.SamplePosition(c, out NavMeshHit hit, 4f, -1) && hit.position.y < 0.8f)
                    spots.Add(hit.position);
            }
            SpawnStar(root);
            int i = 0;
            foreach (var sp in spots)
            {
                // Kinds are assigned by spot index: passersby first, then vloggers, then dancers,
                // so a shortage of spots drops dancers first.
                var kind = i < n ? Kind.Prolaznik : (i < n + yt ? Kind.Jutjuber : Kind.Tiktoker);
                Create(root, sp, kind);
                i++;
            }
        }
    }
}
