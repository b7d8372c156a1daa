/*
 * Base EF Core context. Building it without options turns on entity mode and makes OnConfiguring
 * use a SQLite file named after the concrete type. Derived models call EndOnModelCreating to add
 * date handling and foreign-key handling, which depends on the mode. An extension reloads a
 * collection navigation from the store.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaNor.Internal;
using JaldaTo;
using JaldaTo.Tasks;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NordaNor
{
    public class DBContextBase : DbContext
    {
        protected readonly bool InEntityMode = false;
        public IServiceProvider ScopedServiceProvider { get; set; }

        public DBContextBase() : base() { this.InEntityMode = true; }

        public DBContextBase(DbContextOptions options) : base(options) { }

        public async Task MigrateAsync()
        {
            var t1 = DateTime.Now.TimeOfDay;
            await Database.MigrateAsync();
            // The elapsed time is the difference of time-of-day seconds, e.g. 10.5 − 8.0 = 2.5.
            Logs.Log($"Tempo decorrido para a migração do banco de dados {GetType().Name}: {DateTime.Now.TimeOfDay.TotalSeconds - t1.TotalSeconds}");
        }

        protected void EndOnModelCreating(ModelBuilder mb)
        {
            //Aplica o filtro de data/custom de formatação de data para pesquisar colunas com data/hora
            DBContextUtil.ApplyConverterData(mb);
            DatetimeToStringTranslate.RegisterTranslates(mb);

            // Entity mode removes foreign keys from the model, while contexts built from options
            // have them adjusted instead.
            if (InEntityMode)
                DBContextUtil.RemoveForeignKeys(mb);
            else
                DBContextUtil.AjustaForeignKeys(mb);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // When no options were supplied, DBContextApp maps to .\Migrations\DBContextApp.db,
            // with migrations taken from the NordaNor assembly.
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseSqlite($"Filename=.\\Migrations\\{this.GetType().Name}.db", x => x.MigrationsAssembly("NordaNor"));
        }
    }

    public static class CollectionEntryExtension
    {
        public async static Task ReloadAsync(this CollectionEntry source)
        {
            using (ICriticalSection semaforo = await source.EntityEntry.GetInternalEntityEntry().GetConcurrencyDetector().EnterCriticalSectionAsync())
            {
                // Detaching the loaded items and clearing IsLoaded make LoadAsync query the store
                // again.
                source.CurrentValue?.Cast<object>().ToList().ForEach(item => source.EntityEntry.Context.Entry(item).State = EntityState.Detached);
                source.CurrentValue = null;
                source.IsLoaded = false;

                await source.LoadAsync(new CancellationToken());
            }
        }
    }
}
