/*
 * Fluent Bind extensions that bind a component's property to a named property of an
 * INotifyPropertyChanged context. PropertyUtil takes that name from a lambda. Each binding goes
 * through a new MultipleValueConverter. It holds an optional user converter first, then one
 * forward and one back converter for each ICustomBaseBehavior on the element. A DispatcherBehavior
 * is attached to visual elements before the behaviors are collected, so its conversion joins the
 * chain. When no target property is given, CustomDefaultBindableProperties supplies the default.
 * BindBindingContextChangedEvent attaches an async handler whose errors go to
 * Error.HandleException.
 */
namespace CyleRa.Components
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using JaldaTo;
    using CyleRa.Applications;
    using CyleRa.Services;
    using CyleRa.Util;
    using Xamarin.CommunityToolkit.Behaviors.Internals;
    using Xamarin.CommunityToolkit.Markup;
    using Xamarin.Forms;

    public static class BindingExtension
    {
        public static TBindable Bind<TBindable, TContext, TProperty>(this TBindable bindable, TContext pContext, Expression<Func<TContext, TProperty>> keySelector, 
            BindingMode mode = BindingMode.Default, BindableProperty? property = null)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            string propertyName = PropertyUtil.GetPropertyName(keySelector);
            // A read-only input left on Default is bound OneWay, so the context is never written
            // back from it. An explicit mode is kept as given.
            if (mode == BindingMode.Default && bindable is InputView entry && entry.IsReadOnly)
            {
                mode = BindingMode.OneWay;
            }
            // Starts with no user converter, so only behavior converters, if any, act on the
            // value.
            MultipleValueConverter converter = new MultipleValueConverter();

            if(property == null) property = CustomDefaultBindableProperties.GetFor(bindable);
            // Must run before AddBehaviorsConverter, which only sees behaviors already on the
            // element.
            AddDispatcherBehavior(converter, bindable, property.PropertyName);
            
            AddBehaviorsConverter(converter, bindable, property.PropertyName);
            return bindable.Bind(property, propertyName, mode, converter, source: pContext);
        }
        
        public static TBindable Bind<TBindable, TContext, TComponentProperty, TContextProperty>(this TBindable bindable, TContext pContext,
            Expression<Func<TContext, TContextProperty>> keySelector,
            Func<TContextProperty, TComponentProperty> converter, Func<TComponentProperty, TContextProperty>? converterBack = null, 
            BindableProperty? property = null)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            string propertyName = PropertyUtil.GetPropertyName(keySelector);
            MultipleValueConverter multipleConverter = new MultipleValueConverter();
            // The user converter is added before the behavior converters, while converterBack is
            // added after the behaviors' back converters.
            multipleConverter.AddConverter(converter);
            
            if(property == null) property = CustomDefaultBindableProperties.GetFor(bindable);
            AddDispatcherBehavior(multipleConverter, bindable, property.PropertyName);
            
            AddBehaviorsConverter(multipleConverter, bindable, property.PropertyName);
            if (converterBack != null)
            {
               multipleConverter.AddConverterBack(converterBack);
            }
            
            // The mode is TwoWay only when converterBack is given, e.g. a text-to-int pair.
            // Otherwise it is OneWay, whatever the property's default mode.
            return bindable.Bind(property, propertyName, converterBack != null ? BindingMode.TwoWay : BindingMode.OneWay, multipleConverter, source: pContext);
        }

        /// <summary>Binding (modo padrao) da propriedade do contexto com a propriedade informada do componente.</summary>
        public static TBindable Bind<TBindable, TContext, TProperty>(this TBindable bindable, TContext pContext,
            Expression<Func<TContext, TProperty>> keySelector, BindableProperty propertyGet)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            // The explicit property is used instead of the component's default, and the mode stays
            // Default.
            return bindable.Bind(pContext, keySelector, BindingMode.Default, propertyGet);
        }

        /// <summary>Binding de mao unica com conversor para a propriedade informada.</summary>
        public static TBindable Bind<TBindable, TContext, TComponentProperty, TContextProperty>(this TBindable bindable, TContext pContext,
            Expression<Func<TContext, TContextProperty>> keySelector,
            Func<TContextProperty, TComponentProperty> converter, BindableProperty propertyGet)
            where TBindable : BindableObject
            where TContext : INotifyPropertyChanged
        {
            // Passing null for converterBack makes this a OneWay binding.
            return bindable.Bind(pContext, keySelector, converter, null, propertyGet);
        }

        private static void AddDispatcherBehavior(MultipleValueConverter multipleConverter,
            BindableObject bindableObject, string propertyName)
        {
            if (bindableObject is VisualElement visualElement)
            {
                // Adds at most one DispatcherBehavior per element, so repeated Bind calls don't
                // stack dispatchers. Non-visual bindables get none.
                if(!visualElement.Behaviors.Any(b => b is DispatcherBehavior))
                    visualElement.Behaviors.Add(new DispatcherBehavior());
            }
        }
        
        public static void AddBehaviorsConverter(MultipleValueConverter pMultipleConverter,
            BindableObject bindableObject, string propertyName)
        {
            if (bindableObject is VisualElement visualElement)
            {
                // Behaviors are read once, at bind time, so a behavior added to the element later
                // is not part of this binding's conversion.
                var behaviorsConvertes = visualElement.Behaviors.Where(b => b is ICustomBaseBehavior).Select(b => b as ICustomBaseBehavior).ToList();
                behaviorsConvertes.ForEach((behavior)=>
                {
                    if(behavior != null) {
                        // Each behavior receives the component property's name, so one behavior
                        // can treat different bound properties differently.
                        pMultipleConverter.AddConverter(delegate(object valor)
                        {
                            return behavior.BindConverter(valor, propertyName);
                        });
                        pMultipleConverter.AddConverterBack(delegate(object valor)
                        {
                            return behavior.BindConverterBack(valor, propertyName);
                        });
                    }    
                });
            }
        }
        
        public static TBindable BindBindingContextChangedEvent<TBindable>(this TBindable? bindable, Func<EventArgs, Task> pFunc) where TBindable : BindableObject
        {
            // The handler is async void. ApplicationService.ConfigureThreadEvents is awaited
            // before pFunc runs, and errors go to Error.HandleException rather than to the event
            // raiser.
            bindable!.BindingContextChanged += async (object o, EventArgs e) =>
            {
                try
                {
                    await ApplicationService.ConfigureThreadEvents();
                    await pFunc(e);
                }
                catch (Exception error)
                {
                    await Error.HandleException(error);
                }
            };
            return bindable;
        }
    }
}
