/*
 * Creates two tables, Excecoes and Propriedade, each keyed by a string Id, when the migration is
 * applied, and drops both when it is reverted.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaNor.App
{
    public partial class AppMigration : Migration
    {
        /// <summary>
        /// Both tables share a required TEXT Id, a nullable DateUpdated and a required Ativo flag.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // bool columns are stored as INTEGER and DateTime as TEXT; DadosExcecao may be null,
            // while EnviadoValmelor may not.
            migrationBuilder.CreateTable(
                name: "Excecoes",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DadosExcecao = table.Column<string>(type: "TEXT", nullable: true),
                    EnviadoValmelor = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the string Id, so inserting a row whose Id is already present
                    // fails.
                    table.PrimaryKey("PK_Excecoes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Propriedade",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ValueString = table.Column<string>(type: "TEXT", nullable: true),
                    DateUpdated = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Propriedade", x => x.Id);
                });
        }

        /// <summary>
        /// Down reverses Up. Neither table references the other, so the order of the two drops
        /// carries no dependency.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Excecoes");

            migrationBuilder.DropTable(
                name: "Propriedade");
        }
    }
}
