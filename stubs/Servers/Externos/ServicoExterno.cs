// Stand-in for the outside services that the JaldaTo library calls: the common part.
// Each service lives in its own file, under its own route prefix (/correios-site, /bcb, ...). A request reaches
// it either by that prefix, or with the real service's host in the Host header (a test handler that points the
// library at 127.0.0.1 keeps it), or by a path that only the real service has.
using System.Text;
using System.Text.RegularExpressions;

namespace Servers.Externos;

public abstract class ServicoExterno
{
    public abstract string Prefixo { get; }
    public virtual string[] Hosts => Array.Empty<string>();
    public virtual string[] Raizes => Array.Empty<string>();
    public virtual Regex RaizRegex => null;
    public abstract void Mapear(WebApplication app);

    public static readonly IReadOnlyList<ServicoExterno> Todos = new ServicoExterno[]
    {
        new PortalFornecedor(), new ConsultaIp(), new CorreiosSite(), new Bcb(), new Ipea(), new Confaz(), new Ibpt(),
        new UltraMsg(), new WhatsGw(), new BaileysApi(), new MeuIp(),
    };

    public bool AtendeHost(string host) => Hosts.Any(h => h.Equals(host, StringComparison.OrdinalIgnoreCase));

    public bool AtendeCaminho(string caminho) =>
        Raizes.Any(r => caminho.StartsWith(r, StringComparison.OrdinalIgnoreCase)) || (RaizRegex?.IsMatch(caminho) ?? false);

    public bool Atende(string host, string caminho) => AtendeHost(host) || AtendeCaminho(caminho);

    /// <summary>The service's own root as the caller sees it (for links inside pages).</summary>
    public string BaseCliente(HttpContext ctx)
    {
        // reached by the real host (through a handler that points the library here): the real site is https
        if (ctx.Items.ContainsKey("servico-via-host") && Hosts.Length > 0) return $"https://{ctx.Request.Host.Host}/";
        return $"{ctx.Request.Scheme}://{ctx.Request.Host}/{Prefixo}/";
    }

    protected RouteGroupBuilder Grupo(WebApplication app) => app.MapGroup("/" + Prefixo);

    protected static IResult Html(string pHtml, int pStatus = 200) =>
        Results.Text(pHtml, "text/html; charset=utf-8", Encoding.UTF8, pStatus);

    protected static IResult Texto(string pTexto, int pStatus = 200, string pTipo = "text/plain; charset=utf-8") =>
        Results.Text(pTexto, pTipo, Encoding.UTF8, pStatus);

    protected static string H(string s) => Infra.Jd.Html(s);
}
