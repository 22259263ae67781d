// Stand-in for UnityEngine.SceneManagement: named scenes whose content the host registers (the builders
// play the part of the scene files); loading runs over frames and reports progress.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        internal SceneData Data => m_Data;

        public int handle => m_Data?.handle ?? 0;
        public string name => m_Data?.name;
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;

        public bool IsValid() => m_Data != null && !m_Data.unloaded;

        public GameObject[] GetRootGameObjects() => m_Data != null ? m_Data.roots.ToArray() : Array.Empty<GameObject>();

        public bool Equals(Scene other) => ReferenceEquals(m_Data, other.m_Data);
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static int sceneCount => SceneRegistry.LoadedScenes.Count;

        public static Scene GetActiveScene() => new Scene(SceneRegistry.ActiveScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !scene.Data.isLoaded || scene.Data == SceneRegistry.DontDestroyOnLoadSceneIfAny)
                return false;
            SceneRegistry.ActiveScene = scene.Data;
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(SceneRegistry.LoadedScenes[index]);

        public static Scene GetSceneByName(string name)
        {
            // Only an exact name matches in this stub; Unity also accepts the scene's path.
            foreach (SceneData s in SceneRegistry.LoadedScenes)
                if (s.name == name) return new Scene(s);
            foreach (SceneData s in SceneRegistry.Loading)
                if (s.name == name) return new Scene(s);
            return default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => SceneRegistry.BeginLoad(sceneName, mode, 1);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(SceneRegistry.NameOfBuildIndex(sceneBuildIndex));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => SceneRegistry.BeginLoad(sceneName, mode, 3);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(SceneRegistry.NameOfBuildIndex(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(Scene scene) => SceneRegistry.BeginUnload(scene.Data);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
    }
}
