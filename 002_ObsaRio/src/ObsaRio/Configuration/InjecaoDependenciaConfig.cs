/*
 * Extension method that wires the app into an IServiceCollection. It first runs a bulk
 * registration over the executing assembly, then maps framework base types to this app's
 * subclasses.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Utils.DI;
using CyleRa.Applications;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Services;
using CyleRa.Services.Sincronizacao;
using ObsaRio.Services;
using ObsaRio.Views;
using ObsaRio.Views.Cliente;
using ObsaRio.Views.Indicadores;
using ObsaRio.Views.Pedido;
using ObsaRio.Views.Produto;
using System.Reflection;
using Xamarin.Forms;

namespace ObsaRio.Configuration
{
    public static class ConfiguracaoInjecaoDependencia
    {
        public static void ConfigurarObsaRio(this IServiceCollection services)
        {
            services.RegisterAllClass(Assembly.GetExecutingAssembly());

            // Transient, so each resolution of LoginService builds a new LoginFVService.
            services.AddTransient<LoginService, LoginFVService>();
            // The singletons here share one instance for the provider's lifetime, so
            // ApplicationFVService and LoginFVService see the same SaldoFlexService state.
            services.AddSingleton<GerenciadorSincronizacaoBase, GerenciadorSincronizacao>();
            services.AddSingleton<SaldoFlexService, SaldoFlexService>();
            services.AddSingleton<ApplicationService, ApplicationFVService>();
        }
    }
}
