/*
 * Builds a ContentView's content from a stored factory. SetContent stores the factory and builds
 * the content at once. The property-changed callback given to ReloadProperty.Create calls the
 * factory again on each change, replacing Content with a freshly built view.
 */
using System;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class ReloadView : ContentView
    {
        Func<View> ContentFunc
        {
            get { return _contentFunc; }
            set
            {
                if (Equals(_contentFunc, value))
                    return;
                _contentFunc = value;
                OnPropertyChanged();
            }
        }

        public static Xamarin.Forms.BindableProperty ReloadProperty => CyleRa.Components.ReloadProperty.Create<ReloadView>((bindable, oldValue, newValue) =>
        {
            ((ReloadView)bindable).OnValuePropertyChanged();
        });

        public ReloadView()
        {
        }

        public ReloadView SetContent(Func<View> pView)
        {
            ContentFunc = pView;

            OnValuePropertyChanged();

            return this;
        }

        void OnValuePropertyChanged()
        {
            // If no factory is set yet, a reload leaves Content unchanged.
            if (ContentFunc != null)
                Content = ContentFunc();
        }

        private Func<View> _contentFunc;
    }
}
