using JaldaTo.Exceptions;

namespace JaldaTo
{
    /// <summary>Settings of one client made by <see cref="LibHttp.NewClient"/>.</summary>
    public class LibHttpConfig
    {
        /// <summary>
        /// This is read when a config is created. Changing it later affects only configs created
        /// afterwards.
        /// </summary>
        public static TimeSpan DEFAULT_REQUEST_TIMEOUT { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>When true a non-2xx answer is returned as it is instead of thrown as <see cref="HttpException"/>.</summary>
        public bool NoValidateStatusCode { get; set; }
        /// <summary>
        /// Off by default, so Set-Cookie answers are neither kept nor sent back.
        /// </summary>
        public bool UseCookies { get; set; }
        /// <summary>
        /// When redirects are turned off, a 3xx answer is non-success and is thrown unless it is
        /// listed in InvalidStatusCodeIgnored.
        /// </summary>
        public bool AllowAutoRedirect { get; set; } = true;
        /// <summary>Sends "Cache-Control: no-cache".</summary>
        public bool NoCacheHandler { get; set; }
        /// <summary>Status codes that are not errors for this client (e.g. 302 with redirects off).</summary>
        public ICollection<int> InvalidStatusCodeIgnored { get; set; } = new List<int>();
        /// <summary>Time allowed for one request; negative or zero = no limit.</summary>
        public TimeSpan RequestTimeOut { get; set; } = DEFAULT_REQUEST_TIMEOUT;
        /// <summary>How many times a request marked <c>HTTP_RETRY_REQUESTED</c> is sent again.</summary>
        public int MaxRetries { get; set; } = 2;
    }
}
