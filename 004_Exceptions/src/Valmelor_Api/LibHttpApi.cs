using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Exceptions;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Valmelor_Api
{
	/// <summary>
	/// Cliente HTTP para integração com API
	/// </summary>
	public static class LibHttpApi
	{
		/// <summary>
		/// Used only when the DI container has no IHttpApiHandler registered.
		/// </summary>
		public static IHttpApiHandler HttpApiHandler { get; set; }

		/// <summary>
		/// Cria um cliente HTPP gerenciado para um host.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException">Lançada quando não foi encontrada a configuração da API <see cref="IHttpApiHandler"/></exception>
		public static async Task<LibHttpClient> NewClient()
		{
			return await NewClient(GetApiHandler());
		}

		public static async Task<LibHttpClient> NewClient(IHttpApiHandler apiHandler)
		{
			var config = new LibHttpConfig()
			{
				RequestTimeOut = TimeSpan.FromMinutes(2)
			};

			List<IHttpNestedClientHandler> handlers = null;
			// The handler joins the request pipeline only when it is also an
			// IHttpNestedClientHandler; otherwise no handlers are passed.
			if (apiHandler is IHttpNestedClientHandler apiHandlerNested)
				handlers = new List<IHttpNestedClientHandler> { apiHandlerNested };

			string requestUri = await apiHandler.GetUrlApi();
			// Only null is refused; an empty string goes on to LibHttp.
			if (requestUri == null)
				throw new InvalidOperationException("URL da API não definida!");

			return LibHttp.NewClient
			(
				requestUri,
				config,
				handlers
			);
		}

		/// <summary>
		/// Faz um teste de conexão com um novo endereço de API antes de registrar o endereço nas configurações.
		/// </summary>
		/// <param name="newUrlBase">Novo endereço de API a ser testado</param>
		/// <param name="pCancellationToken"><see cref="CancellationToken"/></param>
		/// <remarks>
		/// A razão principal deste método é evitar a troca de uma url segura para uma insegura.
		/// </remarks>
		public static async Task ValidaEnderecoAPI(string newUrlBase, CancellationToken? pCancellationToken = null, TimeSpan? timeOut = null)
		{
			if (newUrlBase.IsEmpty())
				throw new ValmelorException("URL não pode ficar em branco!");

			// Faz um teste de conexão as API usando o pedido de 'handshake' (apenas um pedido leve)
			LibHttpClient httpClient = LibHttp.NewClient
			(
				requestUri : newUrlBase,
				config: new LibHttpConfig { NoCacheHandler = true, RequestTimeOut = timeOut ?? LibHttpConfig.DEFAULT_REQUEST_TIMEOUT },
				handlers: null
			);

			// No handlers are passed, so the test request carries no API token and does not touch
			// the stored one.
			await httpClient.GetAsync("home/handshake", pCancellationToken ?? CancellationToken.None);
		}

		private static IHttpApiHandler GetApiHandler()
		{
			// A DI registration takes precedence over HttpApiHandler. With neither,
			// InvalidOperationException is thrown.
			IHttpApiHandler apiConfig = LibDI.ServiceProvider?.GetService<IHttpApiHandler>();
			return apiConfig
				?? HttpApiHandler
				?? throw new InvalidOperationException("Serviço com as configurações da API não está devidamente configurado!");
		}
	}
}
