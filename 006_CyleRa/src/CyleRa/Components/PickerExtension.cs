/*
 * Fluent helpers that set a picker's font size, either directly or from a named size resolved for
 * that picker, returning the same picker.
 */
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class PickerExtension
    {
        public static T SetFontSize<T>(this T pLabel, NamedSize pFontSizeEnum) where T : Picker
        {
            return pLabel.SetFontSize(Device.GetNamedSize(pFontSizeEnum, pLabel));
        }

        public static T SetFontSize<T>(this T pLabel, double pFontSize) where T : Picker
        {
            pLabel.FontSize = pFontSize;
            return pLabel;
        }
    }
}
