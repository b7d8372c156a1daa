/*
 * Fluent helpers for Editor. They set the font size from a named size or a number, toggle the
 * keyboard through a KeyboardHelper effect, and hand the editor's text to an async callback on
 * unfocus or on completion, both through EntryExtension.InternalLostFocus.
 */
#region

using Xamarin.Forms;

#endregion

namespace CyleRa.Components
{
    using System;
    using System.Threading.Tasks;

    public static class EditorExtension
    {
        public static T SetFontSize<T>(this T pLabel, NamedSize pFontSizeEnum) where T : Editor
        {
            // Device.GetNamedSize turns the named size into a platform value for this editor,
            // which is then passed to the numeric overload.
            return pLabel.SetFontSize(Device.GetNamedSize(pFontSizeEnum, pLabel));
        }

        public static T SetFontSize<T>(this T pLabel, double pFontSize) where T : Editor
        {
            pLabel.FontSize = pFontSize;
            return pLabel;
        }

        public static T HideKeyboard<T>(this T sender, bool bEnabled) where T : Editor
        {
            var effect = new Xamarin.KeyboardHelper.KeyboardEnableEffect();
            sender.Effects.Add(effect);
            // EnableKeyboardProperty gets the inverse of bEnabled, so passing true turns the
            // keyboard off. Each call adds another effect instance.
            sender.SetValue(Xamarin.KeyboardHelper.KeyboardEffect.EnableKeyboardProperty, !bEnabled);
            return sender;
        }

        public static TEditor LostFocus<TEditor>(this TEditor pObject, Func<string, Task> pFunc, bool pTravarTela = false) where TEditor : Editor
        {
            // A null Text is passed on as an empty string, and pTravarTela is forwarded unchanged.
            pObject.Unfocused += async (elemento, evento) => { await EntryExtension.InternalLostFocus(((TEditor)elemento).Text ?? "", pFunc, pTravarTela); };

            return pObject;
        }

        public static TEditor OnCompleted<TEditor>(this TEditor pObject, Func<string, Task> pFunc, bool pTravarTela = false) where TEditor : Editor
        {
            // Takes the same path as LostFocus but is triggered by the Completed event.
            pObject.Completed += async (elemento, evento) => { await EntryExtension.InternalLostFocus(((TEditor)elemento).Text ?? "", pFunc, pTravarTela); };

            return pObject;
        }
    }
}
