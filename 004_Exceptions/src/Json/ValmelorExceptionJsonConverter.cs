/*
 * Converts exception types to and from JSON objects for System.Text.Json. Props builds the
 * property list by reflection, and both Read and Write use it, so names match in both directions.
 * Write emits each property through WriteValue, which turns dictionaries into nested objects and
 * falls back to ToString when a value cannot be serialized. Read creates the exception with its
 * parameterless constructor and sets each matching writable property, skipping the rest.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JaldaTo.Json
{
    /// <summary>
    /// JSON form of the JaldaTo exceptions: their own public properties (JsonPropertyName honoured, JsonIgnore and
    /// System.Exception's members left out); reading fills the same properties, ignoring unknown ones.
    /// </summary>
    public class ValmelorExceptionJsonConverter<T> : JsonConverter<T> where T : Exception
    {
        /// <summary>
        /// Drops indexers and anything declared by System.Exception or overriding one of its
        /// getters, so overrides of Message or StackTrace are excluded too. Names equal apart from
        /// case collapse to the first one found.
        /// </summary>
        private static List<(string Name, PropertyInfo Prop)> Props(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0
                            && p.DeclaringType != typeof(Exception)
                            && p.GetCustomAttribute<JsonIgnoreAttribute>() == null
                            && p.GetMethod?.GetBaseDefinition().DeclaringType != typeof(Exception))
                .Select(p => (p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? p.Name, p))
                .GroupBy(x => x.Item1, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null gives a null exception.
            if (reader.TokenType == JsonTokenType.Null)
                return null;
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Objeto esperado para {typeToConvert.Name}");
            // Needs a public parameterless constructor; without one, CreateInstance throws.
            var result = (T)Activator.CreateInstance(typeToConvert)!;
            var props = Props(typeToConvert);
            // Each pass reads one property name, then its value, until the closing brace.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return result;
                // Only names reach here, because each value is consumed whole by Skip or
                // Deserialize.
                var name = reader.GetString() ?? "";
                reader.Read();
                // Matching ignores case, so "errorType" and "ErrorType" hit the same entry.
                var found = props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                // When no name matched, found is the default tuple and Prop is null.
                var prop = found.Prop;
                // Unknown properties, read-only ones and those without a public setter are skipped
                // along with their whole value.
                if (prop == null || prop.SetMethod == null || !prop.SetMethod.IsPublic)
                {
                    reader.Skip();
                    continue;
                }
                // A property typed as the non-generic IDictionary is read as Dictionary<string,
                // object?>, since the interface cannot be instantiated.
                var targetType = prop.PropertyType == typeof(IDictionary) ? typeof(Dictionary<string, object?>) : prop.PropertyType;
                var value = JsonSerializer.Deserialize(ref reader, targetType, options);
                // A JSON null is assigned only to reference-type properties. Value-type ones,
                // nullable ones included, keep their current value.
                if (value != null || !prop.PropertyType.IsValueType)
                    prop.SetValue(result, value);
            }
            // Reached when the input ends before the closing brace.
            throw new JsonException("JSON incompleto");
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Uses the runtime type, so a subclass's extra properties are written even when T is a
            // base type.
            foreach (var (name, prop) in Props(value.GetType()))
            {
                object? v;
                // A getter that throws leaves that property out instead of failing the whole
                // write.
                try { v = prop.GetValue(value); }
                catch { continue; }
                writer.WritePropertyName(name);
                WriteValue(writer, v, options);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes a value recursively: null, a dictionary, or anything System.Text.Json can
        /// serialize.
        /// </summary>
        private static void WriteValue(Utf8JsonWriter writer, object? v, JsonSerializerOptions options)
        {
            if (v == null)
            {
                writer.WriteNullValue();
                return;
            }
            // Any IDictionary becomes a JSON object keyed by each key's ToString, a null key
            // giving an empty name. Values recurse, so nested dictionaries nest.
            if (v is IDictionary dic)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry e in dic)
                {
                    writer.WritePropertyName(e.Key?.ToString() ?? "");
                    WriteValue(writer, e.Value, options);
                }
                writer.WriteEndObject();
                return;
            }
            JsonElement element;
            try
            {
                // Serializing to an element first means a failure leaves nothing half-written on
                // the writer.
                element = JsonSerializer.SerializeToElement(v, v.GetType(), options);
            }
            catch (Exception)
            {
                // A value that cannot be serialized is written as its ToString text.
                writer.WriteStringValue(v.ToString());
                return;
            }
            element.WriteTo(writer);
        }
    }
}
