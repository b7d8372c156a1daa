/*
 * Integration tests for the NordaNor EF Core layer against SQLite files created by TestDatabase.
 * Each test makes a fresh TestDatabase, opens scopes from its Root provider and gets DBContext or
 * DBContextApp through TestDatabase.Area or App, migrating first when it needs tables. They check
 * the migrations against the model, replace-on-conflict Ids, text storage of dates and the
 * DbToLocalString translation, shared tracking within a scope, the locking concurrency detector,
 * the retrying read and JSON columns. Query runs raw SQL on the context's own connection and
 * flattens each row to pipe-separated text for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using NordaNor.Internal;
using TaldaNo;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using Xunit;

namespace NordaNor.Tests
{
    public class NordaNorTests
    {
        /// <summary>
        /// Opens the connection explicitly so the command runs on the connection EF uses, and
        /// closes it in finally. Each row becomes its column values joined by "|", with NULL
        /// rendered as an empty string.
        /// </summary>
        static List<string> Query(DbContext context, string sql)
        {
            var connection = context.Database.GetDbConnection();
            context.Database.OpenConnection();
            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                using var reader = command.ExecuteReader();
                var rows = new List<string>();
                while (reader.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                return rows;
            }
            finally
            {
                context.Database.CloseConnection();
            }
        }

        /// <summary>
        /// Migrating creates the area tables; only tests that need them call this.
        /// </summary>
        static async Task<DBContext> MigratedArea(IServiceScope scope)
        {
            var context = TestDatabase.Area(scope.ServiceProvider);
            await context.MigrateAsync();
            return context;
        }

        [Fact]
        public async Task Migrated_area_database_holds_every_table_and_column_of_the_model()
        {
            using var db = new TestDatabase();
            using var scope = db.Root.CreateScope();
            var context = await MigratedArea(scope);

            Assert.Contains("20220105142031_AreaMigration", await context.Database.GetAppliedMigrationsAsync());
            Assert.Empty(await context.Database.GetPendingMigrationsAsync());

            var tables = Query(context, "SELECT name FROM sqlite_master WHERE type = 'table'");
            var entityTypes = context.Model.GetEntityTypes().ToList();
            // Only a lower bound is checked, so adding entities to the model keeps the test
            // passing.
            Assert.True(entityTypes.Count >= 36, $"{entityTypes.Count} entity types");
            foreach (var entityType in entityTypes)
            {
                var table = entityType.GetTableName();
                Assert.Contains(table, tables);
                var columns = Query(context, $"SELECT name FROM pragma_table_info('{table}')");
                foreach (var property in entityType.GetProperties())
                    Assert.Contains(property.GetColumnName(StoreObjectIdentifier.Table(table, null)), columns);
            }
            foreach (var dbSet in new[] { "Cliente", "ClienteEndereco", "ClienteContato", "Produto", "ProdutoAtributo", "PedidoFV",
                                          "PedidoFVItem", "Cidade", "CargaEntrega", "NotaFiscalEntrega", "ItemNotaFiscalEntrega" })
                Assert.Contains(dbSet, tables);

            // the app database gets its own migration
            using var appScope = db.Root.CreateScope();
            var app = TestDatabase.App(appScope.ServiceProvider);
            await app.MigrateAsync();
            var appTables = Query(app, "SELECT name FROM sqlite_master WHERE type = 'table'");
            Assert.Contains("Propriedade", appTables);
            Assert.Contains("Excecoes", appTables);

            // rolling the area migration back drops what it made, and it applies again
            var migrator = context.GetService<Microsoft.EntityFrameworkCore.Migrations.IMigrator>();
            // Migrating to target "0" reverts every migration and leaves only the history table.
            // Migrating again must recreate the same number of tables.
            await migrator.MigrateAsync("0");
            Assert.Equal(new[] { "__EFMigrationsHistory" }, Query(context, "SELECT name FROM sqlite_master WHERE type = 'table'"));
            await context.MigrateAsync();
            Assert.Equal(tables.Count, Query(context, "SELECT name FROM sqlite_master WHERE type = 'table'").Count);
        }

        [Fact]
        public void The_active_row_filter_is_typed_for_each_entity()
        {
            // Convert retypes the parameter from IModelo to CidadeModel, so the compiled delegate
            // reads Ativo on a concrete entity.
            System.Linq.Expressions.Expression<Func<IModelo, bool>> filter = (e => e.Ativo);
            var converted = filter.Convert(typeof(IModelo), typeof(CidadeModel));
            Assert.Equal(typeof(CidadeModel), converted.Parameters.Single().Type);
            Assert.False((bool)converted.Compile().DynamicInvoke(new CidadeModel { Ativo = false }));
        }

        [Fact]
        public async Task Inserting_an_existing_Id_replaces_the_row()
        {
            using var db = new TestDatabase();
            using (var scope = db.Root.CreateScope())
            {
                var context = await MigratedArea(scope);
                // Cidade's key is declared UNIQUE ON CONFLICT REPLACE, so SQLite itself replaces a
                // row when an insert repeats its Id.
                Assert.Contains("UNIQUE ON CONFLICT REPLACE", Query(context, "SELECT sql FROM sqlite_master WHERE name = 'Cidade'").Single());
                context.Cidade.Add(new CidadeModel { Id = "4205407", Nome = "Florianopolis", Estado = EstadoEnum.SC });
                await context.SaveChangesAsync();
            }
            using (var scope = db.Root.CreateScope())
            {
                // A new scope starts with an empty tracker, so this Add is a plain insert rather
                // than a tracking conflict, and the database swaps the row.
                var context = TestDatabase.Area(scope.ServiceProvider);
                context.Cidade.Add(new CidadeModel { Id = "4205407", Nome = "Florianópolis", Estado = EstadoEnum.SC });
                await context.SaveChangesAsync();
                var cidades = await context.Cidade.ToListAsync();
                Assert.Equal("Florianópolis", Assert.Single(cidades).Nome);
            }
        }

        [Fact]
        public async Task Dates_are_stored_as_text_and_DbToLocalString_finds_an_order_by_its_date()
        {
            using var db = new TestDatabase();
            using var scope = db.Root.CreateScope();
            var context = await MigratedArea(scope);
            context.PedidoFV.Add(new PedidoFVModel { Id = "p1", DateCreated = new DateTime(2024, 3, 5, 14, 30, 0), DateUpdated = new DateTime(2024, 3, 6, 8, 0, 0) });
            context.PedidoFV.Add(new PedidoFVModel { Id = "p2", DateCreated = new DateTime(2023, 11, 20, 9, 0, 0), DateUpdated = null });
            await context.SaveChangesAsync();

            // typeof shows the storage class: the converter writes "yyyy-MM-dd HH:mm:ss" text, and
            // a null DateUpdated stays SQL NULL, which Query renders as empty.
            var raw = Query(context, "SELECT Id, typeof(DateCreated), DateCreated, typeof(DateUpdated), DateUpdated FROM PedidoFV ORDER BY Id");
            Assert.Equal("p1|text|2024-03-05 14:30:00|text|2024-03-06 08:00:00", raw[0]);
            Assert.Equal("p2|text|2023-11-20 09:00:00|null|", raw[1]); // EF hands no null to a converter

            // DbToLocalString is translated to SQL that formats the stored text as day/month/year.
            // p1 matches on its creation day, while the next query uses its update day and finds
            // nothing.
            var found = await context.PedidoFV.Where(p => p.DateCreated.DbToLocalString().Contains("05/03/2024")).ToListAsync();
            Assert.Equal("p1", Assert.Single(found).Id);
            Assert.Equal(new DateTime(2024, 3, 6, 8, 0, 0), found[0].DateUpdated);
            Assert.Empty(await context.PedidoFV.Where(p => p.DateCreated.DbToLocalString().Contains("06/03/2024")).ToListAsync());
            var second = await context.PedidoFV.SingleAsync(p => p.Id == "p2");
            Assert.Null(second.DateUpdated);

            // the model's converter is shared: parsing on many threads gives each its own date
            var fromText = DBContextUtil.ConverterDateTime().ConvertFromProvider;
            Parallel.For(0, 200000, i =>
            {
                var day = new DateTime(2024, 1, 1).AddDays(i % 300);
                Assert.Equal(day, fromText(day.ToString("yyyy-MM-dd HH:mm:ss")));
            });
        }

        [Fact]
        public async Task Two_contexts_in_one_scope_share_tracking()
        {
            using var db = new TestDatabase();
            using var scope = db.Root.CreateScope();
            var first = await MigratedArea(scope);
            var second = TestDatabase.Area(scope.ServiceProvider);

            var cidade = new CidadeModel { Id = "1", Nome = "Joinville" };
            // Both contexts come from the same scope and see the same tracked entities. Attaching
            // a second instance with the same key therefore fails in the other context.
            first.Attach(cidade);
            Assert.Same(cidade, second.ChangeTracker.Entries<CidadeModel>().Single().Entity);
            Assert.Same(cidade, await second.Cidade.FindAsync("1"));
            var ex = Assert.Throws<InvalidOperationException>(() => second.Attach(new CidadeModel { Id = "1" }));
            Assert.Contains("already being tracked", ex.Message);

            // another scope has its own identity map; the app context does not share the area's
            using var other = db.Root.CreateScope();
            // A different scope, or the app context within the same scope, starts with no tracked
            // entries.
            Assert.Empty(TestDatabase.Area(other.ServiceProvider).ChangeTracker.Entries());
            Assert.Empty(TestDatabase.App(scope.ServiceProvider).ChangeTracker.Entries());
        }

        [Fact]
        public async Task Concurrent_queries_on_one_context_wait_instead_of_throwing()
        {
            using var db = new TestDatabase();
            using var scope = db.Root.CreateScope();
            var context = await MigratedArea(scope);
            context.Cidade.AddRange(Enumerable.Range(1, 40).Select(i => new CidadeModel { Id = i.ToString(), Nome = "Cidade " + i }));
            await context.SaveChangesAsync();
            // a list's Contains goes through the provider's method translators
            Assert.Equal(2, await context.Cidade.CountAsync(c => new[] { "1", "2" }.Contains(c.Id)));

            // With EF's default detector, overlapping queries on one context throw. With the
            // locking detector, each of the 16 waits its turn and sees all 40 rows.
            var counts = await Task.WhenAll(Enumerable.Range(0, 16).Select(_ => Task.Run(async () =>
                (await context.Cidade.Where(c => c.Nome.StartsWith("Cidade")).ToListAsync()).Count)));
            Assert.All(counts, c => Assert.Equal(40, c));

            // while someone holds the context's critical section, a query waits for it
            var detector = context.GetService<IConcurrencyDetector>();
            Assert.IsType<EntityLockConcurrencyDetector>(detector);
            // Holding the section blocks the query for at least the 300 ms delay. Disposing the
            // handle lets the query finish with 40.
            var held = detector.EnterCriticalSection();
            var waiting = Task.Run(() => context.Cidade.CountAsync());
            await Task.Delay(300);
            Assert.False(waiting.IsCompleted);
            held.Dispose();
            Assert.Equal(40, await waiting);
        }

        [Fact]
        public async Task LockConcurrencyDetector_is_an_async_lock_released_once()
        {
            var gate = new LockConcurrencyDetector();
            var first = await gate.EnterCriticalSectionAsync();
            // This entry waits while first holds the lock, and the name passed here comes back on
            // its handle.
            var second = gate.EnterCriticalSectionAsync(default, "segundo");
            await Task.Delay(100);
            Assert.False(second.IsCompleted);

            first.Dispose();
            var held = await second;
            Assert.Equal("segundo", held.Name);
            first.Dispose(); // a second Dispose does not release the lock again

            using var cancel = new System.Threading.CancellationTokenSource(50);
            // With held still taken, a waiter whose token cancels after 50 ms gives up with an
            // OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gate.EnterCriticalSectionAsync(cancel.Token));
            held.Dispose();
            // Once the lock is released, the synchronous entry succeeds at once, so the cancelled
            // waiter left nothing held.
            using (gate.EnterCriticalSection()) { }
        }

        [Fact]
        public async Task The_retrying_command_retries_a_failing_read_until_it_succeeds()
        {
            using var db = new TestDatabase();
            using var scope = db.Root.CreateScope();
            var context = TestDatabase.Area(scope.ServiceProvider); // not migrated: no table yet

            // a read that fails only for a while succeeds once the cause is gone (the next try comes a second later)
            var reading = context.Cidade.ToListAsync();
            await Task.Delay(300);
            using var migrateScope = db.Root.CreateScope();
            await MigratedArea(migrateScope);
            Assert.Empty(await reading);
        }

        [Fact]
        public async Task The_exception_JSON_column_round_trips()
        {
            using var db = new TestDatabase();
            string id;
            using (var scope = db.Root.CreateScope())
            {
                var app = TestDatabase.App(scope.ServiceProvider);
                await app.MigrateAsync();
                // DadosExcecao is stored as one JSON text column. The raw column must contain the
                // message, and a new scope must read every nested field back.
                var row = new TaldaNo.ExceptionModel();
                row.DadosExcecao.SqlsUsuario = "select 1";
                row.DadosExcecao.Exception.Message = "falhou";
                row.DadosExcecao.DadosExtras["tela"] = "PedidoList";
                app.Excecoes.Add(row);
                await app.SaveChangesAsync();
                id = row.Id;
                // The Id is read after saving and must be set by then.
                Assert.False(string.IsNullOrEmpty(id));
                Assert.Contains("falhou", Query(app, "SELECT DadosExcecao FROM Excecoes").Single());
            }
            using (var scope = db.Root.CreateScope())
            {
                var app = TestDatabase.App(scope.ServiceProvider);
                var read = await app.Excecoes.SingleAsync(e => e.Id == id);
                Assert.Equal("select 1", read.DadosExcecao.SqlsUsuario);
                Assert.Equal("falhou", read.DadosExcecao.Exception.Message);
                Assert.Equal("PedidoList", read.DadosExcecao.DadosExtras["tela"]?.ToString());
            }
        }

        [Fact]
        public async Task Address_emails_are_kept_as_a_JSON_column_and_changes_inside_are_saved()
        {
            using var db = new TestDatabase();
            using (var scope = db.Root.CreateScope())
            {
                var context = await MigratedArea(scope);
                var endereco = new ClienteEnderecoModel { Id = "e1", Logradouro = "Rua A" };
                endereco.Emails.Add(new EmailModel { Email = "a@b.com" });
                context.ClienteEndereco.Add(endereco);
                await context.SaveChangesAsync();
                // The list changes in place after the first save. The change must still be
                // detected and written, since a new scope reads both addresses in order.
                endereco.Emails.Add(new EmailModel { Email = "c@d.com" });
                await context.SaveChangesAsync();
            }
            using (var scope = db.Root.CreateScope())
            {
                var read = await TestDatabase.Area(scope.ServiceProvider).ClienteEndereco.SingleAsync();
                Assert.Equal(new[] { "a@b.com", "c@d.com" }, read.Emails.Select(e => e.Email));
            }
        }
    }
}
