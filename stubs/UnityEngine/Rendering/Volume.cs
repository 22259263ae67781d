// Stand-in for UnityEngine.Rendering.Volume, VolumeProfile, VolumeComponent and its parameters, and the Universal
// pipeline's Vignette and ColorAdjustments overrides: values set and read back (clamped where the engine clamps);
// no post-processing is applied.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Serializable]
    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
            m_Value = Mathf.Clamp(value, min, max);
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// overrides is ignored in this stub; in Unity, Add sets the overrideState of every
        /// parameter of the new component to it.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Exists(c => c is T)) throw new InvalidOperationException("Component already exists in the volume");
            T component = CreateInstance<T>();
            component.name = typeof(T).Name;
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c != null && c.GetType() == typeof(T));
            return component != null;
        }

        // A copy with copies of its overrides, as an instanced profile is.
        internal VolumeProfile Copy()
        {
            VolumeProfile copy = CreateInstance<VolumeProfile>();
            copy.name = name + " (Instance)";
            foreach (VolumeComponent c in components)
                if (c != null) copy.components.Add(Instantiate(c));
            return copy;
        }
    }

    public class Volume : MonoBehaviour
    {
        VolumeProfile m_Shared;
        [NonSerialized] VolumeProfile m_Instance;

        public VolumeProfile sharedProfile
        {
            get => m_Shared;
            set { m_Shared = value; m_Instance = null; }
        }

        // The volume's own copy of its shared profile, made on first read.
        public VolumeProfile profile
        {
            get
            {
                // With no shared profile this stub returns null; Unity instead creates an empty
                // profile and returns that.
                if (m_Instance == null && m_Shared != null) m_Instance = m_Shared.Copy();
                return m_Instance;
            }
            set => m_Instance = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
