/*
 * Adds an ItemTapped handler to any ListView that casts the tapped item to TItem and awaits the
 * caller's async function.
 */
using CyleRa.Applications;
using CyleRa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Components
{

    public static class ListEventsExtension
    {
        public static TListView SetItemTappedEvent<TListView, TItem>(this TListView pList, Func<TItem, Task> pFunc)
            where TListView : ListView
        {
            pList.ItemTapped += async (sender, e) =>
            {
                // The handler is an async lambda on an event, so exceptions, including an
                // InvalidCastException from a mismatched item type, are caught here and passed to
                // Error.HandleException instead of escaping the event.
                try
                {
                    await ApplicationService.ConfigureThreadEvents();
                    await pFunc((TItem)e.Item);
                }
                catch (Exception exception)
                {
                    await Error.HandleException(exception, false, false);
                }
            };

            return pList;
        }
    }
}
