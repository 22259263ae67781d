// Stand-in for the engine's serialization: the serialized fields of a script are never null (as after
// deserialization), and Instantiate copies them into a clone, pointing references inside the clone at its parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class FieldSerializer
    {
        /// <summary>
        /// Nesting deeper than 7 levels is cut off here: Fill gives null and Copy drops the value.
        /// Unity's serializer allows 10 levels before it stops.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        static bool IsUserSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
            && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace != null && t.Namespace.StartsWith("System"))
            && t.Assembly != typeof(object).Assembly && !t.IsGenericTypeDefinition;

        // Whether Unity would serialize a field of this type.
        internal static bool IsSerializableType(Type t, bool allowCollections = true)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray)
                return allowCollections && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollections && IsSerializableType(t.GetGenericArguments()[0], false);
            if (IsEngineType(t)) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(t);
            return IsUserSerializable(t);
        }

        // Instance fields that the engine keeps for this type: for game types, public or [SerializeField] ones;
        // for the engine's own types, all of their state.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!engine && !IsSerializableType(f.FieldType)) continue;
                    if (engine && !IsSerializableType(f.FieldType) && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))) continue;
                    list.Add(f);
                }
            }
            cached = list.ToArray();
            s_Fields[type] = cached;
            return cached;
        }

        // ---- Defaults ----

        internal static void FillDefaults(object obj) => FillDefaults(obj, 0);

        static void FillDefaults(object obj, int depth)
        {
            if (obj == null || depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (IsEngineType(f.DeclaringType)) continue;
                object value = f.GetValue(obj);
                object filled = Fill(value, f.FieldType, depth);
                if (!ReferenceEquals(filled, value) || (filled != null && filled.GetType().IsValueType))
                    f.SetValue(obj, filled);
            }
        }

        static object Fill(object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type) || type.IsPrimitive || type.IsEnum) return value;
            if (value == null)
            {
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (depth >= MaxDepth) return null;
                value = New(type);
                if (value == null) return null;
            }
            if (type.IsArray || value is IList)
            {
                IList list = (IList)value;
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                if (!typeof(Object).IsAssignableFrom(element) && !element.IsPrimitive && !element.IsEnum)
                    for (int i = 0; i < list.Count; i++)
                        list[i] = Fill(list[i], element, depth + 1);
                return value;
            }
            if (!IsEngineType(type) && type != typeof(string))
                FillDefaults(value, depth + 1);
            return value;
        }

        static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- Copy (Instantiate) ----

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map, 0));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                // The clone gets a fresh event with no listeners. Unity's Instantiate carries the
                // persistent listeners of a serialized UnityEvent over to the clone.
                case Events.UnityEventBase _:
                    return Activator.CreateInstance(value.GetType(), true);
                // Only the keys are copied, so the clone's curve keeps the default wrap modes and
                // the clone's gradient keeps the default blend mode. Unity copies these settings
                // along with the keys.
                case AnimationCurve curve:
                    return new AnimationCurve(curve.keys);
                case Gradient gradient:
                    Gradient g = new Gradient();
                    g.SetKeys(gradient.colorKeys, gradient.alphaKeys);
                    return g;
            }
            Type actual = value.GetType();
            if (actual.IsPrimitive || actual.IsEnum) return value;
            if (depth > MaxDepth) return null;
            if (value is Array array)
            {
                Type element = actual.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Copy(array.GetValue(i), element, map, depth + 1), i);
                return copy;
            }
            if (actual.IsGenericType && actual.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(actual);
                Type element = actual.GetGenericArguments()[0];
                foreach (object item in source) copy.Add(Copy(item, element, map, depth + 1));
                return copy;
            }
            if (IsEngineType(actual) && actual.IsValueType) return value;
            if (actual.IsValueType || IsUserSerializable(actual))
            {
                object copy = actual.IsValueType ? value : New(actual);
                foreach (FieldInfo f in SerializedFields(actual))
                    f.SetValue(copy, Copy(f.GetValue(value), f.FieldType, map, depth + 1));
                return copy;
            }
            return null;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = CloneAsset(original);
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            Lifecycle.Suspended++;
            try
            {
                clone = CloneHierarchy(sourceGo, map);
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                        FieldSerializer.CopyFields(c, pair.Value, map);
                clone.name = sourceGo.name + "(Clone)";

                Transform t = clone.m_Transform;
                Transform source = sourceGo.m_Transform;
                clone.m_Scene = parent != null ? parent.m_GameObject.m_Scene : SceneRegistry.TargetForNewObjects;
                if (parent != null)
                {
                    t.AttachTo(parent);
                    if (worldStays)
                    {
                        t.position = source.position;
                        t.rotation = source.rotation;
                    }
                }
                else
                {
                    SceneRegistry.AddRoot(clone, clone.m_Scene);
                    if (worldStays)
                    {
                        t.m_LocalPosition = source.position;
                        t.m_LocalRotation = source.rotation;
                    }
                }
                SceneRegistry.SetSceneRecursive(clone, clone.m_Scene);
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally
            {
                Lifecycle.Suspended--;
            }
            Lifecycle.Refresh(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            Type transformType = source.m_Transform.GetType();
            GameObject clone = new GameObject(source.name, transformType == typeof(RectTransform) ? new[] { typeof(RectTransform) } : null, false);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;

            Transform st = source.m_Transform, ct = clone.m_Transform;
            map[st] = ct;
            FieldSerializer.CopyFields(st, ct, map);
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject childClone = CloneHierarchy(child.m_GameObject, map);
                childClone.m_Transform.m_Parent = ct;
                ct.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = original.CloneShallow();
            FieldSerializer.CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) ScriptableObject.Initialize(so);
            return copy;
        }
    }
}
