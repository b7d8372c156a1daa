/*
 * Builds a DI container that registers the area context and the app context, each on its own
 * SQLite file in a folder unique to the instance. DefaultConfiguration swaps in the custom
 * NordaNor EF services and adds the change-registration extension. Area and App resolve a context
 * from a scope, give it that scope and switch queries to no tracking. Dispose tears down the
 * container, clears SQLite pools and deletes the folder.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NordaNor.Internal;

// The retry timings are static; the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NordaNor.Tests
{
    /// <summary>
    /// A DI container wired as 006 CyleRa's DBConfigureService wires it (same registrations, same
    /// ReplaceService calls, same extension), with the database files in a temporary folder.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        // One logger factory for all tests, so that EF keeps reusing its internal service provider.
        static readonly ILoggerFactory SharedLoggerFactory = LoggerFactory.Create(_ => { });

        /// <summary>
        /// A new GUID per instance keeps each test's database files apart.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "nordanor-tests", Guid.NewGuid().ToString("N"));
        public ServiceProvider Root { get; }

        public TestDatabase(string area = "area1")
        {
            Directory.CreateDirectory(Folder);
            var services = new ServiceCollection();
            services.AddSingleton(SharedLoggerFactory);

            // as ConfigureDBDependencies: transient contexts, suffix = area / "App"
            services.AddDbContext<DBContext>((sp, options) => DefaultConfiguration(options, sp, area),
                ServiceLifetime.Transient, ServiceLifetime.Transient);
            services.AddDbContext<DBContextApp>((sp, options) => DefaultConfiguration(options, sp, "App"),
                ServiceLifetime.Transient, ServiceLifetime.Transient);
            services.AddScoped<DBContextScope>();
            Root = services.BuildServiceProvider();
        }

        public string FilePath(string suffix) => Path.Combine(Folder, "Valmelor_FV_" + suffix + ".db");

        // as DBConfigureService.DefaultConfiguration
        DbContextOptionsBuilder DefaultConfiguration(DbContextOptionsBuilder options, IServiceProvider sp, string suffix)
        {
            // Shared cache lets connections in this process share one cache for the same file.
            var connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = FilePath(suffix),
                Cache = SqliteCacheMode.Shared
            }.ToString();

            // Each ReplaceService swaps one EF internal service for the NordaNor type the tests
            // exercise; migrations come from the NordaNor assembly, not the test assembly.
            options
                .ReplaceService<IMigrationsSqlGenerator, SqliteMigrationsSqlGeneratorOverride>()
                .ReplaceService<IConcurrencyDetector, EntityLockConcurrencyDetector>()
                .ReplaceService<IRelationalCommandBuilderFactory, CustomRelationalCommandBuilderFactory>()
                .ReplaceService<IEntityFinderSource, CustomEntityFinderSource>()
                .ReplaceService<IMethodCallTranslatorProvider, CustomSqliteMethodCallTranslatorProvider>()
                .UseSqlite(connectionString, x => x.MigrationsAssembly("NordaNor"))
                .UseLoggerFactory(sp.GetRequiredService<ILoggerFactory>())
                .EnableSensitiveDataLogging(false)
                .EnableDetailedErrors(true);
            ((IDbContextOptionsBuilderInfrastructure)options).AddOrUpdateExtension(new EntityChangeRegistredServices());
            return options;
        }

        // as 006 DBContextFactory.NewDBContext / NewDBContextApp
        public static DBContext Area(IServiceProvider scoped)
        {
            var context = scoped.GetRequiredService<DBContext>();
            context.ScopedServiceProvider = scoped;
            // With NoTracking, queries return untracked entities unless a test attaches them.
            context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            return context;
        }

        public static DBContextApp App(IServiceProvider scoped)
        {
            var context = scoped.GetRequiredService<DBContextApp>();
            context.ScopedServiceProvider = scoped;
            context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            return context;
        }

        public void Dispose()
        {
            Root.Dispose();
            // Clearing the pools closes pooled connections that would keep the files open, so the
            // folder can be deleted; an IOException leaves it in place.
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
