/*
 * A non-generic base plus a generic subclass holding a typed Retorno value.
 */
namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class WhatsAppReturnModel
    {
    }

    public class WhatsAppReturnModel<T> : WhatsAppReturnModel
    {
        public T? Retorno { get; set; }
    }
}
