// Stand-in for the Unity engine: GeometryUtility, frustum planes and the box-in-frustum test.
using System;

namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        // Planes of the frustum of a world-to-clip matrix (projection * worldToCamera), normals pointing inwards,
        // in Unity's order: left, right, bottom, top, near, far.
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Matrix4x4 m = worldToProjectionMatrix;
            float[] r3 = { m.m30, m.m31, m.m32, m.m33 };
            float[][] rows =
            {
                new[] { m.m00, m.m01, m.m02, m.m03 },
                new[] { m.m10, m.m11, m.m12, m.m13 },
                new[] { m.m20, m.m21, m.m22, m.m23 },
            };
            for (int i = 0; i < 6; i++)
            {
                float[] r = rows[i / 2];
                float sign = (i % 2 == 0) ? 1f : -1f;
                var n = new Vector3(r3[0] + sign * r[0], r3[1] + sign * r[1], r3[2] + sign * r[2]);
                float d = r3[3] + sign * r[3];
                float mag = n.magnitude;
                if (mag > 0f) { n /= mag; d /= mag; }
                var p = new Plane();
                p.normal = n; p.distance = d;
                planes[i] = p;
            }
        }

        // True when the box is inside or crosses every plane (may be true for some boxes just outside a corner, as in Unity).
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                float s = Vector3.Dot(n, c) + planes[i].distance;
                if (s + r < 0f) return false;
            }
            return true;
        }
    }
}
