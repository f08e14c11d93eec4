using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Proceduralna animacija čovjeka po kostima modela (bez Animator
    /// clipova). Identifikacija kostiju po imenu (J_Bip_C_/L_/R_*).</summary>
    public class ProceduralHumanoid
    {
        /// <summary>
        /// Index 0 is the left side and index 1 is the right, matching the "L", "R" order in Init.
        /// </summary>
        Transform[] _uArm = new Transform[2], _lArm = new Transform[2], _hand = new Transform[2];
        Transform[] _uLeg = new Transform[2], _lLeg = new Transform[2], _foot = new Transform[2];
        Transform _hips, _spine, _chest, _neck, _head;
        // Početne lokalne rotacije kostiju.
        readonly Dictionary<Transform, Quaternion> _rest = new Dictionary<Transform, Quaternion>();
        float _legLen = 0.85f;
        float _t, _phase;

        public bool grounded = true;
        public float speed;
        public bool crouch;
        public bool talk;
        public bool dead;
        public float film;   // 0..1: desna ruka podignuta naprijed
        public float dance;  // 0..1: ples — poskakivanje, ruke gore
        public float vSpeed;

        /// <summary>
        /// Only hips, left upper leg and left upper arm are required. All other bones may be
        /// missing and are null-checked where they are used.
        /// </summary>
        public bool Valid => _hips != null && _uLeg[0] != null && _uArm[0] != null;

        /// <summary>Kalibrira i vraća animaciju lika, ili null ako model nema očekivane kosti.</summary>
        public static ProceduralHumanoid Attach(Transform model)
        {
            var p = new ProceduralHumanoid { transform = model };
            p.Init(model);
            // A model missing the required bones gets no rig at all, so CharacterAnim falls back
            // to the Animator.
            return p.Valid ? p : null;
        }

        /// <summary>
        /// The outer loop walks the hierarchy, including inactive children and the root itself. The
        /// first transform matching any name wins, not the first name. Because of EndsWith, "Hips"
        /// also matches any name ending in it.
        /// </summary>
        static Transform Find(Transform root, params string[] names)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                foreach (var n in names)
                    if (t.name == n || t.name.EndsWith(n)) return t; // J_Bip_C_Hips / Hips
            return null;
        }

        // Čvorište modela — os gore/naprijed njegovog roditelja daje orijentaciju tijela.
        Transform transform;
        Vector3 _hipsRest;

        void Init(Transform model)
        {
            _hips = Find(model, "J_Bip_C_Hips", "Hips");
            _spine = Find(model, "J_Bip_C_Spine", "Spine");
            _chest = Find(model, "J_Bip_C_Chest", "Chest");
            _neck = Find(model, "J_Bip_C_Neck", "Neck");
            _head = Find(model, "J_Bip_C_Head", "Head");
            string[] sides = { "L", "R" };
            for (int i = 0; i < 2; i++)
            {
                _uArm[i] = Find(model, "J_Bip_" + sides[i] + "_UpperArm");
                _lArm[i] = Find(model, "J_Bip_" + sides[i] + "_LowerArm");
                _hand[i] = Find(model, "J_Bip_" + sides[i] + "_Hand");
                _uLeg[i] = Find(model, "J_Bip_" + sides[i] + "_UpperLeg");
                _lLeg[i] = Find(model, "J_Bip_" + sides[i] + "_LowerLeg");
                _foot[i] = Find(model, "J_Bip_" + sides[i] + "_Foot");
            }
            if (!Valid) return;
            // Rest rotations are stored once. Tick restores them every frame because all later
            // changes are multiplied onto the current rotation.
            foreach (var b in new[] { _hips, _spine, _chest, _neck, _head })
                if (b) _rest[b] = b.localRotation;
            for (int i = 0; i < 2; i++)
                foreach (var b in new[] { _uArm[i], _lArm[i], _hand[i], _uLeg[i], _lLeg[i], _foot[i] })
                    if (b) _rest[b] = b.localRotation;
            _hipsRest = _hips.localPosition;                              // relativno čvorištu modela
            // The measured world-space leg length replaces the 0.85 default. It scales stride,
            // crouch drop and the death fall.
            _legLen = Vector3.Distance(_uLeg[0].position, _foot[0].position);
            // Model nekad gleda −Z; ako prst gleda unazad, čvorište modela se okreće za 180°.
            var toe0 = _foot[0].childCount > 0
                ? _foot[0].GetChild(0).position - _foot[0].position : Vector3.zero;
            // Only the horizontal part of the toe direction decides facing. Any horizontal offset
            // above 1 cm counts.
            toe0.y = 0f;
            if (toe0.sqrMagnitude > 0.0001f)
            {
                var parentFwd = transform.parent ? transform.parent.forward : Vector3.forward;
                // A toe pointing against the parent's forward means the model faces backwards. It
                // is turned 180° about Y, and this check happens once, at calibration.
                if (Vector3.Dot(toe0.normalized, parentFwd) < 0f)
                    transform.localRotation = Quaternion.Euler(0f, 180f, 0f) * transform.localRotation;
            }
            var a = model.GetComponentInChildren<Animator>();
            // Only reached when Valid. The Animator is disabled so it cannot overwrite the bones
            // each frame.
            if (a) a.enabled = false;
        }

        public void Attack() { _attack = 0f; }
        public void Hit() { _hit = 0f; }
        public void Use() { _use = 0f; }
        /// <summary>
        /// A value of -1 means idle. Attack, Hit and Use set 0, and Tick advances each timer until
        /// it passes its duration.
        /// </summary>
        float _attack = -1f, _hit = -1f, _use = -1f, _land = -1f;
        bool _wasAir;
        float _crouchW, _airW, _talkW, _deadT;

        /// <summary>Zakreće kost tako da os ka djetetu gleda u `dir`.</summary>
        static void Aim(Transform bone, Transform child, Vector3 dir)
        {
            if (!bone || !child) return;
            var cur = child.position - bone.position;
            // This skips near-zero vectors, for which FromToRotation has no meaningful result.
            if (cur.sqrMagnitude < 1e-6f || dir.sqrMagnitude < 1e-6f) return;
            bone.rotation = Quaternion.FromToRotation(cur, dir) * bone.rotation;
        }

        /// <summary>Smjer kosti: dolje u `down`, maknut `angleDeg` prema `fwd`
        /// i `sideAmt` u stranu.</summary>
        static Vector3 Dir(Vector3 down, Vector3 fwd, float angleDeg,
                                  Vector3 side = default, float sideAmt = 0f)
        {
            // 0° points straight down and 90° points along fwd. For example, 30° gives down·0.866
            // + fwd·0.5, then the side term is added and the sum normalized.
            float a = angleDeg * Mathf.Deg2Rad;
            return (down * Mathf.Cos(a) + fwd * Mathf.Sin(a) + side * sideAmt).normalized;
        }

        /// <summary>Postavlja pozu za ovaj kadar (samo rotacije i pomak kukova, ne kretanje lika).</summary>
        public void Tick()
        {
            if (!Valid) return;
            float dt = Time.deltaTime;
            _t += dt;

            // Vrati kosti u početnu pozu.
            foreach (var kv in _rest) kv.Key.localRotation = kv.Value;
            _hips.localPosition = _hipsRest;
            // Orijentacija tijela = orijentacija roditelja čvorišta modela.
            var basis = transform.parent ? transform.parent : transform;
            Vector3 up = basis.up, fwd = basis.forward, right = basis.right;
            var down = -up;

            // Crouch blends fully in 0.2 s, air in 0.125 s and talk in about 0.33 s.
            _crouchW = Mathf.MoveTowards(_crouchW, crouch ? 1 : 0, dt * 5f);
            _airW = Mathf.MoveTowards(_airW, grounded ? 0 : 1, dt * 8f);
            _talkW = Mathf.MoveTowards(_talkW, talk ? 1 : 0, dt * 3f);
            if (_wasAir && grounded) _land = 0f;
            _wasAir = !grounded;

            // Walk cycle.
            float stride = Mathf.Lerp(0.55f, 1.10f, Mathf.InverseLerp(1f, 7f, speed)) * _legLen * 1.6f;
            // Phase advances 2π per two strides travelled. At speed 0.15 or below it freezes, so
            // the legs hold their last swing scaled down by walk.
            if (speed > 0.15f) _phase += (speed / (stride * 2f)) * dt * Mathf.PI * 2f;
            // Walk weight is full at speed 1.2 and fades out while airborne.
            float walk = Mathf.Clamp01(speed / 1.2f) * (1f - _airW);
            float run = Mathf.InverseLerp(2.5f, 6.5f, speed);

            float swing = Mathf.Lerp(28f, 48f, run) * walk;          // leg swing, degrees
            float s = Mathf.Sin(_phase), c = Mathf.Cos(_phase);

            // Body bob (twice per stride) + stand-still breath.
            float bob = Mathf.Abs(c) * 0.035f * walk * (1f + run);
            float breath = Mathf.Sin(_t * 1.7f) * 0.006f * (1f - walk);
            float crouchDrop = _crouchW * _legLen * 0.38f;

            // Landing: a sharp dip after a jump/fall (bend the knees to absorb it).
            float dip = 0f;
            if (_land >= 0f)
            {
                _land += dt;
                // The dip is a half sine over 0.28 s, peaking at 0.12 after 0.14 s.
                dip = Mathf.Sin(Mathf.Clamp01(_land / 0.28f) * Mathf.PI) * 0.12f;
                if (_land > 0.28f) _land = -1f;
            }
            _hips.position += up * (bob + breath - crouchDrop - dip);

            // Dance: hips sway sideways and bounce to the beat.
            float beat = _t * 6.6f;
            if (dance > 0f)
            {
                _hips.position += (right * Mathf.Sin(beat * 0.5f) * 0.06f + up * (Mathf.Abs(Mathf.Sin(beat)) * 0.045f - 0.05f)) * dance;
                _hips.rotation = Quaternion.AngleAxis(Mathf.Sin(beat * 0.5f) * 16f * dance, up) * Quaternion.AngleAxis(Mathf.Sin(beat * 0.5f) * 6f * dance, fwd) * _hips.rotation;
            }
            _hips.rotation = Quaternion.AngleAxis(s * 6f * walk, up) * _hips.rotation;  // hip sway

            // Chest lean forward, more at a run and while crouched.
            float lean = 4f * walk + 10f * run * walk + 22f * _crouchW;
            if (_spine) _spine.rotation = Quaternion.AngleAxis(lean * 0.6f, right) * Quaternion.AngleAxis(-s * 9f * walk, up) * _spine.rotation;
            if (_chest) _chest.rotation = Quaternion.AngleAxis(lean * 0.4f + Mathf.Sin(_t * 1.7f) * 1.2f, right) * _chest.rotation;

            // Legs: opposite phases. Pitch is expressed as an aim vector from the upper to
            // the lower bone, preserving each bone's calibrated twist/rest orientation.
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1 : 1;
                float ph = i == 0 ? s : -s;                        // L forward with +s
                float ch = i == 0 ? c : -c;
                float thigh = ph * swing;
                // The knee bends only in the half cycle where this leg swings back.
                float knee = Mathf.Max(0f, -ch) * (25f + 45f * run) * walk; // bend when swinging back
                thigh += _crouchW * 70f;
                knee += _crouchW * 110f;

                // Flight: legs tucked up.
                thigh += _airW * (i == 0 ? 50f : 15f) * (vSpeed > 0f ? 1f : 0.6f);
                knee += _airW * (i == 0 ? 80f : 45f);
                if (dip > 0f) { thigh += dip * 160f; knee += dip * 300f; } // landing: knees bent

                // Dance: bouncing, knees lifted.
                if (dance > 0f)
                {
                    float bounce = Mathf.Abs(Mathf.Sin(beat));
                    thigh += dance * (14f + 6f * bounce);
                    knee += dance * (26f + 10f * bounce);
                }

                Aim(_uLeg[i], _lLeg[i], Dir(down, fwd, thigh, right * side, 0.04f));
                // The shin is aimed at thigh minus knee, so a positive knee angle bends it
                // backward relative to the thigh.
                Aim(_lLeg[i], _foot[i], Dir(down, fwd, thigh - knee));
                if (_foot[i] && _foot[i].childCount > 0)
                {
                    // Toe lift scales with the leg swinging forward.
                    Aim(_foot[i], _foot[i].GetChild(0), (fwd + down * (0.35f + Mathf.Max(0f, ch) * 0.3f * walk)).normalized);
                }
            }

            // Arms.
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1 : 1;
                float sw = (i == 0 ? -s : s) * swing * 0.8f;       // arms oppose legs
                float drop = 12f + 35f * run * walk + 15f * _crouchW;  // elbow bend
                float spread = 0.18f + 0.1f * _airW;               // sideways spread
                // Overrides are applied in order: attack, talk, use, air, film, dance. A later one
                // blends over the earlier ones, so dance wins.
                if (i == 1 && _attack >= 0f)    // attacking (right) arm raised
                {
                    float a = Mathf.Sin(Mathf.Clamp01(_attack / 0.45f) * Mathf.PI);
                    sw = Mathf.Lerp(sw, 85f, a);
                    drop = Mathf.Lerp(drop, 5f, a);
                    spread = 0.05f;
                }
                if (i == 1 && _talkW > 0f)      // talking: right arm gestures
                {
                    sw = Mathf.Lerp(sw, 35f + Mathf.Sin(_t * 3f) * 12f, _talkW);
                    drop = Mathf.Lerp(drop, 70f, _talkW);
                }
                if (_use >= 0f)                 // reaching to use (keys/dig): arm forward-down
                {
                    float a = Mathf.Sin(Mathf.Clamp01(_use / 0.6f) * Mathf.PI);
                    sw = Mathf.Lerp(sw, 55f, a);
                    drop = Mathf.Lerp(drop, 20f, a);
                }
                if (_airW > 0f) { sw = Mathf.Lerp(sw, -20f, _airW * 0.6f); }
                if (i == 1 && film > 0f)        // right arm raised forward
                {
                    sw = Mathf.Lerp(sw, 78f, film);
                    drop = Mathf.Lerp(drop, 38f, film);
                    spread = Mathf.Lerp(spread, 0.08f, film);
                }
                if (dance > 0f)
                {
                    // Arms wave up and down, alternating.
                    sw = Mathf.Lerp(sw, 100f + Mathf.Sin(beat + i * Mathf.PI) * 65f, dance);
                    drop = Mathf.Lerp(drop, 45f + Mathf.Sin(beat * 2f + i) * 35f, dance);
                    spread = Mathf.Lerp(spread, 0.5f, dance);
                }
                Aim(_uArm[i], _lArm[i], Dir(down, fwd, sw, right * side, spread));
                Aim(_lArm[i], _hand[i], Dir(down, fwd, sw + drop, right * side, spread * 0.5f));
            }

            // Timers advance after the arms have read them, so the first frame of a gesture shows
            // weight 0.
            if (_attack >= 0f)
            {
                _attack += dt;
                float a = Mathf.Sin(Mathf.Clamp01(_attack / 0.45f) * Mathf.PI);
                if (_chest) _chest.rotation = Quaternion.AngleAxis(-25f * a, up) * _chest.rotation; // winding up / striking
                if (_attack > 0.45f) _attack = -1f;
            }
            if (_use >= 0f)
            {
                _use += dt;
                float a = Mathf.Sin(Mathf.Clamp01(_use / 0.6f) * Mathf.PI);
                if (_spine) _spine.rotation = Quaternion.AngleAxis(35f * a, right) * _spine.rotation; // reaches down
                if (_use > 0.6f) _use = -1f;
            }
            if (_hit >= 0f)
            {
                _hit += dt;
                float a = Mathf.Sin(Mathf.Clamp01(_hit / 0.35f) * Mathf.PI);
                if (_spine) _spine.rotation = Quaternion.AngleAxis(-18f * a, right) * _spine.rotation; // flinch back
                if (_head) _head.rotation = Quaternion.AngleAxis(-15f * a, right) * _head.rotation;
                if (_hit > 0.35f) _hit = -1f;
            }

            // Head: idle look-around, talking nods.
            if (_head)
            {
                // The idle look-around fades out while walking and while film is raised.
                float yaw = Mathf.Sin(_t * 0.35f) * 8f * (1f - walk) * (1f - film) + Mathf.Sin(_t * 2.1f) * 4f * _talkW;
                if (dance > 0f) _head.rotation = Quaternion.AngleAxis(Mathf.Sin(beat) * 9f * dance, right) * _head.rotation;    // head bob to the beat
                _head.rotation = Quaternion.AngleAxis(yaw, up) * Quaternion.AngleAxis(Mathf.Sin(_t * 2.6f) * 3f * _talkW - lean * 0.3f, right) * _head.rotation;
            }

            // Death: fall backwards to the ground.
            if (dead)
            {
                // _deadT reaches 1 after about 0.56 s. The hips then lie tilted back 80° and
                // lowered by 0.75 leg length.
                _deadT = Mathf.Min(1f, _deadT + dt * 1.8f);
                _hips.rotation = Quaternion.AngleAxis(-80f * _deadT, right) * _hips.rotation;
                _hips.position += down * _legLen * 0.75f * _deadT;
            }
            else _deadT = 0f;
        }
    }
}
