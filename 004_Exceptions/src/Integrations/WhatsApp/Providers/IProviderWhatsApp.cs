/*
 * Operations every WhatsApp provider offers: managing sessions (create, delete, check existence,
 * read status, list) and sending text, images and documents. Each call takes a request that
 * carries the account authentication and returns a WhatsAppReturnModel, typed when the call yields
 * data.
 */
using JaldaTo.Integrations.WhatsApp.Models;

namespace JaldaTo.Integrations.WhatsApp.Providers
{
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
