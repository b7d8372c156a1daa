using System.Drawing;
using System.Net;
using System.Text;
using JaldaTo.Converter.Colors;

namespace JaldaTo
{
    public enum DirecaoCompletarString
    {
        esquerda,
        direita
    }

    public static class StringExtension
    {
        /// <summary>Only the digits of <paramref name="pValor"/> ("" for null).</summary>
        public static string ApenasNumeros(this string? pValor)
        {
            if (pValor == null)
                return "";
            var sb = new StringBuilder(pValor.Length);
            foreach (var c in pValor)
                if (c >= '0' && c <= '9')
                    sb.Append(c);
            return sb.ToString();
        }

        /// <summary>Joins the non-empty parts with <paramref name="pSeparador"/> between them.</summary>
        public static string Concat(string? pValor1, string pSeparador, string? pValor2) => pValor1.StrCat(pSeparador, pValor2);

        /// <summary>Appends <paramref name="pValor"/> with <paramref name="pSeparador"/> in between; an empty side gives the other side alone.</summary>
        public static string StrCat(this string? pOriginal, string pSeparador, string? pValor)
        {
            if (string.IsNullOrEmpty(pOriginal))
                return pValor ?? "";
            if (string.IsNullOrEmpty(pValor))
                return pOriginal;
            return pOriginal + pSeparador + pValor;
        }

        /// <summary>
        /// The text between <paramref name="pInicio"/> and <paramref name="pFim"/>; null when the start is not found;
        /// a null start means "from the beginning", a missing end means "to the end".
        /// </summary>
        public static string? Extract(this string? pTexto, string? pInicio, string pFim)
        {
            if (pTexto == null)
                return null;
            int start = 0;
            if (!string.IsNullOrEmpty(pInicio))
            {
                int i = pTexto.IndexOf(pInicio, StringComparison.Ordinal);
                if (i < 0)
                    return null;
                start = i + pInicio.Length;
            }
            int end = string.IsNullOrEmpty(pFim) ? -1 : pTexto.IndexOf(pFim, start, StringComparison.Ordinal);
            return end < 0 ? pTexto.Substring(start) : pTexto.Substring(start, end - start);
        }

        /// <summary>The item <paramref name="pIndex"/> of the text split by <paramref name="pSeparador"/> ("" when absent).</summary>
        public static string ItemSplit(this string? pTexto, string pSeparador, int pIndex)
        {
            if (pTexto == null)
                return "";
            var parts = pTexto.Split(new[] { pSeparador }, StringSplitOptions.None);
            return pIndex >= 0 && pIndex < parts.Length ? parts[pIndex].Trim() : "";
        }

        /// <summary>True for a colour written in hex: #RGB, #RRGGBB or #AARRGGBB (the # is optional for 6 or 8 digits).</summary>
        public static bool IsHex(this string? pTexto)
        {
            if (string.IsNullOrWhiteSpace(pTexto))
                return false;
            var s = pTexto.Trim();
            bool hash = s.StartsWith("#");
            if (hash)
                s = s.Substring(1);
            if (!(s.Length == 6 || s.Length == 8 || (hash && s.Length == 3)))
                return false;
            return s.All(Uri.IsHexDigit);
        }

        public static Color? HexToColor(this string? pHex)
        {
            if (!pHex.IsHex())
                return null;
            var s = pHex!.Trim();
            if (s.StartsWith("#") && s.Length == 4)
                s = "#" + string.Concat(s.Substring(1).Select(c => $"{c}{c}"));
            return ColorHexConverter.HexToColor(s);
        }

        public static string EscapeToHtml(this string? pTexto) => WebUtility.HtmlEncode(pTexto ?? "");

        /// <summary>
        /// Puts the letters and digits of <paramref name="pValor"/> into the '#' places of <paramref name="pMascara"/>,
        /// e.g. "12345678".ApplyMask("##.###-###") = "12.345-678". Stops where the value ends; extra characters are appended.
        /// </summary>
        public static string ApplyMask(this string? pValor, string pMascara)
        {
            if (string.IsNullOrEmpty(pValor))
                return "";
            if (string.IsNullOrEmpty(pMascara))
                return pValor;
            var chars = pValor.Where(char.IsLetterOrDigit).ToArray();
            var sb = new StringBuilder();
            int pos = 0;
            foreach (var m in pMascara)
            {
                if (pos >= chars.Length)
                    break;
                if (m == '#')
                    sb.Append(chars[pos++]);
                else
                    sb.Append(m);
            }
            while (pos < chars.Length)
                sb.Append(chars[pos++]);
            return sb.ToString();
        }

        public static string Completar(this string? pTexto, int pTamanho, DirecaoCompletarString pDirecao = DirecaoCompletarString.esquerda, char pCaracter = ' ')
        {
            pTexto ??= "";
            return pDirecao == DirecaoCompletarString.esquerda ? pTexto.PadLeft(pTamanho, pCaracter) : pTexto.PadRight(pTamanho, pCaracter);
        }

        public static Task<string> ToBase64(this string pTexto) => JaldaTo.Cryptos.Crypto.ToBase64(pTexto ?? "");

        public static Stream ToStream(this string? pTexto, Encoding? encoding = null) =>
            new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(pTexto ?? ""));

        public static string JoinToString(this IEnumerable<string?>? pItens, string pSeparador) =>
            pItens == null ? "" : string.Join(pSeparador, pItens);
    }
}
