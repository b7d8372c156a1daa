namespace JaldaTo.Utils.Http
{
    /// <summary>Names of the clients of the obsolete <see cref="HttpClients.HttpClientFactory"/>.</summary>
    public static class HttpEnum
    {
        public const string API = "API";
    }
}
