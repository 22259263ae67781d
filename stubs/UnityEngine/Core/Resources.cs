// Stand-in for UnityEngine.Resources and ScriptableObject: assets are what the host registered for a path;
// any other path gives a blank placeholder asset of the asked type (missing art is a blank placeholder).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Func<Object>> Registered = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> s_Placeholders = new Dictionary<(string, Type), Object>();

        internal static void Reset()
        {
            Registered.Clear();
            s_Loaded.Clear();
            s_Placeholders.Clear();
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Object asset = LoadRegistered(path);
            if (asset != null)
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
                    return go.GetComponent(systemTypeInstance);
                return null;
            }
            // Unity returns null for a path that holds no asset. This stub returns a placeholder
            // instead, so a caller can get an object where Unity would give null.
            return Placeholder(path, systemTypeInstance);
        }

        static Object LoadRegistered(string path)
        {
            if (s_Loaded.TryGetValue(path, out Object loaded) && loaded != null) return loaded;
            if (!Registered.TryGetValue(path, out Func<Object> create)) return null;
            loaded = CreateAsset(create);
            s_Loaded[path] = loaded;
            return loaded;
        }

        // Runs the factory with new game objects kept out of every scene, as assets are.
        internal static T CreateAsset<T>(Func<T> create)
        {
            SceneRegistry.AssetMode++;
            try { return create(); }
            finally { SceneRegistry.AssetMode--; }
        }

        static Object Placeholder(string path, Type type)
        {
            if (path.Length == 0) return null;
            var key = (path, type);
            if (s_Placeholders.TryGetValue(key, out Object existing) && existing != null) return existing;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object asset = CreateAsset<Object>(() =>
            {
                if (type == typeof(Object) || type == typeof(GameObject))
                    return new GameObject(name);
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (type.IsAbstract || type == typeof(Transform)) return null;
                    GameObject go = new GameObject(name);
                    return go.AddComponent(type);
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                    return ScriptableObject.CreateInstance(type);
                if (type.IsAbstract) return null;
                Object o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            });
            s_Placeholders[key] = asset;
            return asset;
        }

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            FieldSerializer.FillDefaults(so);
            Initialize(so);
            return so;
        }

        // Awake and OnEnable, as the engine calls them on a new or loaded scriptable object.
        internal static void Initialize(ScriptableObject so)
        {
            Lifecycle.Call(so, Messages.Find(so.GetType(), "Awake", null));
            Lifecycle.Call(so, Messages.Find(so.GetType(), "OnEnable", null));
        }
    }
}
