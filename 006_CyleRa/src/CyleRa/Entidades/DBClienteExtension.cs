/*
 * Builds Entity Framework queries and loaders for client records. QueryListaClientes applies the
 * active-record filter from QueryLista, sorts by display name and optionally narrows by a text
 * search. QueryRemoveRegistrosSincronizador only adds eager loading of contacts and addresses. The
 * two Get methods fetch one client by id and then explicitly load both collections.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using TaldaNo.Pessoas;
using CyleRa.DataBase;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public static class DBClienteExtension
    {
        public static IQueryable<ClienteModel> QueryListaClientes(this IQueryable<ClienteModel> pQuery, string pBusca = null, bool pConsideraInativos = false)
        {
            // The sort key is the trade name, falling back to the legal name when the trade name
            // is null or empty. The anonymous projection keeps that key inside the query and then
            // projects back to the entity. Example: Fantasia "" and Nome "Ana" sorts under "Ana".
            pQuery = pQuery.QueryLista(pConsideraInativos)
                                   .Select(c => new
                                   {
                                       cliente = c,
                                       orderby = string.IsNullOrEmpty(c.Fantasia) ? c.Nome : c.Fantasia,
                                   })
                                   .OrderBy(c => c.orderby)
                                   .Select(c => c.cliente);

            if (pBusca != null)
            {
                // The term is trimmed and uppercased once. A blank or whitespace-only term still
                // goes into the filter as an empty string rather than being skipped.
                pBusca = pBusca.Trim().ToUpper();

                // A row matches when any of the four fields contains the term. Case is ignored
                // because both sides are uppercased.
                pQuery = pQuery.Where(c =>
                    c.Id.Trim().ToUpper().Contains(pBusca)
                    || c.Documento.Trim().ToUpper().Contains(pBusca)
                    || c.Nome.Trim().ToUpper().Contains(pBusca)
                    || c.Fantasia.Trim().ToUpper().Contains(pBusca)
                    );
            }

            return pQuery;
        }


        public static IQueryable<ClienteModel> QueryRemoveRegistrosSincronizador(this IQueryable<ClienteModel> pQuery)
        {
            pQuery = pQuery
                .Include(c => c.Contatos)
                .Include(c => c.Enderecos);

            return pQuery;
        }

        public static async Task<ClienteModel> GetClienteForCadastro(this DbSet<ClienteModel> pClienteList, DBContext pDbContext, string pId)
        {
            var cliente = await pClienteList.GetAsync(pId, true, false);

            if (cliente != null)
            {
                // The collections are loaded only when the client exists; a missing id returns
                // null without touching the context.
                await pDbContext.Entry(cliente).Collection(p => p.Contatos).LoadAsync();
                await pDbContext.Entry(cliente).Collection(p => p.Enderecos).LoadAsync();
            }

            return cliente;
        }

        public static async Task<ClienteModel> GetClienteForEnvioAPI(this DbSet<ClienteModel> pClienteList, DBContext pDbContext, string pId)
        {
            var cliente = await pClienteList.GetAsync(pId, true, false);

            if (cliente != null)
            {
                await pDbContext.Entry(cliente).Collection(p => p.Contatos).LoadAsync();
                await pDbContext.Entry(cliente).Collection(p => p.Enderecos).LoadAsync();
            }

            return cliente;
        }
    }
}
