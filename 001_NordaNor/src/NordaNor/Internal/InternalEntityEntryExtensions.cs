/*
 * Returns the entry's LockConcurrencyDetector from the CustomStateManager's per-entry map via
 * GetOrAdd; the entry's state manager must be a CustomStateManager.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using JaldaTo.Tasks;

namespace NordaNor.Internal
{
    internal static class InternalEntityEntryExtensions
    {
        public static LockConcurrencyDetector GetConcurrencyDetector(this InternalEntityEntry entityEntry)
        {
            return ((CustomStateManager)entityEntry.StateManager).EntityConcurrencyDetector.GetOrAdd(entityEntry, new LockConcurrencyDetector());
        }
    }
}
