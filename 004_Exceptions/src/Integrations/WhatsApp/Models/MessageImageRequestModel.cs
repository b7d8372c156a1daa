/*
 * Request to send an image, carried as Base64 text, with a caption and file name, to one phone
 * number.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class MessageImageRequestModel : WhatsAppBaseRequest
    {
        public string PhoneNumber { get; set; } = "";
        public string BodyBase64 { get; set; } = "";
        public string Caption { get; set; } = "";
        public string FileName { get; set; } = "";
    }
}
