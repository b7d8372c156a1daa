/*
 * Builds HTTP clients whose every request goes through one pipeline: a retry loop, then the nested
 * handlers sorted by Order, then the real send with timeout and connection-error translation, and
 * finally a status-code check. The static NestedHandlers list holds factories shared by all
 * clients; each new client takes a snapshot of it and calls each factory once, so every client
 * owns its own handler instances. The handlers talk to the retry loop only through exception Data
 * keys: HTTP_RETRY_REQUESTED makes the loop resend, and HTTP_IS_TIMEOUT marks a timeout.
 */
using System.Net;
using System.Net.Http.Headers;
using JaldaTo.Exceptions;
using JaldaTo.Utils.LibHttps.Models;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo
{
    public static class LibHttp
    {
        /// <summary>Keys put in an exception's Data by the client.</summary>
        public const string HTTP_IS_TIMEOUT = "HTTP_IS_TIMEOUT";
        public const string HTTP_RETRY_REQUESTED = "HTTP_RETRY_REQUESTED";

        /// <summary>Handlers added to every client made from now on (one new handler per client).</summary>
        public static List<Func<IHttpNestedClientHandler>> NestedHandlers { get; set; } = new();

        /// <summary>
        /// Creates a client whose base address is <paramref name="requestUri"/>; each request goes through the
        /// <paramref name="handlers"/> and the global <see cref="NestedHandlers"/>, in <see cref="IHttpNestedClientHandler.Order"/>.
        /// </summary>
        public static LibHttpClient NewClient(string requestUri, LibHttpConfig? config = null, List<IHttpNestedClientHandler>? handlers = null)
        {
            // A missing config becomes the defaults: 100 s timeout, 2 retries, redirects on,
            // cookies off.
            config ??= new LibHttpConfig();
            var all = new List<IHttpNestedClientHandler>();
            // Null entries in the per-client list are dropped, so the chain never calls into null.
            if (handlers != null)
                all.AddRange(handlers.Where(h => h != null));
            List<Func<IHttpNestedClientHandler>> globals;
            // The list is copied under a lock on itself, and the factories run outside the lock;
            // code that changes the list must lock the same object.
            lock (NestedHandlers)
                globals = NestedHandlers.ToList();
            foreach (var factory in globals)
            {
                var h = factory();
                // A global handler is skipped when a handler of exactly the same type is already
                // present, so a per-client handler replaces the global one of its type, and among
                // globals only the first of a type is kept.
                if (h != null && !all.Any(a => a.GetType() == h.GetType()))
                    all.Add(h);
            }

            // The innermost handler applies the config's cookie and redirect flags and
            // decompresses gzip and deflate bodies.
            var inner = new HttpClientHandler
            {
                UseCookies = config.UseCookies,
                AllowAutoRedirect = config.AllowAutoRedirect,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };
            // OrderBy is a stable sort, so handlers with equal Order keep their insertion order:
            // per-client handlers first, then globals in factory order.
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
                // The header is set once, before the loop, so it stays on every resend.
                if (Config.NoCacheHandler)
                    request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };

                // Only exceptions flagged for retry are caught, and only while attempt <
                // MaxRetries, so MaxRetries = 2 allows up to 3 sends. All other exceptions,
                // including the one from the last allowed attempt, reach the caller. The catch
                // also covers exceptions thrown by ValidateStatus.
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

            /// <summary>
            /// The flag must be the boolean true; any other value, even the string "true", does not
            /// count.
            /// </summary>
            private static bool IsRetryRequested(Exception ex) =>
                ex.Data.Contains(HTTP_RETRY_REQUESTED) && ex.Data[HTTP_RETRY_REQUESTED] is true;

            /// <summary>
            /// Handler i receives a continuation that runs handler i+1, and after the last handler
            /// SendCore runs. With handlers H0 and H1 the order is H0 → H1 → SendCore. A handler
            /// may pass a changed request or config down the chain, or return without calling the
            /// continuation.
            /// </summary>
            private Task<HttpResponseMessage> RunChain(int index, HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
            {
                if (index >= Handlers.Count)
                    return SendCore(request, config, ct);
                return Handlers[index].SendAsync((r, c, t) => RunChain(index + 1, r, c, t), request, config, ct);
            }

            private async Task<HttpResponseMessage> SendCore(HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
            {
                // A zero or negative timeout skips CancelAfter, so only the caller's token can
                // cancel the request.
                var timeout = config.RequestTimeOut;
                using var timeoutCts = new CancellationTokenSource();
                if (timeout > TimeSpan.Zero)
                    timeoutCts.CancelAfter(timeout);
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

                // The request log is taken before sending, so it is available for the exceptions
                // below.
                var logRequest = await request.GetLogRequest();
                HttpResponseMessage response;
                try
                {
                    response = await base.SendAsync(request, linked.Token);
                }
                catch (OperationCanceledException ex) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested)
                {
                    // This counts as a timeout only when our timer fired and the caller did not
                    // cancel. A cancellation by the caller leaves the original
                    // OperationCanceledException unchanged.
                    throw new ValmelorException($"Tempo limite esgotado ao acessar o servidor!\n{request.Method} {request.RequestUri}")
                    {
                        OriginalException = ex,
                        Data = { { HTTP_IS_TIMEOUT, true }, { "HTTP_LOG_REQUEST", new LogRequestResponse { Request = logRequest } } }
                    };
                }
                catch (HttpRequestException ex) when (!ct.IsCancellationRequested)
                {
                    // Connection failures become a message for the user that keeps the cause,
                    // unless the caller had already cancelled.
                    throw new ValmelorException($"Não foi possível conectar ao servidor!\n{request.Method} {request.RequestUri}\n{ex.Message}")
                    {
                        OriginalException = ex,
                        Data = { { "HTTP_LOG_REQUEST", new LogRequestResponse { Request = logRequest } } }
                    };
                }

                // The answer is rebuilt as a LibHttpResponseMessage that carries the request and
                // response logs; when the inner response has no RequestMessage, the original
                // request is used.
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
                // The body is wrapped by CreateProxyContent together with the new response object.
                libResponse.Content = await response.Content.CreateProxyContent(libResponse);
                return libResponse;
            }

            private async Task ValidateStatus(HttpResponseMessage response)
            {
                // Non-2xx answers pass when validation is off or when the code is listed; for
                // example, 404 in InvalidStatusCodeIgnored is returned as is. Otherwise an
                // HttpException carrying the request log is thrown.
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
