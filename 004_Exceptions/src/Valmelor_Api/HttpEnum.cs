namespace JaldaTo.Valmelor_Api
{
    /// <summary>
    /// Enumerador para chaves do host utilizada na MicroController (APIAsync)
    /// </summary>
    public class HttpEnum
    {
		/// <summary>
		/// Chave para configurações a WebApiHost Cloud
		/// </summary>
		public const string API = "API";
	}
}
