// Stand-in for IPEADATA's OData service that JaldaTo's IpeaService calls:
//   http://ipeadata.gov.br/api/odata4/ValoresSerie(SERCODIGO='IGP12_IGPMG12')   (IGP-M, % a month)
//   http://ipeadata.gov.br/api/odata4/ValoresSerie(SERCODIGO='PRECOS12_IPCAG12') (IPCA, % a month)
// Route prefix: /ipea. Series from Dados/externos/ipea-series.json (["yyyy-MM", value] pairs; example values).
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Infra;

namespace Servers.Externos;

public class Ipea : ServicoExterno
{
    public override string Prefixo => "ipea";
    public override string[] Hosts => new[] { "ipeadata.gov.br", "www.ipeadata.gov.br" };
    public override string[] Raizes => new[] { "/api/odata4/" };

    public override void Mapear(WebApplication app)
    {
        Grupo(app).MapGet("/api/odata4/{**recurso}", (string recurso, Armazem a) =>
        {
            // Only the ValoresSerie(SERCODIGO='…') resource is served, and anything else gets the
            // OData-style 404 below. The real IPEADATA OData service also answers other resources,
            // such as Metadados.
            var m = Regex.Match(recurso ?? "", @"^ValoresSerie\(SERCODIGO='([^']+)'\)$");
            if (!m.Success)
                return Texto(Jd.Serializar(new JsonObject { ["error"] = new JsonObject { ["code"] = "", ["message"] = $"The request resource '{recurso}' is not supported." } }), 404, "application/json");
            string serie = m.Groups[1].Value;
            var valores = new JsonArray();
            if (Jd.Get(a.LerSemente("externos/ipea-series.json"), serie) is JsonArray pontos)
                foreach (var p in pontos.OfType<JsonArray>())
                {
                    var mes = DateTime.ParseExact(Jd.Texto(p[0]), "yyyy-MM", CultureInfo.InvariantCulture);
                    valores.Add(new JsonObject
                    {
                        ["SERCODIGO"] = serie,
                        ["VALDATA"] = mes.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T00:00:00-03:00",
                        ["VALVALOR"] = Jd.Numero(p[1]),
                        ["NIVNOME"] = "",
                        ["TERCODIGO"] = "",
                    });
                }
            var r = new JsonObject { ["@odata.context"] = "http://ipeadata.gov.br/api/odata4/$metadata#ValoresSerie", ["value"] = valores };
            return Texto(Jd.Serializar(r), 200, "application/json; charset=utf-8");
        });
    }
}
