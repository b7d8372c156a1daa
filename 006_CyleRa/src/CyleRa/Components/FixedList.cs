/*
 * Turns a ListView into a fixed list of given views. The views themselves are the items, and each
 * cell shows the view it is bound to as its own View.
 */
using JaldaTo;
using CyleRa.Util;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Layout = Xamarin.Forms.Layout;

namespace CyleRa.Components
{
    public class FixedList : ListView
    {
        public FixedList SetChildren(params View[] pChildren)
        {
            this.ItemsSource = pChildren;
            this.ItemTemplate = new DataTemplate(() =>
            {
                return new ViewCell()
                    .This(async viewCell =>
                    {
                        viewCell.BindBindingContextChangedEvent( async e =>
                        {
                            if (viewCell.BindingContext != null)
                            {
                                // The binding context is one of the Views passed to SetChildren,
                                // so it is cast back and placed in the cell. The assignment is
                                // queued through DeviceUtil.BeginInvokeOnMainThread.
                                DeviceUtil.BeginInvokeOnMainThread(() => viewCell.View = (View)viewCell.BindingContext);

                            }
                        });
                    });
            });

            return this;
        }
    }
}
