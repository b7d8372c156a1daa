/*
 * Converts colors to and from hexadecimal ARGB text, returning null for an empty color or for hex
 * that does not parse.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace JaldaTo.Converter.Colors;

public class ColorHexConverter
{
    public static string ColorToHex(Color pColor)
    {
        // This is the packed ARGB int in lowercase hex, so an opaque red gives 'ffff0000'.
        if(!pColor.IsEmpty)
            return Convert.ToString(pColor.ToArgb(), 16);
        else
            return null;
    }

    public static Color? HexToColor(string pHex)
    {
        if (pHex.StartsWith("#"))
        {
            pHex = pHex.Substring(1);
        }
        // Six digits carry only RGB, so an opaque alpha is prepended: '#00FF00' becomes
        // 'FF00FF00'.
        if (pHex.Length == 6)
        {
            pHex = "FF" + pHex;
        }
        var convertido = Int32.TryParse(pHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb);
        if (convertido)
        {
            return Color.FromArgb(argb);
        }

        return null;
    }
}
