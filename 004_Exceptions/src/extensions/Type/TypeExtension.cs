namespace JaldaTo
{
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
}
