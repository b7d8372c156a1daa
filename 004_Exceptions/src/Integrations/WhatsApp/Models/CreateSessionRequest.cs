/*
 * Request to create a named session with the chosen WhatsApp provider.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class CreateSessionRequest : WhatsAppBaseRequest
    {
        public string SessionName { get; set; } = "";
    }
}
