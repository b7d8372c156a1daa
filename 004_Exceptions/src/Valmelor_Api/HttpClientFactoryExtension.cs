using System;
using System.Threading;
using System.Threading.Tasks;
using JaldaTo.Exceptions;
using JaldaTo.Utils.HttpClients;

namespace JaldaTo.Valmelor_Api
{
	[Obsolete("Não utilize mais o HttpClientFactory, use o LibHttp")]
	public static class HttpClientFactoryExtension
	{
		/// <summary>
		/// Obtém uma <see cref="ApiHttpClientFactory">Factory</see> que tem como finalidade criar nova instância de <see cref="HttpClient"/>
		/// que contenha as configurações de requisiçãoda API.
		/// Cada <see cref="HttpClient"/> criada a cada novo pedido não mantém conexões abertas pois pode ser descartado pelo GC,
		/// mas usa um manipulador armazenado em cache (pool) que é gerenciado pelo <see cref="HttpClientFactory"/>. 
		/// Usar a factory faz com que a alocação e o descarte de manipuladores de mensagens que podem ser compartilhados
		/// entre instâncias de <see cref="HttpClient"/>sejam gerenciados de maneira ideial, evitando, por exe. a escassez de sockets.
		/// </summary>
		public static async Task<System.Net.Http.HttpClient> NewHttpClientApi(this HttpClientFactory pHttpClientFactory, bool pForceNew = false)
			=> await pHttpClientFactory.NewHttpClient("", HttpEnum.API, pForceNew);

		public static async Task ValidaEnderecoAPI(this HttpClientFactory pHttpClientFactory, string newUrlBase, CancellationToken? pCancellationToken = null, TimeSpan? timeOut = null)
		{
			if (string.IsNullOrEmpty(newUrlBase))
				throw new ValmelorException("URL não pode ficar em branco!");

			// A null token becomes CancellationToken.None, which never cancels.
			CancellationToken cancellationToken = pCancellationToken.GetValueOrDefault();
			
			System.Net.Http.HttpClient client = await pHttpClientFactory.NewHttpClient("", "", false);
			// A malformed address throws UriFormatException here, not ValmelorException.
			client.BaseAddress = new Uri(newUrlBase);
			client.Timeout = timeOut ?? new TimeSpan(0, 0, 3);

			//---- client.GetAsync não funciona com timeouts curtos (3s)
			var requestTask = client.GetAsync("home/handshake", cancellationToken);
			// The delay runs as a second timer beside the client's own timeout. If it wins, or the
			// request faulted or was cancelled, the address is rejected. An HTTP error status
			// still counts as reachable.
			await Task.WhenAny(requestTask, Task.Delay(client.Timeout, cancellationToken));
			if (!requestTask.IsCompletedSuccessfully)
				throw new ValmelorException($"Não foi possível conectar ao servidor através do endereço informado!\n{newUrlBase}");
			(await requestTask).Dispose();
		}
	}
}
