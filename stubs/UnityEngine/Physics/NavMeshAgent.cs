// Stand-in for the Unity engine: NavMeshAgent (walks straight to its destination along the navigation surface), NavMeshObstacle.
using System;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        LowQualityObstacleAvoidance = 1, HighQualityObstacleAvoidance = 4
    }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public Vector3 velocity { get; set; }
    }

    public class NavMeshAgent : Behaviour
    {
        const float Reach = 1.5f;     // how far above or below the surface an agent still stands on it
        Vector3 m_dest;
        bool m_hasPath;
        int m_onFrame = -1; Vector3 m_onPos; bool m_on;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public int avoidancePriority { get; set; } = 50;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int agentTypeID { get; set; }
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool hasPath => m_hasPath;
        /// <summary>
        /// Always false here, since no path is planned; in Unity it is true while a requested path
        /// is still being computed.
        /// </summary>
        public bool pathPending => false;
        public Vector3 destination { get => m_dest; set => SetDestination(value); }
        /// <summary>
        /// Gives the horizontal straight-line distance to the destination, not the length along the
        /// planned path corners that Unity reports.
        /// </summary>
        public float remainingDistance
        {
            get
            {
                if (!m_hasPath) return 0f;
                Vector3 d = m_dest - transform.position; d.y = 0f;
                return d.magnitude;
            }
        }

        /// <summary>True while enabled, active and standing on a navigation surface.</summary>
        public bool isOnNavMesh
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                var p = transform.position;
                if (m_onFrame != Time.frameCount || p != m_onPos)
                {
                    m_onFrame = Time.frameCount; m_onPos = p;
                    m_on = NavMesh.SamplePosition(Feet(p), out _, Reach, areaMask);
                }
                return m_on;
            }
        }

        Vector3 Feet(Vector3 p) => p - Vector3.up * baseOffset;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            m_dest = target;
            m_hasPath = true;
            return true;
        }

        public void ResetPath() { m_hasPath = false; velocity = Vector3.zero; }

        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            bool on = NavMesh.SamplePosition(newPosition, out var hit, Reach, areaMask);
            transform.position = on ? hit.position + Vector3.up * baseOffset : newPosition;
            m_onFrame = -1;
            return on;
        }

        /// <summary>Moves by the offset, kept on the surface.</summary>
        public void Move(Vector3 offset)
        {
            var p = transform.position + offset;
            if (NavMesh.SamplePosition(Feet(p), out var hit, Reach, areaMask)) p.y = hit.position.y + baseOffset;
            transform.position = p;
        }

        /// <summary>
        /// Walks straight at full speed towards the destination and drops the path where the
        /// surface ends. Acceleration, autoBraking and the avoidance settings are not used, whereas
        /// Unity follows a planned path around obstacles.
        /// </summary>
        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            if (!m_hasPath || isStopped || dt <= 0f || !isOnNavMesh) { velocity = Vector3.zero; return; }
            var t = transform;
            Vector3 pos = t.position, to = m_dest - Feet(pos);
            to.y = 0f;
            float d = to.magnitude;
            if (d <= Math.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; return; }
            Vector3 dir = to / d;
            var next = pos + dir * Math.Min(speed * dt, d);
            if (!NavMesh.SamplePosition(Feet(next), out var hit, Reach, areaMask)) { ResetPath(); return; }  // the surface ends
            next.y = hit.position.y + baseOffset;
            velocity = (next - pos) / dt;
            if (updatePosition) t.position = next;
            if (updateRotation) t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(dir), angularSpeed * dt);
        }
    }
}
