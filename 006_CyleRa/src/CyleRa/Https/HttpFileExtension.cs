/*
 * Uploads a local file as a multipart form post under the field name "file", sending the given
 * path as the filename, and returns the server's response.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CyleRa.Https
{
    public static class HttpFileExtension
    {
        public static async Task<HttpResponseMessage> PostUploadAsync(this HttpClient pHttpClient, string requestUri, string pArquivo)
        {
            // The stream must stay open until PostAsync finishes, because the content is read from
            // it during the send.
            using (var stream = System.IO.File.OpenRead(pArquivo))
            using (var streamContent = new StreamContent(stream))
            {
                MultipartFormDataContent formData = new MultipartFormDataContent
                    {
                        { streamContent, "file", pArquivo }
                    };

                HttpResponseMessage response = await pHttpClient.PostAsync(requestUri, formData);

                stream.Close();

                return response;
            }
        }
    }
}
