/*
 * Implements the WhatsApp provider operations against a Baileys gateway. Each call builds its own
 * client, which is disposed at the end of the call, sends one request and reads the answer through
 * Read. Read throws on non-2xx and turns the body into a JsonElement that Str can query safely.
 * Session ids are escaped into URL paths, and all three send methods go through Send, which builds
 * the recipient jid and the request body.
 */
using System.Text;
using System.Text.Json;
using JaldaTo.Exceptions;
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Util;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Integrations.WhatsApp.Providers.Baileys
{
    /// <summary>
    /// A Baileys REST gateway (a self-hosted WhatsApp Web bridge): the session id is <c>Authentication.ApiUser</c>,
    /// the key goes in the <c>x-api-key</c> header, the address in <c>Authentication.ApiUrl</c> (required).
    /// Endpoints: POST sessions/add, GET sessions/{id}/status, GET sessions/{id}, DELETE sessions/{id}, GET sessions,
    /// POST {id}/messages/send with {jid, type, message}.
    /// </summary>
    public class BaileysApiService : IProviderWhatsApp
    {
        /// <summary>
        /// An empty ApiUrl throws before any request is made. Status validation is off, so non-2xx
        /// answers come back and Read or the caller decides what to do with them.
        /// </summary>
        private static LibHttpClient NewClient(WhatsAppBaseRequest request)
        {
            if (request.Authentication.ApiUrl.IsEmpty())
                throw new ValmelorException("Endereço da API Baileys não informado!");
            var client = LibHttp.NewClient(request.Authentication.ApiUrl, new LibHttpConfig { NoValidateStatusCode = true });
            if (!request.Authentication.ApiKey.IsEmpty())
                client.DefaultRequestHeaders.Add("x-api-key", request.Authentication.ApiKey);
            return client;
        }

        /// <summary>
        /// The id is escaped for the path: "loja 1" becomes "loja%201".
        /// </summary>
        private static string Session(WhatsAppBaseRequest r) => Uri.EscapeDataString(r.Authentication.ApiUser);

        private static StringContent Json(object body) =>
            new(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// An empty body gives the default element (ValueKind Undefined). A body that is not JSON
        /// is returned as a JSON string element, so plain text "ok" becomes the string "ok" and
        /// never throws.
        /// </summary>
        private static async Task<JsonElement> Read(HttpResponseMessage response, bool throwOnError = true)
        {
            var text = await response.ReadStringResponse();
            if (throwOnError && !response.IsSuccessStatusCode)
                throw new ValmelorException($"Não foi possível concluir o pedido ao WhatsApp. StatusCode: {response.StatusCode} - {text}");
            if (text.IsEmpty())
                return default;
            try { return JsonDocument.Parse(text).RootElement.Clone(); }
            catch (JsonException) { return JsonDocument.Parse(JsonSerializer.Serialize(text)).RootElement.Clone(); }
        }

        /// <summary>
        /// Gives null when e is not an object or lacks the property; a property that is not a
        /// string yields its raw JSON text, so 5 becomes "5".
        /// </summary>
        private static string? Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) ? (p.ValueKind == JsonValueKind.String ? p.GetString() : p.ToString()) : null;

        public async Task<WhatsAppReturnModel<string>> CreateNewSession(CreateSessionRequest whatsAppNewSesssion)
        {
            using var client = NewClient(whatsAppNewSesssion);
            var id = whatsAppNewSesssion.SessionName.OrValue(whatsAppNewSesssion.Authentication.ApiUser);
            var json = await Read(await client.PostAsync("sessions/add", Json(new { sessionId = id })));
            // Returns the "qr" value when present, otherwise "message", otherwise "".
            return new WhatsAppReturnModel<string> { Retorno = Str(json, "qr") ?? Str(json, "message") ?? "" };
        }

        public async Task<WhatsAppReturnModel> DeleteSession(WhatsAppBaseRequest whatsAppRequest)
        {
            using var client = NewClient(whatsAppRequest);
            await Read(await client.DeleteAsync($"sessions/{Session(whatsAppRequest)}"));
            return new WhatsAppReturnModel();
        }

        public async Task<WhatsAppReturnModel<bool>> FindSession(WhatsAppBaseRequest whatsAppRequest)
        {
            using var client = NewClient(whatsAppRequest);
            var response = await client.GetAsync($"sessions/{Session(whatsAppRequest)}");
            // Does not use Read, so a non-2xx answer such as 404 gives false instead of throwing;
            // connection failures still throw.
            return new WhatsAppReturnModel<bool> { Retorno = response.IsSuccessStatusCode };
        }

        public async Task<WhatsAppReturnModel<SessionStatusReturnModel>> StatusSession(WhatsAppBaseRequest whatsAppRequest)
        {
            using var client = NewClient(whatsAppRequest);
            var json = await Read(await client.GetAsync($"sessions/{Session(whatsAppRequest)}/status"));
            // A missing status gives "", so Active is false. "Open" in any letter case counts as
            // active.
            var status = Str(json, "status") ?? "";
            return new WhatsAppReturnModel<SessionStatusReturnModel>
            {
                Retorno = new SessionStatusReturnModel
                {
                    Status = status,
                    Active = status.Equals("AUTHENTICATED", StringComparison.OrdinalIgnoreCase)
                             || status.Equals("CONNECTED", StringComparison.OrdinalIgnoreCase)
                             || status.Equals("open", StringComparison.OrdinalIgnoreCase)
                }
            };
        }

        public async Task<WhatsAppReturnModel<List<string>>> ListSessions(WhatsAppBaseRequest whatsAppRequest)
        {
            using var client = NewClient(whatsAppRequest);
            var json = await Read(await client.GetAsync("sessions"));
            var list = new List<string>();
            // A non-array answer gives an empty list. String items are taken as they are; for
            // object items "id" is used, then "sessionId", then the item's raw JSON.
            if (json.ValueKind == JsonValueKind.Array)
                foreach (var item in json.EnumerateArray())
                    list.Add(item.ValueKind == JsonValueKind.String ? item.GetString()! : Str(item, "id") ?? Str(item, "sessionId") ?? item.ToString());
            return new WhatsAppReturnModel<List<string>> { Retorno = list };
        }

        private async Task<WhatsAppReturnModel> Send(WhatsAppBaseRequest request, string phone, string type, object message)
        {
            using var client = NewClient(request);
            // The recipient is the number formatted by WhatsAppUtil followed by "@s.whatsapp.net".
            var jid = WhatsAppUtil.PhoneNumberFormat(phone) + "@s.whatsapp.net";
            await Read(await client.PostAsync($"{Session(request)}/messages/send", Json(new { jid, type = "number", message })));
            return new WhatsAppReturnModel();
        }

        public Task<WhatsAppReturnModel> SendMessage(MessageTextRequestModel messageModel) =>
            Send(messageModel, messageModel.PhoneNumber, "text", new { text = messageModel.Message });

        public Task<WhatsAppReturnModel> SendImage(MessageImageRequestModel messageModel) =>
            Send(messageModel, messageModel.PhoneNumber, "image", new
            {
                image = new { url = "data:" + WhatsAppUtil.GetMimeType(messageModel.FileName.OrValue("imagem.jpg")) + ";base64," + messageModel.BodyBase64 },
                caption = messageModel.Caption
            });

        public Task<WhatsAppReturnModel> SendDocument(MessageDocumentRequestModel messageModel) =>
            Send(messageModel, messageModel.PhoneNumber, "document", new
            {
                document = new { url = "data:" + WhatsAppUtil.GetMimeType(messageModel.FileName) + ";base64," + messageModel.BodyBase64 },
                mimetype = WhatsAppUtil.GetMimeType(messageModel.FileName),
                fileName = messageModel.FileName,
                caption = messageModel.Caption
            });
    }
}
