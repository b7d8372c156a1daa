// Stand-in for the WhatsGW API that JaldaTo's WhatsGWService calls:
//   POST https://app.whatsgw.com.br/api/WhatsGw/Send/  JSON {apikey, phone_number, contact_phone_number,
//        message_type (text|image|document), message_body, message_body_mimetype, message_body_filename, message_caption, check_status}
// Answers {"result":"success",...,"message_id":n} or {"result":"error","message":...}. Route prefix: /whatsgw.
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Externos;

public class WhatsGw : ServicoExterno
{
    public override string Prefixo => "whatsgw";
    public override string[] Hosts => new[] { "app.whatsgw.com.br" };
    public override string[] Raizes => new[] { "/api/WhatsGw/" };

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);
        g.MapPost("/api/WhatsGw/Send", async (HttpContext ctx, Armazem a) =>
        {
            JsonObject m;
            try { m = Jd.Obj(await new StreamReader(ctx.Request.Body).ReadToEndAsync()); }
            catch (System.Text.Json.JsonException) { return Falha("invalid json"); }
            if (m == null) return Falha("empty request");
            string apikey = Jd.Str(m, "apikey"), de = Jd.Str(m, "phone_number"), para = Jd.Str(m, "contact_phone_number") ?? "";
            var conta = WhatsAppComum.Conta(a, "WhatsGW", "ApiKey", apikey ?? "");
            if (conta == null) return Falha("invalid apikey", 401);
            if (WhatsAppComum.Digitos(de) != WhatsAppComum.Digitos(Jd.Str(conta, "Telefone")))
                return Falha($"phone_number {de} is not connected to this apikey");
            if (!WhatsAppComum.NumeroValido(para)) return Falha("invalid contact_phone_number");
            string tipo = (Jd.Str(m, "message_type") ?? "text").ToLowerInvariant();
            JsonObject registro;
            if (tipo == "text")
            {
                string corpo = Jd.Str(m, "message_body");
                if (string.IsNullOrWhiteSpace(corpo)) return Falha("message_body is required");
                registro = WhatsAppComum.Registrar(a, "WhatsGW", apikey, de, para, "text", corpo);
            }
            else if (tipo is "image" or "document" or "audio" or "video")
            {
                byte[] bytes = WhatsAppComum.Base64(Jd.Str(m, "message_body"), out _);
                if (bytes == null || bytes.Length == 0) return Falha("message_body must be base64");
                string mime = Jd.Str(m, "message_body_mimetype");
                if (string.IsNullOrEmpty(mime)) return Falha("message_body_mimetype is required");
                registro = WhatsAppComum.Registrar(a, "WhatsGW", apikey, de, para, tipo, null, Jd.Str(m, "message_caption"),
                    Jd.Str(m, "message_body_filename"), bytes, mime);
            }
            else return Falha($"message_type {tipo} not supported");
            var r = new JsonObject
            {
                ["result"] = "success", ["phone_number"] = de, ["contact_phone_number"] = para,
                ["message_custom_id"] = Jd.Str(m, "message_custom_id") ?? "", ["waid"] = "wamid." + Jd.Str(registro, "Id"),
                ["message_id"] = long.Parse(Jd.Str(registro, "Id")),
            };
            return Texto(Jd.Serializar(r), 200, "application/json");
        });
    }

    private static IResult Falha(string pMensagem, int pStatus = 200) =>
        Texto(Jd.Serializar(new JsonObject { ["result"] = "error", ["message"] = pMensagem }), pStatus, "application/json");
}
