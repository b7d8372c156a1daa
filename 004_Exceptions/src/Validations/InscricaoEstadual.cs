/*
 * Validar normalizes the input and hands the digits-only string to the UF's rule in Regras. Rules
 * are built from small helpers: Soma forms a weighted sum, Ciclo and Pesos supply the weights, Dv
 * compares one digit with a function of that sum, and Dois chains two Dv checks. States whose
 * layout does not fit have their own methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldaTo.Validations
{
    /// <summary>
    /// State registration (IE) check by UF, with each state's length, prefix and check-digit rule
    /// (as published by SINTEGRA). "ISENTO" (exempt) is accepted for any state.
    /// </summary>
    public static class InscricaoEstadual
    {
        public static bool Validar(string ie, string uf)
        {
            string texto = (ie ?? "").Trim(), estado = (uf ?? "").Trim().ToUpperInvariant();
            // Exemption is checked before the UF, so "isento" is true even for an unknown UF.
            if (string.Equals(texto, "ISENTO", StringComparison.OrdinalIgnoreCase)) return true;
            // Regras uses the default case-sensitive comparer, hence the upper-cased UF; an
            // unknown UF gives false.
            if (texto.Length == 0 || !Regras.TryGetValue(estado, out var regra)) return false;

            // only SP's rural producers ("P-...") carry a letter
            bool rural = estado == "SP" && texto.StartsWith("P", StringComparison.OrdinalIgnoreCase);
            // Any letter besides SP's leading P rejects the number; dots, dashes and slashes are
            // simply dropped below.
            if (texto.Skip(rural ? 1 : 0).Any(char.IsLetter)) return false;
            string d = new string(texto.Where(char.IsDigit).ToArray());
            // An all-zero number is rejected here; CE's rule, for one, would pass 000000000 (sum
            // 0, digit 0).
            if (d.Length == 0 || d.All(c => c == '0')) return false;
            return rural ? ProdutorRuralSp(d) : regra(d);
        }

        /// <summary>
        /// Keyed by upper-case UF. Each rule checks length and any fixed prefix, then the check
        /// digits. PR uses weights 2..7, RN weights each digit by d.Length - k, and MT left-pads to
        /// 11 digits. RO's 9-digit form skips its first three digits, and RR compares a 1..8
        /// weighted sum mod 9.
        /// </summary>
        private static readonly Dictionary<string, Func<string, bool>> Regras = new Dictionary<string, Func<string, bool>>
        {
            ["AC"] = d => d.Length == 13 && d.StartsWith("01") && Dois(d, 11, Mod11Zero, Mod11Zero),
            ["AL"] = d => d.Length == 9 && d.StartsWith("24") && "03578".Contains(d[2]) && Dv(d, 8, s => s * 10 % 11 % 10),
            ["AP"] = d => d.Length == 9 && d.StartsWith("03") && Amapa(d),
            ["AM"] = d => d.Length == 9 && Dv(d, 8, s => s < 11 ? 11 - s : Mod11Zero(s)),
            ["BA"] = Bahia,
            ["CE"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["DF"] = d => d.Length == 13 && d.StartsWith("07") && Dois(d, 11, Mod11Zero, Mod11Zero),
            ["ES"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["GO"] = Goias,
            ["MA"] = d => d.Length == 9 && d.StartsWith("12") && Dv(d, 8, Mod11Zero),
            ["MT"] = d => d.Length <= 11 && Dv(d.PadLeft(11, '0'), 10, Mod11Zero),
            ["MS"] = d => d.Length == 9 && (d.StartsWith("28") || d.StartsWith("50")) && Dv(d, 8, Mod11Zero),
            ["MG"] = MinasGerais,
            ["PA"] = d => d.Length == 9 && d.StartsWith("15") && Dv(d, 8, Mod11Zero),
            ["PB"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["PR"] = d => d.Length == 10 && Dv(d, 8, Mod11Zero, Ciclo(8, 7)) && Dv(d, 9, Mod11Zero, Ciclo(9, 7)),
            ["PE"] = d => d.Length == 9 ? Dois(d, 7, Mod11Zero, Mod11Zero)
                        : d.Length == 14 && Dv(d, 13, s => (11 - s % 11) % 10, Pesos(5, 4, 3, 2, 1, 9, 8, 7, 6, 5, 4, 3, 2)),
            ["PI"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["RJ"] = d => d.Length == 8 && Dv(d, 7, Mod11Zero, Ciclo(7, 7)),
            ["RN"] = d => (d.Length == 9 || d.Length == 10) && d.StartsWith("20") && Dv(d, d.Length - 1, s => s * 10 % 11 % 10, k => d.Length - k),
            ["RS"] = d => d.Length == 10 && Dv(d, 9, Mod11Zero),
            ["RO"] = d => d.Length == 14 ? Dv(d, 13, s => (11 - s % 11) % 10)
                        : d.Length == 9 && Dv(d.Substring(3), 5, s => (11 - s % 11) % 10),
            ["RR"] = d => d.Length == 9 && d.StartsWith("24") && Soma(d, 8, i => i + 1) % 9 == d[8] - '0',
            ["SC"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["SP"] = d => d.Length == 12 && Sp(d, 8, Pesos(1, 3, 4, 5, 6, 7, 8, 10)) && Sp(d, 11, Pesos(3, 2, 10, 9, 8, 7, 6, 5, 4, 3, 2)),
            ["SE"] = d => d.Length == 9 && Dv(d, 8, Mod11Zero),
            ["TO"] = d => d.Length == 9 ? Dv(d, 8, Mod11Zero)
                        : d.Length == 11 && new[] { "01", "02", "03", "99" }.Contains(d.Substring(2, 2)) && Dv(d.Remove(2, 2), 8, Mod11Zero),
        };

        /// <summary>11 - (sum mod 11), and 0 when that is 10 or 11: the rule most states share.</summary>
        private static int Mod11Zero(int soma) { int r = soma % 11; return r < 2 ? 0 : 11 - r; }

        /// <summary>Sum of the first <paramref name="n"/> digits times their weights (default: 2..9 from the right, repeating).</summary>
        private static int Soma(string d, int n, Func<int, int>? peso = null)
        {
            // Ciclo(n, 9) gives the rightmost digit weight 2 and climbs to 9 before restarting: n
            // = 8 gives 9,8,…,2; n = 11 gives 4,3,2,9,…,2.
            peso ??= Ciclo(n, 9);
            int soma = 0;
            for (int i = 0; i < n; i++) soma += (d[i] - '0') * peso(i);
            return soma;
        }

        /// <summary>Weights 2..<paramref name="max"/> from the rightmost of <paramref name="n"/> digits, repeating.</summary>
        private static Func<int, int> Ciclo(int n, int max) => k => (n - 1 - k) % (max - 1) + 2;

        /// <summary>
        /// Weight k is the k-th listed value, so the list needs one entry per summed digit.
        /// </summary>
        private static Func<int, int> Pesos(params int[] pesos) => k => pesos[k];

        /// <summary>The digit after the first <paramref name="n"/> digits equals calc(weighted sum).</summary>
        private static bool Dv(string d, int n, Func<int, int> calc, Func<int, int>? peso = null) =>
            d.Length > n && calc(Soma(d, n, peso)) == d[n] - '0';

        /// <summary>Two trailing check digits: the first over n digits, the second over n+1.</summary>
        private static bool Dois(string d, int n, Func<int, int> calc1, Func<int, int> calc2) =>
            d.Length == n + 2 && Dv(d, n, calc1) && Dv(d, n + 1, calc2);

        private static bool Amapa(string d)
        {
            // The first 8 digits select the constants: p is added to the sum, and dz is the digit
            // used when v comes out 11. Numbers outside both ranges use 0 for both.
            long numero = long.Parse(d.Substring(0, 8));
            int p = 0, dz = 0;
            if (numero >= 3000001 && numero <= 3017000) { p = 5; dz = 0; }
            else if (numero >= 3017001 && numero <= 3019022) { p = 9; dz = 1; }
            // E.g. sum 28 with p = 5: 33 % 11 = 0, so v = 11 and the digit is dz, here 0.
            return Dv(d, 8, s => { int v = 11 - (s + p) % 11; return v == 10 ? 0 : v == 11 ? dz : v; });
        }

        private static bool Bahia(string d)
        {
            if (d.Length != 8 && d.Length != 9) return false;
            // Of 8 or 9 digits the last two are check digits, so n is 6 or 7.
            int n = d.Length - 2;
            // The deciding digit is the first one for 8 digits and the second for 9. Listed values
            // use modulo 10 (sum 123 gives (10 - 3) % 10 = 7); others use Mod11Zero.
            bool mod10 = "0123458".Contains(d[d.Length == 8 ? 0 : 1]);
            Func<int, int> calc = s => mod10 ? (10 - s % 10) % 10 : Mod11Zero(s);
            // the second digit is computed first, over the base digits; the first one over base + second
            string baseDigits = d.Substring(0, n);
            // dv2 is computed first from the base digits, then dv1 over base plus dv2 (weights
            // 7..2, then 8..2 for n = 6), yet the number carries dv1 first.
            int dv2 = calc(Soma(baseDigits, n));
            int dv1 = calc(Soma(baseDigits + dv2, n + 1));
            return d[n] - '0' == dv1 && d[n + 1] - '0' == dv2;
        }

        private static bool Goias(string d)
        {
            if (d.Length != 9 || !new[] { "10", "11", "15", "20", "21", "22", "23", "24", "25", "26", "27", "28", "29" }.Contains(d.Substring(0, 2))) return false;
            // This prefix is decided by its last digit alone: 0 or 1, with no sum.
            if (d.StartsWith("11094402")) return d[8] == '0' || d[8] == '1';
            long numero = long.Parse(d.Substring(0, 8));
            return Dv(d, 8, s =>
            {
                int r = s % 11;
                // Remainder 1 gives 1 only when the first 8 digits fall in the listed range and 0
                // otherwise; weights are the default 9..2.
                return r == 0 ? 0 : r == 1 ? (numero >= 10103105 && numero <= 10119997 ? 1 : 0) : 11 - r;
            });
        }

        private static bool MinasGerais(string d)
        {
            if (d.Length != 13) return false;
            // A 0 is inserted after the first three digits, turning the 11 base digits into 12
            // characters.
            string comZero = d.Substring(0, 3) + "0" + d.Substring(3, 8);
            int soma = 0;
            for (int i = 0; i < comZero.Length; i++)
            {
                int produto = (comZero[i] - '0') * (i % 2 == 0 ? 1 : 2);
                // The digits of each product are added, e.g. 7 × 2 = 14 adds 1 + 4 = 5.
                soma += produto / 10 + produto % 10;
            }
            // The distance up to the next multiple of 10 (sum 47 gives 3, sum 50 gives 0) must
            // match d[11].
            int dv1 = (10 - soma % 10) % 10;
            // The second digit covers the first 12 digits, dv1 included, with weights 3,2,11..2.
            return d[11] - '0' == dv1 && Dv(d, 12, Mod11Zero, Pesos(3, 2, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2));
        }

        /// <summary>SP: (weighted sum mod 11), keeping its rightmost digit.</summary>
        private static bool Sp(string d, int n, Func<int, int> pesos) => Dv(d, n, s => s % 11 % 10, pesos);

        /// <summary>SP rural producer "P-0MMMSSSS.D/000": digit after the first 8 digits.</summary>
        private static bool ProdutorRuralSp(string d) =>
            d.Length == 12 && Sp(d, 8, Pesos(1, 3, 4, 5, 6, 7, 8, 10));
    }
}
