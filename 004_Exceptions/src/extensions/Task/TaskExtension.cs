namespace JaldaTo
{
    public static class TaskExtension
    {
        /// <summary>Awaits the task; when it fails, throws an AggregateException with every failure instead of only the first.</summary>
        public static async Task WithAggregatedExceptions(this Task pTask)
        {
            try
            {
                // With a single failure the filter does not match, and await rethrows that
                // exception itself, unwrapped.
                await pTask;
            }
            catch when (pTask.Exception is { InnerExceptions.Count: > 1 })
            {
                throw pTask.Exception;
            }
        }
    }
}
