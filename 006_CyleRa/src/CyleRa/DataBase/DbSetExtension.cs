/*
 * Adds two DbSet helpers. GetAsync finds an entity by string Id, can reload it with its loaded
 * collections, and attaches it when no tracked entry of that type already has the same Id.
 * GetDbContext recovers the owning context by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using NordaNor;
using NordaNor.Internal;
using JaldaTo;
using TaldaNo;

namespace CyleRa.DataBase
{
    public static class DbSetExtension
    {
        public static async Task<TEntity> GetAsync<TEntity>(this DbSet<TEntity> pDbSet, string pId, bool pAttach = true, bool pForcarReload = false) where TEntity : class, IModelo
        {
            // A null Id returns null without querying.
            TEntity retorno = pId != null ? (await pDbSet.FindAsync(pId)) : null;

            if (pForcarReload && retorno != null)
            {
                DBContextBase dbContext = (DBContextBase) pDbSet.GetDbContext();
                await dbContext.Entry(retorno).ReloadAsync();

                // Only collections already loaded are reloaded, so unloaded navigations stay
                // unloaded.
                await PropertyUtil.GetCollections(retorno.GetType()).ForEachAsync(
                        async property =>
                        {
                            CollectionEntry collection = dbContext.Entry(retorno).Collection(property.Name);

                            /** To force the update of the relationship **/
                            if (collection.IsLoaded)
                            {
                                await collection.ReloadAsync();
                            }
                        });
            }

            if (pAttach && retorno != null)
            {
                IStateManager stateManager = ((DBContextBase)pDbSet.GetDbContext()).GetStateManager();

                // An InvalidOperationException from the check or the attach is caught and ignored,
                // and the entity is returned anyway.
                try
                {
                    // Checked once outside and again inside the concurrency detector's critical
                    // section, so the attach only happens if no matching entry exists after
                    // entering the section.
                    if (!stateManager.Entries.Any(l => l.Entity is TEntity &&
                        ((TEntity)l.Entity).Id == retorno.Id))
                    {
                        using (stateManager.Dependencies.ConcurrencyDetector.EnterCriticalSection())
                        {
                            if (!stateManager.Entries.Any(l => l.Entity is TEntity &&
                                ((TEntity)l.Entity).Id == retorno.Id))
                            {
                                pDbSet.Attach(retorno);
                            }
                        }
                    }
                }
                catch (InvalidOperationException)
                { }
            }

            return retorno;
        }

        public static DbContext GetDbContext<TEntity>(this DbSet<TEntity> pDbSet) where TEntity : class
        {
            // Reads the private _context field of the DbSet's runtime type, so it depends on that
            // field existing; otherwise GetField returns null.
            return (DbContext)pDbSet.GetType().GetField("_context",
                BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pDbSet);
        }
    }
}
