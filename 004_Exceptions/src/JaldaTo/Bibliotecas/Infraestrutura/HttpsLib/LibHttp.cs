// Gap filled: the JaldaTo HTTP client (LibHttp, LibHttpConfig, nested handlers, LibHttpClient with typed JSON calls,
// LibHttpResponseMessage with its request/response log, LibStreamHttpClient) that the first commit calls but lacks.
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using JaldaTo.Exceptions;
using JaldaTo.Utils.LibHttps.Models;
using JaldaTo.Utils.LibHttps.Overrides;
using JaldaTo.Utils.LibHttps.Extensions;

namespace JaldaTo
{
    /// <summary>Settings of one client made by <see cref="LibHttp.NewClient"/>.</summary>
    public class LibHttpConfig
    {
        public static TimeSpan DEFAULT_REQUEST_TIMEOUT { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>When true a non-2xx answer is returned as it is instead of thrown as <see cref="HttpException"/>.</summary>
        public bool NoValidateStatusCode { get; set; }
        public bool UseCookies { get; set; }
        public bool AllowAutoRedirect { get; set; } = true;
        /// <summary>Sends "Cache-Control: no-cache".</summary>
        public bool NoCacheHandler { get; set; }
        /// <summary>Status codes that are not errors for this client (e.g. 302 with redirects off).</summary>
        public ICollection<int> InvalidStatusCodeIgnored { get; set; } = new List<int>();
        /// <summary>Time allowed for one request; negative or zero = no limit.</summary>
        public TimeSpan RequestTimeOut { get; set; } = DEFAULT_REQUEST_TIMEOUT;
        /// <summary>How many times a request marked <c>HTTP_RETRY_REQUESTED</c> is sent again.</summary>
        public int MaxRetries { get; set; } = 2;
    }

    /// <summary>A step around every request of a <see cref="LibHttpClient"/>; lower <see cref="Order"/> runs outermost.</summary>
    public interface IHttpNestedClientHandler
    {
        decimal Order { get; }

        Task<HttpResponseMessage> SendAsync(
            Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync,
            HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken);
    }

    public static class LibHttp
    {
        /// <summary>Keys put in an exception's Data by the client.</summary>
        public const string HTTP_IS_TIMEOUT = "HTTP_IS_TIMEOUT";
        public const string HTTP_RETRY_REQUESTED = "HTTP_RETRY_REQUESTED";
        public const string HTTP_IS_CONNECTION_ERROR = "HTTP_IS_CONNECTION_ERROR";

        /// <summary>Handlers added to every client made from now on (one new handler per client).</summary>
        public static List<Func<IHttpNestedClientHandler>> NestedHandlers { get; set; } = new();

        /// <summary>
        /// Creates a client whose base address is <paramref name="requestUri"/>; each request goes through the
        /// <paramref name="handlers"/> and the global <see cref="NestedHandlers"/>, in <see cref="IHttpNestedClientHandler.Order"/>.
        /// </summary>
        public static LibHttpClient NewClient(string requestUri, LibHttpConfig? config = null, List<IHttpNestedClientHandler>? handlers = null)
        {
            config ??= new LibHttpConfig();
            var all = new List<IHttpNestedClientHandler>();
            if (handlers != null)
                all.AddRange(handlers.Where(h => h != null));
            List<Func<IHttpNestedClientHandler>> globals;
            lock (NestedHandlers)
                globals = NestedHandlers.ToList();
            foreach (var factory in globals)
            {
                var h = factory();
                if (h != null && !all.Any(a => a.GetType() == h.GetType()))
                    all.Add(h);
            }

            var inner = new HttpClientHandler
            {
                UseCookies = config.UseCookies,
                AllowAutoRedirect = config.AllowAutoRedirect,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };
            var pipeline = new LibHttpPipelineHandler(inner, config, all.OrderBy(h => h.Order).ToList());
            var client = new LibHttpClient(pipeline, config);
            if (!requestUri.IsEmpty())
            {
                var baseUri = requestUri.EndsWith("/") ? requestUri : requestUri + "/";
                client.BaseAddress = new Uri(baseUri);
            }
            return client;
        }

        /// <summary>The handler chain behind a <see cref="LibHttpClient"/>: retry, nested handlers, timeout, status check.</summary>
        internal sealed class LibHttpPipelineHandler : DelegatingHandler
        {
            private readonly LibHttpConfig Config;
            private readonly List<IHttpNestedClientHandler> Handlers;

