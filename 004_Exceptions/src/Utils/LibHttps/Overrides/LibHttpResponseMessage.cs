using System.Net;
using JaldaTo.Utils.LibHttps.Models;

namespace JaldaTo.Utils.LibHttps.Overrides
{
    /// <summary>An answer of a <see cref="LibHttpClient"/>, carrying the log of its request and response.</summary>
    public class LibHttpResponseMessage : HttpResponseMessage
    {
        public LogRequestResponse LogRequestResponse { get; set; } = new();

        public LibHttpResponseMessage(HttpStatusCode statusCode) : base(statusCode) { }
    }
}
