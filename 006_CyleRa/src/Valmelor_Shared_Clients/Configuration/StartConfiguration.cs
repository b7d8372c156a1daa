using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using JaldaTo.Valmelor_Api;
using CyleRa.Https;

namespace Valmelor_Shared_Clients.Configuration
{
    /// <summary>Registros dos clientes da API da empresa compartilhados pelos aplicativos.</summary>
    public static class StartConfiguration
    {
        /// <summary>
        /// O LibHttpApi pede ao IHttpApiHandler o endereco da API e o token do login;
        /// nos aplicativos ele vem da configuracao local (MobileHttpApiHandler).
        /// </summary>
        public static IServiceCollection ConfigureValmelorSharedClients(IServiceCollection services)
        {
            services.TryAddTransient<IHttpApiHandler, MobileHttpApiHandler>();
            return services;
        }
    }
}
