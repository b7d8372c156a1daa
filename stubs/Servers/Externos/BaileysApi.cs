// Stand-in for a self-hosted Baileys REST API (WhatsApp Web sessions) that JaldaTo's BaileysApiService calls,
// at the address given in its settings (Authentication.ApiUrl), with the key in the "x-api-key" header:
//   POST sessions/add {sessionId} → {qr}; GET sessions; GET sessions/{id}; GET sessions/{id}/status; DELETE sessions/{id}
//   POST {session}/messages/send {jid, type:"number", message:{text} | {image:{url}, caption} | {document:{url}, mimetype, fileName, caption}}
// Route prefix: /baileys (ApiUrl = http://127.0.0.1:{port}/baileys). Keys and ready sessions in Dados/externos/whatsapp.json.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Infra;

namespace Servers.Externos;

public class BaileysApi : ServicoExterno
{
    public override string Prefixo => "baileys";
    public override string[] Raizes => new[] { "/sessions" };
    public override Regex RaizRegex => new(@"^/[^/]+/messages/send$", RegexOptions.IgnoreCase);

    /// <summary>Sessions: id → status (CONNECTING until its QR code is read, then AUTHENTICATED).</summary>
    private readonly ConcurrentDictionary<string, string> Sessoes = new(StringComparer.OrdinalIgnoreCase);
    private bool Carregado;

    private void Carregar(Armazem a)
    {
        if (Carregado) return;
        foreach (var s in (Jd.Get(a.LerSemente("externos/whatsapp.json"), "Baileys") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            Sessoes.TryAdd(Jd.Str(s, "Sessao"), "AUTHENTICATED");
        Carregado = true;
    }

    private IResult Chave(HttpContext ctx, Armazem a)
    {
        Carregar(a);
        string chave = ctx.Request.Headers["x-api-key"].ToString();
        bool ok = (Jd.Get(a.LerSemente("externos/whatsapp.json"), "BaileysChaves") as JsonArray)?.Any(k => Jd.Texto(k) == chave) ?? false;
        return ok ? null : Json(new JsonObject { ["success"] = false, ["message"] = "Invalid API key" }, 401);
    }

    private static IResult Json(JsonNode o, int pStatus = 200) => Texto(Jd.Serializar(o), pStatus, "application/json");

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);
        g.MapPost("/sessions/add", async (HttpContext ctx, Armazem a) =>
        {
            if (Chave(ctx, a) is IResult e) return e;
            var corpo = Jd.Obj(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            string id = Jd.Str(corpo, "sessionId");
            if (string.IsNullOrWhiteSpace(id) || !Regex.IsMatch(id, @"^[\w-]+$"))
                return Json(new JsonObject { ["success"] = false, ["message"] = "sessionId inválido" }, 400);
            // A session added here stays CONNECTING, because nothing in this stub ever marks it
            // AUTHENTICATED, so sending from it gets 400; only sessions seeded from whatsapp.json
            // can send, whereas the real service authenticates a session once a phone scans its QR
            // code.
            if (!Sessoes.TryAdd(id, "CONNECTING"))
                return Json(new JsonObject { ["success"] = false, ["message"] = "Session already exists" }, 400);
            string qr = "data:image/png;base64," + Convert.ToBase64String(Imagem.Figura("#FFFFFF", "QR " + id, 256));
            return Json(new JsonObject { ["qr"] = qr, ["message"] = "QR code received, please scan the QR code." });
        });

        g.MapGet("/sessions", (HttpContext ctx, Armazem a) =>
            Chave(ctx, a) ?? Json(new JsonArray(Sessoes.Select(kv => (JsonNode)new JsonObject { ["id"] = kv.Key, ["status"] = kv.Value }).ToArray())));

        g.MapGet("/sessions/{id}", (string id, HttpContext ctx, Armazem a) =>
            Chave(ctx, a) ?? (Sessoes.ContainsKey(id)
                ? Json(new JsonObject { ["success"] = true, ["message"] = "Session found" })
                : Json(new JsonObject { ["success"] = false, ["message"] = "Session not found" }, 404)));

        g.MapGet("/sessions/{id}/status", (string id, HttpContext ctx, Armazem a) =>
            Chave(ctx, a) ?? (Sessoes.TryGetValue(id, out string st)
                ? Json(new JsonObject { ["status"] = st })
                : Json(new JsonObject { ["success"] = false, ["message"] = "Session not found" }, 404)));

        g.MapDelete("/sessions/{id}", (string id, HttpContext ctx, Armazem a) =>
            Chave(ctx, a) ?? (Sessoes.TryRemove(id, out _)
                ? Json(new JsonObject { ["success"] = true, ["message"] = "The session has been successfully deleted" })
                : Json(new JsonObject { ["success"] = false, ["message"] = "Session not found" }, 404)));

        g.MapPost("/{sessao}/messages/send", async (string sessao, HttpContext ctx, Armazem a) =>
        {
            if (Chave(ctx, a) is IResult e) return e;
            if (!Sessoes.TryGetValue(sessao, out string st))
                return Json(new JsonObject { ["success"] = false, ["message"] = "Session not found" }, 404);
            if (st != "AUTHENTICATED")
                return Json(new JsonObject { ["success"] = false, ["message"] = "Session not authenticated: scan the QR code" }, 400);
            var corpo = Jd.Obj(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            string jid = Jd.Str(corpo, "jid") ?? "";
            var m = Regex.Match(jid, @"^(\d{12,13})@s\.whatsapp\.net$");
            if (!m.Success) return Json(new JsonObject { ["success"] = false, ["message"] = $"jid {jid} inválido" }, 400);
            var msg = Jd.Get(corpo, "message") as JsonObject;
            JsonObject registro;
            if (Jd.Str(msg, "text") is string texto && texto.Length > 0)
                registro = WhatsAppComum.Registrar(a, "Baileys", sessao, sessao, m.Groups[1].Value, "text", texto);
            else if (Jd.Get(msg, "image") is JsonObject || Jd.Get(msg, "document") is JsonObject)
            {
                string tipo = Jd.Get(msg, "image") != null ? "image" : "document";
                // Media must arrive as a base64 data: URL, or the request gets 400; the real
                // service also accepts an http(s) URL and downloads the file itself.
                byte[] bytes = WhatsAppComum.Base64(Jd.Str(msg, tipo + ".url"), out string mime);
                if (bytes == null || bytes.Length == 0)
                    return Json(new JsonObject { ["success"] = false, ["message"] = $"{tipo}.url must be a data: URL with base64" }, 400);
                registro = WhatsAppComum.Registrar(a, "Baileys", sessao, sessao, m.Groups[1].Value, tipo, null, Jd.Str(msg, "caption"),
                    Jd.Str(msg, "fileName") ?? tipo, bytes, Jd.Str(msg, "mimetype") ?? mime);
            }
            else return Json(new JsonObject { ["success"] = false, ["message"] = "message must have text, image or document" }, 400);
            return Json(new JsonObject
            {
                ["key"] = new JsonObject { ["remoteJid"] = jid, ["fromMe"] = true, ["id"] = "BAE5" + Jd.Str(registro, "Id") },
                ["status"] = 1,
            });
        });
    }
}
