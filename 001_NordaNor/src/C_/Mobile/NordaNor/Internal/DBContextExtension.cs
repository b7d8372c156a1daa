using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace NordaNor.Internal
{
    public static class DBContextExtension
    {
        public static IStateManager GetStateManager(this DBContextBase pDbContext)
        {
            return pDbContext.ScopedServiceProvider.GetRequiredService<DBContextScope>().ServiceProviderEntity.GetRequiredService<IStateManager>();
        }
    }
}
