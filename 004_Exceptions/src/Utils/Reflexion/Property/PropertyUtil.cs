using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace JaldaTo
{
    /// <summary>
    /// Reads and writes properties by name through reflection, searching base types as well.
    /// </summary>
    public static class PropertyUtil
    {
        /// <summary>
        /// Busca a propriedade na instancia informada e atribui o valor fornecido
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pProperty"></param>
        /// <param name="pValor"></param>
        /// <returns>PropertyInfo</returns>
        public static PropertyInfo SetPropertyValue<T>(this T pObject, string pProperty, object pValor) where T : class
        {
            // The lookup uses the runtime type of pObject, not T. SetValue throws
            // ArgumentException when the property has no setter or pValor does not fit its type.
            var property = pObject.GetProperty(pProperty);
            property.SetValue(pObject, pValor);
            return property;
        }

        /// <summary>
        /// Busca a propriedade na instancia informada e retorna o valor fornecido
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pProperty"></param>
        /// <returns>TProperty</returns>
        public static TProperty GetPropertyValue<T, TProperty>(this T pObject, string pProperty) where T : class
        {
            var property = pObject.GetProperty(pProperty);
            // For value types the cast needs the exact stored type, and a null value cannot be
            // read into one. Indexed properties need index arguments and throw here.
            return (TProperty)property.GetValue(pObject);
        }

        /// <summary>
        /// O método retorna as informações da propriedade da instância passada
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pProperty"></param>
        /// <returns>PropertyInfo</returns>
        public static PropertyInfo GetProperty<T>(this T pObject, string pProperty) where T : class
        {
            return GetProperty(pObject.GetType(), pProperty);
        }

        /// <summary>
        /// O método retorna as informações da propriedade do tipo passado
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pProperty"></param>
        /// <returns>PropertyInfo</returns>
        public static PropertyInfo GetProperty<T>(string pProperty) where T : class
        {
            return GetProperty(typeof(T), pProperty);       
        }

        /// <summary>
        /// O método retorna as informações da propriedade do tipo passado
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="pProperty"></param>
        /// <returns>PropertyInfo</returns>
        public static PropertyInfo GetProperty(Type pType, string pProperty)
        {

            PropertyInfo? propertyInfo = null;
            Type? tipoAtual = pType;
                    
            do {
                // A derived type does not return the private properties of its bases, so each base
                // is searched in turn and the most-derived match wins. Names match ignoring case.
                // If more than one property on a type matches, GetProperty throws
                // AmbiguousMatchException.
                propertyInfo = tipoAtual.GetProperty(pProperty, BindingFlags.IgnoreCase | (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                tipoAtual = tipoAtual.BaseType;
            }while(propertyInfo == null && tipoAtual != null);
                    
            if (propertyInfo == null)
            {
                throw new KeyNotFoundException("Não é possível encontrar o campo: [" + pProperty + "]");
            }

            return propertyInfo;
        }

        /// <summary>
        /// O método retorna o nome da propriedade a partir da expression fornecida
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static string GetPropertyName<T, TProperty>(this T pObject, Expression<Func<T, TProperty>> keySelector) where T : class
        {
            return GetPropertyName(keySelector);
        }

        /// <summary>
        /// O método retorna o nome da propriedade a partir da expression fornecida
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static string GetPropertyName<TSource, TProperty>(Expression<Func<TSource, TProperty>> keySelector)
        {
            // x => x yields "." for the object itself, and x => x.A.B yields "A.B". A body wrapped
            // in a conversion, such as a value-type property selected into object, throws.
            if (keySelector.Body is not MemberExpression expression)
            {
                var ex = keySelector.Body as ParameterExpression;
                if (ex != null)
                {
                    if (ex.Name?.Contains(".") != true)
                    {
                        return ".";
                    }
                }

                throw new ArgumentException(String.Format("Expression '{0}' refers to a method, not a property.", keySelector.ToString()));
            }

            return GetRecursivePropertyNameByExpression(expression);
        }

        /// <summary>
        /// O método retorna uma lista com todas as propriedades do tipo informado que forem do tipo IEnumerable
        /// </summary>
        /// <param name="pEntityType"></param>
        /// <returns></returns>
        public static List<PropertyInfo> GetCollections(Type pEntityType)
        {
            // Only public instance properties whose type is generic and implements IEnumerable
            // qualify; string and arrays are excluded. Inherited public properties are included.
            return pEntityType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetInterface("IEnumerable") != null).ToList();
        }

        /// <summary>
        /// Retorna true caso o tipo da propriedade fornecida seja nullable
        /// </summary>
        /// <param name="pProperty"></param>
        /// <returns></returns>
        public static bool IsNullableProperty(this PropertyInfo pProperty)
        { 
            // The property's own attributes are passed along with its type.
            return pProperty.PropertyType.IsNullableType(pProperty.GetCustomAttributes().ToList());
        }

        /// <summary>
        /// Identifica se o tipo passado possui o atributo dynamic
        /// </summary>
        /// <param name="pType"></param>
        /// <returns></returns>
        public static bool IsDynamicProperty(this PropertyInfo pType)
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
        public static bool IsStatic(this PropertyInfo source, bool nonPublic = false)
        {
            // Only public accessors are checked unless nonPublic is true, so by default a static
            // property whose accessors are all private reports false.
            return source.GetAccessors(nonPublic).Any(x => x.IsStatic);
        }

        /// <summary>
        /// Builds a dotted path from a member chain: x =&gt; x.A.B gives "A.B". The chain stops at
        /// the first node that is not a member access, such as a parameter, call or constant, which
        /// adds "". So x =&gt; x.M().B gives "B", and a static member gives just its own name.
        /// </summary>
        internal static string GetRecursivePropertyNameByExpression(Expression pExpression)
        {
            if (pExpression.NodeType != ExpressionType.MemberAccess)
            {
                return "";
            }

            var expression = pExpression as MemberExpression;

            string propertyName = expression?.Member?.Name ?? "";
            if (expression?.Expression != null)
            {
                string parentPropertyName = GetRecursivePropertyNameByExpression(expression.Expression);
                if (!string.IsNullOrEmpty(parentPropertyName))
                {
                    propertyName = parentPropertyName + "." + propertyName;
                }
            }
            return propertyName;
        }


    }

}
