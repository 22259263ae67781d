// Stand-in for UnityEngine.Animation, AnimationClip, Animator and RuntimeAnimatorController: nothing moves, but a
// played clip runs for its length in game time, and animator parameters keep the values set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        List<string> m_Names = new List<string>();
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        [NonSerialized] string m_Playing;
        [NonSerialized] float m_End;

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
