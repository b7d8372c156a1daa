/*
 * Extension methods that shape Entity Framework Core queries over orders. The IQueryable helpers
 * add eager loads or Where filters and return the query without running it, so they can be
 * chained, for example ApenasPendentes, then CalculamFlex, then QuerySaldoFlex, before
 * enumerating. The two async DbSet helpers run a tracked lookup by Id. GetPedidoForCadastro loads
 * the full graph of a saved order and throws when nothing matches, while GetPedidoForEnvioAPI
 * loads only the items and their variations and returns null.
 */
using Microsoft.EntityFrameworkCore;
using JaldaTo.Exceptions;
using TaldaNo.Pedidos;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public static class DBPedidoFVExtension
    {
        /* Objeto utilizado apenas para efetuar a listagem dos pedidos */
        public static IQueryable<PedidoFVModel> QueryLista(this IQueryable<PedidoFVModel> pQuery)
        {
            // Include returns a new query rather than changing the one passed in, so the result
            // must be reassigned for the client and order type to be loaded.
            pQuery = pQuery.Include(c => c.Id_ClienteNavigation)
                           .Include(c => c.Id_TipoPedidoNavigation);

            return pQuery;
        }

        public static IQueryable<PedidoFVModel> QueryRemoveRegistrosSincronizador(this IQueryable<PedidoFVModel> pQuery)
        {
            // Each order returned by this query comes with its Itens collection filled.
            pQuery = pQuery.Include(c => c.Itens);
            return pQuery;
        }

        /* Objeto utilizado para carregar os itens de pedidos salvos */
        public static async Task<PedidoFVModel> GetPedidoForCadastro(this DbSet<PedidoFVModel> pPedidoList, string pId)
        {
            // AsTracking lets the context track the loaded graph, so the caller's edits can be
            // saved. Each repeated Include(c => c.Itens) starts a new path from the order, because
            // a ThenInclude chain only extends its own path.
            var iQuery = pPedidoList.AsTracking()
                                    .Include(c => c.Id_ClienteNavigation)
                                    .Include(c => c.Id_TipoPedidoNavigation)
                                    .Include(c => c.Id_CondicaoPagamentoNavigation)
                                    .Include(c => c.Id_EnderecoEntregaNavigation)
                                    .Include(c => c.Id_UsuarioNavigation)
                                    .Include(c => c.Itens)
                                    .ThenInclude(i => i.Id_ProdutoNavigation)
                                    .ThenInclude(p => p.Id_NcmNavigation)
                                    .Include(c => c.Itens)
                                    .ThenInclude(i => i.Id_ProdutoNavigation)
                                    .ThenInclude(p => p.Imagens)
                                    .Include(c => c.Itens)
                                    .ThenInclude(i => i.TabelaPreco.Id_TabelaPrecoNavigation)
                                    .Include(c => c.Itens)
                                    .ThenInclude(i => i.TabelaPreco.Id_PrecoProdutoNavigation)
                                    .Include(c => c.Itens)
                                    .ThenInclude(i => i.Variacoes)
                                    .Where(p => p.Id == pId);

            // A missing id becomes a ValmelorException with a user-facing message, so this method
            // never returns null.
            var lPedidoFV = await iQuery.FirstOrDefaultAsync() ?? throw new ValmelorException("O pedido não pôde ser carregado. Por favor, tente novamente.");
            return lPedidoFV;
        }

        public static async Task<PedidoFVModel> GetPedidoForEnvioAPI(this DbSet<PedidoFVModel> pPedidoList, string pId)
        {
            // Only the items and their variations are loaded, again tracked.
            var iQuery = pPedidoList.AsTracking()
                                    .Include(c => c.Itens)
								    .ThenInclude(i => i.Variacoes)
                                    .Where(p => p.Id == pId);

            // Unlike GetPedidoForCadastro, an unknown id yields null here, so callers must check
            // the result.
            var lPedidoFV = await iQuery.FirstOrDefaultAsync();
            return lPedidoFV;
        }

        public static IQueryable<PedidoFVModel> QuerySaldoFlex(this IQueryable<PedidoFVModel> pQuery)
        {
            pQuery = pQuery.Include(c => c.Itens);
            return pQuery;
        }

        public static IQueryable<PedidoFVModel> ApenasPendentes(this IQueryable<PedidoFVModel> pQuery)
        {
            // This filter stays deferred and is applied only when the query is enumerated.
            return pQuery.Where(p => p.PedidoPendente);
        }

        public static IQueryable<PedidoFVModel> CalculamFlex(this IQueryable<PedidoFVModel> pQuery, string pIdRepresentante)
        {
            // The null check drops orders without a type. An order whose type has NaoCalculaFlex
            // set, or whose Id_Representante differs from pIdRepresentante, is also excluded.
            return pQuery.Where(p => p.Id_TipoPedidoNavigation != null && !p.Id_TipoPedidoNavigation.NaoCalculaFlex && p.Id_Representante == pIdRepresentante);
        }
    }
}
