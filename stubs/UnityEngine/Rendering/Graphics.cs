// Stand-in for the Unity engine: Graphics draw calls, RenderParams and StaticBatchingUtility (nothing is drawn).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct RenderParams
    {
        public RenderParams(Material mat) : this() { material = mat; layer = 0; receiveShadows = true; shadowCastingMode = ShadowCastingMode.On; }

        public Material material { get; set; }
        public Bounds worldBounds { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public int layer { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing in this stub; Unity renders the mesh instances here.
        /// </summary>
        public static void RenderMeshInstanced(RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData, int instanceCount = -1, int startInstance = 0) { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
