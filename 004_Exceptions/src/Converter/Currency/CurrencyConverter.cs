/*
 * Formats decimals as currency text in the current culture, and parses such text back by its
 * digits alone.
 */
using System;
using System.Text.RegularExpressions;

namespace JaldaTo.Converter.Currency;

public class CurrencyConverter
{
    public static string ToString(decimal value, int decimais = 2)
    {
        return decimal.Parse(value.ToString()).ToString($"C{decimais}");
    }

    public static decimal ToDecimal(string texto, int decimais = 2)
    {
        var digitos = Regex.Replace(texto,"\\D","");
        if (digitos.Length <= 0)
            return decimal.Zero;
            
        // A digit string too long for a long fails here and yields zero. For example, '$ 12.34'
        // keeps 1234, which divided by 10^2 gives 12.34.
        if(!long.TryParse(digitos, out var longValue))
            return decimal.Zero;
            
        if (longValue > 0)
        {
            var multiplier  = Math.Pow(10, decimais); //10 ^ decimals
            return longValue / (decimal)multiplier;
        }
        else
        {
            return decimal.Zero;
        }
    }
}
