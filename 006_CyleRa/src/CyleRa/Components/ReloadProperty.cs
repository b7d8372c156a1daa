/*
 * Creates one-off bindable properties whose change callback fires for each new non-null value and
 * then resets the property to null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyleRa.Components
{
    public static class ReloadProperty
    {
        public static BindableProperty Create<TBindableObject>(Action pPropertyChangedFunc)
        {
            return Create<TBindableObject>((bindableObject, oldValue, newValue) =>
            {
                // The bindable and its old and new values are dropped, so the action only learns
                // that a change happened.
                pPropertyChangedFunc.Invoke();
            });
        }
        
        public static BindableProperty Create<TBindableObject>(Action<BindableObject, object, object> pPropertyChangedFunc)
        {
            BindableProperty reloadProperty = null;
            // A new Guid name per call makes every created property distinct. reloadProperty is
            // declared first so the callback can refer to it.
            reloadProperty = BindableProperty.Create(Guid.NewGuid().ToString(), typeof(object), typeof(TBindableObject), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    if (oldValue != newValue && newValue != null)
                    {
                        pPropertyChangedFunc.Invoke(bindable, oldValue, newValue);
                        // Resetting to null means a later identical value still differs from null
                        // and fires again.
                        Device.BeginInvokeOnMainThread(() => bindable.SetValueCore(reloadProperty, null));
                    }
                });
            return reloadProperty;
        }
    }
}
