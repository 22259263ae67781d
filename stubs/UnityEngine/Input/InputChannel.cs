// Stand-in for an input device's per-frame sampling: the values the host sets (keys, buttons, axes,
// Rewired actions) take effect one per frame at the start of the frame, so a press is down in one frame
// and up in the next; the last value is held until changed.
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    internal sealed class InputChannel<TKey>
    {
        internal sealed class State
        {
            public float value;
            public float previous;
            public readonly Queue<float> pending = new Queue<float>();
            // Unscaled time of the last press that did not complete a double press.
            public float lastPressTime = float.NegativeInfinity;
            public bool doublePressed;
        }

        readonly Dictionary<TKey, State> m_States;
        readonly float m_DoublePressSpeed;

        internal InputChannel(float doublePressSpeed = 0f, IEqualityComparer<TKey> comparer = null)
        {
            m_DoublePressSpeed = doublePressSpeed;
            m_States = new Dictionary<TKey, State>(comparer);
        }

        internal IEnumerable<TKey> Keys => m_States.Keys;

        // The value from the next frame on, held until changed.
        internal void Set(TKey key, float value) => Get(key).pending.Enqueue(value);

        // The value for one frame, then back to rest.
        internal void Pulse(TKey key, float value)
        {
            State s = Get(key);
            s.pending.Enqueue(value);
            s.pending.Enqueue(0f);
        }

        internal float Value(TKey key) => m_States.TryGetValue(key, out State s) ? s.value : 0f;
        internal bool Held(TKey key) => Value(key) != 0f;
        internal bool Down(TKey key) => m_States.TryGetValue(key, out State s) && s.value != 0f && s.previous == 0f;
        internal bool Up(TKey key) => m_States.TryGetValue(key, out State s) && s.value == 0f && s.previous != 0f;
        internal bool Changed(TKey key) => m_States.TryGetValue(key, out State s) && s.value != s.previous;
        internal bool DoublePressed(TKey key) => m_States.TryGetValue(key, out State s) && s.doublePressed;

        // Start of a frame: each key takes its next pending value.
        internal void Advance(float time)
        {
            foreach (State s in m_States.Values)
            {
                s.previous = s.value;
                if (s.pending.Count > 0) s.value = s.pending.Dequeue();
                s.doublePressed = false;
                if (s.value == 0f || s.previous != 0f) continue;
                if (time - s.lastPressTime <= m_DoublePressSpeed)
                {
                    s.doublePressed = true;
                    s.lastPressTime = float.NegativeInfinity;
                }
                else s.lastPressTime = time;
            }
        }

        internal void Clear() => m_States.Clear();

        State Get(TKey key)
        {
            if (!m_States.TryGetValue(key, out State s)) m_States[key] = s = new State();
            return s;
        }
    }
}
