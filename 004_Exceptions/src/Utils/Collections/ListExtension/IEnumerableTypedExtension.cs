// Gap filled: the general extension methods (emptiness, types, streams, resources, collections, dictionaries, tasks over
// collections, JSON option setters) that JaldaTo and its callers use but the first commit lacks.
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using JaldaTo.Json;

namespace JaldaTo
{
    public static partial class ObjectExtension
    {
        /// <summary>
        /// True for null, blank text, zero numbers, default values (DateTime.MinValue, Guid.Empty, false),
        /// empty collections and dictionaries, and empty seekable streams.
        /// </summary>
        public static bool IsEmpty<T>([System.Diagnostics.CodeAnalysis.NotNullWhen(false)] this T? pValor)
        {
            object? o = pValor;
            switch (o)
            {
                case null:
                    return true;
                case string s:
                    return string.IsNullOrWhiteSpace(s);
                case DBNull:
                    return true;
                case Stream st:
                    return st == Stream.Null || (st.CanSeek && st.Length == 0);
                case JsonElement je:
                    return je.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null;
                case ICollection c:
                    return c.Count == 0;
                case IEnumerable e when o.GetType().IsArray || o is IDictionary:
                    return !e.GetEnumerator().MoveNext();
            }
            var type = o.GetType();
            if (type.IsValueType)
                return o.Equals(Activator.CreateInstance(type));
            var countProp = type.GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
            if (countProp != null && countProp.PropertyType == typeof(int) && countProp.GetIndexParameters().Length == 0 && o is IEnumerable)
                return (int)countProp.GetValue(o)! == 0;
            return false;
        }
    }

    public static class TypeExtension
    {
        /// <summary>The default value of the type (null for reference types).</summary>
        public static object? GetDefault(this Type pType) =>
            pType.IsValueType && Nullable.GetUnderlyingType(pType) == null ? Activator.CreateInstance(pType) : null;

        /// <summary>True when the type accepts null: reference types and Nullable&lt;T&gt;.</summary>
        public static bool IsNullableType(this Type pType, List<Attribute>? pAttributes = null)
        {
            if (Nullable.GetUnderlyingType(pType) != null)
                return true;
            if (pType.IsValueType)
                return false;
            if (pAttributes != null && pAttributes.Any(a => a.GetType().Name == "RequiredAttribute"))
                return false;
            return true;
        }

        /// <summary>
        /// True for simple values: the CLR primitives, string, decimal, dates and times, Guid and enums (and their Nullable forms).
        /// </summary>
        public static bool IsPrimitive(this Type pType)
        {
            var t = Nullable.GetUnderlyingType(pType) ?? pType;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                   || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(Guid)
                   || t == typeof(DateOnly) || t == typeof(TimeOnly);
        }
    }

    public static class StreamExtension
    {
        /// <summary>Moves a seekable stream back to its start.</summary>
        public static Stream ResetStream(this Stream pStream)
        {
            if (pStream.CanSeek)
                pStream.Position = 0;
            return pStream;
        }

        /// <summary>A seekable in-memory copy of the whole stream, positioned at 0.</summary>
        public static async Task<Stream> CreateMemoryStream(this Stream? pStream)
        {
            var ms = new MemoryStream();
            if (pStream != null)
            {
                pStream.ResetStream();
                await pStream.CopyToAsync(ms);
                pStream.ResetStream();
            }
            ms.Position = 0;
            return ms;
        }

        public static async Task<byte[]> ToArray(this Stream pStream)
        {
            if (pStream is MemoryStream m)
                return m.ToArray();
            pStream.ResetStream();
            using var ms = new MemoryStream();
            await pStream.CopyToAsync(ms);
            return ms.ToArray();
        }
    }

