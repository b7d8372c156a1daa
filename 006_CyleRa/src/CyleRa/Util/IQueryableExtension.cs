/*
 * Materializes a query into an ObservableCollection, retrying when it throws
 * InvalidOperationException.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace CyleRa.Util
{
	public static class IQueryableExtension
	{
		public static async Task<ObservableCollection<TItem>> ToObservableCollectionAsync<TItem>(this IQueryable<TItem> pQueryable)
		{
			int tentativas = 1;
			ObservableCollection<TItem> collection;

			while (true)
			{
				try
				{
					collection = new ObservableCollection<TItem>(await pQueryable.ToListAsync());
					break;
				}
				catch(InvalidOperationException exception)
				{
					// Three attempts, one second apart: failures 1 and 2 wait and retry, the third
					// rethrows; other exception types propagate at once.
					if (tentativas >= 3)
						throw;

					await Task.Delay(1000);
					tentativas++;
				}
			}

			return collection;
		}
	}
}
