namespace JaldaTo.Valmelor_Api
{
    /// <summary>Where the app keeps the API address and its login token.</summary>
    public interface IApiConfig
    {
    }
}
