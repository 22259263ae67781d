// Stand-in for the engine's scene bookkeeping: which scene each root object lives in, the scene builders the
// host registers, and loads/unloads that complete over frames.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly int handle = ++s_NextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded;
        public bool isLive;
        public bool unloaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class SceneRegistry
    {
        internal static readonly List<(string name, Action build)> Builders = new List<(string, Action)>();
        internal static readonly List<SceneData> LoadedScenes = new List<SceneData>();
        internal static readonly List<SceneData> Loading = new List<SceneData>();
        static readonly List<Action> s_Pending = new List<Action>();
        static SceneData s_Active;
        static SceneData s_Building;
        static SceneData s_DontDestroy;
        internal static int AssetMode;

        internal static void Reset()
        {
            foreach (SceneData s in LoadedScenes.ToArray()) Unload(s);
            LoadedScenes.Clear();
            Loading.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Building = null;
            s_DontDestroy = null;
            AssetMode = 0;
        }

        internal static SceneData ActiveScene
        {
            get
            {
                if (s_Active == null || !s_Active.isLoaded)
                {
                    s_Active = LoadedScenes.Find(s => s != s_DontDestroy);
                    if (s_Active == null) s_Active = CreateLoaded("Untitled", -1);
                }
                return s_Active;
            }
            set => s_Active = value;
        }

        internal static SceneData DontDestroyOnLoadScene => s_DontDestroy ??= CreateLoaded("DontDestroyOnLoad", -1);
        internal static SceneData DontDestroyOnLoadSceneIfAny => s_DontDestroy;

        // Where a new game object goes: nowhere while an asset is made, the scene being built, else the active one.
        internal static SceneData TargetForNewObjects => AssetMode > 0 ? null : s_Building ?? ActiveScene;

        static SceneData CreateLoaded(string name, int buildIndex)
        {
            SceneData s = new SceneData { name = name, buildIndex = buildIndex, isLoaded = true, isLive = true };
            LoadedScenes.Add(s);
            return s;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            SetSceneRecursive(go, scene);
            if (scene != null && !scene.roots.Contains(go)) scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => go.m_Scene?.roots.Remove(go);

        internal static void MoveRoot(GameObject go, SceneData scene)
        {
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        internal static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            foreach (Transform child in go.m_Transform.m_Children)
                SetSceneRecursive(child.m_GameObject, scene);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (!includeInactive && typeof(Component).IsAssignableFrom(type))
            {
                foreach (Component c in Lifecycle.Live(type).ToArray())
                    if (c != null && !c.m_Destroyed) yield return c;
                yield break;
            }
            foreach (SceneData scene in LoadedScenes.ToArray())
                foreach (GameObject root in scene.roots.ToArray())
                    foreach (Transform t in GameObject.EnumerateInChildren<Transform>(root, includeInactive))
                    {
                        if (type.IsInstanceOfType(t.m_GameObject)) yield return t.m_GameObject;
                        foreach (Component c in t.m_GameObject.m_Components.ToArray())
                            if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
                    }
        }

        internal static string NameOfBuildIndex(int index) =>
            index >= 0 && index < Builders.Count ? Builders[index].name : null;

        // ---- Loading ----

        internal static AsyncOperation BeginLoad(string name, LoadSceneMode mode, int frames)
        {
            int index = Builders.FindIndex(b => b.name == name);
            if (index < 0)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            SceneData scene = new SceneData { name = name, buildIndex = index };
            Loading.Add(scene);
            AsyncOperation op = new AsyncOperation();
            int remaining = frames;
            void Step()
            {
                remaining--;
                if (remaining > 0 || !op.allowSceneActivation)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.9f / frames);
                    s_Pending.Add(Step);
                    return;
                }
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData s in LoadedScenes.ToArray())
                        if (s != s_DontDestroy) Unload(s);
                Build(scene, Builders[index].build);
                if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.isLoaded) s_Active = scene;
                op.Complete();
            }
            s_Pending.Add(Step);
            return op;
        }

        // Runs the builder (the scene file's content), then wakes the scene's objects as a load does.
        internal static void Build(SceneData scene, Action build)
        {
            Loading.Remove(scene);
            SceneData previous = s_Building;
            s_Building = scene;
            try
            {
                build();
            }
            finally
            {
                s_Building = previous;
            }
            scene.isLoaded = true;
            LoadedScenes.Add(scene);
            scene.isLive = true;
            foreach (GameObject root in scene.roots.ToArray())
                Lifecycle.Refresh(root);
        }

        internal static AsyncOperation BeginUnload(SceneData scene)
        {
            // This stub lets the only loaded scene be unloaded and leaves nothing loaded, while
            // Unity refuses to unload the last loaded scene and returns null.
            if (scene == null || !scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(() =>
            {
                Unload(scene);
                op.Complete();
            });
            return op;
        }

        static void Unload(SceneData scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.roots.ToArray())
                Lifecycle.DestroyNow(root);
            scene.isLoaded = false;
            scene.isLive = false;
            scene.unloaded = true;
            LoadedScenes.Remove(scene);
            if (s_Active == scene) s_Active = LoadedScenes.Find(s => s != s_DontDestroy);
        }

        // Called once a frame by the player loop: moves pending loads and unloads along.
        internal static void Update()
        {
            if (s_Pending.Count == 0) return;
            Action[] pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Action a in pending) a();
        }
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// The priority is stored here but never read. Pending operations always run in the order
        /// they were queued, unlike Unity, which uses priority to order queued asynchronous
        /// operations.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> callbacks = m_Completed;
            m_Completed = null;
            callbacks?.Invoke(this);
        }
    }
}
