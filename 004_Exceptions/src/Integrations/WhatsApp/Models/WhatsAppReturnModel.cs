namespace JaldaTo.Integrations.WhatsApp.Models
{
    public class WhatsAppReturnModel
    {
        public bool Success { get; set; } = true;
        public string Message { get; set; } = "";
    }

    public class WhatsAppReturnModel<T> : WhatsAppReturnModel
    {
        public T? Retorno { get; set; }
    }
}
