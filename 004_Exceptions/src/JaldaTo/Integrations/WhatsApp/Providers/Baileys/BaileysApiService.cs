// Gap filled: integration models and interfaces named by the first commit but declared nowhere
// (captcha, Correios provider, WhatsApp models/providers/util and the Baileys provider, NF-e freight, IBPT status,
// FoxPro bridge, API handler/config, e-mail connection).
using System.Text;
using System.Text.Json;
using JaldaTo.Exceptions;
using JaldaTo.Integrations.Captcha;
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Util;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Integrations.Captcha
{
    public enum CaptchaTypeEnum
    {
        SECURIMAGE
    }

    /// <summary>A captcha to show to the person: the image (base64 in <see cref="Key"/>), the typed answer, and the session headers.</summary>
    public class CaptchaModel
    {
        public CaptchaTypeEnum Type { get; set; }
        public string Key { get; set; } = "";
        public string Captcha { get; set; } = "";
        public Dictionary<string, List<string>> Headers { get; set; } = new();
    }
}

namespace JaldaTo.Integrations.Correios.Providers
{
    public interface ICorreiosProvider
    {
        Task<EnderecoCepModel> ConsultaCEP(string pCep, CaptchaModel? pCaptchaModel);
    }
}

namespace JaldaTo.Integrations.WhatsApp.Providers
{
    public enum ProviderWhatsAppEnum
    {
        UltraMsg,
        WhatsGW,
        BaileysApi
    }

    public interface IProviderWhatsApp
    {
        Task<WhatsAppReturnModel<string>> CreateNewSession(CreateSessionRequest whatsAppNewSesssion);
        Task<WhatsAppReturnModel> DeleteSession(WhatsAppBaseRequest whatsAppRequest);
        Task<WhatsAppReturnModel<bool>> FindSession(WhatsAppBaseRequest whatsAppRequest);
        Task<WhatsAppReturnModel<SessionStatusReturnModel>> StatusSession(WhatsAppBaseRequest whatsAppRequest);
        Task<WhatsAppReturnModel<List<string>>> ListSessions(WhatsAppBaseRequest whatsAppRequest);
        Task<WhatsAppReturnModel> SendMessage(MessageTextRequestModel messageModel);
        Task<WhatsAppReturnModel> SendImage(MessageImageRequestModel messageModel);
        Task<WhatsAppReturnModel> SendDocument(MessageDocumentRequestModel messageModel);
    }
}

namespace JaldaTo.Integrations.WhatsApp.Models
{
    using JaldaTo.Integrations.WhatsApp.Providers;

    public class WhatsAppAuthentication
    {
        public string ApiUrl { get; set; } = "";
        /// <summary>The account: instance id (UltraMsg), sender phone (WhatsGW), session id (Baileys).</summary>
        public string ApiUser { get; set; } = "";
        public string ApiKey { get; set; } = "";
    }

    public class WhatsAppBaseRequest
    {
        public ProviderWhatsAppEnum Provider { get; set; }
        public WhatsAppAuthentication Authentication { get; set; } = new();
    }

    public class CreateSessionRequest : WhatsAppBaseRequest
    {
        public string SessionName { get; set; } = "";
    }

    public class MessageTextRequestModel : WhatsAppBaseRequest
    {
        public string PhoneNumber { get; set; } = "";
        public string Message { get; set; } = "";
    }

    public class MessageImageRequestModel : WhatsAppBaseRequest
    {
        public string PhoneNumber { get; set; } = "";
        public string BodyBase64 { get; set; } = "";
        public string Caption { get; set; } = "";
        public string FileName { get; set; } = "";
    }

    public class MessageDocumentRequestModel : WhatsAppBaseRequest
    {
        public string PhoneNumber { get; set; } = "";
        public string BodyBase64 { get; set; } = "";
        public string Caption { get; set; } = "";
        public string FileName { get; set; } = "";
    }

    public class WhatsAppReturnModel
    {
        public bool Success { get; set; } = true;
        public string Message { get; set; } = "";
    }

    public class WhatsAppReturnModel<T> : WhatsAppReturnModel
    {
        public T? Retorno { get; set; }
    }

    public class SessionStatusReturnModel
    {
        public bool Active { get; set; }
        public string Status { get; set; } = "";
    }
}

namespace JaldaTo.Integrations.WhatsApp.Util
{
    public static class WhatsAppUtil
    {
        /// <summary>Digits only, with Brazil's country code 55 put in front of a national number (10 or 11 digits).</summary>
        public static string PhoneNumberFormat(string? pPhone)
        {
            var digits = (pPhone ?? "").ApenasNumeros().TrimStart('0');
            if (digits.Length is 10 or 11)
                digits = "55" + digits;
            return digits;
        }

