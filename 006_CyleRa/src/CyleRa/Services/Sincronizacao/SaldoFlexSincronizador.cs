/*
 * Syncs flex balance records from "mobile/indicadores/saldo-flex". By default it filters them to
 * the logged-in representative.
 */
using TaldaNo.Pedidos;
using CyleRa.Configuration;
using CyleRa.Entidades;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class SaldoFlexSincronizador : SincronizadorIntegradorBase<SaldoFlexModel>
    {
        public override string FriendlyName { get; set; } = "Saldo Flex";
        public bool ApenasRepresentanteLogado { get; set; } = true;

        private readonly RepresentanteService RepresentanteService;
        private readonly SaldoFlexService SaldoFlexService;

        public SaldoFlexSincronizador(IServiceProvider pServiceProvider, RepresentanteService pRepresentanteService, SaldoFlexService pSaldoFlexService) : base(pServiceProvider, "mobile/indicadores/saldo-flex")
        {
            RepresentanteService = pRepresentanteService;
            SaldoFlexService = pSaldoFlexService;
        }


        protected override async Task<NameValueCollection> BuildQueryParameters(DateTime? pLastDtAtualiz)
        {
            NameValueCollection result = await base.BuildQueryParameters(pLastDtAtualiz);

            if (ApenasRepresentanteLogado)
            {
                var representanteLogado = await RepresentanteService.GetRepresentanteLogado();
                // Filters on the representative key of each balance record. The value is null when
                // no representative is logged in.
                result["filter.Id_Representante"] = representanteLogado?.Id;
            }


            return result;
        }

        public async override Task SincronizarBuscas()
        {
            await base.SincronizarBuscas();

            // Runs only after the base fetch completes, so the current representative's flex is
            // reloaded from the newly synced records.
            await SaldoFlexService.CarregaFlexRepresentanteAtual();
        }

    }
}
