// Stand-in for the Unity engine: Renderer, MeshRenderer, MeshFilter, LineRenderer, TrailRenderer (values kept, nothing drawn).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        bool[] _instanced = new bool[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }

        /// <summary>World bounds: the mesh's bounds through the transform, else a point at the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf ? mf.sharedMesh : null;
                if (!mesh) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var c = new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z);
                    b.Encapsulate(m.MultiplyPoint3x4(c));
                }
                return b;
            }
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0) sharedMaterials = new[] { value };
                else { _materials[0] = value; _instanced[0] = false; }
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = value == null ? new Material[0] : (Material[])value.Clone();
                _instanced = new bool[_materials.Length];
            }
        }

        /// <summary>As in Unity: the first read gives this renderer its own copy of the material.</summary>
        public Material material
        {
            get { return _materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (_instanced.Length > 0) _instanced[0] = true; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) Instance(i); return (Material[])_materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < _instanced.Length; i++) _instanced[i] = true; }
        }

        Material Instance(int i)
        {
            if (!_instanced[i] && _materials[i])
                _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
            _instanced[i] = true;
            return _materials[i];
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;

        /// <summary>
        /// Only sharedMesh exists in this stub; Unity's MeshFilter also has mesh, which gives the
        /// filter its own copy of the shared mesh.
        /// </summary>
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[2];

        public int positionCount
        {
            get => _positions.Length;
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(_positions, p, Math.Min(p.Length, _positions.Length)); _positions = p; }
        }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
    }
}
