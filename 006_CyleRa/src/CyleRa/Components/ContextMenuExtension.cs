/*
 * Adds a tap-triggered popup menu to a view. On each tap, the item list is fetched fresh from the
 * supplied function. The items' Text values fill a PopupMenu, which is shown on the main thread.
 * The chosen text is then matched back to its item, and that item's Action runs in the background.
 */
using CyleRa.Util;
using System.Linq;
using Xamarin.Forms;
using Xam.Plugin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyleRa.Components
{
    public static class ContextMenuExtension
    {
        public static T AddContextMenu<T>(this T pView, Func<Task<List<ContextMenuItem>>> pFuncLista) where T : View
        {
            pView.SetTapCommand(async () =>
            {
                var lista = await pFuncLista();

                var popup = new PopupMenu();
                popup.ItemsSource = lista.Select(i => i.Text).ToList();
                popup.OnItemSelected += (pItemSelected) =>
                {
                    TaskUtil.RunNoWait(async () =>
                    {
                        // Items are matched by Text with First, so when two items share the same
                        // Text, the earlier one is always chosen.
                        var item = lista.First(i => i.Text == pItemSelected);
                        if (item.LockScreen)
                        {
                            // With LockScreen set, the action runs inside the handle returned by
                            // AppUi.TravarTela. That handle is disposed once the action finishes
                            // or throws.
                            await using (await JaldaTo.UI.AppUi.TravarTela())
                                await item.Action();
                        }
                        else
                        {
                            await item.Action();
                        }
                    });
                };

                DeviceUtil.BeginInvokeOnMainThread(() =>
                {
                    popup.ShowPopup(pView);
                });
            });

            return pView;
        }
    }

    public class ContextMenuItem
    {
        public string Text { get; set; } = "";
        public bool LockScreen { get; set; }

        /// <summary>
        /// The default Action completes at once, so selecting an item with no assigned Action does
        /// nothing.
        /// </summary>
        public Func<Task> Action { get; set; } = async () => { await Task.CompletedTask; };
    }
}
