/*
 * Checks connectivity before each request. When the device reports no network access it throws a
 * ValmelorException with a user message; otherwise the request goes unchanged to the next send
 * delegate.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using JaldaTo.Tasks;
using TaldaNo.Configuracoes;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyleRa.Https
{
    public class MobileHttpDefaultHandler : IHttpNestedClientHandler
    {
        public decimal Order => 0;

        public async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync, HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken)
        {
            // Only NetworkAccess.None is blocked; limited or local access still attempts the
            // request.
            if(Connectivity.NetworkAccess == NetworkAccess.None)
                throw new ValmelorException("Este dispositivo não está conectado a internet no momento!");

            return await sendAsync(request, httpConfig, cancellationToken);
        }
    }
}