        public static string GetMimeType(string? pFileName)
        {
            var ext = Path.GetExtension(pFileName ?? "").ToLowerInvariant();
            return ext switch
            {
                ".pdf" => "application/pdf",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".webp" => "image/webp",
                ".txt" => "text/plain",
                ".csv" => "text/csv",
                ".xml" => "application/xml",
                ".json" => "application/json",
                ".zip" => "application/zip",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".mp3" => "audio/mpeg",
                ".mp4" => "video/mp4",
                _ => "application/octet-stream",
            };
        }
    }
}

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
        private static LibHttpClient NewClient(WhatsAppBaseRequest request)
        {
            if (request.Authentication.ApiUrl.IsEmpty())
                throw new ValmelorException("Endereço da API Baileys não informado!");
            var client = LibHttp.NewClient(request.Authentication.ApiUrl, new LibHttpConfig { NoValidateStatusCode = true });
            if (!request.Authentication.ApiKey.IsEmpty())
                client.DefaultRequestHeaders.Add("x-api-key", request.Authentication.ApiKey);
            return client;
        }

        private static string Session(WhatsAppBaseRequest r) => Uri.EscapeDataString(r.Authentication.ApiUser);

        private static StringContent Json(object body) =>
            new(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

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

        private static string? Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) ? (p.ValueKind == JsonValueKind.String ? p.GetString() : p.ToString()) : null;

        public async Task<WhatsAppReturnModel<string>> CreateNewSession(CreateSessionRequest whatsAppNewSesssion)
        {
            using var client = NewClient(whatsAppNewSesssion);
            var id = whatsAppNewSesssion.SessionName.OrValue(whatsAppNewSesssion.Authentication.ApiUser);
            var json = await Read(await client.PostAsync("sessions/add", Json(new { sessionId = id })));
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
            return new WhatsAppReturnModel<bool> { Retorno = response.IsSuccessStatusCode };
        }

        public async Task<WhatsAppReturnModel<SessionStatusReturnModel>> StatusSession(WhatsAppBaseRequest whatsAppRequest)
        {
            using var client = NewClient(whatsAppRequest);
            var json = await Read(await client.GetAsync($"sessions/{Session(whatsAppRequest)}/status"));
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
            if (json.ValueKind == JsonValueKind.Array)
                foreach (var item in json.EnumerateArray())
                    list.Add(item.ValueKind == JsonValueKind.String ? item.GetString()! : Str(item, "id") ?? Str(item, "sessionId") ?? item.ToString());
            return new WhatsAppReturnModel<List<string>> { Retorno = list };
        }

        private async Task<WhatsAppReturnModel> Send(WhatsAppBaseRequest request, string phone, string type, object message)
        {
            using var client = NewClient(request);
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

namespace JaldaTo.TipoFreteNFe
{
    /// <summary>NF-e freight modality (modFrete); the value is the NF-e code.</summary>
    public enum TipoFreteEnum
    {
        CIF = 0,
        FOB = 1,
        Terceiros = 2,
        Remetente = 3,
        Destinatario = 4,
        SemFrete = 9
    }
}

namespace JaldaTo.Integrations.IBPT.Model
{
    public enum Status_Solicitacao_enum
    {
        NENHUMA,
        EM_PROCESSAMENTO,
        DISPONIVEL_PARA_DOWNLOAD
    }
}

namespace JaldaTo.Fox.Interface
{
    /// <summary>The Visual FoxPro bridge (Windows COM).</summary>
    public interface IVfpBridge : IDisposable
    {
        void setApp(string app);
        void setDefault(string pCaminho);
        object createInstance(string pClasse);
        object createInstance(string pClasse, params object[] pParametros);
        object execScript(string psScript);
        T invokeProgram<T>(string programa, params object[] pParametros);
    }
}

namespace JaldaTo.Valmelor_Api
{
    /// <summary>Where the app keeps the API address and its login token.</summary>
    public interface IApiConfig
    {
        Task<string> GetToken();
        Task<int> GetTokenExpiration();
        Task<string> GetTokenKey();
        Task<string> GetUrlApi();
        Task SetToken(string pToken);
    }

    /// <summary>Gives the API address to <see cref="LibHttpApi"/> (a handler that is also an <see cref="IHttpNestedClientHandler"/> runs around each request).</summary>
    public interface IHttpApiHandler
    {
        Task<string> GetUrlApi();
    }
}

namespace JaldaTo.Email
{
    /// <summary>One SMTP connection of the pool kept by <see cref="EmailConnectionFactory"/>.</summary>
    public interface IEmailConnection
    {
        SmtpConfigModel SmtpConfig { get; set; }
        int GetEmailsPendentes();
    }
}
