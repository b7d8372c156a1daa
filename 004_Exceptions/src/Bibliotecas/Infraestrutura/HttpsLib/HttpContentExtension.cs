/*
 * Helpers on HttpContent: one wraps a content's stream in a new StreamContent for proxying, the
 * other renders a body as loggable text. ReadStringParts reads only bodies whose headers mark them
 * as text, so binary payloads are described, not read.
 */
using JaldaTo.Tasks;
using JaldaTo.Utils.LibHttps.Extensions;
using JaldaTo.Utils.LibHttps.Overrides;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace JaldaTo
{
    public static class HttpContentExtension
    {
        public static async Task<StreamContent> CreateProxyContent(this HttpContent pOriginalContent, LibHttpResponseMessage? libResponse = null)
        {
            var stream = await pOriginalContent.ReadAsStreamAsync();
            stream.ResetStream();
            // The new content wraps this same stream object, and libResponse is passed along to
            // LibStreamHttpClient.
            var proxyedContent = new StreamContent(new LibStreamHttpClient(stream, libResponse));

            JaldaTo.IEnumerableTypedExtension.ForEach(pOriginalContent.Headers, h =>
            {
                // TryAddWithoutValidation copies each header's raw values and skips the format
                // checks that Add would apply.
                proxyedContent.Headers.TryAddWithoutValidation(h.Key, h.Value);
            });

            return proxyedContent;
        }

        public static async Task<string> ReadStringParts(this HttpContent content)
        {
            var contentType = content.Headers.GetContentType();
            if (content.Headers.IsStringContentType() == true)
            {
                return await content.ReadAsStringAsync();
            }
            else if (content is MultipartFormDataContent multipart)
            {
                var contents = await multipart.SelectAsync(async part =>
                {
                    var partContentType = part.Headers.GetContentType();
                    var partDisposition = part.Headers.ContentDisposition?.ToString();
                    // A non-text part gets a null body, which the interpolation below prints as
                    // nothing, so an image part ends in "Body: ".
                    var partBody = part.Headers.IsStringContentType() == true ?
                     await part.ReadAsStringAsync() : null;

                    return (
                        ContentType: partContentType,
                        ContentDisposition: partDisposition,
                        Body: partBody
                    );
                });
                return string.Join("\n---------------------------------\n\n", contents.Select(p => $"Content-Type: {p.ContentType}\nContent-Disposition: {p.ContentDisposition}\nBody: {p.Body}"));
            }

            // Neither text nor multipart: only the content type is returned, or an empty string if
            // there is none.
            return contentType ?? "";
        }
    }
}
