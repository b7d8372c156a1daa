/*
 * Generates random CNPJ numbers with check digits for test data.
 */
using System;
using JaldaTo.Validations;

namespace JaldaTo.Utils.Geradores
{
    /// <summary>Makes valid CNPJs (digits only) for test data.</summary>
    public static class GeradorCnpj
    {
        private static readonly Random Aleatorio = new Random();

        public static string Gerar()
        {
            string raiz;
            // Random is not thread-safe, so access is locked. The root is 1 to 99999999 padded to
            // eight digits, so 42 gives "00000042".
            lock (Aleatorio) raiz = Aleatorio.Next(1, 100000000).ToString("D8");
            // Appending "0001" makes the 12-digit base that DigitosCnpj completes.
            string base12 = raiz + "0001";
            return base12 + CnpjCpf.DigitosCnpj(base12);
        }
    }
}
