// Stand-in for the public "what is my IP" services (api.ipify.org and the like) that an exception report
// uses for the external IP: answers the caller's address, as text or, with ?format=json, as {"ip": ...}.
// Route prefix: /meu-ip.
namespace Servers.Externos;

public class MeuIp : ServicoExterno
{
    public override string Prefixo => "meu-ip";
    public override string[] Hosts => new[] { "api.ipify.org", "api64.ipify.org", "icanhazip.com", "ipv4.icanhazip.com", "checkip.amazonaws.com", "ifconfig.me" };

    public override void Mapear(WebApplication app)
    {
        Grupo(app).MapGet("/{**resto}", (HttpContext ctx, string format) =>
        {
            var ip = ctx.Connection.RemoteIpAddress;
            string texto = ip == null ? "127.0.0.1" : (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4().ToString() : ip.ToString());
            return format == "json" ? Results.Json(new { ip = texto }) : Texto(texto);
        });
    }
}
