// Stand-in for the company's API that the ObsaRio app talks to, and for the outside services that the
// JaldaTo library calls (vendor portal, CNPJ-to-address lookup, Correios, BCB, IPEA, Confaz, IBPT,
// UltraMsg, WhatsGW, Baileys, IP echo). One ASP.NET Core program bound to 127.0.0.1 only.
//   dotnet run --project stubs/Servers -- [porta=5000] [pasta-de-dados]
using System.Net;
using Servers.Api;
using Servers.Externos;
using Servers.Infra;

namespace Servers;

public static class Servidores
{
    /// <summary>Starts the servers on 127.0.0.1:pPorta (0 = any free port) and returns the running application.
    /// pPastaDados: where posted data is kept between runs (null = memory only).</summary>
    public static async Task<WebApplication> Iniciar(int pPorta = 0, string pPastaDados = null)
    {
        var app = Construir(pPorta, pPastaDados);
        await app.StartAsync();
        return app;
    }

    /// <summary>The base address (http://127.0.0.1:port) of a started application.</summary>
    public static string Endereco(this WebApplication app) => app.Urls.First().TrimEnd('/');

    public static int Porta(this WebApplication app) => new Uri(app.Endereco()).Port;

    /// <summary>The data store of a started application (tests read captcha answers and posted records from it).</summary>
    public static Armazem Armazem(this WebApplication app) => app.Services.GetRequiredService<Armazem>();

    public static WebApplication Construir(int pPorta, string pPastaDados)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            ContentRootPath = AppContext.BaseDirectory,
            ApplicationName = typeof(Servidores).Assembly.GetName().Name,
        });
        builder.Configuration["AllowedHosts"] = "*";
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, pPorta);
            k.Limits.MaxRequestBodySize = 200 * 1024 * 1024;
        });
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null; // the C# names, as the app's JsonLib writes them
            o.SerializerOptions.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(o => o.MultipartBodyLengthLimit = 200 * 1024 * 1024);

        string sementes = Path.Combine(AppContext.BaseDirectory, "Dados");
        if (pPastaDados != null) Directory.CreateDirectory(pPastaDados);
        var armazem = new Armazem(sementes, pPastaDados == null ? null : Path.GetFullPath(pPastaDados));
        builder.Services.AddSingleton(armazem);
        builder.Services.AddSingleton(new Saida(armazem.Config));
        builder.Services.AddSingleton<Sessoes>();
        builder.Services.AddSingleton<Captchas>();

        var app = builder.Build();

        // Outside services: a request whose Host names the real service (kept by the test handler that points
        // the library at 127.0.0.1), or whose path is one only that service has, goes to the service's prefix.
        var servicos = ServicoExterno.Todos;
        app.Use((ctx, next) =>
        {
            string caminho = ctx.Request.Path.Value ?? "/";
            string host = ctx.Request.Host.Host;
            if (!servicos.Any(s => caminho.StartsWith("/" + s.Prefixo + "/", StringComparison.OrdinalIgnoreCase)))
            {
                var alvo = servicos.FirstOrDefault(s => s.AtendeHost(host)) ?? servicos.FirstOrDefault(s => s.AtendeCaminho(caminho));
                if (alvo != null)
                {
                    ctx.Request.Path = "/" + alvo.Prefixo + caminho;
                    ctx.Items["servico-via-host"] = true;
                }
            }
            return next();
        });
        app.UseRouting();

        ApiLogin.Mapear(app);
        ApiSincronizacao.Mapear(app);
        ApiCadastros.Mapear(app);
        ApiPedidos.Mapear(app);
        ApiCorreios.Mapear(app);
        ApiArquivos.Mapear(app);
        ApiWeb.Mapear(app);
        foreach (var s in servicos) s.Mapear(app);

        app.MapFallback((HttpContext ctx) => Erro.NaoEncontrado($"Recurso não encontrado: {ctx.Request.Method} {ctx.Request.Path}"));
        return app;
    }

    public static async Task<int> Main(string[] args)
    {
        int porta = 5000;
        string pasta = null;
        foreach (string a in args)
        {
            if (int.TryParse(a, out int p)) porta = p;
            else if (a.StartsWith("--porta=")) porta = int.Parse(a[8..]);
            else if (a.StartsWith("--dados=")) pasta = a[8..];
            else pasta = a;
        }
        var app = Construir(porta, pasta);
        await app.StartAsync();
        Console.WriteLine($"Servers listening on {app.Endereco()} (data: {(pasta == null ? "memory only" : Path.GetFullPath(pasta))})");
        Console.WriteLine("App API at the root; outside services under their prefixes: " +
                          string.Join(", ", servicos().Select(s => "/" + s.Prefixo)));
        await app.WaitForShutdownAsync();
        return 0;

        static IEnumerable<ServicoExterno> servicos() => ServicoExterno.Todos;
    }
}
