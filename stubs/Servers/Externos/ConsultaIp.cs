// Stand-in for the vendor's CNPJ-to-address lookup that the app's MobileHttpApiHandler calls:
//   https://consulta-ip.example/fv/consultar_ip.php?identificador={cnpj digits} → the company's API host (plain text)
// Route prefix: /consulta-ip. Companies in Dados/externos/consulta-ip.json; "{self}" stands for this server's own address.
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Externos;

public class ConsultaIp : ServicoExterno
{
    public override string Prefixo => "consulta-ip";
    public override string[] Hosts => new[] { "consulta-ip.example" };
    public override string[] Raizes => new[] { "/fv/consultar_ip.php" };

    public override void Mapear(WebApplication app)
    {
        Grupo(app).MapGet("/fv/consultar_ip.php", (string identificador, HttpContext ctx, Armazem a) =>
        {
            string cnpj = new string((identificador ?? "").Where(char.IsDigit).ToArray());
            var empresa = (a.LerSemente("externos/consulta-ip.json") as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(e => new string((Jd.Str(e, "Cnpj") ?? "").Where(char.IsDigit).ToArray()) == cnpj);
            if (empresa == null) return Texto("");
            string endereco = Jd.Str(empresa, "Endereco") ?? "";
            var local = ctx.Connection.LocalIpAddress;
            return Texto(endereco.Replace("{self}", $"{(local == null || local.IsIPv4MappedToIPv6 ? "127.0.0.1" : local.ToString())}:{ctx.Connection.LocalPort}"));
        });
    }
}
