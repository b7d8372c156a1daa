/*
 * Reads request metadata and body text for logging, checking the content headers before the
 * request's own headers and falling back to false, 0 or an empty string when neither has a value
 * or there is no content.
 */
using JaldaTo.Tasks;
using JaldaTo.Utils.LibHttps.Extensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JaldaTo
{
    public static class HttpClientRequestExtension
    {
        public static bool IsStringRequest(this HttpRequestMessage pRequest)
        {
            // Content is null-conditional, so a request without content yields null here, and the
            // == true test treats that as false instead of throwing.
            if (pRequest.Content?.Headers.IsStringContentType() == true || pRequest.Headers.IsStringContentType() == true)
            {
                return true;
            }
            // Falls back to the content's runtime type when no header marks the body as text.
            if (pRequest.Content is StringContent)
            {
                return true;
            }
            return false;
        }

        public static long GetContentLenght(this HttpRequestMessage pRequest)
        {
            return
                pRequest.Content?.Headers.GetContentLenght()
                ?? pRequest.Headers.GetContentLenght()
                ?? 0;
        }

        public static string GetContentType(this HttpRequestMessage pRequest)
        {
            return
                pRequest.Content?.Headers.GetContentType()
                ?? pRequest.Headers.GetContentType()
                ?? "";
        }


        public static async Task<string> ReadStringRequest(this HttpRequestMessage pRequest)
        {
            return await (pRequest.Content?.ReadAsStringAsync()).NullAwait() 
                ?? "";
        }

        public static async Task<string> ReadStringPartsRequest(this HttpRequestMessage pRequest)
        {
            return await (pRequest.Content?.ReadStringParts()).NullAwait()
                ?? "";
        }

        public static Dictionary<string, IEnumerable<string>> GetHeadersDictionary(this HttpRequestMessage pRequest)
        {
            var retorno =
                pRequest.Content?.Headers.GetHeadersDictionary()
                ?? new Dictionary<string, IEnumerable<string>>();

            // Content headers go in first, so when both sources carry the same key the content
            // header's values are kept and the request header is skipped.
            foreach (var item in pRequest.Headers.GetHeadersDictionary())
            {
                if (!retorno.ContainsKey(item.Key))
                {
                    retorno.Add(item.Key, item.Value);
                }
            }

            return retorno;
        }
    }
}
