/*
 * Builds and toggles a pair of procedural horns on a character model and keeps the on/off choice
 * in PlayerPrefs. Apply reuses an existing "Rogovi" object if there is one. Otherwise it builds
 * one under the head bone or the model root and fills it with two mirrored tube meshes from
 * HornMesh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Optional cosmetic horns for characters.</summary>
    public static class Horns
    {
        public static bool Enabled
        {
            // The setting is stored as an int under "rogovi". A missing key reads as off, and the
            // setter saves prefs immediately.
            get { return PlayerPrefs.GetInt("rogovi", 0) == 1; }
            set { PlayerPrefs.SetInt("rogovi", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        /// <summary>Shows or hides the horns on this character, building them
        /// once (parented to the head bone when there is one).</summary>
        public static void Apply(CharacterAnim anim)
        {
            if (anim == null || anim.model == null) return;
            // The search includes inactive children, so horns hidden earlier are found and shown
            // again instead of being built twice.
            var existing = anim.model.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "Rogovi");
            if (existing != null) existing.gameObject.SetActive(Enabled);
            // Building happens only when the setting is on and nothing exists yet.
            if (!Enabled || existing != null) return;

            Transform bone = anim.animator != null && anim.animator.isHuman
                ? anim.animator.GetBoneTransform(HumanBodyBones.Head) : null;
            var root = new GameObject("Rogovi").transform;
            // The horns sit 0.13 above the head bone. Without a humanoid head they sit 1.85 above
            // the model root instead.
            if (bone)
            {
                root.SetParent(bone, false);
                root.localPosition = new Vector3(0f, 0.13f, 0f);
            }
            else
            {
                root.SetParent(anim.model, false);
                root.localPosition = new Vector3(0f, 1.85f, 0f);
            }
            root.localRotation = Quaternion.identity;
            var mat = Mats.Solid(new Color(0.55f, 0.04f, 0.03f), 0.75f, 0.1f, false);
            // Side values -1 and 1 place the horns left and right and mirror each mesh outward.
            // Each HornMesh call creates a separate mesh.
            foreach (float side in new[] { -1f, 1f })
            {
                var h = new GameObject("rog");
                h.transform.SetParent(root, false);
                h.transform.localPosition = new Vector3(side * 0.075f, 0f, 0.01f);
                h.AddComponent<MeshFilter>().sharedMesh = HornMesh(side);
                h.AddComponent<MeshRenderer>().sharedMaterial = mat;
            }
        }

        /// <summary>A gently curving horn (cubic-bezier tube) growing up
        /// and sweeping outward, base at the local origin.</summary>
        private static Mesh HornMesh(float side)
        {
            // Returns the cubic Bezier point at u from 0 to 1, with the base at the origin and the
            // tip at p3. Its x is scaled by side for mirroring.
            Vector3 P(float u)
            {
                var p0 = Vector3.zero;
                var p1 = new Vector3(0.08f * side, 0.03f, 0f);
                var p2 = new Vector3(0.12f * side, 0.12f, 0.02f);
                var p3 = new Vector3(0.09f * side, 0.2f, 0.05f);
                float m = 1 - u;
                return m * m * m * p0 + 3 * m * m * u * p1 + 3 * m * u * u * p2 + u * u * u * p3;
            }
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var normals = new List<Vector3>();
            int rings = 24, seg = 14;
            for (int r = 0; r <= rings; r++)
            {
                float u = r / (float)rings;
                var c = P(u);
                var tan = (P(Mathf.Min(1, u + 0.01f)) - P(Mathf.Max(0, u - 0.01f))).normalized;
                var ref0 = Vector3.Cross(tan, Vector3.forward).normalized;
                // If the tangent runs almost along forward, the cross product nearly vanishes, so
                // the x axis is used instead.
                if (ref0.sqrMagnitude < 0.01f) ref0 = Vector3.right;
                var b = Vector3.Cross(tan, ref0).normalized;
                // The radius tapers from 0.032 at the base to 0.0015 at the tip. A ripple with
                // amplitude 0.06*(1-u) fades out toward the tip: at u=0.5 the taper gives about
                // 0.0157, and the ripple moves that by up to 3%.
                float rr = Mathf.Lerp(0.032f, 0.0015f, Mathf.Pow(u, 0.9f))
                           * (1f + 0.06f * Mathf.Sin(u * 60f) * (1f - u));
                // s runs to seg inclusive, so each ring has 15 vertices with the first and last
                // coinciding. That gives 25*15=375 vertices and the same index pattern across the
                // seam.
                for (int s = 0; s <= seg; s++)
                {
                    float a = s / (float)seg * Mathf.PI * 2f;
                    var dir = ref0 * Mathf.Cos(a) + b * Mathf.Sin(a);
                    verts.Add(c + dir * rr);
                    normals.Add(dir);
                }
            }
            for (int r = 0; r < rings; r++)
                for (int s = 0; s < seg; s++)
                {
                    // a is this ring's vertex and b is the same slot on the next ring. Each quad
                    // becomes two triangles, 672 in all.
                    int a = r * (seg + 1) + s, b = a + seg + 1;
                    // the ring frame keeps its handedness on both sides, so one winding serves both horns
                    tris.Add(a); tris.Add(a + 1); tris.Add(b);
                    tris.Add(a + 1); tris.Add(b + 1); tris.Add(b);
                }
            var mesh = new Mesh { name = "Rog" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.SetNormals(normals);
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
