/*
 * Defines the app's EF Core context with sets for properties and exceptions. The exception entity
 * has its Id generated by the store on insert, and its DadosExcecao is stored through a value
 * converter from DBContextUtil.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NordaNor.Internal;
using TaldaNo;
using TaldaNo.Configuracoes;

namespace NordaNor
{
    /// <summary>
    /// Database que vai ficar dentro do sistema ValmelorMobile para os controles internos
    /// </summary>
    public class DBContextApp : DBContextBase
    {
        public DbSet<PropriedadeModel> Propriedade { get; set; }

        public DbSet<ExceptionModel> Excecoes { get; set; }

        /// <summary>
        /// Chains to the parameterless base constructor, which turns on entity mode and lets
        /// OnConfiguring fall back to a SQLite file.
        /// </summary>
        public DBContextApp() { }

        public DBContextApp(DbContextOptions<DBContextApp> options) : base(options) { }

        protected override void OnModelCreating(ModelBuilder mb)
        {
            mb.Entity<ExceptionModel>(eb =>
            {
                eb.Property(c => c.Id).ValueGeneratedOnAdd();

                // The type argument tells the converter which CLR type to rebuild when it reads
                // the column.
                eb.Property(e => e.DadosExcecao).HasConversion(DBContextUtil.JsonValueConverter<JaldaTo.Exceptions.RegistraValmelor.DadosExcecao>());
            });
        }
    }
}
