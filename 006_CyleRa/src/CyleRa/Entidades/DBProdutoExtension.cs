/*
 * Extension methods that build Entity Framework Core product queries and lookups. The search query
 * adds images and an optional text filter on top of the QueryLista call. A by-id loader fetches
 * the product and then explicitly loads its NCM and images. A tracked barcode lookup returns the
 * first match or null.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Exceptions;
using TaldaNo.Produtos;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public static class DBProdutoExtension
    {
        /* Objeto utilizado para efetuar a listagem de produtos */
        /// <param name="pBusca">Código Interno, Descrição ou Id</param>
        public static IQueryable<ProdutoModel> QueryListaProdutos(this IQueryable<ProdutoModel> pQuery, string pBusca = null, bool pConsideraInativos = false)
        {
            /* Chama o filtro de Sincronização */
            pQuery = pQuery.QueryLista(pConsideraInativos);

            // Images are eager-loaded for every listed product.
            pQuery = pQuery.Include(p => p.Imagens);

            if (pBusca.IsNotEmpty())
            {
                // Normalized once before the filter. For example, " cafe " becomes "CAFE", which
                // matches a Descricao of "Cafe Torrado" after it is uppercased.
                pBusca = pBusca.Trim().ToUpper();
                // CodigoInterno must equal the term exactly, while the description, id and barcode
                // only need to contain it.
                pQuery = pQuery.Where(p => p.CodigoInterno == pBusca || p.Descricao.ToUpper().Contains(pBusca) || p.Id.ToUpper().Contains(pBusca) || p.CodigoBarras.ToUpper().Contains(pBusca));
            }

            return pQuery;
        }

        /* Objeto utilizado para carregar os itens de pedidos salvos, acessando os objetos secundarios */
        public static async Task<ProdutoModel> GetProdutoForPedido(this DbSet<ProdutoModel> pProdutosList, DBContext pDbContext, string pId)
        {
            ProdutoModel ldbProduto = await pProdutosList.GetAsync(pId, true, false);

            // A null product is returned unchanged, without the extra loads.
            if (ldbProduto != null)
            {
                // Each explicit load sends its own query and fills the navigation on the entity
                // that was already fetched.
                await pDbContext.Entry(ldbProduto)
                                .Reference(p => p.Id_NcmNavigation)
                                .LoadAsync();
                await pDbContext.Entry(ldbProduto)
                                .Collection(p => p.Imagens)
                                .LoadAsync();
            }

            return ldbProduto;
        }

        /* Objeto utilizado para obter o produto a partir do código de barras */
        public static async Task<ProdutoModel> QueryProdutoFromInventario(this IQueryable<ProdutoModel> pQuery, string pCodigoBarras)
        {
            pQuery = pQuery.Include(p => p.Imagens).AsTracking();

            // Both sides are trimmed, so padding spaces on the stored or the given barcode do not
            // prevent a match.
            ProdutoModel ldbProduto = await pQuery.Where(c => c.CodigoBarras.Trim() == pCodigoBarras.Trim()).FirstOrDefaultAsync();

            return ldbProduto;
        }

        public static IQueryable<ProdutoModel> QueryRemoveRegistrosSincronizador(this IQueryable<ProdutoModel> pQuery)
        {
            pQuery = pQuery.Include(c => c.Imagens);

            return pQuery;
        }
    }
}
