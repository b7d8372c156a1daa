using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using JaldaTo.Exceptions;

namespace JaldaTo.Valmelor_Api
{
	/// <summary>
	/// Base para manipulação de requisições HTTP para API.
	/// </summary>
	/// <remarks>
	/// Implementa os serviços para autenticação, armazenando o token recebido.
	/// </remarks>
	public abstract class BaseHttpApiHandler : IHttpApiHandler
	{
		public decimal Order => 0;

		/// <summary>
		/// Retorna a URL da API.
		/// </summary>
		public abstract Task<string> GetUrlApi();

		/// <summary>
		/// Retorna Token em utilizo
		/// </summary>
		public abstract Task<string> GetCurrentToken();

		/// <summary>
		/// Armazena novo Token se necessário.
		/// </summary>
		/// <param name="newToken">Tokem utilizado.</param>
		/// <returns></returns>
		/// <remarks>Só deve atualizar o Token caso tenha sido recebido um novo.</remarks>
		public abstract Task SetNewToken(string newToken);

		/// <summary>
		/// Método para envio dos pedidos HTTP.
		/// </summary>
		/// <param name="sendAsync">Método para enviar o pedido.</param>
		/// <param name="request"><see cref="HttpRequestMessage"/></param>
		/// <param name="httpConfig">Configurações do client.</param>
		/// <param name="cancellationToken">Token de cancelamento.</param>
		/// <returns>Retorna a resposta do pedido.</returns>
		/// <exception cref="HttpException">No caso de erro no retorno da requisição</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="HttpClient"/> has be disposed.</exception>
		public virtual async Task<HttpResponseMessage> SendAsync(
			Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync,
			HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken)
		{
			// Without a cached token, the request goes out with no Authorization header.
			string token = await GetCurrentToken();
			if (token.IsNotEmpty())
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

			// Executa requisição
			HttpResponseMessage response = await sendAsync(request, httpConfig, cancellationToken);

			// Atualizar o token em cache caso foi retornado um novo token no HEADER da resposta
			if (response.Headers.TryGetValues("Authorization", out var newTokens))
			{
				// Only the first Authorization value is kept. An empty one leaves the cached token
				// as it is.
				string newToken = newTokens.FirstOrDefault();
				if (newToken.IsNotEmpty())
					await SetNewToken(newToken);
			}

			// Necessário gerar exceção caso resposta não seja sucesso
			if (!response.IsSuccessStatusCode)
			{
				// Ler exceção retornada pelo WEB API
				// A body that is not the API's exception JSON (plain text, HTML) makes ReadAs throw a JsonException.
				HttpException httpException = null;
				try
				{
					httpException = await response.ReadAs<HttpException>();
				}
				catch (System.Text.Json.JsonException)
				{
				}
				// A body that parses but has no CustomMessage is discarded, so the exception is
				// built from the raw response instead.
				if (httpException != null && httpException.CustomMessage.IsEmpty())
					httpException = null;
				httpException ??= await HttpException.CreateInstance(response);
				// The API's exception JSON has no Request: without it a refused login (401) would be taken for an expired session.
				if (httpException.Request.IsEmpty())
					httpException.Request = request.RequestUri?.ToString() ?? "";
				// A status of 0 or 400 taken from the body gives way to the real HTTP status; any
				// other code from the body is kept.
				if (httpException.StatusCode == 0 || httpException.StatusCode == 400)
					httpException.StatusCode = (int)response.StatusCode;
				// Every failure thrown from here carries Aviso. A successful response is returned
				// undisposed to the caller.
				httpException.Aviso = true;
				throw httpException;
			}

			return response;
		}
	}
}
