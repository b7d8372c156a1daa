/*
 * Supplies Entity Framework with entity finders that are CustomEntityFinder instances. For each
 * CLR entity type, a constructor delegate is built by reflection once and kept in a concurrent
 * cache. Every Create call then runs that cached delegate with the services it was given. Only the
 * delegate is cached, so each call returns a new finder.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Query;

using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace NordaNor.Internal
{
    public class CustomEntityFinderSource : IEntityFinderSource
    {
        #region _cache
        private readonly ConcurrentDictionary<Type, Func<IStateManager, IDbSetSource, IDbSetCache, IEntityType, IEntityFinder>> _cache
            = new ConcurrentDictionary<Type, Func<IStateManager, IDbSetSource, IDbSetCache, IEntityType, IEntityFinder>>();

        #endregion

        #region _genericCreate

        /// <summary>
        /// Resolved once when the type is initialised; if CreateConstructor could not be found, the
        /// InvalidOperationException surfaces as a TypeInitializationException on first use of the
        /// class.
        /// </summary>
        private static readonly MethodInfo _genericCreate = typeof(CustomEntityFinderSource).GetTypeInfo()
                                                                                             .GetDeclaredMethod(nameof(CreateConstructor))
                                                                                             ?? throw new InvalidOperationException(string.Format("Could not find method '{0}' on type '{1}'", nameof(CreateConstructor), typeof(CustomEntityFinderSource)));
        #endregion
        public virtual IEntityFinder Create(IStateManager stateManager, IDbSetSource setSource,
            IDbSetCache setCache, IEntityType type)
        {
            lock (this)
            {
                // Example: the first Create for entity type Order closes CreateConstructor over
                // Order, invokes it to obtain the delegate and stores it. Later calls for Order
                // skip reflection and only invoke the stored delegate; the lock serialises Create
                // calls on this source instance.
                return _cache.GetOrAdd(type.ClrType, t =>
                    (Func<IStateManager, IDbSetSource, IDbSetCache, IEntityType, IEntityFinder>)_genericCreate
                        .MakeGenericMethod(t).Invoke(null, null))(stateManager, setSource, setCache, type);
            }
        }
        /// <summary>
        /// Closing this method per entity type yields a strongly typed lambda, so constructing a
        /// finder needs no reflection after the first call.
        /// </summary>
        private static Func<IStateManager, IDbSetSource, IDbSetCache, IEntityType, IEntityFinder> CreateConstructor<TEntity>()
            where TEntity : class
        {
            return (s, src, c, t) => new CustomEntityFinder<TEntity>(s, src, c, t);
        }
    }
}
