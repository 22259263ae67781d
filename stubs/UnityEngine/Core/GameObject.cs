// Stand-in for UnityEngine.GameObject: components, activity, tag, layer, scene membership.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal SceneData m_Scene;
        [NonSerialized] internal bool m_BeingDestroyed;
        [NonSerialized] string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null, true) { }

        public GameObject(string name, params Type[] components) : this(name, components, true) { }

        internal GameObject(string name, Type[] components, bool placeInScene)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (placeInScene)
                SceneRegistry.AddRoot(this, SceneRegistry.TargetForNewObjects);
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(RectTransform) && t != typeof(Transform))
                        AddComponent(t);
        }

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        public Scene scene => new Scene(m_Scene);

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is taken as a tag here, and null or empty becomes Untagged; Unity accepts
            // only tags defined in the project and reports an error for others.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        // Active here and in every parent; an object in no scene (an asset) counts by its own flags.
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_BeingDestroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Lifecycle.Refresh(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract)
                        AddComponent(t);

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    m_Transform.ReplaceWith(new RectTransform());
                return m_Transform;
            }

            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            FieldSerializer.FillDefaults(c);
            m_Components.Add(c);
            Lifecycle.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in Subtree<T>(this, includeInactive))
                return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            new List<T>(Subtree<T>(this, includeInactive)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is T found && !c.m_Destroyed) return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is T found && !c.m_Destroyed) list.Add(found);
            }
            return list.ToArray();
        }

        // Depth first, this object first; inactive objects are skipped unless asked for.
        internal static IEnumerable<T> EnumerateInChildren<T>(GameObject root, bool includeInactive) =>
            includeInactive || root.activeInHierarchy ? Subtree<T>(root, includeInactive) : Array.Empty<T>();

        // This object whatever its state (as GetComponent(s)InChildren search it), then the children that are
        // active themselves, unless inactive ones are asked for too.
        static IEnumerable<T> Subtree<T>(GameObject go, bool includeInactive)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is T t && !c.m_Destroyed) yield return t;
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                    foreach (T t in Subtree<T>(child.m_GameObject, includeInactive))
                        yield return t;
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            foreach (SceneData scene in SceneRegistry.LoadedScenes)
                foreach (GameObject root in scene.roots.ToArray())
                {
                    if (!root.activeInHierarchy) continue;
                    if (root.name == name) return root;
                    Transform found = root.transform.Find(name);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    found = FindDeep(root.transform, name);
                    if (found != null) return found.gameObject;
                }
            return null;
        }

        static Transform FindDeep(Transform t, string name)
        {
            foreach (Transform child in t.m_Children)
            {
                if (!child.m_GameObject.m_ActiveSelf) continue;
                if (child.name == name) return child;
                Transform found = FindDeep(child, name);
                if (found != null) return found;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag no object carries just gives an empty array here; Unity throws for a tag not
        /// defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (SceneData scene in SceneRegistry.LoadedScenes)
                foreach (GameObject root in scene.roots.ToArray())
                    foreach (Transform t in EnumerateInChildren<Transform>(root, false))
                        if (t.m_GameObject.m_Tag == tag) list.Add(t.m_GameObject);
            return list.ToArray();
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
