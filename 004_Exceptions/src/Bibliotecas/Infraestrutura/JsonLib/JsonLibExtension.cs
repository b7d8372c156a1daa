/*
 * Central JSON helpers over System.Text.Json with settable static default options, which every
 * call falls back to when it gets null options. Deserializers return the type's default for empty
 * input, and on failure they add the input under the "Json" Data key and rethrow; serializers
 * write to a string or a stream.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JaldaTo
{
    public static class JsonLib
    {
        /// <summary>
        /// Static initializers run in textual order, so this value is already assigned when the
        /// option properties below are built.
        /// </summary>
        public static JsonNamingPolicy DefaultNamingPolicy { get; set; } = JsonNamingPolicy.CamelCase;

        #region SerializerOptions

        /// <summary>
        /// The setters are public and static, so replacing an instance changes every later call
        /// that relies on the default.
        /// </summary>
        public static JsonSerializerOptions DefaultOptions { get; set; } = new JsonSerializerOptions().SetDefaultOptions();

        public static JsonSerializerOptions DefaultApiRequestResponseOptions { get; set; } = new JsonSerializerOptions().SetDefaultApiRequestResponseOptions();

        public static JsonSerializerOptions DefaultPDVOptions { get; set; } = new JsonSerializerOptions().SetDefaultPDVOptions();

        public static JsonSerializerOptions DefaultHttpClientOptions { get; set; } = new JsonSerializerOptions().SetDefaulHttpClientOptions();

        #endregion SerializerOptions

        public static T JsonDeserialize<T>(this string json, JsonSerializerOptions? options = null)
        {
            if (json.IsEmpty())
            {
                // This is null for a reference type and 0 for int, so an empty body looks the same
                // as a JSON null or zero.
                return default;
            }

            try
            {
                return JsonSerializer.Deserialize<T>(json, options ?? DefaultOptions);
            }
            catch (Exception ex)
            {
                // Keeps the raw JSON on the exception for whoever handles it; throw; preserves the
                // original stack trace.
                ex.Data.Add("Json", json);
                throw;
            }
        }

        public static object JsonDeserialize(this string json, Type type, JsonSerializerOptions? options = null)
        {
            if (json.IsEmpty())
            {
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize(json, type, options ?? DefaultOptions);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Json", json);
                throw;
            }
        }

        public static Task<T> JsonDeserializeAsync<T>(this string json)
        {
            // Converts with ToStream and calls the stream overload with default options and no
            // cancellation.
            return json.ToStream().JsonDeserializeAsync<T>();
        }
        public static async Task<T> JsonDeserializeAsync<T>(this Stream json, JsonSerializerOptions? options = null, CancellationToken cancel = default)
        {
            if (json.IsEmpty())
            {
                return default;
            }

            try
            {
                return await JsonSerializer.DeserializeAsync<T>(json, options ?? DefaultOptions, cancel);
            }
            catch (Exception ex)
            {
                // Here the stream object itself, not its text, is stored under "Json".
                ex.Data.Add("Json", json);
                throw;
            }
        }

        public static string JsonSerialize<T>(this T value, JsonSerializerOptions? options = null)
        {
            // Serializes by the static type T, so when T is a base class only that type's members
            // are written; the Type overload lets the caller choose the type.
            return JsonSerializer.Serialize<T>(value, options ?? DefaultOptions);
        }

        public static string JsonSerialize(this object value, Type pType, JsonSerializerOptions? options = null)
        {
            return JsonSerializer.Serialize(value, pType, options ?? DefaultOptions);
        }

        public static async Task JsonSerializeIntoStreamAsync<T>(this Stream destino, T value, JsonSerializerOptions? options = null, CancellationToken cancel = default)
        {
            await value.JsonSerializeAsync(destino, options ?? DefaultOptions, cancel);
        }

        public static async Task JsonSerializeAsync<T>(this T value, Stream destino, JsonSerializerOptions? options = null, CancellationToken cancel = default)
        {
            await JsonSerializer.SerializeAsync<T>(destino, value, options ?? DefaultOptions, cancel);
        }

        public static async Task<string> JsonSerializeAsync<T>(this T value, JsonSerializerOptions? options = null, CancellationToken cancel = default)
        {
            using var stream = new MemoryStream();
            await value.JsonSerializeAsync(stream, options ?? DefaultOptions, cancel);
            // Rewinds after writing; otherwise the reader starts at the end and returns an empty
            // string.
            stream.Position = 0;
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }
    }
}
