/*
 * Request to send a plain text message to one phone number.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class MessageTextRequestModel : WhatsAppBaseRequest
    {
        public string PhoneNumber { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
