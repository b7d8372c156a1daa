/*
 * Fluent extensions that fill a bindable property from an asynchronous computation instead of a
 * plain value. SetValueAsync runs a function once in the background and writes its result.
 * BindAsync binds a hidden ReloadProperty to a property of an INotifyPropertyChanged context, so
 * every change reruns an async converter. Results are written back through
 * DeviceUtil.BeginInvokeOnMainThread. When no target property is given,
 * CustomDefaultBindableProperties supplies the default. Both methods return the component at once,
 * before any value arrives, so they can be chained.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JaldaTo;
using CyleRa.Applications;
using CyleRa.Util;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class BindingAsyncExtension
    {
        public static TBindable SetValueAsync<TBindable, TComponentProperty>(
            this TBindable componente, Func<Task<TComponentProperty>> funcAsync,
            BindableProperty property = null)
            where TBindable : BindableObject
        {
            // Adapts a function that ignores the component to the overload below.
            return componente.SetValueAsync(c => funcAsync(), property);
        }
        
        public static TBindable SetValueAsync<TBindable, TComponentProperty>(
            this TBindable componente, Func<TBindable, Task<TComponentProperty>> funcAsync,
            BindableProperty property = null)
            where TBindable : BindableObject
        {
            
                // The work is not awaited here, so the component may still show its old value when
                // the caller continues.
                TaskUtil.RunNoWait(async () =>
                {
                    // The default property is resolved inside the background task, not when the
                    // extension is called.
                    if( property == null ) property = CustomDefaultBindableProperties.GetFor(componente);
               
                    TComponentProperty retorno = await funcAsync.Invoke(componente);
                    DeviceUtil.BeginInvokeOnMainThread(() => componente.SetValue(property, retorno));    
                });
                
                return componente;
        }
        
        public static TBindable BindAsync<TBindable, TContext, TComponentProperty, TContextProperty>(
            this TBindable componente, TContext pContext,
            Expression<Func<TContext, TContextProperty>> keySelector, Func<TContextProperty, Task<TComponentProperty>> converter,
            BindableProperty property = null)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            // Drops the component and the old value, passing only the new context value to
            // converter.
            return componente.BindAsync(pContext, keySelector, (c, o, n) => converter(n), property);
        }
        
        public static TBindable BindAsync<TBindable, TContext, TComponentProperty, TContextProperty>(
            this TBindable componente, TContext pContext,
            Expression<Func<TContext, TContextProperty>> keySelector, Func<TBindable, TContextProperty, TContextProperty, Task<TComponentProperty>> converter,
            BindableProperty property = null)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            string propertyName = PropertyUtil.GetPropertyName(keySelector);
                
            // The callback receives the component plus the old and new context values.
            // ReloadProperty skips null new values, so a context property set to null never
            // reaches converter.
            var reloadProperty = ReloadProperty.Create<TBindable>((bindable, oldValue, newValue) =>
            {
                TaskUtil.RunNoWait(async () =>
                {
                    await ApplicationService.ConfigureThreadEvents();

                    if( property == null ) property = CustomDefaultBindableProperties.GetFor(componente);
                    TComponentProperty retorno = await converter.Invoke((TBindable)bindable, (TContextProperty)oldValue, (TContextProperty)newValue);
                    // A null converter result leaves the current value in place rather than
                    // clearing it.
                    if (retorno != null)
                    {
                        DeviceUtil.BeginInvokeOnMainThread(() => bindable.SetValue(property, retorno));    
                    }
                });
            });
            // The OneWay binding of the hidden property to propertyName on pContext is what fires
            // the callback on each context change.
            componente.Bind(reloadProperty, propertyName, mode: BindingMode.OneWay, source: pContext);
            return componente;
        }
    }
}
