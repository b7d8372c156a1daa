// Stand-in for Xamarin.CommunityToolkit.Behaviors.Internals (BaseBehavior): a behaviour that keeps its view
// and hears the view's property changes.
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors.Internals
{
    public abstract class BaseBehavior<TView> : Behavior<TView> where TView : VisualElement
    {
        protected TView View { get; private set; }

        protected virtual void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected override void OnAttachedTo(TView bindable)
        {
            base.OnAttachedTo(bindable);
            View = bindable;
            bindable.PropertyChanged += OnViewPropertyChanged;
        }

        protected override void OnDetachingFrom(TView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= OnViewPropertyChanged;
            View = null;
        }
    }
}
