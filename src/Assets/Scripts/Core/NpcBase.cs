/*
 * Provides dialogue data, text nodes with options that carry a next string and an optional
 * callback, and a base for NPC components. Setup builds an NPC at runtime: a capsule collider, a
 * character animation loaded by model name with a fallback, a NavMeshAgent, and a name label kept
 * facing the camera by Billboard. MoveTo drives the agent when it is on a NavMesh. Otherwise, if
 * freeMove is set, it steps straight at the target through FreeStep, which slides along walls and
 * follows the ground height. FreeStep stores its speed in _freeSpeed. Animate reads that value for
 * the animator when no agent is moving the NPC, then resets it.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

namespace DalriVan
{
    public class DialogOption
    {
        public string text;
        public string next;
        public System.Action action;
        public DialogOption(string text, string next, System.Action action = null)
        {
            this.text = text; this.next = next; this.action = action;
        }
    }

    public class DialogNode
    {
        public string text;
        public List<DialogOption> options = new();
        /// <summary>
        /// With params, callers list options inline; passing none leaves options empty.
        /// </summary>
        public DialogNode(string text, params DialogOption[] opts)
        {
            this.text = text;
            options.AddRange(opts);
        }
    }

    public abstract class NpcBase : MonoBehaviour
    {
        public string displayName = "NPC";
        public NavMeshAgent agent;
        public CharacterAnim anim;
        protected PlayerController player;
        // Gdje nema NavMesh-a, NPC i neprijatelji se kreću sami:
        // ravno prema cilju (prepreke javlja SphereCast), visina prema tlu
        public bool freeMove;
        /// <summary>
        /// One hit buffer shared by every NPC for GroundAt. Hits beyond 12 are not reported.
        /// </summary>
        private static readonly RaycastHit[] _gh = new RaycastHit[12];
        /// <summary>
        /// Speed of the latest FreeStep, consumed and zeroed by Animate.
        /// </summary>
        private float _freeSpeed;

        /// <summary>
        /// Adds new components on each call. The 1.8 m capsule with center 0.9 m spans from the
        /// feet to the head, and the label sits at 2.15 m, just above it.
        /// </summary>
        protected void Setup(string modelName, string label, Color labelColor, string fallback = "Amar")
        {
            displayName = label;
            var col = gameObject.AddComponent<CapsuleCollider>();
            col.height = 1.8f; col.radius = 0.35f; col.center = Vector3.up * 0.9f;

            anim = gameObject.AddComponent<CharacterAnim>();
            // A null fallback forces modelName even when no such resource exists under Likovi.
            if (Resources.Load<GameObject>("Likovi/" + modelName) != null || fallback == null) anim.Load(modelName);
            else anim.Load(fallback);

            agent = gameObject.AddComponent<NavMeshAgent>();
            agent.radius = 0.4f; agent.height = 1.8f; agent.speed = 1.6f; agent.angularSpeed = 540f;
            agent.acceleration = 12f; agent.stoppingDistance = 0.5f; agent.autoBraking = true;

            var lab = new GameObject("ime");
            // worldPositionStays false, so the 2.15 m offset below is relative to the NPC.
            lab.transform.SetParent(transform, false);
            lab.transform.localPosition = Vector3.up * 2.15f;
            var tm = lab.AddComponent<TextMesh>();
            tm.text = label; tm.characterSize = 0.05f; tm.fontSize = 48;
            tm.anchor = TextAnchor.MiddleCenter; tm.color = labelColor;
            lab.AddComponent<Billboard>();
        }

        /// <summary>
        /// Agent velocity is used only when the agent is enabled and on a NavMesh. An off-mesh NPC
        /// without freeMove animates at speed 0.
        /// </summary>
        protected void Animate()
        {
            float v = agent != null && agent.enabled && agent.isOnNavMesh ? agent.velocity.magnitude : 0f;
            if (freeMove && (agent == null || !agent.enabled || !agent.isOnNavMesh)) v = _freeSpeed;
            // Zeroed every call, so the walk animation stops on the first Animate after FreeStep
            // is no longer called.
            _freeSpeed = 0f;
            anim.Set(v, true, 0f, false);
        }

        // Visina tla ispod točke; zanemaruje same NPC-e i igrača.
        // Zraka kreće iznad točke, a pogoci više od 1.2 m iznad nje se preskaču.
        private float GroundAt(Vector3 p)
        {
            // The ray starts 2.5 m above p and runs 8 m, covering 2.5 m above to 5.5 m below. With
            // p.y = 10, a roof at 11.5 is skipped (above 11.2), and a floor at 10.1 beats ground
            // at 9 as the highest remaining hit.
            var n = Physics.RaycastNonAlloc(p + Vector3.up * 2.5f, Vector3.down, _gh, 8f, ~0, QueryTriggerInteraction.Ignore);
            float best = float.NegativeInfinity; bool hit = false;
            for (int i = 0; i < n; i++)
            {
                var h = _gh[i];
                if (h.collider.transform.IsChildOf(transform)
                    || h.collider.GetComponentInParent<NpcBase>() != null
                    || h.collider.GetComponentInParent<PlayerController>() != null
                    || h.point.y > p.y + 1.2f) continue;
                if (h.point.y > best) { best = h.point.y; hit = true; }
            }
            if (hit) return best;
            // With no usable hit, the terrain height from OpenWorld is used if there is one, else
            // the current height.
            if (OpenWorld.I != null) return OpenWorld.I.Height(p.x, p.z);
            return p.y;
        }

        // Ravno kretanje prema cilju izvan NavMesh-a: SphereCast javlja prepreke
        // (kuće/zidovi), a put se skreće uz njih; igrač se ne zaobilazi
        protected bool FreeStep(Vector3 target, float speed)
        {
            // Distance is measured flat. Within 0.7 m it reports arrival without moving.
            Vector3 d = target - transform.position; d.y = 0;
            float dist = d.magnitude;
            if (dist < 0.7f) return true;
            Vector3 dir = d / dist;
            // A sphere of the capsule radius is cast 1 m ahead at chest height. Only steep
            // surfaces count as walls: normal.y below 0.5, steeper than 60°. The player is never
            // steered around.
            if (Physics.SphereCast(transform.position + Vector3.up * 0.9f, 0.35f, dir, out var h1, 1f, ~0, QueryTriggerInteraction.Ignore) && h1.normal.y < 0.5f
                && h1.collider.GetComponentInParent<PlayerController>() == null)
            {
                // Removing the normal component slides along the wall. Heading (1,0,0) into a wall
                // with normal (-0.707,0,0.707) gives (0.5,0,0.5), normalized to (0.707,0,0.707).
                Vector3 perp = Vector3.ProjectOnPlane(dir, h1.normal); perp.y = 0;
                // Ako uz zid nema smjera (čeoni sudar), skreni za 70°.
                dir = perp.sqrMagnitude > 0.01f ? perp.normalized : Quaternion.Euler(0, 70f, 0) * dir;
            }
            // The step is capped at the remaining distance, so a fast NPC does not overshoot the
            // target.
            Vector3 next = transform.position + dir * Mathf.Min(speed * Time.deltaTime, dist);
            float gy = GroundAt(next);
            // Height closes half the gap each frame: a 0.4 m drop becomes 0.2 m, then 0.1 m.
            next.y = Mathf.Lerp(transform.position.y, gy, 0.5f); // bez trzanja na neravnom tlu
            transform.position = next;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 8f);
            _freeSpeed = speed;
            // False means still travelling; the caller keeps calling each frame.
            return false;
        }

        // Okreni prema točki (za AI koji ne koristi NavMesh)
        protected void FaceTowards(Vector3 p, float speed = 6f)
        {
            Vector3 d = p - transform.position; d.y = 0;
            // Within 0.1 m horizontally there is no usable direction, so rotation is left as is
            // rather than built from a near-zero vector.
            if (d.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(d), Time.deltaTime * speed);
        }

        // Vraća true kad je stigao
        protected bool MoveTo(Vector3 p, float speed)
        {
            // Off the NavMesh without freeMove, it reports arrival at once and does not move.
            if (!agent.isOnNavMesh)
            {
                if (!freeMove) return true;
                return FreeStep(p, speed);
            }
            agent.speed = speed;
            agent.isStopped = false;
            // The path is recomputed only when the target has moved more than 0.5 m (0.25 is 0.5
            // squared) from the current destination.
            if ((agent.destination - p).sqrMagnitude > 0.25f)
                agent.SetDestination(p);
            // Arrival needs a finished path and remaining distance within stoppingDistance plus
            // 0.1, which is 0.6 m with Setup's 0.5.
            return !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance + 0.1f;
        }

        protected void Stop()
        {
            // Off the NavMesh there is nothing to stop; free movement ends when FreeStep stops
            // being called.
            if (agent.isOnNavMesh) agent.isStopped = true;
        }
    }
}
