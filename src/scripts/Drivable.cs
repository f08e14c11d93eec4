/*
 * An enterable vehicle with arcade driving. Enter and Exit hand the player in and out and switch
 * the rigidbody between dynamic and kinematic. With a driver, FixedUpdate turns the input into
 * forces and yaw. Without one, it follows positions from ApplyRemote for one second, or slows down
 * and parks. Update spins the wheels and listens for the exit key, LateUpdate tilts the
 * "karoserija" child to the ground, and collisions damage enemies or the player. The _enterFrame
 * and _exitFrame guards stop the same key press from both entering and exiting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    /// <summary>Vozilo na koje se može ući (auto, autobus...). Arkadna vožnja.</summary>
    public class Drivable : Interactable
    {
        /// <summary>
        /// Each instance removes itself from this list in OnDestroy.
        /// </summary>
        public static readonly List<Drivable> Registry = new List<Drivable>();

        public Rigidbody rb;
        public bool broken;
        public int type;          // 4 = autobus
        public int index;
        public PlayerController driver;
        public float width = 1.8f, length = 4.4f, maxSpeed = 28f;
        public float wheelR = 0.33f;
        public Transform[] wheelSpin, wheelSteer;
        float _spin, _steerVis;
        public float Speed { get; private set; }
        float steerIn;
        AudioSource _engine;
        float _idleT;
        /// <summary>
        /// Starts at -10 so that CanInteract is true from frame 0.
        /// </summary>
        int _exitFrame = -10;

        float _remoteT = -1f, _remoteYaw;
        Vector3 _remotePos;

        NavMeshObstacle _obs;
        Transform _body;

        void Awake() => _obs = GetComponent<NavMeshObstacle>();
        void OnDestroy() { Registry.Remove(this); }

        /// <summary>
        /// Blocks re-entry for two frames after Exit, so the press that exited is not also read as
        /// an enter.
        /// </summary>
        public override bool CanInteract => driver == null && Time.frameCount > _exitFrame + 2;
        public override Vector3 Point => transform.position + Vector3.up * 0.8f;
        public override string Prompt => broken ? (type == 4 ? "Autobus je pokvaren" : "Auto je pokvareno (probušene gume)") : (type == 4 ? "Uđi u autobus" : "Uđi u auto");

        public override void Interact(PlayerController p)
        {
            if (Time.frameCount <= _exitFrame + 2) return;
            if (broken) { GameState.Say("Ovo vozilo ne može voziti — gume su probušene, a motor zarđao."); return; }
            Enter(p);
        }

        int _enterFrame;

        public void Enter(PlayerController p)
        {
            _enterFrame = Time.frameCount;
            driver = p; p.driving = this;
            // The CharacterController is off while driving, so it does not push against the car
            // and Exit can set the player's position directly.
            p.cc.enabled = false;
            p.Anim.model?.gameObject.SetActive(false);
            if (p.powers && p.powers.lampOn) { p.powers.cooldown.Clear(); p.powers.ToggleLamp(); }
            // Makes the body dynamic so the driving forces take effect. Parking makes it kinematic
            // again.
            rb.isKinematic = false;
            // The obstacle is off while driving so navigation does not carve around a moving car.
            // It is turned back on when the car parks.
            if (_obs) _obs.enabled = false;
            // vozilo iz dijela svijeta prelazi pod VehiclesRoot
            if (OpenWorld.I != null && transform.parent && transform.parent.GetComponentInParent<OpenWorld>() && transform.parent != OpenWorld.I.VehiclesRoot)
                transform.SetParent(OpenWorld.I.VehiclesRoot, true);
            // The engine AudioSource is created on first entry only, so its volume reflects the
            // settings at that moment.
            EnsureEngine();
            _engine.Play();
            GameState.Say(Settings.IsMobile ? "Vožnja: palica = gas i volan, dugme E = izlaz." : "Vožnja: W/S gas i kočnica · A/D volan · SPACE ručna · E izlaz");
            Audio.I.Play3D("vrata", transform.position, 0.6f, 1.4f);
            if (!Autoskola.Licensed && !Autoskola.IsExamCar(this))
                GameState.Say("Nemaš vozačku dozvolu! Za legalnu vožnju upiši autoškolu u gradu (ljekarsko → upis → teorija → vožnja).");
        }

        public void Exit()
        {
            if (driver == null) return;
            _exitFrame = Time.frameCount;
            var p = driver; driver = null; p.driving = null;
            // Exit points sit half the width plus 0.7 m to each side. For width 1.8 that is 1.6 m.
            // The roof, 2.4 m up, is used when both sides are blocked.
            Vector3 left = transform.position - transform.right * (width / 2f + 0.7f);
            Vector3 right = transform.position + transform.right * (width / 2f + 0.7f);
            Vector3 spot = FreeSpot(left) ? left : (FreeSpot(right) ? right : transform.position + Vector3.up * 2.4f);
            // Keeps the spot no lower than the car and 0.1 m above it.
            spot.y = Mathf.Max(spot.y, transform.position.y) + 0.1f;
            p.transform.position = spot;
            p.transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            p.velocity = Vector3.zero; p.cc.enabled = true; p.Anim.model?.gameObject.SetActive(true);
            if (_engine) _engine.Stop();
            _idleT = 0;
            Audio.I.Play3D("vrata", transform.position, 0.6f, 1.2f);
        }

        /// <summary>
        /// Tests a capsule of radius 0.35 from 0.5 to 1.5 m above pos against all layers, ignoring
        /// triggers.
        /// </summary>
        static bool FreeSpot(Vector3 pos) => !Physics.CheckCapsule(pos + Vector3.up * 0.5f, pos + Vector3.up * 1.5f, 0.35f, ~0, QueryTriggerInteraction.Ignore);

        void EnsureEngine()
        {
            if (_engine != null) return;
            _engine = gameObject.AddComponent<AudioSource>();
            _engine.clip = EngineClip; _engine.loop = true; _engine.spatialBlend = 0.6f;
            _engine.volume = 0.35f * Settings.VolSfx * Settings.VolMaster; _engine.minDistance = 4; _engine.maxDistance = 40;
        }

        static AudioClip _engineClip;
        /// <summary>
        /// Built once and cached in a static, so every vehicle shares one clip.
        /// </summary>
        static AudioClip EngineClip
        {
            get
            {
                if (_engineClip) return _engineClip;
                // One second of mono audio at 22050 Hz, played on loop.
                int sr = 22050, n = sr;
                var data = new float[n];
                for (int i = 0; i < n; i++)
                {
                    float t = i / (float)sr; float f = 55f;
                    // 2·(x − floor(x + 0.5)) is a sawtooth in [−1, 1]. Here it runs at 55 Hz, the
                    // next line at 110 Hz, with a 27.5 Hz sine and a little noise.
                    float saw = 2f * (t * f - Mathf.Floor(t * f + 0.5f));
                    float saw2 = 2f * (t * f * 2 - Mathf.Floor(t * f * 2 + 0.5f));
                    float sine = Mathf.Sin(t * Mathf.PI * 2 * 27.5f);
                    data[i] = (saw * 0.35f + saw2 * 0.15f + sine * 0.3f) * 0.6f + (Random.value - 0.5f) * 0.04f;
                }
                _engineClip = AudioClip.Create("motor", n, 1, sr, false); _engineClip.SetData(data, 0); return _engineClip;
            }
        }

        void Update()
        {
            // ---- vizelne: rotiranje točkova i volan ----
            if (wheelSpin != null && wheelSpin.Length > 0)
            {
                // Wheels keep updating while the steering angle is still easing back, then stop
                // once both speed and steer are near zero.
                if (Mathf.Abs(Speed) > 0.05f || Mathf.Abs(_steerVis) > 0.5f)
                {
                    // Converts linear speed to roll angle. For example, 10 m/s with wheelR 0.33 is
                    // about 30.3 rad/s, or roughly 1736° per second.
                    _spin += Speed / wheelR * Mathf.Rad2Deg * Time.deltaTime;
                    // Full input shows a 28° steering angle, which eases to 0 after the driver
                    // leaves.
                    _steerVis = Mathf.Lerp(_steerVis, (driver != null ? steerIn * 28f : 0f), Time.deltaTime * 8f);
                    foreach (var w in wheelSpin) if (w) w.localRotation = Quaternion.Euler(_spin, 0, 0);
                    foreach (var w in wheelSteer) if (w) w.localRotation = Quaternion.Euler(0, _steerVis, 0);
                }
            }
            if (driver != null)
            {
                if (driver.dead) { Exit(); return; }
                // The _enterFrame guard keeps the press that entered from exiting at once.
                if (!driver.menuOpen && Time.frameCount > _enterFrame + 1 && Controls.Pressed("interakcija")) { Exit(); return; }
                // Pitch goes from 0.75 at rest to 2.15 at maxSpeed, in either direction.
                if (_engine) _engine.pitch = 0.75f + Mathf.Abs(Speed) / maxSpeed * 1.4f;
            }
        }

        // ---- telo koje se nagiba po terenu ----
        void LateUpdate()
        {
            // Parked cars skip the tilt.
            if (driver == null && rb.isKinematic) return;
            if (_body == null) _body = transform.Find("karoserija");
            if (_body == null) return;
            var target = Quaternion.identity;
            // Probes sit 0.35·length ahead of and behind the centre: 1.54 m each for length 4.4,
            // 3.08 m apart. Each is cast from 1.2 m up, 3 m down.
            if (Physics.Raycast(transform.position + transform.forward * length * 0.35f + Vector3.up * 1.2f, Vector3.down, out var hf, 3f, ~0, QueryTriggerInteraction.Ignore)
                && Physics.Raycast(transform.position - transform.forward * length * 0.35f + Vector3.up * 1.2f, Vector3.down, out var hb, 3f, ~0, QueryTriggerInteraction.Ignore))
            {
                // For a 0.5 m height difference over 3.08 m, atan gives about 9.2°. The angle is
                // negated and clamped to ±25°. If either ray misses, the body eases back to level.
                float pitch = Mathf.Atan2(hf.point.y - hb.point.y, length * 0.7f) * Mathf.Rad2Deg;
                target = Quaternion.Euler(-Mathf.Clamp(pitch, -25, 25), 0, 0);
            }
            _body.localRotation = Quaternion.Slerp(_body.localRotation, target, Time.deltaTime * 8f);
        }

        float _waterMsgT;
        void FixedUpdate()
        {
            // Forward component of velocity, or 0 when kinematic.
            Speed = Vector3.Dot(rb.isKinematic ? Vector3.zero : rb.linearVelocity, transform.forward);
            // ---- auto u vodi: usporava, a vozač dobija poruku ----
            if (!rb.isKinematic && transform.position.y < OpenWorld.WaterLevel - 0.6f)
            {
                // A dynamic car more than 0.6 m below water level loses 10% of its velocity each
                // physics step. The message repeats at most every 5 s, and the driving forces are
                // skipped.
                rb.linearVelocity *= 0.9f;
                if (driver != null && Time.time > _waterMsgT) { _waterMsgT = Time.time + 5f; GameState.Say("Auto je u vodi! Izađi (E) i plivaj do obale."); }
                return;
            }
            if (driver == null)
            {
                // For one second after the last ApplyRemote, the car is kinematic and moves 25% of
                // the way to the network pose each step.
                if (Time.time - _remoteT < 1f) // pozicija stigla mrežom (ApplyRemote)
                {
                    rb.isKinematic = true;
                    rb.MovePosition(Vector3.Lerp(rb.position, _remotePos, 0.25f));
                    rb.MoveRotation(Quaternion.Slerp(rb.rotation, Quaternion.Euler(0, _remoteYaw, 0), 0.25f));
                    return;
                }
                if (!rb.isKinematic)
                {
                    // A driverless car slows with −1.5·v. It parks once it has been idle for more
                    // than 1 s and is moving under 0.2 m/s. _idleT is reset only in Exit.
                    rb.AddForce(-rb.linearVelocity * 1.5f, ForceMode.Acceleration);
                    _idleT += Time.fixedDeltaTime;
                    if (rb.linearVelocity.magnitude < 0.2f && _idleT > 1f)
                    {
                        rb.isKinematic = true;          // parkiran auto: ne jede fiziku, ne "uskače"
                        if (_obs) _obs.enabled = true;  // navigacija ga zaobilazi
                    }
                }
                else if (_obs) _obs.enabled = true;  // mrežne pozicije više ne stižu: opet parkiran
                return;
            }
            bool uiOpen = driver.menuOpen;
            Vector2 mv = uiOpen ? Vector2.zero : Controls.Move();
            bool handbrake = !uiOpen && Controls.Held("skok");
            float dt = Time.fixedDeltaTime;
            Vector3 v = rb.linearVelocity;
            float fwd = Vector3.Dot(v, transform.forward);
            float side = Vector3.Dot(v, transform.right);
            // Grounded when the ray reaches 0.5 m below the pivot. In the air no forces apply, but
            // Speed and steerIn are still updated.
            bool grounded = Physics.Raycast(transform.position + Vector3.up * 0.6f, Vector3.down, 1.1f, ~0, QueryTriggerInteraction.Ignore);
            if (grounded)
            {
                float gas = mv.y;
                float accel = type == 4 ? 5f : 11f; // autobus se sporije ubrzava
                if (gas > 0.05f)
                {
                    // Gas while rolling backwards faster than 0.5 m/s pushes hard at 18 m/s².
                    // Otherwise thrust fades as speed rises: a car at 14 of 28 m/s with full gas
                    // gets 11·0.7 = 7.7 m/s².
                    if (fwd < -0.5f) rb.AddForce(transform.forward * 18f, ForceMode.Acceleration);
                    else if (fwd < maxSpeed) rb.AddForce(transform.forward * accel * gas * (1f - fwd / maxSpeed * 0.6f), ForceMode.Acceleration);
                }
                else if (gas < -0.05f)
                {
                    // Braking is the same 18 m/s². Reverse uses 60% of the acceleration and only
                    // below 35% of maxSpeed, which is 9.8 m/s for 28.
                    if (fwd > 0.5f) rb.AddForce(-transform.forward * 18f, ForceMode.Acceleration); // kočenje
                    else if (fwd > -maxSpeed * 0.35f) rb.AddForce(transform.forward * accel * 0.6f * gas, ForceMode.Acceleration);
                }
                else rb.AddForce(-transform.forward * fwd * 0.5f, ForceMode.Acceleration);
                // Sideways velocity is damped at 9/s. The handbrake drops this to 1.4 so the car
                // slides, and adds forward drag.
                float grip = handbrake ? 1.4f : 9.0f;
                rb.AddForce(-transform.right * side * grip, ForceMode.Acceleration);
                if (handbrake) rb.AddForce(-transform.forward * fwd * 1.6f, ForceMode.Acceleration);
                // The turn rate falls from 95°/s at rest to 55°/s at maxSpeed, and the handbrake
                // multiplies it by 1.5.
                float turnRate = Mathf.Lerp(95, 55, Mathf.Abs(fwd) / maxSpeed) * (handbrake ? 1.5f : 1f);
                // The fwd/5 factor makes steering zero at standstill, reverses it when backing,
                // and gives full effect at 5 m/s or more. For example, at 2.5 m/s with full input:
                // about 91.4·0.5 ≈ 45.7°/s.
                float yawStep = mv.x * turnRate * Mathf.Clamp(fwd / 5f, -1f, 1f) * dt;
                rb.MoveRotation(rb.rotation * Quaternion.Euler(0, yawStep, 0));
            }
            Speed = fwd;
            steerIn = mv.x;
        }

        public void ApplyRemote(Vector3 pos, float yaw)
        {
            // Network poses are ignored while the car is driven locally. Accepting one turns off
            // the obstacle so the car can move.
            if (driver != null) return;
            _remotePos = pos; _remoteYaw = yaw; _remoteT = Time.time;
            if (_obs) _obs.enabled = false;
        }

        void OnCollisionEnter(Collision c)
        {
            // Only a driven car deals or takes impact damage.
            if (driver == null) return;
            float imp = c.relativeVelocity.magnitude;
            var e = c.collider.GetComponentInParent<Enemy>();
            if (e != null && !e.IsDead && imp > 4f)
            {
                // Impacts over 4 m/s hurt a live enemy at 9× the impact speed. At 10 m/s that is
                // 90 damage, with 8 units of knockback plus 2 upward. Slower enemy hits do
                // nothing.
                e.TakeDamage(imp * 9f, transform.position);
                e.Knockback((e.transform.position - transform.position).normalized * imp * 0.8f + Vector3.up * 2f);
                Audio.I.Play3D("udarac", c.contacts[0].point, 1f, 0.7f);
            }
            else if (imp > 9f && e == null)
            {
                Audio.I.Play3D("udarac", c.contacts.Length > 0 ? c.contacts[0].point : transform.position, 1f, 0.5f);
                // Hitting a non-enemy above 16 m/s damages the player by 2 per m/s over 16. At 20
                // m/s that is 8.
                if (imp > 16f) GameState.Damage((imp - 16f) * 2f);
            }
        }
    }
}
