// Stand-in for the ET framework's ETTask and TimerComponent: an ETTask wraps a Task, and its
// continuations resume on the editor loop; timers count the loop's time.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;

namespace ET
{
    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder))]
    public class ETTask
    {
        private readonly Task task;

        public ETTask(Task task)
        {
            this.task = task;
        }

        public TaskAwaiter GetAwaiter()
        {
            return task.GetAwaiter();
        }

        public async void Coroutine()
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    public struct ETAsyncTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder builder;

        public static ETAsyncTaskMethodBuilder Create() => new ETAsyncTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };

        public ETTask Task => new ETTask(EditorLoop.Track(builder.Task));

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);

        public void SetResult() => builder.SetResult();

        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public class TimerComponent
    {
        public static TimerComponent Instance { get; } = new TimerComponent();

        public ETTask WaitSecondsAsync(float seconds)
        {
            return new ETTask(EditorLoop.Delay(seconds));
        }
    }
}
