/*
 * Extension methods over lists: appending the non-null items of a sequence, projecting a
 * non-generic IList into a new List<object>, replacing the first element that matches a predicate
 * (or appending when none matches), and iterating with each element's index. Several of them rely
 * on a ForEach extension for sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace JaldaTo
{
    public static class IListExtension
    {
        /// <summary>
        /// Null items are skipped. The list is changed in place and returned for chaining.
        /// </summary>
        public static IList AddRange(this IList pLista,
            IEnumerable<object> pItens)
        {
            pItens
                .Where(p => p is not null)
                .Select(p => p)
                .ForEach((item) => {

                    pLista.Add(item);
                });

            return pLista;
        }

        /// <summary>
        /// The source list is left unchanged; the projected items go into a new List&lt;object&gt;.
        /// </summary>
        public static IList SelectList(this IList source, Func<object, object> selector)
        {
            var newList = new List<object>();
            source.ForEach<object>(i => newList.Add(selector(i)));
            return newList;
        }


        public static void Replace<TItem>(this IList<TItem> pLista,
            Func<TItem, bool> pFuncao,
            TItem pNovoElemento)
        {
            int indice = 0;
            foreach (var item in pLista)
            {
                if (pFuncao(item))
                {
                    break;
                }

                indice++;
            }

            // Example: with [a, b, c], a predicate matching b stops at 1 and b is replaced; if
            // nothing matches, indice reaches 3 == Count and the element is appended.
            if (indice < pLista.Count)
            {
                pLista[indice] = pNovoElemento;
            }
            else
            {
                pLista.Add(pNovoElemento);
            }
        }


        public static void ForEach<TItem>(this IList<TItem> pList,
            Action<TItem, int> pAction)
        {
            // Select's index overload pairs each element with its zero-based position, so
            // ["x","y"] calls pAction("x",0) and then pAction("y",1).
            pList
                .Select((value, key) => new { key, value })
                .ForEach(keyValue => {

                    pAction(keyValue.value, keyValue.key);
                });
        }
        
    }
}
