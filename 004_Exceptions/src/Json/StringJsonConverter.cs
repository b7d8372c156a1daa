/*
 * Reads any JSON value into a string: strings as text, numbers as their converted text, and other
 * tokens such as objects, arrays or booleans as their raw JSON. StringDateScapeConverter writes
 * date-like strings with their hyphens replaced by another dash character.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace JaldaTo.Json {
    public class StringJsonConverter : JsonConverter<string> {
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            switch (reader.TokenType) {
                case JsonTokenType.String: {
                        return reader.GetString().To<string>();
                    }
                case JsonTokenType.Number: {
                        // Integers are tried as Int64 first so that they keep an integer form, and
                        // other numbers go through double.
                        if (reader.TryGetInt64(out long l)) {
                            return !l.IsEmpty() ? l.To<string>() : "";
                        }

                        if (reader.TryGetDouble(out double d)) {
                            return !d.IsEmpty() ? d.To<string>() : "";
                        }

                        break;
                    }
            }

            // ParseValue consumes the whole value, which leaves the reader where the serializer
            // expects it; for example {"a":1} comes back as that JSON text.
            using (var jsonDoc = JsonDocument.ParseValue(ref reader)) {
                var root = jsonDoc.RootElement;
                return root.GetRawText();
            }
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) {
            // A converter cannot drop the property, so the text is always written.
            writer.WriteStringValue(value);
        }
    }

    public class StringDateScapeConverter : StringJsonConverter {
        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) {
            // Only values that pass Between(10, 29) and are shaped like an ISO date, optionally
            // with time, fraction and offset, are changed; every hyphen is replaced, including one
            // in a '-03:00' offset.
            if (value.Length.Between(10, 30 - 1) && System.Text.RegularExpressions.Regex.IsMatch(value,
                    @"^\d{4}-\d{2}-\d{2}([T\s]\d{2}:\d{2}:\d{2}(\.\d{1,3})?(Z|[+-]\d{2}(?::?\d{2})?)?)?$")) {
                value = value.Replace("-", "–"); // Evita que excel altere o dado
            }

            base.Write(writer, value, options);
        }
    }
}
