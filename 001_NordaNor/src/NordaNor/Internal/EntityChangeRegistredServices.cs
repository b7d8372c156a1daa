/*
 * An options extension that swaps in custom Entity Framework services when the internal service
 * provider is built. The state manager is resolved per context through DBContextScope. Query
 * context dependencies are built with that state manager's concurrency detector, so queries and
 * tracking share the same detector. Change detection is replaced by CustomChangeDetector. The Info
 * class marks the extension as not being a database provider.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

using System.Collections.Generic;

namespace NordaNor.Internal
{
    public class EntityChangeRegistredServices : IDbContextOptionsExtension
    {
        public DbContextOptionsExtensionInfo Info { get; }

        public EntityChangeRegistredServices()
        {
            Info = new EntityChangeRegistredServicesInfo(this);
        }

        public void ApplyServices(IServiceCollection services)
        {
            services.AddScoped<CustomStateManager>();
            services.AddScoped(typeof(IStateManager), s =>
            {
                // The cast requires the current context to derive from DBContextBase; any other
                // context type fails here with an InvalidCastException.
                DBContextBase context = (DBContextBase)s.GetRequiredService<ICurrentDbContext>().Context;
                DBContextScope dbContextScope = context.ScopedServiceProvider.GetRequiredService<DBContextScope>();
                return dbContextScope.ResolveStateManager(context.GetType(), s);
            });

            services.AddScoped(typeof(QueryContextDependencies), s =>
            {
                // Resolving IStateManager here goes through the factory registered above, so the
                // detector passed on belongs to the state manager DBContextScope selected.
                IStateManager stateManager = s.GetRequiredService<IStateManager>();
                return new QueryContextDependencies(
                    s.GetRequiredService<ICurrentDbContext>(),
                    s.GetRequiredService<IExecutionStrategyFactory>(),
                    stateManager.Dependencies.ConcurrencyDetector,
                    s.GetRequiredService<IDiagnosticsLogger<DbLoggerCategory.Database.Command>>(),
                    s.GetRequiredService<IDiagnosticsLogger<DbLoggerCategory.Query>>()
                );
            });
            services.AddScoped<IChangeDetector, CustomChangeDetector>();

        }
        public void Validate(IDbContextOptions options)
        {
            
        }
    }

    public class EntityChangeRegistredServicesInfo : DbContextOptionsExtensionInfo
    {
        public EntityChangeRegistredServicesInfo(IDbContextOptionsExtension extension) 
            : base(extension)
        {
            
        }

        public override bool IsDatabaseProvider => false;

        public override string LogFragment => "";

        /// <summary>
        /// A constant hash means this extension never causes one options instance to get a
        /// different internal service provider from another.
        /// </summary>
        public override long GetServiceProviderHashCode()
        {
            return 0;
        }

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
        {
            
        }
    }

}
