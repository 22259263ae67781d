// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: shader property values kept by id
// (Shader.PropertyToID) and so by name; nothing is drawn with them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();

        Shader() { }

        internal Shader(string name) { this.name = name; }

        // One id a property name for the whole run, as in the engine.
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id))
            {
                id = s_Names.Count;
                s_Names.Add(name);
                s_Ids[name] = id;
            }
            return id;
        }

        // What a material without a shader of its own shows.
        internal static readonly Shader Error = new Shader("Hidden/InternalErrorShader");
    }

    // Property values of a material or property block. Colors are stored as vectors, as the engine does.
    [Serializable]
    internal sealed class PropertySheet
    {
        [Serializable]
        internal struct Entry
        {
            public int id;
            public Vector4 vector;
            public Texture texture;
        }

        List<Entry> m_Floats = new List<Entry>();
        List<Entry> m_Vectors = new List<Entry>();
        List<Entry> m_Textures = new List<Entry>();

        internal PropertySheet Copy()
        {
            return new PropertySheet
            {
                m_Floats = new List<Entry>(m_Floats),
                m_Vectors = new List<Entry>(m_Vectors),
                m_Textures = new List<Entry>(m_Textures)
            };
        }

        static void Set(List<Entry> list, Entry e)
        {
            int i = list.FindIndex(x => x.id == e.id);
            if (i >= 0) list[i] = e; else list.Add(e);
        }

        static bool TryGet(List<Entry> list, int id, out Entry e)
        {
            int i = list.FindIndex(x => x.id == id);
            e = i >= 0 ? list[i] : default;
            return i >= 0;
        }

        internal void SetFloat(int id, float value) => Set(m_Floats, new Entry { id = id, vector = new Vector4(value, 0f, 0f, 0f) });
        internal float GetFloat(int id) => TryGet(m_Floats, id, out Entry e) ? e.vector.x : 0f;
        internal void SetVector(int id, Vector4 value) => Set(m_Vectors, new Entry { id = id, vector = value });
        internal Vector4 GetVector(int id) => TryGet(m_Vectors, id, out Entry e) ? e.vector : Vector4.zero;
        internal void SetTexture(int id, Texture value) => Set(m_Textures, new Entry { id = id, texture = value });
        internal Texture GetTexture(int id) => TryGet(m_Textures, id, out Entry e) ? e.texture : null;
        internal bool Has(int id) => TryGet(m_Floats, id, out _) || TryGet(m_Vectors, id, out _) || TryGet(m_Textures, id, out _);
        internal void Clear() { m_Floats.Clear(); m_Vectors.Clear(); m_Textures.Clear(); }
    }

    public class Material : Object
    {
        Shader m_Shader;
        PropertySheet m_Properties = new PropertySheet();

        Material() : this(Shader.Error) { }

        public Material(Shader shader)
        {
            m_Shader = shader != null ? shader : Shader.Error;
        }

        // A copy with the source's shader and property values.
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Properties = source.m_Properties.Copy();
            name = source.name;
        }

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value != null ? value : Shader.Error;
        }

        /// <summary>
        /// True only once a value has been set on this material, by name or id; Unity instead
        /// reports whether the shader declares the property, whether or not anything was set.
        /// </summary>
        public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Properties.Has(nameID);

        public void SetFloat(string name, float value) => m_Properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.SetFloat(nameID, value);
        /// <summary>
        /// A property that was never set reads as 0 here (GetVector gives zero and GetTexture
        /// null), where Unity gives the default value the shader declares for it.
        /// </summary>
        public float GetFloat(string name) => m_Properties.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetColor(string name, Color value) => m_Properties.SetVector(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.SetVector(nameID, value);
        public Color GetColor(string name) => m_Properties.GetVector(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Properties.GetVector(nameID);

        public void SetVector(string name, Vector4 value) => m_Properties.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_Properties.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);

        public void SetTexture(string name, Texture value) => m_Properties.SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.SetTexture(nameID, value);
        public Texture GetTexture(string name) => m_Properties.GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);
    }

    // Per-draw properties for Graphics.DrawMeshInstanced, which draws nothing here.
    public sealed class MaterialPropertyBlock
    {
    }
}
