// Stand-in for Xam.Plugin (PopupMenu): the menu opens on the text screen as a list of its items; the item the
// person answers raises OnItemSelected, and `back` closes the menu with no choice.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Libs.Phone;

namespace Xam.Plugin
{
    public class PopupMenu
    {
        public delegate void ItemSelectedHandler(string item);

        public event ItemSelectedHandler OnItemSelected;

        public IEnumerable<string> ItemsSource { get; set; }

        /// <summary>Opens the menu next to <paramref name="relativeTo"/>; the choice comes later, through OnItemSelected.</summary>
        public async void ShowPopup(View relativeTo)
        {
            var items = (ItemsSource ?? Enumerable.Empty<string>()).Where(i => i != null).ToArray();
            if (items.Length == 0) return;
            var chosen = await Screen.Ask("menu", null, null, "Cancel", items);
            if (chosen != null) OnItemSelected?.Invoke(chosen);
        }
    }
}
