/*
 * Pairs a logged request with its response; either may be null.
 */
namespace JaldaTo.Utils.LibHttps.Models
{
    public class LogRequestResponse
    {
        public LogRequest? Request { get; set; }
        public LogResponse? Response { get; set; }
    }
}
