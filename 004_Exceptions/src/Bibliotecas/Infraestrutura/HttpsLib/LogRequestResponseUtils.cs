/*
 * Builds LogRequest and LogResponse snapshots of an HTTP exchange and attaches them to exceptions
 * under the "HTTP_LOG_REQUEST" Data key. Header snapshots are synchronous; body snapshots read the
 * content through the HttpsLib readers and turn ObjectDisposedException into placeholder text. For
 * a LibHttpResponseMessage, the log it already carries is reused and only its empty request or
 * response parts are filled in.
 */
using JaldaTo.Utils.LibHttps.Models;
using JaldaTo.Utils.LibHttps.Overrides;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace JaldaTo
{
    public static class LogRequestResponseUtils
    {
        public static LogRequest GetLogRequestHeader(this HttpRequestMessage pRequest)
        {
            return new LogRequest
            {
                Method = pRequest.Method.Method,
                Url = pRequest.RequestUri?.ToString() ?? "",
                Headers = pRequest.GetHeadersDictionary().ToDictionary(d => d.Key, d => d.Value.JoinToString(", "))
            };
        }

        public static async Task<string> GetLogRequestBody(this HttpRequestMessage pRequest)
        {
            try
            {
                return await pRequest.ReadStringPartsRequest();
            }
            catch (ObjectDisposedException)
            {
                return "Request disposed";
            }
        }

        public static async Task<LogRequest> GetLogRequest(this HttpRequestMessage pRequest)
        {
            var retorno = pRequest.GetLogRequestHeader();
            retorno.Body = await pRequest.GetLogRequestBody();
            return retorno;
        }

        public static LogResponse GetLogResponseHeader(this HttpResponseMessage pResponse)
        {
            return new LogResponse
            {
                StatusCode = (int)pResponse.StatusCode,
                Headers = pResponse.GetHeadersDictionary().ToDictionary(d => d.Key, d => d.Value.JoinToString(", "))
            };
        }

        public static async Task<string> GetLogResponseBody(this HttpResponseMessage pResponse)
        {
            try
            {
                return await pResponse.ReadStringPartsResponse();
            }
            catch (ObjectDisposedException)
            {
                return "Response disposed";
            }
        }

        public static async Task<LogResponse> GetLogResponse(this HttpResponseMessage pResponse)
        {
            var retorno = pResponse.GetLogResponseHeader();
            retorno.Body = await pResponse.GetLogResponseBody();
            return retorno;
        }

        public static LogRequestResponse GetLogRequestResponseHeader(this HttpResponseMessage pResponse)
        {
            var retorno = new LogRequestResponse();

            if (pResponse is LibHttpResponseMessage libHttpResponseMessage)
            {
                // Starts from the log the message already holds, so parts filled in earlier are
                // kept.
                retorno = libHttpResponseMessage.LogRequestResponse;
            }

            if (retorno.Request.IsEmpty())
            {
                // Stays null when the response has no RequestMessage.
                retorno.Request = pResponse.RequestMessage?.GetLogRequestHeader();
            }

            if (retorno.Response.IsEmpty())
            {
                retorno.Response = pResponse.GetLogResponseHeader();
            }

            return retorno;
        }

        public static async Task<LogRequestResponse> GetLogRequestResponse(this HttpResponseMessage pResponse)
        {
            var retorno = pResponse.GetLogRequestResponseHeader();

            // Only the response body is read here; the request part keeps whatever body it already
            // had.
            if (retorno.Response.Body.IsEmpty())
            {
                retorno.Response.Body = await pResponse.GetLogResponseBody();
            }

            return retorno;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously; it stores header data only and returns
        /// the same exception it was given.
        /// </summary>
        public static async Task<Exception> AddLogRequestHeaderInException(this HttpResponseMessage response, Exception ex)
        {
            ex.Data["HTTP_LOG_REQUEST"] = response.GetLogRequestResponseHeader();
            return ex;
        }

        public static async Task<Exception> AddLogRequestInException(this HttpResponseMessage response, Exception ex)
        {
            // Uses the same key as the header-only variant, so a later call replaces the earlier
            // entry.
            ex.Data["HTTP_LOG_REQUEST"] = await response.GetLogRequestResponse();
            return ex;
        }
    }
}
