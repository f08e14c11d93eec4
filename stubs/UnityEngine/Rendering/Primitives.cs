// Stand-in for the Unity engine: PrimitiveType and GameObject.CreatePrimitive (real unit meshes as Unity's,
// shared per type, a default material and the matching collider).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Quad is not defined in this stub, unlike Unity's PrimitiveType, which also has Quad = 5.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4 }

    public partial class GameObject
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!s_primitiveMeshes.TryGetValue(type, out var mesh) || !mesh)
                s_primitiveMeshes[type] = mesh = PrimitiveMeshes.Make(type);
            if (!s_defaultMaterial)
                s_defaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lit" };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = s_defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }
    }

    /// <summary>Unity's unit primitives: cube 1 m, sphere diameter 1, capsule and cylinder 2 m tall with
    /// radius 0.5, plane 10x10 m facing up.</summary>
    static class PrimitiveMeshes
    {
        sealed class Builder
        {
            readonly List<Vector3> _v = new List<Vector3>(), _n = new List<Vector3>();
            readonly List<Vector2> _uv = new List<Vector2>();
            readonly List<int> _t = new List<int>();

            public int Add(Vector3 p, Vector3 n, Vector2 uv) { _v.Add(p); _n.Add(n); _uv.Add(uv); return _v.Count - 1; }

            /// <summary>Wound so that Cross(b - a, c - a) faces along the vertices' normals (Unity's front face).</summary>
            public void Tri(int a, int b, int c)
            {
                var f = Vector3.Cross(_v[b] - _v[a], _v[c] - _v[a]);
                if (Vector3.Dot(f, _n[a] + _n[b] + _n[c]) < 0f) { int x = b; b = c; c = x; }
                _t.Add(a); _t.Add(b); _t.Add(c);
            }

            public void Quad(int a, int b, int c, int d) { Tri(a, b, c); Tri(a, c, d); }

            /// <summary>A surface of revolution round y from a profile of (radius, y, normal in the r-y plane).</summary>
            public void Revolve(List<(float r, float y, Vector2 n)> profile, int seg)
            {
                int start = _v.Count;
                for (int i = 0; i < profile.Count; i++)
                    for (int j = 0; j <= seg; j++)
                    {
                        float a = j / (float)seg * Mathf.PI * 2f, c = Mathf.Cos(a), s = Mathf.Sin(a);
                        var (r, y, n) = profile[i];
                        Add(new Vector3(r * c, y, r * s), new Vector3(n.x * c, n.y, n.x * s).normalized, new Vector2(1f - j / (float)seg, i / (float)(profile.Count - 1)));
                    }
                for (int i = 0; i + 1 < profile.Count; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = start + i * (seg + 1) + j, b = a + seg + 1;
                        Quad(a, a + 1, b + 1, b);
                    }
            }

            public void Disc(float y, float r, Vector3 n, int seg)
            {
                int c = Add(new Vector3(0, y, 0), n, new Vector2(0.5f, 0.5f));
                for (int j = 0; j <= seg; j++)
                {
                    float a = j / (float)seg * Mathf.PI * 2f;
                    Add(new Vector3(r * Mathf.Cos(a), y, r * Mathf.Sin(a)), n, new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
                }
                for (int j = 0; j < seg; j++) Tri(c, c + 1 + j, c + 2 + j);
            }

            public Mesh Build(string name)
            {
                var m = new Mesh { name = name };
                m.SetVertices(_v); m.SetNormals(_n); m.SetUVs(0, _uv); m.SetTriangles(_t, 0);
                m.RecalculateBounds(); m.RecalculateTangents();
                return m;
            }
        }

        static List<(float, float, Vector2)> Hemisphere(float cy, float from, float to, int steps, List<(float, float, Vector2)> into)
        {
            for (int k = 0; k <= steps; k++)
            {
                float th = Mathf.Lerp(from, to, k / (float)steps);   // 0 at the bottom pole, PI at the top
                into.Add((0.5f * Mathf.Sin(th), cy - 0.5f * Mathf.Cos(th), new Vector2(Mathf.Sin(th), -Mathf.Cos(th))));
            }
            return into;
        }

        public static Mesh Make(PrimitiveType type)
        {
            var b = new Builder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up, w = Vector3.Cross(n, u);
                        int i0 = b.Add((n - u - w) * 0.5f, n, new Vector2(0, 0)), i1 = b.Add((n + u - w) * 0.5f, n, new Vector2(1, 0));
                        int i2 = b.Add((n + u + w) * 0.5f, n, new Vector2(1, 1)), i3 = b.Add((n - u + w) * 0.5f, n, new Vector2(0, 1));
                        b.Quad(i0, i1, i2, i3);
                    }
                    break;
                case PrimitiveType.Sphere:
                    b.Revolve(Hemisphere(0f, 0f, Mathf.PI, 16, new List<(float, float, Vector2)>()), 24);
                    break;
                case PrimitiveType.Capsule:
                    var prof = Hemisphere(-0.5f, 0f, Mathf.PI / 2f, 8, new List<(float, float, Vector2)>());
                    b.Revolve(Hemisphere(0.5f, Mathf.PI / 2f, Mathf.PI, 8, prof), 24);
                    break;
                case PrimitiveType.Cylinder:
                    b.Revolve(new List<(float, float, Vector2)> { (0.5f, -1f, new Vector2(1, 0)), (0.5f, 1f, new Vector2(1, 0)) }, 24);
                    b.Disc(1f, 0.5f, Vector3.up, 24);
                    b.Disc(-1f, 0.5f, Vector3.down, 24);
                    break;
                case PrimitiveType.Plane:
                    for (int z = 0; z <= 10; z++)
                        for (int x = 0; x <= 10; x++)
                            b.Add(new Vector3(5f - x, 0, 5f - z), Vector3.up, new Vector2(x / 10f, z / 10f));
                    for (int z = 0; z < 10; z++)
                        for (int x = 0; x < 10; x++)
                        {
                            int a = z * 11 + x;
                            b.Quad(a, a + 1, a + 12, a + 11);
                        }
                    break;
            }
            return b.Build(type.ToString());
        }
    }
}
