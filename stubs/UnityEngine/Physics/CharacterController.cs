// Stand-in for the Unity engine: CharacterController (an upright capsule moved by Move: walls stop it, it stands on the ground or falls).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        Vector3 m_center; float m_radius = 0.5f, m_height = 2f;
        public Vector3 center { get => m_center; set { m_center = value; ShapeChanged(); } }
        public float radius { get => m_radius; set { m_radius = value; ShapeChanged(); } }
        public float height { get => m_height; set { m_height = value; ShapeChanged(); } }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override Bounds WorldBounds(Matrix4x4 m) => CapsuleCollider.CapsuleBounds(m, m_center, m_radius, m_height, 1);

        /// <summary>Horizontal motion stops just before a non-trigger collider in the way (rays from the capsule at
        /// heights above stepOffset, one slide along the wall); then it stands on the ground found within stepOffset
        /// below its new bottom (isGrounded) or moves vertically as given.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var t = transform;
            Vector3 start = t.position, pos = start;
            var flags = CollisionFlags.None;
            float r = Math.Max(0.01f, m_radius), h = Math.Max(m_height, 2f * r);
            Vector3 c = t.rotation * m_center;

            // horizontal, with one slide along what stopped it
            var hm = new Vector3(motion.x, 0f, motion.z);
            if (hm.sqrMagnitude > 1e-12f)
            {
                var done = Step(pos, c, r, h, hm, out Vector3 wall);
                pos += done;
                if (wall != Vector3.zero)
                {
                    flags |= CollisionFlags.Sides;
                    var rest = hm - done;
                    var slide = rest - wall * Vector3.Dot(rest, wall);
                    if (slide.sqrMagnitude > 1e-10f) pos += Step(pos, c, r, h, slide, out _);
                }
            }

            // vertical
            float dy = motion.y;
            float bottom = pos.y + c.y - h * 0.5f, top = bottom + h;
            var axis = new Vector3(pos.x + c.x, 0f, pos.z + c.z);
            bool grounded = false;
            if (dy > 0f)
            {
                axis.y = top - 0.05f;
                if (PhysicsWorld.Ray(axis, Vector3.up, dy + 0.05f + skinWidth, Physics.AllLayers, QueryTriggerInteraction.Ignore, t, out var up))
                {
                    dy = Math.Max(0f, up.m_Distance - 0.05f - skinWidth);
                    flags |= CollisionFlags.Above;
                }
            }
            // a ray down from the head: the first surface within stepOffset below the new bottom is stood on;
            // moving up, only one above the new bottom (walkable ground or a step moved into is climbed, as in Unity)
            axis.y = top - 0.05f;
            float low = bottom + dy - (dy > 0f ? 0f : stepOffset + skinWidth);
            if (PhysicsWorld.Ray(axis, Vector3.down, axis.y - low, Physics.AllLayers, QueryTriggerInteraction.Ignore, t, out var g)
                && g.m_Point.y >= low)
            {
                pos.y += g.m_Point.y - bottom;
                grounded = true;
                flags |= CollisionFlags.Below;
            }
            else pos.y += dy;

            t.position = pos;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            isGrounded = grounded;
            collisionFlags = flags;
            ShapeChanged();
            return flags;
        }

        /// <summary>How far the capsule gets along the horizontal move; wall is the horizontal normal of what stopped it.</summary>
        Vector3 Step(Vector3 pos, Vector3 c, float r, float h, Vector3 move, out Vector3 wall)
        {
            wall = Vector3.zero;
            float dist = move.magnitude;
            Vector3 dir = move / dist, side = new Vector3(dir.z, 0f, -dir.x);
            float cosSlope = Mathf.Cos(Mathf.Clamp(slopeLimit, 0f, 90f) * Mathf.Deg2Rad);
            float bottom = pos.y + c.y - h * 0.5f, top = bottom + h;
            float allowed = dist;
            for (float y = bottom + stepOffset + 0.02f; ; y += 0.3f)
            {
                if (y > top - 0.02f) y = top - 0.02f;
                for (int k = -1; k <= 1; k++)
                {
                    // the capsule's front is r ahead of its axis, 0.6 r ahead at 0.8 r to the side
                    float front = k == 0 ? r : 0.6f * r;
                    var o = new Vector3(pos.x + c.x, y, pos.z + c.z) + side * (0.8f * r * k);
                    if (!PhysicsWorld.Ray(o, dir, dist + front + skinWidth, Physics.AllLayers, QueryTriggerInteraction.Ignore, transform, out var hit)) continue;
                    if (hit.m_Normal.y >= cosSlope) continue;          // a walkable slope: climbed by the ground check
                    float a = Math.Max(0f, hit.m_Distance - front - skinWidth);
                    if (a < allowed)
                    {
                        allowed = a;
                        wall = new Vector3(hit.m_Normal.x, 0f, hit.m_Normal.z);
                        wall = wall.sqrMagnitude > 1e-8f ? wall.normalized : -dir;
                    }
                }
                if (y >= top - 0.02f) break;
            }
            return dir * allowed;
        }
    }
}
