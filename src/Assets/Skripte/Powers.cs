using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>
    /// Moći Amara Uljanića. Dvije energije u igri: ENERGIJA (za bojne moći) i BATERIJA LAMPE.
    /// 1 HAKER · 2 BRZINA · 3 UM (usporenje i taktička poruka) · Q VATRENA KUGLA ·
    /// R VATRENI KRUG · 4 NEVIDLJIVOST · F LAMPA (trajna).
    /// </summary>
    public class Powers : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this component; the
        /// static properties fall back to defaults when it is null.
        /// </summary>
        public static Powers I;

        /// <summary>
        /// One row per power: the id used by Cost and Spend, a key label, a display name, the
        /// energy cost and the cooldown in seconds. The lookups use First, so an id missing here
        /// throws; the lamp costs no energy but its 0.25 s cooldown limits how fast it can be
        /// toggled.
        /// </summary>
        public static readonly (string id, string key, string name, float cost, float cd)[] Defs =
        {
            ("haker", "1", "HAKER", 30f, 6f),
            ("brzina", "2", "BRZINA", 35f, 12f),
            ("um", "3", "UM", 40f, 15f),
            ("vatra", "Q", "VATRA", 18f, 0.7f),
            ("krug", "R", "VATRENI KRUG", 45f, 8f),
            ("nevidljivost", "4", "NEVIDLJIVOST", 40f, 14f),
            ("lampa", "F", "LAMPA", 0f, 0.25f),
        };

        public PlayerController p;
        /// <summary>
        /// Energy regenerates up to maxEnergy at Regen per scaled second, for example from 40 to 49
        /// after one second at time scale 1.
        /// </summary>
        public float energy = 100, maxEnergy = 100;
        public const float Regen = 9f; // po sekundi
        /// <summary>
        /// Remaining cooldown per id, counted down in unscaled time so UM slow motion does not
        /// stretch cooldowns; entries keep going negative after expiry, and Cooldown clamps them to
        /// 0.
        /// </summary>
        public readonly Dictionary<string, float> cooldown = new Dictionary<string, float>();

        public bool speedActive, focusActive, invisActive, lampOn;
        public float lampBattery = 100f;
        public const float InvisDuration = 8f;

        /// <summary>
        /// Remaining time for invisibility, speed and focus, plus the shield cooldown; only the
        /// focus timer counts in unscaled time.
        /// </summary>
        float _invisT, _speedT, _focusT, _shieldCd;
        /// <summary>
        /// Set by the air jump and cleared on landing, so BRZINA gives one extra jump per time in
        /// the air.
        /// </summary>
        bool _airJumpUsed;

        // stanja koja se vraćaju pri kraju moći
        readonly Dictionary<Renderer, Material[]> _origMats = new Dictionary<Renderer, Material[]>();
        /// <summary>
        /// Added to the player on the first BRZINA and afterwards only switched through emitting.
        /// </summary>
        TrailRenderer _trail;
        Light _lamp;
        /// <summary>
        /// Static, so one ghost material is built once and reused by every activation.
        /// </summary>
        static Material _ghostMat;

        // ---------------- prezentacija za druge sustave ----------------
        public static bool Invisible => I != null && I.invisActive;

        /// <summary>Faktor kojim se poništava usporenje svijeta dok je moć UM aktivna.</summary>
        public static float PlayerTimeFactor => I != null && I.focusActive
            ? 1f / Mathf.Max(0.05f, Time.timeScale) : 1f;

        /// <summary>Svjetiljka je ONO što stražarima odaje Amara u tami.</summary>
        public static bool LampOn => I != null && I.lampOn;
        /// <summary>
        /// Other code reads these two multipliers: while BRZINA is active, movement is 1.8 times
        /// faster and attack cooldowns are halved.
        /// </summary>
        public float SpeedMultiplier => speedActive ? 1.8f : 1f;
        public float AttackCooldownMultiplier => speedActive ? 0.5f : 1f;

        // tekst taktičke analize dok je UM aktivan
        public string tacticalHint = "";

        /// <summary>
        /// The most recently awakened instance becomes I.
        /// </summary>
        void Awake() => I = this;

        /// <summary>
        /// If the component is destroyed during UM, time scale is set back to 1 here, because
        /// EndFocus will not run any more.
        /// </summary>
        void OnDestroy()
        {
            if (I == this) I = null;
            if (focusActive) Time.timeScale = 1f;
        }

        // --------------------------------------------------------------
        public float Cooldown(string id) => cooldown.TryGetValue(id, out var t) ? Mathf.Max(0, t) : 0f;

        /// <summary>
        /// Linear search through Defs by id.
        /// </summary>
        public float Cost(string id) => Defs.First(d => d.id == id).cost;

        /// <summary>
        /// A power is ready only when its cooldown has run out, energy covers its cost and the
        /// player is alive.
        /// </summary>
        public bool Ready(string id) => Cooldown(id) <= 0f && energy >= Cost(id) && !p.dead;

        /// <summary>
        /// The single gate for every power in Defs. On success it deducts the cost and sets the
        /// full cooldown. A refusal for lack of energy shows a message, while a refusal for
        /// cooldown or death stays silent.
        /// </summary>
        bool Spend(string id)
        {
            if (!Ready(id))
            {
                if (energy < Cost(id)) GameState.Say("Nema dovoljno energije.");
                return false;
            }
            energy -= Cost(id);
            cooldown[id] = Defs.First(d => d.id == id).cd;
            return true;
        }

        void Update()
        {
            if (p == null) return;
            // Unscaled delta drives cooldowns and the focus timer, so both run in real seconds
            // even at time scale 0.25.
            float dt = Time.unscaledDeltaTime;
            // The keys are copied first because writing to a dictionary entry while enumerating
            // its Keys invalidates the enumerator.
            foreach (var key in new List<string>(cooldown.Keys)) cooldown[key] -= dt;
            // Regen uses scaled time, so during UM (scale 0.25) energy grows only 2.25 per real
            // second.
            energy = Mathf.Min(maxEnergy, energy + Regen * Time.deltaTime);
            _shieldCd -= Time.deltaTime;

            // Each timer is decremented inside its condition, so it only runs while its power is
            // active.
            if (speedActive && (_speedT -= Time.deltaTime) <= 0) EndSpeed();
            if (focusActive && (_focusT -= dt) <= 0) EndFocus();
            if (invisActive && (_invisT -= Time.deltaTime) <= 0) EndInvisible("Nevidljivost je istekla.");

            // Timers and the lamp are updated before the input guard, so they keep running while
            // controls are locked, a menu is open or the player is dead.
            UpdateLamp();

            if (p.cc.isGrounded) _airJumpUsed = false;

            if (p.controlsLocked || p.menuOpen || p.dead) return;

            if (Controls.Pressed("moc_haker")) Hack();
            if (Controls.Pressed("moc_brzina")) Speed();
            if (Controls.Pressed("moc_um")) Focus();
            if (Controls.Pressed("moc_vatra")) CastFireball();
            if (Controls.Pressed("moc_krug")) FireRing();
            if (Controls.Pressed("moc_nevidljivost")) Invisibility();
            if (Controls.Pressed("moc_lampa")) ToggleLamp();

            // dupli skok u zraku uz BRZINU
            if (speedActive && !p.cc.isGrounded && !_airJumpUsed && Controls.Pressed("skok"))
            {
                _airJumpUsed = true;
                // The square root of 39.6 is about 6.29 units per second upward. It replaces the
                // current vertical velocity, so an air jump made while falling still launches
                // upward.
                p.velocity.y = Mathf.Sqrt(39.6f);
            }

            // Markers are rebuilt every frame during UM so the labels follow enemies and show
            // current hp and state.
            if (focusActive) UpdateMarkers();
        }

        // ================= HAKER =================
        public void Hack()
        {
            // Four candidates are collected: the nearest living enemy within 16, the nearest
            // closed hackable door within 12, a generator within 14 and an unflagged antenna
            // within 16. When several exist, the antenna wins, then the enemy, then the generator,
            // then the door.
            var enemyT = Enemy.All.Where(e => e && !e.IsDead &&
                Vector3.Distance(e.transform.position, p.transform.position) < 16f)
                .OrderBy(e => Vector3.Distance(e.transform.position, p.transform.position)).FirstOrDefault();
            var doorT = Interactable.All.OfType<Door>().Where(d => !d.open && d.hackable &&
                Vector3.Distance(d.transform.position, p.transform.position) < 12f)
                .OrderBy(d => Vector3.Distance(d.transform.position, p.transform.position)).FirstOrDefault();
            var gen = Interactable.All.OfType<Usable>().FirstOrDefault(u => u.uid == "generator" &&
                Vector3.Distance(u.transform.position, p.transform.position) < 14f);
            // Antenna distance is measured on the XZ plane, so the height of the mast does not
            // count.
            var ant = Interactable.All.OfType<Usable>().FirstOrDefault(u => u.uid.StartsWith("antena")
                && !GameState.Flag(u.uid)
                && Vector2.Distance(new Vector2(u.transform.position.x, u.transform.position.z),
                                    new Vector2(p.transform.position.x, p.transform.position.z)) < 16f);

            // Checked before Spend, so a press with nothing in range costs neither energy nor
            // cooldown.
            if (enemyT == null && doorT == null && gen == null && ant == null)
            {
                GameState.Say("HAKER: nema uređaja u dometu.");
                return;
            }
            if (!Spend("haker")) return;

            Vector3 beamTarget;
            if (ant != null)
            {
                beamTarget = ant.transform.position + Vector3.up * 6f;
                GameState.SetFlag(ant.uid); // »antena_N« i svaka iduća — redni broj je dio uid-a
                // Counts only these three fixed ids; with antena_1 and antena_3 flagged the
                // message reads 2/3.
                int n = new[] { "antena_1", "antena_2", "antena_3" }.Count(GameState.Flag);
                GameState.Say($"HAKER: antena preuzeta ({n}/3).");
                GameState.AddXp(25, "hakovana antena");
            }
            else if (enemyT != null)
            {
                enemyT.Stun(4f);
                beamTarget = enemyT.transform.position + Vector3.up * 1.6f;
                GameState.Say("HAKER: stražarev komunikator i lampa su ometeni (4 s).");
            }
            else if (gen != null)
            {
                beamTarget = gen.transform.position;
                gen.Interact(p);
                GameState.Say("HAKER: generator pokrenut na daljinu.");
            }
            else
            {
                beamTarget = doorT.transform.position + Vector3.up * 1f;
                // Besides opening the door, an unlock flag keyed by the door's uid is recorded in
                // the global flags.
                GameState.Flags.Add("otkljucano_" + doorT.uid);
                doorT.SetOpen(true);
                GameState.Say("HAKER: elektronska brava je probijena.");
                GameState.AddXp(15, "hakovanje");
            }

            // The beam and sound play for whichever target was chosen.
            StartCoroutine(HackBeam(beamTarget));
            Audio.I.Play3D("uzbuna", p.transform.position, 0.4f, 2.2f);
        }

        /// <summary>
        /// Draws a 12-point jittering line from the player's chest to the target for 0.8 real
        /// seconds. The start point is recomputed every frame so the beam follows the player, and
        /// the object is destroyed at the end.
        /// </summary>
        IEnumerator HackBeam(Vector3 target)
        {
            var go = new GameObject("HakerZraka");
            var lr = go.AddComponent<LineRenderer>();
            lr.positionCount = 12;
            lr.widthMultiplier = 0.03f;
            lr.material = Resources.Load<Material>("Materijali/vatra_cestice");
            lr.startColor = new Color(0.2f, 1f, 0.9f); lr.endColor = new Color(0.2f, 0.6f, 1f);
            var light = go.AddComponent<Light>();
            light.type = LightType.Point; light.color = new Color(0.2f, 0.9f, 1f);
            light.range = 5f; light.intensity = 6f;
            float t = 0;
            while (t < 0.8f)
            {
                Vector3 from = p.transform.position + Vector3.up * 1.3f + p.transform.right * 0.3f;
                for (int i = 0; i < 12; i++)
                {
                    // f runs from 0 to 1 over the 12 points, so i = 11 lands exactly on the
                    // target; both end points are left without jitter.
                    float f = i / 11f;
                    Vector3 pos = Vector3.Lerp(from, target, f);
                    if (i > 0 && i < 11) pos += Random.insideUnitSphere * 0.15f; // drhtave munje
                    lr.SetPosition(i, pos);
                }
                light.transform.position = target;
                yield return null;
                // Unscaled time keeps the beam at 0.8 real seconds even while UM slows the world.
                t += Time.unscaledDeltaTime;
            }
            Destroy(go);
        }

        // ================= BRZINA =================
        public void Speed()
        {
            // Pressing again while active does nothing and costs nothing; the effect lasts 6
            // scaled seconds.
            if (speedActive) return;
            if (!Spend("brzina")) return;
            speedActive = true;
            _speedT = 6f;
            if (_trail == null)
            {
                _trail = p.gameObject.AddComponent<TrailRenderer>();
                _trail.time = 0.25f; _trail.widthMultiplier = 0.6f;
                _trail.material = Resources.Load<Material>("Materijali/vatra_cestice");
                _trail.startColor = new Color(1f, 0.2f, 0.1f, 0.6f);
                _trail.endColor = new Color(1f, 0.1f, 0.05f, 0f);
            }
            _trail.emitting = true;
            Audio.I.Play("zamah", 1f, 0.6f);
            GameState.Say("BRZINA: refleksi i brzina na maksimumu (6 s, dupli skok).");
        }

        void EndSpeed()
        {
            speedActive = false;
            if (_trail) _trail.emitting = false;
        }

        // ================= UM (usporen svijet + taktička poruka) =================
        readonly List<GameObject> _markers = new List<GameObject>();

        /// <summary>
        /// Slows the world to a quarter for 3.5 real seconds and shows a tactical hint.
        /// </summary>
        public void Focus()
        {
            if (focusActive) return;
            if (!Spend("um")) return;
            focusActive = true;
            _focusT = 3.5f;
            Time.timeScale = 0.25f;
            // fixedDeltaTime shrinks with the time scale (0.02 × 0.25 = 0.005), so physics still
            // steps 50 times per real second instead of 12.5.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            // The player's animator switches to unscaled time so it animates at normal speed;
            // other systems can use PlayerTimeFactor, which is 4 at scale 0.25, for the same
            // purpose.
            if (p.Anim.animator) p.Anim.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            tacticalHint = Analyze();
            GameState.Say("UM: " + tacticalHint);
            Audio.I.Play("misija", 0.5f, 0.6f);
            UpdateMarkers();
        }

        void EndFocus()
        {
            focusActive = false;
            // Time scale is restored only when no menu is open, so a menu's own scale is left
            // alone.
            if (Time.timeScale < 1f && !p.menuOpen) Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            if (p.Anim.animator) p.Anim.animator.updateMode = AnimatorUpdateMode.Normal;
            foreach (var m in _markers) if (m) Destroy(m);
            _markers.Clear();
            tacticalHint = "";
        }

        /// <summary>
        /// Returns the first hint whose rule matches, checked in order: no enemy within 30, health
        /// under 30 percent, nearest enemy weak enough to fall to one hit, enemy not facing the
        /// player and more than 4 away, enemy closer than 4 with energy for the ring, energy for
        /// two fireballs, and otherwise hack. For example, health 25 of 100 gives 0.25, so the
        /// health rule wins even over a nearly dead guard.
        /// </summary>
        public string Analyze()
        {
            var enemies = Enemy.All.Where(e => e && !e.IsDead &&
                Vector3.Distance(e.transform.position, p.transform.position) < 30f).ToList();
            if (enemies.Count == 0)
            {
                string next = GameState.ActiveObjectiveText();
                return next != "" ? $"Nema prijetnji u blizini. Sljedeći korak: {next}" : "Nema prijetnji u blizini.";
            }
            var near = enemies.OrderBy(e => Vector3.Distance(e.transform.position, p.transform.position)).First();
            float d = Vector3.Distance(near.transform.position, p.transform.position);
            Vector3 fromThem = (p.transform.position - near.transform.position).normalized;
            // Dot above 0.45 means the player lies within roughly 63 degrees of the enemy's
            // forward direction.
            bool facing = Vector3.Dot(near.transform.forward, fromThem) > 0.45f;

            if (GameState.Health / GameState.MaxHealth < 0.3f)
            {
                bool heal = GameState.Inventory.Keys.Any(k => ItemDB.Items[k].heal > 0);
                return heal ? "Zdravlje je kritično — povuci se iza zaklona i iskoristi lijek iz inventara (TAB)."
                            : "Zdravlje je kritično — BRZINA (2) i bježi, pa se odmori u hali.";
            }
            // An enemy counts as weak at hp up to 1.2 times the player's attack damage.
            if (near.hp <= GameState.AttackDamage * 1.2f)
                return $"Stražar ima još malo zdravlja ({near.hp:0}). Jedan udarac ili vatrena kugla (Q) ga obara.";
            if (!facing && d > 4f)
                return "Stražar te ne vidi. Čučni (CTRL) i obiđi ga s leđa — ili ga HAKUJ (1) i prođi neopaženo.";
            if (d < 4f && energy >= Cost("krug"))
                return "Previše je blizu — VATRENI KRUG (R) će ga odbaciti i zapaliti.";
            // With the VATRA cost of 18 this needs at least 36 energy.
            if (energy >= Cost("vatra") * 2)
                return $"Stražar je na {d:0} m. Dvije vatrene kugle (Q) i udarac ga obaraju; kreći se bočno dok gađaš.";
            return "Malo energije — HAKUJ (1) stražara da ga ometeš, pa udaraj dok je ometen.";
        }

        /// <summary>
        /// Destroys the previous markers and creates a new label and point light above each living
        /// enemy; because this runs every frame during UM, new objects are made every frame.
        /// </summary>
        void UpdateMarkers()
        {
            foreach (var m in _markers) if (m) Destroy(m);
            _markers.Clear();
            foreach (var e in Enemy.All)
            {
                if (!e || e.IsDead) continue;
                var go = new GameObject("oznaka");
                go.transform.position = e.transform.position + Vector3.up * 2.9f;
                var tm = go.AddComponent<TextMesh>();
                tm.text = $"▼ {e.hp:0} HP · {e.state}";
                tm.characterSize = 0.06f; tm.fontSize = 48; tm.anchor = TextAnchor.MiddleCenter;
                tm.color = new Color(0.4f, 0.9f, 1f);
                go.AddComponent<Billboard>();
                var l = go.AddComponent<Light>();
                l.type = LightType.Point; l.color = new Color(0.3f, 0.8f, 1f); l.range = 3f; l.intensity = 4f;
                _markers.Add(go);
            }
        }

        // ================= VATRENA KUGLA =================
        public void CastFireball()
        {
            // Aims where the camera looks: a 60-unit raycast from the camera that ignores
            // triggers. On a hit, the direction is recomputed from the hand-height spawn point to
            // the hit point, so the ball meets the crosshair target; otherwise camera forward is
            // used as is. Casting ends invisibility.
            if (!Spend("vatra")) return;
            if (invisActive) EndInvisible("Napad je otkrio Amara.");
            Vector3 dir = p.cam.transform.forward;
            Vector3 start = p.transform.position + Vector3.up * 1.35f + p.transform.forward * 0.6f;
            if (Physics.Raycast(p.cam.transform.position, dir, out var hit, 60f,
                Physics.AllLayers, QueryTriggerInteraction.Ignore))
                dir = (hit.point - start).normalized;
            // Amar se okreće prema smjeru paljbe
            Vector3 flat = dir; flat.y = 0;
            // The vertical part is removed, and near-zero vectors from aiming straight up or down
            // are skipped, since LookRotation needs a usable direction.
            if (flat.sqrMagnitude > 0.01f) p.transform.rotation = Quaternion.LookRotation(flat);
            p.Anim.DoAttack();
            // Damage is 40 plus 4 per level, for example 60 at level 5.
            Fireball.Spawn(start, dir, 40f + GameState.Level * 4f, gameObject);
            Audio.I.Play3D("zamah", start, 1f, 0.5f);
        }

        // ================= VATRENI KRUG =================
        public void FireRing()
        {
            if (!Spend("krug")) return;
            if (invisActive) EndInvisible("Napad je otkrio Amara.");
            // The blast is centred on the player with radius 4.5 and damage of 35 plus 3 per
            // level; Explode only affects entries of Enemy.All.
            Explode(p.transform.position + Vector3.up * 0.8f, 4.5f, 35f + GameState.Level * 3f, true);
            GameState.Say("VATRENI KRUG!");
        }

        // ================= NEVIDLJIVOST =================
        public void Invisibility()
        {
            // A second press ends invisibility early, and the spent energy is not refunded.
            if (invisActive) { EndInvisible("Nevidljivost isključena."); return; }
            if (!Spend("nevidljivost")) return;
            invisActive = true;
            _invisT = InvisDuration;
            // Enemies drop their current target once at activation; other systems then read
            // Invisible.
            foreach (var e in Enemy.All) if (e && !e.IsDead) e.LoseTarget();
            SetGhost(true);
            GameState.Say("NEVIDLJIVOST: stražari te ne vide 8 s. Napad će te otkriti.");
            Audio.I.Play3D("uzbuna", p.transform.position, 0.25f, 0.6f);
        }

        /// <summary>
        /// The early return makes repeated calls harmless; the message is optional.
        /// </summary>
        public void EndInvisible(string msg = null)
        {
            if (!invisActive) return;
            invisActive = false;
            SetGhost(false);
            if (!string.IsNullOrEmpty(msg)) GameState.Say(msg);
        }

        // Materijalni »ghosting«: zamjena svih materijala modela
        // prozirnim materijalom s emisijom.
        void SetGhost(bool on)
        {
            // No model means no visual change, although invisActive is still set by the caller.
            if (p.Anim == null || p.Anim.model == null) return;
            if (on)
            {
                if (_ghostMat == null)
                {
                    _ghostMat = new Material(Mats.Get("staklo"));
                    _ghostMat.SetColor("_BaseColor", new Color(0.45f, 0.75f, 1f, 0.16f));
                    _ghostMat.EnableKeyword("_EMISSION");
                    _ghostMat.SetColor("_EmissionColor", new Color(0.05f, 0.18f, 0.3f));
                }
                // Original shared materials are stored per renderer so that SetGhost(false) can
                // put them back.
                _origMats.Clear();
                var rs = p.Anim.model.GetComponentsInChildren<Renderer>(true);
                foreach (var r in rs)
                {
                    // Trail and particle renderers are skipped, so the BRZINA trail and particle
                    // effects keep their own materials.
                    if (r is TrailRenderer || r is ParticleSystemRenderer) continue;
                    _origMats[r] = r.sharedMaterials;
                    var ms = new Material[r.sharedMaterials.Length];
                    for (int i = 0; i < ms.Length; i++) ms[i] = _ghostMat;
                    r.sharedMaterials = ms;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            else
            {
                // Renderers destroyed in the meantime fail the Unity null check and are skipped;
                // shadow casting is set to On for the others.
                foreach (var kv in _origMats)
                    if (kv.Key)
                    {
                        kv.Key.sharedMaterials = kv.Value;
                        kv.Key.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    }
                _origMats.Clear();
            }
        }

        // ================= LAMPA (trajna) =================
        public void ToggleLamp()
        {
            // Switching on needs at least 5 battery, while switching off is always allowed. Spend
            // is then used only for the 0.25 s cooldown.
            if (!lampOn && lampBattery < 5f)
            {
                GameState.Say("Baterija lampe je prazna — sačekaj da se napuni.");
                return;
            }
            if (!Spend("lampa")) return;
            lampOn = !lampOn;
            // The light is created on first use and stays disabled until it is switched on here.
            EnsureLamp();
            _lamp.enabled = lampOn;
            Audio.I.Play3D("klik", p.transform.position + Vector3.up, 0.5f, 1f);
            GameState.Say(lampOn ? "Lampa upaljena. (Stražari te lakše uoče.)" : "Lampa ugašena.");
        }

        void EnsureLamp()
        {
            // Creation is skipped when the player has no camera.
            if (_lamp != null || p.cam == null) return;
            var go = new GameObject("Lampa");
            // Parented to the player, but UpdateLamp overwrites its position and rotation every
            // frame while it is on.
            go.transform.SetParent(p.transform, false);
            _lamp = go.AddComponent<Light>();
            _lamp.type = LightType.Spot;
            _lamp.spotAngle = 58f; _lamp.innerSpotAngle = 30f; _lamp.range = 38f;
            _lamp.intensity = 60f; _lamp.color = new Color(1f, 0.95f, 0.85f);
            // sjene spota su skupe; na mobilnom je svjetlo bez sjena
            _lamp.shadows = Settings.IsMobile ? LightShadows.None : LightShadows.Soft;
            _lamp.enabled = false;
        }

        /// <summary>
        /// While on, the battery drains 0.55 per second, so a full battery lasts about 182 s. While
        /// off, it recharges 1.5 per second up to 100: from empty it reaches the 5 needed to switch
        /// on after about 3.3 s and is full after about 67 s.
        /// </summary>
        void UpdateLamp()
        {
            if (lampOn)
            {
                lampBattery -= 0.55f * Time.deltaTime;
                if (_lamp != null)
                {
                    // Below 15 battery, Perlin noise switches the light between full and quarter
                    // strength to make it flicker.
                    float flicker = lampBattery < 15f ? (Mathf.PerlinNoise(Time.time * 9f, 0.3f) > 0.35f ? 1f : 0.25f) : 1f;
                    // Brightness scales from 60 percent at empty to 100 percent at full; at
                    // battery 50 the intensity is 60 × 0.8 = 48.
                    _lamp.intensity = 60f * flicker * Mathf.Lerp(0.6f, 1f, lampBattery / 100f);
                    Vector3 fwd = p.cam.transform.forward;
                    // The light sits lower when crouching and always points along the camera's
                    // forward direction.
                    _lamp.transform.position = p.transform.position + Vector3.up * (p.crouching ? 0.9f : 1.35f)
                                             + p.transform.right * 0.28f + p.transform.forward * 0.35f;
                    _lamp.transform.rotation = Quaternion.LookRotation(fwd);
                }
                // The lamp switches itself off when empty, and ToggleLamp refuses to turn it back
                // on until the battery reaches 5.
                if (lampBattery <= 0)
                {
                    lampBattery = 0; lampOn = false;
                    if (_lamp) _lamp.enabled = false;
                    GameState.Say("Baterija lampe se ispraznila.");
                }
            }
            else lampBattery = Mathf.Min(100f, lampBattery + 1.5f * Time.deltaTime);
        }

        // ================= VATRENI ŠTIT =================
        public bool TryShield(Vector3 attacker)
        {
            // Works outside Defs and Spend with its own rules: 15 energy and an 8 s scaled
            // cooldown. It returns true only when it fires a small blast (radius 2.6, damage 12)
            // around the player.
            if (_shieldCd > 0f || energy < 15f || p.dead) return false;
            _shieldCd = 8f;
            energy -= 15f;
            Explode(p.transform.position + Vector3.up * 0.8f, 2.6f, 12f, false);
            GameState.Say("VATRENI ŠTIT: napad je odbijen!");
            return true;
        }

        // ============== zajednička eksplozija ==============
        public static void Explode(Vector3 center, float radius, float damage, bool big)
        {
            // Damage falls linearly from full at the centre to half at the edge and is then
            // reduced by fireResist. For example, with radius 4.5, an enemy 2.25 away and damage
            // 35, the factor is 0.75, giving 26.25, and a fireResist of 0.2 lowers that to 21.
            // Distance is measured from 0.8 above the enemy's origin, and the loop runs over a
            // snapshot of Enemy.All.
            Pedestrian.Bang(center);
            foreach (var e in Enemy.All.ToList())
            {
                if (!e || e.IsDead) continue;
                float dist = Vector3.Distance(e.transform.position + Vector3.up * 0.8f, center);
                if (dist > radius) continue;
                e.TakeDamage(damage * (1f - dist / radius * 0.5f) * (1f - e.fireResist), center);
                e.Burn(3f);
                // Knockback points from the centre outward, with strength 6 for the ring and 4 for
                // the shield.
                e.Knockback((e.transform.position - center).normalized * (big ? 6f : 4f));
            }
            ExplodeVisual(center, radius, big);
        }

        /// <summary>
        /// Builds a one-shot particle burst of 200 or 80 particles with a fading point light, then
        /// destroys everything after 2 s.
        /// </summary>
        public static void ExplodeVisual(Vector3 center, float radius, bool big)
        {
            var go = new GameObject("VatrenaEksplozija");
            go.transform.position = center;
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared before setup, because Unity does not allow
            // main.duration to change while a particle system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 0.4f; main.loop = false; main.startLifetime = 0.7f;
            // Particle speed scales with the radius so the burst fills the blast area; radius 4.5
            // gives 6.75 to 9.9.
            main.startSpeed = new ParticleSystem.MinMaxCurve(radius * 1.5f, radius * 2.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
            main.startColor = new Color(1f, 0.5f, 0.15f);
            main.maxParticles = big ? 220 : 90;
            var em = ps.emission; em.rateOverTime = 0f;
            em.SetBursts(new[] { new ParticleSystem.Burst(0, (short)(big ? 200 : 80)) });
            var shape = ps.shape; shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = 0.3f;
            var col = ps.colorOverLifetime; col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(new[] { new GradientColorKey(new Color(1, 0.9f, 0.5f), 0), new GradientColorKey(new Color(1, 0.3f, 0.05f), 0.4f), new GradientColorKey(new Color(0.2f, 0.05f, 0.02f), 1) },
                         new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0, 1) });
            col.color = grad;
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Materijali/vatra_cestice");
            ps.Play();
            var l = go.AddComponent<Light>(); l.type = LightType.Point;
            l.color = new Color(1f, 0.45f, 0.1f); l.range = radius * 3f; l.intensity = big ? 25f : 12f;
            go.AddComponent<FadeLight>().duration = 0.6f;
            Audio.I.Play3D("udarac", center, 1f, 0.5f);
            // Two seconds covers the 0.4 s emission plus the 0.7 s particle lifetime.
            Destroy(go, 2f);
        }
    }
}
