using System;
using System.Threading;
using System.Threading.Tasks;

namespace JaldaTo.Tasks
{
    /// <summary>
    /// An asynchronous, non-reentrant mutual-exclusion lock: one holder at a time, the others wait
    /// (synchronously in <see cref="EnterCriticalSection"/>, asynchronously in <see cref="EnterCriticalSectionAsync"/>)
    /// in arrival order until the holder disposes its <see cref="ICriticalSection"/>.
    /// </summary>
    public class LockConcurrencyDetector : IDisposable
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>Waits (blocking the thread) until the lock is free, then takes it.</summary>
        public ICriticalSection EnterCriticalSection()
        {
            _semaphore.Wait();
            return new CriticalSection(this, "");
        }

        /// <summary>Waits (without blocking the thread) until the lock is free, then takes it.</summary>
        public async Task<ICriticalSection> EnterCriticalSectionAsync(CancellationToken cancellationToken = default, string name = "")
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new CriticalSection(this, name ?? "");
        }

        public void Dispose()
        {
            _semaphore.Dispose();
        }

        private void Release()
        {
            _semaphore.Release();
        }

        private sealed class CriticalSection : ICriticalSection
        {
            private LockConcurrencyDetector? _owner;

            public CriticalSection(LockConcurrencyDetector owner, string name)
            {
                _owner = owner;
                Name = name;
            }

            public string Name { get; }

            public void Dispose()
            {
                Interlocked.Exchange(ref _owner, null)?.Release();
            }
        }
    }
}
