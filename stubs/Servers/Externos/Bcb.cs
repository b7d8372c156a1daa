// Stand-in for the Banco Central's PTAX OData service that JaldaTo's BcbService calls:
//   https://olinda.bcb.gov.br/olinda/servico/PTAX/versao/v1/odata/CotacaoDolarPeriodo(dataInicial=@dataInicial,dataFinalCotacao=@dataFinalCotacao)
//     ?@dataInicial='MM-dd-yyyy'&@dataFinalCotacao='MM-dd-yyyy'&$format=json&$select=cotacaoCompra,dataHoraCotacao
//   also CotacaoDolarDia(dataCotacao=@dataCotacao). Route prefix: /bcb. Quotes from Dados/externos/bcb-ptax.json.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Infra;

namespace Servers.Externos;

public class Bcb : ServicoExterno
{
    public override string Prefixo => "bcb";
    public override string[] Hosts => new[] { "olinda.bcb.gov.br" };
    public override string[] Raizes => new[] { "/olinda/" };

    public override void Mapear(WebApplication app)
    {
        Grupo(app).MapGet("/olinda/servico/PTAX/versao/v1/odata/{**recurso}", (string recurso, HttpContext ctx, Armazem a) =>
        {
            var q = ctx.Request.Query;
            var m = Regex.Match(recurso ?? "", @"^(\w+)\((.*)\)$");
            if (!m.Success) return Erro(400, $"Recurso {recurso} inválido.");
            var parametros = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            foreach (string par in m.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = par.Split('=');
                if (kv.Length != 2) return Erro(400, $"Parâmetro {par} inválido.");
                string valor = kv[1].StartsWith("@") ? q[kv[1]].ToString() : kv[1];
                if (!DateTime.TryParseExact(valor.Trim('\''), "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    return Erro(400, $"Valor '{valor}' do parâmetro {kv[0]} não é uma data MM-dd-yyyy.");
                parametros[kv[0]] = d;
            }
            DateTime de, ate;
            switch (m.Groups[1].Value)
            {
                case "CotacaoDolarPeriodo":
                    if (!parametros.TryGetValue("dataInicial", out de) || !parametros.TryGetValue("dataFinalCotacao", out ate))
                        return Erro(400, "Informe dataInicial e dataFinalCotacao.");
                    break;
                case "CotacaoDolarDia":
                    if (!parametros.TryGetValue("dataCotacao", out de)) return Erro(400, "Informe dataCotacao.");
                    ate = de;
                    break;
                default:
                    return Erro(404, $"Recurso {m.Groups[1].Value} não existe.");
            }
            // Only $select is applied here, and other OData options such as $top, $skip, $filter
            // and $orderby are ignored, although the Olinda service honours them; so every quote
            // in the range comes back in file order.
            string[] campos = q["$select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var valores = new JsonArray();
            foreach (var c in (a.LerSemente("externos/bcb-ptax.json") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                var data = Jd.Data(Jd.Str(c, "data"));
                if (data == null || data.Value.Date < de.Date || data.Value.Date > ate.Date) continue;
                if (data.Value.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue; // no PTAX on weekends
                // A seed row with no hora gets the fixed time 13:05:00.000, whereas the Banco
                // Central returns the actual time each PTAX was published.
                var linha = new JsonObject
                {
                    ["cotacaoCompra"] = Jd.Dec(c, "compra"),
                    ["cotacaoVenda"] = Jd.Dec(c, "venda"),
                    ["dataHoraCotacao"] = data.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + (Jd.Str(c, "hora") ?? "13:05:00.000"),
                };
                if (campos.Length > 0)
                    foreach (var k in linha.Select(x => x.Key).ToList())
                        if (!campos.Contains(k)) linha.Remove(k);
                valores.Add(linha);
            }
            var r = new JsonObject
            {
                ["@odata.context"] = $"https://was-p.bcnet.bcb.gov.br/olinda/servico/PTAX/versao/v1/odata$metadata#_{m.Groups[1].Value}",
                ["value"] = valores,
            };
            return Texto(Jd.Serializar(r), 200, "application/json; charset=utf-8");
        });
    }

    private static IResult Erro(int pStatus, string pMensagem) =>
        Texto(Jd.Serializar(new JsonObject { ["error"] = new JsonObject { ["code"] = pStatus.ToString(), ["message"] = pMensagem } }), pStatus, "application/json");
}
