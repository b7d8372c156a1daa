/*
 * Result of a session status query: whether it is active, plus a status text.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class SessionStatusReturnModel
    {
        public bool Active { get; set; }
        public string Status { get; set; } = "";
    }
}
