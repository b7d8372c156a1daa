using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using NordaNor.Internal;

namespace NordaNor
{
    /// <summary>
    ///     <para>
    ///         Detects and propagates changes to the entities tracked by a <see cref="DbContext" />.
    ///     </para>
    /// </summary>
    internal class CustomChangeDetector : ChangeDetector
    {
        /// <summary>
        ///     <para>
        ///         Creates a new instance of <see cref="ChangeDetector" />.
        ///     </para>
        ///     <para>
        ///         This type is typically used by database providers (and other extensions). It is generally
        ///         not used in application code.
        ///     </para>
        /// </summary>
        /// <param name="logger"> The logger to write to. </param>
        /// <param name="loggingOptions"> The options for to control logging. </param>
        public CustomChangeDetector(
            IDiagnosticsLogger<DbLoggerCategory.ChangeTracking> logger,
            ILoggingOptions loggingOptions)
            : base(logger, loggingOptions)
        {
        }

        /// <summary>
        ///     Checks for changes to the properties of the given entity.
        /// </summary>
        /// <param name="entry"> The entry for the entity to check. </param>
        public override void DetectChanges(InternalEntityEntry entry)
        {
            // Detection runs inside the critical section of the concurrency detector obtained for
            // the entry. Another operation entering that section at the same time is reported
            // instead of interleaving with detection. The using declaration leaves the section
            // when the method returns or throws.
            using var tlock = entry.GetConcurrencyDetector().EnterCriticalSection();
            base.DetectChanges(entry);
        }
    }
}
