// Stand-in for the Unity engine: Mesh, real vertex/index data with normals, tangents and bounds computed from it.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Color[] _colors = new Color[0];
        /// <summary>
        /// Only UV channels 0 to 3 exist here, so SetUVs with a higher channel throws
        /// IndexOutOfRangeException; Unity accepts channels 0 to 7.
        /// </summary>
        readonly Vector2[][] _uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        int[][] _subMeshes = { new int[0] };
        Bounds _bounds;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => _vertices.Length;
        /// <summary>
        /// Fixed true here; in Unity a mesh made non-readable, or imported without read/write
        /// access, reports false.
        /// </summary>
        public bool isReadable => true;
        public Bounds bounds { get => _bounds; set => _bounds = value; }

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }

        /// <summary>Every submesh's indices one after another.</summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in _subMeshes) all.AddRange(s); return all.ToArray(); }
            // Unlike SetTriangles, this setter checks no index against the vertex count here,
            // while Unity rejects out-of-range indices for this setter too.
            set { _subMeshes = new[] { Copy(value) }; RecalculateBounds(); }
        }

        public int subMeshCount
        {
            get => _subMeshes.Length;
            set
            {
                var s = new int[Math.Max(0, value)][];
                for (int i = 0; i < s.Length; i++) s[i] = i < _subMeshes.Length ? _subMeshes[i] : new int[0];
                _subMeshes = s;
            }
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => _vertices = Copy(inVertices);
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => _normals = Copy(inNormals);
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => _colors = Copy(inColors);
        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => _uvs[channel] = Copy(uvs);

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
            => SetTriangles(triangles.ToArray(), submesh, calculateBounds);

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            // Unity logs these and keeps the old triangles.
            if (submesh < 0 || submesh >= _subMeshes.Length)
            { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            foreach (int i in triangles)
                if (i < 0 || i >= _vertices.Length)
                { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            _subMeshes[submesh] = Copy(triangles);
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { _bounds = new Bounds(); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed at each vertex (split vertices stay split, as in Unity).</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var s in _subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = _vertices[s[i]], b = _vertices[s[i + 1]], c = _vertices[s[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>Tangents along +u of the first UV set, orthogonal to the normals.</summary>
        public void RecalculateTangents()
        {
            int count = _vertices.Length;
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            var uv0 = _uvs[0];
            if (uv0.Length == count)
                foreach (var s in _subMeshes)
                    for (int i = 0; i + 2 < s.Length; i += 3)
                    {
                        int i0 = s[i], i1 = s[i + 1], i2 = s[i + 2];
                        Vector3 e1 = _vertices[i1] - _vertices[i0], e2 = _vertices[i2] - _vertices[i0];
                        Vector2 d1 = uv0[i1] - uv0[i0], d2 = uv0[i2] - uv0[i0];
                        float det = d1.x * d2.y - d2.x * d1.y;
                        if (Mathf.Abs(det) < 1e-12f) continue;
                        float r = 1f / det;
                        Vector3 t = (e1 * d2.y - e2 * d1.y) * r, b = (e2 * d1.x - e1 * d2.x) * r;
                        tan[i0] += t; tan[i1] += t; tan[i2] += t;
                        bit[i0] += b; bit[i1] += b; bit[i2] += b;
                    }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.up;
                Vector3 t = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (t.sqrMagnitude < 1e-12f) t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right);
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            _tangents = result;
        }
    }
}
