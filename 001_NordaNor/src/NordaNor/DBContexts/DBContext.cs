/*
 * Exposes the customer, sales-rep, product, stock, price-table, inventory, order and delivery
 * entities as Entity Framework Core sets and shapes how they map to tables. OnModelCreating first
 * removes the shared base types from the model, then configures each entity, routing customers and
 * representatives through one shared helper for their common person fields. Order and item value
 * objects are stored as owned types, and computed or display-only properties are excluded from
 * mapping. EndOnModelCreating is called last, so anything it configures runs after, and can
 * override, the setup done here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaldaNo.ConferenciaEntrega.Models;
using TaldaNo.Enderecos;
using TaldaNo.Inventarios;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using Valmelor_Authentication_Interfaces;

namespace NordaNor
{
    public partial class DBContext : DBContextBase
    {
        public DbSet<ClienteModel> Cliente { get; set; }
        public DbSet<ClienteEnderecoModel> ClienteEndereco { get; set; }
        public DbSet<ClienteContatoModel> ClienteContato { get; set; }

        public DbSet<RepresentanteModel> Representante { get; set; }
        public DbSet<RepresentanteEnderecoModel> RepresentanteEndereco { get; set; }

        public DbSet<ClienteRepresentanteModel> ClienteRepresentante { get; set; }

        public DbSet<ProdutoModel> Produto { get; set; }
        public DbSet<ProdutoImagemModel> ProdutoImagem { get; set; }
        public DbSet<ProdutoVariacaoModel> ProdutoVariacao { get; set; }
        public DbSet<ProdutoVariacaoAtributoModel> ProdutoVariacaoAtributo { get; set; }

        public DbSet<EstoqueModel> Estoque { get; set; }
        public DbSet<EstoqueProdutoModel> EstoqueProduto { get; set; }

        public DbSet<TabelaPrecoModel> TabelaPreco { get; set; }
        public DbSet<TabelaPrecoProdutoModel> TabelaPrecoProduto { get; set; }

        public DbSet<NcmModel> Ncm { get; set; }

        public DbSet<InventarioModel> Inventario { get; set; }
        public DbSet<InventarioItemModel> InventarioItem { get; set; }

        public DbSet<TipoPedidoModel> TipoPedido { get; set; }
        public DbSet<CondicaoPagamentoModel> CondicaoPagamento { get; set; }

        public DbSet<UsuarioModel> Usuario { get; set; }
        public DbSet<PedidoFVModel> PedidoFV { get; set; }
        public DbSet<PedidoFVItemModel> PedidoFVItem { get; set; }
        public DbSet<EmpresaModel> Empresa { get; set; }
        public DbSet<CidadeModel> Cidade { get; set; }

        public DbSet<SaldoFlexModel> SaldoFlex { get; set; }
        public DbSet<TabelaPrecoRepresentante> TabelaPrecoRepresentante { get; set; }
        public DbSet<EstoqueProdutoVariacaoModel> EstoqueProdutoVariacao { get; set; }

        public DbSet<CargaEntregaModel> CargaEntrega { get; set; }
        public DbSet<NotaFiscalEntregaModel> NotaFiscalEntrega { get; set; }
        public DbSet<ItemNotaFiscalEntregaModel> ItemNotaFiscalEntrega { get; set; }



        /// <summary>
        /// Lets the context be created without injected options, relying on the base type's
        /// parameterless constructor.
        /// </summary>
        public DBContext()
        {
        }
        /// <summary>
        /// Used when options come from dependency injection; they are handed unchanged to the base
        /// context.
        /// </summary>
        public DBContext(DbContextOptions<DBContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder mb)
        {
            // Ignoring these base types keeps EF from treating them as entities, so derived types
            // such as ClienteModel are mapped on their own rather than as one shared inheritance
            // hierarchy.
            mb.Ignore<PessoaModel>();
            mb.Ignore<EnderecoModel>();
            mb.Ignore<ContatoModel>();

            mb.Entity<ClienteModel>(eb =>
            {
                ConfigEntityBuilderPessoa(eb);
                eb.ToTable("Cliente");
            });

            mb.Entity<ClienteEnderecoModel>(eb =>
            {
                ConfigEntityBuilderEndereco(eb);
            });
            mb.Entity<ClienteContatoModel>(eb =>
            {
                ConfigEntityBuilderContato(eb);
            });
            mb.Entity<RepresentanteModel>(eb =>
            {
                ConfigEntityBuilderPessoa(eb);
                eb.ToTable("Representante");
            });

            mb.Entity<RepresentanteEnderecoModel>(eb =>
            {
                ConfigEntityBuilderEndereco(eb);
            });

            mb.Entity<ClienteRepresentanteModel>(eb =>
            {
                // ValueGeneratedOnAdd makes the database supply the key on insert, so new link
                // rows are added with Id left at its default.
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();
            });

            mb.Entity<ProdutoAtributoModel>(eb =>
            {
                // Cor and AtributosDisponiveis are excluded, so they get no columns and are never
                // loaded from or saved to the database.
                eb.Ignore(a => a.Cor);
                eb.Ignore(a => a.AtributosDisponiveis);
            });

            mb.Entity<PedidoFVModel>(eb =>
            {
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();

                // As an owned type, StatusPedido has no table or key of its own; by default its
                // properties become columns of the order row.
                eb.OwnsOne(p => p.StatusPedido);


                // Marcado exists only in memory and is not saved with the order.
                eb.Ignore(p => p.Marcado);
            });

            mb.Entity<PedidoFVItemModel>(eb =>
            {
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();

                // Ipi, ST and TabelaPreco are owned, so each item row carries their values as
                // extra columns.
                eb.OwnsOne(i => i.Ipi);
                eb.OwnsOne(i => i.ST);
                eb.OwnsOne(i => i.TabelaPreco);

                // These values are not persisted, so a query returns them only as whatever the
                // item object itself produces.
                eb.Ignore(i => i.ValorTotalBrutoSemImpostos);
                eb.Ignore(i => i.ValorTotalLiquidoSemImpostos);
                eb.Ignore(i => i.ValorUnitarioLiquidoSemImpostos);
            });

            mb.Entity<PedidoFVItemVariacaoModel>(eb =>
            {
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();
            });


            mb.Entity<SaldoFlexModel>(eb =>
            {
                eb.Ignore(s => s.CodContaCorrenteFlex);
            });

            mb.Entity<InventarioModel>(eb =>
            {
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();
            });

            mb.Entity<InventarioItemModel>(eb =>
            {
                eb.Property(c => c.Id)
                    .ValueGeneratedOnAdd();
            });

            mb.Entity<CargaEntregaModel>(eb =>
            {
                // The load totals are unmapped, so they are not read from any column.
                eb.Ignore(p => p.PesoTotal);
                eb.Ignore(p => p.VolumeTotal);
                eb.Ignore(p => p.QuantidadeNota);
            });

            mb.Entity<UsuarioModel>(eb =>
            {
                eb.Ignore(u => u.LoginModel);
            });

            mb.Entity<ProdutoModel>(eb =>
            {
                eb.Ignore(p => p.QuantidadeEstoque);
                eb.Ignore(p => p.ListaPrecos);
            });

            // LoginApiModel is kept out of the model so EF does not try to map it as an entity.
            mb.Ignore<LoginApiModel>();
            EndOnModelCreating(mb);
        }
        /// <summary>
        /// Generic over PessoaModel so one method applies the same key, document and ignore rules
        /// to both ClienteModel and RepresentanteModel.
        /// </summary>
        void ConfigEntityBuilderPessoa<T>(EntityTypeBuilder<T> eb) where T : PessoaModel
        {
            eb.Property(c => c.Id)
                .ValueGeneratedOnAdd();

            eb.Property(p => p.Documento)
                .IsRequired();
            // IsUnique is not called, so this index speeds lookups by document but lets the
            // database store duplicates.
            eb.HasIndex(p => p.Documento);

            eb.Ignore(p => p.Documento2ComMascara);
            eb.Ignore(p => p.DocumentoComMascara);
        }
    }
}
