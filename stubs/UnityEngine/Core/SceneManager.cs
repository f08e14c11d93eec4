// Stand-in for the Unity engine: SceneManagement (scenes are factories registered with Engine; loads happen at the end of the frame).
using System;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined here, unlike Unity, which also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal string m_name;
        public string name => m_name ?? "";
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.HasScene(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings."); return; }
            Engine.RequestSceneLoad(sceneName);
        }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseSceneLoaded(string name)
        {
            try { sceneLoaded?.Invoke(new Scene { m_name = name }, LoadSceneMode.Single); } catch (Exception e) { Engine.ReportException(e); }
        }
    }
}
