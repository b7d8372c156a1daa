/*
 * Validar keeps only the digits and chooses the CPF or CNPJ path by length; any other length is
 * false. Each path rejects a wrong length and strings of one repeated digit. It then recomputes
 * the two check digits from the base digits and compares them with the last two.
 */
using System.Linq;

namespace JaldaTo.Validations
{
    /// <summary>Check digits of CPF (11 digits) and CNPJ (14 digits); punctuation is ignored.</summary>
    public static class CnpjCpf
    {
        public static bool Validar(string documento)
        {
            string d = new string((documento ?? "").Where(char.IsDigit).ToArray());
            return d.Length == 11 ? ValidarCpf(d) : d.Length == 14 && ValidarCnpj(d);
        }

        public static bool ValidarCpf(string cpf)
        {
            string d = new string((cpf ?? "").Where(char.IsDigit).ToArray());
            // Strings of one repeated digit, e.g. 11111111111, are rejected before the arithmetic.
            if (d.Length != 11 || d.Distinct().Count() == 1) return false;
            return d.EndsWith(DigitosCpf(d.Substring(0, 9)));
        }

        public static bool ValidarCnpj(string cnpj)
        {
            string d = new string((cnpj ?? "").Where(char.IsDigit).ToArray());
            if (d.Length != 14 || d.Distinct().Count() == 1) return false;
            return d.EndsWith(DigitosCnpj(d.Substring(0, 12)));
        }

        /// <summary>The two check digits of the 9 base digits of a CPF.</summary>
        public static string DigitosCpf(string base9)
        {
            string d = base9;
            for (int n = 0; n < 2; n++)
            {
                int soma = 0;
                // Weights run from d.Length + 1 down to 2: 10..2 over the 9 base digits, then
                // 11..2 once the first digit is appended. E.g. base 111444777 sums to 162, and 162
                // % 11 = 8, giving digit 3; the second pass sums to 204, and 204 % 11 = 6, giving
                // 5.
                for (int i = 0; i < d.Length; i++) soma += (d[i] - '0') * (d.Length + 1 - i);
                int r = soma % 11;
                // Remainders 0 and 1 give 0; otherwise 11 - r, always a single digit.
                d += r < 2 ? "0" : (11 - r).ToString();
            }
            return d.Substring(9);
        }

        /// <summary>The two check digits of the 12 base digits of a CNPJ.</summary>
        public static string DigitosCnpj(string base12)
        {
            string d = base12;
            for (int n = 0; n < 2; n++)
            {
                int soma = 0;
                // Weights cycle 2..9 from the right: 5,4,3,2,9,8,7,6,5,4,3,2 over 12 digits, then
                // 6,5,4,3,2,9,…,2 over 13.
                for (int i = 0; i < d.Length; i++) soma += (d[i] - '0') * ((d.Length - 1 - i) % 8 + 2);
                int r = soma % 11;
                d += r < 2 ? "0" : (11 - r).ToString();
            }
            return d.Substring(12);
        }
    }
}
