// Stand-in for UniTask's async method builders: `async UniTask`, `async UniTask<T>` and `async UniTaskVoid`
// methods run synchronously up to their first incomplete await, then resume as the awaited task completes.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    // The state machine of a method that waits, moved to the heap once: its MoveNext resumes every await.
    internal static class StateMachineBox
    {
        sealed class Box<TStateMachine> where TStateMachine : IAsyncStateMachine
        {
            internal TStateMachine StateMachine;
            internal void MoveNext() => StateMachine.MoveNext();
        }

        // moveNext is a field of the builder inside stateMachine: it is set before the state machine is
        // copied, so the copy's builder holds it (and the promise) too.
        internal static void Await<TAwaiter, TStateMachine>(ref Action moveNext, ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            if (moveNext == null)
            {
                Box<TStateMachine> box = new Box<TStateMachine>();
                moveNext = box.MoveNext;
                box.StateMachine = stateMachine;
            }
            awaiter.OnCompleted(moveNext);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise m_Promise;
        Action m_MoveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(m_Promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => m_Promise?.TrySetResult();

        public void SetException(Exception exception)
        {
            m_Promise ??= new Promise();
            m_Promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Promise ??= new Promise();
            StateMachineBox.Await(ref m_MoveNext, ref awaiter, ref stateMachine);
        }

        /// <summary>
        /// Unlike UniTask, whose builders hand the continuation to the awaiter's UnsafeOnCompleted,
        /// this stub routes the unsafe path through AwaitOnCompleted and so through OnCompleted. An
        /// awaiter that treats the two differently, such as one that flows ExecutionContext only on
        /// OnCompleted, sees the safe call here.
        /// </summary>
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise<T> m_Promise;
        Action m_MoveNext;
        T m_Result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => m_Promise != null ? new UniTask<T>(m_Promise) : new UniTask<T>(m_Result);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            if (m_Promise != null) m_Promise.TrySetResult(result);
            else m_Result = result;
        }

        public void SetException(Exception exception)
        {
            m_Promise ??= new Promise<T>();
            m_Promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Promise ??= new Promise<T>();
            StateMachineBox.Await(ref m_MoveNext, ref awaiter, ref stateMachine);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    // Nothing awaits an `async UniTaskVoid` method: what it throws is logged, cancellations are not.
    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action m_MoveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() { }

        public void SetException(Exception exception) => UniTaskExtensions.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine => StateMachineBox.Await(ref m_MoveNext, ref awaiter, ref stateMachine);

        /// <summary>
        /// As in the other builders, StateMachineBox.Await calls OnCompleted here, not the
        /// awaiter's UnsafeOnCompleted as UniTask does.
        /// </summary>
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => StateMachineBox.Await(ref m_MoveNext, ref awaiter, ref stateMachine);
    }
}
