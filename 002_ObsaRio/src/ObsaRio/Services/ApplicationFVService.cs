/*
 * Extends the application service with the sales app's startup flow. Initial data loading is
 * followed by loading the current representative's flex balance. Before the main page appears, the
 * app may run a blocking sync through a modal progress page, then asks for location permission. A
 * configured start link decides whether the order list opens or the base main page does.
 */
using Microsoft.EntityFrameworkCore;
using JaldaTo;
using TaldaNo.Configuracoes;
using TaldaNo.Pessoas;
using CyleRa;
using CyleRa.Applications;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Services.GeolocationService;
using CyleRa.Services.Sincronizacao;
using ObsaRio.Views;
using ObsaRio.Views.Indicadores;
using ObsaRio.Views.Pedido;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Services
{
    public class ApplicationFVService : ApplicationService
    {
        private readonly SaldoFlexService SaldoFlexService;
        private readonly GeolocationService GeolocationService;

        public ApplicationFVService(IServiceProvider pServiceProvicer, SaldoFlexService pSaldoFlexService, 
            GeolocationService pGeolocationService) : base(pServiceProvicer) 
        {
            SaldoFlexService = pSaldoFlexService;
            GeolocationService = pGeolocationService;
        }

        /// <summary>
        /// The base load runs first, so the flex balance is loaded after the shared initial data.
        /// </summary>
        protected override async Task CarregaDadosIniciais()
        {
            await base.CarregaDadosIniciais();
            await SaldoFlexService.CarregaFlexRepresentanteAtual();
        }

        /// <summary>
        /// Each step is awaited in order, so the main page appears only after any forced sync page
        /// has closed and the permission prompt has returned.
        /// </summary>
        public override async Task GoMainPage()
        {
            await VerificarPrimeiraSincronizacao();
            await VerificaPeriodoSincronizacao();

            await GeolocationService.SolicitarPermissaoLocalizacao();

            var LinkInicial = await ConfigService.Get<string>(Config.FV_PAGINA_INICIAL);

            // An empty start-page setting opens PedidoList with Reset; any other value falls
            // through to the base behaviour.
            if (LinkInicial.IsEmpty())
            {
                await PageFactory.GetPage<PedidoList>().Show(TipoAberturaEnum.Reset);
            }
            else
            {
                await base.GoMainPage();
            }

        }

        /// <summary>
        /// Forces a sync when the local database has no Cliente rows, which is how a first run is
        /// detected.
        /// </summary>
        private async Task VerificarPrimeiraSincronizacao()
        {
            // The context is disposed when the method ends; AnyAsync only checks whether any row
            // exists, without loading clients.
            using var dbContext = DBContextFactory.NewDBContext();
            var possuiClientes = await dbContext.Cliente.AnyAsync();

            if (!possuiClientes)
            {
                await ChamaSincronizacao();
            }
        }

        /// <summary>
        /// Forces a sync when the time since the last sync reaches the configured hour limit.
        /// </summary>
        private async Task VerificaPeriodoSincronizacao()
        {
            var dataUltimaSinconizacao = await ConfigService.Get<DateTime?>(Config.FV_DATA_ULTIMA_SINCRONIZACAO);

            // With no recorded last sync there is nothing to measure, so this check is skipped.
            if (dataUltimaSinconizacao == null)
                return;

            var dataAtual = DateTime.Now;
            TimeSpan? intervaloDatas = dataAtual - dataUltimaSinconizacao;

            var horasParaSincronizar = await ConfigService.Get<int>(Config.FV_TEMPO_PROXIMA_SINCRONIZACAO);

            // A zero or negative hour setting turns the periodic sync off.
            if (horasParaSincronizar <= 0)
                return;

            // Example: last sync at 08:00, now 20:30, limit 12 hours gives TotalHours 12.5, which
            // is at least 12, so a sync runs.
            if (intervaloDatas.Value.TotalHours >= horasParaSincronizar)
            {
                await ChamaSincronizacao();
            }

        }

        /// <summary>
        /// Opens the sync progress page modally and blocks until the user or the page closes it.
        /// </summary>
        private async Task ChamaSincronizacao()
        {

            var sincronizacaoPage = PageFactory.GetPage<SincronizacaoProgressoPage>();
            await sincronizacaoPage.Show(TipoAberturaEnum.Modal);
            await sincronizacaoPage.WaitClose();
        }
    }
}
