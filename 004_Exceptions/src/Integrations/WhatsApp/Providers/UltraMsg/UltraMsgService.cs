/*
 * Sends WhatsApp text, image and document messages through a provider's form-encoded HTTP
 * endpoints, behind the IProviderWhatsApp interface. Each send method builds a client from the
 * request's Authentication. It posts the token, the formatted recipient and the payload to a path
 * keyed by ApiUser. It then hands the response to ResultValidation, which throws ValmelorException
 * on any failure. On success an empty WhatsAppReturnModel is returned, and no state is kept
 * between calls, so every send is independent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using JaldaTo.Exceptions;
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Util;

namespace JaldaTo.Integrations.WhatsApp.Providers.UltraMsg;

public class UltraMsgService : IProviderWhatsApp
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
        // The base address is Authentication.ApiUrl, or the provider default given to OrValue, and
        // each call asks LibHttp.NewClient for its own client.
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://api.ultramsg.com"));

        // ApiUser is used unformatted as the first path segment of the endpoint, while ApiKey
        // travels in the form body as the token field.
        var phoneNumber = messageModel.Authentication.ApiUser;
        var apiKey = messageModel.Authentication.ApiKey;

        // FormUrlEncodedContent percent-encodes each value, so the recipient after
        // PhoneNumberFormat and the message text go as application/x-www-form-urlencoded fields,
        // with any base64 characters such as plus or slash escaped.
        var content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("token", apiKey),
            new KeyValuePair<string, string>("to", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)),
            new KeyValuePair<string, string>("body", messageModel.Message)
        });

        var result = await client.PostAsync($"/{phoneNumber}/messages/chat", content);
        // Validation runs before the return, so a failed send surfaces as a ValmelorException
        // rather than as a return model, and nothing from the response body is copied into the
        // result.
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }

    public async Task<WhatsAppReturnModel> SendImage(MessageImageRequestModel messageModel)
    {
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://api.ultramsg.com"));

        var phoneNumber = messageModel.Authentication.ApiUser;
        var apiKey = messageModel.Authentication.ApiKey;

        // The image travels as base64 text in the image field with its caption, and unlike the
        // document call no file name is sent.
        var content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("token", apiKey),
            new KeyValuePair<string, string>("to", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)),
            new KeyValuePair<string, string>("image", messageModel.BodyBase64),
            new KeyValuePair<string, string>("caption", messageModel.Caption)
        });

        var result = await client.PostAsync($"/{phoneNumber}/messages/image", content);
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }

    public async Task<WhatsAppReturnModel> SendDocument(MessageDocumentRequestModel messageModel)
    {
        var client = LibHttp.NewClient(messageModel.Authentication.ApiUrl.OrValue("https://api.ultramsg.com"));

        var phoneNumber = messageModel.Authentication.ApiUser;
        var apiKey = messageModel.Authentication.ApiKey;

        // Documents add a filename field alongside the base64 body, and post to the document path
        // instead of the image path.
        var content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("token", apiKey),
            new KeyValuePair<string, string>("to", WhatsAppUtil.PhoneNumberFormat(messageModel.PhoneNumber)),
            new KeyValuePair<string, string>("filename", messageModel.FileName),
            new KeyValuePair<string, string>("document", messageModel.BodyBase64),
            new KeyValuePair<string, string>("caption", messageModel.Caption)
        });

        var result = await client.PostAsync($"/{phoneNumber}/messages/document", content);
        await ResultValidation(result);

        return new WhatsAppReturnModel();
    }

    #endregion

    /// <summary>
    /// Checks run in order: a null response, then a status outside 200 to 299, then the body text.
    /// For example, a 200 response whose body contains the lowercase text "error" anywhere still
    /// throws, with the status code and the full body in the message. The match is case-sensitive,
    /// so a body containing only "Error" passes.
    /// </summary>
    private async Task ResultValidation(HttpResponseMessage result)
    {
        if (result == null)
            throw new ValmelorException("Não foi possível enviar a mensagem");

        if (!result.IsSuccessStatusCode)
            throw new ValmelorException($"Não foi possível enviar a mensagem. StatusCode: {result.StatusCode}");

        var content = await result.ReadStringResponse();
        if (content.Contains("error"))
            throw new ValmelorException($"Não foi possível enviar a mensagem. StatusCode: {result.StatusCode} - {content}");
    }
}