    public static class AssemblyExtension
    {
        /// <summary>An embedded resource by its full name, or by the end of its name.</summary>
        public static Stream? GetResourceStream(this Assembly pAssembly, string pResourceName)
        {
            var stream = pAssembly.GetManifestResourceStream(pResourceName);
            if (stream != null)
                return stream;
            var name = pAssembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(pResourceName, StringComparison.OrdinalIgnoreCase)
                                     || n.EndsWith(pResourceName.Replace('/', '.').Replace('\\', '.'), StringComparison.OrdinalIgnoreCase));
            return name == null ? null : pAssembly.GetManifestResourceStream(name);
        }
    }

    public static class IEnumerableTypedExtension
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> pItens, Action<T> pAction)
        {
            foreach (var item in pItens)
                pAction(item);
            return pItens;
        }

        public static IEnumerable ForEach<T>(this IEnumerable pItens, Action<T> pAction)
        {
            foreach (var item in pItens)
                pAction((T)item!);
            return pItens;
        }

        /// <summary>Runs <paramref name="pAction"/> for each item, one after the other.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> pItens, Func<T, Task> pAction)
        {
            foreach (var item in pItens.ToList())
                await pAction(item);
        }

        /// <summary>Runs <paramref name="pAction"/> for each item of a non-generic list, as T, one after the other.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable pItens, Func<T, Task> pAction)
        {
            foreach (var item in pItens.Cast<T>().ToList())
                await pAction(item);
        }

        public static Task ForEachAsync<T>(this IEnumerable<T> pItens, Action<T> pAction)
        {
            foreach (var item in pItens.ToList())
                pAction(item);
            return Task.CompletedTask;
        }

        /// <summary>Runs <paramref name="pAction"/> for all items at once and waits for all (every failure is reported).</summary>
        public static async Task ForEachParallelAsync<T>(this IEnumerable<T> pItens, Func<T, Task> pAction, int pMaxParallel = 8)
        {
            using var gate = new SemaphoreSlim(Math.Max(1, pMaxParallel));
            var tasks = pItens.ToList().Select(async item =>
            {
                await gate.WaitAsync();
                try { await pAction(item); }
                finally { gate.Release(); }
            }).ToArray();
            await Task.WhenAll(tasks).WithAggregatedExceptions();
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> pItens) => new(pItens);

        /// <summary>Removes the items for which <paramref name="pCondicao"/> answers true; gives how many were removed.</summary>
        public static async Task<int> RemoveAll<T>(this ICollection<T> pLista, Func<T, Task<bool>> pCondicao)
        {
            var remover = new List<T>();
            foreach (var item in pLista.ToList())
                if (await pCondicao(item))
                    remover.Add(item);
            foreach (var item in remover)
                pLista.Remove(item);
            return remover.Count;
        }

        /// <summary>Adds the items of a (possibly non-generic) sequence, as TItem, and returns the list.</summary>
        public static TList AddEnumerable<TList, TItem>(this TList pLista, IEnumerable? pItens) where TList : ICollection<TItem>
        {
            if (pItens != null)
                foreach (var item in pItens)
                    pLista.Add((TItem)item!);
            return pLista;
        }

        public static ICollection<T> AddRange<T>(this ICollection<T> pLista, IEnumerable<T> pItens)
        {
            foreach (var item in pItens.ToList())
                pLista.Add(item);
            return pLista;
        }

        public static List<T> AddRange<T>(this List<T> pLista, T pItem)
        {
            pLista.Add(pItem);
            return pLista;
        }
    }

    public static class DictionaryExtension
    {
        public static void ForEach<K, V>(this IDictionary<K, V> pDic, Action<K, V> pAction)
        {
            foreach (var kv in pDic.ToList())
                pAction(kv.Key, kv.Value);
        }

        /// <summary>The value under <paramref name="pKey"/> as T (converted when it came from JSON), adding <paramref name="pValue"/> when absent.</summary>
        public static T GetOrAdd<T>(this IDictionary pDic, object pKey, T pValue)
        {
            if (pDic.Contains(pKey))
            {
                var existing = pDic[pKey];
                if (existing is T t)
                    return t;
                if (existing != null && existing.TryTo<T>(out var converted) && converted != null)
                {
                    pDic[pKey] = converted;
                    return converted;
                }
            }
            pDic[pKey] = pValue;
            return pValue;
        }

        public static IDictionary AddRange(this IDictionary pDic, IDictionary? pOther)
        {
            if (pOther != null)
                foreach (DictionaryEntry e in pOther)
                    pDic[e.Key] = e.Value;
            return pDic;
        }

        /// <summary>Adds the pair; when <paramref name="pSubstituir"/> is true an existing key gets the new value instead of failing.</summary>
        public static void Add<K, V>(this IDictionary<K, V> pDic, K pKey, V pValue, bool pSubstituir)
        {
            if (pSubstituir)
                pDic[pKey] = pValue;
            else
                pDic.Add(pKey, pValue);
        }

        /// <summary>The value under the key converted to T, or <paramref name="pDefault"/>.</summary>
        public static T LibGetValueOrDefault<T>(this IDictionary? pDic, object pKey, T pDefault = default!)
        {
            if (pDic == null || !pDic.Contains(pKey))
                return pDefault;
            var v = pDic[pKey];
            if (v is T t)
                return t;
            return v != null && v.TryTo<T>(out var c) && c != null ? c : pDefault;
        }
    }

    public static class TaskExtension
    {
        /// <summary>Awaits the task; when it fails, throws an AggregateException with every failure instead of only the first.</summary>
        public static async Task WithAggregatedExceptions(this Task pTask)
        {
            try
            {
                await pTask;
            }
            catch when (pTask.Exception is { InnerExceptions.Count: > 1 })
            {
                throw pTask.Exception;
            }
        }
    }

    public static class JsonSerializerOptionsExtension
    {
        /// <summary>The options of <see cref="JsonLib.DefaultOptions"/>: property names as written, case-insensitive reading,
        /// numbers and strings accepted either way, cycles ignored, unescaped accents.</summary>
        public static JsonSerializerOptions SetDefaultOptions(this JsonSerializerOptions options)
        {
            options.PropertyNameCaseInsensitive = true;
            options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            options.ReferenceHandler = ReferenceHandler.IgnoreCycles;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            options.AllowTrailingCommas = true;
            options.Converters.Add(new NumberJsonConvert());
            options.Converters.Add(new StringJsonConverter());
            return options;
        }

        /// <summary>For API requests and answers: the defaults, nulls left out.</summary>
        public static JsonSerializerOptions SetDefaultApiRequestResponseOptions(this JsonSerializerOptions options)
        {
            options.SetDefaultOptions();
            options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            return options;
        }

        /// <summary>For point-of-sale files: the defaults with camelCase names (<see cref="JsonLib.DefaultNamingPolicy"/>).</summary>
        public static JsonSerializerOptions SetDefaultPDVOptions(this JsonSerializerOptions options)
        {
            options.SetDefaultOptions();
            options.PropertyNamingPolicy = JsonLib.DefaultNamingPolicy;
            return options;
        }

        /// <summary>For <see cref="Utils.LibHttps.Overrides.LibHttpClient"/> bodies: the defaults.</summary>
        public static JsonSerializerOptions SetDefaulHttpClientOptions(this JsonSerializerOptions options) => options.SetDefaultOptions();
    }
}
