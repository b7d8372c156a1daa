using System.Collections;
using System.Collections.ObjectModel;

namespace JaldaTo
{
    public static class IEnumerableTypedExtension
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> pItens, Action<T> pAction)
        {
            foreach (var item in pItens)
                pAction(item);
            return pItens;
        }

        public static IEnumerable ForEach<T>(this IEnumerable pItens, Action<T> pAction)
        {
            foreach (var item in pItens)
                pAction((T)item!);
            return pItens;
        }

        /// <summary>Runs <paramref name="pAction"/> for each item, one after the other.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> pItens, Func<T, Task> pAction)
        {
            foreach (var item in pItens.ToList())
                await pAction(item);
        }

        /// <summary>Runs <paramref name="pAction"/> for each item of a non-generic list, as T, one after the other.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable pItens, Func<T, Task> pAction)
        {
            foreach (var item in pItens.Cast<T>().ToList())
                await pAction(item);
        }

        /// <summary>Runs <paramref name="pAction"/> for all items at once and waits for all (every failure is reported).</summary>
        public static async Task ForEachParallelAsync<T>(this IEnumerable<T> pItens, Func<T, Task> pAction, int pMaxParallel = 8)
        {
            using var gate = new SemaphoreSlim(Math.Max(1, pMaxParallel));
            var tasks = pItens.ToList().Select(async item =>
            {
                await gate.WaitAsync();
                try { await pAction(item); }
                finally { gate.Release(); }
            }).ToArray();
            await Task.WhenAll(tasks).WithAggregatedExceptions();
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> pItens) => new(pItens);

        /// <summary>Removes the items for which <paramref name="pCondicao"/> answers true; gives how many were removed.</summary>
        public static async Task<int> RemoveAll<T>(this ICollection<T> pLista, Func<T, Task<bool>> pCondicao)
        {
            var remover = new List<T>();
            foreach (var item in pLista.ToList())
                if (await pCondicao(item))
                    remover.Add(item);
            foreach (var item in remover)
                pLista.Remove(item);
            return remover.Count;
        }

        /// <summary>Adds the items of a (possibly non-generic) sequence, as TItem, and returns the list.</summary>
        public static TList AddEnumerable<TList, TItem>(this TList pLista, IEnumerable? pItens) where TList : ICollection<TItem>
        {
            if (pItens != null)
                foreach (var item in pItens)
                    pLista.Add((TItem)item!);
            return pLista;
        }

        public static ICollection<T> AddRange<T>(this ICollection<T> pLista, IEnumerable<T> pItens)
        {
            foreach (var item in pItens.ToList())
                pLista.Add(item);
            return pLista;
        }

        public static List<T> AddRange<T>(this List<T> pLista, T pItem)
        {
            pLista.Add(pItem);
            return pLista;
        }
    }
}
