// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // What `async Awaitable` methods return. Continuations run on the player loop, never on other threads.
    [AsyncMethodBuilder(typeof(AwaitableAsyncMethodBuilder))]
    public class Awaitable
    {
        bool completed;
        Exception error;
        Action continuation;

        public Awaiter GetAwaiter() => new Awaiter(this);

        // Resumes on the next frame (after Update and coroutines).
        public static Awaitable NextFrameAsync()
        {
            var a = new Awaitable();
            PlayerLoop.NextFrame(a.SetResult);
            return a;
        }

        public static Awaitable WaitForSecondsAsync(float seconds)
        {
            var a = new Awaitable();
            PlayerLoop.AfterSeconds(a.SetResult, seconds);
            return a;
        }

        internal void SetResult() => Complete(null);
        internal void SetException(Exception e) => Complete(e ?? new Exception());

        void Complete(Exception e)
        {
            if (completed) return;
            completed = true;
            error = e;
            var c = continuation;
            continuation = null;
            if (c != null) c();
            else if (e != null) Debug.LogException(e); // nobody awaits: Unity logs it
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable awaitable;
            internal Awaiter(Awaitable awaitable) { this.awaitable = awaitable; }
            public bool IsCompleted => awaitable.completed;
            /// <summary>
            /// Each call adds its continuation to one shared delegate, so several callers can await
            /// the same Awaitable and all resume together when it completes; Unity pools Awaitable
            /// instances and allows each to be awaited only once.
            /// </summary>
            public void OnCompleted(Action continuation)
            {
                if (awaitable.completed) continuation();
                else awaitable.continuation += continuation;
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
            public void GetResult()
            {
                if (awaitable.error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(awaitable.error).Throw();
            }
        }
    }

    public struct AwaitableAsyncMethodBuilder
    {
        Awaitable task;
        IAsyncStateMachine box;

        public static AwaitableAsyncMethodBuilder Create() => new AwaitableAsyncMethodBuilder { task = new Awaitable() };
        public Awaitable Task => task;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => box = stateMachine;
        public void SetResult() => task.SetResult();
        public void SetException(Exception exception) => task.SetException(exception);

        IAsyncStateMachine Box<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (box == null) { box = stateMachine; box.SetStateMachine(box); }
            return box;
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Box(ref stateMachine).MoveNext);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Box(ref stateMachine).MoveNext);
    }
}
