namespace JaldaTo.Valmelor_Api
{
    /// <summary>Where the app keeps the API address and its login token.</summary>
    public interface IApiConfig
    {
        Task<string> GetToken();
        Task<int> GetTokenExpiration();
        Task<string> GetTokenKey();
        Task<string> GetUrlApi();
        Task SetToken(string pToken);
    }
}
