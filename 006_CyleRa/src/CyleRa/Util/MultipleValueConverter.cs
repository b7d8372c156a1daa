/*
 * Converter built as a chain: both directions start as identity, and each AddConverter or
 * AddConverterBack wraps the previous function, so steps run in the order added.
 */
using System;
using Xamarin.Forms;

namespace CyleRa.Util
{
	public class MultipleValueConverter : ValueConverter<object, object>
	{
		public MultipleValueConverter()
			: base(valor => valor, valor => valor)
		{
		}

		public void AddConverter<TSource, TDest>(Func<TSource, TDest> pConverter)
		{
			Func<object, object> oldConvertFunc = ConvertFunc;
			ConvertFunc = valor =>
			{
				object valorRetorno = oldConvertFunc(valor);
				// Casts the previous step's output; a type mismatch throws and is reported by
				// ValueConverter.Convert.
				return pConverter((TSource)valorRetorno);
			};
		}

		public void AddConverterBack<TDest, TSource>(Func<TDest, TSource> pConverter)
		{
			Func<object, object> oldConvertFunc = ConvertBackFunc;
			ConvertBackFunc = valor =>
			{
				object valorRetorno = oldConvertFunc(valor);
				return pConverter((TDest)valorRetorno);
			};
		}
	}
}
