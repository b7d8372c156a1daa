// Stands in for UniversalTypeConverter (package not served here): the TB.ComponentModel.ObjectExtension.To
// conversion that JaldaTo's ExtensionConvert falls back to, and its InvalidConversionException.
// Own code: Nullable/enum/Guid/TimeSpan/DateTime handling, IConvertible, TypeConverter, then explicit/implicit operators.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace TB.ComponentModel
{
    /// <summary>Thrown when a value cannot be converted to the requested type.</summary>
    public class InvalidConversionException : Exception
    {
        public object? Value { get; }
        public Type? DestinationType { get; }

        public InvalidConversionException(object? value, Type destinationType, Exception? inner = null)
            : base($"'{value ?? "(null)"}' ({value?.GetType().Name ?? "null"}) can not be converted to {destinationType}.", inner)
        {
            Value = value;
            DestinationType = destinationType;
        }
    }

    public static class ObjectExtension
    {
        /// <summary>Converts <paramref name="value"/> to <paramref name="destinationType"/> (invariant culture).</summary>
        /// <exception cref="InvalidConversionException">When no conversion applies.</exception>
        public static object? To(this object? value, Type destinationType) => To(value, destinationType, CultureInfo.InvariantCulture);

        private static object? To(object? value, Type destinationType, CultureInfo culture)
        {
            if (destinationType == null) throw new ArgumentNullException(nameof(destinationType));
            if (TryConvert(value, destinationType, culture, out var result, out var error))
                return result;
            throw new InvalidConversionException(value, destinationType, error);
        }

        private static bool TryConvert(object? value, Type type, CultureInfo culture, out object? result, out Exception? error)
        {
            error = null;
            result = null;
            var underlying = Nullable.GetUnderlyingType(type);
            bool acceptsNull = !type.IsValueType || underlying != null;

            if (value == null || value is DBNull)
            {
                if (acceptsNull) return true;
                return false;
            }

            if (underlying != null)
            {
                if (value is string s0 && string.IsNullOrWhiteSpace(s0)) return true;
                type = underlying;
            }

            var sourceType = value.GetType();
            if (type.IsAssignableFrom(sourceType))
            {
                result = value;
                return true;
            }

            try
            {
                if (type == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, culture) : value.ToString();
                    return true;
                }

                if (type.IsEnum)
                {
                    if (value is string es)
                    {
                        if (Enum.TryParse(type, es.Trim(), true, out var ev)) { result = ev; return true; }
                        return false;
                    }
                    if (IsIntegral(sourceType) || sourceType.IsEnum)
                    {
                        result = Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), culture));
                        return true;
                    }
                    return false;
                }

                if (value is string str)
                {
                    str = str.Trim();
                    if (type == typeof(Guid)) { if (Guid.TryParse(str, out var g)) { result = g; return true; } return false; }
                    if (type == typeof(TimeSpan)) { if (TimeSpan.TryParse(str, culture, out var ts)) { result = ts; return true; } return false; }
                    if (type == typeof(DateTimeOffset)) { if (DateTimeOffset.TryParse(str, culture, DateTimeStyles.None, out var dto)) { result = dto; return true; } return false; }
                    if (type == typeof(bool))
                    {
                        if (bool.TryParse(str, out var b)) { result = b; return true; }
                        if (str == "1" || str.Equals("S", StringComparison.OrdinalIgnoreCase) || str.Equals("sim", StringComparison.OrdinalIgnoreCase)) { result = true; return true; }
                        if (str == "0" || str.Equals("N", StringComparison.OrdinalIgnoreCase) || str.Equals("nao", StringComparison.OrdinalIgnoreCase) || str.Equals("não", StringComparison.OrdinalIgnoreCase)) { result = false; return true; }
                        return false;
                    }
                }

                if (value is DateTimeOffset dto1 && type == typeof(DateTime)) { result = dto1.DateTime; return true; }

                if (type == typeof(bool) && IsNumeric(sourceType))
                {
                    result = Convert.ToDecimal(value, culture) != 0m;
                    return true;
                }

                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = Convert.ChangeType(value, type, culture);
                    return true;
                }

                var toConverter = TypeDescriptor.GetConverter(type);
                if (toConverter.CanConvertFrom(sourceType))
                {
                    result = toConverter.ConvertFrom(null, culture, value);
                    return true;
                }

                var fromConverter = TypeDescriptor.GetConverter(sourceType);
                if (fromConverter.CanConvertTo(type))
                {
                    result = fromConverter.ConvertTo(null, culture, value, type);
                    return true;
                }

                var op = FindOperator(type, sourceType, type) ?? FindOperator(sourceType, sourceType, type);
                if (op != null)
                {
                    result = op.Invoke(null, new[] { value });
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException
                                       || ex is NotSupportedException || ex is ArgumentException || ex is TargetInvocationException)
            {
                error = ex;
            }

            return false;
        }

        private static MethodInfo? FindOperator(Type owner, Type from, Type to) =>
            owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit")
                                     && m.ReturnType == to
                                     && m.GetParameters().Length == 1
                                     && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        private static bool IsIntegral(Type t) =>
            t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
            || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

        private static bool IsNumeric(Type t) => IsIntegral(t) || t == typeof(decimal) || t == typeof(double) || t == typeof(float);
    }
}
