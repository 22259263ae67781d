// Stand-in for UnityEngine.Animation, AnimationClip, Animator and RuntimeAnimatorController: nothing moves, but a
// played clip runs for its length in game time, sampling its curves of objects' active and enabled states after
// Update, and animator parameters keep the values set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> m_Curves =
            new List<(string, Type, string, AnimationCurve)>();

        public float length { get; set; }

        // Animates a property of the object at the path (below the Animation's object): "m_IsActive" of a
        // GameObject or "m_Enabled" of a Behaviour, on above 0.5.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) =>
            m_Curves.Add((relativePath, type, propertyName, curve));

        internal void Sample(GameObject root, float time)
        {
            foreach (var (path, type, property, curve) in m_Curves)
            {
                Transform target = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
                if (target == null) continue;
                bool on = curve.Evaluate(time) > 0.5f;
                if (type == typeof(GameObject) && property == "m_IsActive") target.gameObject.SetActive(on);
                else if (property == "m_Enabled" && target.GetComponent(type) is Behaviour b) b.enabled = on;
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        List<string> m_Names = new List<string>();
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        [NonSerialized] string m_Playing;
        [NonSerialized] float m_End;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Headless.Player.AfterUpdate += () =>
        {
            foreach (Animation a in Lifecycle.Live<Animation>())
                if (a.m_Playing != null && a.enabled)
                {
                    AnimationClip c = a.GetClip(a.m_Playing);
                    c?.Sample(a.gameObject, Math.Min(c.length, c.length - (a.m_End - Time.time)));
                    if (Time.time >= a.m_End) a.m_Playing = null;
                }
        };

        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = m_Names.IndexOf(newName);
            if (i >= 0) m_Clips[i] = clip;
            else { m_Names.Add(newName); m_Clips.Add(clip); }
        }

        public AnimationClip GetClip(string name)
        {
            int i = m_Names.IndexOf(name);
            return i >= 0 ? m_Clips[i] : null;
        }

        public bool isPlaying => m_Playing != null && Time.time < m_End;

        public bool IsPlaying(string name) => isPlaying && m_Playing == name;

        public bool Play() => clip != null && Play(clip.name);

        // Starts the named clip from its beginning; false, with a warning, when there is no such clip.
        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null)
            {
                Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!\nPlease attach an animation clip with the name '{animation}' or call this function only for existing animations.");
                return false;
            }
            if (!isActiveAndEnabled) return false;
            m_Playing = animation;
            m_End = Time.time + c.length;
            return true;
        }

        public void Stop() => m_Playing = null;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
    }
}
