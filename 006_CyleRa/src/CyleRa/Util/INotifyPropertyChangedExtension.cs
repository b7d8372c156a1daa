/*
 * Runs an async callback whenever one property of an INotifyPropertyChanged object raises a
 * change, the property being chosen by a lambda expression instead of a string.
 */
using JaldaTo;
using CyleRa.Services;
using System.ComponentModel;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CyleRa.Util
{

	public static class INotifyPropertyChangedExtension
	{
        public static void ObservableProperty<TNotifyPropertyChanged, TProperty>(this TNotifyPropertyChanged pObjetoObservado, Expression<Func<TNotifyPropertyChanged, TProperty>> pPropertyObservada, Func<Task> pFunc)
			where TNotifyPropertyChanged : INotifyPropertyChanged
		{
			var nameProperty = PropertyUtil.GetPropertyName(pPropertyObservada);

			// The handler stays attached for the object's lifetime; callback errors go to
			// Error.HandleException because nothing awaits an event handler.
			pObjetoObservado.PropertyChanged += async (sender, evento) =>
			{
				if (evento.PropertyName == nameProperty)
					try
					{
						await pFunc.Invoke();
					}
					catch (Exception erro)
					{
						await Error.HandleException(erro);
					}
			};

		}

        public static void ObservableProperty<TNotifyPropertyChanged, TProperty>(this TNotifyPropertyChanged pObjetoObservado, Expression<Func<TNotifyPropertyChanged, TProperty>> pPropertyObservada, Func<TProperty, Task> pFunc)
            where TNotifyPropertyChanged : class, INotifyPropertyChanged
		{
			pObjetoObservado.ObservableProperty(pPropertyObservada, async () =>
			{
				// Read by property name after the change, so the callback receives the new value.
				TProperty propertyValue = PropertyUtil.GetPropertyValue<TNotifyPropertyChanged, TProperty>(pObjetoObservado, PropertyUtil.GetPropertyName(pPropertyObservada));
				await pFunc.Invoke(propertyValue);
			});
		}
	}
}
