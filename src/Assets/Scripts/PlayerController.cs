/*
 * Moves a player character each frame from input. Update turns crouch, sprint, swimming and
 * gravity into a velocity for the CharacterController, then handles fall damage, facing,
 * animation, footsteps, attacks, interaction targeting and death. While driving is set,
 * DriveUpdate runs in place of all that and pins the character to the vehicle. LateUpdate then
 * places the camera from the yaw, pitch and zoom that Update changed, after the body has moved.
 * Spawn builds the object and a separate camera object and sets cc, Anim, powers and cam, which
 * the other methods mostly use without null checks. UI code listens through PromptChanged and
 * Died.
 */
using System;
using UnityEngine;

namespace DalriVan
{
    /// <summary>
    /// Character controller: third-person movement with camera-relative input,
    /// jumping, crouching, swimming, stamina/sprint, driving, interaction,
    /// melee attacks and taking damage. Also runs the follow camera.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerController : MonoBehaviour
    {
        // Balance (units per second)
        public const float WalkSpeed = 2f, RunSpeed = 4.2f, SprintSpeed = 7f, CrouchSpeed = 1.6f;
        /// <summary>
        /// A jump reaches JumpHeight under Gravity, so Jump gives an initial speed of sqrt(2 * 18 *
        /// 1) = 6 units per second.
        /// </summary>
        public const float JumpHeight = 1f, Gravity = 18f;

        /// <summary>
        /// Its height and center are changed at runtime by crouching, so other code should not
        /// assume the 1.8 standing height.
        /// </summary>
        public CharacterController cc;
        public CharacterAnim Anim;
        public Powers powers;
        public Camera cam;
        /// <summary>
        /// Kept between 0 and GameState.MaxStamina; jumping, attacking and sprinting spend it, and
        /// it regenerates otherwise.
        /// </summary>
        public float stamina = 100;
        /// <summary>
        /// Any of controlsLocked, menuOpen or dead makes Locked true, which blocks movement input,
        /// camera rotation, actions and target selection.
        /// </summary>
        public bool controlsLocked, menuOpen, dead, crouching;
        public Drivable driving;
        float _lookIdle;
        public bool firstPerson;
        /// <summary>
        /// Recomputed every non-driving frame from height against the water level; it is not kept
        /// while driving.
        /// </summary>
        public bool Swimming { get; private set; }
        /// <summary>
        /// Units per second in world space, shared by Update, Jump, TakeDamage knockback and
        /// DriveUpdate.
        /// </summary>
        public Vector3 velocity;

        /// <summary>
        /// Raised with the new target's prompt text, or an empty string when there is no target.
        /// </summary>
        public event Action<string> PromptChanged;
        public event Action Died;

        public float Yaw => _yaw;

        /// <summary>
        /// Builds the character with its collider, animation, powers and a separate camera object.
        /// The camera pivot starts at standing eye height so the first camera frame does not sweep
        /// in from the origin.
        /// </summary>
        public static PlayerController Spawn(Vector3 pos, float yaw)
        {
            var go = new GameObject("Amar");
            go.transform.position = pos;
            var cc = go.AddComponent<CharacterController>();
            // The center sits at half the height so the capsule's bottom is at the object's
            // position; crouching keeps this rule.
            cc.height = 1.8f; cc.radius = 0.35f; cc.center = new Vector3(0, 0.9f, 0);
            cc.stepOffset = 0.35f; cc.slopeLimit = 50; cc.skinWidth = 0.04f;
            var pc = go.AddComponent<PlayerController>();
            pc.cc = cc;
            pc.Anim = go.AddComponent<CharacterAnim>(); pc.Anim.Load("Amar");
            Horns.Apply(pc.Anim);
            // Powers gets a back reference to this controller.
            pc.powers = go.AddComponent<Powers>(); pc.powers.p = pc;
            pc._yaw = yaw;
            pc.transform.rotation = Quaternion.Euler(0, yaw, 0);

            // Camera rig
            var camGo = new GameObject("Kamera");
            pc.cam = camGo.AddComponent<Camera>();
            pc.cam.fieldOfView = 62; pc.cam.nearClipPlane = 0.05f; pc.cam.farClipPlane = 300;
            camGo.AddComponent<AudioListener>();
            camGo.tag = "MainCamera";
            pc._camPivot = pos + Vector3.up * 1.55f;

            pc.stamina = GameState.MaxStamina;
            pc.firstPerson = Settings.FirstPerson;
            return pc;
        }

        // External camera hooks (view, cinematics)
        public void SetView(float yaw) { _yaw = yaw; }
        /// <summary>
        /// A non-null transform takes over the camera until it is set back to null.
        /// </summary>
        public void SetCinematic(Transform t) { _cinematic = t; }
        /// <summary>
        /// Subtracting the vertical input means upward input lowers the pitch. Pitch stays between
        /// -35 and 70 degrees.
        /// </summary>
        public void RotateCamera(Vector2 deltaDegrees) { _yaw += deltaDegrees.x; _pitch = Mathf.Clamp(_pitch - deltaDegrees.y, -35f, 70f); }

        public string animState = "idle";
        Transform _cinematic;
        Vector3 _camPivot;

        void Update()
        {
            // Returns while paused, so no input, stamina or death checks run.
            if (Time.timeScale == 0f) return;
            // Every time-based step below uses this scaled delta, so player-only time effects from
            // Powers change movement, regeneration and cooldowns together.
            float dt = Time.deltaTime * Powers.PlayerTimeFactor;

            var look = Controls.Look();
            if (!Locked) RotateCamera(look);

            // While driving, the rest of the frame is skipped, including the death check, which
            // DriveUpdate repeats.
            if (driving != null) { DriveUpdate(dt, look); return; }

            // Zoom (third person) and camera mode toggle
            if (!Locked)
            {
                // Zoom distance stays between 1.6 and 7 units.
                _zoom = Mathf.Clamp(_zoom - Controls.Zoom() * 0.004f, 1.6f, 7f);
                if (Controls.Pressed("kamera"))
                {
                    firstPerson = !firstPerson;
                    Settings.FirstPerson = firstPerson;
                }
            }

            // Movement intent in camera space
            var move = Locked ? Vector2.zero : Controls.Move();
            var fwd = Quaternion.Euler(0, _yaw, 0) * Vector3.forward;
            var right = Quaternion.Euler(0, _yaw, 0) * Vector3.right;
            // Input is made relative to the camera yaw, not the body's facing, so forward input
            // always moves away from the camera.
            Vector3 wishDir = fwd * move.y + right * move.x;

            // Crouch
            bool wantCrouch = !Locked && Controls.Held("cucanj");
            // Standing up only happens when CanStand finds no overhead obstacle. Otherwise the
            // player stays crouched until it is clear.
            if (wantCrouch != crouching)
            {
                if (wantCrouch || CanStand())
                {
                    crouching = wantCrouch;
                    cc.height = crouching ? 1.1f : 1.8f;
                    cc.center = new Vector3(0, cc.height / 2f, 0);
                }
            }

            bool sprint = !Locked && Controls.Held("sprint") && !crouching && move.magnitude > 0.3f && stamina > 1f;
            // With crouch and sprint off, stick input under 0.55 walks at 2 and larger input runs
            // at 4.2. A light push of 0.5 gives 2 units per second before the multipliers.
            float targetSpeed = crouching ? CrouchSpeed : sprint ? SprintSpeed : move.magnitude < 0.55f ? WalkSpeed : RunSpeed;
            targetSpeed *= GameState.SpeedMultiplier * (powers ? powers.SpeedMultiplier : 1f);

            // Water
            float waterY = OpenWorld.WaterLevel - 1.15f;
            // The character counts as swimming once it is 1.15 units below the water level, and
            // never while indoors.
            Swimming = transform.position.y < waterY && !Interior.Inside;
            if (Swimming) { targetSpeed = Mathf.Min(targetSpeed, 2.6f); sprint = false; }

            // Accelerate / decelerate horizontally
            var hVel = new Vector3(velocity.x, 0, velocity.z);
            // Air control is much weaker. When grounded and running, the speed changes by 14 * 4.2
            // = 58.8 units per second per second, but only by 4 * 4.2 = 16.8 in the air.
            float accel = (cc.isGrounded || Swimming) ? 14f : 4f;
            // Input under about 0.83 in strength scales the target speed down, so partial input
            // gives a slower goal.
            hVel = Vector3.MoveTowards(hVel, wishDir * targetSpeed * Mathf.Min(1f, move.magnitude * 1.2f), accel * targetSpeed * dt);
            velocity.x = hVel.x; velocity.z = hVel.z;

            // Vertical
            if (Swimming)
            {
                // A spring toward the float height. Being 1 unit under it gives 4, which is
                // clamped to the 3 units per second upward limit.
                velocity.y = Mathf.Clamp((waterY - transform.position.y) * 4f, -2f, 3f);
                if (!Locked && Controls.Pressed("skok") && transform.position.y > waterY - 0.4f)
                    velocity.y = 4.5f;
            }
            else if (cc.isGrounded)
            {
                // A small downward speed is kept on the ground so the controller stays grounded on
                // slopes and steps.
                if (velocity.y < 0f) velocity.y = -2f;
                // The stamina check happens here, but Jump itself takes 12 and floors at zero.
                if (!Locked && !crouching && Controls.Pressed("skok") && stamina >= 6f) { Jump(); }
            }
            else velocity.y -= Gravity * dt;

            // Stamina
            if (sprint && hVel.magnitude > 1f) stamina = Mathf.Max(0, stamina - 24f * dt);
            else stamina = Mathf.Min(GameState.MaxStamina, stamina + GameState.StaminaRegen * dt);

            // The speed is saved before Move because the landing check below needs the speed from
            // before touchdown.
            _fallSpeed = velocity.y;
            cc.Move(velocity * dt);

            // Fall damage
            if (!_wasGrounded && cc.isGrounded && _fallSpeed < -13f && !Swimming)
            {
                // Only speed past 13 hurts. Landing at -17 gives (17 - 13) * 5 = 20 damage.
                GameState.Damage((-_fallSpeed - 13f) * 5f);
                Anim.DoHit();
            }
            _wasGrounded = cc.isGrounded;

            // Orient model toward travel direction
            float hs = new Vector3(velocity.x, 0, velocity.z).magnitude;
            if (hs > 0.2f)
            {
                var faceRot = Quaternion.LookRotation(new Vector3(velocity.x, 0, velocity.z));
                // Turns the body toward horizontal travel once it moves faster than 0.2.
                // Otherwise, when attacking or in first person, it turns to the camera yaw.
                transform.rotation = Quaternion.Slerp(transform.rotation, faceRot, dt * 10f);
            }
            else if (Anim.Attacking || firstPerson)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, _yaw, 0), dt * 15f);

