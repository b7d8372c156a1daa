/*
 * Lists enum values, parses strings into enum values, and reads attributes placed on enum members.
 * Parse<T> forwards to the Type-based Parse, which checks that the target and the default are
 * enums, tries Enum.Parse, and falls back to the default or throws. TryParse runs the same parse
 * but reports failure as false. GetDescription, GetEnumMember, GetAttribute and GetTipoEnum share
 * one path: the value's type, Enum.GetName, the field with that name, then the attribute on that
 * field. When any step finds nothing, they fall back to ToString, null or an empty list.
 */
using System.Collections.Generic;
using System;
using JaldaTo.Utils.Types.Enums.Atributos;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace JaldaTo
{
    public static class EnumUtil
    {
        /// <summary>
        /// For a nullable enum such as Cor? with members A and B, the result is [null, A, B]; for a
        /// plain enum it is only the members.
        /// </summary>
        public static ICollection<T> GetValues<T>()
        {
            // Non-null only when T is Nullable<X>, and X is then the enum whose members are
            // listed.
            var underlyingType = Nullable.GetUnderlyingType(typeof(T));

            if (underlyingType != null)
            {
                // default! is null for a Nullable<X>, so the first entry stands for "no value".
                ICollection<T> collection = new List<T> {
                    default!
                };
                foreach (var item in Enum.GetValues(underlyingType))
                {
                    collection.Add((T)item);
                }

                return collection;
            }


            // Enum.GetValues returns an array of the enum type here, so the collection is
            // fixed-size and Add throws, unlike the List from the nullable branch.
            return ((ICollection<T>)Enum.GetValues(typeof(T)));        
        }

        /// <summary>
        /// Se falhar a conversão, retorna o valor padrão; caso o valor padrão seja nulo, lança exceção
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pString"></param>
        /// <param name="pDefaultValue"></param>
        /// <returns></returns>
        [return: NotNullIfNotNull("pDefaultValue")]
        public static T Parse<T>(string? pString, T? pDefaultValue = null, bool pIgnoreCase = true)
                where T : struct
        {            
            // A null pDefaultValue boxes to a null object, so the Type-based overload throws on
            // failure instead of returning a default.
            return (T)Parse(typeof(T), pString, pDefaultValue, pIgnoreCase);

        }

        [return: NotNullIfNotNull("pDefaultValue")]
        public static object? Parse(Type pEnum, string? pString, object? pDefaultValue = null, bool pIgnoreCase = true)
        {
             if (!pEnum.IsEnum) {
                 throw new InvalidOperationException("O tipo fornecido não é um enumerado");
             }

             // The check only looks at whether the default's runtime type is an enum.
             if (pDefaultValue != null && !pDefaultValue.GetType().IsEnum)
             {
                 throw new InvalidOperationException("O tipo padrão fornecido não é um enumerado");
             }
 

             try {                        
                // Accepts member names or numeric strings. A null pString raises
                // ArgumentNullException, which is an ArgumentException and is caught here as well.
                // A number too large for the underlying type raises OverflowException, which is
                // not caught.
                return Enum.Parse(pEnum, pString, pIgnoreCase);                 
             }
             catch (ArgumentException) { }

             // Example: Parse(typeof(Cor), "xyz", Cor.Azul) returns Cor.Azul; without a default,
             // the same call throws InvalidCastException.
             if (pDefaultValue != null)
                 return pDefaultValue;

             throw new System.InvalidCastException($"Não foi possível converter a string {pString} para o tipo {pEnum}");         
        }

        /// <summary>
        /// A type that is not an enum still throws rather than returning false.
        /// </summary>
        public static bool TryParse(Type pEnum, string pString, bool pIgnoreCase, [NotNullWhen(true)] out object? enumValue)
        {
            if (!pEnum.IsEnum)
            {
                throw new InvalidOperationException("O tipo fornecido não é um enumerado");
            }


            try
            {
                enumValue = Enum.Parse(pEnum, pString, pIgnoreCase);
                return true;
            }
            catch (ArgumentException) {
                enumValue = null;
                return false;
            }
        }

        /// <summary>
        /// Se o valor for nulo retorna o valor nulo, caso contrário retorna a descrição do enumerado ou o ToString() caso não ache a descrição
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [return: NotNullIfNotNull("value")]
        public static string? GetDescription(this Enum value)
        {
            // Passes false so that a member without a DescriptionAttribute still yields its
            // ToString text.
            return GetDescription(value, false);
        }

        /// <summary>
        /// Se o valor for nulo retorna o valor nulo, caso contrário retorna a descrição do enumerado ou o ToString(), caso não ache a descrição e o pDescriptionOnly não for setado para verdadeiro
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [return: NotNullIfNotNull("value")]
        public static string? GetDescription(this Enum? value, bool pDescriptionOnly)
        {
            var type = value?.GetType();
            if (type != null && value != null)
            {
                // Returns null for values that have no single named member, such as combined flags
                // or (Cor)99, which then go straight to the fallback.
                string? name = Enum.GetName(type, value);
                if (name != null)
                {
                    FieldInfo? field = type.GetField(name);
                    if (field != null)
                    {
                        if (System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attr)
                        {
                            return attr.Description;
                        }
                    }
                }
            }

            // Example: for Cor.Azul without a DescriptionAttribute, the result is "Azul", or null
            // when pDescriptionOnly is true.
            if (!pDescriptionOnly)
            {
                return value?.ToString();
            }
            return null;
        }

        public static string? GetEnumMember(this Enum value)
        {
            var type = value?.GetType();
            if (type != null && value != null)
            {
                string? name = Enum.GetName(type, value);
                if (name != null)
                {
                    FieldInfo? field = type.GetField(name);
                    if (field != null)
                    {
                        if (System.Attribute.GetCustomAttribute(field, typeof(EnumMemberAttribute)) is EnumMemberAttribute attr)
                        {
                            return attr.Value;
                        }
                    }
                }
            }

            // With no EnumMemberAttribute, the member's ToString text is returned.
            return value?.ToString();

        }

        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var enumType = value.GetType();
            var name = Enum.GetName(enumType, value);

            if (name.IsNotEmpty())
            {
                var field = enumType.GetField(name);
                if (field.IsNotEmpty())
                {
                    // SingleOrDefault yields null when the field has no matching attribute and
                    // throws when it has more than one attribute assignable to TAttribute.
                    return field.GetCustomAttributes(false).OfType<TAttribute>().SingleOrDefault();
                }
            }

            return null;
        }

        public static List<int> GetTipoEnum(this Enum value)
        {
            var type = value?.GetType();
            if (type != null && value != null)
            {
                string? name = Enum.GetName(type, value);
                if (name != null)
                {
                    FieldInfo? field = type.GetField(name);
                    if (field != null)
                    {
                        if (System.Attribute.GetCustomAttribute(field, typeof(TipoEnumAttribute)) is TipoEnumAttribute attr)
                        {
                            // ToList copies Tipos, so changes the caller makes to the list do not
                            // reach the attribute.
                            return attr.Tipos.ToList();
                        }
                    }
                }
            }


            // An unnamed value, a missing field or a missing attribute all give an empty list.
            return new List<int>();
        }
    }
}
