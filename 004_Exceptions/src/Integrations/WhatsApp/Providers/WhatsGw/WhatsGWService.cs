/*
 * Sends WhatsApp text, image and document messages through a second HTTP provider that takes one
 * JSON endpoint for every message type, behind IProviderWhatsApp. Each send method builds a client
 * from the request's Authentication and serializes a flat string dictionary naming the sender, the
 * recipient, message_type and the payload. It posts that dictionary and passes the response to
 * ResultValidation, which throws on failure. On success an empty WhatsAppReturnModel is returned,
 * and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Util;

namespace JaldaTo.Integrations.WhatsApp.Providers.WhatsGw;

public class WhatsGWService : IProviderWhatsApp
{
    #region Session

    public async Task<WhatsAppReturnModel<string>> CreateNewSession(CreateSessionRequest whatsAppNewSesssion)
    {
        var result = new WhatsAppReturnModel<string>();

        return result;
    }

    public async Task<WhatsAppReturnModel> DeleteSession(WhatsAppBaseRequest whatsAppRequest)
    {
        var result = new WhatsAppReturnModel();

        return result;
    }

    public async Task<WhatsAppReturnModel<bool>> FindSession(WhatsAppBaseRequest whatsAppRequest)
    {
        var result = new WhatsAppReturnModel<bool>();

        return result;
    }

    public async Task<WhatsAppReturnModel<SessionStatusReturnModel>> StatusSession(WhatsAppBaseRequest whatsAppRequest)
    {
        var result = new WhatsAppReturnModel<SessionStatusReturnModel>
        {
            Retorno = new SessionStatusReturnModel
            {
                Active = true
            }
        };

        return result;
    }

    public async Task<WhatsAppReturnModel<List<string>>> ListSessions(WhatsAppBaseRequest whatsAppRequest)
    {
        var result = new WhatsAppReturnModel<List<string>>
        {
            Retorno = new List<string>()
        };

        return result;
    }

    #endregion

    #region Messages

    public async Task<WhatsAppReturnModel> SendMessage(MessageTextRequestModel messageModel)
    {
        // Authentication.ApiUrl, or the default passed to OrValue, becomes the client address,
        // while ApiKey and ApiUser go in the JSON body rather than in the path.
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://app.whatsgw.com.br"));

        var apiKey = messageModel.Authentication.ApiKey;
        var phoneNumber = messageModel.Authentication.ApiUser;

        // Unlike the form-encoded provider, ApiUser also passes through PhoneNumberFormat and is
        // sent as phone_number, the sender, while the request's PhoneNumber is the contact.
        // check_status is the string "1" in all three sends. A null value, such as a missing
        // Message, serializes as JSON null rather than as an empty string.
        var json = JsonSerializer.Serialize(new Dictionary<string, string>()
        {
            {
                "apikey", apiKey
            },
            {
                "phone_number", WhatsAppUtil.PhoneNumberFormat(phoneNumber)
            },
            {
                "contact_phone_number", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)
            },
            {
                "message_type", "text"
            },
            {
                "message_body", messageModel.Message
            },
            {
                "check_status", "1"
            }
        });
        // The body is declared as UTF-8 application/json so the endpoint reads the serialized
        // dictionary as JSON.
        var data = new StringContent(json, Encoding.UTF8, "application/json");

        // All three message kinds share this path, and only the message_type value and the extra
        // media fields tell them apart.
        var result = await client.PostAsync("/api/WhatsGw/Send/", data);
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }

    public async Task<WhatsAppReturnModel> SendImage(MessageImageRequestModel messageModel)
    {
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://app.whatsgw.com.br"));

        var apiKey = messageModel.Authentication.ApiKey;
        var phoneNumber = messageModel.Authentication.ApiUser;

        // Media sends add message_body_mimetype, which WhatsAppUtil.GetMimeType derives from
        // FileName, so the file name decides the declared type rather than the base64 content. The
        // base64 payload itself goes in message_body, the same key that carries plain text for
        // text messages.
        var json = JsonSerializer.Serialize(new Dictionary<string, string>()
        {
            {
                "apikey", apiKey
            },
            {
                "phone_number", WhatsAppUtil.PhoneNumberFormat(phoneNumber)
            },
            {
                "contact_phone_number", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)
            },
            {
                "message_type", "image"
            },
            {
                "check_status", "1"
            },
            {
                "message_body_mimetype", WhatsAppUtil.GetMimeType(messageModel.FileName)
            },
            {
                "message_body_filename", messageModel.FileName
            },
            {
                "message_caption", messageModel.Caption
            },
            {
                "message_body", messageModel.BodyBase64
            }
        });
        var data = new StringContent(json, Encoding.UTF8, "application/json");

        var result = await client.PostAsync("/api/WhatsGw/Send/", data);
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }

    public async Task<WhatsAppReturnModel> SendDocument(MessageDocumentRequestModel messageModel)
    {
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://app.whatsgw.com.br"));

        var apiKey = messageModel.Authentication.ApiKey;
        var phoneNumber = messageModel.Authentication.ApiUser;

        // Document sends carry the same fields as image sends, including the caption and the file
        // name, and differ only in message_type "document".
        var json = JsonSerializer.Serialize(new Dictionary<string, string>()
        {
            {
                "apikey", apiKey
            },
            {
                "phone_number", WhatsAppUtil.PhoneNumberFormat(phoneNumber)
            },
            {
                "contact_phone_number", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)
            },
            {
                "message_type", "document"
            },
            {
                "check_status", "1"
            },
            {
                "message_body_mimetype", WhatsAppUtil.GetMimeType(messageModel.FileName)
            },
            {
                "message_body_filename", messageModel.FileName
            },
            {
                "message_caption", messageModel.Caption
            },
            {
                "message_body", messageModel.BodyBase64
            }
        });
        var data = new StringContent(json, Encoding.UTF8, "application/json");

        var result = await client.PostAsync("/api/WhatsGw/Send/", data);
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }


    #endregion

    /// <summary>
    /// Checks run in order: a null response, a status outside 200 to 299, then a case-sensitive
    /// search for "error" anywhere in the body, which fails even a 200 reply. These throw
    /// System.Exception, not ValmelorException as the form-encoded provider does, so a caller
    /// catching only ValmelorException will not catch them.
    /// </summary>
    private async Task ResultValidation(HttpResponseMessage result)
    {
        if (result == null)
            throw new Exception("Não foi possível enviar a mensagem");

        if (!result.IsSuccessStatusCode)
            throw new Exception($"Não foi possível enviar a mensagem. StatusCode: {result.StatusCode}");

        var content = await result.ReadStringResponse();
        if (content.Contains("error"))
            throw new Exception($"Não foi possível enviar a mensagem. StatusCode: {result.StatusCode} - {content}");
    }
}
