using Microsoft.EntityFrameworkCore;
using TaldaNo.Produtos;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System.Linq;

namespace CyleRa.Entidades
{
    public static class DBProdutoVariacaoExtension
    {
        /* Objeto utilizado para efetuar a listagem de produtos no modulo de Pedidos */
        public static IQueryable<ProdutoVariacaoModel> QueryListaPedido(this IQueryable<ProdutoVariacaoModel> pQuery)
        {
            // Each attribute is loaded together with its Id_AtributoNavigation, so variations
            // listed in orders carry their attribute data.
            pQuery = pQuery.Include(c => c.Atributos)
                           .ThenInclude(a => a.Id_AtributoNavigation);

            return pQuery;
        }
    }
}
