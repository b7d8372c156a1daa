/*
 * Runs LibHttp and LibHttpApi clients against in-process LocalServer endpoints. It checks typed
 * calls, the chain of nested handlers, status checks, timeouts and retries, token refresh and
 * error mapping, plus multipart and URL helpers. Nested handlers reach a client either through the
 * list given to NewClient or through the global LibHttp.NestedHandlers list. The class sits in the
 * http collection with ExternalServicesTests, so its own edits of that list never run beside that
 * class's redirect handler.
 */
using System.Net;
using JaldaTo.Exceptions;
using JaldaTo.Utils.LibHttps.Models;
using JaldaTo.Utils.LibHttps.Overrides;
using JaldaTo.Valmelor_Api;

namespace JaldaTo.Tests;

[Collection("http")]
public class HttpTests
{
    /// <summary>
    /// Target of the typed calls; the extra Passou field the item endpoint returns has no property
    /// here.
    /// </summary>
    public class Item { public string Id { get; set; } = ""; public decimal Valor { get; set; } }

    /// <summary>
    /// Logs when it enters and leaves the chain and tags the request with its Order, so tests can
    /// see the order the handlers ran in.
    /// </summary>
    private class Recorder : IHttpNestedClientHandler
    {
        public decimal Order { get; init; }
        public List<string> Log { get; init; } = new();
        public async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> next,
            HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
        {
            lock (Log) Log.Add("in" + Order);
            // Headers.Add appends, so two handlers leave one header with both values, which the
            // item endpoint echoes back as 1, 2.
            request.Headers.Add("X-Passou", Order.ToString());
            var r = await next(request, config, ct);
            lock (Log) Log.Add("out" + Order);
            return r;
        }
    }

