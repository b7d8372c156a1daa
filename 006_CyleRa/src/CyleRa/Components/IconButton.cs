/*
 * A compact, borderless button that shows an icon glyph at size 24 in a 24-wide frame, with native
 * touch animation enabled.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace CyleRa.Components
{    
    public class IconButton : Button
    {
        /// <summary>
        /// Passing an empty string gives a button with no icon text.
        /// </summary>
        public IconButton() : this("")
        {
        }
        
        public IconButton(string pIcon)
        {
            this.Icon(pIcon);
            this.Padding = 0;
            this.BorderWidth = 0;
            this.Margin = 0;
            this.WidthRequest = 24;
            
            this.SetFontSize(24);
            this.FontAttributes = FontAttributes.Bold;
            this.Visual = VisualMarker.Default;

            this.SetValue(TouchEffect.NativeAnimationProperty, true);

        }
    }
}
