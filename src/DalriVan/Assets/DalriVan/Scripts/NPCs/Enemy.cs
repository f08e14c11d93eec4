/*
 * Drives hostile NPCs with a per-frame state machine over State. Configure sets per-type stats
 * scaled by GameState.Level, and Start builds the model, alert marker and head lamp from those
 * fields, so Configure has to be called before Start for a type to take effect. Each Update
 * applies burning and knockback first, then reads CanSee/CanHear and law stars to raise awareness
 * and move through patrol, suspicion, chase, melee or ranged attack, search and retreat. Other
 * systems push in through Alert, LoseTarget, Stun, Burn, Knockback and TakeDamage. Die persists a
 * defeat flag, pays XP and money and raises Died.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Neprijatelji: Straža (oružana), Stražar sobe, Teško naoružani, KOMANDANT.</summary>
    public class Enemy : NpcBase
    {
        /// <summary>
        /// Mrtav is terminal: Update, TakeDamage, Shoot, Strike and Die all bail out on it. Patrola
        /// is the default value, so a new enemy starts patrolling.
        /// </summary>
        public enum State { Patrola, Sumnja, Potjera, Napad, Trazenje, Povratak, Povlacenje, Mrtav }

        /// <summary>
        /// Filled by OnEnable and emptied by OnDisable, so a dead enemy stays listed until its
        /// delayed Destroy six seconds after Die.
        /// </summary>
        public static readonly List<Enemy> All = new List<Enemy>();
        /// <summary>
        /// Keys both the persisted "porazen_" flag and the "drop_" pickup id, so two enemies
        /// sharing a uid share both.
        /// </summary>
        public string uid;
        public string dropItem = "";
        /// <summary>
        /// With an empty list, the Patrola and Povratak states issue no movement at all.
        /// </summary>
        public List<Vector3> patrol = new List<Vector3>();
        public float hp = 100, maxHp = 100;
        public string kind = "Stražar";
        public string modelName = "Strazar";
        public string title = "";
        /// <summary>
        /// Color.clear has alpha 0, which Start treats as "no tint".
        /// </summary>
        public Color tint = Color.clear;
        public float damage = 14f;
        public float chaseSpeed = 4.2f;
        public float xpReward = 40f;
        public bool canRetreat = true;
        /// <summary>
        /// Not const because Configure overrides it per type. CanSee multiplies it by 1.4 while
        /// Powers.LampOn is set.
        /// </summary>
        float SightRange = 13f;
        /// <summary>
        /// Thresholds: above 0.4 in Patrola/Povratak enters Sumnja; in Sumnja, 1 or more enters
        /// Potjera and 0 or less enters Povratak.
        /// </summary>
        public float awareness;
        public State state;
        public bool police;
        public bool ranged;     // puca na daljinu
        public bool hunter;     // plaćeni lovac na glave
        public bool isTemp;     // privremeni NPC (lovac) — ne upisuje u spremanje
        public float fireResist;
        public bool boss;
        /// <summary>
        /// SightCos is a dot-product threshold, about a 63° half-angle (roughly a 127° cone),
        /// applied only beyond 1.5 units.
        /// </summary>
        const float SightCos = 0.45f, HearRange = 7f, AttackRange = 1.6f, SleepDistance = 70f;
        /// <summary>
        /// Boss slam countdown. It only ticks while in Napad, so the first slam comes six seconds
        /// into melee.
        /// </summary>
        float _slamT = 6f;
        int _pi;
        /// <summary>
        /// SetState zeroes _timer on every transition, and each state reuses it: unseen time in
        /// Potjera, search time in Trazenje, flee time in Povlacenje.
        /// </summary>
        float _wait, _timer, _attackCd, _stunT, _burnT;
        Vector3 _knock;
        GameObject _burnFx;
        /// <summary>
        /// Last known player position, or the attacker/alert position passed in from outside.
        /// </summary>
        Vector3 _last;
        TextMesh _alert;

        public bool IsDead => state == State.Mrtav;

        /// <summary>
        /// Every case assigns maxHp, damage and chaseSpeed before scaling, so a second call does
        /// not compound the level factor. Fields a case leaves alone (SightRange, flags, tint) keep
        /// earlier values. Example: at Level 6, lv = 1 + 5·0.08 = 1.4, so Teški gets maxHp 308 and
        /// damage 30.8, and starts at full hp.
        /// </summary>
        public Enemy Configure(string type)
        {
            kind = type;
            float lv = 1f + (GameState.Level - 1) * 0.08f;
            switch (type)
            {
                case "Lovac": modelName = "Lovac"; maxHp = 70; damage = 10; chaseSpeed = 5.6f; SightRange = 16; xpReward = 45; break;
                case "Teški": modelName = "Teski"; maxHp = 220; damage = 22; chaseSpeed = 3.2f; fireResist = 0.3f; canRetreat = false; xpReward = 80; break;
                case "Komandant": modelName = "Komandant"; maxHp = 520; damage = 24; chaseSpeed = 4.4f; fireResist = 0.5f; boss = true; canRetreat = false; SightRange = 20f; xpReward = 300; break;
                case "Policajac":
                    modelName = "Strazar"; maxHp = 120; damage = 5; chaseSpeed = 4.8f; SightRange = 24; xpReward = 0; canRetreat = false; police = true;
                    freeMove = true; tint = new Color(.12f, .22f, .5f); break;
                case "Plaćenik":
                    modelName = "Strazar"; maxHp = 130; damage = 12; chaseSpeed = 5f; SightRange = 24; xpReward = 60; ranged = true; hunter = true; freeMove = true;
                    tint = new Color(.16f, .17f, .12f); break;
                case "Lovac na glave":
                    modelName = "Teski"; maxHp = 320; damage = 20; chaseSpeed = 5.2f; SightRange = 30; xpReward = 180; fireResist = 0.2f; canRetreat = false;
                    ranged = true; hunter = true; freeMove = true; tint = new Color(0.45f, 0.08f, 0.06f); break;
                // Catches "Stražar" and any unknown string. kind still takes the passed name.
                default: maxHp = 100; damage = 14; chaseSpeed = 4.2f; break;
            }
            maxHp *= lv; damage *= lv; hp = maxHp;
            return this;
        }

        void OnEnable() { All.Add(this); }
        void OnDisable() { All.Remove(this); }

        void Start()
        {
            // Porazen neprijatelj (i persistirane stvari) — više ga nema
            if (GameState.Flag("porazen_" + uid)) { Destroy(gameObject); return; }
            // The label falls back to kind. The colour picks the first matching flag in the order
            // boss, police, hunter, so a type with several flags takes the earliest.
            Setup(modelName,
                  title != "" ? title : (kind == "Komandant" ? "KOMANDANT K." : kind),
                  boss ? new Color(1, .25f, .2f) : police ? new Color(.5f, .7f, 1f) : hunter ? new Color(1, .35f, .25f) : new Color(1, .6f, .55f),
                  "Strazar");
            if (tint.a > 0) Pedestrian.TintModel(anim.model, tint, new Color(.1f, .1f, .1f));
            if (police)
            {
                var helm = new GameObject("kapa"); helm.transform.SetParent(transform, false);
                helm.transform.localPosition = Vector3.up * 1.82f;
                // The cap's collider is removed so it cannot block the Linecast checks in CanSee
                // and Shoot.
                var h = GameObject.CreatePrimitive(PrimitiveType.Cylinder); Destroy(h.GetComponent<Collider>());
                h.transform.SetParent(helm.transform, false); h.transform.localScale = new Vector3(.3f, .05f, .3f);
                h.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(.05f, .1f, .3f), .5f, 0, false);
            }
            if (boss) transform.localScale = Vector3.one * 1.15f;
            else if (kind == "Teški") transform.localScale = Vector3.one * 1.1f;

            // indikator stanja (? / !)
            var al = new GameObject("uzbuna"); al.transform.SetParent(transform, false);
            al.transform.localPosition = Vector3.up * 2.55f;
            // Stored for SetState and the stun display. SetState null-checks it because it can run
            // before Start.
            _alert = al.AddComponent<TextMesh>(); _alert.characterSize = .08f; _alert.fontSize = 64;
            _alert.anchor = TextAnchor.MiddleCenter; al.AddComponent<Billboard>();

            // Svjetiljka na čelu — vidi se u mraku gdje i kamo čuvar gleda
            var lamp = new GameObject("lampa").AddComponent<Light>();
            lamp.transform.SetParent(transform, false);
            lamp.transform.localPosition = new Vector3(0.25f, 1.4f, 0.25f);
            lamp.transform.localRotation = Quaternion.Euler(8, 0, 0);
            // Range 11 is shorter than the default sight range of 13, so the beam does not show
            // the whole distance a guard can see.
            lamp.type = LightType.Spot; lamp.spotAngle = 40; lamp.range = 11; lamp.intensity = 6f;
            lamp.color = new Color(1f, 0.88f, 0.65f);
        }

        /// <summary>
        /// Order matters: Effects runs before the state logic and can kill the enemy by burning,
        /// hence the second Mrtav check.
        /// </summary>
        void Update()
        {
            if (anim == null) return;
            if (player == null)
            {
                // Searched every frame until a PlayerController exists; nothing else runs before
                // then.
                player = FindAnyObjectByType<PlayerController>(FindObjectsInactive.Exclude);
                if (player == null) return;      // čeka pokretanje igre
            }
            if (state == State.Mrtav) return;
            Effects();
            if (state == State.Mrtav) return;
            // A stun freezes movement and shows a marker. On expiry the enemy goes to Trazenje
            // aimed at the player's current position.
            if (_stunT > 0) { _stunT -= Time.deltaTime; Stop(); _alert.text = "⚡"; _alert.color = new Color(.3f, .9f, 1f); if (_stunT <= 0f) { _alert.text = ""; SetState(State.Trazenje); _last = player.transform.position; } Animate(); return; }

            float dist = Vector3.Distance(transform.position, player.transform.position);
            // Beyond 70 units the cooldown, state logic and Animate pause, but burning and
            // knockback have already been applied this frame.
            if (dist > SleepDistance) return;        // daleko — miruje da ne smeta
            // One cooldown is shared by melee and ranged attacks. It keeps falling below zero
            // while idle, so the first attack after a pause fires at once.
            _attackCd -= Time.deltaTime;

            bool see = CanSee(dist), hear = CanHear(dist);

            // Policajac bez potjernice (bez zvjezdica) ne obraća pažnju na igrača.
            if (police && Law.Stars == 0 && (state == State.Patrola || state == State.Povratak || state == State.Sumnja))
            {
                // The blindness applies only in the calm states, so an officer already in Potjera
                // keeps chasing after stars drop to zero.
                see = hear = false; awareness = 0;
                if (state == State.Sumnja) SetState(State.Povratak);
            }
            // Within 40 units, one star triggers a chase on sight, and two or more trigger it
            // unseen.
            if (police && Law.Stars >= 1 && dist < 40f && state != State.Napad && state != State.Potjera)
            {
                if (see || Law.Stars >= 2)
                {
                    awareness = 1f; _last = player.transform.position; SetState(State.Potjera);
                }
            }

            switch (state)
            {
                case State.Patrola:
                case State.Povratak:
                    // Example: seen standing at 5 units gives 2.5/s and crosses 0.4 in about 0.16
                    // s. Crouched at 10 units gives 0.6/s, about 0.67 s. Heard only gives 0.8/s,
                    // 0.5 s. Unnoticed, awareness decays 0.3/s down to 0.
                    if (see) awareness += Time.deltaTime * (dist < 6 ? 2.5f : 1.2f) * (player.crouching ? .5f : 1f);
                    else if (hear) awareness += Time.deltaTime * 0.8f;
                    else awareness = Mathf.Max(0, awareness - Time.deltaTime * 0.3f);
                    if (awareness > 0.4f) { SetState(State.Sumnja); _last = player.transform.position; }
                    else if (patrol.Count > 0)
                    {
                        // The enemy waits 1.5 s at each reached point; the index wraps modulo the
                        // count. Povratak turns back into Patrola only when a point is reached.
                        if (_wait > 0) { _wait -= Time.deltaTime; Stop(); }
                        else if (MoveTo(patrol[_pi], 1.5f)) { _pi = (_pi + 1) % patrol.Count; _wait = 1.5f; if (state == State.Povratak) SetState(State.Patrola); }
                    }
                    break;

                case State.Sumnja:
                    // Hearing is ignored here. From 0.4, about 0.4 s of steady sight reaches 1,
                    // and about 1 s out of sight reaches 0.
                    FaceTowards(_last, 6f);
                    if (see) { awareness += Time.deltaTime * 1.5f; _last = player.transform.position; }
                    else awareness -= Time.deltaTime * 0.4f;
                    if (awareness >= 1f) SetState(State.Potjera);
                    else if (awareness <= 0f) SetState(State.Povratak);
                    else MoveTo(_last, 1f);
                    break;

                case State.Potjera:
                    // Within 3 units, or as police at two or more stars, the player is tracked
                    // even unseen. The timer counts only unseen time.
                    if (see || dist < 3f || (police && Law.Stars >= 2)) { _last = player.transform.position; _timer = 0; }
                    else _timer += Time.deltaTime;
                    // Sight is lost for 1.5 s before searching, or 6 s for hunters. Melee needs
                    // both sight and distance under 1.6.
                    if (dist < AttackRange && see) SetState(State.Napad);
                    else if (_timer > (hunter ? 6f : 1.5f)) SetState(State.Trazenje);
                    else if (ranged && see && dist > 6f && dist < 17f)
                    {
                        // Ranged enemies stand and fire only between 6 and 17 units with sight;
                        // otherwise they keep closing in via MoveTo.
                        Stop();
                        FaceTowards(player.transform.position, 10f);
                        if (_attackCd <= 0f && !player.dead)
                        {
                            // hunter is true for both Plaćenik and Lovac na glave, so kind decides
                            // the faster 1.6 s cooldown.
                            _attackCd = (hunter && kind == "Lovac na glave") ? 1.6f : 2.2f;
                            anim.DoAttack();
                            // The delay lines the shot up with the animation. Shoot rechecks death
                            // and the player first.
                            Invoke(nameof(Shoot), .25f);
                        }
                    }
                    else MoveTo(_last, chaseSpeed);
                    break;

                case State.Napad:
                    // Komandant povremeno udara o tlo
                    if (boss) BossSlam(dist);
                    Stop();
                    FaceTowards(player.transform.position, 10f);
                    // Exit at 2 units but entry below 1.6, so small movements don't flip between
                    // Napad and Potjera.
                    if (dist > 2f) SetState(State.Potjera);
                    else if (_attackCd <= 0f && !player.dead)
                    {
                        // Strike rechecks range after the 0.25 s windup, so stepping back in time
                        // avoids the hit.
                        _attackCd = 1.3f; anim.DoAttack(); Invoke(nameof(Strike), .25f);
                    }
                    break;

                case State.Trazenje:
                    _timer += Time.deltaTime;
                    if (see) SetState(State.Potjera);
                    else if (MoveTo(_last, 2f) || _timer > 6f)
                    { FaceTowards(_last + new Vector3(Mathf.Sin(_timer * 2f), 0, Mathf.Cos(_timer * 2f)) * 3f, 2f);
                      if (_timer > 7f) { awareness = 0; SetState(State.Povratak); } }
                    break;

                case State.Povlacenje:
                    _timer += Time.deltaTime;
                    var away = transform.position - player.transform.position; away.y = 0;
                    // The flee target is recomputed every frame, 4 units directly away from the
                    // player.
                    MoveTo(transform.position + away.normalized * 4f, 3.5f);
                    if (_timer > 3)
                    { hp = Mathf.Min(hp + 15f, maxHp); SetState(State.Potjera); }
                    break;
            }
            Animate();
        }

        public void SetState(State s)
        {
            // Re-entering the current state is a no-op, so _timer is not reset.
            if (s == state) return;
            // Nova uzbuna — jedina glasna najava, s čitljivom porukom
            if (s == State.Potjera && (state == State.Patrola || state == State.Sumnja || state == State.Povratak || state == State.Trazenje))
            {
                // The alarm sounds only from calm or search states, not from Napad or Povlacenje.
                // The tutorial line shows once per flag set.
                Audio.I.Play3D("uzbuna", transform.position + Vector3.up * 2f, 0.8f, 1f);
                if (!GameState.Flag("uocen_prvi_put"))
                {
                    GameState.Flags.Add("uocen_prvi_put");
                    GameState.Say("Stražar te je primijetio! Bježi (SHIFT) ili se bori (lijevi klik).");
                }
            }
            state = s; _timer = 0;
            if (_alert)
            {
                switch (s)
                {
                    case State.Sumnja: _alert.text = "?"; _alert.color = new Color(1f, .85f, .2f); break;
                    case State.Potjera: case State.Napad: _alert.text = "!"; _alert.color = new Color(1f, .15f, .1f); break;
                    case State.Trazenje: _alert.text = "?"; _alert.color = new Color(1f, .5f, .2f); break;
                    default: _alert.text = ""; break;
                }
            }
        }

        // Komandantov napad po području — najavljen crvenim krugom
        void BossSlam(float dist)
        {
            _slamT -= Time.deltaTime;
            if (_slamT > 0) return;
            _slamT = 6f;
            // The dist argument plays no part; timing alone triggers the slam.
            StartCoroutine(Slam());
        }

        IEnumerator Slam()
        {
            var ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            DestroyImmediate(ring.GetComponent<Collider>());
            ring.transform.position = transform.position + Vector3.up * 0.06f;
            // A unit cylinder scaled to 8 gives a 4-unit radius, matching the 4.2 hit radius with
            // a small margin.
            ring.transform.localScale = new Vector3(8f, 0.01f, 8f);
            ring.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(1f, .1f, .05f, 1), 0.2f, 0, true);
            GameState.Say("KOMANDANT sprema udar — odmakni se iz crvenog kruga!");
            yield return new WaitForSeconds(1.1f);
            // The ring stays where it was placed even if the boss moves. If the boss dies during
            // the 1.1 s warning, no blast happens but the ring is still removed.
            if (!IsDead)
            {
                Powers.ExplodeVisual(transform.position + Vector3.up * 0.3f, 4f, true);
                if (player && Vector3.Distance(player.transform.position, ring.transform.position) < 4.2f)
                    player.TakeDamage(damage * 1.6f, transform.position);
            }
            Destroy(ring);
        }

        public void LoseTarget()
        {
            if (IsDead) return;
            // Capped at 0.3, just below the 0.4 suspicion threshold, so the enemy does not
            // re-notice the player at once.
            awareness = Mathf.Min(awareness, 0.3f);
            if (state == State.Potjera || state == State.Napad) { _timer = 0; SetState(State.Trazenje); }
        }

        /// <summary>
        /// The longer duration wins; repeated stuns don't add up.
        /// </summary>
        public void Stun(float t) { if (IsDead) return; _stunT = Mathf.Max(_stunT, t); awareness = 0; }

        // ---------- Upaljen ----------
        public void Burn(float t)
        {
            if (IsDead) return;
            // Same rule as Stun. The fire effect is created once and removed by Effects when the
            // timer ends.
            _burnT = Mathf.Max(_burnT, t);
            if (_burnFx == null)
            {
                _burnFx = new GameObject("gorenje");
                _burnFx.transform.SetParent(transform, false);
                Atmosphere.Fire(_burnFx.transform, Vector3.up * 0.9f, true);
            }
        }

        /// <summary>Odbacivanje neprijatelja (npr. od eksplozije).</summary>
        public void Knockback(Vector3 v) { _knock += v; }

        void Effects()
        {
            if (_knock.sqrMagnitude > .01f)
            {
                // Knockback moves the agent only when it is on the NavMesh, but it decays either
                // way.
                if (agent.enabled && agent.isOnNavMesh) agent.Move(_knock * Time.deltaTime);
                // The Lerp factor 5·dt is a roughly exponential fade, near 37% left after 0.2 s.
                // Below 0.1 magnitude the remainder stays stored and adds to the next Knockback.
                _knock = Vector3.Lerp(_knock, Vector3.zero, Time.deltaTime * 5f);
            }
            if (_burnT > 0)
            {
                _burnT -= Time.deltaTime;
                // Example: 7 hp/s × (1 − 0.5) gives 3.5 hp/s on Komandant.
                hp -= 7f * (1f - fireResist) * Time.deltaTime;
                if (hp <= 0) { Die(); return; }
                if (_burnT <= 0 && _burnFx) { Destroy(_burnFx); _burnFx = null; }
            }
        }

        // ---------- Eksterni utjecaj ----------
        public void Alert(Vector3 pos)
        {
            // Ignored while stunned, dead or while Powers.Invisible. It never interrupts Napad.
            if (IsDead || _stunT > 0 || Powers.Invisible) return;
            awareness = 1f; _last = pos; _timer = 0;
            if (state != State.Napad) SetState(State.Potjera);
        }

        // ---------- Percepcija ----------
        bool CanSee(float dist)
        {
            // An invisible player is seen only within 1.2 units, skipping every other check.
            if (Powers.Invisible && dist > 1.2f) return false;
            float range = SightRange * (Powers.LampOn ? 1.4f : 1f);
            if (dist > range || player.dead) return false;
            Vector3 to = player.transform.position - transform.position; to.y = 0;
            if (dist > 1.5f && Vector3.Dot(transform.forward, to.normalized) < SightCos) return false;
            Vector3 eye = transform.position + Vector3.up * 1.6f;
            Vector3 tgt = player.transform.position + Vector3.up * (player.crouching ? .8f : 1.4f);
            // The ray runs from eye height to the player's chest, lower when crouched. Hitting the
            // player's own collider still counts as seen; triggers are ignored.
            return !Physics.Linecast(eye, tgt, out var hit, Physics.AllLayers, QueryTriggerInteraction.Ignore)
                   || hit.collider.GetComponentInParent<PlayerController>() != null;
        }

        bool CanHear(float dist)
        {
            // Crouching is always silent. Otherwise the player is heard only when moving
            // horizontally faster than 5 or when not grounded.
            if (dist > (Powers.Invisible ? 2.5f : HearRange) || player.crouching) return false;
            var v = player.velocity; v.y = 0;
            // Čuje se samo brzo kretanje ili kad igrač nije na tlu (skok, penjanje)
            return v.magnitude > 5f || !player.cc.isGrounded;
        }

        // ---------- Napadi ----------
        void Shoot()
        {
            if (state == State.Mrtav || player == null || player.dead) return;
            Vector3 from = transform.position + Vector3.up * 1.5f;
            Vector3 to = player.transform.position + Vector3.up * 1.2f;
            // Grafički trag metka (brz, nije prava kinematika)
            var tr = new GameObject("metak").AddComponent<LineRenderer>();
            tr.positionCount = 2; tr.SetPosition(0, from); tr.SetPosition(1, to);
            tr.startWidth = tr.endWidth = 0.03f;
            tr.sharedMaterial = Mats.Solid(new Color(1f, .9f, .5f), .1f, 0, true);
            Destroy(tr.gameObject, .08f);
            Audio.I.Play3D("udarac", from, 0.8f, 1.6f);
            // Any non-player collider in the way blocks the shot entirely.
            if (Physics.Linecast(from, to, out var hit, Physics.AllLayers, QueryTriggerInteraction.Ignore)
                && hit.collider.GetComponentInParent<PlayerController>() == null) return;
            // U vozilu je igrač rjeđe pogođen
            if (Random.value < (player.driving ? 0.3f : 0.55f))
                player.TakeDamage(damage * .8f, transform.position);
        }

        void Strike()
        {
            if (state == State.Mrtav || player == null) return;
            // Police never damage directly; a landed strike goes to Law.OfficerHit instead.
            if (police) { if (Vector3.Distance(transform.position, player.transform.position) < 2.2f) Law.OfficerHit(this); return; }
            if (Vector3.Distance(transform.position, player.transform.position) < 2.1f)
                player.TakeDamage(damage, transform.position);
        }

        // ---------- Primanje udarca ----------
        public void TakeDamage(float amount, Vector3 from)
        {
            if (state == State.Mrtav) return;
            // Reported on every hit, lethal ones included, before hp is reduced.
            if (police) { Law.Report("Napad na policajca", 40, transform.position); Law.Escalate(2); }
            hp -= amount;
            if (!boss) anim.DoHit();
            Audio.I.Play3D("udarac", transform.position + Vector3.up, 1f, 1f);
            // The enemy turns toward the hit's origin, not the player's position.
            _last = from; awareness = 1f;
            if (hp <= 0) { Die(); return; }
            // Example: maxHp 100 and a hit leaving 29 starts a retreat, unless canRetreat is off.
            // An invisible attacker leads to a search at the hit origin instead of a chase.
            if (canRetreat && hp < maxHp * .3f && state != State.Povlacenje) SetState(State.Povlacenje);
            else if (state != State.Napad)
            {
                if (Powers.Invisible) { _timer = 0; SetState(State.Trazenje); }
                else SetState(State.Potjera);
            }
        }

        // Okida se pri svakoj smrti neprijatelja
        public static event System.Action<Enemy> Died;

        void Die()
        {
            if (state == State.Mrtav) return;
            if (_burnFx) Destroy(_burnFx);
            // The agent and collider are disabled so the corpse stops moving and blocking casts
            // during the six-second death animation.
            state = State.Mrtav; _alert.text = ""; Stop(); agent.enabled = false;
            GetComponent<Collider>().enabled = false;
            anim.SetDead(true);
            // Temporary enemies skip the flag, so they are not removed on the next Start.
            if (!isTemp) GameState.Flags.Add("porazen_" + uid);
            GameState.AddXp((int)xpReward, boss ? "pobijeđen KOMANDANT" : "pobijeđen " + kind.ToLower());
            // Example: xpReward 40 gives 10 to 24 money. Police, with xpReward 0, drop no money.
            int loot = Mathf.RoundToInt(xpReward * Random.Range(0.25f, 0.6f));
            if (loot > 0) GameState.AddMoney(loot, "pronađeno kod protivnika");
            // Listeners run before the law and boss handling below.
            Died?.Invoke(this);
            if (police) { Law.Report("Ubistvo policajca", 80, transform.position); Law.Escalate(3); }
            if (hunter) Law.HunterKilled(this);
            if (boss) { GameState.SetFlag("komandant_porazen"); GameState.Say("KOMANDANT K. je poražen!"); }
            if (dropItem != "")
                Pickup.Create(transform.parent, dropItem, "drop_" + uid,
                    transform.localPosition + new Vector3(0.6f, 0f, 0.6f), 1);
            Destroy(gameObject, 6f);
        }
    }
}
