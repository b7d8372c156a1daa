/*
 * Adds typed GET, POST and PUT calls to any HttpClient. A body is turned into JSON content unless
 * it already is an HttpContent, the base client's method sends it, and ReadBody turns the answer
 * into the requested type. Options(client) picks the serializer options for both writing the body
 * and reading the answer, so a LibHttpClient's own JsonOptions apply in both directions.
 */
using System.Text;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Utils.HttpClients
{
    /// <summary>
    /// Typed JSON calls on any HttpClient (the app's callers hold LibHttpApi's client as HttpClient): the body goes as JSON,
    /// the answer is read as <c>T</c> with <see cref="JsonLib.DefaultHttpClientOptions"/> (or the LibHttpClient's options).
    /// </summary>
    public static class HttpClientJsonExtension
    {
        /// <summary>
        /// A LibHttpClient's own JsonOptions win; any other client, or a null JsonOptions, falls
        /// back to JsonLib.DefaultHttpClientOptions.
        /// </summary>
        private static System.Text.Json.JsonSerializerOptions Options(HttpClient client) =>
            (client as LibHttpClient)?.JsonOptions ?? JsonLib.DefaultHttpClientOptions;

        /// <summary>
        /// An HttpContent body passes through untouched, so form or stream content can use these
        /// JSON methods; any other value is serialized and sent as UTF-8 application/json.
        /// </summary>
        public static HttpContent ToJsonContent<TIn>(TIn body, System.Text.Json.JsonSerializerOptions? options = null) =>
            body as HttpContent ?? new StringContent(JsonLib.JsonSerialize(body, options ?? JsonLib.DefaultHttpClientOptions), Encoding.UTF8, "application/json");

        public static async Task<T> GetAsync<T>(this HttpClient client, string requestUri, CancellationToken cancellationToken = default)
        {
            // The response is disposed when this method returns, so ReadBody has to finish reading
            // the body first; no status check is made here.
            using var response = await client.GetAsync(requestUri, cancellationToken);
            return await ReadBody<T>(client, response);
        }

        public static async Task<TOut> PostAsync<TIn, TOut>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
        {
            using var response = await client.PostAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);
            return await ReadBody<TOut>(client, response);
        }

        public static async Task<TOut> PutAsync<TIn, TOut>(this HttpClient client, string requestUri, TIn body, CancellationToken cancellationToken = default)
        {
            using var response = await client.PutAsync(requestUri, ToJsonContent(body, Options(client)), cancellationToken);
            return await ReadBody<TOut>(client, response);
        }

        private static async Task<T> ReadBody<T>(HttpClient client, HttpResponseMessage response)
        {
            // A string result is read as raw body text instead of being deserialized; the cast
            // through object is needed because T is generic.
            if (typeof(T) == typeof(string))
                return (T)(object)await response.ReadStringResponse();
            // The null-forgiving operator only quiets the compiler; whatever ReadAs returns, null
            // included, is passed on.
            return (await response.ReadAs<T>(Options(client)))!;
        }
    }
}
