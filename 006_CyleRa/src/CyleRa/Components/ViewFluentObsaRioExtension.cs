/*
 * Fluent setters for children, content, width request, visibility and margin. Each sets one thing
 * and returns the same view so calls chain.
 */
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>Fluent setters that ObsaRio's pages use to build views in one expression.</summary>
    public static class ViewFluentObsaRioExtension
    {
        /// <summary>
        /// Children are appended in array order after any existing ones.
        /// </summary>
        public static TLayout WithChildren<TLayout>(this TLayout pLayout, params View[] pChildren) where TLayout : Layout<View>
        {
            foreach (View child in pChildren)
                pLayout.Children.Add(child);
            return pLayout;
        }

        /// <summary>
        /// Replaces any previous Content.
        /// </summary>
        public static TContent WithContent<TContent>(this TContent pContentView, View pContent) where TContent : ContentView
        {
            pContentView.Content = pContent;
            return pContentView;
        }

        /// <summary>
        /// WidthRequest is only a request; layout may still give a different width.
        /// </summary>
        public static TView WithWidthRequest<TView>(this TView pView, double pWidth) where TView : VisualElement
        {
            pView.WidthRequest = pWidth;
            return pView;
        }

        public static TView WithIsVisible<TView>(this TView pView, bool pVisivel) where TView : VisualElement
        {
            pView.IsVisible = pVisivel;
            return pView;
        }

        /// <summary>
        /// Values go to Thickness in left, top, right, bottom order, matching the parameters.
        /// </summary>
        public static TView WithMargin<TView>(this TView pView, double pLeft, double pTop, double pRight, double pBottom) where TView : View
        {
            pView.Margin = new Thickness(pLeft, pTop, pRight, pBottom);
            return pView;
        }
    }
}
