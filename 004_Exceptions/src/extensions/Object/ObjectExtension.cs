using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace JaldaTo
{

    public static partial class ObjectExtension
    {
        /// <summary>
        /// O método retorna o pDefault caso o pValorInicial esteja vazio
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pValorInicial"></param>
        /// <param name="pDefault"></param>
        /// <returns></returns>
        [return: NotNullIfNotNull("pDefault")]
        public static T? OrValue<T>(this T? pValorInicial, T? pDefault)
        {
            // What counts as empty is decided by IsEmpty, not only by null.
            return pValorInicial.IsEmpty() ? pDefault : pValorInicial;
        }

        /// <summary>
        /// Retorna se o tipo do objeto fornecido é um tipo primitivo. Retorna true se o objeto for nulo
        /// </summary>
        /// <param name="pValor"></param>
        /// <returns>bool</returns>
        public static bool IsPrimitive(this object? pValor)
        {
            if (pValor == null)
            {
                return true;
            }

            return pValor.GetType().IsPrimitive();
        }

        /// <summary>
        /// Retorna true se o objeto não é nulo e false caso seja nulo
        /// </summary>
        /// <param name="pValor"></param>
        /// <returns>bool</returns>
        public static bool IsNotEmpty<T>([NotNullWhen(true)] this T? pValor)
        {
            return !pValor.IsEmpty();
        }

        /// <summary>
        /// Retorna true se o objeto não é nulo e false caso seja nulo
        /// </summary>
        /// <param name="pValor"></param>
        /// <returns>bool</returns>
        public static bool NotIsEmpty<T>([NotNullWhen(true)] this T? pValor)
        {
            // Gives the same result as IsNotEmpty.
            return !pValor.IsEmpty();
        }

        /// <summary>
        /// The action runs only when the value is empty. The value is returned unchanged either
        /// way, so calls can be chained.
        /// </summary>
        public static T? IfEmptyExec<T>(this T? pValor, Action action)
        {
            if (pValor.IsEmpty())
            {
                action();
            }
            return(pValor);
        }

        /// <summary>
        /// Verifica se o valor está contído na lista informada, caso esteja, retorna true, caso contrário, retorna false
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pBusca"></param>
        /// <param name="pLista"></param>
        /// <returns>
        /// true: Caso o pBusca esteja contído em pLista.
        /// </returns>
        public static bool InList<T>(this T pBusca, params T?[] pLista)
        {
            // Uses default equality. params allows 3.InList(1, 2, 3), while an explicitly passed
            // null array throws ArgumentNullException.
            return pLista.Contains(pBusca);
        }

        /// <summary>
        /// Verifica se o valor está contído entre o pInicial e o pFinal, caso esteja, retorna true, caso contrário, retorna false
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pBusca"></param>
        /// <param name="pInicial"></param>
        /// <param name="pFinal"></param>
        /// <returns>
        /// true: Caso o pBusca esteja contído entre pInicial e pFinal.
        /// </returns>
        public static bool Between<T>(this T pBusca, T pInicial, T pFinal)
            where T : IComparable
        {
            // Both ends are inclusive, so 5.Between(1, 5) is true. When pInicial is greater than
            // pFinal the result is always false. pInicial and pFinal must not be null.
            return (pInicial.CompareTo(pBusca) <= 0) && (pFinal.CompareTo(pBusca) >= 0);
        } 

        /// <summary>
        /// Compares the public properties of the compile-time type T with object.Equals. Each
        /// difference adds one line, showing the obj1 value before "&gt;" and the obj2 value after
        /// it. Returns "" when all properties are equal.
        /// </summary>
        public static string Diferenca<T>(this T obj1, T obj2)
        {
            var sb = new StringBuilder();
            var propriedades = typeof(T).GetProperties();
            foreach (var prop in propriedades)
            {
                var val1 = prop.GetValue(obj1);
                var val2 = prop.GetValue(obj2);
                if (!object.Equals(val1, val2))
                    sb.AppendLine($"Propriedade {prop.Name}: {val1} > {val2}");
            }
            return sb.ToString();
        }

        public static T? Clone<T>(this T objeto){
            // The copy comes from a JSON round trip through JsonLib, so it holds only what that
            // serializer writes and reads back.
            return JsonLib.JsonDeserialize<T>(JsonLib.JsonSerialize(objeto)); 
        }
    }
}
