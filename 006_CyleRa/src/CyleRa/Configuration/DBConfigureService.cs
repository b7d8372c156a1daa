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
using NordaNor;
using NordaNor.Internal;
using JaldaTo;
using CyleRa.DataBase;
using CyleRa.Services;

namespace CyleRa.Configuration
{
    /// <summary>
    /// Registers the two SQLite contexts and their helpers; each context reads its database file
    /// path when it is built.
    /// </summary>
    public static class DBConfigureService
    {
        public static void ConfigureDBDependencies(this IServiceCollection services)
        {
            // Seconds since midnight; the difference below is the registration time in seconds,
            // e.g. 36000.25 - 36000.00 = 0.25.
            var initTime = DateTime.Now.TimeOfDay.TotalSeconds;

            // Transient, so this lambda runs for every new context and reads the current login's
            // area each time. A context built after a login switch opens that area's file. The
            // suffix is lowercased and trimmed, so " Norte " and "norte" name the same file.
            services.AddDbContext<DBContext>((serviceProvider, options) =>
            {
                /** Busca o login atual para saber qual é a area em que o usuario está logado **/
                /** As vezes a area nao esta configurada, entao somente apos o login estara disponivel tambem **/
                string databaseSufix = serviceProvider.GetRequiredService<LoginService>()
                    .GetLoginAtualSync().Area.ToLower().Trim();

                DefaultConfiguration(options, serviceProvider, databaseSufix);
            }, ServiceLifetime.Transient, ServiceLifetime.Transient);
            
            // The App database never depends on the login, so it can be opened before anyone is
            // logged in.
            services.AddDbContext<DBContextApp>((serviceProvider, options) =>
            {
                DefaultConfiguration(options, serviceProvider, "App");
            }, ServiceLifetime.Transient, ServiceLifetime.Transient);
            
            /** Factory pra criar o banco de dados novo **/
            services.AddScoped<DBContextFactory>();


            /** Utilizado pelos dbcontext para garantir lazy loading somente em um processo por vez **/
            /** Verifica se um processo já esta gerenciando o acesso ao banco de dados, se estiver espera esse processo terminar, caso contrario libera e vai gerenciar esse processo **/
            services.AddScoped<DBContextScope>();
            
            var timeSpent = DateTime.Now.TimeOfDay.TotalSeconds - initTime;
            JaldaTo.Logs.Log($"Tempo decorrido no registro do banco de dados : {timeSpent}");
        }

        /// <summary>
        /// Configuracoes padrao do banco de dados
        /// </summary>
        /// <param name="pDatabaseSufix">A qual area o banco sera criado</param>
        public static DbContextOptionsBuilder DefaultConfiguration(this DbContextOptionsBuilder pOptionsBuilder,
            IServiceProvider pServiceProvider,
            string pDatabaseSufix)
        {
            var specificPlatform = pServiceProvider.GetRequiredService<ISpecificPlatform>();
            var dbConfig = pServiceProvider.GetRequiredService<IDBConfig>();
            var loggerFactory = pServiceProvider.GetRequiredService<ILoggerFactory>();

            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // context creation.
            var path = specificPlatform.GetDatabaseFolder();
            Directory.CreateDirectory(path);
            // Example: base name "base" and area "norte" give "<database folder>/base_norte.db".
            var databaseFullPath = Path.Combine(path, dbConfig.GetBaseDBName() + "_" + pDatabaseSufix + ".db");

            /** Faz com que o banco de dados suporte acesso paralelo assincrono quando habilitado **/
            var connectionString = new SqliteConnectionStringBuilder()
            {
                DataSource = databaseFullPath,
                Cache = SqliteCacheMode.Shared,
                /** Sem pool: o EF abre uma conexao somente leitura para saber se o banco existe (Migrate); no pool ela
                 *  ficaria aberta e o cache compartilhado do arquivo seguiria somente leitura para todas as conexoes **/
                Pooling = false
            }.ToString();

            // Migrations are looked up in the NordaNor assembly, not in the assembly that declares
            // the context.
            pOptionsBuilder
                .ReplaceService<IMigrationsSqlGenerator, SqliteMigrationsSqlGeneratorOverride>()
                /** Substitui a classe padrao de concorretncia de edicao de objetos, apertar CTRL+k+D para ir a classe de implementacao **/
                .ReplaceService<IConcurrencyDetector, EntityLockConcurrencyDetector>()
                /** Substitui a classe de construcao de comandos do sql, para remover caracteres como "", somente para SqLite **/
                .ReplaceService<IRelationalCommandBuilderFactory, CustomRelationalCommandBuilderFactory>()
                .ReplaceService<IEntityFinderSource, CustomEntityFinderSource>()
                .ReplaceService<IMethodCallTranslatorProvider, CustomSqliteMethodCallTranslatorProvider>()
                /** Substitui a classe encarregada de fazer consulta de uma determinada Entidade na tabela **/
                /** Principalmente para lidar com concorrencia e evitar erros de entidades duplicadas **/
                /** Ela é efetua o rastreio de entidades duplicadas manualmente **/
                .UseSqlite(connectionString, (x) => { x.MigrationsAssembly("NordaNor"); })
                .UseLoggerFactory(loggerFactory)
                .EnableSensitiveDataLogging(false)
                .EnableDetailedErrors(true);

            /** Adiciona essa classe para verifica se houve modificacoes em alguma entidade **/
            /** dessa forma notifica o projeto em geral, é utilizado pelo serviço de sincronizacao de dados locais com o servidor **/
            /** Objetivo é fazer a sincronizacao continua das informacoes conforme sao modificadas **/
            ((IDbContextOptionsBuilderInfrastructure)pOptionsBuilder).AddOrUpdateExtension(new EntityChangeRegistredServices());

            // Returns the same builder so calls can be chained.
            return pOptionsBuilder;
        }
    }
}
