/*
 * Counts decimal places and formats currency.
 */
using System.Globalization;
using System.Linq;

namespace JaldaTo
{
    public static class DecimalExtension
    {
        public static int DecimalDigits(this decimal n)
        {
            // 1.250m gives "1.250", so 3, because trailing zeros count; 5m gives 0.
            return n.ToString(CultureInfo.InvariantCulture).SkipWhile(c => c != '.').Skip(1).Count();
        }

        public static string ToCurrency(this decimal value){
            // "C" follows the current culture.
            return  value.ToString("C");
        }
    }
}
