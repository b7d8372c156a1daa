/*
 * Lets long, int, decimal, float and double be read from JSON numbers or from numeric strings. The
 * factory builds one NumberJsonConvertInternal<T> for each type by reflection. Read converts
 * through the TryTo extension and wraps any failure in a JsonException that names the token and
 * the value.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace JaldaTo.Json {
    public class NumberJsonConvert : JsonConverterFactory {
        public override bool CanConvert(Type typeToConvert) {
            return typeToConvert.InList(typeof(long), typeof(int), typeof(decimal), typeof(float), typeof(double));
        }
        public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options) {
            // MakeGenericType closes the nested converter over the requested type, and its public
            // parameterless constructor is then invoked.
            return (JsonConverter) Activator.CreateInstance(
                typeof(NumberJsonConvertInternal<>).MakeGenericType(type),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null,
                null,
                null
            );
        }

        public class NumberJsonConvertInternal<T> : JsonConverter<T> {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
                try {
                    switch (reader.TokenType) {
                        case JsonTokenType.String: {
                                // A quoted number such as "42" is parsed from its text; a string
                                // that does not convert falls through to the
                                // NotSupportedException.
                                if (reader.GetString().TryTo<T>(out var resultParser)) {
                                    return resultParser;
                                }

                                break;
                            }
                        case JsonTokenType.Number: {
                                // Integers are tried as Int64 first; a number with a fraction, or
                                // one beyond the Int64 range, fails that step and is read as
                                // decimal instead.
                                if (reader.TryGetInt64(out var longValue) && longValue.TryTo<T>(out var resultLong)) {
                                    return resultLong;
                                }

                                if (reader.TryGetDecimal(out var decimalValue) && decimalValue.TryTo<T>(out var resultDecimal)) {
                                    return resultDecimal;
                                }

                                break;
                            }
                    }

                    // Reached for failed conversions and for tokens such as null, true or objects;
                    // the catch turns it into a JsonException that keeps it as the inner
                    // exception.
                    throw new NotSupportedException();
                } catch (Exception ex) {
                    throw ThrowJsonHelper.NewJsonException(ref reader, typeToConvert, ex);
                }
            }

            // Numbers are written as JSON numbers;
            // a double/float that is not finite (NaN, Infinity) has no JSON number form and is written as a string.
            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) {
                switch (value) {
                    case int i: writer.WriteNumberValue(i); break;
                    case long l: writer.WriteNumberValue(l); break;
                    case decimal m: writer.WriteNumberValue(m); break;
                    case double d when double.IsFinite(d): writer.WriteNumberValue(d); break;
                    case float f when float.IsFinite(f): writer.WriteNumberValue(f); break;
                    case double d: writer.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                    case float f: writer.WriteStringValue(f.ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                    // Writes null for a value that matches none of the cases above.
                    default: writer.WriteNullValue(); break;
                }
            }
        }
    }
}
