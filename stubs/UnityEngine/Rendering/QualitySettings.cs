// Stand-in for the Unity engine: QualitySettings and RenderSettings (values kept) with their enums.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ShadowQuality { Disable = 0, All = 2 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }
    public enum FogMode { ExponentialSquared = 3 }

    public static class QualitySettings
    {
        static int _level = 5;

        /// <summary>
        /// A fixed list here; Unity returns the quality levels set up in the project.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        /// <summary>
        /// Only the index is stored here; in Unity switching levels also applies that level's
        /// vSync, shadow and other settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = Mathf.Clamp(index, 0, names.Length - 1);

        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float lodBias { get; set; } = 2f;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int globalTextureMipmapLimit { get; set; }
        /// <summary>Null: the default pipeline of GraphicsSettings is used.</summary>
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float reflectionIntensity { get; set; } = 1f;
    }
}
