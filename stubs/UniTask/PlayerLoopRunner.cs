// Stand-in for UniTask's player-loop runners: the waits of each PlayerLoopTiming, stepped at their place in
// the engine stand-in's frame (each fixed step for FixedUpdate), and the tokens cancelled on destroy.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using UnityEngine.Headless;
using Object = UnityEngine.Object;

namespace Cysharp.Threading.Tasks
{
    internal static class PlayerLoopRunner
    {
        // Waits stepped at one point of the frame. A wait added while the queue runs (a continuation that
        // awaits again) is first stepped at the queue's next run, never in the same one.
        internal sealed class Queue
        {
            readonly List<Func<bool>> m_Waits = new List<Func<bool>>();

            internal void Add(Func<bool> keepWaiting) => m_Waits.Add(keepWaiting);

            internal void Run()
            {
                CancelDestroyed();
                if (m_Waits.Count == 0) return;
                Func<bool>[] running = m_Waits.ToArray();
                m_Waits.Clear();
                int kept = 0;
                foreach (Func<bool> wait in running)
                {
                    bool keep;
                    try
                    {
                        keep = wait();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        keep = false;
                    }
                    if (keep) m_Waits.Insert(kept++, wait);
                }
            }

            internal void Clear() => m_Waits.Clear();
        }

        static readonly Queue s_EarlyUpdate = new Queue();
        static readonly Queue s_FixedUpdate = new Queue();
        static readonly Queue s_Update = new Queue();
        static readonly Queue s_PreLateUpdate = new Queue();
        static readonly Queue s_PostLateUpdate = new Queue();
        internal static readonly Queue EndOfFrame = new Queue();

        static readonly Dictionary<Object, CancellationTokenSource> s_DestroyTokens =
            new Dictionary<Object, CancellationTokenSource>(ReferenceEqualityComparer.Instance);
        static readonly List<Object> s_Destroyed = new List<Object>();

#pragma warning disable CA2255 // the stand-in joins the player loop as soon as the assembly loads
        [ModuleInitializer]
        internal static void Init()
        {
            Player.EarlyUpdate += s_EarlyUpdate.Run;
            Player.AfterFixedUpdate += s_FixedUpdate.Run;
            Player.PreUpdate += s_Update.Run;
            Player.AfterUpdate += s_PreLateUpdate.Run;
            Player.AfterLateUpdate += s_PostLateUpdate.Run;
            Player.EndOfFrame += EndOfFrame.Run;
            Player.Resetting += Reset;
        }
#pragma warning restore CA2255

        static void Reset()
        {
            s_EarlyUpdate.Clear();
            s_FixedUpdate.Clear();
            s_Update.Clear();
            s_PreLateUpdate.Clear();
            s_PostLateUpdate.Clear();
            EndOfFrame.Clear();
            s_DestroyTokens.Clear();
        }

        internal static Queue QueueFor(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                // Initialization shares the EarlyUpdate queue in this stub, while UniTask steps
                // Initialization at its own, earlier point of the frame.
                case PlayerLoopTiming.Initialization:
                case PlayerLoopTiming.EarlyUpdate:
                    return s_EarlyUpdate;
                case PlayerLoopTiming.FixedUpdate:
                    return s_FixedUpdate;
                case PlayerLoopTiming.PreLateUpdate:
                    return s_PreLateUpdate;
                case PlayerLoopTiming.PostLateUpdate:
                    return s_PostLateUpdate;
                // Any timing not listed above steps with the Update queue in this stub, while
                // UniTask runs each timing at its own point in the frame.
                default:
                    return s_Update;
            }
        }

        // One token per object, cancelled at the first step of the loop after the object is destroyed.
        internal static CancellationToken TokenOnDestroy(Object owner)
        {
            if (owner == null) return new CancellationToken(true);
            if (!s_DestroyTokens.TryGetValue(owner, out CancellationTokenSource source))
            {
                source = new CancellationTokenSource();
                s_DestroyTokens.Add(owner, source);
            }
            return source.Token;
        }

        static void CancelDestroyed()
        {
            if (s_DestroyTokens.Count == 0) return;
            foreach (Object owner in s_DestroyTokens.Keys)
                if (owner == null) s_Destroyed.Add(owner);
            if (s_Destroyed.Count == 0) return;
            foreach (Object owner in s_Destroyed)
            {
                CancellationTokenSource source = s_DestroyTokens[owner];
                s_DestroyTokens.Remove(owner);
                // UniTask cancels this token inside the object's OnDestroy, but this stub cancels
                // it only when some queue next runs, so code between the destroy and that run
                // still sees an uncancelled token.
                source.Cancel();
            }
            s_Destroyed.Clear();
        }
    }
}
