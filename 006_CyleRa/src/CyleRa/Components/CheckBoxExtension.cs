/*
 * Checkbox helpers: SetChecked sets the state from an async result, and SetCheckedChangedEvent
 * attaches an async handler for state changes.
 */
namespace CyleRa.Components
{
    using System;
    using System.Threading.Tasks;
    using CyleRa.Applications;
    using CyleRa.Services;
    using CyleRa.Util;
    using Xamarin.Forms;

    public static class CheckBoxExtension
    {
        public static T SetChecked<T>(this T pCheckBox, Func<Task<bool>> pFunc)
            where T : CheckBox
        {
            DeviceUtil.InvokeOnMainThreadNoWait(async () =>
            {
                bool isEnabled = pCheckBox.IsEnabled;
                bool isChecked = pCheckBox.IsChecked;
                // The box is disabled while pFunc runs. If pFunc throws, the finally block
                // restores the enabled flag and the state read before the call, e.g. a checked box
                // stays checked.
                try
                {
                    pCheckBox.IsEnabled = false;
                    isChecked = await pFunc();
                }
                finally
                {
                    pCheckBox.IsEnabled = isEnabled;
                    pCheckBox.IsChecked = isChecked;
                }
            });
            return pCheckBox;
        }

        public static T SetCheckedChangedEvent<T>(this T pCheckBox, Func<bool, Task> pFunc)
            where T: CheckBox
        {
            pCheckBox.CheckedChanged += async (sender, evento) =>
            {
                try
                {
                    // Errors from this call or from pFunc go to Error.HandleException instead of
                    // escaping the async handler.
                    await ApplicationService.ConfigureThreadEvents();
                    // evento.Value is the new checked state.
                    await pFunc(evento.Value);
                }
                catch (Exception e)
                {
                    await Error.HandleException(e);
                }
            };
            return pCheckBox;
        }
    }
}
