namespace JaldaTo.Valmelor_Api
{
    /// <summary>Gives the API address to <see cref="LibHttpApi"/> (a handler that is also an <see cref="IHttpNestedClientHandler"/> runs around each request).</summary>
    public interface IHttpApiHandler
    {
        /// <summary>
        /// A null result makes LibHttpApi.NewClient throw InvalidOperationException.
        /// </summary>
        Task<string> GetUrlApi();
    }
}
