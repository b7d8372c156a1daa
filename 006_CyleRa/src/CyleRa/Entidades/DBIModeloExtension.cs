/*
 * Keeps only rows whose Ativo flag is true, unless pConsideraInativos is true, in which case every
 * row passes.
 */
using TaldaNo;
using System.Linq;

namespace CyleRa.Entidades
{
    public static class DBIModeloExtension
    {
        public static IQueryable<T> QueryLista<T>(this IQueryable<T> pQuery, bool pConsideraInativos = false) where T : IModelo
        {
            pQuery = pQuery.Where(c => pConsideraInativos || c.Ativo);

            return pQuery;
        }
    }
}
