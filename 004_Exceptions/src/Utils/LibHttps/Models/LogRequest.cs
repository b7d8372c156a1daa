/*
 * A logged request: method, URL, one string per header, and the body text when captured.
 */
namespace JaldaTo.Utils.LibHttps.Models
{
    public class LogRequest
    {
        public string Method { get; set; } = "";
        public string Url { get; set; } = "";
        public Dictionary<string, string> Headers { get; set; } = new();
        public string? Body { get; set; }
    }
}
