/*
 * Adapts typed conversion functions to IValueConverter for bindings; forward failures are reported
 * in the background instead of thrown, tagged with the stack trace from where the converter was
 * created.
 */
using System;
using System.Globalization;
using JaldaTo.Exceptions;
using CyleRa.Services;
using Xamarin.Forms;

namespace CyleRa.Util
{
	public class ValueConverter<TSource, TDest> : IValueConverter
	{
		protected Func<TSource, TDest> ConvertFunc { get; set; }
		protected Func<TDest, TSource> ConvertBackFunc { get; set; }
		protected string CreateStackTrace { get; set; } = "";

		public ValueConverter(Func<TSource, TDest> pConverterFunc, Func<TDest, TSource> pConverterBackFunc = null)
		{
			ConvertFunc = pConverterFunc;
			ConvertBackFunc = pConverterBackFunc;
			
			// Recorded at construction so an error report points to the code that built the
			// converter, not the binding engine.
			CreateStackTrace = Environment.StackTrace;
		}
		
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A null or wrongly typed value fails this cast and is handled like any other
				// error, returning null.
				return ConvertFunc.Invoke((TSource)value);
			}
			catch (Exception erro)
			{
				ValmelorException exception = ValmelorException.CreateInstance(erro, null, false);
				exception.CustomStackTrace = CreateStackTrace + " - " + erro.StackTrace;

				TaskUtil.RunNoWait(() => Error.HandleException(exception, false, false));
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object returnValue;

			// Without a back function this throws to the caller, unlike the forward direction,
			// which only reports.
			if (ConvertBackFunc != null)
			{
				try
				{
					returnValue = ConvertBackFunc.Invoke((TDest)value);
				}
				catch (Exception erro)
				{
					ValmelorException exception = ValmelorException.CreateInstance(erro, null, false);
					exception.CustomStackTrace = CreateStackTrace + " - " + erro.StackTrace;

					TaskUtil.RunNoWait(() => Error.HandleException(exception, false, false));
					returnValue = null;
				}
			}
			else
				throw new ArgumentNullException("Parâmetro 'pConverterBackFunc' não definido!");

			return returnValue;
		}
	}
}
