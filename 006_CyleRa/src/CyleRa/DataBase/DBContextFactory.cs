/*
 * Hands out database contexts for the app-level file and for the current login's area file,
 * resolved from the container as transient instances with no-tracking queries. It can also delete
 * or list those files. The names it searches for follow the pattern
 * DBConfigureService.DefaultConfiguration uses: base name, underscore, suffix, .db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NordaNor;
using JaldaTo.Files;
using CyleRa.Configuration;
using CyleRa.Services;

namespace CyleRa.DataBase
{
    public class DBContextFactory
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly IDBConfig DbConfig;
        private readonly string DatabasePath;
        /// <summary>
        /// A new value per factory instance; because the factory is registered as scoped, each
        /// scope's factory carries a different one.
        /// </summary>
        public Guid Guid = Guid.NewGuid();

        /// <summary>
        /// Factory que retorna instancias do banco de dados
        /// </summary>
        public DBContextFactory(IDBConfig pDbConfig, IServiceProvider pServiceProvider,
            ISpecificPlatform pSpecificPlatform)
        {
            ServiceProvider = pServiceProvider;
            DbConfig = pDbConfig;
            DatabasePath = pSpecificPlatform.GetDatabaseFolder();
        }

        /// <summary>
        /// Retorna uma nova instancia de DBContextApp, que é a base onde o usuario faz login e carrega informacoes basicas
        /// </summary>
        public DBContextApp NewDBContextApp(bool createScope = false)
        {
            IServiceProvider serviceProvider = ServiceProvider;

            // With createScope, the context and its scoped dependencies, such as DBContextScope,
            // come from a fresh child scope instead of the factory's own provider, and that
            // provider is stored on the context.
            if (createScope)
            {
                serviceProvider = ServiceProvider.CreateScope().ServiceProvider;
            }

            DBContextApp dBContextApp = serviceProvider.GetRequiredService<DBContextApp>();
            dBContextApp.ScopedServiceProvider = serviceProvider;

            this.AjustaDbContext(dBContextApp);

            return dBContextApp;
        }

      
        /// <summary>
        /// Retorna uma nova instancia de DBContext, que é a base onde o usuario versõa sua area de login e faz consultas das entidades
        /// </summary>
        public DBContext NewDBContext(bool createScope = false)
        {
            IServiceProvider serviceProvider = ServiceProvider;

            if (createScope)
            {
                serviceProvider = ServiceProvider.CreateScope().ServiceProvider;
            }

            DBContext dBContext = serviceProvider.GetRequiredService<DBContext>();
            dBContext.ScopedServiceProvider = serviceProvider;

            this.AjustaDbContext(dBContext);

            return dBContext;
        }

        public void AjustaDbContext(DbContext pDbContext)
        {
            // Queries on returned contexts do not track their results by default, so entities must
            // be attached explicitly, as GetAsync in DbSetExtension does.
            pDbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        public async Task RemoveDBContext()
        {
            // The resolved context picks its file from the current login's area, so this deletes
            // that area's database.
            await NewDBContext().Database.EnsureDeletedAsync();
        }

        public async Task RemoveDBContextApp()
        {
            await NewDBContextApp().Database.EnsureDeletedAsync();
        }

        public async Task<List<string>> ArquivosApp()
        {
            // Example: a base name of base gives the pattern base_App.db, the same file
            // DBContextApp opens.
            return (await DirectoryAsync.GetFilesAsync(
                    DatabasePath,
                    DbConfig.GetBaseDBName() + "_App.db"))
                .ToList();
        }

        public async Task<List<string>> ArquivosArea()
        {
            var login = await ServiceProvider.GetRequiredService<LoginService>().GetLoginAtual();

            // Lower-cased and trimmed like the DBContext registration, so an area of " North "
            // with base name base searches for base_north.db.
            string databaseSufix = login.Area.ToLower().Trim();

            return (await DirectoryAsync.GetFilesAsync(DatabasePath,
                    DbConfig.GetBaseDBName() + "_" + databaseSufix + ".db"))
                .ToList();
        }

    }
}
