// Stand-in for the engine's main-thread synchronization context: awaits that post back (async void methods,
// awaited tasks) resume on the player loop, once a frame after Update; what escapes them is logged, not thrown.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext Instance = new MainThreadContext();

        readonly List<(SendOrPostCallback callback, object state)> m_Posted = new List<(SendOrPostCallback, object)>();
        readonly object m_Lock = new object();

        // Makes this the context of the thread that runs the player.
        internal static void Install()
        {
            if (Current != Instance) SetSynchronizationContext(Instance);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Lock) m_Posted.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => Run(d, state);

        public override SynchronizationContext CreateCopy() => this;

        internal void RunPosted()
        {
            (SendOrPostCallback, object)[] posted;
            lock (m_Lock)
            {
                if (m_Posted.Count == 0) return;
                posted = m_Posted.ToArray();
                m_Posted.Clear();
            }
            foreach (var (callback, state) in posted) Run(callback, state);
        }

        internal void Clear()
        {
            lock (m_Lock) m_Posted.Clear();
        }

        static void Run(SendOrPostCallback callback, object state)
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
