/*
 * A logged response: status code, one string per header, and optional body text.
 */
namespace JaldaTo.Utils.LibHttps.Models
{
    public class LogResponse
    {
        public int StatusCode { get; set; }
        public Dictionary<string, string> Headers { get; set; } = new();
        public string? Body { get; set; }
    }
}
