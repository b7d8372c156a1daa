/*
 * Finds the representative linked to the logged-in user and narrows price-table queries to the
 * tables assigned to that representative. GetRepresentanteLogado gets the current user from
 * UsuarioService and loads the representative by the user's Id_Representante from a new DB
 * context. FiltraTabelasPrecoLiberadas builds on that lookup.
 */
using System.Linq;
using System;
using CyleRa.DataBase;
using TaldaNo.Pessoas;
using System.Net.Http;
using System.Net.Http.Headers;
using CyleRa.Services;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.IO.Compression;
using JaldaTo;
using TaldaNo.Produtos;
using NordaNor;

namespace CyleRa.Entidades
{
    public class RepresentanteService : PessoaService<RepresentanteModel>
    {
        private readonly UsuarioService UsuarioService;
        private readonly ConfigService ConfigService;

        public RepresentanteService(IServiceProvider pServiceProvider, UsuarioService pUsuarioService, ConfigService pConfigService) : base(pServiceProvider)
        {

            UsuarioService = pUsuarioService;
            ConfigService = pConfigService;
        }

        public async Task<RepresentanteModel> GetRepresentanteLogado()
        {
            UsuarioModel usuarioLogado = await UsuarioService.GetUsuarioLogado();

            return await DBContextFactory.NewDBContext().Representante.GetAsync(usuarioLogado.Id_Representante);
        }

        public async Task<IQueryable<TabelaPrecoModel>> FiltraTabelasPrecoLiberadas(IQueryable<TabelaPrecoModel> pQueryTabelasPreco)
        {
            RepresentanteModel representanteLogado = await GetRepresentanteLogado();

            // If there is no representative, or its id is empty, the caller's query is returned
            // unchanged.
            if (representanteLogado is not null && !representanteLogado.Id.IsEmpty())
            {
                DBContext dBContext = DBContextFactory.NewDBContext();

                // Joins price tables to the representative link rows and loads the distinct ids of
                // the logged-in representative's tables into a list. The caller's query then
                // filters against that in-memory list.
                var tabelasPrecoRepresentante = dBContext.TabelaPreco.Join(dBContext.TabelaPrecoRepresentante, tabelasPreco => tabelasPreco.Id, tabelasRepresentante => tabelasRepresentante.Id_TabelaPreco, (tabelasPreco, tabelasRepresentante) => new { tabelasPreco, tabelasRepresentante })
                                               .Where(h => h.tabelasRepresentante.Id_Representante == representanteLogado.Id).Select(h => h.tabelasPreco.Id).Distinct().ToList();

                // If the representative has no linked tables, no filter is added, so every table
                // stays visible rather than none.
                if (tabelasPrecoRepresentante.Count > 0)
                {
                    pQueryTabelasPreco = pQueryTabelasPreco.Where(t => tabelasPrecoRepresentante.Contains(t.Id));
                }
            }

            return pQueryTabelasPreco;
        }
    }
}
