// Stand-in for the company's API: how documents leave and enter the server.
// Out: server-only fields ("_" prefix) removed, enum names turned into numbers (Dados/enums.json),
// property names through JsonLib's naming policy (camelCase unless config.json says "Original").
// In: enum numbers turned back into names, so that filters and stored data read the same.
using System.Text;
using System.Text.Json.Nodes;

namespace Servers.Infra;

public class Saida
{
    private readonly Config Config;
    public Saida(Config pConfig) { Config = pConfig; }

    public JsonNode Preparar(JsonNode pNo, string pColecao = null)
    {
        JsonNode limpo = Limpar(pNo, pColecao, true);
        return Jd.Nomear(limpo, Config.Politica);
    }

    private JsonNode Limpar(JsonNode n, string pColecao, bool pTopo)
    {
        switch (n)
        {
            case JsonObject o:
                var r = new JsonObject();
                foreach (var kv in o)
                {
                    if (kv.Key.StartsWith("_")) continue;
                    var lista = Config.EnumsComoNumero ? Config.EnumDe(pTopo ? pColecao : null, kv.Key) : null;
                    int? numero = lista != null && kv.Value is JsonValue ? lista.Valor(Jd.Texto(kv.Value)) : null;
                    r[kv.Key] = numero.HasValue ? JsonValue.Create(numero.Value) : Limpar(kv.Value, pColecao, false);
                }
                return r;
            case JsonArray a:
                var ra = new JsonArray();
                foreach (var item in a) ra.Add(Limpar(item, pColecao, false));
                return ra;
            default:
                return n?.DeepClone();
        }
    }

    /// <summary>Turns enum numbers of a received document into member names (in place).</summary>
    public void NormalizarEntrada(JsonNode n, string pColecao = null, bool pTopo = true)
    {
        switch (n)
        {
            case JsonObject o:
                foreach (var k in o.Select(kv => kv.Key).ToList())
                {
                    var v = o[k];
                    if (k.StartsWith("_")) { o.Remove(k); continue; }
                    var lista = Config.EnumDe(pTopo ? pColecao : null, k);
                    if (lista != null && v is JsonValue && int.TryParse(Jd.Texto(v), out int pos) && lista.Nome(pos) is string nome)
                        o[k] = nome;
                    else
                        NormalizarEntrada(v, pColecao, false);
                }
                break;
            case JsonArray a:
                foreach (var item in a) NormalizarEntrada(item, pColecao, false);
                break;
        }
    }

    public IResult Json(JsonNode pNo, string pColecao = null, int pStatus = 200)
    {
        return Results.Text(Jd.Serializar(Preparar(pNo, pColecao)), "application/json; charset=utf-8", Encoding.UTF8, pStatus);
    }
}

/// <summary>Error answers in the shape JaldaTo's HttpException is read from (BaseHttpApiHandler).</summary>
public static class Erro
{
    public static IResult Http(int pStatus, string pMensagem, JsonObject pData = null, Dictionary<string, List<string>> pErros = null)
    {
        var o = new JsonObject
        {
            ["Message"] = pMensagem,
            ["Aviso"] = pStatus < 500,
            ["StatusCode"] = pStatus,
            ["ErrorType"] = pStatus switch { 401 => "Unauthorized", 403 => "Forbidden", 404 => "NotFound", >= 500 => "ServerError", _ => "Validation" },
        };
        if (pData != null) o["Data"] = pData;
        if (pErros != null && pErros.Count > 0)
        {
            var e = new JsonObject();
            foreach (var kv in pErros) e[kv.Key] = new JsonArray(kv.Value.Select(x => (JsonNode)JsonValue.Create(x)).ToArray());
            o["Errors"] = e;
        }
        return Results.Text(Jd.Serializar(o), "application/json; charset=utf-8", Encoding.UTF8, pStatus);
    }

    public static IResult Validacao(string pMensagem, Dictionary<string, List<string>> pErros) => Http(400, pMensagem, null, pErros);
    public static IResult NaoEncontrado(string pMensagem) => Http(404, pMensagem);
    public static IResult NaoAutorizado(string pMensagem = "Sessão inválida ou expirada. Faça o login novamente.") => Http(401, pMensagem);
}
