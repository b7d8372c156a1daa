/*
 * Syncs representatives from "mobile/representante" through PessoaSincronizador, and by default
 * fetches only the logged-in representative. Local deletions are done here with a tracked query
 * and a single save.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using TaldaNo.Pessoas;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class RepresentanteSincronizador : PessoaSincronizador<RepresentanteModel>
    {
        public override string FriendlyName { get; set; } = "Representantes";
        public bool ApenasRepresentanteLogado { get; set; } = true;

        private readonly RepresentanteService RepresentanteService;

        public RepresentanteSincronizador(IServiceProvider pServiceProvider, RepresentanteService pRepresentanteService) : base(pServiceProvider, "mobile/representante", pRepresentanteService)
        {
            RepresentanteService = pRepresentanteService;
        }


        protected override async Task<NameValueCollection> BuildQueryParameters(DateTime? pLastDtAtualiz)
        {
            NameValueCollection result = await base.BuildQueryParameters(pLastDtAtualiz);

            // When ApenasRepresentanteLogado is true, filter.id is added. If no representative is
            // logged in, the key is still added with a null value.
            if (ApenasRepresentanteLogado)
            {
                var representanteLogado = await RepresentanteService.GetRepresentanteLogado();
                result["filter.id"] = representanteLogado?.Id;
            }


            return result;
        }

        protected async override Task RemoveRegistrosLocais(IEnumerable<string> registros)
        {
            var dbContext = DBContextFactory.NewDBContext(true);

            // Loads only rows whose Id is in registros and that also pass
            // QueryRemoveRegistrosSincronizador. Ids with no matching local row are ignored.
            var registrosNoLocal = await dbContext.Representante
                .QueryRemoveRegistrosSincronizador().AsTracking()
                .Where(c => registros.Contains(c.Id))
                .ToListAsync();

            dbContext.RemoveRange(registrosNoLocal);

            // One save commits all the deletions together.
            await dbContext.SaveChangesAsync();
        }

    }
}
