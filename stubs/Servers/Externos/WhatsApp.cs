// Stand-in for WhatsApp sending: what the three providers have in common — accounts from
// Dados/externos/whatsapp.json and the sent messages, stored in the collection "whatsapp-mensagem".
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Externos;

public static class WhatsAppComum
{
    public static JsonObject Conta(Armazem a, string pProvedor, string pCampo, string pValor) =>
        (Jd.Get(a.LerSemente("externos/whatsapp.json"), pProvedor) as JsonArray)?.OfType<JsonObject>()
        .FirstOrDefault(c => string.Equals(Jd.Str(c, pCampo), pValor, StringComparison.Ordinal));

    public static string Digitos(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

    /// <summary>A WhatsApp number: country code + area code + number, 12 or 13 digits.</summary>
    public static bool NumeroValido(string pNumero) => Digitos(pNumero).Length is 12 or 13 && pNumero.All(c => char.IsDigit(c) || c == '+');

    /// <summary>Decodes a base64 body (or a data: URL); null if it is not base64.</summary>
    public static byte[] Base64(string pCorpo, out string pTipo)
    {
        pTipo = null;
        if (string.IsNullOrEmpty(pCorpo)) return null;
        string b64 = pCorpo;
        if (pCorpo.StartsWith("data:"))
        {
            int virgula = pCorpo.IndexOf(',');
            if (virgula < 0) return null;
            pTipo = pCorpo[5..virgula].Replace(";base64", "");
            b64 = pCorpo[(virgula + 1)..];
        }
        try { return Convert.FromBase64String(b64); }
        catch (FormatException) { return null; }
    }

    public static JsonObject Registrar(Armazem a, string pProvedor, string pConta, string pDe, string pPara, string pTipo,
        string pTexto, string pLegenda = null, string pArquivo = null, byte[] pConteudo = null, string pMime = null)
    {
        var doc = new JsonObject
        {
            ["Provedor"] = pProvedor, ["Conta"] = pConta, ["De"] = pDe, ["Para"] = pPara, ["Tipo"] = pTipo,
            ["Texto"] = pTexto, ["Legenda"] = pLegenda, ["Arquivo"] = pArquivo, ["Mime"] = pMime,
            ["TamanhoBytes"] = pConteudo?.Length ?? 0, ["Data"] = Jd.Agora(), ["Situacao"] = "sent",
        };
        var gravado = a.Gravar("whatsapp-mensagem", doc);
        if (pConteudo != null) a.GravarArquivo($"whatsapp/{Jd.Str(gravado, "Id")}_{pArquivo ?? "arquivo"}", pConteudo);
        return gravado;
    }
}
