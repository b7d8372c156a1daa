namespace JaldaTo.Tasks
{
    public static class TaskUtil
    {
        /// <summary>Continues the caller on a thread-pool thread, with no synchronization context (off the UI thread).</summary>
        public static ThreadPoolAwaitable ChangeThread()
        {
            return new ThreadPoolAwaitable();
        }

        public readonly struct ThreadPoolAwaitable : System.Runtime.CompilerServices.ICriticalNotifyCompletion
        {
            public ThreadPoolAwaitable GetAwaiter() => this;
            /// <summary>
            /// Already on a pool thread with no context, so the await continues inline without
            /// queuing.
            /// </summary>
            public bool IsCompleted => SynchronizationContext.Current == null && Thread.CurrentThread.IsThreadPoolThread;
            public void GetResult() { }
            /// <summary>
            /// Queues the continuation with the ExecutionContext flowing; the unsafe variant below
            /// skips that flow.
            /// </summary>
            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());
            public void UnsafeOnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
        }

        /// <summary>Starts the work and does not wait for it; a failure is written to the log.</summary>
        public static void RunNoWait(Func<Task> pFunc)
        {
            // RunLogged catches everything, so the discarded task never ends faulted.
            _ = RunLogged(pFunc);
        }

        private static async Task RunLogged(Func<Task> pFunc)
        {
            try
            {
                await pFunc();
            }
            catch (Exception ex)
            {
                Logs.Log(ex, "Erro em tarefa executada sem espera");
            }
        }

        /// <summary>Runs async work to its end from synchronous code (on the thread pool, so no UI deadlock).</summary>
        public static T RunSync<T>(Func<Task<T>> pFunc) => Task.Run(pFunc).GetAwaiter().GetResult();
    }
}
