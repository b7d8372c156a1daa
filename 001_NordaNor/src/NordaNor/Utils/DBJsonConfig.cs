/*
 * Shared JSON serializer options, copied from JsonLib.DefaultOptions and changed so that
 * null-valued properties are omitted when writing.
 */
using Microsoft.EntityFrameworkCore;

using JaldaTo;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace NordaNor.Utils
{
    public static class DBJsonConfig
    {
        public static JsonSerializerOptions DefaultOptions { get; private set; }
            = new JsonSerializerOptions(JsonLib.DefaultOptions)
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
    }
}
