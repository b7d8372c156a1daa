/*
 * Sets a view's FlexLayout basis in one call. When relative is true, value is a fraction of the
 * container (FlexSize(0.5) asks for half the main axis); otherwise it is an absolute length.
 */
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class ViewInFlexLayoutExtensions
    {
        public static TView FlexSize<TView>(
            this TView pView,
            double value,
            bool relative = true) where TView : View
            => pView.Basis(new FlexBasis((float)value, relative));
    }
}
