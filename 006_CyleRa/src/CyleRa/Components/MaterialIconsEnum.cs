/*
 * Constants for the Material icon font: one family name and one string per icon, each a single
 * character used as Glyph or as text. Because they are const, their values are copied into calling
 * code at compile time, so changing one needs the callers rebuilt.
 */
namespace CyleRa.Components
{
    /// <summary>
    /// Glifos da fonte "Material" (Material Icons), usados como texto de IconButton/Label.Icon e nos IconImageSource.
    /// O nome de cada constante e o nome do icone na fonte.
    /// </summary>
    public static class MaterialIconsEnum
    {
        /// <summary>
        /// IconImageSource assigns this as FontFamily. The glyphs below only render if a font is
        /// registered under exactly this name on each platform.
        /// </summary>
        public const string FontFamily = "Material";

        /// <summary>
        /// The 36 constants are kept in alphabetical order. A new icon needs its character code
        /// from this same font, since a code taken from another font draws a different glyph or
        /// none.
        /// </summary>
        public const string add = "\ue145";
        public const string arrow_back = "\ue5c4";
        public const string badge = "\uea67";
        public const string bar_chart = "\ue26b";
        public const string check_circle_outline = "\ue92d";
        public const string cleaning_services = "\uf0ff";
        public const string cloud_upload = "\ue2c3";
        public const string contact_page = "\uf22e";
        public const string email = "\ue0be";
        public const string file_upload_off = "\uf886";
        public const string highlight_off = "\ue888";
        public const string history = "\ue889";
        public const string home = "\ue88a";
        public const string local_mall = "\ue54c";
        public const string location = "\ue0c8";
        public const string logout = "\ue9ba";
        public const string mail_outline = "\ue0e1";
        public const string map = "\ue55b";
        public const string menu = "\ue5d2";
        public const string mic = "\ue029";
        public const string more_vert = "\ue5d4";
        public const string person = "\ue7fd";
        public const string phone = "\ue0cd";
        public const string qr_code_scanner = "\uf206";
        public const string radio_button_unchecked = "\ue836";
        public const string refresh = "\ue5d5";
        public const string save = "\ue161";
        public const string search = "\ue8b6";
        public const string settings = "\ue8b8";
        public const string star = "\ue838";
        public const string star_border = "\ue83a";
        public const string trending_up = "\ue8e5";
        public const string visibility = "\ue8f4";
        public const string visibility_off = "\ue8f5";
        public const string web = "\ue051";
        public const string whatsapp = "\uea9c";
    }
}
