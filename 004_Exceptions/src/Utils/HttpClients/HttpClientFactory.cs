namespace JaldaTo.Utils.HttpClients
{
    /// <summary>The former factory of clients (kept for the obsolete callers); each call gives a new LibHttp client.</summary>
    [Obsolete("Use o LibHttp")]
    public class HttpClientFactory
    {
        public Task<HttpClient> NewHttpClient(string pBaseUrl, string pNome, bool pForceNew)
        {
            HttpClient client = LibHttp.NewClient(pBaseUrl);
            return Task.FromResult(client);
        }
    }
}
