namespace JaldaTo.Utils.LibHttps.Overrides
{
    /// <summary>The client made by <see cref="LibHttp.NewClient"/>, with typed JSON calls.</summary>
    public class LibHttpClient : HttpClient
    {
        public LibHttpConfig Config { get; }

        public System.Text.Json.JsonSerializerOptions JsonOptions { get; set; } = JsonLib.DefaultHttpClientOptions;

        public LibHttpClient(HttpMessageHandler handler, LibHttpConfig config) : base(handler, true)
        {
            Config = config;
            // the time limit is applied per request inside the pipeline, where the nested handlers can see it
            Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }

        public Task<T> GetAsync<T>(string requestUri, CancellationToken cancellationToken = default)
            => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.GetAsync<T>(this, requestUri, cancellationToken);

        /// <summary>POSTs <paramref name="body"/> as JSON (an HttpContent as it is) and returns the answer as it is.</summary>
        /// <remarks>A call with a derived content (StringContent, FormUrlEncodedContent...) binds here, so content passes through.</remarks>
        public Task<HttpResponseMessage> PostAsync<TIn>(string requestUri, TIn body, CancellationToken cancellationToken = default)
            => base.PostAsync(requestUri, ToJsonContent(body), cancellationToken);

        public Task<TOut> PostAsync<TIn, TOut>(string requestUri, TIn body, CancellationToken cancellationToken = default)
            => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.PostAsync<TIn, TOut>(this, requestUri, body, cancellationToken);

        public Task<TOut> PutAsync<TIn, TOut>(string requestUri, TIn body, CancellationToken cancellationToken = default)
            => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.PutAsync<TIn, TOut>(this, requestUri, body, cancellationToken);

        /// <summary>The body as JSON content; a body that is already an HttpContent is returned as it is.</summary>
        public HttpContent ToJsonContent<TIn>(TIn body) => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.ToJsonContent(body, JsonOptions);
    }
}
