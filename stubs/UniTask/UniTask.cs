// Stand-in for Cysharp.Threading.Tasks.UniTask, UniTask<T>, UniTaskVoid and PlayerLoopTiming: awaitable
// results whose waits (WaitUntil, Delay, DelayFrame, WaitForEndOfFrame, ...) are stepped by the player loop.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // Where in the frame a wait is checked and its continuation runs.
    public enum PlayerLoopTiming
    {
        /// <summary>
        /// Only these seven timings exist here, numbered 0 to 6; UniTask also has a Last timing
        /// after each of them, so its numbers for the same names differ.
        /// </summary>
        Initialization = 0,
        EarlyUpdate = 1,
        FixedUpdate = 2,
        PreUpdate = 3,
        Update = 4,
        PreLateUpdate = 5,
        PostLateUpdate = 6
    }

    // The state of one pending operation: completes once, with a result, an exception or a cancellation,
    // and then runs the continuations that wait on it.
    internal class Promise
    {
        Action m_Continuation;
        ExceptionDispatchInfo m_Error;

        internal bool IsCompleted { get; private set; }

        internal void TrySetResult() => Finish(null);

        internal void TrySetException(Exception exception) => Finish(ExceptionDispatchInfo.Capture(exception));

        internal void TrySetCanceled(CancellationToken token) => TrySetException(new OperationCanceledException(token));

        void Finish(ExceptionDispatchInfo error)
        {
            if (IsCompleted) return;
            IsCompleted = true;
            m_Error = error;
            Action continuation = m_Continuation;
            m_Continuation = null;
            continuation?.Invoke();
        }

        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else m_Continuation += continuation;
        }

        internal void ThrowIfFailed()
        {
            if (!IsCompleted) throw new InvalidOperationException("The task has not completed yet.");
            m_Error?.Throw();
        }
    }

    internal sealed class Promise<T> : Promise
    {
        internal T Result;

        internal void TrySetResult(T result)
        {
            if (IsCompleted) return;
            Result = result;
            TrySetResult();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        // null: completed successfully.
        readonly Promise m_Promise;

        internal UniTask(Promise promise) { m_Promise = promise; }

        public static readonly UniTask CompletedTask = default;

        /// <summary>
        /// Every awaiter made here reads the same promise, so a task can be awaited any number of
        /// times and by several awaiters at once, unlike UniTask, whose tasks may be awaited only
        /// once.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(m_Promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise m_Promise;

            internal Awaiter(Promise promise) { m_Promise = promise; }

            public bool IsCompleted => m_Promise == null || m_Promise.IsCompleted;

            public void GetResult() => m_Promise?.ThrowIfFailed();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (m_Promise == null) continuation();
                else m_Promise.OnCompleted(continuation);
            }
        }

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        internal static UniTask FromCanceled(CancellationToken token)
        {
            Promise promise = new Promise();
            promise.TrySetCanceled(token);
            return new UniTask(promise);
        }

        // A wait checked at each step of its timing (from the next one on); a cancelled token ends it with
        // an OperationCanceledException, an exception of the check faults it.
        internal static UniTask Wait(PlayerLoopTiming timing, CancellationToken token, Func<bool> isDone) =>
            Wait(PlayerLoopRunner.QueueFor(timing), token, isDone);

        internal static UniTask Wait(PlayerLoopRunner.Queue queue, CancellationToken token, Func<bool> isDone)
        {
            if (token.IsCancellationRequested) return FromCanceled(token);
            Promise promise = new Promise();
            queue.Add(() =>
            {
                if (token.IsCancellationRequested)
                {
                    promise.TrySetCanceled(token);
                    return false;
                }
                bool done;
                try
                {
                    done = isDone();
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                    return false;
                }
                if (done) promise.TrySetResult();
                return !done;
            });
            return new UniTask(promise);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Wait(timing, cancellationToken, predicate);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Wait(timing, cancellationToken, () => !predicate());

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Wait(timing, cancellationToken, () => true);

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return Wait(timing, cancellationToken, () => Time.frameCount > frame);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount + delayFrameCount;
            return Wait(delayTiming, cancellationToken, () => Time.frameCount >= frame);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        // Counts game time (Time.time, or Time.fixedTime in fixed steps), or unscaled time when asked.
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            Func<float> clock = delayTiming == PlayerLoopTiming.FixedUpdate
                ? ignoreTimeScale ? () => Time.fixedUnscaledTime : () => Time.fixedTime
                : ignoreTimeScale ? () => Time.unscaledTime : () => Time.time;
            float end = clock() + (float)delayTimeSpan.TotalSeconds - 1e-4f;
            return Wait(delayTiming, cancellationToken, () => clock() >= end);
        }

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default) =>
            Wait(PlayerLoopRunner.EndOfFrame, cancellationToken, () => true);

        // Completes when every task has; the first failure ends it with that exception.
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            if (tasks.Length == 0) return CompletedTask;
            Promise all = new Promise();
            int remaining = tasks.Length;
            foreach (UniTask task in tasks)
            {
                Awaiter awaiter = task.GetAwaiter();
                awaiter.UnsafeOnCompleted(() =>
                {
                    try
                    {
                        awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        all.TrySetException(e);
                    }
                    if (--remaining == 0) all.TrySetResult();
                });
            }
            return new UniTask(all);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        // null: completed with m_Result.
        readonly Promise<T> m_Promise;
        readonly T m_Result;

        internal UniTask(Promise<T> promise)
        {
            m_Promise = promise;
            m_Result = default;
        }

        internal UniTask(T result)
        {
            m_Promise = null;
            m_Result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> m_Task;

            internal Awaiter(UniTask<T> task) { m_Task = task; }

            public bool IsCompleted => m_Task.m_Promise == null || m_Task.m_Promise.IsCompleted;

            public T GetResult()
            {
                if (m_Task.m_Promise == null) return m_Task.m_Result;
                m_Task.m_Promise.ThrowIfFailed();
                return m_Task.m_Promise.Result;
            }

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (m_Task.m_Promise == null) continuation();
                else m_Task.m_Promise.OnCompleted(continuation);
            }
        }
    }

    // The result of an `async UniTaskVoid` method: nothing to await; its builder logs what it throws.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }
}
