/*
 * Builds procedural meshes from primitive shapes (superellipse lofts, boxes, x-axis cylinders,
 * ellipsoids, limbs and cones) and appends every shape into shared vertex and UV lists. Each shape
 * method looks up or creates the submesh for its material and writes triangles through Tri, which
 * orders each triangle's winding from an outward hint. BuildMesh or Build then copies the
 * accumulated lists into a Unity Mesh, one submesh per material in first-use order. Nothing is
 * ever cleared, so a later build still contains all earlier shapes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    // Schlicht-Geometrie-Builder: baut pro Material einen Submesh.
    // Alles selbst generiert, keine Assets noetig.
    public class ProcMesh
    {
        /// <summary>
        /// _v and _uv always grow together, one UV per vertex, so a vertex index is valid in both
        /// lists.
        /// </summary>
        readonly List<Vector3> _v = new List<Vector3>();
        readonly List<Vector2> _uv = new List<Vector2>();
        /// <summary>
        /// _tris[i] holds the index list of submesh i, and _mats[i] is its material; Sub keeps both
        /// lists aligned.
        /// </summary>
        readonly List<List<int>> _tris = new List<List<int>>();
        readonly List<Material> _mats = new List<Material>();
        readonly Dictionary<Material, int> _sub = new Dictionary<Material, int>();

        /// <summary>
        /// Returns the submesh index for a material, appending a new material slot and an empty
        /// triangle list on first use, so the first material used becomes submesh 0.
        /// </summary>
        int Sub(Material m)
        {
            if (_sub.TryGetValue(m, out int i)) return i;
            i = _mats.Count;
            _mats.Add(m);
            _tris.Add(new List<int>());
            _sub[m] = i;
            return i;
        }

        /// <summary>
        /// Orders the triangle so that Cross(b-a, c-a) does not point against the outward hint,
        /// swapping b and c when it does; a zero outward hint keeps the given order.
        /// </summary>
        void Tri(List<int> t, int a, int b, int c, Vector3 outward)
        {
            Vector3 n = Vector3.Cross(_v[b] - _v[a], _v[c] - _v[a]);
            if (outward != Vector3.zero && Vector3.Dot(n, outward) < 0) { t.Add(a); t.Add(c); t.Add(b); }
            else { t.Add(a); t.Add(b); t.Add(c); }
        }

        // Loft: profile (z, yLo, yHi, halbeBreite), Querschnitt als Superellipse mit Exponent n.
        public void Loft(Material m, (float z, float yLo, float yHi, float half)[] st, int seg = 20, float n = 3.2f, bool caps = true)
        {
            // Each station becomes a ring of seg+1 vertices; k=0 and k=seg land on the same point,
            // giving a separate seam vertex for the UV wrap.
            var t = _tris[Sub(m)];
            int b0 = _v.Count;
            for (int r = 0; r < st.Length; r++)
            {
                var (z, lo, hi, half) = st[r];
                float mid = (hi + lo) * .5f, rad = (hi - lo) * .5f;
                for (int k = 0; k <= seg; k++)
                {
                    // The angle starts at -pi/2, so k=0 is the bottom centre: cos=0 gives wx=0,
                    // sin=-1 gives wy=mid-rad=yLo.
                    float a = (float)k / seg * Mathf.PI * 2f - Mathf.PI * .5f;
                    float ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                    // Raising |cos| and |sin| to 2/n makes the superellipse: n=2 gives a plain
                    // ellipse, and the default 3.2 gives a boxier section with rounded corners.
                    float wx = half * Mathf.Sign(ca) * Mathf.Pow(Mathf.Abs(ca), 2f / n);
                    float wy = mid + rad * Mathf.Sign(sa) * Mathf.Pow(Mathf.Abs(sa), 2f / n);
                    _v.Add(new Vector3(wx, wy, z));
                    _uv.Add(new Vector2(z * .5f, (float)k / seg * 2f));
                }
            }
            int cols = seg + 1;
            for (int r = 0; r + 1 < st.Length; r++)
                for (int k = 0; k < seg; k++)
                {
                    // i0/i1 are neighbours on ring r, and i2/i3 are the same columns on ring r+1,
                    // one stride of cols further.
                    int i0 = b0 + r * cols + k, i1 = i0 + 1, i2 = i0 + cols, i3 = i2 + 1;
                    // Außenrichtung ~ von der Mittelachse weg
                    Vector3 mid = (_v[i0] + _v[i3]) * .5f;
                    // The hint is the quad midpoint minus the ring's centre on its axis, with z
                    // cancelled, so it points radially within the cross-section plane.
                    Vector3 outward = mid - new Vector3(0, (st[r].yLo + st[r].yHi) * .5f, mid.z);
                    Tri(t, i0, i2, i1, outward);
                    Tri(t, i1, i2, i3, outward);
                }
            if (!caps) return;
            for (int e = 0; e < 2; e++)
            {
                int ri = e == 0 ? 0 : st.Length - 1;
                var (z, lo, hi, half) = st[ri];
                // Caps on nearly flat or nearly zero-width end stations are skipped, which also
                // avoids dividing by those sizes in the cap UVs below.
                if (half < .01f || hi - lo < .01f) continue;
                int c0 = _v.Count;
                _v.Add(new Vector3(0, (lo + hi) * .5f, z));
                _uv.Add(new Vector2(.5f, .5f));
                int rim = _v.Count;
                // The rim is copied, not shared, so RecalculateNormals gives the cap its own flat
                // normals instead of averaging them with the side; the UVs map x from -half..half
                // and y from yLo..yHi onto 0..1.
                for (int k = 0; k <= seg; k++) { _v.Add(_v[b0 + ri * cols + k]); _uv.Add(new Vector2(.5f + _v[_v.Count - 1].x / (2f * half), (_v[_v.Count - 1].y - lo) / (hi - lo))); }
                // The first station's cap faces -z and the last one +z.
                var o = new Vector3(0, 0, e == 0 ? -1 : 1);
                for (int k = 0; k < seg; k++) Tri(t, c0, rim + k, rim + k + 1, o);
            }
        }

        public void Box(Material m, Vector3 c, Vector3 size, Quaternion? rot = null)
        {
            var t = _tris[Sub(m)];
            var q = rot ?? Quaternion.identity;
            var half = size / 2f;
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var d in dirs)
            {
                // For the top and bottom faces, forward serves as the in-plane up, because
                // Vector3.up would be parallel to d.
                var up = Mathf.Abs(d.y) > .5f ? Vector3.forward : Vector3.up;
                // For d=right: up=(0,1,0) and right=Cross(d,up)=(0,0,1), so the corners sit at
                // x=+half.x, y=±half.y, z=±half.z.
                var right = Vector3.Cross(d, up);
                int b = _v.Count;
                var xc = Vector3.Scale(d, half);
                var xr = Vector3.Scale(right, half);
                var xu = Vector3.Scale(up, half);
                // Each face gets four of its own vertices, so edges stay hard after normal
                // recalculation.
                foreach (var p in new[] { xc - xr - xu, xc + xr - xu, xc + xr + xu, xc - xr + xu })
                    _v.Add(c + q * p);
                _uv.Add(Vector2.zero); _uv.Add(Vector2.right); _uv.Add(Vector2.one); _uv.Add(Vector2.up);
                var n = q * d;
                Tri(t, b, b + 1, b + 2, n); Tri(t, b, b + 2, b + 3, n);
            }
        }

        // Querzylinder (an x ausgerichtet) für zylindrische Teile wie Griff/Lauf.
        public void CylinderX(Material m, Vector3 c, float radius, float width, int seg = 18)
        {
            var t = _tris[Sub(m)];
            int b = _v.Count;
            // Two rings of seg+1 vertices at x=-width/2 and x=+width/2; the circle lies in the y/z
            // plane.
            for (int e = 0; e < 2; e++)
                for (int k = 0; k <= seg; k++)
                {
                    float a = (float)k / seg * Mathf.PI * 2f;
                    _v.Add(c + new Vector3((e == 0 ? -1 : 1) * width / 2f, Mathf.Cos(a) * radius, Mathf.Sin(a) * radius));
                    _uv.Add(new Vector2((float)k / seg, e));
                }
            int cols = seg + 1;
            for (int k = 0; k < seg; k++)
            {
                int i0 = b + k, i1 = i0 + 1, i2 = i0 + cols, i3 = i2 + 1;
                // Zeroing x leaves a purely radial hint for the side quads.
                Vector3 outv = (_v[i0] + _v[i3]) * .5f - c; outv.x = 0;
                Tri(t, i0, i2, i1, outv); Tri(t, i1, i2, i3, outv);
            }
            for (int e = 0; e < 2; e++)
            {
                int c0 = _v.Count;
                _v.Add(c + new Vector3((e == 0 ? -1 : 1) * width / 2f, 0, 0));
                _uv.Add(new Vector2(.5f, .5f));
                int rim = _v.Count;
                // The cap rims copy ring e, placed at b + e*cols, and all cap UVs collapse to the
                // centre of the texture.
                for (int k = 0; k <= seg; k++) { _v.Add(_v[b + e * cols + k]); _uv.Add(new Vector2(.5f, .5f)); }
                var o = new Vector3(e == 0 ? -1 : 1, 0, 0);
                for (int k = 0; k < seg; k++) Tri(t, c0, rim + k, rim + k + 1, o);
            }
        }

        public int VertexCount => _v.Count;

        // Ellipsoid (Kugel, skaliert) — fuer weiche Formen wie Kachelopf/Kragen.
        // radii: halbe Achsen (x,y,z), optional um rot gedreht.
        public void Ellipsoid(Material m, Vector3 c, Vector3 radii, Quaternion? rot = null, int seg = 16, int rings = 10)
        {
            var t = _tris[Sub(m)];
            var q = rot ?? Quaternion.identity;
            int b = _v.Count;
            // Pole at local -z; the rings lie at latitudes between the poles, rotated by q and
            // then offset by c.
            _v.Add(c + q * new Vector3(0, 0, -radii.z)); _uv.Add(new Vector2(.5f, 0));
            int start = _v.Count;
            // Rings 1..rings-1 give rings-1 rings of seg vertices each with no duplicate seam
            // vertex; with the defaults that is 9*16=144 vertices plus the 2 poles.
            for (int r = 1; r < rings; r++)
            {
                float ph = -Mathf.PI / 2 + Mathf.PI * r / rings;
                float cp = Mathf.Cos(ph), sp = Mathf.Sin(ph);
                for (int k = 0; k < seg; k++)
                {
                    float th = (float)k / seg * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Cos(th) * cp * radii.x, Mathf.Sin(th) * cp * radii.y, sp * radii.z);
                    _v.Add(c + q * p);
                    // u = 1-|2k/seg-1| runs 0 to 1 and back to 0, so the texture is mirrored and
                    // the wrap from k=seg-1 to k=0 has no UV jump.
                    _uv.Add(new Vector2(1 - Mathf.Abs(2f * k / seg - 1f), (float)r / rings));
                }
            }
            int bz = _v.Count;
            _v.Add(c + q * new Vector3(0, 0, radii.z)); _uv.Add(new Vector2(.5f, 1));
            for (int r = 0; r < rings - 1; r++)
                for (int k = 0; k < seg; k++)
                {
                    // Wrapping with % seg closes each ring onto its first vertex.
                    int k1 = (k + 1) % seg;
                    int a = start + r * seg + k, an = start + r * seg + k1;
                    // The first ring also fans to the -z pole, and the last ring (rings-2) fans to
                    // the +z pole instead of joining a next ring; with rings=2 the single ring
                    // does both.
                    if (r == 0) Tri(t, b, a, an, _v[a] - c);
                    if (r < rings - 2)
                    {
                        int bb = a + seg, bbn = an + seg;
                        Tri(t, a, bb, an, (_v[a] + _v[bbn]) * .5f - c);
                        Tri(t, an, bb, bbn, (_v[a] + _v[bbn]) * .5f - c);
                    }
                    else Tri(t, bz, an, a, _v[a] - c);
                }
        }

        // Glatte Gliedmasse vom Kugelgelenk a zum Gelenk b, runder Querschnitt r0(a)..r1(b).
        public void Limb(Material m, Vector3 a, Vector3 b, float r0, float r1, int seg = 10, float flat = 1f, Vector3? flatAxis = null)
        {
            var t = _tris[Sub(m)];
            // Zero-length limbs add no geometry, although Sub has already registered the material.
            var d = b - a; float L = d.magnitude; if (L < 1e-5f) return;
            d /= L;
            // up is perpendicular to d: it is flatAxis projected off d, or else a cross product
            // with world up, or with world right when d is close to vertical.
            Vector3 up = flatAxis.HasValue ? Vector3.ProjectOnPlane(flatAxis.Value, d).normalized : Vector3.Cross(d, Mathf.Abs(d.y) < .9f ? Vector3.up : Vector3.right).normalized;
            // Falls back when the projected flatAxis was almost parallel to d and normalised to
            // nearly zero.
            if (up.sqrMagnitude < .5f) up = Vector3.Cross(d, Vector3.right).normalized;
            var right = Vector3.Cross(d, up);
            // Profil: (Abstand vom Anfang, Radius) — runde Kappe an beiden Gelenken
            var prof = new List<(float z, float w)> {
                (-r0*.5f, r0*.87f), (0, r0), (L*.5f, (r0+r1)*.5f*1.02f), (L, r1), (L+r1*.5f, r1*.87f)};
            int b0 = _v.Count;
            // The end poles sit a full radius beyond each joint, so the shoulder rings close into
            // rounded tips.
            _v.Add(a - d * r0); _uv.Add(new Vector2(.5f, 0));
            int start = _v.Count;
            for (int ri = 0; ri < prof.Count; ri++)
                for (int k = 0; k < seg; k++)
                {
                    float th = (float)k / seg * Mathf.PI * 2f;
                    // flat scales only the up component of the circle, so flat<1 squashes the
                    // cross-section along up.
                    var p = a + d * prof[ri].z + (up * Mathf.Cos(th) * flat + right * Mathf.Sin(th)) * prof[ri].w;
                    // v = (z+r0)/(L+r0+r1), clamped, so the back shoulder ring at z=-r0/2 gets
                    // 0.5*r0/(L+r0+r1).
                    _v.Add(p); _uv.Add(new Vector2(1 - Mathf.Abs(2f * k / seg - 1f), Mathf.Clamp01((prof[ri].z + r0) / (L + r0 + r1))));
                }
            int bz = _v.Count;
            _v.Add(b + d * r1); _uv.Add(new Vector2(.5f, 1));
            for (int r = 0; r < prof.Count; r++)
                for (int k = 0; k < seg; k++)
                {
                    int k1 = (k + 1) % seg;
                    int x0 = start + r * seg + k, x1 = start + r * seg + k1;
                    Vector3 center = a + d * prof[r].z;
                    // The pole fan hints are tilted along -d at the start and +d at the end to
                    // match the tip direction.
                    if (r == 0) Tri(t, b0, x0, x1, _v[x0] - center - d * .3f * r0);
                    if (r < prof.Count - 1)
                    {
                        int y0 = x0 + seg, y1 = x1 + seg;
                        Vector3 outv = (_v[x0] + _v[y1]) * .5f - (a + d * ((prof[r].z + prof[r + 1].z) * .5f));
                        Tri(t, x0, y0, x1, outv); Tri(t, x1, y0, y1, outv);
                    }
                    else Tri(t, bz, x1, x0, _v[x0] - center + d * .3f * r1);
                }
        }

        // Pyramide / Kegel als Zacke (Stachel, Dorn, Kachelopf-Spitze)
        public void Cone(Material m, Vector3 baseC, float radius, float height, int seg = 10)
        {
            var t = _tris[Sub(m)];
            int b = _v.Count;
            for (int k = 0; k < seg; k++)
            {
                float a = (float)k / seg * Mathf.PI * 2f;
                _v.Add(baseC + new Vector3(Mathf.Cos(a) * radius, 0, Mathf.Sin(a) * radius));
                _uv.Add(new Vector2(1 - Mathf.Abs(2f * k / seg - 1f), 0));
            }
            // The tip is offset along world up, so cones always point up regardless of any other
            // shape.
            int tip = _v.Count; _v.Add(baseC + Vector3.up * height); _uv.Add(new Vector2(.5f, 1));
            for (int k = 0; k < seg; k++)
            {
                int k1 = (k + 1) % seg;
                var c = (_v[b + k] + _v[b + k1]) * .5f;
                // The hint is the radial edge midpoint plus a small upward tilt matching the
                // slanted side.
                Tri(t, b + k, tip, b + k1, c - baseC + Vector3.up * radius * .3f);
            }
            // Deckel
            int cb = _v.Count; _v.Add(baseC); _uv.Add(new Vector2(.5f, .5f));
            int rim = _v.Count;
            // The base rim is duplicated so that the bottom disc faces down with its own normals.
            for (int k = 0; k < seg; k++) { _v.Add(_v[b + k]); _uv.Add(new Vector2(.5f, .5f)); }
            for (int k = 0; k < seg; k++) Tri(t, cb, rim + k, rim + (k + 1) % seg, Vector3.down);
        }

        public Mesh BuildMesh(string name)
        {
            var mesh = new Mesh { name = name };
            // Above 65000 vertices the mesh switches to 32-bit indices, because 16-bit indices
            // only reach 65535.
            if (_v.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(_v); mesh.SetUVs(0, _uv);
            mesh.subMeshCount = _tris.Count;
            // The submesh index i matches _mats[i], which Build relies on when it assigns the
            // materials.
            for (int i = 0; i < _tris.Count; i++) mesh.SetTriangles(_tris[i], i);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Same mesh setup as BuildMesh, plus tangents, and the result is wrapped in a new child
        /// GameObject with a MeshFilter and a MeshRenderer.
        /// </summary>
        public GameObject Build(string name, Transform parent, bool castShadows = true)
        {
            var go = new GameObject(name);
            // Passing false keeps the new object's local transform at its default values, so the
            // vertex coordinates are relative to the parent.
            go.transform.SetParent(parent, false);
            var mesh = new Mesh { name = name };
            if (_v.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(_v); mesh.SetUVs(0, _uv);
            mesh.subMeshCount = _tris.Count;
            for (int i = 0; i < _tris.Count; i++) mesh.SetTriangles(_tris[i], i);
            mesh.RecalculateNormals(); mesh.RecalculateTangents(); mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = _mats.ToArray();
            mr.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }
    }
}
