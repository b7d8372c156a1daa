/*
 * Provides fluent Label helpers that set one property and return the same label, keeping its
 * concrete type for further chaining.
 */
using CyleRa.Util;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class LabelStyleExtension
    {
        public static TLabel SetFontSize<TLabel>(this TLabel pLabel, NamedSize pFontSizeEnum)
            where TLabel : Label
        {
            // Device.GetNamedSize resolves the named size for this label's type on the current
            // platform, and the numeric overload then applies it.
            var font_size = Device.GetNamedSize(pFontSizeEnum, pLabel);
            
            return pLabel.SetFontSize<TLabel>(font_size);
        }

        public static TLabel SetFontSize<TLabel>(this TLabel pLabel, double pFontSize)
            where TLabel : Label
        {
            pLabel.FontSize = pFontSize;

            return pLabel;
        }
        
        public static TLabel Icon<TLabel>(this TLabel pLabel, string pIcon)
            where TLabel : Label
        {
            pLabel.Text = pIcon;
            // The text is drawn with the "Material" font family, so pIcon must be a character from
            // that font to appear as an icon.
            pLabel.FontFamily = "Material";
            
            return pLabel;
        }
    }
}
