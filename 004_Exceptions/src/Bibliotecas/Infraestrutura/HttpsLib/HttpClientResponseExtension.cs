/*
 * Response-side counterpart of the request helpers: reads header metadata and body text, and when
 * a body read or JSON parse fails it attaches an HTTP log to the exception before rethrowing.
 * ReadAs reads the body through ReadStringResponse, so a read failure carries the header-only log
 * and a parse failure carries the log that includes the response body.
 */
using JaldaTo.Utils.LibHttps.Extensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JaldaTo
{
    public static class HttpClientResponseExtension
    {
        public static bool IsStringResponse(this HttpResponseMessage pResponse)
        {
            if (pResponse.Content.Headers.IsStringContentType()==true || pResponse.Headers.IsStringContentType()==true)
            {
                return true;
            }
            if (pResponse.Content is StringContent)
            {
                return true;
            }
            return false;
        }

        public static long GetContentLenght(this HttpResponseMessage pResponse)
        {
            return
                pResponse.Content.Headers.GetContentLenght()
                ?? pResponse.Headers.GetContentLenght()
                ?? 0;
        }

        public static string GetContentType(this HttpResponseMessage pResponse)
        {
            return
                pResponse.Content.Headers.GetContentType()
                ?? pResponse.Headers.GetContentType()
                ?? "";
        }


        public static async Task<string> ReadStringResponse(this HttpResponseMessage pResponse)
        {
            try
            {
                return await pResponse.Content.ReadAsStringAsync();
            }
            catch (System.Exception ex)
            {
                // Stores the request/response header log in ex.Data, then rethrows with throw; so
                // the original stack trace is kept; the body is left out because reading it is the
                // step that failed.
                await pResponse.AddLogRequestHeaderInException(ex);
                throw;
            }
        }

        public static async Task<string> ReadStringPartsResponse(this HttpResponseMessage pResponse)
        {
            try
            {
                return await pResponse.Content.ReadStringParts();
            }
            catch (System.Exception ex)
            {
                await pResponse.AddLogRequestHeaderInException(ex);
                throw;
            }
        }

        public static Dictionary<string, IEnumerable<string>> GetHeadersDictionary(this HttpResponseMessage pResponse)
        {
            var retorno =
                pResponse.Content?.Headers.GetHeadersDictionary()
                ?? new Dictionary<string, IEnumerable<string>>();

            // Content headers take precedence: a response header whose key is already present is
            // dropped, not merged.
            foreach (var item in pResponse.Headers.GetHeadersDictionary())
            {
                if (!retorno.ContainsKey(item.Key))
                {
                    retorno.Add(item.Key, item.Value);
                }
            }

            return retorno;

        }

        public static async Task<TResponseBody> ReadAs<TResponseBody>(this HttpResponseMessage response)
        {
            // The body is read outside the try, so a read failure is handled by
            // ReadStringResponse's own catch and is not logged a second time here.
            var jsonBody = await response.ReadStringResponse();
            try
            {
                return jsonBody.JsonDeserialize<TResponseBody>();
            }
            catch (System.Exception ex)
            {
                // A parse failure gets the full log, including the response body, under the same
                // Data key, replacing any value stored there earlier.
                await response.AddLogRequestInException(ex);
                throw;
            }
        }


        /// <summary>
        /// Same as the overload above but passes options through; null makes JsonDeserialize use
        /// JsonLib.DefaultOptions.
        /// </summary>
        public static async Task<TResponseBody> ReadAs<TResponseBody>(this HttpResponseMessage response, System.Text.Json.JsonSerializerOptions? options)
        {
            var jsonBody = await response.ReadStringResponse();
            try
            {
                return jsonBody.JsonDeserialize<TResponseBody>(options);
            }
            catch (System.Exception ex)
            {
                await response.AddLogRequestInException(ex);
                throw;
            }
        }
    }
}
