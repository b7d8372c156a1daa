/*
 * Static wrappers that show alerts, prompts, action sheets, snack bars and toasts on whatever page
 * Application.Current.GetCurrentPage() returns. Every call is routed through DeviceUtil, so
 * callers need no page reference. The page is looked up inside the delegate when it runs. The
 * awaited methods return the page's result: the accept flag, the prompt text, the chosen button or
 * the snack bar outcome. The toast methods return void, so the caller has nothing to await. An
 * ArgumentException from a snack bar or toast is caught here and does not reach the caller.
 */
namespace CyleRa.Components
{
    using System;
    using System.Threading.Tasks;
    using CyleRa.Applications;
    using CyleRa.Util;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.CommunityToolkit.UI.Views.Options;
    using Xamarin.Forms;
    using Keyboard = Xamarin.Forms.Keyboard;
    
    public static class Alert
    {
        /// <summary>
        /// Returns true when the accept button is pressed and false for cancel, as
        /// Page.DisplayAlert does.
        /// </summary>
        public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage().DisplayAlert(title, message, accept, cancel));
        }

        /// <summary>
        /// One-button variant that completes once the alert is dismissed and carries no result.
        /// </summary>
        public static async Task DisplayAlert(string title, string message, string cancel)
        {
            await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage()
                .DisplayAlert(title, message, cancel));
        }

        /// <summary>
        /// Same as the overload above, with the text laid out in the given FlowDirection, e.g.
        /// RightToLeft.
        /// </summary>
        public static async Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection)
        {
            await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage()
                .DisplayAlert(title, message, cancel, flowDirection));
        }
        
        public static async Task DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
        {
            await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage()
                .DisplayAlert(title, message, accept, cancel, flowDirection));
        }

        /// <summary>
        /// The defaults are accept "OK", cancel "Cancel", maxLength -1 and an empty initial value.
        /// The returned string is whatever the page's prompt returns.
        /// </summary>
        public static async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string? placeholder = null, int maxLength = -1, Keyboard? keyboard = null, string initialValue = "")
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage()
                .DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue));
        }

        /// <summary>
        /// Returns the text of the button the user picked. The params array supplies the extra
        /// choices shown besides cancel and destruction.
        /// </summary>
        public static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage().DisplayActionSheet(title, cancel, destruction, buttons));
        }
        
        public static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(() => Application.Current.GetCurrentPage().DisplayActionSheet(title, cancel, destruction,flowDirection, buttons));
        }

        /// <summary>
        /// An ArgumentException from the toolkit's snack bar call becomes a false result instead of
        /// propagating to the awaiting caller.
        /// </summary>
        public static async Task<bool> DisplaySnackBarAsync(string message, string actionButtonText, Func<Task> action, TimeSpan? duration = null)
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    return await Application.Current.GetCurrentPage().DisplaySnackBarAsync(message, actionButtonText, action, duration);
                }
                catch (ArgumentException ex)
                {
                    return false;
                }
            });
        }
        
        public static async Task<bool> DisplaySnackBarAsync(SnackBarOptions snackBarOptions)
        {
            return await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    return await Application.Current.GetCurrentPage().DisplaySnackBarAsync(snackBarOptions);
                }
                catch (ArgumentException ex)
                {
                    return false;
                }
            });
        }
        
        /// <summary>
        /// Not awaited: the method returns before the toast shows, and any ArgumentException inside
        /// the delegate is discarded. The default duration is 3000 ms.
        /// </summary>
        public static void DisplayToast(string message, int durationMilliseconds = 3000)
        {
            DeviceUtil.InvokeOnMainThreadNoWait(async () =>
            {
                try
                {
                    await Application.Current.GetCurrentPage()
                        .DisplayToastAsync(message, durationMilliseconds);
                }
                catch (ArgumentException ex)
                {
                    
                }
            });
        }
        public static void DisplayToast(ToastOptions toastOptions)
        {
            DeviceUtil.InvokeOnMainThreadNoWait(async () =>
            {
                try
                {
                    await Application.Current.GetCurrentPage()
                        .DisplayToastAsync(toastOptions);
                }
                catch (ArgumentException ex)
                {
                    
                }
            });
        }
    }
}
