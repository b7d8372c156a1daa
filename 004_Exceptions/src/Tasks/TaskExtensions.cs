namespace JaldaTo.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>Awaits a task that may be null (giving default).</summary>
        public static async Task<T?> NullAwait<T>(this Task<T>? pTask) => pTask == null ? default : await pTask;

        public static async Task<IEnumerable<R>> SelectAsync<T, R>(this IEnumerable<T> pItens, Func<T, Task<R>> pSelector) =>
            await Task.WhenAll(pItens.Select(pSelector));
    }
}
