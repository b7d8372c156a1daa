/*
 * Wraps three async Entity Framework lookups in a critical section: finding an entity by key,
 * reading an entry's current database values, and loading a navigation. Each override enters the
 * section, awaits the base implementation, and disposes the section in a finally block. The
 * section is therefore released whether the base call returns, throws or is cancelled. FindAsync
 * takes its section from a detector owned by this finder. The other two take theirs from the
 * detector that GetConcurrencyDetector returns for the entry being worked on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Query;

using JaldaTo.Tasks;

using System;
using System.Dynamic;
using System.Threading.Tasks;

namespace NordaNor.Internal
{
    public class CustomEntityFinder<TEntity> : EntityFinder<TEntity> where TEntity : class
    {
        /// <summary>
        /// A new instance is created with each finder, so the section FindAsync enters is scoped to
        /// this finder object, not to any entry.
        /// </summary>
        private LockConcurrencyDetector LockConcurrencyDetector { get; set; } = new LockConcurrencyDetector();
        public CustomEntityFinder(IStateManager stateManager, IDbSetSource setSource,
            IDbSetCache setCache,
            IEntityType entityType)
            : base(stateManager, setSource, setCache, entityType)
        {

        }
        public override async ValueTask<TEntity> FindAsync(object[] keyValues, System.Threading.CancellationToken cancellationToken = default)
        {
            ICriticalSection criticalSection = await LockConcurrencyDetector.EnterCriticalSectionAsync(cancellationToken);
            try
            {
                return await base.FindAsync(keyValues, cancellationToken);
            }
            finally
            {
                // The null-conditional dispose tolerates a detector that hands back no section.
                criticalSection?.Dispose();
            }
        }

        public override async Task<object[]> GetDatabaseValuesAsync(InternalEntityEntry entry, System.Threading.CancellationToken cancellationToken = default)
        {
            ICriticalSection criticalSection = await entry.GetConcurrencyDetector().EnterCriticalSectionAsync(cancellationToken);
            try
            {
                return await base.GetDatabaseValuesAsync(entry, cancellationToken);
            }
            finally
            {
                criticalSection?.Dispose();
            }
        }

        public override async Task LoadAsync(INavigation navigation, InternalEntityEntry entry, System.Threading.CancellationToken cancellationToken = default)
        {
            ICriticalSection criticalSection = await entry.GetConcurrencyDetector().EnterCriticalSectionAsync(cancellationToken);
            try
            {
                await base.LoadAsync(navigation, entry, cancellationToken);
            }
            finally
            {
                criticalSection?.Dispose();
            }
        }
    }
}