            // Thresholds: above 5.5 is sprint, above 3 is run, above 0.3 is walk, and anything
            // less is idle.
            animState = Swimming ? "swim" : !cc.isGrounded ? "air" : crouching
                ? (hs > 0.3f ? "crouch_walk" : "crouch")
                : hs > 5.5f ? "sprint" : hs > 3f ? "run" : hs > 0.3f ? "walk" : "idle";
            Anim.Set(hs, cc.isGrounded || Swimming, Swimming ? 0 : velocity.y, crouching);

            Footsteps(hs);

            // --- Combat ----------------------------------------------------
            _attackCd -= dt;
            // The attack cooldown counts down every frame, including frames where the attack input
            // is locked.
            if (!Locked && Controls.Pressed("napad")) Attack();

            // Interaction target selection (highlight nearest in facing cone)
            UpdateTarget();
            if (!Locked && Controls.Pressed("interakcija")) Interact();

            // Health is read from GameState, and the dead flag makes Died fire only once.
            if (GameState.Health <= 0f && !dead)
            {
                dead = true;
                Anim.SetDead(true);
                Died?.Invoke();
            }
        }

        float _yaw, _attackCd;
        float _stepDist;
        float _fallSpeed;
        float _pitch = 12f, _zoom = 4f;
        bool Locked => controlsLocked || menuOpen || dead;

        /// <summary>
        /// Keeps the character riding the vehicle. Its velocity copies the rigidbody, or is zero if
        /// the rigidbody is kinematic, and crouch is cleared.
        /// </summary>
        void DriveUpdate(float dt, Vector2 look)
        {
            transform.position = driving.transform.position + Vector3.up * 0.25f;
            transform.rotation = Quaternion.Euler(0, driving.transform.eulerAngles.y, 0);
            velocity = driving.rb.isKinematic ? Vector3.zero : driving.rb.linearVelocity;
            animState = "idle";
            crouching = false;

            // When the player stops looking around, swing the camera back behind the vehicle
            _lookIdle = look.sqrMagnitude > 0.01f ? 0f : _lookIdle + dt;
            // After 1.2 seconds with no look input and more than 2 units of vehicle speed, the
            // camera swings behind the vehicle. When reversing faster than -1 it turns 180 degrees
            // to face the other way.
            if (_lookIdle > 1.2f && Mathf.Abs(driving.Speed) > 2f)
                _yaw = Mathf.LerpAngle(_yaw, driving.transform.eulerAngles.y + (driving.Speed < -1f ? 180f : 0f), dt * 2.2f);

            // No interaction target is allowed while driving, and the prompt is cleared once.
            if (target != null) { target = null; PromptChanged?.Invoke(""); }
            if (GameState.Health <= 0f && !dead)
            {
                // The vehicle is exited before the death animation and event.
                dead = true; driving.Exit(); Anim.SetDead(true); Died?.Invoke();
            }
        }

        /// <summary>
        /// Uses unscaled time so the camera keeps easing even when time is slowed.
        /// </summary>
        void LateUpdate() => UpdateCamera(Time.unscaledDeltaTime);

        public void Jump()
        {
            velocity.y = Mathf.Sqrt(2f * Gravity * JumpHeight);
            stamina = Mathf.Max(0, stamina - 12f);
        }

        /// <summary>
        /// The ray starts 1 unit up and checks 0.9 more, covering the space up to the 1.8 standing
        /// height.
        /// </summary>
        bool CanStand() => !Physics.Raycast(transform.position + Vector3.up * 1f, Vector3.up, 0.9f, ~0, QueryTriggerInteraction.Ignore);
        void UpdateCamera(float dt)
        {
            if (cam == null) return;
            Vector3 pivot = transform.position + Vector3.up * (driving ? 1.9f : crouching ? 1.05f : 1.55f);
            // Frame-rate independent smoothing: at 60 fps it moves about 21% of the way each
            // frame.
            _camPivot = Vector3.Lerp(_camPivot, pivot, 1f - Mathf.Exp(-dt * 14f));

            if (_cinematic != null)
            {
                cam.transform.position = Vector3.Lerp(cam.transform.position, _cinematic.position, 1f - Mathf.Exp(-dt * 3f));
                cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, _cinematic.rotation, 1f - Mathf.Exp(-dt * 3f));
                return;
            }

            var rot = Quaternion.Euler(_pitch, _yaw, 0);
            if (firstPerson && driving == null)
            {
                Vector3 eye = transform.position + Vector3.up * (crouching ? 1.0f : 1.65f) + transform.forward * 0.15f;
                cam.transform.SetPositionAndRotation(eye, rot);
                SetModelVisible(false);
            }
            else
            {
                SetModelVisible(true);
                Vector3 aim = _camPivot + rot * new Vector3(driving ? 0 : 0.45f, 0, 0);
                // Vehicles use a distance of at least 6.5, or the zoom plus 3.
                float wantDist = driving ? Mathf.Max(6.5f, _zoom + 3f) : _zoom;
                // Sphere cast so the camera doesn't end up inside terrain or buildings.
                Vector3 dir = ((aim - rot * Vector3.forward * wantDist) - _camPivot).normalized;
                // Only hits with a distance above zero count, so colliders that already overlap
                // the start sphere are ignored. The character's and the vehicle's own colliders
                // are skipped as well.
                float hit = float.MaxValue;
                foreach (var h in Physics.SphereCastAll(_camPivot, 0.25f, dir, wantDist + 0.45f, ~0, QueryTriggerInteraction.Ignore))
                {
                    if (h.collider.transform.IsChildOf(transform) || (driving && h.collider.transform.IsChildOf(driving.transform))) continue;
                    if (h.distance > 0 && h.distance < hit) hit = h.distance;
                }
                if (hit < float.MaxValue) wantDist = Mathf.Max(0.3f, hit - 0.2f);
                // The camera moves in at once to avoid clipping into walls, but eases back out.
                _camDist = wantDist < _camDist ? wantDist : Mathf.Lerp(_camDist, wantDist, 1f - Mathf.Exp(-dt * 6f));
                cam.transform.SetPositionAndRotation(aim - rot * Vector3.forward * _camDist, rot);
            }
        }

        public float CameraDistance => _camDist;
        float _camDist = 4;
        bool _wasGrounded = true, _modelVisible = true;

        void SetModelVisible(bool v)
        {
            // Returns early when nothing changed, so the renderer search does not run every frame.
            if (v == _modelVisible || Anim.model == null) return;
            _modelVisible = v;
            foreach (var r in Anim.model.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = v ? UnityEngine.Rendering.ShadowCastingMode.On
                                        : UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }

        void Footsteps(float hs)
        {
            // Leaving the ground or slowing below 0.5 resets the stride counter.
            if (!cc.isGrounded || hs < 0.5f) { _stepDist = 0f; return; }
            _stepDist += hs * Time.deltaTime * Powers.PlayerTimeFactor;
            // At 2 units per second with a 0.75 stride, a step plays about every 0.375 seconds.
            float stride = hs < 3f ? 0.75f : 1.3f;
            if (_stepDist < stride) return;
            _stepDist = 0f;
            string kind = "beton";
            if (Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, out var hit, 0.8f,
                                 ~0, QueryTriggerInteraction.Ignore))
            {
                var surf = hit.collider.GetComponent<Surface>();
                // With no Surface component on the hit collider, the sound keeps its default kind.
                if (surf) kind = surf.kind;
            }
            Audio.I.Play3D("korak_" + kind, transform.position, crouching ? 0.25f : 0.6f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        // --- Interaction ---------------------------------------------------

        public Interactable target;

        /// <summary>
        /// Picks the interactable with the lowest distance minus facing. Objects farther than
        /// InteractRange or 4.5 units away vertically are skipped, and so are objects past 0.8
        /// units that neither the body nor the camera faces.
        /// </summary>
        void UpdateTarget()
        {
            Interactable best = null;
            float bestScore = float.MaxValue;
            if (!Locked)
            {
                Vector3 view = cam.transform.forward; view.y = 0; view.Normalize();
                foreach (var it in Interactable.All)
                {
                    if (it == null || !it.CanInteract) continue;
                    if (Mathf.Abs(it.Point.y - transform.position.y) > 4.5f) continue;
                    Vector3 to = it.Point - transform.position; to.y = 0;
                    float d = to.magnitude;
                    if (d > GameState.InteractRange) continue;
                    // Facing by either the body or the camera counts, so looking at an object is
                    // enough.
                    float facing = Mathf.Max(Vector3.Dot(transform.forward, to.normalized),
                                             Vector3.Dot(view, to.normalized));
                    if (d > 0.8f && facing < 0.1f) continue;
                    // An object 2 units away and faced straight on scores 1. One 1.5 units away
                    // with facing 0.2 scores 1.3, so the first one wins.
                    float score = d - facing; // closest and most-facing wins
                    if (score < bestScore) { bestScore = score; best = it; }
                }
            }
            if (best != target)
            {
                target = best;
                PromptChanged?.Invoke(best ? best.Prompt : "");
            }
        }

        public void RefreshPrompt() { if (target) PromptChanged?.Invoke(target.Prompt); }

        public void Interact()
        {
            if (target == null) return;
            var it = target;
            // The target is cleared before calling Interact, so the next UpdateTarget chooses
            // again and the prompt refreshes after the interaction.
            target = null;
            it.Interact(this);
            PromptChanged?.Invoke("");
        }

        // --- Attack --------------------------------------------------------

        public int attackCount;

        public void Attack()
        {
            if (_attackCd > 0f || stamina < 5f || dead) return;
            // Cooldown is 0.55 seconds scaled by the Powers multiplier, which the countdown in
            // Update reduces.
            _attackCd = 0.55f * (powers ? powers.AttackCooldownMultiplier : 1f);
            attackCount++;
            stamina = Mathf.Max(0, stamina - 10f);
            // Face the direction you're swinging
            if (new Vector3(velocity.x, 0, velocity.z).magnitude < 0.3f)
                transform.rotation = Quaternion.Euler(0, _yaw, 0);
            Anim.DoAttack();
            if (powers && powers.invisActive) powers.EndInvisible("Napad je otkrio Amara.");
            Audio.I.Play3D("zamah", transform.position + Vector3.up, 0.6f, 1f);
            // The damage check is delayed by 0.18 seconds of scaled time to line up with the
            // swing, and it uses the facing at that moment.
            Invoke(nameof(ApplyHit), 0.18f);
        }

        void ApplyHit()
        {
            // Enemies close by in a cone in front of the player are hit
            foreach (var e in Enemy.All)
            {
                if (e == null || e.IsDead) continue;
                Vector3 to = e.transform.position - transform.position; to.y = 0;
                if (to.magnitude >= 1.9f) continue;
                // A dot above 0.3 means within about 72 degrees either side of forward, and the
                // reach is 1.9 units.
                if (Vector3.Dot(transform.forward, to.normalized) <= 0.3f) continue;
                e.TakeDamage(GameState.AttackDamage, transform.position);
            }
        }

        public void TakeDamage(float amount, Vector3 from)
        {
            if (dead) return;
            if (driving) amount *= 0.5f; // the vehicle absorbs half
            // The reductions stack. Driving with a shield takes 0.5 * 0.4 = 0.2 of the damage, so
            // a 50 hit becomes 10.
            if (powers && powers.TryShield(from)) amount *= 0.4f;
            GameState.Damage(amount);
            Anim.DoHit();
            Vector3 k = transform.position - from; k.y = 0;
            // If the source is at the player's own position, the horizontal direction normalizes
            // to zero, leaving only the upward push.
            if (!driving) velocity += k.normalized * 4f + Vector3.up * 2f; // knockback
            Audio.I.Play3D("udarac", transform.position + Vector3.up, 1.0f, 0.8f);
        }
    }
}
