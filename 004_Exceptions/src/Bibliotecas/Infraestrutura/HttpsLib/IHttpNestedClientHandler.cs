using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo
{
    /// <summary>A step around every request of a <see cref="LibHttpClient"/>; lower <see cref="Order"/> runs outermost.</summary>
    public interface IHttpNestedClientHandler
    {
        decimal Order { get; }

        /// <summary>
        /// Calling sendAsync passes the request to the next handler. Returning without calling it
        /// skips the rest of the chain and the network send.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(
            Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync,
            HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken);
    }
}
