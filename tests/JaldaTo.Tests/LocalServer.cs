/*
 * Runs a small HTTP server for tests. The constructor picks a free loopback port, starts an
 * HttpListener on it and launches a background loop. The loop accepts each request, records its
 * method and path in Requests, and passes the context to the supplied handler on its own task.
 * Handlers use Write and ReadBody to answer and to read the body. Dispose stops the listener,
 * which ends the loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JaldaTo.Tests;

/// <summary>A tiny HTTP server on 127.0.0.1 (free port) answering with the given function; stops when disposed.</summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener Listener = new();
    private readonly Func<HttpListenerContext, Task> Handler;
    private readonly Task Loop;
    public string Url { get; }
    public List<string> Requests { get; } = new();

    public LocalServer(Func<HttpListenerContext, Task> handler)
    {
        Handler = handler;
        // Binding to port 0 makes the OS choose a free port; its number is read and the probe
        // released so the HttpListener can register it as its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        Listener.Prefixes.Add(Url);
        Listener.Start();
        Loop = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (Listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose stops or closes the listener, and that exception
            // ends the loop quietly.
            try { ctx = await Listener.GetContextAsync(); }
            catch (Exception) { return; }
            // Tests read Requests while this loop appends to it, so additions take a lock on the
            // list; an entry looks like "GET /path?x=1".
            lock (Requests) Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url!.PathAndQuery);
            // Each request runs on its own task, so a slow handler does not hold up the next
            // accept. A handler exception sets status 500, and the finally closes the response,
            // which sends it.
            _ = Task.Run(async () =>
            {
                try { await Handler(ctx); }
                catch (Exception) { ctx.Response.StatusCode = 500; }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            });
        }
    }

    public static async Task Write(HttpListenerContext ctx, string body, int status = 200, string type = "application/json")
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        var bytes = Encoding.UTF8.GetBytes(body);
        await ctx.Response.OutputStream.WriteAsync(bytes);
    }

    public static async Task<string> ReadBody(HttpListenerContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    public void Dispose()
    {
        try { Listener.Stop(); Listener.Close(); } catch (Exception) { }
    }
}

/// <summary>Tests that touch process-wide HTTP state (LibHttp.NestedHandlers, IP.txt) run one at a time.</summary>
[CollectionDefinition("http", DisableParallelization = true)]
public class HttpCollection { }
