/*
 * Decides whether a value counts as empty by trying known shapes in order: null and DBNull, text,
 * streams, JSON elements and collections. Any other value type is then compared against its
 * default, and finally any enumerable with a public int Count is checked through that property.
 * Anything else counts as not empty.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;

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
                    // A non-seekable stream other than Stream.Null counts as not empty, since its
                    // length cannot be read.
                    return st == Stream.Null || (st.CanSeek && st.Length == 0);
                case JsonElement je:
                    return je.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null;
                case ICollection c:
                    return c.Count == 0;
                case IEnumerable e when o.GetType().IsArray || o is IDictionary:
                    return !e.GetEnumerator().MoveNext();
            }
            var type = o.GetType();
            // Value types compare with a fresh default, such as 0, false, DateTime.MinValue or
            // Guid.Empty; a boxed Nullable never reaches here, because boxing yields null or the
            // inner value.
            if (type.IsValueType)
                return o.Equals(Activator.CreateInstance(type));
            var countProp = type.GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
            // Count is read by reflection, so a lazy sequence is never enumerated.
            if (countProp != null && countProp.PropertyType == typeof(int) && countProp.GetIndexParameters().Length == 0 && o is IEnumerable)
                return (int)countProp.GetValue(o)! == 0;
            return false;
        }
    }
}
