/*
 * Creates the full local schema in one step. Up builds 32 tables, each keyed by a non-null TEXT
 * Id, and then adds two non-unique indexes; Down removes all 32 tables again. The class is an
 * Entity Framework Core migration, so the migrations runner calls Up when the migration is applied
 * and Down when it is reverted. Columns use the SQLite storage types TEXT, INTEGER and REAL: bool
 * and int values go into INTEGER, decimal and DateTime values go into TEXT, and double goes into
 * REAL. Links between tables are plain Id_ columns with no foreign-key constraints, so neither
 * method depends on the order in which tables are created or dropped.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaNor.Area
{
    public partial class AreaMigration : Migration
    {
        /// <summary>
        /// The public parameterless constructor does no work. Every schema change happens in Up or
        /// Down, so building an instance touches no database.
        /// </summary>
        public AreaMigration()
        {

        }

        /// <summary>
        /// Creates the tables in alphabetical order of name and then adds the two indexes. Because
        /// no table declares a constraint on another, the CreateTable steps could be reordered
        /// without error. The CreateIndex steps must stay after the Cliente and Representante
        /// tables they index.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The only column is the key. NotaFiscalEntrega has an Id_CargaEntrega column, but no
            // constraint checks its values against this table, so deleting a row here leaves those
            // values in place.
            migrationBuilder.CreateTable(
                name: "CargaEntrega",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Every table is keyed on its TEXT Id column with no default and no generation
                    // rule. Each insert must therefore supply the Id itself, and a second row with
                    // the same Id is rejected by the primary key.
                    table.PrimaryKey("PK_CargaEntrega", x => x.Id);
                });

            // Estado here is a non-null INTEGER, while TabelaPreco.EstadoDestino is TEXT, so the
            // two hold state values in different types. DateUpdated in this and most other tables
            // maps a string property to nullable TEXT. The database never parses it, so SQL
            // comparisons and sorts on it work on whatever text the application writes.
            migrationBuilder.CreateTable(
                name: "Cidade",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Ativo is a bool stored in INTEGER, so SQL sees 0 or 1. It carries no
                    // default, so a raw SQL insert that leaves it out fails the NOT NULL rule.
                    // Inserts through EF send the property's value, which is false when the entity
                    // never set it.
                    table.PrimaryKey("PK_Cidade", x => x.Id);
                });

            // Documento is the only string column here declared not null, so every client row must
            // carry one, while Documento2 may be null. The int, bool and decimal columns are all
            // not null with no default value, so a raw SQL insert must supply each of them.
            // Id_TabelaPrecoPadrao and Id_CondicaoPagamentoPadrao are nullable and unconstrained,
            // so a client may name no default price table or payment condition.
            migrationBuilder.CreateTable(
                name: "Cliente",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    NaoContribuinte = table.Column<bool>(type: "INTEGER", nullable: false),
                    TipoContribuinte = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoEnquadramentoFiscal = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoPorte = table.Column<int>(type: "INTEGER", nullable: false),
                    Contato = table.Column<string>(type: "TEXT", nullable: true),
                    Id_TabelaPrecoPadrao = table.Column<string>(type: "TEXT", nullable: true),
                    Id_CondicaoPagamentoPadrao = table.Column<string>(type: "TEXT", nullable: true),
                    BloquearCondicaoPagamento = table.Column<bool>(type: "INTEGER", nullable: false),
                    SomentePagamentoAvista = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreditoBloqueado = table.Column<bool>(type: "INTEGER", nullable: false),
                    ObservacoesCredito = table.Column<string>(type: "TEXT", nullable: true),
                    DescontoMaximo = table.Column<decimal>(type: "TEXT", nullable: false),
                    RegistroPendente = table.Column<bool>(type: "INTEGER", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Fantasia = table.Column<string>(type: "TEXT", nullable: true),
                    Nascimento = table.Column<string>(type: "TEXT", nullable: true),
                    TipoPessoa = table.Column<int>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Documento = table.Column<string>(type: "TEXT", nullable: false),
                    Documento2 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Besides this key, Cliente gets the non-unique index on Documento that is
                    // created at the end of Up.
                    table.PrimaryKey("PK_Cliente", x => x.Id);
                });

            // Id_Pessoa links a contact to its owner only by value. It is nullable and has no
            // index, so finding the contacts of one owner scans the whole table.
            migrationBuilder.CreateTable(
                name: "ClienteContato",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Emails = table.Column<string>(type: "TEXT", nullable: true),
                    Telefone = table.Column<string>(type: "TEXT", nullable: true),
                    Celular = table.Column<string>(type: "TEXT", nullable: true),
                    Setor = table.Column<string>(type: "TEXT", nullable: true),
                    Nascimento = table.Column<string>(type: "TEXT", nullable: true),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Id_Pessoa = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClienteContato", x => x.Id);
                });

            // Numero is a non-null INTEGER, so every address row carries a whole number there.
            // Latitude and Longitude are non-null decimals stored as TEXT, so an address without
            // coordinates still holds some value, 0 when the entity leaves them unset. Id_Cidade
            // refers to Cidade.Id by value only.
            migrationBuilder.CreateTable(
                name: "ClienteEndereco",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    Logradouro = table.Column<string>(type: "TEXT", nullable: true),
                    Numero = table.Column<int>(type: "INTEGER", nullable: false),
                    Bairro = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Cidade = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    Cep = table.Column<string>(type: "TEXT", nullable: true),
                    Complemento = table.Column<string>(type: "TEXT", nullable: true),
                    Telefone = table.Column<string>(type: "TEXT", nullable: true),
                    Celular = table.Column<string>(type: "TEXT", nullable: true),
                    Emails = table.Column<string>(type: "TEXT", nullable: true),
                    Latitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    Longitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Id_Pessoa = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // ClienteEndereco and RepresentanteEndereco share every column name, type and
                    // nullability. Code that reads both through one shape relies on them staying
                    // identical.
                    table.PrimaryKey("PK_ClienteEndereco", x => x.Id);
                });

            // This link table has its own Id instead of a composite key on Id_Cliente and
            // Id_Representante. The same client and representative pair can therefore appear in
            // several rows, and nothing in the schema prevents it.
            migrationBuilder.CreateTable(
                name: "ClienteRepresentante",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Cliente = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Representante = table.Column<string>(type: "TEXT", nullable: true),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    ClienteFavorito = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClienteRepresentante", x => x.Id);
                });

            // IndiceReajustePreco is the only nullable decimal here, so "no index" (null) and an
            // index of 0 are stored differently. ValorMinimo is not null and becomes 0 when the
            // entity leaves it unset.
            migrationBuilder.CreateTable(
                name: "CondicaoPagamento",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    ValorMinimo = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    PagamentoAvista = table.Column<bool>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    IndiceReajustePreco = table.Column<decimal>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CondicaoPagamento", x => x.Id);
                });

            // Empresa has the same name, document and person-type columns as Cliente,
            // Representante and Usuario. Here, though, Documento is nullable, and no index is
            // created on it.
            migrationBuilder.CreateTable(
                name: "Empresa",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Fantasia = table.Column<string>(type: "TEXT", nullable: true),
                    Nascimento = table.Column<string>(type: "TEXT", nullable: true),
                    TipoPessoa = table.Column<int>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Documento = table.Column<string>(type: "TEXT", nullable: true),
                    Documento2 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Empresa", x => x.Id);
                });

            // Only a description and the Ativo and DateUpdated columns. EstoqueProduto,
            // EstoqueProdutoVariacao, Inventario and PedidoFVItem refer to this Id through their
            // Id_Estoque columns.
            migrationBuilder.CreateTable(
                name: "Estoque",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Estoque", x => x.Id);
                });

            // Holds one quantity per row for an Id_Estoque and Id_Produto pair. No unique
            // constraint covers the pair, so two rows may hold quantities for the same product in
            // the same stock.
            migrationBuilder.CreateTable(
                name: "EstoqueProduto",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Estoque = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Produto = table.Column<string>(type: "TEXT", nullable: true),
                    Quantidade = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EstoqueProduto", x => x.Id);
                });

            // Stores per-variation quantities under a parent row through Id_EstoqueProduto.
            // Nothing in the schema keeps the sum of these quantities equal to the parent's
            // Quantidade, so any such rule lives in application code.
            migrationBuilder.CreateTable(
                name: "EstoqueProdutoVariacao",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Variacao = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Quantidade = table.Column<decimal>(type: "TEXT", nullable: false),
                    Id_EstoqueProduto = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EstoqueProdutoVariacao", x => x.Id);
                });

            // IdErp is the only nullable INTEGER identifier in the schema, so a count that has not
            // yet received an external number stores null rather than 0. InicioInventario and
            // FimInventario are free TEXT with no check that one precedes the other.
            migrationBuilder.CreateTable(
                name: "Inventario",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    IdErp = table.Column<int>(type: "INTEGER", nullable: true),
                    NomeInventario = table.Column<string>(type: "TEXT", nullable: true),
                    NomeResponsavel = table.Column<string>(type: "TEXT", nullable: true),
                    InicioInventario = table.Column<string>(type: "TEXT", nullable: true),
                    FimInventario = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Estoque = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Inventario", x => x.Id);
                });

            // Quantidade here is a double stored as REAL, unlike the decimal-as-TEXT quantities
            // elsewhere, so it uses binary floating point. For example, 0.1 added ten times may
            // not compare equal to 1. Items name the product by CodigoBarras and ProdutoDescricao
            // text rather than by an Id_Produto, and the table has no Ativo or DateUpdated column.
            migrationBuilder.CreateTable(
                name: "InventarioItem",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Inventario = table.Column<string>(type: "TEXT", nullable: true),
                    CodigoBarras = table.Column<string>(type: "TEXT", nullable: true),
                    ProdutoDescricao = table.Column<string>(type: "TEXT", nullable: true),
                    Quantidade = table.Column<double>(type: "REAL", nullable: false),
                    Observacoes = table.Column<string>(type: "TEXT", nullable: true),
                    UltimaContagem = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventarioItem", x => x.Id);
                });

            // Like CargaEntrega, this table holds only its key.
            migrationBuilder.CreateTable(
                name: "ItemNotaFiscalEntrega",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ItemNotaFiscalEntrega", x => x.Id);
                });

            // Codigo is nullable TEXT with no index or unique constraint, so lookups by Codigo
            // scan the table and two rows may share a code. Ipi is a non-null decimal, while
            // Ex_Tipi is a nullable INTEGER.
            migrationBuilder.CreateTable(
                name: "Ncm",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Codigo = table.Column<string>(type: "TEXT", nullable: true),
                    Ex_Tipi = table.Column<int>(type: "INTEGER", nullable: true),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    Ipi = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ncm", x => x.Id);
                });

            // Id_CargaEntrega groups rows by value only. PesoTotal is a nullable double stored as
            // REAL, and QuantidadeVolume is a nullable INTEGER, so either may be absent.
            migrationBuilder.CreateTable(
                name: "NotaFiscalEntrega",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_CargaEntrega = table.Column<string>(type: "TEXT", nullable: true),
                    PesoTotal = table.Column<double>(type: "REAL", nullable: true),
                    QuantidadeVolume = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotaFiscalEntrega", x => x.Id);
                });

            // DateCreated is the only DateTime column and is not null, while DateUpdated is a
            // nullable string, so the two timestamps are stored in different ways. ValorTotal is
            // stored on the order itself, and nothing in the schema recomputes it from the
            // PedidoFVItem rows. StatusPedido_Status is a nullable INTEGER, so an order may have
            // no status value.
            migrationBuilder.CreateTable(
                name: "PedidoFV",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    CodigoInterno = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Cliente = table.Column<string>(type: "TEXT", nullable: true),
                    Id_TipoPedido = table.Column<string>(type: "TEXT", nullable: true),
                    Id_CondicaoPagamento = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Usuario = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Representante = table.Column<string>(type: "TEXT", nullable: true),
                    Id_EnderecoEntrega = table.Column<string>(type: "TEXT", nullable: true),
                    ObservacaoPedido = table.Column<string>(type: "TEXT", nullable: true),
                    ObservacaoEntrega = table.Column<string>(type: "TEXT", nullable: true),
                    PedidoPendente = table.Column<bool>(type: "INTEGER", nullable: false),
                    Bonificacao = table.Column<bool>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateCreated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    ValorTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    Latitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    Longitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    TipoFrete = table.Column<int>(type: "INTEGER", nullable: false),
                    StatusPedido_Status = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Order items point back here through PedidoFVItem.Id_Pedido; this table holds
                    // no list of its items.
                    table.PrimaryKey("PK_PedidoFV", x => x.Id);
                });

            // The Ipi_ and ST_ groups are each three nullable decimals (rate, base and value), so
            // an item may carry none of them. Nothing ties Ipi_Valor to Ipi_Aliquota times
            // Ipi_Base. The TabelaPreco_ group records which price table and price row supplied
            // TabelaPreco_Valor. Quantidade, QuantidadeFaturada, ValorUnitario, ValorTotalLiquido
            // and DescontoAcrescimo are not null.
            migrationBuilder.CreateTable(
                name: "PedidoFVItem",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Produto = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Estoque = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Variacao = table.Column<string>(type: "TEXT", nullable: true),
                    Quantidade = table.Column<decimal>(type: "TEXT", nullable: false),
                    QuantidadeFaturada = table.Column<decimal>(type: "TEXT", nullable: false),
                    ValorUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ipi_Aliquota = table.Column<decimal>(type: "TEXT", nullable: true),
                    Ipi_Base = table.Column<decimal>(type: "TEXT", nullable: true),
                    Ipi_Valor = table.Column<decimal>(type: "TEXT", nullable: true),
                    ST_Aliquota = table.Column<decimal>(type: "TEXT", nullable: true),
                    ST_Base = table.Column<decimal>(type: "TEXT", nullable: true),
                    ST_Valor = table.Column<decimal>(type: "TEXT", nullable: true),
                    ValorTotalLiquido = table.Column<decimal>(type: "TEXT", nullable: false),
                    DescontoAcrescimo = table.Column<decimal>(type: "TEXT", nullable: false),
                    TabelaPreco_Id_TabelaPreco = table.Column<string>(type: "TEXT", nullable: true),
                    TabelaPreco_Id_PrecoProduto = table.Column<string>(type: "TEXT", nullable: true),
                    TabelaPreco_Valor = table.Column<decimal>(type: "TEXT", nullable: true),
                    Id_Pedido = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PedidoFVItem", x => x.Id);
                });

            // Stores per-variation quantities and unit prices under a PedidoFVItem row through
            // Id_PedidoItem. The table name ends in "Model", and Down must drop it under exactly
            // this name.
            migrationBuilder.CreateTable(
                name: "PedidoFVItemVariacaoModel",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Variacao = table.Column<string>(type: "TEXT", nullable: true),
                    Id_PedidoItem = table.Column<string>(type: "TEXT", nullable: true),
                    Quantidade = table.Column<decimal>(type: "TEXT", nullable: false),
                    Id_PrecoProduto = table.Column<string>(type: "TEXT", nullable: true),
                    ValorUnitario = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PedidoFVItemVariacaoModel", x => x.Id);
                });

            // QuantidadeMultipla is a non-null decimal, 0 when the entity leaves it unset.
            // CodigoBarras and CodigoInterno are nullable with no index, so searching by either
            // scans the table. Id_Ncm refers to Ncm.Id by value only.
            migrationBuilder.CreateTable(
                name: "Produto",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    InformacoesAdicionais = table.Column<string>(type: "TEXT", nullable: true),
                    Caracteristicas = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Ncm = table.Column<string>(type: "TEXT", nullable: true),
                    Unidade = table.Column<string>(type: "TEXT", nullable: true),
                    Embalagem = table.Column<string>(type: "TEXT", nullable: true),
                    CodigoBarras = table.Column<string>(type: "TEXT", nullable: true),
                    QuantidadeMultipla = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    CodigoInterno = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Produto", x => x.Id);
                });

            // Attributes have no product column. They reach a variation through
            // ProdutoVariacaoAtributo.Id_Atributo. DataDownloadImagem and ErroDownloadImagem are
            // free TEXT beside Imagem, with no rule that only one of them is set.
            migrationBuilder.CreateTable(
                name: "ProdutoAtributo",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    Titulo = table.Column<string>(type: "TEXT", nullable: true),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    Valor = table.Column<string>(type: "TEXT", nullable: true),
                    Imagem = table.Column<string>(type: "TEXT", nullable: true),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DataDownloadImagem = table.Column<string>(type: "TEXT", nullable: true),
                    ErroDownloadImagem = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProdutoAtributo", x => x.Id);
                });

            // Principal is a bool per row, and nothing stops several images of the same Id_Produto
            // from all being marked principal, or none.
            migrationBuilder.CreateTable(
                name: "ProdutoImagem",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Imagem = table.Column<string>(type: "TEXT", nullable: true),
                    Principal = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Id_Produto = table.Column<string>(type: "TEXT", nullable: true),
                    DataDownloadImagem = table.Column<string>(type: "TEXT", nullable: true),
                    ErroDownloadImagem = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProdutoImagem", x => x.Id);
                });

            // A variation stores only its product link and the Ativo and DateUpdated columns. What
            // distinguishes one variation from another is held in ProdutoVariacaoAtributo rows.
            migrationBuilder.CreateTable(
                name: "ProdutoVariacao",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Produto = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProdutoVariacao", x => x.Id);
                });

            // Joins a variation to an attribute and keeps Titulo as its own column, so the title
            // here can differ from ProdutoAtributo.Titulo. There is no Ativo or DateUpdated
            // column, so rows can only be kept or deleted, not marked inactive.
            migrationBuilder.CreateTable(
                name: "ProdutoVariacaoAtributo",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Variacao = table.Column<string>(type: "TEXT", nullable: true),
                    Titulo = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Atributo = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProdutoVariacaoAtributo", x => x.Id);
                });

            // Same person columns as Cliente minus the client-only ones. Documento is again not
            // null and gets the second non-unique index at the end of Up.
            migrationBuilder.CreateTable(
                name: "Representante",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Fantasia = table.Column<string>(type: "TEXT", nullable: true),
                    Nascimento = table.Column<string>(type: "TEXT", nullable: true),
                    TipoPessoa = table.Column<int>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Documento = table.Column<string>(type: "TEXT", nullable: false),
                    Documento2 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Representante", x => x.Id);
                });

            // Column for column the same as ClienteEndereco; only the table name and primary key
            // name differ.
            migrationBuilder.CreateTable(
                name: "RepresentanteEndereco",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    Logradouro = table.Column<string>(type: "TEXT", nullable: true),
                    Numero = table.Column<int>(type: "INTEGER", nullable: false),
                    Bairro = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Cidade = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    Cep = table.Column<string>(type: "TEXT", nullable: true),
                    Complemento = table.Column<string>(type: "TEXT", nullable: true),
                    Telefone = table.Column<string>(type: "TEXT", nullable: true),
                    Celular = table.Column<string>(type: "TEXT", nullable: true),
                    Emails = table.Column<string>(type: "TEXT", nullable: true),
                    Latitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    Longitude = table.Column<decimal>(type: "TEXT", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Id_Pessoa = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RepresentanteEndereco", x => x.Id);
                });

            // SaldoAtual and SaldoAberto are both non-null decimals stored as TEXT.
            // Id_Representante is nullable and not unique, so one representative may have several
            // balance rows.
            migrationBuilder.CreateTable(
                name: "SaldoFlex",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_Representante = table.Column<string>(type: "TEXT", nullable: true),
                    SaldoAtual = table.Column<decimal>(type: "TEXT", nullable: false),
                    SaldoAberto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SaldoFlex", x => x.Id);
                });

            // EstadoDestino is nullable TEXT, so a price table may name no destination state.
            migrationBuilder.CreateTable(
                name: "TabelaPreco",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    EstadoDestino = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TabelaPreco", x => x.Id);
                });

            // Id_Variacao is nullable, so a price row can apply to a product as a whole or to one
            // of its variations. Valor, AliquotaST, AliquotaSTSimples and DescontoMaximo are all
            // not null and become 0 when the entity leaves them unset.
            migrationBuilder.CreateTable(
                name: "TabelaPrecoProduto",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_TabelaPreco = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Produto = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Variacao = table.Column<string>(type: "TEXT", nullable: true),
                    Valor = table.Column<decimal>(type: "TEXT", nullable: false),
                    AliquotaST = table.Column<decimal>(type: "TEXT", nullable: false),
                    AliquotaSTSimples = table.Column<decimal>(type: "TEXT", nullable: false),
                    DescontoMaximo = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TabelaPrecoProduto", x => x.Id);
                });

            // A link table like ClienteRepresentante, with its own Id and no uniqueness on the
            // Id_TabelaPreco and Id_Representante pair.
            migrationBuilder.CreateTable(
                name: "TabelaPrecoRepresentante",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Id_TabelaPreco = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Representante = table.Column<string>(type: "TEXT", nullable: true),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TabelaPrecoRepresentante", x => x.Id);
                });

            // Bonificacao, Orcamento and NaoCalculaFlex are independent non-null flags. The schema
            // allows any combination of them, including all three true.
            migrationBuilder.CreateTable(
                name: "TipoPedido",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Descricao = table.Column<string>(type: "TEXT", nullable: true),
                    Bonificacao = table.Column<bool>(type: "INTEGER", nullable: false),
                    Orcamento = table.Column<bool>(type: "INTEGER", nullable: false),
                    NaoCalculaFlex = table.Column<bool>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TipoPedido", x => x.Id);
                });

            // Usuario shares the person columns but keeps Documento nullable. RegistroAlterado is
            // a non-null flag. Id_Representante refers to Representante.Id by value only.
            migrationBuilder.CreateTable(
                name: "Usuario",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Login = table.Column<string>(type: "TEXT", nullable: true),
                    FotoUsuario = table.Column<string>(type: "TEXT", nullable: true),
                    ImagemPlanoFundo = table.Column<string>(type: "TEXT", nullable: true),
                    Id_Representante = table.Column<string>(type: "TEXT", nullable: true),
                    RegistroAlterado = table.Column<bool>(type: "INTEGER", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", nullable: true),
                    Fantasia = table.Column<string>(type: "TEXT", nullable: true),
                    Nascimento = table.Column<string>(type: "TEXT", nullable: true),
                    TipoPessoa = table.Column<int>(type: "INTEGER", nullable: false),
                    Ativo = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateUpdated = table.Column<string>(type: "TEXT", nullable: true),
                    Documento = table.Column<string>(type: "TEXT", nullable: true),
                    Documento2 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Usuario", x => x.Id);
                });

            // The index is non-unique, so two Cliente rows may share a Documento. A query
            // filtering Cliente on one Documento value can use it instead of scanning the table.
            // It must run after the Cliente table exists.
            migrationBuilder.CreateIndex(
                name: "IX_Cliente_Documento",
                table: "Cliente",
                column: "Documento");

            // The same kind of non-unique lookup index for Representante.Documento, created after
            // that table.
            migrationBuilder.CreateIndex(
                name: "IX_Representante_Documento",
                table: "Representante",
                column: "Documento");
        }

        /// <summary>
        /// Undoes Up by dropping all 32 tables in the same alphabetical order Up used. No step
        /// drops an index, because dropping a table also removes the indexes on it. Every row
        /// stored in these tables is lost, and since no foreign key links them, the order of drops
        /// does not matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The names here must match those in Up exactly. EF emits a plain DROP TABLE, which
            // fails if the named table does not exist.
            migrationBuilder.DropTable(
                name: "CargaEntrega");

            migrationBuilder.DropTable(
                name: "Cidade");

            // Dropping Cliente also removes IX_Cliente_Documento.
            migrationBuilder.DropTable(
                name: "Cliente");

            migrationBuilder.DropTable(
                name: "ClienteContato");

            migrationBuilder.DropTable(
                name: "ClienteEndereco");

            migrationBuilder.DropTable(
                name: "ClienteRepresentante");

            migrationBuilder.DropTable(
                name: "CondicaoPagamento");

            migrationBuilder.DropTable(
                name: "Empresa");

            migrationBuilder.DropTable(
                name: "Estoque");

            migrationBuilder.DropTable(
                name: "EstoqueProduto");

            migrationBuilder.DropTable(
                name: "EstoqueProdutoVariacao");

            migrationBuilder.DropTable(
                name: "Inventario");

            migrationBuilder.DropTable(
                name: "InventarioItem");

            migrationBuilder.DropTable(
                name: "ItemNotaFiscalEntrega");

            migrationBuilder.DropTable(
                name: "Ncm");

            migrationBuilder.DropTable(
                name: "NotaFiscalEntrega");

            // Drops the order header. PedidoFVItem and PedidoFVItemVariacaoModel are dropped in
            // their own steps because nothing cascades between them.
            migrationBuilder.DropTable(
                name: "PedidoFV");

            migrationBuilder.DropTable(
                name: "PedidoFVItem");

            migrationBuilder.DropTable(
                name: "PedidoFVItemVariacaoModel");

            migrationBuilder.DropTable(
                name: "Produto");

            migrationBuilder.DropTable(
                name: "ProdutoAtributo");

            migrationBuilder.DropTable(
                name: "ProdutoImagem");

            migrationBuilder.DropTable(
                name: "ProdutoVariacao");

            migrationBuilder.DropTable(
                name: "ProdutoVariacaoAtributo");

            // Dropping Representante also removes IX_Representante_Documento.
            migrationBuilder.DropTable(
                name: "Representante");

            migrationBuilder.DropTable(
                name: "RepresentanteEndereco");

            migrationBuilder.DropTable(
                name: "SaldoFlex");

            migrationBuilder.DropTable(
                name: "TabelaPreco");

            migrationBuilder.DropTable(
                name: "TabelaPrecoProduto");

            migrationBuilder.DropTable(
                name: "TabelaPrecoRepresentante");

            migrationBuilder.DropTable(
                name: "TipoPedido");

            // The last drop. After it, none of the tables created by Up remain.
            migrationBuilder.DropTable(
                name: "Usuario");
        }
    }
}
