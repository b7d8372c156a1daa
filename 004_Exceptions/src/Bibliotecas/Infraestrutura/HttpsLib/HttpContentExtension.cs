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
            var proxyedContent = new StreamContent(new LibStreamHttpClient(stream, libResponse));

            JaldaTo.IEnumerableTypedExtension.ForEach(pOriginalContent.Headers, h =>
            {
                proxyedContent.Headers.TryAddWithoutValidation(h.Key, h.Value);
            });

            return proxyedContent;
        }

        public static async Task<string> ReadStringParts(this HttpContent content)
        {
            var mt = content.Headers.GetContentType();
            if (content.Headers.IsStringContentType() == true)
            {
                return await content.ReadAsStringAsync();
            }
            else if (content is MultipartFormDataContent mtpfrmdata)
            {
                var contents = await mtpfrmdata.SelectAsync(async part =>
                {
                    var p1 = part.Headers.GetContentType();
                    var p2 = (part.Headers.ContentDisposition)?.ToString();
                    var p3 = part.Headers.IsStringContentType() == true ?
                     await part.ReadAsStringAsync() : null;

                    return (
                        ContentType: p1,
                        ContentDisposition: p2,
                        Body: p3
                    );
                });
                return string.Join("\n---------------------------------\n\n", contents.Select(p => $"Content-Type: {p.ContentType}\nContent-Disposition: {p.ContentDisposition}\nBody: {p.Body}"));
            }

            return mt ?? "";
        }
    }
}
