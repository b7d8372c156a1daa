using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;

using System.Linq.Expressions;
using System.Runtime.CompilerServices;



namespace JaldaTo
{
    /// <summary>
    /// Reads and writes fields by name through reflection, searching base types as well.
    /// </summary>
    public static class FieldUtil
    {
        /// <summary>
        /// Busca o campo na instancia informada e atribui o valor fornecido
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pField"></param>
        /// <param name="pValor"></param>
        /// <returns>FieldInfo</returns>
        public static FieldInfo SetFieldValue<T>(this T pObject, string pField, object pValor) where T : class
        {
            // The lookup uses the runtime type of pObject, not T, so fields declared in a derived
            // class are found.
            var Field = pObject.GetField(pField);
            // SetValue throws ArgumentException when pValor does not fit the field type.
            Field.SetValue(pObject, pValor);
            return Field;
        }

        /// <summary>
        /// Busca o campo na instancia informada e retorna o valor fornecido
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TField"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pField"></param>
        /// <returns>TField</returns>
        public static TField GetFieldValue<T, TField>(this T pObject, string pField) where T : class
        {
            var Field = pObject.GetField(pField);
            // For value types the cast needs the exact stored type: a boxed int cannot be read as
            // long, and a null value cannot be read into a value type.
            return (TField)Field.GetValue(pObject);
        }

        /// <summary>
        /// O método retorna as informações do campo da instância passada
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pField"></param>
        /// <returns>FieldInfo</returns>
        public static FieldInfo GetField<T>(this T pObject, string pField) where T : class
        {
            return GetField(pObject.GetType(), pField);
        }

        /// <summary>
        /// O método retorna as informações do campo do tipo passado
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pField"></param>
        /// <returns>FieldInfo</returns>
        public static FieldInfo GetField<T>(string pField) where T : class
        {
            return GetField(typeof(T), pField);       

        }

        /// <summary>
        /// O método retorna as informações do campo do tipo passado
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="pField"></param>
        /// <returns>FieldInfo</returns>
        public static FieldInfo GetField(System.Type pType, string pField)
        {

            FieldInfo? Field = null;
            Type? tipoAtual = pType;
                    
            do {
                // A derived type does not return the private fields of its bases, so each base is
                // searched in turn and the most-derived match wins. Names match ignoring case.
                Field = tipoAtual.GetField(pField, BindingFlags.IgnoreCase | (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                tipoAtual = tipoAtual.BaseType;
            }while(Field == null && tipoAtual != null);
                    
            // Throws instead of returning null, so callers can use the result directly.
            if (Field == null)
            {
                throw new KeyNotFoundException("Não é possível encontrar o campo: [" + pField + "]");
            }

            return Field;
        }

        /// <summary>
        /// O método retorna o nome do campo a partir da expression fornecida
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TField"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static string GetFieldName<T, TField>(this T pObject, Expression<Func<T, TField>> keySelector) where T : class
        {
            return GetFieldName(keySelector);
        }

        /// <summary>
        /// O método retorna o nome do campo a partir da expression fornecida
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TField"></typeparam>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static string GetFieldName<TSource, TField>(Expression<Func<TSource, TField>> keySelector)
        {
            // x => x yields "." for the object itself, and x => x.A.B yields "A.B". A body wrapped
            // in a conversion, as when a value-type member is selected into object, is not a
            // MemberExpression and throws.
            if (keySelector.Body is not MemberExpression expression)
            {
                var ex = keySelector.Body as ParameterExpression;
                if (ex != null)
                {
                    // A parameter name that contains a dot falls through to the exception.
                    if (ex.Name?.Contains(".") != true)
                    {
                        return ".";
                    }
                }

                throw new ArgumentException(String.Format("Expression '{0}' refers to a method, not a Field.", keySelector.ToString()));
            }

            return PropertyUtil.GetRecursivePropertyNameByExpression(expression);
        }

        /// <summary>
        /// O método retorna uma lista com todos os campos do tipo informado que forem do tipo IEnumerable
        /// </summary>
        /// <param name="pEntityType"></param>
        /// <returns></returns>
        public static List<FieldInfo> GetCollections(Type pEntityType)
        {
            // Only public instance fields whose type is generic and implements IEnumerable
            // qualify. Arrays and string are not generic types, so they are left out.
            return pEntityType.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(p => p.FieldType.IsGenericType && p.FieldType.GetInterface("IEnumerable") != null).ToList();
        }

        /// <summary>
        /// Retorna true caso o tipo do campo fornecido seja nullable
        /// </summary>
        /// <param name="pField"></param>
        /// <returns></returns>
        public static bool IsNullableField(this FieldInfo pField)
        { 
            // The field's own attributes are passed along with its type.
            return pField.FieldType.IsNullableType(pField.GetCustomAttributes().ToList());
        }

        /// <summary>
        /// Identifica se o tipo passado possui o atributo dynamic
        /// </summary>
        /// <param name="pType"></param>
        /// <returns></returns>
        public static bool IsDynamicField(this FieldInfo pType)
        {
            // The compiler marks members declared as dynamic with DynamicAttribute.
            var t = pType.GetCustomAttribute<DynamicAttribute>();
            return t != null;
        }

        /// <summary>
        /// Identifica se o atributo é de instância ou de classe
        /// </summary>
        /// <param name="source"></param>
        /// <param name="nonPublic"></param>
        /// <returns></returns>
        public static bool IsStatic(this FieldInfo source, bool nonPublic = false)
        {
            return source.IsStatic;
        }







    }
}
