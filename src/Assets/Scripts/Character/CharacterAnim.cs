/*
 * Loads a character model by name from Resources under this object, or builds a dark,
 * collider-less capsule when no prefab exists. It then drives the model in one of two ways. If the
 * model has the expected bones, a ProceduralHumanoid poses them every LateUpdate. Otherwise
 * parameters and triggers go to the Animator controller. Callers invoke Load once, call Set every
 * frame and call the action and state methods on events; afterTick runs after the procedural pose
 * so it can override it, and frozen skips both.
 */
using System;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Učitava model lika (Resources/Likovi/ime) + opći Animator; bez modela —
    /// siva kapsula (čisto vizualno).</summary>
    public class CharacterAnim : MonoBehaviour
    {
        public Animator animator;
        public Transform model;
        [NonSerialized] public ProceduralHumanoid proc;

        /// <summary>
        /// Parameter names are hashed once so the per-frame Set calls avoid string lookups.
        /// </summary>
        static readonly int Speed = Animator.StringToHash("Speed");
        static readonly int Grounded = Animator.StringToHash("Grounded");
        static readonly int VSpeed = Animator.StringToHash("VSpeed");
        static readonly int Crouch = Animator.StringToHash("Crouch");
        static readonly int Attack = Animator.StringToHash("Attack");
        static readonly int Hit = Animator.StringToHash("Hit");
        static readonly int UseT = Animator.StringToHash("Use");
        static readonly int Dead = Animator.StringToHash("Dead");
        static readonly int Talk = Animator.StringToHash("Talk");
        /// <summary>
        /// Seconds left in the attack window. DoAttack sets it to 0.5 and only Set counts it down,
        /// so Attacking stays true until Set has run for about half a second.
        /// </summary>
        float _attackT;
        /// <summary>Pozove se nakon ProceduralHumanoid.Tick() (u LateUpdate), da pregazi animaciju.</summary>
        public System.Action afterTick;
        /// <summary>Zamrzava animaciju (LateUpdate se preskače, npr. igrač u vozilu).</summary>
        public bool frozen;

        /// <summary>
        /// Returns true only when a prefab was found, so callers can tell a real model from the
        /// placeholder capsule.
        /// </summary>
        public bool Load(string name)
        {
            var prefab = Resources.Load<GameObject>("Likovi/" + name);
            GameObject go;
            if (prefab != null)
            {
                go = Instantiate(prefab, transform);
            }
            else
            {
                // Nema modela — kapsula kao čisto vizualna zamjena.
                go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                // The primitive comes with a collider, and destroying it keeps the placeholder
                // from taking part in physics.
                Destroy(go.GetComponent<Collider>());
                go.transform.SetParent(transform, false);
                // The capsule primitive is 2 units tall and centred on its origin, so a 0.9 Y
                // scale makes it 1.8 tall and lifting it by 0.9 puts its bottom at the parent's
                // origin.
                go.transform.localPosition = Vector3.up * 0.9f;
                go.transform.localScale = new Vector3(0.7f, 0.9f, 0.7f);
                go.GetComponent<MeshRenderer>().sharedMaterial =
                    Mats.Solid(new Color(0.15f, 0.15f, 0.17f), 0.3f, 0f, false);
            }
            go.name = "Model_" + name;
            // Only a prefab is reset to the origin; the capsule keeps its 0.9 lift.
            if (prefab != null) go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            model = go.transform;
            animator = go.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                var ctrl = Resources.Load<RuntimeAnimatorController>("Animacije/LikKontroler");
                // If the shared controller is missing, any controller already on the prefab stays;
                // the Set and Trigger paths check for a null controller.
                if (ctrl != null) animator.runtimeAnimatorController = ctrl;
                animator.applyRootMotion = false;
                // Van kadra se ne pomiču kosti.
                animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }
            // Attach returns null when the bones are missing, and a null proc routes every other
            // method to the Animator path. When Attach succeeds it disables the model's Animator.
            if (prefab != null)
                proc = ProceduralHumanoid.Attach(go.transform);
            foreach (var r in go.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return prefab != null;
        }

        /// <summary>
        /// With proc set, the values are only stored and take effect at the next Tick in
        /// LateUpdate; the early return keeps the Animator unfed.
        /// </summary>
        public void Set(float speed, bool grounded, float vSpeed = 0f, bool crouch = false)
        {
            if (proc != null)
            {
                proc.speed = speed; proc.grounded = grounded;
                proc.vSpeed = vSpeed; proc.crouch = crouch;
                if (_attackT > 0f) _attackT -= Time.deltaTime;
                return;
            }
            if (animator == null || animator.runtimeAnimatorController == null) return;
            // A 0.1 s damp time smooths Speed instead of snapping it.
            animator.SetFloat(Speed, speed, 0.1f, Time.deltaTime);
            animator.SetBool(Grounded, grounded);
            animator.SetFloat(VSpeed, vSpeed);
            animator.SetBool(Crouch, crouch);
            if (_attackT > 0f) _attackT -= Time.deltaTime;
        }

        void Trigger(int id)
        {
            if (animator != null && animator.runtimeAnimatorController != null)
                animator.SetTrigger(id);
        }
        public void DoAttack() { _attackT = 0.5f; if (proc != null) proc.Attack(); else Trigger(Attack); }
        public void DoHit() { if (proc != null) proc.Hit(); else Trigger(Hit); }
        public void Use() { if (proc != null) proc.Use(); else Trigger(UseT); } // otključaj ključem, kopanje
        public void PickUp() { Use(); } // podizanje — ista gesta
        public bool Attacking => _attackT > 0f;

        /// <summary>
        /// Tick resets bones to their rest pose before posing them, so it runs in LateUpdate, after
        /// any other animation update. afterTick is invoked even when there is no proc.
        /// </summary>
        void LateUpdate()
        {
            if (frozen) return;
            if (proc != null)
            {
                proc.Tick();
            }
            afterTick?.Invoke();
        }

        /// <summary>
        /// Unlike the one-shot actions, talk and dead are sent to both paths whenever each one
        /// exists.
        /// </summary>
        public void SetTalk(bool v)
        {
            if (proc != null) proc.talk = v;
            if (animator != null && animator.runtimeAnimatorController != null)
                animator.SetBool(Talk, v);
        }

        public void SetDead(bool v)
        {
            if (proc != null) proc.dead = v;
            if (animator != null && animator.runtimeAnimatorController != null)
                animator.SetBool(Dead, v);
        }
    }
}
