/*
 * Synchronizes sales orders from "mobile/pedido-fv", optionally limited to the logged-in user's
 * representative. After the base fetch, it deletes local orders not updated in the last year and
 * recalculates the local flex balance. It also syncs complements: order items can point to
 * products missing locally, and those products are fetched in batches from "mobile/produto" and
 * stored through the product synchronizer. Each step opens its own database context from the
 * factory.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Utils.LibHttps.Overrides;
using TaldaNo.Pedidos;
using TaldaNo.Produtos;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class PedidoFVSincronizador : SincronizadorIntegradorBase<PedidoFVModel>
    {
        public override string FriendlyName { get; set; } = "Pedido";
        /// <summary>
        /// When true, the query gets a representative filter, so only the logged-in user's orders
        /// are downloaded.
        /// </summary>
        public bool ApenasUsuarioLogado { get; set; } = true;

        private readonly PedidoFVService PedidoService;
        private readonly UsuarioService UsuarioService;
        private readonly SaldoFlexService SaldoFlexService;
        private readonly ProdutoSincronizador ProdutoSincronizador;

        public PedidoFVSincronizador(IServiceProvider pServiceProvider,
            PedidoFVService pPedidoService,
            UsuarioService pUsuarioService,
            SaldoFlexService pSaldoFlexService, 
            ProdutoSincronizador produtoSincronizador) : base(pServiceProvider, "mobile/pedido-fv")
        {
            PedidoService = pPedidoService;
            UsuarioService = pUsuarioService;
            SaldoFlexService = pSaldoFlexService;
            ProdutoSincronizador = produtoSincronizador;
            // Enables the complement step, which runs SincronizarComplementos.
            PossuiComplementos = true;
        }
        /// <summary>
        /// Runs the normal download first, so the age-based cleanup and balance recalculation work
        /// on freshly synced data.
        /// </summary>
        public async override Task SincronizarBuscas()
        {
            await base.SincronizarBuscas();
            DateTime data = DateTime.Now.Date;
            // The cutoff is midnight today minus one year. For example, on 10 March 2025 the
            // cutoff is 10 March 2024, and orders last updated before then are removed.
            data = data.AddYears(-1);
            DBContext dBContext = DBContextFactory.NewDBContext(true);
            // Projects only the Id into new entities, so EF marks those keys as deleted without
            // loading full order rows.
            dBContext.Set<PedidoFVModel>().RemoveRange(dBContext.Set<PedidoFVModel>()
                .Where(e => e.DateUpdated < data)
                .Select(e => new PedidoFVModel
                {
                    Id = e.Id
                }));
            await dBContext.SaveChangesAsync();
            // The flex balance is derived from local orders, so it is recomputed after rows may
            // have been deleted.
            await SaldoFlexService.RecalcularSaldoLocal();
        }
        protected override async Task<NameValueCollection> BuildQueryParameters(DateTime? pLastDtAtualiz)
        {
            var queryParameters = await base.BuildQueryParameters(pLastDtAtualiz);
            if (ApenasUsuarioLogado)
            {
                var usuario = await UsuarioService.GetUsuarioLogado();
                // Adds the representative filter on top of the base parameters. This depends on a
                // logged-in user being available.
                queryParameters["filter.id_representante"] = usuario.Id_Representante;
            }
            return queryParameters;
        }
        /// <summary>
        /// Loads matching orders as tracked entities through the synchronizer removal query, so EF
        /// can delete them. Ids with no local match are ignored.
        /// </summary>
        protected override async Task RemoveRegistrosLocais(IEnumerable<string> registros)
        {
            var dbContext = DBContextFactory.NewDBContext(true);
            dbContext.RemoveRange(await dbContext.PedidoFV
                .QueryRemoveRegistrosSincronizador()
                .AsTracking()
                .Where(c => registros.Contains(c.Id)).ToListAsync());
            await dbContext.SaveChangesAsync();
        }

        public override async Task SincronizarComplementos()
        {
            ProgressoComplemento.MensagemTitulo = "Sincronizando os produtos complementares...";
            // Ids already requested are left out of later rounds. A product the server never
            // returns is then not asked for again, which lets the loop end.
            var idsSolicitados = new List<string>();
            while (true)
            {
                var dbContext = DBContextFactory.NewDBContext(true);
                // Left join from order items to products. Items whose product is null reference a
                // product that is not stored locally.
                var query = dbContext.PedidoFVItem
                    .SelectMany(pedidoItem => dbContext.Produto.Where(p => p.Id == pedidoItem.Id_Produto).DefaultIfEmpty(), (pedidoItem, produto) => new { pedidoItem, produto })
                    .Where(e => e.produto == null && !idsSolicitados.Contains(e.pedidoItem.Id_Produto))
                    .Select(e => e.pedidoItem.Id_Produto);
                // Counts the missing product ids that are still pending, so the message and
                // percentage describe what remains in this round.
                var registrosTotais = query.Count();
                ProgressoComplemento.MensagemProgresso = string.Format("Encontrado {0} registros para sincronização!", registrosTotais);
                var idsProdutos = await query
                    .Take(LimitPadrao)
                    .ToListAsync();
                if (idsProdutos.Count > 0)
                {
                    idsSolicitados.AddRange(idsProdutos);
                    // Integer percentage of this batch against the pending total. For example, 30
                    // of 120 gives 3000 / 120 = 25.
                    ProgressoComplemento.Percentual = idsProdutos.Count * 100 / registrosTotais;
                    var httpClient = await LibHttpApi.NewClient();
                    QueryModel queryModel = new QueryModel();
                    queryModel.AddFilters(new FilterModel[]
                    {
                        new FilterModel()
                        {
                            Campo = "Id",
                            Valores = idsProdutos.ToList<object>()
                        }
                    });
                    queryModel.SetPagination(new PaginationModel()
                    {
                        Limit = LimitPadrao
                    });
                    // Sends the batch as an Id filter in a PUT query. The page limit matches the
                    // batch size, so one call can cover every requested id.
                    var queryRetornoProdutos = await httpClient.PutAsync<QueryModel, QueryRetornoModel<ProdutoModel>>("mobile/produto", queryModel);
                    var produtos = queryRetornoProdutos.Results.ToList();
                    // Stores the returned products through the product synchronizer's insert path.
                    // Any missing total is passed as 0.
                    await ProdutoSincronizador.InsertRegistrosDB(produtos, 0, queryRetornoProdutos.Pagination.Total.GetValueOrDefault());
                }
                else
                {
                    break;
                }
            }
            ProgressoComplemento.MensagemProgresso = "Finalizado!";
        }
    }
}
