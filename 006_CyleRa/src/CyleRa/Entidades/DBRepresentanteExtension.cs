/*
 * Adds query extensions that eager-load a representative's addresses and price tables. Each one
 * filters by Id only when pID is given; otherwise all representatives are returned.
 */
using TaldaNo.Pessoas;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CyleRa.Entidades
{
    public static class DBRepresentanteExtension
    {
        public static IQueryable<RepresentanteModel> QueryDetalhe(this IQueryable<RepresentanteModel> pQuery, String pID = null)
        {
            pQuery = pQuery.Include(c => c.Enderecos).ThenInclude(e => e.Id_CidadeNavigation).Include(c => c.TabelasPreco);
            if (pID != null)
            {
                pQuery = pQuery.Where(c => c.Id == pID);
            }
            return pQuery;
        }

        public static IQueryable<RepresentanteModel> QueryRemoveRegistrosSincronizador(this IQueryable<RepresentanteModel> pQuery, String pID = null)
        {
            // This loads the same collections as QueryDetalhe, but without ThenInclude, so each
            // address's city navigation is not loaded.
            pQuery = pQuery.Include(c => c.Enderecos).Include(c => c.TabelasPreco);
            if (pID != null)
            {
                pQuery = pQuery.Where(c => c.Id == pID);
            }
            return pQuery;
        }
    }
}
