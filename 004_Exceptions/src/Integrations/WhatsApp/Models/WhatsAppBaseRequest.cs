/*
 * Common part of every WhatsApp request: which provider to use and its credentials.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    using JaldaTo.Integrations.WhatsApp.Providers;

    public class WhatsAppBaseRequest
    {
        public ProviderWhatsAppEnum Provider { get; set; }
        public WhatsAppAuthentication Authentication { get; set; } = new();
    }
}
