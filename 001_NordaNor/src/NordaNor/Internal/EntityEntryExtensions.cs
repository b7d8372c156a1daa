/*
 * Gets the InternalEntityEntry behind a public EntityEntry by reading EF Core's non-public
 * InternalEntry instance property through reflection, giving callers internal change-tracking
 * state.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace NordaNor.Internal
{
    internal static class EntityEntryExtensions
    {
        public static InternalEntityEntry GetInternalEntityEntry(this EntityEntry entityEntry)
        {
            return (InternalEntityEntry)entityEntry.GetType().GetProperty("InternalEntry", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(entityEntry);
        }
    }
}
