// Stand-in for Xamarin.KeyboardHelper (KeyboardEnableEffect, KeyboardEffect.EnableKeyboard): whether the soft
// keyboard opens for an editor. The text screen has no soft keyboard; the flag is kept and typing still reaches the field.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect() : base("KeyboardHelper.KeyboardEnableEffect") { }
    }

    public static class KeyboardEffect
    {
        public static readonly BindableProperty EnableKeyboardProperty =
            BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);
    }
}
