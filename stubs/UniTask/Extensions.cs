// Stand-in for UniTask's extension classes: Forget, GetCancellationTokenOnDestroy, and awaiting the
// engine's AsyncOperation (scene loads) on the player loop.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Runs the task to its end unobserved: what it throws is logged, a cancellation is not.
        public static void Forget(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) Observe(awaiter.GetResult);
            else awaiter.UnsafeOnCompleted(() => Observe(awaiter.GetResult));
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            UniTask<T>.Awaiter awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) Observe(() => awaiter.GetResult());
            else awaiter.UnsafeOnCompleted(() => Observe(() => awaiter.GetResult()));
        }

        static void Observe(Action getResult)
        {
            try
            {
                getResult();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }
    }

    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) =>
            PlayerLoopRunner.TokenOnDestroy(monoBehaviour);

        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject) =>
            PlayerLoopRunner.TokenOnDestroy(gameObject);
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// Unlike UniTask, whose awaiter for an AsyncOperation resumes from the operation's
        /// completed event, this stub goes through ToUniTask, which polls isDone by way of
        /// UniTask.Wait on the Update timing.
        /// </summary>
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled(cancellationToken);
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            return UniTask.Wait(timing, cancellationToken, () =>
            {
                progress?.Report(asyncOperation.progress);
                return asyncOperation.isDone;
            });
        }
    }
}
