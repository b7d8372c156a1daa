namespace JaldaTo.Tasks
{
    /// <summary>
    /// A held critical section of a <see cref="LockConcurrencyDetector"/>: disposing it releases the lock
    /// (only the first Dispose counts).
    /// </summary>
    public interface ICriticalSection : IDisposable
    {
        /// <summary>The name given when the section was entered ("" when none).</summary>
        string Name { get; }
    }
}
