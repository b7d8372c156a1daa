using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>Icone da fonte Material (MaterialIconsEnum) como ImageSource: abas, toolbar, botoes.</summary>
    public class IconImageSource : FontImageSource
    {
        public IconImageSource(string pGlyph)
        {
            FontFamily = MaterialIconsEnum.FontFamily;
            Glyph = pGlyph;
        }
    }
}
