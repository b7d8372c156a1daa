/*
 * Fluent helpers that style a Button and return it for chaining. They set an icon as text in the
 * Material font, a font size, or an image from a file or an embedded resource. SVG names are
 * always loaded as embedded SVG resources at a square size and colored. The same color is also
 * applied as the tint through SetTintColor.
 */
namespace CyleRa.Components
{
    using System;
    using CyleRa.Applications;
    using Xamarin.Forms;
    using Xamarin.Forms.Svg;

    public static class ButtonStyleExtension
    {
        public static TButton Icon<TButton>(this TButton pButton, string pIcon)
            where TButton : Button
        {
            // The icon string is shown as text, so it only renders as a glyph if the "Material"
            // font maps those characters.
            pButton.Text = pIcon;
            pButton.FontFamily = "Material";
            return pButton;
        }

        public static TButton SetFontSize<TButton>(this TButton pButton, NamedSize pFontSizeEnum) where TButton : Button
        {
            // The named size is resolved for this button before the numeric overload sets it.
            return SetFontSize(pButton, Device.GetNamedSize(pFontSizeEnum, pButton));
        }
        public static TButton SetFontSize<TButton>(this TButton pButton, double pFontSize) where TButton : Button
        {
            pButton.FontSize = pFontSize;
            return pButton;
        }
        
        public static TButton SetImage<TButton>(this TButton pButton, string pImageName, Color? color = null, double size = 30) where TButton : Button
        {
            // With no color given, the "PrimaryTextColor" resource is used, with Color.Black
            // passed as its fallback.
            color ??= Application.Current.GetColorResource("PrimaryTextColor", Color.Black);
            // The check ignores case and looks only at the ending: "logo.SVG" takes the SVG branch
            // and "logo.png" loads from file.
            if (!pImageName.ToLower().EndsWith("svg"))
            {
                pButton.ImageSource = ImageSource.FromFile(pImageName);    
            }
            else
            {
                // size sets both width and height, e.g. the default 30 gives a 30×30 image. It has
                // no effect on non-SVG images.
                pButton.ImageSource = SvgImageSource.FromSvgResource(pImageName, size, size, color.GetValueOrDefault());       
            }
            
            pButton.SetTintColor(color);
            return pButton;
        }

        public static TButton SetImageResource<TButton>(this TButton pButton, string pImageName, Color? color = null, double size = 30) where TButton : Button
        {
            color ??= Application.Current.GetColorResource("PrimaryTextColor", Color.Black);
            
            if (!pImageName.ToLower().EndsWith("svg"))
            {
                pButton.ImageSource = ImageSource.FromResource(pImageName);
            }
            else
            {
                pButton.ImageSource = SvgImageSource.FromSvgResource(pImageName, size, size, color.GetValueOrDefault());       
            }
            
            pButton.SetTintColor(color);
            
            return pButton;
        }
    }
}
