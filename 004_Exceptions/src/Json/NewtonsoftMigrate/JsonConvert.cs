/*
 * Offers SerializeObject and DeserializeObject with Newtonsoft-style settings and forwards each
 * call to JsonLib. The settings become System.Text.Json options built from a copy of
 * JsonLib.DefaultOptions, so changes never alter the shared defaults; when no settings are given,
 * null options are passed.
 */
using System;
using System.Text.Json;
namespace JaldaTo.Json.NewtonsoftMigrate {
    public static class JsonConvert {
        public static string SerializeObject(object value, JsonSerializerSettings JsonSerializerSettings = null) {
            return JsonLib.JsonSerialize(value, JsonSerializerSettings?.ToJsonSerializerOptions());
        }

        public static T DeserializeObject<T>(string value, JsonSerializerSettings JsonSerializerSettings = null) {
            return JsonLib.JsonDeserialize<T>(value, JsonSerializerSettings?.ToJsonSerializerOptions());
        }

        public static object DeserializeObject(string value, Type pType, JsonSerializerSettings JsonSerializerSettings = null) {
            return JsonLib.JsonDeserialize(value, pType, JsonSerializerSettings?.ToJsonSerializerOptions());
        }
    }

    public class JsonSerializerSettings {
        public NullValueHandling? NullValueHandling;

        public JsonSerializerOptions ToJsonSerializerOptions() {
            var options = new JsonSerializerOptions(JsonLib.DefaultOptions);

            // Only NullValueHandling Ignore changes anything, and it leaves null properties out
            // when writing.
            if (NullValueHandling.GetValueOrDefault() == NewtonsoftMigrate.NullValueHandling.Ignore) {
                options.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
            }

            return options;
        }
    }
}
