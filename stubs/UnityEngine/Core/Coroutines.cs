// Stand-in for the engine's coroutine scheduler: yield null, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil/WaitWhile, AsyncOperation and nested coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool realtime;
        internal bool done;
        internal int advancedFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>
    /// This counts from construction, once only. Unity's WaitForSecondsRealtime starts counting at
    /// its first check and restarts when reused.
    /// </summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < m_Until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Reset() => s_Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            (owner.m_Coroutines ??= new List<Coroutine>()).Add(co);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        // A Start() that returned an enumerator: it is already started by the call.
        internal static void StartStarted(MonoBehaviour owner, IEnumerator routine) => Start(owner, routine);

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            s_Running.Remove(co);
            co.owner?.m_Coroutines?.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.m_Coroutines == null) return;
            foreach (Coroutine co in owner.m_Coroutines.ToArray()) Stop(co);
        }

        // Resumes the coroutines whose wait ends in this phase of the frame.
        internal static void Run(Phase phase)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || co.owner.m_Destroyed) { Stop(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.waitingFor)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= co.resumeAt;
                case Coroutine inner:
                    return phase == Phase.Update && inner.done;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case IEnumerator _:
                    return false;
                default:
                    return phase == Phase.Update && Time.frameCount > co.advancedFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            co.waitingFor = null;
            co.advancedFrame = Time.frameCount;
            while (co.stack.Count > 0 && !co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Stop(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting) continue;
                    co.stack.Push(new WaitWhileCustom(custom));
                    co.waitingFor = null;
                    return;
                }
                co.waitingFor = current;
                if (current is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
                return;
            }
            if (co.stack.Count == 0) Stop(co);
        }

        // Yields null each frame while a custom instruction keeps waiting.
        sealed class WaitWhileCustom : IEnumerator
        {
            readonly CustomYieldInstruction m_Instruction;
            public WaitWhileCustom(CustomYieldInstruction instruction) { m_Instruction = instruction; }
            public object Current => null;
            public bool MoveNext() => m_Instruction.keepWaiting;
            public void Reset() { }
        }
    }
}
