// Stand-in for the engine's script lifecycle: Awake, OnEnable, Start, OnDisable, OnDestroy called by name
// through reflection as Unity calls its messages, the list of live components, delayed destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_ByName = new Dictionary<(Type, string, Type), MethodInfo>();

        public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        public static Messages For(Type type)
        {
            if (s_Cache.TryGetValue(type, out Messages m)) return m;
            m = new Messages
            {
                Awake = Find(type, "Awake", null),
                OnEnable = Find(type, "OnEnable", null),
                Start = Find(type, "Start", null),
                Update = Find(type, "Update", null),
                FixedUpdate = Find(type, "FixedUpdate", null),
                LateUpdate = Find(type, "LateUpdate", null),
                OnDisable = Find(type, "OnDisable", null),
                OnDestroy = Find(type, "OnDestroy", null),
                OnApplicationQuit = Find(type, "OnApplicationQuit", null)
            };
            s_Cache[type] = m;
            return m;
        }

        // The most derived instance method of that name taking no argument (or one of argType), public or not.
        public static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (s_ByName.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            Type[] args = argType == null ? Type.EmptyTypes : new[] { argType };
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found != null) break;
            }
            s_ByName[key] = found;
            return found;
        }
    }

    internal static class Lifecycle
    {
        // Components whose game object is active in a live scene, in the order they became live.
        static readonly List<Component> s_Live = new List<Component>();
        static int s_LiveHoles;
        static readonly Dictionary<Type, (int version, List<Component> list)> s_LiveByType = new Dictionary<Type, (int, List<Component>)>();
        internal static int LiveVersion;

        // Enabled MonoBehaviours in the order OnEnable was called: the update list.
        static readonly List<MonoBehaviour> s_Enabled = new List<MonoBehaviour>();
        static int s_EnabledHoles;
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();

        internal static int Suspended;

        internal static void Reset()
        {
            s_Live.Clear(); s_LiveHoles = 0; s_LiveByType.Clear(); LiveVersion++;
            s_Enabled.Clear(); s_EnabledHoles = 0; s_StartQueue.Clear(); s_DestroyQueue.Clear();
            Suspended = 0;
        }

        internal static void Call(Object target, MethodInfo method, params object[] args)
        {
            if (method == null) return;
            try
            {
                // In this stub, any message whose method returns an IEnumerator is started as a
                // coroutine if its object is active, including Awake and Update. Unity treats only
                // some messages as coroutines, such as Start, and does not treat Awake or Update
                // that way.
                object result = method.Invoke(target, args.Length == 0 ? null : args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    Coroutines.StartStarted(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        static bool IsLive(Component c)
        {
            GameObject go = c.m_GameObject;
            return Suspended == 0 && !c.m_Destroyed && go != null && !go.m_Destroyed && go.m_Scene != null && go.m_Scene.isLive && go.activeInHierarchy;
        }

        // Brings a game object and its children in step with their activity: Awake and OnEnable, or OnDisable.
        internal static void Refresh(GameObject go)
        {
            if (go == null || Suspended > 0) return;
            foreach (Component c in go.m_Components.ToArray())
                RefreshComponent(c);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                Refresh(child.m_GameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (Suspended > 0) return;
            bool live = IsLive(c);
            if (live && !c.m_Live)
            {
                c.m_Live = true;
                s_Live.Add(c);
                LiveVersion++;
            }
            if (live && !c.m_Awakened)
            {
                c.m_Awakened = true;
                if (c is MonoBehaviour) Call(c, Messages.For(c.GetType()).Awake);
                live = IsLive(c);
            }
            bool enable = live && (!(c is Behaviour b) || b.enabled);
            if (enable && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                if (c is MonoBehaviour mb)
                {
                    s_Enabled.Add(mb);
                    if (!c.m_StartQueued)
                    {
                        c.m_StartQueued = true;
                        s_StartQueue.Add(mb);
                    }
                    Call(c, Messages.For(c.GetType()).OnEnable);
                }
            }
            else if (!enable && c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                if (c is MonoBehaviour mb)
                {
                    int i = s_Enabled.IndexOf(mb);
                    if (i >= 0) { s_Enabled[i] = null; s_EnabledHoles++; }
                    Call(c, Messages.For(c.GetType()).OnDisable);
                }
            }
            if (!IsLive(c) && c.m_Live)
            {
                c.m_Live = false;
                int i = s_Live.IndexOf(c);
                if (i >= 0) { s_Live[i] = null; s_LiveHoles++; }
                LiveVersion++;
                if (c is MonoBehaviour mb && !c.gameObject.activeInHierarchy) Coroutines.StopAll(mb);
            }
        }

        // Live components of a type (or interface), in the order they became live.
        internal static List<Component> Live(Type type)
        {
            if (s_LiveByType.TryGetValue(type, out var entry) && entry.version == LiveVersion) return entry.list;
            List<Component> list = new List<Component>();
            foreach (Component c in s_Live)
                if (c != null && type.IsInstanceOfType(c)) list.Add(c);
            s_LiveByType[type] = (LiveVersion, list);
            return list;
        }

        internal static IEnumerable<T> Live<T>() where T : class
        {
            foreach (Component c in Live(typeof(T)))
                yield return c as T;
        }

        // ---- Per-frame calls ----

        internal static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                    if (!mb.m_Destroyed && mb.m_EnableCalled)
                    {
                        mb.m_Started = true;
                        Call(mb, Messages.For(mb.GetType()).Start);
                    }
                    else if (!mb.m_Destroyed)
                        mb.m_StartQueued = false;
            }
        }

        internal static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            Compact();
            int count = s_Enabled.Count;
            for (int i = 0; i < count && i < s_Enabled.Count; i++)
            {
                MonoBehaviour mb = s_Enabled[i];
                // Start comes before the first update: one enabled in this frame's course waits for the next frame.
                if (mb == null || !mb.m_EnableCalled || !mb.m_Started || mb.m_Destroyed) continue;
                MethodInfo m = pick(Messages.For(mb.GetType()));
                if (m != null) Call(mb, m);
            }
        }

        internal static void BroadcastQuit()
        {
            foreach (MonoBehaviour mb in s_Enabled.ToArray())
                if (mb != null && !mb.m_Destroyed)
                    Call(mb, Messages.For(mb.GetType()).OnApplicationQuit);
        }

        static void Compact()
        {
            if (s_EnabledHoles > 64 || (s_EnabledHoles > 0 && s_EnabledHoles * 4 > s_Enabled.Count))
            {
                s_Enabled.RemoveAll(x => x == null);
                s_EnabledHoles = 0;
            }
            if (s_LiveHoles > 64 || (s_LiveHoles > 0 && s_LiveHoles * 4 > s_Live.Count))
            {
                s_Live.RemoveAll(x => x == null);
                s_LiveHoles = 0;
            }
        }

        // ---- Destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = s_DestroyQueue.FindAll(d => d.time <= Time.time);
            s_DestroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due)
                if (!d.obj.m_Destroyed) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    // When a ScriptableObject is destroyed, this stub calls only OnDestroy on it
                    // and leaves out OnDisable. Unity calls OnDisable on a destroyed
                    // ScriptableObject before OnDestroy.
                    Call(obj, obj is ScriptableObject ? Messages.For(obj.GetType()).OnDestroy : null);
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            c.m_Destroyed = true;
            if (c.m_EnableCalled && c is MonoBehaviour mb)
            {
                c.m_EnableCalled = false;
                int i = s_Enabled.IndexOf(mb);
                if (i >= 0) { s_Enabled[i] = null; s_EnabledHoles++; }
                Call(c, Messages.For(c.GetType()).OnDisable);
            }
            if (c.m_Awakened && c is MonoBehaviour)
                Call(c, Messages.For(c.GetType()).OnDestroy);
            if (c is MonoBehaviour m) Coroutines.StopAll(m);
            if (c.m_Live)
            {
                c.m_Live = false;
                int i = s_Live.IndexOf(c);
                if (i >= 0) { s_Live[i] = null; s_LiveHoles++; }
                LiveVersion++;
            }
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            go.m_BeingDestroyed = true;
            Refresh(go);
            DestroyHierarchy(go);
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
                t.m_Parent.m_Children.Remove(t);
            else
                SceneRegistry.RemoveRoot(go);
            t.m_Parent = null;
        }

        static void DestroyHierarchy(GameObject go)
        {
            go.m_BeingDestroyed = true;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Transform tr)
                {
                    tr.m_Destroyed = true;
                    continue;
                }
                DestroyComponent(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                DestroyHierarchy(child.m_GameObject);
            go.m_Destroyed = true;
        }
    }
}
