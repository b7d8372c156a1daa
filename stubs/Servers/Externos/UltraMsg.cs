// Stand-in for the UltraMsg WhatsApp API that JaldaTo's UltraMsgService calls:
//   POST https://api.ultramsg.com/{instance}/messages/chat      form token, to, body
//   POST https://api.ultramsg.com/{instance}/messages/image     form token, to, image (base64), caption
//   POST https://api.ultramsg.com/{instance}/messages/document  form token, to, filename, document (base64), caption
// Answers {"sent":"true","message":"ok","id":n} or {"error":...} as UltraMsg does. Route prefix: /ultramsg.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Infra;

namespace Servers.Externos;

public class UltraMsg : ServicoExterno
{
    public override string Prefixo => "ultramsg";
    public override string[] Hosts => new[] { "api.ultramsg.com" };
    public override Regex RaizRegex => new(@"^/[^/]+/messages/(chat|image|document)$", RegexOptions.IgnoreCase);

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);
        g.MapPost("/{instancia}/messages/{tipo}", async (string instancia, string tipo, HttpContext ctx, Armazem a) =>
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            string token = form?["token"].ToString();
            if (string.IsNullOrEmpty(token)) token = ctx.Request.Query["token"].ToString();
            var conta = WhatsAppComum.Conta(a, "UltraMsg", "Instancia", instancia);
            if (conta == null) return Resposta(new JsonObject { ["error"] = $"instance {instancia} not found" }, 404);
            if (Jd.Str(conta, "Token") != token)
                return Resposta(new JsonObject { ["error"] = "Wrong token. Please provide token as a GET parameter." }, 401);
            string para = form?["to"].ToString() ?? "";
            if (!WhatsAppComum.NumeroValido(para))
                return Resposta(new JsonObject { ["error"] = new JsonArray(new JsonObject { ["to"] = "invalid number, must be in international format" }) });
            switch (tipo.ToLowerInvariant())
            {
                case "chat":
                {
                    string corpo = form["body"].ToString();
                    if (string.IsNullOrWhiteSpace(corpo)) return Resposta(new JsonObject { ["error"] = new JsonArray(new JsonObject { ["body"] = "the body field is required" }) });
                    return Enviado(WhatsAppComum.Registrar(a, "UltraMsg", instancia, Jd.Str(conta, "Telefone"), para, "chat", corpo));
                }
                case "image":
                case "document":
                {
                    string campo = tipo == "image" ? "image" : "document";
                    // Only base64 text or a data: URL is decoded here, so an http link in the
                    // image or document field gets the error below, unlike UltraMsg, which also
                    // takes a link to the file in these fields.
                    byte[] bytes = WhatsAppComum.Base64(form[campo].ToString(), out string mime);
                    if (bytes == null || bytes.Length == 0)
                        return Resposta(new JsonObject { ["error"] = new JsonArray(new JsonObject { [campo] = $"the {campo} field must be a base64 or a url" }) });
                    string nome = tipo == "document" ? form["filename"].ToString() : "imagem";
                    if (tipo == "document" && string.IsNullOrWhiteSpace(nome))
                        return Resposta(new JsonObject { ["error"] = new JsonArray(new JsonObject { ["filename"] = "the filename field is required" }) });
                    return Enviado(WhatsAppComum.Registrar(a, "UltraMsg", instancia, Jd.Str(conta, "Telefone"), para, tipo, null,
                        form["caption"].ToString(), nome, bytes, mime));
                }
                default:
                    return Resposta(new JsonObject { ["error"] = $"message type {tipo} not supported" }, 404);
            }
        });
    }

    private static IResult Enviado(JsonObject m) =>
        Resposta(new JsonObject { ["sent"] = "true", ["message"] = "ok", ["id"] = long.Parse(Jd.Str(m, "Id")) });

    private static IResult Resposta(JsonObject o, int pStatus = 200) => Texto(Jd.Serializar(o), pStatus, "application/json");
}
