/*
 * Dispatches WhatsApp session management and message sending to one of three provider
 * implementations, chosen by the Provider value carried on each request. Each public method calls
 * GetProvider and awaits the matching method on the returned provider, passing its result back
 * unchanged. No state is shared between calls, so no call order is required. An unrecognized
 * provider value raises InvalidOperationException before any provider work starts.
 */
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Providers;
using JaldaTo.Integrations.WhatsApp.Providers.Baileys;
using JaldaTo.Integrations.WhatsApp.Providers.UltraMsg;
using JaldaTo.Integrations.WhatsApp.Providers.WhatsGw;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JaldaTo.Integrations.WhatsApp
{
    /// <summary>
    /// Has no fields, so one instance can serve any mix of requests aimed at different providers.
    /// </summary>
    public class WhatsAppService
    {
        /*
         * Criar sessão no provedor
         */
        public async Task<WhatsAppReturnModel<string>> CreateSession(CreateSessionRequest whatsAppNewSesssion)
        {
            // Because the method is async, an exception from GetProvider for an unsupported
            // provider is stored in the returned task and surfaces when the caller awaits it, not
            // at the call itself.
            return await GetProvider(whatsAppNewSesssion.Provider).CreateNewSession(whatsAppNewSesssion);
        }

        /*
         * Deletar sessão no provedor
         */
        public async Task<WhatsAppReturnModel> DeleteSession(WhatsAppBaseRequest whatsAppRequest)
        {
            return await GetProvider(whatsAppRequest.Provider).DeleteSession(whatsAppRequest);
        }

        /*
         * Verificar se sessão existe no provedor
         */
        public async Task<WhatsAppReturnModel<bool>> FindSession(WhatsAppBaseRequest whatsAppRequest)
        {
            return await GetProvider(whatsAppRequest.Provider).FindSession(whatsAppRequest);
        }

        /*
         * Pegar status da sessão no provedor
         */
        public async Task<WhatsAppReturnModel<SessionStatusReturnModel>> StatusSession(WhatsAppBaseRequest whatsAppRequest)
        {
            return await GetProvider(whatsAppRequest.Provider).StatusSession(whatsAppRequest);
        }

        /*
         * Pegar Sessions do provedor
         */
        public async Task<WhatsAppReturnModel<List<string>>> ListSessions(WhatsAppBaseRequest whatsAppRequest)
        {
            return await GetProvider(whatsAppRequest.Provider).ListSessions(whatsAppRequest);
        }

        /*
         * Enviar Mensagem
         */
        public async Task<WhatsAppReturnModel> SendMessage(MessageTextRequestModel messageModel)
        {
            // The provider is read from the message model itself, so each send can target a
            // different provider.
            return await GetProvider(messageModel.Provider).SendMessage(messageModel);
        }

        /*
         * Enviar Imagem
         */
        public async Task<WhatsAppReturnModel> SendImage(MessageImageRequestModel messageModel)
        {
            return await GetProvider(messageModel.Provider).SendImage(messageModel);
        }

        /*
         * Enviar Documento
         */
        public async Task<WhatsAppReturnModel> SendDocument(MessageDocumentRequestModel messageModel)
        {
            return await GetProvider(messageModel.Provider).SendDocument(messageModel);
        }

        /*
         * Ajustar os providers WhatsApp
         */
        private IProviderWhatsApp GetProvider(ProviderWhatsAppEnum provider)
        {
            // Builds a new provider object on every call: CreateSession followed by SendMessage
            // for UltraMsg uses two separate UltraMsgService instances.
            switch (provider)
            {
                case ProviderWhatsAppEnum.UltraMsg:
                    return new UltraMsgService();
                case ProviderWhatsAppEnum.WhatsGW:
                    return new WhatsGWService();
                case ProviderWhatsAppEnum.BaileysApi:
                    return new BaileysApiService();
                default:
                    // Any enum value without a case, including a number cast to the enum, ends
                    // here; String.Format puts its name or number into the message.
                    throw new InvalidOperationException(String.Format("Provedor {0} não suportado!", provider));
            }
        }
    }

    internal class WhatsAppServiceExemplosDeUso
    {
        public WhatsAppServiceExemplosDeUso()
        {
        }
    }

}
