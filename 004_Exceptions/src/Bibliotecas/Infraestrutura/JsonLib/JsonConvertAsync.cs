/*
 * Obsolete async wrappers around the NewtonsoftMigrate JsonConvert calls; each one runs the
 * synchronous call on the thread pool through Task.Run, so the work leaves the caller's thread but
 * is not asynchronous I/O.
 */
using System;
using System.Threading.Tasks;

namespace JaldaTo
{
    [Obsolete("Utilize os métodos de extensão .JsonSerialize e .JsonDeserialize")]
    public static class JsonConvertAsync
    {
        public static async Task<string> SerializeObjectAsync(object value, JaldaTo.Json.NewtonsoftMigrate.JsonSerializerSettings? settings = null)
        {
            return await Task.Run(() =>
            {
                return JaldaTo.Json.NewtonsoftMigrate.JsonConvert.SerializeObject(value, settings);
            });
        }

        public static async Task<T> DeserializeObjectAsync<T>(string value, JaldaTo.Json.NewtonsoftMigrate.JsonSerializerSettings? settings = null)
        {
            return await Task.Run(() =>
            {
                return JaldaTo.Json.NewtonsoftMigrate.JsonConvert.DeserializeObject<T>(value, settings);
            });
        }
    }
}
