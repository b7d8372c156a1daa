/*
 * HTTP handler for the mobile API that reads the base URL and login token from ConfigService. On a
 * timeout it tries to rediscover the server address. It reads the company id, asks the customer
 * portal for the current address and, if that differs from the request's host, saves the new base
 * URL, rewrites the request URI and flags the exception with HTTP_RETRY_REQUESTED. The exception
 * is rethrown in every case, so any retry depends on whoever reads that flag.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using TaldaNo.Configuracoes;
using CyleRa.Services;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyleRa.Https
{
    public class MobileHttpApiHandler : BaseHttpApiHandler, IHttpNestedClientHandler
    {
        private ConfigService ConfigService;

        public MobileHttpApiHandler(ConfigService pConfigService)
        {
            ConfigService = pConfigService;
        }

        /// <summary>
        /// The explicit interface member forwards to the base class ordering.
        /// </summary>
        decimal IHttpNestedClientHandler.Order => base.Order;

        public override async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync, HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(sendAsync, request, httpConfig, cancellationToken);
            }
            catch (ValmelorException ex) when (ex.Data.LibGetValueOrDefault("HTTP_IS_TIMEOUT", false))
            {
                Uri uri = request.RequestUri;

                string empresacliente = await ConfigService.Get<string>(Config.GERAL_ID_EMPRESA, false);

                if (!empresacliente.IsEmpty())
                {
                    string novaurl = await ObterEnderecoAPI(empresacliente) ?? "";

                    if (!novaurl.IsEmpty() && !novaurl.Equals(uri.Authority, StringComparison.OrdinalIgnoreCase))
                    {
                        string baseUrl = uri.Scheme + "://" + novaurl;

                        await ConfigService.Set(Config.GERAL_URL_API, baseUrl);
                        request.RequestUri = new Uri(baseUrl + uri.PathAndQuery);

                        // Exception.Data.Add throws if the key is already present.
                        ex.Data.Add("HTTP_RETRY_REQUESTED", true);
                    }
                }

                throw;
            }
        }

        public async Task<string> ObterEnderecoAPI(string idEmpresa, CancellationTokenSource pCancellationToken = null)
        {
            CancellationTokenSource cancellationToken = pCancellationToken ?? new CancellationTokenSource();

            HttpClient httpClient = await JaldaTo.Valmelor.LibHttpPortalCliente.NewClient();

            // Only the digits of the company id are sent to the portal.
            HttpResponseMessage response = await httpClient.GetAsync("fv/consultar_ip.php?identificador=" + idEmpresa.ApenasNumeros(), cancellationToken.Token);

            string responsestring = await response.ReadStringResponse();

            // The raw response body is used as the new address.
            return responsestring;
        }

        public override async Task<string> GetUrlApi()
        {
            return await ConfigService.Get<string>(Config.GERAL_URL_API, false);
        }

        public override async Task<string> GetCurrentToken()
        {
            return (await ConfigService.Get<Valmelor_Authentication_Interfaces.LoginApiModel>(Config.AUTHENTICACAO_LOGIN, false))?.Token ?? "";
        }

        public override async Task SetNewToken(string newToken)
        {
            Valmelor_Authentication_Interfaces.LoginApiModel loginApi = await ConfigService.Get<Valmelor_Authentication_Interfaces.LoginApiModel>(Config.AUTHENTICACAO_LOGIN, false);

            // With no stored login, null is written back under the same key.
            if (loginApi != null)
                loginApi.Token = newToken;

            await ConfigService.Set(Config.AUTHENTICACAO_LOGIN, loginApi);
        }
    }
}
