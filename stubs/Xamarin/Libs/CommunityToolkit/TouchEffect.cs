// Stand-in for Xamarin.CommunityToolkit.Effects (TouchEffect): the attached Command and LongPressCommand of an
// element. The text screen's `tap` runs the Command and `hold` the LongPressCommand of an enabled element.
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        static TouchEffect()
        {
            ScreenLayers.AddTapHandler(e => Runner(e, CommandProperty));
            ScreenLayers.AddLongPressHandler(e => Runner(e, LongPressCommandProperty));
        }

        /// <summary>What a touch on the element runs, or null when it has no such command (or is disabled).</summary>
        static System.Action Runner(Element element, BindableProperty property)
        {
            if (element is VisualElement v && !v.IsEnabled) return null;
            if (!(element.GetValue(property) is ICommand command)) return null;
            return () =>
            {
                if (command.CanExecute(null)) command.Execute(null);
            };
        }
    }
}
