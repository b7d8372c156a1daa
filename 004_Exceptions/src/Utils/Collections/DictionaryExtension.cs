using System.Collections;

namespace JaldaTo
{
    public static class DictionaryExtension
    {
        public static void ForEach<K, V>(this IDictionary<K, V> pDic, Action<K, V> pAction)
        {
            foreach (var kv in pDic.ToList())
                pAction(kv.Key, kv.Value);
        }

        /// <summary>The value under <paramref name="pKey"/> as T (converted when it came from JSON), adding <paramref name="pValue"/> when absent.</summary>
        public static T GetOrAdd<T>(this IDictionary pDic, object pKey, T pValue)
        {
            if (pDic.Contains(pKey))
            {
                var existing = pDic[pKey];
                if (existing is T t)
                    return t;
                if (existing != null && existing.TryTo<T>(out var converted) && converted != null)
                {
                    pDic[pKey] = converted;
                    return converted;
                }
            }
            pDic[pKey] = pValue;
            return pValue;
        }

        public static IDictionary AddRange(this IDictionary pDic, IDictionary? pOther)
        {
            if (pOther != null)
                foreach (DictionaryEntry e in pOther)
                    pDic[e.Key] = e.Value;
            return pDic;
        }

        /// <summary>Adds the pair; when <paramref name="pSubstituir"/> is true an existing key gets the new value instead of failing.</summary>
        public static void Add<K, V>(this IDictionary<K, V> pDic, K pKey, V pValue, bool pSubstituir)
        {
            if (pSubstituir)
                pDic[pKey] = pValue;
            else
                pDic.Add(pKey, pValue);
        }

        /// <summary>The value under the key converted to T, or <paramref name="pDefault"/>.</summary>
        public static T LibGetValueOrDefault<T>(this IDictionary? pDic, object pKey, T pDefault = default!)
        {
            if (pDic == null || !pDic.Contains(pKey))
                return pDefault;
            var v = pDic[pKey];
            if (v is T t)
                return t;
            return v != null && v.TryTo<T>(out var c) && c != null ? c : pDefault;
        }
    }
}
