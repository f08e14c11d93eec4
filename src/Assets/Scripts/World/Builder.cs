/*
 * Builds level geometry as children of one root transform, so every position passed in is local to
 * that root. Box is the base helper: Wall, Building, Crate and Fence are all made of Box calls,
 * while Cylinder, Tree, Rock and PointLight create their own objects. Materials are looked up by
 * name through Mats and assigned as shared materials. Tree meshes are built once per kind and kept
 * in a static dictionary that outlives any single Builder until ResetRegistry clears it. Tree
 * kind, tree and rock rotation, rock shape and lit facade windows all come from
 * UnityEngine.Random, so the layout varies unless the caller seeds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Gradi geometriju nivoa (kutije, zgrade, zidove, ograde, drveće…) pod jednim korijenom.
    /// Pozicije su lokalne u odnosu na korijen.</summary>
    public class Builder
    {
        /// <summary>
        /// Every created object is parented here with worldPositionStays false, which is why all
        /// the coordinates in this class are local.
        /// </summary>
        public Transform root;
        /// <summary>
        /// Default wall thickness; it also sizes the corner posts, the roof overhang and how far
        /// facade windows sit out from the wall.
        /// </summary>
        const float WallThickness = 0.3f;

        // registar dijeljenih mreža (drveće) — nova scena ih gradi iznova
        static readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();
        /// <summary>
        /// Only empties the dictionary and does not destroy the meshes, so the next Tree call for
        /// each kind builds a fresh mesh.
        /// </summary>
        public static void ResetRegistry() => _meshes.Clear();

        public Builder(Transform root) { this.root = root; }

        /// <summary>
        /// The object is named after its material key and rotated only about Y. Without a collider,
        /// DestroyImmediate removes it at once instead of at the end of the frame.
        /// </summary>
        GameObject Prim(PrimitiveType type, Vector3 pos, Vector3 scale, string mat, bool collider, float rotY = 0f)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = mat;
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0f, rotY, 0f);
            go.transform.localScale = scale;
            go.GetComponent<MeshRenderer>().sharedMaterial = Mats.Get(mat);
            if (!collider) Object.DestroyImmediate(go.GetComponent<Collider>());
            return go;
        }

        /// <summary>Kutija; surface je podloga za korake (Surface).</summary>
        public GameObject Box(Vector3 center, Vector3 size, string mat, bool collider = true, string surface = "", float rotY = 0f)
        {
            var go = Prim(PrimitiveType.Cube, center, size, mat, collider, rotY);
            // An empty surface string adds no Surface component.
            if (surface != "") go.AddComponent<Surface>().kind = surface;
            return go;
        }

        /// <summary>
        /// Unity's cylinder primitive is 2 units tall and 1 unit wide, hence the scale of h/2 and
        /// 2r; r 0.3, h 0.9 gives (0.6, 0.45, 0.6).
        /// </summary>
        public GameObject Cylinder(Vector3 center, float r, float h, string mat, bool collider = true)
            => Prim(PrimitiveType.Cylinder, center, new Vector3(r * 2f, h / 2f, r * 2f), mat, collider);

        /// <summary>Zid od start-a duž x (horiz) ili z; otvori su {pomak, širina, dno, vrh}.</summary>
        public void Wall(Vector3 start, float length, float height, bool horiz = false, string mat = "zid", float[][] holes = null, float thick = WallThickness)
        {
            Vector3 dir = horiz ? Vector3.right : Vector3.forward;
            // Builds one box spanning [a,b] along the wall and [lo,hi] in height, and skips pieces
            // under 1 cm so touching holes or a door starting at the floor add nothing.
            void Piece(float a, float b, float lo, float hi)
            {
                if (b - a < 0.01f || hi - lo < 0.01f) return;
                Box(start + dir * ((a + b) / 2f) + Vector3.up * ((lo + hi) / 2f),
                    horiz ? new Vector3(b - a, hi - lo, thick) : new Vector3(thick, hi - lo, b - a), mat);
            }
            // Offset along the wall up to which it has already been filled.
            float x = 0f;
            // Holes are {centre offset, width, bottom, top}; holes starting at or past the end are
            // dropped, the rest are taken by centre, and null means one solid wall.
            foreach (var o in (holes ?? new float[0][]).Where(o => o[0] - o[1] / 2f < length).OrderBy(o => o[0]))
            {
                // Clamps the hole to start no earlier than x and end no later than the wall. With
                // length 10, height 3 and a door {3, 1.2, 0, 2.1}, a = 2.4 and b = 3.6: solid
                // 0–2.4, nothing below, lintel 2.1–3, then 3.6–10 after the loop.
                float a = Mathf.Max(x, o[0] - o[1] / 2f), b = Mathf.Min(length, o[0] + o[1] / 2f);
                Piece(x, a, 0f, height);       // puni dio do otvora
                Piece(a, b, 0f, o[2]);         // ispod otvora
                Piece(a, b, o[3], height);     // iznad otvora
                x = b;
            }
            // Closes the wall from the last hole to its end, or the whole length when there are no
            // holes.
            Piece(x, length, 0f, height);
        }

        /// <summary>Šuplja zgrada s krovom: otvori za južni (z0), sjeverni (z1), istočni (x1) i zapadni (x0) zid.
        /// Spratovi iznad prizemlja dobiju prozore na fasadi; emissive pali svjetlo u nekima.</summary>
        public void Building(float x0, float z0, float x1, float z1, float h, string mat,
            float[][] windowWalls = null, float[][] northWalls = null, float[][] eastWalls = null, float[][] westWalls = null, bool emissive = false)
        {
            // Builds one wall, then rows of thin glass boxes on its outer face for the upper
            // floors.
            void Side(Vector3 start, float len, bool horiz, float[][] holes, Vector3 outward)
            {
                Wall(start, len, h, horiz, mat, holes, WallThickness);
                Vector3 dir = horiz ? Vector3.right : Vector3.forward;
                // One window per 3.5 m of wall; walls shorter than 3.5 m get none, and the inner
                // loop does not run.
                int n = Mathf.FloorToInt(len / 3.5f);
                // Rows start at 4.5 m and repeat every 3 m while one metre of wall remains above;
                // for h = 12 that gives rows at 4.5, 7.5 and 10.5.
                for (float y = 4.5f; y + 1f < h; y += 3f)
                    for (int i = 0; i < n; i++)
                    {
                        // Windows are centred in n equal slots; a 10 m wall gets n = 2, at 2.5 and
                        // 7.5.
                        float o = (i + 0.5f) * len / n;
                        // A window is skipped if it overlaps a door or other hole, with 0.6 m of
                        // horizontal and 0.7 m of vertical margin.
                        if (holes != null && holes.Any(w => Mathf.Abs(w[0] - o) < w[1] / 2f + 0.6f && w[2] < y + 0.7f && w[3] > y - 0.7f)) continue;
                        // With emissive set, each window is lit with a 30% chance.
                        bool lit = emissive && Random.value < 0.3f;
                        // The window sits just outside the wall face, half the thickness plus 3 cm
                        // out, and has no collider.
                        Box(start + dir * o + Vector3.up * y + outward * (WallThickness / 2f + 0.03f),
                            horiz ? new Vector3(1.2f, 1.4f, 0.05f) : new Vector3(0.05f, 1.4f, 1.2f), lit ? "svjetlo" : "staklo", false)
                            .name = lit ? "Fasada_prozor_svjetlo" : "Fasada_prozor_tamni";
                    }
            }
            // South and north walls run along x from x0; east and west run along z from z0. Each
            // gets its own hole list and outward direction.
            Side(new Vector3(x0, 0f, z0), x1 - x0, true, windowWalls, Vector3.back);
            Side(new Vector3(x0, 0f, z1), x1 - x0, true, northWalls, Vector3.forward);
            Side(new Vector3(x1, 0f, z0), z1 - z0, false, eastWalls, Vector3.right);
            Side(new Vector3(x0, 0f, z0), z1 - z0, false, westWalls, Vector3.left);
            // Walls are centred on the footprint lines, so a post at each corner fills the square
            // where two walls meet.
            foreach (var c in new[] { new Vector3(x0, 0f, z0), new Vector3(x1, 0f, z0), new Vector3(x0, 0f, z1), new Vector3(x1, 0f, z1) })
                Box(c + Vector3.up * h / 2f, new Vector3(WallThickness, h, WallThickness), mat); // uglovi
            // The roof is one wall thickness wider and deeper than the footprint so it covers the
            // walls' outer faces, and it rests on top of them.
            Box(new Vector3((x0 + x1) / 2f, h + 0.1f, (z0 + z1) / 2f), new Vector3(x1 - x0 + WallThickness, 0.2f, z1 - z0 + WallThickness), "beton_tamni"); // krov
        }

        /// <summary>
        /// Lifts the centre by half the size so the crate stands on the given bottom point.
        /// </summary>
        public GameObject Crate(Vector3 bottom, float size = 0.9f, float rotY = 0f)
            => Box(bottom + Vector3.up * size / 2f, Vector3.one * size, "drvo", true, "drvo", rotY);

        public GameObject Barrel(Vector3 bottom, string mat) => Cylinder(bottom + Vector3.up * 0.45f, 0.3f, 0.9f, mat);

        public Transform Car(Vector3 pos, float rotY, string mat, int type = -1) => Vehicles.Build(this, pos, rotY, mat, type);

        /// <summary>Ulična svjetiljka; pokvarena treperi.</summary>
        public void LampPost(Vector3 bottom, float h, bool broken = false)
        {
            Cylinder(bottom + Vector3.up * h / 2f, 0.08f, h, "metal_tamni");
            Box(bottom + new Vector3(0.4f, h, 0f), new Vector3(0.9f, 0.08f, 0.08f), "metal_tamni", false);
            Box(bottom + new Vector3(0.8f, h - 0.08f, 0f), new Vector3(0.35f, 0.08f, 0.25f), "svjetlo", false);
            // The light sits 0.3 m under the lamp head, and its range grows with the pole height
            // (3 × h).
            var l = PointLight(bottom + new Vector3(0.8f, h - 0.3f, 0f), new Color(1f, 0.82f, 0.55f), 2.5f, h * 3f);
            // Flicker is put on the light's own object, so it dims this light.
            if (broken) l.gameObject.AddComponent<Flicker>();
        }

        public void Fence(Vector3 a, Vector3 b, float h = 2.2f)
        {
            Vector3 d = b - a;
            // The rail's length is its local z, so this yaw turns z toward b; a = (0,0,0) and b =
            // (4,0,4) give 45°.
            Box((a + b) / 2f + Vector3.up * h / 2f, new Vector3(0.05f, h, d.magnitude), "metal_tamni", rotY: Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
            // Posts stand at most 4 m apart, with n+1 posts including both ends; a 10 m fence
            // gives n = 3 and posts at 0, 3.33, 6.67 and 10.
            int n = Mathf.CeilToInt(d.magnitude / 4f);
            for (int i = 0; i <= n; i++)
                Box(a + d * i / n + Vector3.up * h / 2f, new Vector3(0.1f, h, 0.1f), "metal_tamni", false); // stubovi
        }

        public void Tree(Vector3 pos, float h)
        {
            // The int overload excludes its upper bound, so this yields 0 or 1.
            int kind = Random.Range(0, 2);
            string key = kind == 0 ? "bor" : "listopadno";
            var trunk = Mats.Solid(new Color(0.22f, 0.16f, 0.11f), 0.15f);
            var leaf = kind == 0 ? Mats.Solid(new Color(0.07f, 0.15f, 0.08f), 0.12f) : Mats.Solid(new Color(0.16f, 0.25f, 0.09f), 0.12f);
            // The mesh is built only the first time each kind is needed; later trees share it.
            if (!_meshes.TryGetValue(key, out var mesh))
            {
                var pm = new ProcMesh();
                pm.Limb(trunk, Vector3.zero, new Vector3(0f, 3.4f, 0f), 0.3f, 0.14f, 6);
                if (kind == 0)
                {
                    pm.Cone(leaf, new Vector3(0f, 1.4f, 0f), 2.3f, 3.6f, 10);
                    pm.Cone(leaf, new Vector3(0f, 3.0f, 0f), 1.8f, 3.4f, 10);
                    pm.Cone(leaf, new Vector3(0f, 4.6f, 0f), 1.2f, 2.4f, 9);
                }
                else
                {
                    pm.Ellipsoid(leaf, new Vector3(0f, 4.6f, 0f), new Vector3(2.2f, 1.7f, 2.2f), null, 10, 6);
                    pm.Ellipsoid(leaf, new Vector3(1f, 4f, 0.5f), new Vector3(1.5f, 1.2f, 1.5f), null, 9, 6);
                }
                _meshes[key] = mesh = pm.BuildMesh(key);
            }
            var go = new GameObject("drvo_" + key);
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            // Scaling by h/7 makes the whole tree h metres tall.
            go.transform.localScale = Vector3.one * (h / 7f);   // mreža je visoka ~7 m
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { trunk, leaf };
            var cc = go.AddComponent<CapsuleCollider>();
            // The capsule covers only the trunk and is in mesh space, so it scales with the tree.
            cc.radius = 0.3f; cc.height = 7f; cc.center = Vector3.up * 3.5f;
            go.AddComponent<Surface>().kind = "drvo";
        }

        public void Rock(Vector3 pos, float size)
        {
            var go = new GameObject("kamen");
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            go.transform.localScale = Vector3.one * size;
            // Picks one of three rock shapes, indices 0 to 2.
            var mesh = RockMesh.Get(Random.Range(0, 3));
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = Mats.Get("kamen");
            // The collider uses the same mesh as the renderer, so collisions match the visible
            // shape.
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
        }

        public Light PointLight(Vector3 pos, Color c, float intensity, float range, bool shadow = false)
        {
            var go = new GameObject("svjetlo");
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.intensity = intensity; l.range = range;
            // Shadows are off unless asked for; when on, they are soft.
            l.shadows = shadow ? LightShadows.Soft : LightShadows.None;
            return l;
        }
    }
}