            public LibHttpPipelineHandler(HttpMessageHandler inner, LibHttpConfig config, List<IHttpNestedClientHandler> handlers) : base(inner)
            {
                Config = config;
                Handlers = handlers;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Config.NoCacheHandler)
                    request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };

                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        var response = await RunChain(0, request, Config, cancellationToken);
                        await ValidateStatus(response);
                        return response;
                    }
                    catch (Exception ex) when (attempt < Config.MaxRetries && IsRetryRequested(ex))
                    {
                        // a handler changed the request (e.g. a new server address) and asked to send it again
                    }
                }
            }

            private static bool IsRetryRequested(Exception ex) =>
                ex.Data.Contains(HTTP_RETRY_REQUESTED) && ex.Data[HTTP_RETRY_REQUESTED] is true;

            private Task<HttpResponseMessage> RunChain(int index, HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
            {
                if (index >= Handlers.Count)
                    return SendCore(request, config, ct);
                return Handlers[index].SendAsync((r, c, t) => RunChain(index + 1, r, c, t), request, config, ct);
            }

            private async Task<HttpResponseMessage> SendCore(HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
            {
                var timeout = config.RequestTimeOut;
                using var timeoutCts = new CancellationTokenSource();
                if (timeout > TimeSpan.Zero)
                    timeoutCts.CancelAfter(timeout);
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

                var logRequest = await request.GetLogRequest();
                HttpResponseMessage response;
                try
                {
                    response = await base.SendAsync(request, linked.Token);
                }
                catch (OperationCanceledException ex) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested)
                {
                    throw new ValmelorException($"Tempo limite esgotado ao acessar o servidor!\n{request.Method} {request.RequestUri}")
                    {
                        OriginalException = ex,
                        Data = { { HTTP_IS_TIMEOUT, true }, { "HTTP_LOG_REQUEST", new LogRequestResponse { Request = logRequest } } }
                    };
                }
                catch (HttpRequestException ex) when (!ct.IsCancellationRequested)
                {
                    throw new ValmelorException($"Não foi possível conectar ao servidor!\n{request.Method} {request.RequestUri}\n{ex.Message}")
                    {
                        OriginalException = ex,
                        Data = { { HTTP_IS_CONNECTION_ERROR, true }, { "HTTP_LOG_REQUEST", new LogRequestResponse { Request = logRequest } } }
                    };
                }

                var libResponse = new LibHttpResponseMessage(response.StatusCode)
                {
                    RequestMessage = response.RequestMessage ?? request,
                    ReasonPhrase = response.ReasonPhrase,
                    Version = response.Version,
                };
                foreach (var h in response.Headers)
                    libResponse.Headers.TryAddWithoutValidation(h.Key, h.Value);
                libResponse.LogRequestResponse.Request = logRequest;
                libResponse.LogRequestResponse.Response = response.GetLogResponseHeader();
                libResponse.Content = await response.Content.CreateProxyContent(libResponse);
                return libResponse;
            }

            private async Task ValidateStatus(HttpResponseMessage response)
            {
                if (Config.NoValidateStatusCode || response.IsSuccessStatusCode)
                    return;
                if (Config.InvalidStatusCodeIgnored.Contains((int)response.StatusCode))
                    return;
                var ex = await HttpException.CreateInstance(response);
                await response.AddLogRequestInException(ex);
                throw ex;
            }
        }
    }
}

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

        /// <summary>PUTs <paramref name="body"/> as JSON (an HttpContent as it is) and returns the answer as it is.</summary>
        public Task<HttpResponseMessage> PutAsync<TIn>(string requestUri, TIn body, CancellationToken cancellationToken = default)
            => base.PutAsync(requestUri, ToJsonContent(body), cancellationToken);

        public Task<TOut> PutAsync<TIn, TOut>(string requestUri, TIn body, CancellationToken cancellationToken = default)
            => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.PutAsync<TIn, TOut>(this, requestUri, body, cancellationToken);

        public Task<TOut> DeleteAsync<TOut>(string requestUri, CancellationToken cancellationToken = default)
            => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.DeleteAsync<TOut>(this, requestUri, cancellationToken);

        /// <summary>The body as JSON content; a body that is already an HttpContent is returned as it is.</summary>
        public HttpContent ToJsonContent<TIn>(TIn body) => JaldaTo.Utils.HttpClients.HttpClientJsonExtension.ToJsonContent(body, JsonOptions);
    }

    /// <summary>An answer of a <see cref="LibHttpClient"/>, carrying the log of its request and response.</summary>
    public class LibHttpResponseMessage : HttpResponseMessage
    {
        public LogRequestResponse LogRequestResponse { get; set; } = new();

        public LibHttpResponseMessage() { }

        public LibHttpResponseMessage(HttpStatusCode statusCode) : base(statusCode) { }
    }

    /// <summary>Read-through stream over a response body that keeps the text of a string body for the log.</summary>
    public class LibStreamHttpClient : Stream
    {
        private const int MaxLogBytes = 1024 * 1024;
        private readonly Stream Inner;
        private readonly LibHttpResponseMessage? Response;
        private readonly MemoryStream Copy = new();
        private bool Finished;

        public LibStreamHttpClient(Stream inner, LibHttpResponseMessage? response)
        {
            Inner = inner;
            Response = response;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => Inner.Length;
        public override long Position { get => Inner.Position; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = Inner.Read(buffer, offset, count);
            Track(buffer.AsSpan(offset, n));
            return n;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            int n = await Inner.ReadAsync(buffer, cancellationToken);
            Track(buffer.Span.Slice(0, n));
            return n;
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        private void Track(ReadOnlySpan<byte> data)
        {
            if (Finished) return;
            if (data.Length == 0)
            {
                Finished = true;
                var log = Response?.LogRequestResponse.Response;
                if (log != null && Response!.Content?.Headers.IsStringContentType() != false)
                    log.Body = Encoding.UTF8.GetString(Copy.GetBuffer(), 0, (int)Copy.Length);
                return;
            }
            if (Copy.Length + data.Length <= MaxLogBytes)
                Copy.Write(data);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
                Copy.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace JaldaTo.Utils.LibHttps.Models
{
    public class LogRequest
    {
        public string Method { get; set; } = "";
        public string Url { get; set; } = "";
        public Dictionary<string, string> Headers { get; set; } = new();
        public string? Body { get; set; }
    }

    public class LogResponse
    {
        public int StatusCode { get; set; }
        public Dictionary<string, string> Headers { get; set; } = new();
        public string? Body { get; set; }
    }

    public class LogRequestResponse
    {
        public LogRequest? Request { get; set; }
        public LogResponse? Response { get; set; }
    }
}

namespace JaldaTo.Utils.LibHttps.Extensions
{
    public static class HttpHeadersExtension
    {
        private static readonly string[] TextTypes = { "json", "xml", "html", "javascript", "x-www-form-urlencoded", "csv" };

        /// <summary>true for a text body, false for another declared type, null when no Content-Type.</summary>
        public static bool? IsStringContentType(this HttpHeaders headers)
        {
            var type = headers.GetContentType();
            if (type == null)
                return null;
            type = type.ToLowerInvariant();
            return type.StartsWith("text/") || TextTypes.Any(t => type.Contains(t));
        }

        public static long? GetContentLenght(this HttpHeaders headers)
        {
            if (headers is HttpContentHeaders ch && ch.ContentLength.HasValue)
                return ch.ContentLength;
            if (headers.TryGetValues("Content-Length", out var values) && long.TryParse(values.FirstOrDefault(), out var l))
                return l;
            return null;
        }

        public static string? GetContentType(this HttpHeaders headers)
        {
            if (headers is HttpContentHeaders ch && ch.ContentType != null)
                return ch.ContentType.MediaType;
            if (headers.TryGetValues("Content-Type", out var values))
                return values.FirstOrDefault()?.Split(';')[0].Trim();
            return null;
        }

        public static Dictionary<string, IEnumerable<string>> GetHeadersDictionary(this HttpHeaders headers)
        {
            var d = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in headers)
                d[h.Key] = h.Value.ToList();
            return d;
        }
    }
}

namespace JaldaTo.Utils.HttpClients
{
    /// <summary>
    /// Typed JSON calls on any HttpClient (the app's callers hold LibHttpApi's client as HttpClient): the body goes as JSON,
    /// the answer is read as <c>T</c> with <see cref="JsonLib.DefaultHttpClientOptions"/> (or the LibHttpClient's options).
    /// </summary>
    public static class HttpClientJsonExtension
    {
        private static System.Text.Json.JsonSerializerOptions Options(HttpClient client) =>
            (client as LibHttpClient)?.JsonOptions ?? JsonLib.DefaultHttpClientOptions;

        public static HttpContent ToJsonContent<TIn>(TIn body, System.Text.Json.JsonSerializerOptions? options = null) =>
            body as HttpContent ?? new StringContent(JsonLib.JsonSerialize(body, options ?? JsonLib.DefaultHttpClientOptions), Encoding.UTF8, "application/json");

        public static async Task<T> GetAsync<T>(this HttpClient client, string requestUri, CancellationToken cancellationToken = default)
        {
            using var response = await client.GetAsync(requestUri, cancellationToken);
            return await ReadBody<T>(client, response);
        }

        public static Task<HttpResponseMessage> PostAsync<TIn>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
            => client.PostAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);

        public static async Task<TOut> PostAsync<TIn, TOut>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
        {
            using var response = await client.PostAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);
            return await ReadBody<TOut>(client, response);
        }

        public static Task<HttpResponseMessage> PutAsync<TIn>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
            => client.PutAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);

        public static async Task<TOut> PutAsync<TIn, TOut>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
        {
            using var response = await client.PutAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);
            return await ReadBody<TOut>(client, response);
        }

        public static async Task<TOut> DeleteAsync<TOut>(this HttpClient client, string requestUri, CancellationToken cancellationToken = default)
        {
            using var response = await client.DeleteAsync(requestUri, cancellationToken);
            return await ReadBody<TOut>(client, response);
        }

        private static async Task<T> ReadBody<T>(HttpClient client, HttpResponseMessage response)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)await response.ReadStringResponse();
            return (await response.ReadAs<T>(Options(client)))!;
        }
    }
}
