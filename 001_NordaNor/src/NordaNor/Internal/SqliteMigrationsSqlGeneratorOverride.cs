/*
 * Customises SQLite migration SQL. After the base generator writes a column definition, the code
 * checks the column's Sqlite:InlinePrimaryKey annotation. When it is true, the definition gains
 * UNIQUE ON CONFLICT REPLACE, so inserting a duplicate value in that column replaces the existing
 * row instead of failing.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Migrations.Internal;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace NordaNor.Internal
{
    public class SqliteMigrationsSqlGeneratorOverride : SqliteMigrationsSqlGenerator
    {
        public SqliteMigrationsSqlGeneratorOverride(MigrationsSqlGeneratorDependencies dependencies, IRelationalAnnotationProvider migrationsAnnotations)
            : base(dependencies, migrationsAnnotations)
        {

        }
        protected override void ColumnDefinition(string schema, string table, string name, ColumnOperation operation, IModel model, MigrationCommandListBuilder builder)
        {
            base.ColumnDefinition(schema, table, name, operation, model, builder);

            // A missing annotation or one that is not a bool counts as false, leaving the column
            // unchanged.
            if (operation["Sqlite:InlinePrimaryKey"] as bool? ?? false)
                builder.Append(" UNIQUE ON CONFLICT REPLACE");
        }
    }
}
