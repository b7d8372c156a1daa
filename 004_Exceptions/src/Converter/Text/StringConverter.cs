/*
 * Text helpers: one turns line breaks into HTML paragraphs, the other is a deprecated wrapper
 * around Crypto.FromBase64.
 */
using System;
using System.Threading.Tasks;
using JaldaTo.Cryptos;

namespace JaldaTo.Converter.Text;

public static class StringConverter
{
    public static string ConvertBreakLineToHtml(string psString)
    {
        var html = "";
        if (string.IsNullOrWhiteSpace(psString))
            return psString;
            
        // Splitting on both '\r' and '\n' with empty entries removed drops blank lines, so
        // 'a\r\n\r\nb' becomes '<p>a</p><p>b</p>'.
        var linhas = psString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var linha in linhas)
        {
            html += "<p>"+ linha +"</p>";
        }

        return html; 
    }
        
    [Obsolete("Método obsoleto, utilize Crypto.FromBase64")]
    public static async Task<byte[]> FromBase64StringAsync(string pBase64)
    {
        return await Crypto.FromBase64(pBase64);
    }
}
