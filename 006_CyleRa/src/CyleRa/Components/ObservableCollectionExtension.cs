using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace CyleRa.Components
{
    public static class ObservableCollectionExtension
    {
        /// <summary>True quando a lista e uma ObservableCollection (de qualquer tipo de item).</summary>
        public static bool IsObservableCollection(this IList pList)
        {
            for (Type tipo = pList?.GetType(); tipo != null; tipo = tipo.BaseType)
            {
                if (tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
                    return true;
            }

            return false;
        }
    }
}
