// Stand-in for the Unity engine: Rigidbody (forces, gravity and velocity integrated each fixed step; rests on the ground), Collision.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

    public enum CollisionDetectionMode { Discrete = 0, ContinuousDynamic = 2 }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    /// <summary>Kept for OnCollisionEnter's signature; the stand-in raises no collision callbacks.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity { get; set; }
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Rigidbody : Component
    {
        Vector3 m_force, m_accel;

        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 50f;
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// These are stored only: this stub does no interpolation or continuous collision
        /// detection, and centerOfMass is not used either.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }

        public Vector3 position { get => transform.position; set { transform.position = value; Moved(); } }
        public Quaternion rotation { get => transform.rotation; set { transform.rotation = value; Moved(); } }
        /// <summary>
        /// Teleports at once, just as setting position does; Unity's MovePosition moves the body
        /// during the next physics step instead.
        /// </summary>
        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rot) => rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_force += force; break;
                case ForceMode.Acceleration: m_accel += force; break;
                case ForceMode.Impulse: linearVelocity += force / Math.Max(mass, 1e-6f); break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        readonly List<Collider> m_cols = new List<Collider>();

        void Moved()
        {
            GetComponentsInChildren(m_cols);
            foreach (var c in m_cols) c.ShapeChanged();
        }

        /// <summary>
        /// Unlike Unity, this step computes no contacts, collision callbacks, friction or bounce. A
        /// body is only stopped by rays cast through its own bounds, and rotation is integrated
        /// freely from angular velocity.
        /// </summary>
        internal override void EngineFixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (isKinematic || dt <= 0f) { m_force = m_accel = Vector3.zero; return; }
            var v = linearVelocity + (m_force / Math.Max(mass, 1e-6f) + m_accel) * dt;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - linearDamping * dt);
            var w = angularVelocity * Mathf.Clamp01(1f - angularDamping * dt);
            m_force = m_accel = Vector3.zero;
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;

            var cs = constraints;
            if ((cs & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((cs & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((cs & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((cs & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((cs & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((cs & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;

            var t = transform;
            Vector3 pos = t.position, move = v * dt;
            if (!OwnBounds(out Bounds b)) pos += move;
            else
            {
                // horizontal: stopped by a (non-walkable) collider in the way, sliding along it
                var hm = new Vector3(move.x, 0f, move.z);
                float dist = hm.magnitude;
                if (dist > 1e-6f)
                {
                    Vector3 dir = hm / dist, e = b.extents;
                    float reach = Math.Abs(dir.x) * e.x + Math.Abs(dir.z) * e.z;
                    float allowed = dist;
                    // Only two rays from the bounds' centre line check the way ahead, so thin
                    // obstacles off that line are passed through where Unity's contact solving
                    // would stop the body.
                    foreach (float y in new[] { b.min.y + Math.Min(0.5f, e.y), b.center.y })
                    {
                        var o = new Vector3(b.center.x, y, b.center.z);
                        if (PhysicsWorld.Ray(o, dir, reach + dist, Physics.AllLayers, QueryTriggerInteraction.Ignore, t, out var hit)
                            && hit.m_Normal.y < 0.7f && hit.m_Distance - reach < allowed)
                        {
                            allowed = Math.Max(0f, hit.m_Distance - reach);
                            var n = new Vector3(hit.m_Normal.x, 0f, hit.m_Normal.z).normalized;
                            float into = Vector3.Dot(v, n);
                            if (into < 0f) v -= n * into;
                        }
                    }
                    pos += dir * allowed;
                }
                // vertical: rests on the ground below its colliders' bottom
                float bottom = b.min.y, step = Math.Min(0.5f, b.extents.y);
                var down = new Vector3(b.center.x + pos.x - t.position.x, bottom + step, b.center.z + pos.z - t.position.z);
                if (move.y <= 0f && PhysicsWorld.Ray(down, Vector3.down, step - move.y + 0.05f, Physics.AllLayers, QueryTriggerInteraction.Ignore, t, out var g)
                    && g.m_Point.y >= bottom + move.y)
                {
                    pos.y += g.m_Point.y - bottom;
                    if (v.y < 0f) v.y = 0f;
                }
                else pos.y += move.y;
            }

            linearVelocity = v;
            angularVelocity = w;
            t.position = pos;
            if (w.sqrMagnitude > 1e-12f) t.rotation = Quaternion.Euler(w * (dt * Mathf.Rad2Deg)) * t.rotation;
            Moved();
        }

        /// <summary>World bounds of its own non-trigger colliders.</summary>
        bool OwnBounds(out Bounds b)
        {
            b = default;
            bool any = false;
            GetComponentsInChildren(m_cols);
            foreach (var c in m_cols)
            {
                if (!c.enabled || c.isTrigger) continue;
                var cb = c.WorldBounds(c.transform.localToWorldMatrix);
                if (!any) { b = cb; any = true; } else b.Encapsulate(cb);
            }
            return any;
        }
    }
}
