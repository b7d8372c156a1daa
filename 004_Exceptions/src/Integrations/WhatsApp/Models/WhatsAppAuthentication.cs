namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class WhatsAppAuthentication
    {
        public string ApiUrl { get; set; } = "";
        /// <summary>The account: instance id (UltraMsg), sender phone (WhatsGW), session id (Baileys).</summary>
        public string ApiUser { get; set; } = "";
        public string ApiKey { get; set; } = "";
    }
}
