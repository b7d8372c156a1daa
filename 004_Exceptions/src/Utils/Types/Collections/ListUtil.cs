/*
 * Creates an empty List<T> for a Type known only at run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JaldaTo.Utils.Types.Collections;

public static class ListUtil
{
    /// <summary>
    /// https://stackoverflow.com/questions/14320359/creating-dynamic-generic-listt
    /// </summary>
    /// <param name="pType"></param>
    /// <returns></returns>
    public static IList CreateListFromType(Type pType)
    {
        var listType = typeof(List<>);
        // MakeGenericType closes List<> over pType, so typeof(int) gives List<int>, which is
        // returned through the non-generic IList.
        var constructList = listType.MakeGenericType(pType);
        return (IList)Activator.CreateInstance(constructList!)!;
    }
}
