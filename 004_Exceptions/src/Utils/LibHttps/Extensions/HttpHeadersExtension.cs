/*
 * Reads content type, length and header values from request, response or content headers. Each
 * method looks first at the typed HttpContentHeaders properties and then at the raw header list,
 * so it works whichever collection holds the header.
 */
using System.Net.Http.Headers;

namespace JaldaTo.Utils.LibHttps.Extensions
{
    public static class HttpHeadersExtension
    {
        /// <summary>
        /// Matched as substrings of the lower-cased media type, so "application/problem+json" or
        /// "image/svg+xml" count as text.
        /// </summary>
        private static readonly string[] TextTypes = { "json", "xml", "html", "javascript", "x-www-form-urlencoded", "csv" };

        /// <summary>true for a text body, false for another declared type, null when no Content-Type.</summary>
        public static bool? IsStringContentType(this HttpHeaders headers)
        {
            var type = headers.GetContentType();
            if (type == null)
                return null;
            type = type.ToLowerInvariant();
            // E.g. "Application/JSON" lowers to "application/json" and contains "json", giving
            // true; "image/png" gives false.
            return type.StartsWith("text/") || TextTypes.Any(t => type.Contains(t));
        }

        public static long? GetContentLenght(this HttpHeaders headers)
        {
            if (headers is HttpContentHeaders ch && ch.ContentLength.HasValue)
                return ch.ContentLength;
            // Fallback for collections that are not content headers; a non-numeric first value
            // gives null.
            if (headers.TryGetValues("Content-Length", out var values) && long.TryParse(values.FirstOrDefault(), out var l))
                return l;
            return null;
        }

        public static string? GetContentType(this HttpHeaders headers)
        {
            if (headers is HttpContentHeaders ch && ch.ContentType != null)
                return ch.ContentType.MediaType;
            if (headers.TryGetValues("Content-Type", out var values))
                return values.FirstOrDefault()?.Split(';')[0].Trim();
            return null;
        }

        public static Dictionary<string, IEnumerable<string>> GetHeadersDictionary(this HttpHeaders headers)
        {
            // Keys compare case-insensitively, and values are copied into lists, so later changes
            // to the headers do not show.
            var d = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in headers)
                d[h.Key] = h.Value.ToList();
            return d;
        }
    }
}