    /// <summary>On a timeout, points the request at another path and asks for a retry (what 006's MobileHttpApiHandler does).</summary>
    private class Redirector : IHttpNestedClientHandler
    {
        public decimal Order => 0;
        public async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> next,
            HttpRequestMessage request, LibHttpConfig config, CancellationToken ct)
        {
            // Only timeouts are caught. The URI is changed in place, and the same exception is
            // rethrown marked HTTP_RETRY_REQUESTED, and the test expects the client then to send
            // the changed request.
            try { return await next(request, config, ct); }
            catch (ValmelorException ex) when (ex.Data.LibGetValueOrDefault("HTTP_IS_TIMEOUT", false))
            {
                request.RequestUri = new Uri(request.RequestUri!.ToString().Replace("lento", "item"));
                ex.Data.Add("HTTP_RETRY_REQUESTED", true);
                throw;
            }
        }
    }

    /// <summary>
    /// Each path gives one fixed case: an item echoing X-Passou, a body echo, the handshake, a 404
    /// with text, a three-second delay, and a 302 to the item.
    /// </summary>
    private static LocalServer Api() => new(async ctx =>
    {
        var path = ctx.Request.Url!.AbsolutePath;
        switch (path)
        {
            case "/api/item": await LocalServer.Write(ctx, "{\"Id\":\"1\",\"Valor\":2.5,\"Passou\":\"" + ctx.Request.Headers["X-Passou"] + "\"}"); break;
            case "/api/echo": await LocalServer.Write(ctx, await LocalServer.ReadBody(ctx)); break;
            case "/api/home/handshake": await LocalServer.Write(ctx, "ok", type: "text/plain"); break;
            case "/api/erro": await LocalServer.Write(ctx, "não achou", 404, "text/plain"); break;
            // Three seconds is well past the 300 ms client timeouts and the 100 ms cancellation
            // used below.
            case "/api/lento": await Task.Delay(3000); await LocalServer.Write(ctx, "{}"); break;
            case "/api/mudou": ctx.Response.RedirectLocation = "/api/item"; ctx.Response.StatusCode = 302; break;
            default: ctx.Response.StatusCode = 404; break;
        }
    });

    [Fact]
    public async Task LibHttp_typed_calls_nested_handlers_and_status_checks()
    {
        using var server = Api();
        var log = new List<string>();
        // Order 2 is listed first, yet the log shows Order 1 entered first, so the chain follows
        // Order, not list position.
        using var client = LibHttp.NewClient(server.Url + "api", handlers: new List<IHttpNestedClientHandler>
        {
            new Recorder { Order = 2, Log = log }, new Recorder { Order = 1, Log = log },
        });

        var item = await client.GetAsync<Item>("item");
        Assert.Equal(("1", 2.5m), (item.Id, item.Valor));
        Assert.Equal(new[] { "in1", "in2", "out2", "out1" }, log);
        Assert.Contains("\"Passou\":\"1, 2\"", await client.GetAsync<string>("item")); // both handlers touched the request, outermost first

        var echoed = await client.PostAsync<Item, Item>("echo", new Item { Id = "p", Valor = 1.25m });
        Assert.Equal(("p", 1.25m), (echoed.Id, echoed.Valor));
        // A query with one filter goes out by PUT and is echoed back, so its Filters list must
        // survive the round trip.
        var query = new QueryModel().AddFilters(new FilterModel { Campo = "Nome", Valor = "Ana" });
        Assert.Equal("Nome", (await client.PutAsync<QueryModel, QueryModel>("echo", query)).Filters[0].Campo);
        // The untyped call returns the raw response as a LibHttpResponseMessage, whose
        // LogRequestResponse holds method and bodies of both sides.
        using (var raw = await client.PostAsync("echo", new Item { Id = "r" }))
        {
            var lib = Assert.IsType<LibHttpResponseMessage>(raw);
            Assert.Contains("\"Id\":\"r\"", await raw.Content.ReadAsStringAsync());
            Assert.Equal("POST", lib.LogRequestResponse.Request!.Method);
            Assert.Contains("\"Id\":\"r\"", lib.LogRequestResponse.Request.Body);
            Assert.Contains("\"Id\":\"r\"", lib.LogRequestResponse.Response!.Body);
        }

        // A 404 makes the call throw HttpException with the body in its message and the request
        // and response log under HTTP_LOG_REQUEST.
        var notFound = await Assert.ThrowsAsync<HttpException>(() => client.GetAsync("erro"));
        Assert.Equal(404, notFound.StatusCode);
        Assert.Contains("não achou", notFound.Message);
        var logged = Assert.IsType<LogRequestResponse>(notFound.Data["HTTP_LOG_REQUEST"]);
        Assert.Equal(404, logged.Response!.StatusCode);
        Assert.Equal("não achou", logged.Response.Body);

        // NoValidateStatusCode turns the status check off, so the 404 comes back as a plain
        // response.
        using var lenient = LibHttp.NewClient(server.Url + "api", new LibHttpConfig { NoValidateStatusCode = true });
        Assert.Equal(HttpStatusCode.NotFound, (await lenient.GetAsync("erro")).StatusCode);
        // With redirects off, the 302 itself is returned because it is listed in
        // InvalidStatusCodeIgnored. The lenient client leaves redirects on and lands on the item.
        using var noRedirect = LibHttp.NewClient(server.Url + "api", new LibHttpConfig { AllowAutoRedirect = false, InvalidStatusCodeIgnored = { 302 } });
        Assert.Equal(HttpStatusCode.Found, (await noRedirect.GetAsync("mudou")).StatusCode);
        Assert.Equal("1", (await lenient.GetAsync<Item>("mudou")).Id);
    }

    [Fact]
    public async Task LibHttp_marks_timeouts_retries_on_request_and_reports_connection_errors()
    {
        using var server = Api();
        // 300 ms against the three-second endpoint forces a timeout. It surfaces as a warning
        // ValmelorException flagged HTTP_IS_TIMEOUT.
        using var slow = LibHttp.NewClient(server.Url + "api", new LibHttpConfig { RequestTimeOut = TimeSpan.FromMilliseconds(300) });
        var timeout = await Assert.ThrowsAsync<ValmelorException>(() => slow.GetAsync("lento"));
        Assert.True(timeout.Data.LibGetValueOrDefault("HTTP_IS_TIMEOUT", false));
        Assert.True(timeout.Aviso);

        // The Redirector turns the timed-out request into one for the item, so the call returns
        // item 1 and the server saw the changed request.
        using var retrying = LibHttp.NewClient(server.Url + "api", new LibHttpConfig { RequestTimeOut = TimeSpan.FromMilliseconds(300) },
            new List<IHttpNestedClientHandler> { new Redirector() });
        Assert.Equal("1", (await retrying.GetAsync<Item>("lento")).Id);
        Assert.Contains("GET /api/item", server.Requests);

        // A caller's own token that cancels after 100 ms ends in OperationCanceledException,
        // unlike the client timeout above.
        using var cts = new CancellationTokenSource(100);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => LibHttp.NewClient(server.Url + "api").GetAsync("lento", cts.Token));

        // Starting and disposing a server leaves a URL nothing listens on, and the refused
        // connection ends in a ValmelorException.
        var closedPort = new LocalServer(_ => Task.CompletedTask);
        var deadUrl = closedPort.Url;
        closedPort.Dispose();
        var refused = await Assert.ThrowsAsync<ValmelorException>(() => LibHttp.NewClient(deadUrl).GetAsync("x"));

        var global = new List<string>();
        Func<IHttpNestedClientHandler> factory = () => new Recorder { Order = 5, Log = global };
        // A global factory also reaches a client built with no handler list. It is removed in
        // finally so later clients are not affected.
        LibHttp.NestedHandlers.Add(factory);
        try
        {
            await LibHttp.NewClient(server.Url + "api").GetAsync("item");
            Assert.Equal(new[] { "in5", "out5" }, global);
        }
        finally
        {
            LibHttp.NestedHandlers.Remove(factory);
        }
    }

    /// <summary>
    /// Gives the base handler the API URL and the current token, and keeps whatever new token it is
    /// handed.
    /// </summary>
    private class TokenHandler : BaseHttpApiHandler, IHttpNestedClientHandler
    {
        public string Url = "";
        public string Token = "t1";
        public override Task<string> GetUrlApi() => Task.FromResult(Url);
        public override Task<string> GetCurrentToken() => Task.FromResult(Token);
        public override Task SetNewToken(string newToken) { Token = newToken; return Task.CompletedTask; }
    }

    [Fact]
    public async Task Api_handler_sends_and_refreshes_the_token_and_turns_errors_into_HttpException()
    {
        var seen = new List<string?>();
        using var server = new LocalServer(async ctx =>
        {
            lock (seen) seen.Add(ctx.Request.Headers["Authorization"]);
            switch (ctx.Request.Url!.AbsolutePath)
            {
                case "/api/home/handshake": await LocalServer.Write(ctx, "ok", type: "text/plain"); break;
                case "/api/dados":
                    // The new token comes back in the Authorization response header; the next call
                    // is expected to send it as Bearer t2.
                    ctx.Response.Headers["Authorization"] = "t2";
                    await LocalServer.Write(ctx, "{\"Id\":\"d\"}");
                    break;
                // A JSON error body fills the HttpException's Message, StatusCode and Aviso. The
                // HTML body of the default case only yields status 500 and a message containing
                // the page text.
                case "/api/negado": await LocalServer.Write(ctx, "{\"Message\":\"Sem permissão\",\"Aviso\":true,\"StatusCode\":403}", 403); break;
                default: await LocalServer.Write(ctx, "<html>erro interno</html>", 500, "text/html"); break;
            }
        });
        var handler = new TokenHandler { Url = server.Url + "api" };
        using var client = await LibHttpApi.NewClient(handler);

        Assert.Equal("d", (await client.GetAsync<Item>("dados")).Id);
        Assert.Equal("t2", handler.Token);
        await client.GetAsync("dados");
        // The server records every request, and only these two appear, so building the client sent
        // nothing to it.
        Assert.Equal(new[] { "Bearer t1", "Bearer t2" }, seen);

        var negado = await Assert.ThrowsAsync<HttpException>(() => client.GetAsync("negado"));
        Assert.Equal(("Sem permissão", 403, true), (negado.Message, negado.StatusCode, negado.Aviso));
        var quebrado = await Assert.ThrowsAsync<HttpException>(() => client.GetAsync("quebrado"));
        Assert.Equal(500, quebrado.StatusCode);
        Assert.Contains("erro interno", quebrado.Message);

        // Passes for the right base address. It throws for an empty one, a wrong path or an
        // already-cancelled token, and a handler with a null URL makes NewClient throw.
        await LibHttpApi.ValidaEnderecoAPI(server.Url + "api");
        await Assert.ThrowsAsync<ValmelorException>(() => LibHttpApi.ValidaEnderecoAPI(""));
        await Assert.ThrowsAnyAsync<ValmelorException>(() => LibHttpApi.ValidaEnderecoAPI(server.Url + "outro"));
        await Assert.ThrowsAsync<ValmelorException>(() => new JaldaTo.Utils.HttpClients.HttpClientFactory().ValidaEnderecoAPI(server.Url + "api/", new CancellationToken(true)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => LibHttpApi.NewClient(new TokenHandler { Url = null! }));
    }

    [Fact]
    public async Task Multipart_and_url_helpers()
    {
        var content = new MultipartFormDataContent
        {
            { new StringContent("{\"a\":1}", null, "application/json"), "pExcecao" },
            { new StringContent("chave"), "pChaveValidacao" },
            { new ByteArrayContent(new byte[] { 1, 2 }), "pImagem", "img.jpg" },
        };
        // ToDictionary maps each text part's field name to its body. ReadStringParts gives a
        // readable dump with a Body line for text parts and the name of the file part.
        var dic = await content.ToDictionary();
        Assert.Equal("chave", dic["pChaveValidacao"]);
        Assert.Equal("{\"a\":1}", dic["pExcecao"]);
        var parts = await content.ReadStringParts();
        Assert.Contains("Body: chave", parts);
        Assert.Contains("name=pImagem", parts);

        // SetParam escapes its value, so the colon, slashes and space turn into %3A, %2F and %20
        // in the query.
        var builder = HttpUtil.SetPath(new UriBuilder("http://127.0.0.1:5000/api/"), "web/direct/indicadores");
        builder = HttpUtil.SetParam(builder, "http://127.0.0.1:5000/api", "url-api");
        builder = HttpUtil.SetParam(builder, "tok en", "auth");
        Assert.Equal("http://127.0.0.1:5000/api/web/direct/indicadores?url-api=http%3A%2F%2F127.0.0.1%3A5000%2Fapi&auth=tok%20en", builder.Uri.AbsoluteUri);

        // An empty result is accepted as well as a parsable address; each MAC must be upper-case
        // hex without separators.
        var ip = await HttpUtil.GetMyIpAddress();
        Assert.True(ip == "" || IPAddress.TryParse(ip, out _));
        Assert.All(HttpUtil.BuscarMacAddress(), mac => Assert.Matches("^[0-9A-F]+$", mac));
    }
}
