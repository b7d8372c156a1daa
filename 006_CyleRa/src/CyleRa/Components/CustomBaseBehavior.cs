/*
 * Base behavior whose converters pass values through unchanged. BindingExtension uses such
 * behaviors as hooks in each binding's converter chain. DispatcherBehavior overrides the forward
 * step to wrap observable collections in ObservableCollectionProxyDispatcher.
 */
using JaldaTo;
using CyleRa.Util;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class CustomBaseBehavior<TView> : BaseBehavior<TView>, ICustomBaseBehavior where TView : VisualElement
    {
        public virtual object BindConverter(object valor, string propertyName)
        {
            return valor;
        }

        public virtual object BindConverterBack(object valor, string propertyName)
        {
            return valor;
        }

        public virtual void SetViewValue(BindableProperty pProperty, object pValue)
        {
            // Does nothing when the behavior is not attached to a view.
            View?.SetValueCore(pProperty, pValue);
        }
    }
    
    public class DispatcherBehavior : CustomBaseBehavior<VisualElement>
    {
        public override object BindConverter(object valor, string propertyName)
        {
            object newValue = base.BindConverter(valor, propertyName);
            // Only the forward direction wraps; other values and plain lists pass through as they
            // are.
            if (newValue is System.Collections.IList list && list.IsObservableCollection())
            {
                newValue = new ObservableCollectionProxyDispatcher(list);
            }
            return newValue;
        }
    }
}
