/*
 * The WhatsApp providers available to choose from.
 */
namespace JaldaTo.Integrations.WhatsApp.Providers
{
    public enum ProviderWhatsAppEnum
    {
        UltraMsg,
        WhatsGW,
        BaileysApi
    }
}
