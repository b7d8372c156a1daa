/*
 * Returns the most recently updated active stock record for one product id, or null when none
 * matches. Sorting DateUpdated descending within each product makes FirstOrDefaultAsync pick the
 * latest row.
 */
using Microsoft.EntityFrameworkCore;
using TaldaNo.Produtos;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public static class DBEstoqueProdutoFVExtension
    {
        public static async Task<EstoqueProdutoModel> GetEstoqueProdutoPadraoFV(this IQueryable<EstoqueProdutoModel> pQuery, string pIdProduto = null)
        {
            pQuery = pQuery.QueryLista(false)
                            .OrderBy(x => x.Id_Produto)
                            .ThenByDescending(x => x.DateUpdated);

            var estoqueProduto = await pQuery.FirstOrDefaultAsync(e => e.Id_Produto == pIdProduto);

            return estoqueProduto;
        }
    }
}
