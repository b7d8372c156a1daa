/*
 * Builds the JsonException that the converters raise, naming the token type, the target type and
 * the JSON value; the value is unescaped text for strings, property names and null, and raw UTF-8
 * bytes otherwise.
 */
using System;
using System.Text;
using System.Text.Json;
namespace JaldaTo.Json {
    internal static class ThrowJsonHelper {
        public static JsonException NewJsonException(ref Utf8JsonReader reader, Type typeToConvert, Exception ex = null) {
            string value = reader.TokenType == JsonTokenType.String || reader.TokenType == JsonTokenType.PropertyName || reader.TokenType == JsonTokenType.Null
                ? reader.GetString()
                : Encoding.UTF8.GetString(reader.ValueSpan.ToArray());
            return new JsonException($"Tipo {reader.TokenType} não conversível para {typeToConvert.Name} - Valor do JSON: {value}", ex);
        }
    }
}
