/*
 * Keeps one bodyguard either on its assigned spot around the star or, when the player comes within
 * 6 m of the star, on a point between them. Start builds the look once: suit tint, larger scale, a
 * navigation agent setup, and a sunglasses mesh that a callback re-places after each animation
 * tick. Update chooses between the two behaviours every frame from the player's distance to the
 * star. While blocking it pushes the player's CharacterController away and shows a line over its
 * head, which ResetTag later restores.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DalriVan
{
    /// Zvjezdina telohraniteljska ekipa — agenti u tamnim odijelima i sunčanim naočarima koji prate zvijezdu,
    /// hodaju uz nju i guraju šerifa nazad kad mu se približi (i odgovaraju kad im se prilazi).
    public class Bodyguard : NpcBase
    {
        /// <summary>
        /// Must be assigned before Update does anything, since Update returns early while it is
        /// null.
        /// </summary>
        public Pedestrian star;
        /// <summary>
        /// Follow spot in the star's local frame; Update rotates it by the star's rotation, so the
        /// spot turns with the star.
        /// </summary>
        public Vector3 offset;
        /// <summary>
        /// Picks this guard's slot in the blocking line and staggers its speech cooldown.
        /// </summary>
        public int index;

        /// <summary>
        /// Each spoken line is drawn at random from this list.
        /// </summary>
        static readonly string[] Lines = {
            "Nema prilaza!",
            "Bez slikanja, molim!",
            "Odstupi, prijatelju.",
            "Zvijezda danas ne prima nikoga.",
            "Rekao sam, nazad!",
        };

        Transform _head;
        Transform _glasses;
        float _sayCd;
        /// <summary>
        /// Read by other code; true only while the player is near the star, visible and on foot.
        /// </summary>
        public bool Blocking { get; private set; }

        void Start()
        {
            Setup("Mirza", "OBEZBJEĐENJE", new Color(0.75f, 0.75f, 0.8f), "Amar");
            // The name tag is looked up by its child name "ime"; without it the tag changes below
            // and the speech updates are skipped.
            var tag = transform.Find("ime");
            if (tag)
            {
                tag.GetComponent<TextMesh>().characterSize = 0.03f;
                tag.localPosition = Vector3.up * 2.1f;
            }
            // krupniji čovjek u tamnom odijelu
            if (anim.model)
            {
                anim.model.localScale = Vector3.one * 1.1f;
            }
            Pedestrian.TintModel(anim.model, new Color(0.12f, 0.12f, 0.14f), new Color(0.30f, 0.28f, 0.27f));
            agent.radius = 0.38f;
            agent.avoidancePriority = 20;
            // sunčane naočale: dva tamna ovala i tanki most, prate glavu
            Transform head = null;
            if (anim.model)
                foreach (var b in anim.model.GetComponentsInChildren<Transform>(true))
                    if (b.name.EndsWith("J_Bip_C_Head")) head = b;
            _head = head;
            var nm = new ProcMesh();
            var glass = Mats.Solid(new Color(0.02f, 0.02f, 0.03f), 0.95f, 0.4f);
            foreach (float s in new[] { -1f, 1f })
                nm.Ellipsoid(glass, new Vector3(s * 0.035f, 0f, 0f), new Vector3(0.030f, 0.018f, 0.006f), null, 10, 6);
            nm.Limb(glass, new Vector3(-0.01f, 0.004f, 0f), new Vector3(0.01f, 0.004f, 0f), 0.003f, 0.003f, 4, 1f);
            _glasses = nm.Build("naocale", transform).transform;
            // The glasses are a child of the root, not the head bone, so they are placed by hand
            // after each animation tick and stay on the face.
            anim.afterTick = () =>
            {
                if (!_glasses) return;
                Vector3 c = _head ? _head.position : transform.position + Vector3.up * 1.75f;
                // Forward is flattened to the horizontal plane when a head bone exists, so the
                // lenses stay level, 0.075 m up and 0.085 m ahead of the head.
                Vector3 f = _head ? Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized : transform.forward;
                _glasses.position = c + Vector3.up * 0.075f + f * 0.085f;
                _glasses.rotation = Quaternion.LookRotation(f);
            };
        }

        void Update()
        {
            if (!agent || !star) return;
            if (!player) player = GameController.I ? GameController.I.player : null;
            float dt = Time.deltaTime;
            _sayCd -= dt;
            Vector3 sp = star.transform.position;
            bool can = player && !Powers.Invisible && !player.driving;
            // 999 when there is no player keeps Blocking false.
            float dP = player ? Vector3.Distance(player.transform.position, sp) : 999f;
            Blocking = can && dP < 6f;

            if (Blocking)
            {
                // stoji između zvijezde i šerifa
                Vector3 pp = player.transform.position;
                Vector3 fromStar = (pp - sp);
                fromStar.y = 0;
                // When the player stands almost on the star (under 0.1 m), the guard's own facing
                // stands in for the direction.
                fromStar = fromStar.sqrMagnitude > 0.01f ? fromStar.normalized : transform.forward;
                Vector3 side = Vector3.Cross(Vector3.up, fromStar);
                // With three guards, indexes 0, 1 and 2 give lateral offsets of -0.85, 0 and +0.85
                // m, forming a line across the player's approach.
                float lat = (index - 1) * 0.85f;
                // Distance from the star is the player's distance minus 1.1, kept in 1.2–2.2 m; a
                // player at 5 m gives 2.2 m and one at 2 m gives 1.2 m.
                Vector3 block = sp + fromStar * Mathf.Clamp(dP - 1.1f, 1.2f, 2.2f) + side * lat;
                MoveTo(block, 4.5f);
                FaceTowards(pp, 10f);
                anim.SetTalk(true);
                float d = Vector3.Distance(pp, transform.position);
                // The push is 3.2 m/s horizontally, scaled by the frame time, and only happens
                // within 1.25 m and while the controller is enabled.
                if (d < 1.25f && player.cc && player.cc.enabled)      // guraj ga nazad (blaga sila)
                {
                    Vector3 push = pp - transform.position; push.y = 0;
                    player.cc.Move(push.normalized * 3.2f * dt);
                }
                if (_sayCd <= 0f && d < 4f)
                {
                    // Index 0 waits 4.5 s and index 2 waits 6.5 s, so the guards do not all talk
                    // at once; only index 0 also posts to GameState.Say.
                    _sayCd = 4.5f + index;
                    string line = Lines[UnityEngine.Random.Range(0, Lines.Length)];
                    if (index == 0) GameState.Say("Obezbjeđenje: " + line);
                    var tag = transform.Find("ime");
                    if (tag) { tag.GetComponent<TextMesh>().text = line; CancelInvoke(nameof(ResetTag)); Invoke(nameof(ResetTag), 2.5f); }
                }
            }
            else
            {
                anim.SetTalk(false);
                // Returning to the follow spot: farther than 4 m uses the faster move value 3.5,
                // closer uses 1.3, and within 0.6 m it stops.
                Vector3 spot = sp + star.transform.rotation * offset;
                float d = Vector3.Distance(spot, transform.position);
                if (d > 0.6f)
                {
                    MoveTo(spot, d > 4f ? 3.5f : 1.3f);   // trči kad zaostane za zvijezdom
                }
                else
                {
                    Stop();
                    // The target works out to its own position plus 5 m along the star's forward,
                    // so a guard at rest faces the same way as the star.
                    FaceTowards(sp + star.transform.forward * 5f + (transform.position - sp), 3f);
                }
            }
            Animate();
        }

        void ResetTag()
        {
            var tag = transform.Find("ime");
            if (tag) tag.GetComponent<TextMesh>().text = "OBEZBJEĐENJE";
        }
    }
}
