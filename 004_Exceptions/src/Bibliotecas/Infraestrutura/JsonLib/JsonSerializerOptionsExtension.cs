using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using JaldaTo.Json;

namespace JaldaTo
{
    /// <summary>
    /// Builds the option presets of JsonLib. Each preset applies these settings to a fresh
    /// instance.
    /// </summary>
    public static class JsonSerializerOptionsExtension
    {
        /// <summary>The options of <see cref="JsonLib.DefaultOptions"/>: property names as written, case-insensitive reading,
        /// numbers and strings accepted either way, cycles ignored, unescaped accents.</summary>
        public static JsonSerializerOptions SetDefaultOptions(this JsonSerializerOptions options)
        {
            options.PropertyNameCaseInsensitive = true;
            options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            // Accents and characters such as < and > are written unescaped, so the output is not
            // HTML-escaped.
            options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            // A repeated reference is written as null instead of throwing.
            options.ReferenceHandler = ReferenceHandler.IgnoreCycles;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            options.AllowTrailingCommas = true;
            // Every call adds the converters again. Call this once per instance, before first use.
            options.Converters.Add(new NumberJsonConvert());
            options.Converters.Add(new StringJsonConverter());
            return options;
        }

        /// <summary>For API requests and answers: the defaults, nulls left out.</summary>
        public static JsonSerializerOptions SetDefaultApiRequestResponseOptions(this JsonSerializerOptions options)
        {
            options.SetDefaultOptions();
            // Applies to writing only; nulls in the input are still read.
            options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            return options;
        }

        /// <summary>For point-of-sale files: the defaults with camelCase names (<see cref="JsonLib.DefaultNamingPolicy"/>).</summary>
        public static JsonSerializerOptions SetDefaultPDVOptions(this JsonSerializerOptions options)
        {
            options.SetDefaultOptions();
            // Only this preset renames properties; the others write names as declared.
            options.PropertyNamingPolicy = JsonLib.DefaultNamingPolicy;
            return options;
        }

        /// <summary>For <see cref="Utils.LibHttps.Overrides.LibHttpClient"/> bodies: the defaults.</summary>
        public static JsonSerializerOptions SetDefaulHttpClientOptions(this JsonSerializerOptions options) => options.SetDefaultOptions();
    }
}
