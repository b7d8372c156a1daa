/*
 * Resolves EF Core's IStateManager for a context from the DBContextScope provider registered for
 * the context's runtime type, falling back to the scope's default provider.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace NordaNor.Internal
{
    public static class DBContextExtension
    {
        public static IStateManager GetStateManager(this DBContextBase pDbContext)
        {
            DBContextScope scope = pDbContext.ScopedServiceProvider.GetRequiredService<DBContextScope>();
            return (scope.GetServiceProviderEntity(pDbContext.GetType()) ?? scope.ServiceProviderEntity).GetRequiredService<IStateManager>();
        }
    }
}
